/*
 * Holds one KeyInfo for every keyboard key that HookKeysTable lists and for five mouse buttons,
 * and shows one device's keys as list items whose Tag is that KeyInfo. Selecting an item fills
 * both panels through ShowKey, and the action buttons change the selected KeyInfo in place through
 * SetAction, which re-marks the items and raises NotifySaveEvent. Recording turns the page's key
 * presses and releases into timed steps and stores them, on stop, in the list that the record
 * button's Tag names. Playback walks those steps with a DispatcherTimer and only selects rows of
 * lst_steps. LoadUi, Save and ResetUi copy assignments into and out of the page's own KeyInfo
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DataCenter;
using Microsoft.Win32;

namespace DevicePage
{
    /// <summary>
    /// The keys of one device and their assignments. Macro mode records and plays a key's macro;
    /// static mode launches a program, types a text or disables the key. Every key of both devices
    /// has one KeyInfo here; a key without an action has ActionType NA.
    /// </summary>
    public partial class Page_KB : Page
    {
        /// <summary>
        /// Values sent through Lock4StaEvent: one when recording starts, one when it ends, one when
        /// playback starts, and NotLock when recording or playback is over.
        /// </summary>
        public enum StaState
        {
            NotLock,
            MacroRecordStart_TextMacroKeySelect,
            MacroRecordEnd_TextMacroKey,
            MacroPlayAction
        }

        public delegate void LockSelectionEventHandler(bool bLock);
        public delegate void Lock4StaEventHandler(StaState state);
        public delegate void NotifySaveEventHandler();

        public event LockSelectionEventHandler LockSelectionEvent;
        public event Lock4StaEventHandler Lock4StaEvent;
        public event NotifySaveEventHandler NotifySaveEvent;

        /// <summary>
        /// Gives the keyboard keys and their captions, and the caption of each key code that a
        /// recording captures.
        /// </summary>
        HookKeysTable keysTable = new HookKeysTable(HookKeysTable.KeyLanguage.usa);
        List<KeyInfo> keyboardKeys;
        List<KeyInfo> mouseKeys;

        #region Record and play
        /// <summary>
        /// This flag and playTimer.IsEnabled together mean the page is busy; recording and playback
        /// each refuse to start while either one is set.
        /// </summary>
        bool IsRecording = false;
        /// <summary>
        /// Which list of the key the recording goes to: MacroKey, StartKey or SendKey.
        /// </summary>
        string recordTarget;
        /// <summary>
        /// A new list for each recording; on stop the key takes this list itself, not a copy of it.
        /// </summary>
        List<MacrokeyContent> recordSteps;
        /// <summary>
        /// Restarted after each step, so at the next step ElapsedMilliseconds is the gap since the
        /// step before.
        /// </summary>
        Stopwatch recordWatch = new Stopwatch();

        DispatcherTimer playTimer = new DispatcherTimer();
        List<MacrokeyContent> playSteps;
        /// <summary>
        /// Index of the step the next tick selects.
        /// </summary>
        int playIndex;
        #endregion

        /// <summary>
        /// Set while the page fills its controls from a key, so their handlers change nothing.
        /// </summary>
        bool IsShowingKey = false;

        public Page_KB()
        {
            InitializeComponent();

            // The table keeps codes as decimal text; Convert.ToInt32 throws here on a code that is
            // not a number.
            keyboardKeys = keysTable.KeysTableList.ConvertAll(key => NewKey(KeyGlobal.DeviceType.Keyboard, Convert.ToInt32(key.KeyCode), key.KeyDisplay));
            // Mouse buttons by their Windows virtual-key codes.
            mouseKeys = new List<KeyInfo>()
            {
                NewKey(KeyGlobal.DeviceType.Mouse, 1, "LEFT BUTTON"),
                NewKey(KeyGlobal.DeviceType.Mouse, 2, "RIGHT BUTTON"),
                NewKey(KeyGlobal.DeviceType.Mouse, 4, "MIDDLE BUTTON"),
                NewKey(KeyGlobal.DeviceType.Mouse, 5, "BACK"),
                NewKey(KeyGlobal.DeviceType.Mouse, 6, "FORWARD")
            };

            playTimer.Tick += playTimer_Tick;
            // Runs last, once both key lists exist; no item is selected yet, so ShowKey disables
            // both panels.
            SetDevice(KeyGlobal.DeviceType.Keyboard);
        }

        static KeyInfo NewKey(KeyGlobal.DeviceType device, int code, string caption)
        {
            return new KeyInfo() { Device = device, KeyCode = code, KeyName = caption, KeyDisplay = caption };
        }

        KeyInfo SelectedKey
        {
            // The Tag is the page's own KeyInfo, so an edit made through SelectedKey changes
            // keyboardKeys or mouseKeys directly.
            get { return lst_keys.SelectedItem == null ? null : (KeyInfo)((ListBoxItem)lst_keys.SelectedItem).Tag; }
        }

        #region Called by Page_Macro
        /// <summary>
        /// Shows the keys of the device.
        /// </summary>
        public void SetDevice(KeyGlobal.DeviceType device)
        {
            // Clearing the items also drops the selection, so the ShowKey below disables the
            // panels until a key is picked.
            lst_keys.Items.Clear();

            foreach (KeyInfo key in device == KeyGlobal.DeviceType.Mouse ? mouseKeys : keyboardKeys)
            {
                ListBoxItem item = new ListBoxItem() { Content = key.KeyDisplay, Tag = key, Width = 120, Height = 50 };
                lst_keys.Items.Add(item);
                ShowMark(item);
            }
            ShowKey();
        }

        public void Change2Macro()
        {
            panel_macro.Visibility = Visibility.Visible;
            panel_static.Visibility = Visibility.Collapsed;
        }

        public void Change2Static()
        {
            panel_macro.Visibility = Visibility.Collapsed;
            panel_static.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Copies each assignment onto the page's key of the same device, code and name.
        /// </summary>
        public void LoadUi(List<KeyInfo> keys)
        {
            foreach (KeyInfo key in keys)
            {
                List<KeyInfo> deviceKeys = key.Device == KeyGlobal.DeviceType.Mouse ? mouseKeys : keyboardKeys;
                // Code and name first, then code alone: of two rows that share a code, the name
                // picks the right one, and a saved key whose name no longer matches still lands on
                // the first key with that code. A key with no match is skipped.
                KeyInfo pageKey = deviceKeys.Find(k => k.KeyCode == key.KeyCode && k.KeyName == key.KeyName)
                    ?? deviceKeys.Find(k => k.KeyCode == key.KeyCode);

                if (pageKey != null)
                {
                    CopyAssignment(key, pageKey);
                }
            }
            // Re-marks only the items of the device shown now; the other device's items get their
            // marks when SetDevice builds them.
            RefreshKeys();
        }

        /// <summary>
        /// New KeyInfo objects for every key of both devices that has an action.
        /// </summary>
        public List<KeyInfo> Save()
        {
            List<KeyInfo> keys = new List<KeyInfo>();

            // Only keys with an action are saved; each one is copied into a new KeyInfo, whose
            // KeyDisplay is the KeyName.
            foreach (KeyInfo key in keyboardKeys.Concat(mouseKeys).Where(HasAction))
            {
                keys.Add(CopyAssignment(key, NewKey(key.Device, key.KeyCode, key.KeyName)));
            }
            return keys;
        }

        /// <summary>
        /// Removes every assignment of both devices.
        /// </summary>
        public void ResetUi()
        {
            // Unlike btn_none_Click, this raises no NotifySaveEvent.
            keyboardKeys.ForEach(ClearKey);
            mouseKeys.ForEach(ClearKey);
            RefreshKeys();
        }
        #endregion

        #region Assignments
        static bool HasAction(KeyInfo key)
        {
            return key.ActionType != KeyGlobal.KeyActionType.NA;
        }

        static KeyInfo CopyAssignment(KeyInfo from, KeyInfo to)
        {
            to.ActionType = from.ActionType;
            to.IsKeypressDelay = from.IsKeypressDelay;
            to.Tip = from.Tip;
            // The lists are new, but the steps in them are the same MacrokeyContent objects as in
            // from.
            to.MacroKey = new List<MacrokeyContent>(from.MacroKey);
            to.AppPath = from.AppPath;
            to.AppEventId = from.AppEventId;
            to.StartKey = new List<MacrokeyContent>(from.StartKey);
            to.SendKey = new List<MacrokeyContent>(from.SendKey);
            to.TextContent = from.TextContent;
            return to;
        }

        static void ClearKey(KeyInfo key)
        {
            // A blank KeyInfo gives ActionType NA, empty step lists, null texts and AppEventId 0;
            // Device, KeyCode, KeyName and KeyDisplay stay as they are.
            CopyAssignment(new KeyInfo(), key);
        }

        /// <summary>
        /// The action's summary, shown as the key's ToolTip.
        /// </summary>
        static string Summary(KeyInfo key)
        {
            switch (key.ActionType)
            {
                case KeyGlobal.KeyActionType.Macro:
                    return "Macro: " + StepsText(key.MacroKey);
                case KeyGlobal.KeyActionType.Program:
                    return "Program: " + key.AppPath;
                case KeyGlobal.KeyActionType.Text:
                    return "Text: " + key.TextContent;
                case KeyGlobal.KeyActionType.Disable:
                    return "Disabled";
            }
            // NA gives null; ShowMark shows no ToolTip for such a key anyway.
            return null;
        }

        /// <summary>
        /// The captions of the pressed keys, in order.
        /// </summary>
        static string StepsText(List<MacrokeyContent> steps)
        {
            // Releases are dropped: steps A down, A up, B down give "A B".
            return string.Join(" ", steps.FindAll(step => step.KeyMakeBreak == KeyGlobal.MakeBreak.KeyMake).ConvertAll(step => step.KeyDisplay));
        }

        /// <summary>
        /// Gives the selected key an action and tells that the profile changed.
        /// </summary>
        void SetAction(KeyGlobal.KeyActionType action)
        {
            KeyInfo key = SelectedKey;

            // Needs a selected key; the panels whose buttons call this are enabled only while one
            // is selected.
            key.ActionType = action;
            if (action == KeyGlobal.KeyActionType.Text)
            {
                // Only a Text action takes the box's text; the Summary below is built after, so
                // the tip shows the new text.
                key.TextContent = txt_text.Text;
            }
            key.Tip = Summary(key);
            // RefreshKeys ends in ShowKey, which refills txt_text under IsShowingKey, so
            // txt_text_TextChanged does not call back into this method.
            RefreshKeys();
            NotifySaveEvent?.Invoke();
        }

        void RefreshKeys()
        {
            foreach (ListBoxItem item in lst_keys.Items)
            {
                ShowMark(item);
            }
            ShowKey();
        }

        /// <summary>
        /// A key with an action is marked and has the action's summary as its ToolTip.
        /// </summary>
        static void ShowMark(ListBoxItem item)
        {
            KeyInfo key = (KeyInfo)item.Tag;

            item.Foreground = HasAction(key) ? Brushes.Orange : Brushes.White;
            item.FontWeight = HasAction(key) ? FontWeights.Bold : FontWeights.Normal;
            item.ToolTip = HasAction(key) ? key.Tip : null;
        }

        /// <summary>
        /// Fills both panels from the selected key; they are usable only while a key is selected.
        /// </summary>
        void ShowKey()
        {
            KeyInfo key = SelectedKey ?? new KeyInfo();

            IsShowingKey = true;
            // The keys that fill the controls come from a blank KeyInfo when nothing is selected,
            // so the disabled panels show empty values.
            panel_macro.IsEnabled = panel_static.IsEnabled = SelectedKey != null;
            chk_delay.IsChecked = key.IsKeypressDelay;
            ShowSteps(key.MacroKey);
            txt_apppath.Text = key.AppPath;
            txt_text.Text = key.TextContent;
            txt_startkey.Text = StepsText(key.StartKey);
            txt_sendkey.Text = StepsText(key.SendKey);
            IsShowingKey = false;
        }

        void ShowSteps(List<MacrokeyContent> steps)
        {
            lst_steps.Items.Clear();

            foreach (MacrokeyContent step in steps)
            {
                lst_steps.Items.Add(step.KeyDisplay + (step.KeyMakeBreak == KeyGlobal.MakeBreak.KeyMake ? " down" : " up") + "  " + step.KeyDelay + " ms");
            }
        }
        #endregion

        #region Record, stop and play
        void btn_record_Click(object sender, RoutedEventArgs e)
        {
            if (IsRecording || playTimer.IsEnabled)
            {
                return;
            }

            // The Tag names the list that receives the steps: "MacroKey", "StartKey", or anything
            // else, which btn_stop_Click stores as SendKey.
            recordTarget = (string)((FrameworkElement)sender).Tag;
            recordSteps = new List<MacrokeyContent>();
            IsRecording = true;
            // Keeps the selection fixed, so stop writes to the key that was selected when
            // recording started.
            lst_keys.IsEnabled = false;

            LockSelectionEvent?.Invoke(true);
            Lock4StaEvent?.Invoke(StaState.MacroRecordStart_TextMacroKeySelect);
        }

        void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            RecordStep(e, KeyGlobal.MakeBreak.KeyMake);
        }

        void Page_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            RecordStep(e, KeyGlobal.MakeBreak.KeyBreak);
        }

        /// <summary>
        /// While recording, every key press and release of the page becomes a step and does
        /// nothing else. A held key's repeats are not steps.
        /// </summary>
        void RecordStep(KeyEventArgs e, KeyGlobal.MakeBreak makeBreak)
        {
            if (!IsRecording)
            {
                return;
            }
            // Set before the repeat check, so the repeats of a held key are swallowed too.
            e.Handled = true;
            if (e.IsRepeat)
            {
                return;
            }

            // A key pressed with Alt, or F10, comes as Key.System with the real key in SystemKey;
            // this records the real key's code.
            int code = KeyInterop.VirtualKeyFromKey(e.Key == Key.System ? e.SystemKey : e.Key);

            // The first step waits 0 ms; every later step waits the time since the step before, so
            // a key released 120 ms after its press gets KeyDelay 120.
            recordSteps.Add(new MacrokeyContent()
            {
                KeyCode = code,
                KeysGroup = 0,
                KeyMakeBreak = makeBreak,
                KeyDelay = recordSteps.Count == 0 ? 0 : (int)recordWatch.ElapsedMilliseconds,
                KeyDisplay = keysTable.GetKeyDisplay(code)
            });
            recordWatch.Restart();

            // Only a macro is listed while it records; StartKey and SendKey show up when stop
            // refreshes the text boxes.
            if (recordTarget == "MacroKey")
            {
                ShowSteps(recordSteps);
            }
        }

        void btn_stop_Click(object sender, RoutedEventArgs e)
        {
            if (!IsRecording)
            {
                return;
            }

            KeyInfo key = SelectedKey;

            IsRecording = false;
            lst_keys.IsEnabled = true;

            switch (recordTarget)
            {
                case "MacroKey":
                    key.MacroKey = recordSteps;
                    SetAction(KeyGlobal.KeyActionType.Macro);
                    break;
                case "StartKey":
                    key.StartKey = recordSteps;
                    SetAction(KeyGlobal.KeyActionType.Text);
                    break;
                default:
                    key.SendKey = recordSteps;
                    SetAction(KeyGlobal.KeyActionType.Text);
                    break;
            }

            // End of recording first, then NotLock.
            Lock4StaEvent?.Invoke(StaState.MacroRecordEnd_TextMacroKey);
            Lock4StaEvent?.Invoke(StaState.NotLock);
            LockSelectionEvent?.Invoke(false);
        }

        /// <summary>
        /// Shows the selected key's steps one after another, each after its delay.
        /// </summary>
        void btn_play_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing for a key without macro steps.
            if (IsRecording || playTimer.IsEnabled || SelectedKey.MacroKey.Count == 0)
            {
                return;
            }

            playSteps = SelectedKey.MacroKey;
            playIndex = 0;
            lst_keys.IsEnabled = false;
            Lock4StaEvent?.Invoke(StaState.MacroPlayAction);

            // The first tick comes after step 0's delay, which is 0 for a recorded macro.
            playTimer.Interval = TimeSpan.FromMilliseconds(playSteps[0].KeyDelay);
            playTimer.Start();
        }

        void playTimer_Tick(object sender, EventArgs e)
        {
            // With delays 0, 120 and 80, row 0 is selected at once, row 1 120 ms later and row 2
            // 80 ms after that; then the timer stops.
            lst_steps.SelectedIndex = playIndex;
            playIndex++;

            if (playIndex < playSteps.Count)
            {
                playTimer.Interval = TimeSpan.FromMilliseconds(playSteps[playIndex].KeyDelay);
                return;
            }

            playTimer.Stop();
            lst_keys.IsEnabled = true;
            Lock4StaEvent?.Invoke(StaState.NotLock);
            LockSelectionEvent?.Invoke(false);
        }
        #endregion

        #region Control events
        void lst_keys_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowKey();
        }

        void chk_delay_Click(object sender, RoutedEventArgs e)
        {
            // Changes only the flag; the action and its ToolTip stay as they are.
            SelectedKey.IsKeypressDelay = chk_delay.IsChecked == true;
            NotifySaveEvent?.Invoke();
        }

        void btn_launch_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Title = "Launch program";
            dlg.Filter = "Programs (*.exe)|*.exe";

            if (dlg.ShowDialog() == true)
            {
                // A cancelled dialog leaves the key as it was.
                SelectedKey.AppPath = dlg.FileName;
                SetAction(KeyGlobal.KeyActionType.Program);
            }
        }

        void btn_text_Click(object sender, RoutedEventArgs e)
        {
            SetAction(KeyGlobal.KeyActionType.Text);
        }

        /// <summary>
        /// A key that already types a text takes up each edit.
        /// </summary>
        void txt_text_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The IsShowingKey check keeps ShowKey's own refill of the box from counting as an
            // edit.
            if (!IsShowingKey && SelectedKey != null && SelectedKey.ActionType == KeyGlobal.KeyActionType.Text)
            {
                SetAction(KeyGlobal.KeyActionType.Text);
            }
        }

        void btn_disable_Click(object sender, RoutedEventArgs e)
        {
            SetAction(KeyGlobal.KeyActionType.Disable);
        }

        void btn_none_Click(object sender, RoutedEventArgs e)
        {
            // The key falls back to NA, so Save leaves it out.
            ClearKey(SelectedKey);
            RefreshKeys();
            NotifySaveEvent?.Invoke();
        }
        #endregion
    }
}
