/*
 * Places a Page_KB inside kbFrame and passes the assignment calls (load, save, reset, macro or
 * static mode) straight through to it, so the assignments live only in pageKb. The device radio
 * buttons tell pageKb which device to edit through device_Checked. The two enabled boxes raise
 * DeviceEnableEvent only from their Click handler. The title and tab headers raise drag and tab
 * events from mouse-down. header_panel is the state the Page_KB lock events and this page share:
 * it is disabled while Page_KB locks selection and enabled again only when it unlocks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataCenter;

namespace DevicePage
{
    /// <summary>
    /// The key-assignment page: tab headers, the device selector with each device's enabled box,
    /// the Page_KB that holds the assignments, and a line of tips. Page_KB's events are raised on
    /// as this page's events of the same names.
    /// </summary>
    public partial class Page_Macro : Page
    {
        public delegate void LockSelectionEventHandler(bool bLock);
        public delegate void NotifyDragMoveEventHandler();
        public delegate void NotifySaveEventHandler();
        public delegate void DeviceEnableEventHandler(KeyGlobal.DeviceType device, bool enable);
        public delegate void TabSelectedEventHandler(object sender, int tab);
        public delegate void Lock4StaEventHandler(Page_KB.StaState state);

        public event LockSelectionEventHandler LockSelectionEvent;
        public event NotifyDragMoveEventHandler NotifyDragMoveEvent;
        public event NotifySaveEventHandler NotifySaveEvent;
        public event DeviceEnableEventHandler DeviceEnableEvent;
        public event TabSelectedEventHandler TabSelectedEvent;
        public event Lock4StaEventHandler Lock4StaEvent;

        /// <summary>
        /// Created once per page and never replaced, so the handlers wired in the constructor stay
        /// attached to the same instance that every forwarding method uses.
        /// </summary>
        Page_KB pageKb = new Page_KB();

        public Page_Macro()
        {
            InitializeComponent();

            kbFrame.Navigate(pageKb);
            // CurrentDevicePage reads only rb_mouse, so the keyboard is reported here and whenever
            // the mouse button is not checked.
            rb_keyboard.IsChecked = true;

            // Only these three Page_KB events are relayed; the drag, tab and device-enable events
            // come from this page's own controls.
            pageKb.LockSelectionEvent += pageKb_LockSelectionEvent;
            pageKb.Lock4StaEvent += pageKb_Lock4StaEvent;
            pageKb.NotifySaveEvent += pageKb_NotifySaveEvent;
        }

        #region Properties
        /// <summary>
        /// 1 for the keyboard, 2 for the mouse.
        /// </summary>
        public int CurrentDevicePage
        {
            // IsChecked is a bool?, so a false or null mouse button both give Keyboard; for
            // example, with rb_keyboard checked this returns (int)KeyGlobal.DeviceType.Keyboard.
            get { return rb_mouse.IsChecked == true ? (int)KeyGlobal.DeviceType.Mouse : (int)KeyGlobal.DeviceType.Keyboard; }
        }

        public bool IsKbEnable
        {
            // Comparing with true turns an indeterminate (null) box into false.
            get { return chk_kb.IsChecked == true; }
            set { chk_kb.IsChecked = value; }
        }

        public bool IsMouseEnable
        {
            get { return chk_mouse.IsChecked == true; }
            set { chk_mouse.IsChecked = value; }
        }

        public string Tips
        {
            get { return txt_tips.Text; }
            set { txt_tips.Text = value; }
        }
        #endregion

        public void DisableKbColorTag()
        {
            SetupKbColorTag(false);
        }

        public void SetupKbColorTag(bool bSupport)
        {
            // Collapsed rather than Hidden, so the tab gives up its layout space instead of
            // leaving a gap.
            tab_kbcolor.Visibility = bSupport ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Selects the device page and sets both enabled boxes without raising DeviceEnableEvent.
        /// </summary>
        public void UpdateDevice(int page, bool kbEnable, bool mouseEnable)
        {
            // Any value other than Mouse, such as 0 or an unknown number, selects the keyboard.
            if (page == (int)KeyGlobal.DeviceType.Mouse)
            {
                rb_mouse.IsChecked = true;
            }
            else
            {
                rb_keyboard.IsChecked = true;
            }
            // Setting IsChecked from code does not raise Click, and Click is what chk_enable_Click
            // handles, so no DeviceEnableEvent follows.
            IsKbEnable = kbEnable;
            IsMouseEnable = mouseEnable;
        }

        #region Assignments
        public void LoadUi(List<KeyInfo> keys)
        {
            pageKb.LoadUi(keys);
        }

        public List<KeyInfo> Save()
        {
            return pageKb.Save();
        }

        public void ResetUi()
        {
            pageKb.ResetUi();
        }

        public void Change2Macro()
        {
            pageKb.Change2Macro();
        }

        public void Change2Static()
        {
            pageKb.Change2Static();
        }
        #endregion

        #region Page_KB events
        /// <summary>
        /// While Page_KB records or plays, tabs and devices can't change.
        /// </summary>
        void pageKb_LockSelectionEvent(bool bLock)
        {
            // The same flag both disables the header and is relayed, so passing false is what
            // enables tabs and devices again.
            header_panel.IsEnabled = !bLock;
            LockSelectionEvent?.Invoke(bLock);
        }

        void pageKb_Lock4StaEvent(Page_KB.StaState state)
        {
            // Only MacroPlayAction disables the header, and nothing in this handler enables it
            // again; only pageKb_LockSelectionEvent with false does.
            if (state == Page_KB.StaState.MacroPlayAction)
            {
                header_panel.IsEnabled = false;
            }
            Lock4StaEvent?.Invoke(state);
        }

        void pageKb_NotifySaveEvent()
        {
            NotifySaveEvent?.Invoke();
        }
        #endregion

        #region Control events
        void title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            NotifyDragMoveEvent?.Invoke();
        }

        void tab_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The tab number comes from the clicked element's Tag: a Tag of "2" gives 2, and a
            // null Tag gives 0 through Convert.ToInt32.
            TabSelectedEvent?.Invoke(this, Convert.ToInt32(((FrameworkElement)sender).Tag));
        }

        void device_Checked(object sender, RoutedEventArgs e)
        {
            // Reads CurrentDevicePage rather than the sender, so pageKb gets the device that
            // rb_mouse currently reflects.
            pageKb.SetDevice((KeyGlobal.DeviceType)CurrentDevicePage);
        }

        void chk_enable_Click(object sender, RoutedEventArgs e)
        {
            // Any sender other than chk_kb is treated as the mouse box.
            if (sender == chk_kb)
            {
                // Click fires after the box has toggled, so IsKbEnable already holds the new
                // state.
                DeviceEnableEvent?.Invoke(KeyGlobal.DeviceType.Keyboard, IsKbEnable);
            }
            else
            {
                DeviceEnableEvent?.Invoke(KeyGlobal.DeviceType.Mouse, IsMouseEnable);
            }
        }
        #endregion
    }
}
