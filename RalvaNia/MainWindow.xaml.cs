/*
 * Main window of a key-remapping tool. It keeps a list of profiles in _profileInfo, with matching
 * items in profile_box at the same indexes, and stores them as profile.xml in the user's
 * Documents\ComboKey folder. It pushes the selected profile's key actions and enable flags to the
 * driver through setkb, and its colour data through setcolor when oem.ini turns colour support on.
 * The profile list, pageMacro and the file stay in step through SaveCurrentProfile, LoadProfile
 * and SetKbData, which share iNowIndex. IsLockSelected and unhooking SelectionChanged keep changes
 * made in code from starting the save-on-switch path, and IsLock blocks profile actions while
 * pageMacro is busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Rectangle = System.Windows.Shapes.Rectangle;

using System.IO;
using DataCenter;
using DevicePage;
using RalvaNia.CustomContruol;
using Microsoft.Win32;
namespace RalvaNia
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shown first in the constructor and closed in Window_ContentRendered, so it covers the
        /// file and driver setup done at startup.
        /// </summary>
        LoadingWindow loadingW = new LoadingWindow();
        Set2Driver setkb = new Set2Driver();
        /// <summary>
        /// setcolor and pageKbcolor are created only in CheckKbColorSupport when Support3LedKB is
        /// true, and stay null otherwise, which is why most of their uses are guarded by that flag.
        /// </summary>
        Set2KbColor setcolor;
        /// <summary>
        /// Source of the filter on/off, brightness and tray-icon calls. Its events are hooked near
        /// the end of the constructor.
        /// </summary>
        GetWmiEvent wmi = new GetWmiEvent();
            
        #region Page Declart
        Page_Macro pageMacro;
        KbColorPicker pageKbcolor;
        #endregion
             
        /// <summary>
        /// Parallel to profile_box.Items: entry i holds the data of list item i. Several methods
        /// index both lists with the same SelectedIndex and rely on the two having the same length.
        /// </summary>
        List<ProfileInfo> _profileInfo;
        /// <summary>
        /// Holds only the bare name until the constructor prefixes it with the profile folder.
        /// After that it is the full path used by every save.
        /// </summary>
        String xmlFileName = "profile.xml";

        /// <summary>
        /// Set while pageMacro reports a locked state. The profile buttons, double-click editing,
        /// Save and Reset all return early while it is true.
        /// </summary>
        bool IsLock = false;
        /// <summary>
        /// Index of the profile whose data is shown in pageMacro. SaveCurrentProfile writes the
        /// page back into this entry, so it must still point at the outgoing profile when a save
        /// runs before a switch.
        /// </summary>
        int iNowIndex = 0;
        /// <summary>
        /// Makes profile_box_SelectionChanged return at once while the list is changed from code,
        /// so no save-and-reload runs in the middle of a rebuild.
        /// </summary>
        bool IsLockSelected = false;

        #region Mouse parameter
        /// <summary>
        /// Filled from the registry by CheckMouseDevice, or by wmi_MouseDeviceEvent when a presence
        /// change is reported.
        /// </summary>
        bool bMouseExist = false;
        int iMouseBtnCount = 0;
        #endregion

        #region Window sizing setting
        /// <summary>
        /// Size from the XAML, captured before FitWindowSize rescales it, so the scaling always
        /// starts from the designed size.
        /// </summary>
        double _dbRawWidth;
        double _dbRawHeight;
        #endregion

        #region language string
        /// <summary>
        /// Empty or default texts. LoadLanguage replaces each one whose key it finds in
        /// combokeys.ini.
        /// </summary>
        string _strTips4MainWindows = "";
        string _strProfileLimitNotice = "";
        string _strTips4ProfileEdit = "";
        string _strBackNotice = "";
        string _strCleanNotice = "";
        string _strTips4Back = "";
        string _strTips4Save = "";
        string _strTips4CleanAll = "";
        string _strTips4Profile = "";

        string _strProfile = "Profile";
        string _strComboKeys = "Flexikey®";
        #endregion

        #region check function support
        /// <summary>
        /// Read from oem.ini in CheckKbColorSupport. It decides whether the colour page exists and
        /// whether colour data is saved and loaded.
        /// </summary>
        Boolean Support3LedKB = false;
        #endregion
        
        public MainWindow()
        {
            loadingW.Show();
            InitializeComponent();
            //Check if windows profile exist

            string profileFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ComboKey";

            // The profile folder is created on first run so the later XML writes have a place to
            // go.
            if (!Directory.Exists(profileFolder))
            {
                Directory.CreateDirectory(profileFolder);
            }

            xmlFileName = profileFolder + @"\" + xmlFileName;

            // pageMacro must exist before CheckKbColorSupport, which calls DisableKbColorTag or
            // SetupKbColorTag on it.
            pageMacro = new Page_Macro();
            _profileInfo = new List<ProfileInfo>();

            // Runs before LoadXml and SetKbColor because it creates pageKbcolor and setcolor,
            // which those steps use when colour is supported.
            CheckKbColorSupport();
            //SupportLanguage
            LoadLanguage();

            // A missing, unreadable or empty profile file gives one fresh profile from AddProfile.
            // The filters are then cleared and disabled, so the first run starts with no remapping
            // active.
            if (!LoadXml(xmlFileName))
            {
                AddProfile();
                setkb.SetKbCleanFilter();
                setkb.SetKbDisableFilter();
                setkb.SetMouseCleanFilter();
                setkb.SetMouseDisableFilter();
            }
            else
            {
                // The file loaded: rebuild the list, show the selected profile and push its
                // mappings, plus its colours when supported.
                UpdateUiAfterLoadFile();
                SetKbData();
                if (Support3LedKB)
                {
                    SetKbColor();
                }
            }

            // Hooked only after the first list build, so filling the list at startup does not
            // trigger the save that selection changes perform.
            profile_box.SelectionChanged += profile_box_SelectionChanged;

            DefineMacroEvent();
             string tab_id = "";

             try
             {
                  // Registry.GetValue returns null when the key is missing, so ToString throws and
                  // the catch falls back to an empty id, which opens the macro page.
                  tab_id = Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "OnKbColor", "").ToString();
             }
             catch
             {
                 tab_id = "";
             }

            if (tab_id == "1" && Support3LedKB)
            {
                // The flag is reset to "0" before navigating, so the colour page opens first only
                // once per time the flag is set.
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "OnKbColor", "0");
                myFrame.NavigationService.Navigate(pageKbcolor);
            }
            else
            {
                myFrame.NavigationService.Navigate(pageMacro);
            }
            
            // Read after InitializeComponent, so these are the XAML dimensions.
            _dbRawWidth = Width;
            _dbRawHeight = Height;

            FitWindowSize();

            wmi.FilterCtrlEvent += wmi_FilterCtrlEvent;

            if (Support3LedKB)
            {
                // Brightness events are subscribed only with colour support, because the handler
                // uses pageKbcolor.
                wmi.BrightnessChangeEvent += wmi_BrightnessChangeEvent;
            }
            pageMacro.Tips = _strTips4MainWindows;

        }

        /// <summary>
        /// Called when the brightness changes through the hotkey; it makes the colour page show the
        /// new level.
        /// </summary>
        void wmi_BrightnessChangeEvent()
        {
            pageKbcolor.UpdateBrightnessFromHotkey();
            Console.WriteLine("UpdateBrightnessFromHotkey");
        }


        /// <summary>
        /// Reads oem.ini next to the executable. Without colour support, the colour tab is disabled
        /// on pageMacro and the colour objects are never created. With support, the status value
        /// sets which extra parts both the page and setcolor handle: 2 neither, 3 only Tp, 4 only
        /// Lightbar, 5 both. Any other value leaves both objects at their own defaults.
        /// </summary>
        void CheckKbColorSupport()
        {
            //讀ini
            string strCurrPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + @"\oem.ini";

            Support3LedKB = UiStringTable.GetSupport3LedKB(strCurrPath);
            
            if (!Support3LedKB)
            {
                pageMacro.DisableKbColorTag();
            }
            
            if (Support3LedKB)
            {
                pageMacro.SetupKbColorTag(Support3LedKB);
                pageKbcolor = new KbColorPicker();
                setcolor = new Set2KbColor();
                
                int status = UiStringTable.TpLightbarStatus(strCurrPath);

                switch (status)
                {
                    case 2:
                        pageKbcolor.IsSupportTp = false;
                        pageKbcolor.IsSupportLightbar = false;
                        break;
                    case 3:
                        pageKbcolor.IsSupportTp = true;
                        setcolor._SupportTp = true;
                        pageKbcolor.IsSupportLightbar = false; 
                        break;
                    case 4:
                        pageKbcolor.IsSupportTp = false;
                        pageKbcolor.IsSupportLightbar = true;
                        setcolor._SupportLightbar = true;
                        break;
                    case 5:
                        pageKbcolor.IsSupportTp = true;
                        pageKbcolor.IsSupportLightbar = true;
                        setcolor._SupportTp = true;
                        setcolor._SupportLightbar = true;
                        break;
                }

                // The colour page reports edits through these events, which forward them to
                // setcolor. Tab changes go to the same handler pageMacro uses.
                pageKbcolor.SetColorEvent += pageKbcolor_SetColorEvent;
                pageKbcolor.SetBrightnessEvent += pageKbcolor_SetBrightnessEvent;
                pageKbcolor.SetModeEvent += pageKbcolor_SetModeEvent;
                pageKbcolor.TabSelectedEvent += page_TabSelectedEvent;
            }
        }

        /// <summary>
        /// Wires pageMacro's lock, drag, unsaved-change, device-toggle, tab and state events to
        /// this window.
        /// </summary>
        void DefineMacroEvent()
        {
            pageMacro.LockSelectionEvent += pageMacro_LockSelectionEvent;
            pageMacro.NotifyDragMoveEvent += pageMacro_NotifyDragMoveEvent;
            pageMacro.NotifySaveEvent += pageMacro_NotifySaveEvent;
            pageMacro.DeviceEnableEvent += pageMacro_DeviceEnableEvent;
            pageMacro.TabSelectedEvent += page_TabSelectedEvent;
            pageMacro.Lock4StaEvent += pageMacro_Lock4StaEvent;
        }

        /// <summary>
        /// The current mode is turned off with DisKbMode before the new one is set.
        /// </summary>
        void pageKbcolor_SetModeEvent(int mode)
        {
            setcolor.DisKbMode();
            setcolor.SetKbMode(mode);
            
        }

        /// <summary>
        /// Whole-board parts (all or KB) go through SetColorAll. Any other single part goes through
        /// SetColor with the same RGB values.
        /// </summary>
        void pageKbcolor_SetColorEvent(int r, int g, int b,KeyGlobal.KbColorPart part)
        {
            if (part == KeyGlobal.KbColorPart.all || part == KeyGlobal.KbColorPart.KB)
            {
                setcolor.SetColorAll(r, g, b,part);
            }
            else
            {
                setcolor.SetColor(r, g, b,part);
            }
        }

        void pageKbcolor_SetBrightnessEvent(int value)
        {
            setcolor.SetKbBrightness(value);
        }
        /// <summary>
        /// Stores the new state only when presence actually changes. The button count is taken only
        /// on that change, so a report with the same presence and a new count is ignored.
        /// </summary>
        void wmi_MouseDeviceEvent(bool bExist, int btnCount)
        {
            if (bMouseExist != bExist)
            {
                bMouseExist = bExist;
                iMouseBtnCount = btnCount;
            }
        }

        /// <summary>
        /// Uses the registry to hand off work to eMouse.exe. The Checked value is zeroed, the
        /// helper is started, and this thread polls every 100 ms until the value reads 1. The call
        /// blocks until then, with no time limit. Afterwards it reads the mouse presence and button
        /// count from the same key.
        /// </summary>
        void CheckMouseDevice()
        {
            string strStatus;
            int isChecked = 0;

            Registry.SetValue(@"HKEY_CURRENT_USER\Software\ComboKey", "Checked", 0, RegistryValueKind.DWord);
            System.Diagnostics.Process child = new System.Diagnostics.Process();
            child.StartInfo.FileName = @"eMouse.exe";
            child.StartInfo.CreateNoWindow = false;
            child.StartInfo.UseShellExecute = false;
            child.Start();
            child.Close();

            while (isChecked != 1)
            {
                System.Threading.Thread.Sleep(100);
                isChecked = Convert.ToInt16(Registry.GetValue(@"HKEY_CURRENT_USER\Software\ComboKey\", "Checked", 0));
            }

            strStatus = Convert.ToString(Registry.GetValue(@"HKEY_CURRENT_USER\Software\ComboKey\", "IsHidMouseExist", "0"));

            // Any value other than "0" marks the mouse as present. A "0" leaves bMouseExist as it
            // was instead of clearing it.
            if (strStatus != "0")
            {
                bMouseExist = true;
            }
            setkb.IsHidMouseExist = bMouseExist;

            strStatus = Convert.ToString(Registry.GetValue(@"HKEY_CURRENT_USER\Software\ComboKey\", "MouseBtnCount", "0"));
            if (strStatus != "0")
            {
                // A count of "0" keeps the previous iMouseBtnCount.
                iMouseBtnCount = Convert.ToInt16(strStatus);
            }
        }

        /// <summary>
        /// Looks up UI strings in combokeys.ini. A missing file returns at once and leaves every
        /// default in place. UpdateLbl's "null" result marks a missing key, so each field is
        /// replaced only when its key exists. Any exception is swallowed, so strings not reached
        /// before the failure keep their defaults.
        /// </summary>
        void LoadLanguage()
        {
            string lcid = UiStringTable.GetLanguage();

            try
            {
                String strCurrPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + @"\combokeys.ini";
                if (!File.Exists(strCurrPath))
                {
                    return;
                }

                FontFamily font = new System.Windows.Media.FontFamily("Calibri");
                string strTemp = "";

                strTemp = UiStringTable.UpdateLbl(strCurrPath, "Tips4MainWindows");
                if (strTemp != "null")
                {
                    _strTips4MainWindows = strTemp;
                }

                strTemp = UiStringTable.UpdateLbl(strCurrPath, "ProfileLimitNotice");
                if (strTemp != "null")
                {
                    _strProfileLimitNotice = strTemp;
                }

                strTemp = UiStringTable.UpdateLbl(strCurrPath, "Tips4ProfileEdit");
                if (strTemp != "null")
                {
                    _strTips4ProfileEdit = strTemp;
                }

                strTemp = UiStringTable.UpdateLbl(strCurrPath, "BackNotice");
                if (strTemp != "null")
                {
                    _strBackNotice = strTemp;
                }

                strTemp = UiStringTable.UpdateLbl(strCurrPath, "CleanNotice");
                if (strTemp != "null")
                {
                    _strCleanNotice = strTemp;
                }

                strTemp = UiStringTable.UpdateLbl(strCurrPath, "Tips4Back");
                if (strTemp != "null")
                {
                    _strTips4Back = strTemp;
                }

                strTemp = UiStringTable.UpdateLbl(strCurrPath, "Tips4Save");
                if (strTemp != "null")
                {
                    _strTips4Save = strTemp;
                }


                strTemp = UiStringTable.UpdateLbl(strCurrPath, "Tips4CleanAll");
                if (strTemp != "null")
                {
                    _strTips4CleanAll = strTemp;
                }

                strTemp = UiStringTable.UpdateLbl(strCurrPath, "Tips4Profile");
                if (strTemp != "null")
                {
                    _strTips4Profile = strTemp;
                }

                // For English locales the button captions are fixed English words and the labels
                // keep their XAML text. Other locales take both from the ini.
                if (lcid.Contains("en-"))
                {
                    btn_delete.SetupString = "DELETE";
                    btn_add.SetupString = "ADD";
                    btn_import.SetupString = "IMPORT";
                    btn_export.SetupString = "EXPORT";

                }
                else
                {
                    // Each translated label is also switched to Calibri. The same string is then
                    // reused as the matching button's SetupString.
                    strTemp = UiStringTable.UpdateLbl(strCurrPath, "add");
                    if (strTemp != "null")
                    {
                        lbl_add.Content = strTemp;
                        lbl_add.FontFamily = font;
                    }

                    if (strTemp != "null") btn_add.SetupString = strTemp;
                    strTemp = UiStringTable.UpdateLbl(strCurrPath,"delete");
                    if (strTemp != "null")
                    {
                        lbl_del.Content = strTemp;
                        lbl_del.FontFamily = font;
                    }

                    if (strTemp != "null") btn_delete.SetupString = strTemp;

                    strTemp = UiStringTable.UpdateLbl(strCurrPath, "export");
                    if (strTemp != "null")
                    {
                        lbl_export.Content = strTemp;
                        lbl_export.FontFamily = font;
                    }

                    if (strTemp != "null") btn_export.SetupString = strTemp;

                    strTemp = UiStringTable.UpdateLbl(strCurrPath, "import");
                    if (strTemp != "null")
                    {
                        lbl_import.Content = strTemp;
                        lbl_import.FontFamily = font;
                    }
                    if (strTemp != "null") btn_import.SetupString = strTemp;

                    strTemp = UiStringTable.UpdateLbl(strCurrPath, "save");
                    if (strTemp != "null")
                    {
                        lbl_save.Content = strTemp;
                        lbl_save.FontFamily = font;
                    }

                    // The back label uses the ini key "quit" and the reset label uses "reset".
                    strTemp = UiStringTable.UpdateLbl(strCurrPath,"quit");
                    if (strTemp != "null")
                    {
                        lbl_back.Content = strTemp;
                        lbl_back.FontFamily = font;
                    }

                    strTemp = UiStringTable.UpdateLbl(strCurrPath, "reset");
                    if (strTemp != "null")
                    {
                        lbl_clean.Content = strTemp;
                        lbl_clean.FontFamily = font;
                    }

                    strTemp = UiStringTable.UpdateLbl(strCurrPath, "profile");
                    if (strTemp != "null")
                    {
                        _strProfile = strTemp;
                    }

                    strTemp = UiStringTable.UpdateLbl(strCurrPath, "combokeys");
                    if (strTemp != "null")
                    {
                        _strComboKeys = strTemp;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Work is queued onto the window's dispatcher because the UI and pageMacro are touched
        /// here. Status On enables both devices and any other value disables both. The current
        /// profile is then saved, with the notice, and its filters are pushed again.
        /// </summary>
        void wmi_FilterCtrlEvent(int status)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Boolean bStatus = false;

                if (status == (int)DataCenter.GetWmiEvent.FilterCtrlStatus.On)
                {
                    bStatus = true;
                }
                pageMacro.IsKbEnable = bStatus;
                pageMacro.IsMouseEnable = bStatus;
                SaveCurrentProfile((ProfileItem)profile_box.SelectedItem, xmlFileName, true);
                SetKbData();
            }));
        }

        /// <summary>
        /// Scales the raw size by screen size. For example, a 1920x1080 screen gives an X scale of
        /// 3223/1920*1.2 ≈ 2.014 and a Y scale of 2006/1080*1.1 ≈ 2.043, so a raw width of 1600
        /// becomes about 794. Smaller screens give larger scales and smaller windows.
        /// </summary>
        void FitWindowSize()
        {
            double dbScreenWidth = SystemParameters.PrimaryScreenWidth;
            double dbScreenHeight = SystemParameters.PrimaryScreenHeight;

            double dbXScale = 3223 / dbScreenWidth * 1.2;
            double dbYScale = 2006 / dbScreenHeight * 1.1;

            Width = _dbRawWidth / dbXScale;
            Height = _dbRawHeight / dbYScale;

            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            this.InvalidateVisual();
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Closes the loading window only once the main window has drawn its content.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            loadingW.Close();
        }
        #region Profile Panel Chage Event

        /// <summary>
        /// The list rebuild picks the selected row from the IsSelected flags, so the profile loaded
        /// here is the one marked selected in the file.
        /// </summary>
        void UpdateUiAfterLoadFile()
        {
            UpdateProfileListBox();
            LoadProfile(profile_box.SelectedIndex);
            profile_box.ScrollIntoView(profile_box.SelectedItem);
        }

        /// <summary>
        /// Allows at most 13 profiles: at 12 items the check passes and a 13th is added, and at 13
        /// the notice is shown. The new name is the profile text plus the item count before adding,
        /// so with 3 items it becomes "Profile3".
        /// </summary>
        void AddProfile()
        {
            Console.WriteLine("add");
            if (profile_box.Items.Count > 12)
            {
                MessageBox.Show(_strProfileLimitNotice, _strComboKeys, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            else
            {
                IsLockSelected = true;
                profile_box.SelectionChanged -= profile_box_SelectionChanged;

                // Before switching away, the outgoing profile is unmarked and its page contents
                // are saved, with the notice, while iNowIndex still points at it.
                if (profile_box.Items.Count != 0)
                {
                    _profileInfo[iNowIndex].IsSelected = false;
                    SaveCurrentProfile((ProfileItem)profile_box.Items[iNowIndex], xmlFileName,true);
                }
                
                ProfileItem item = new ProfileItem(true);
                item.myName.Text = _strProfile + profile_box.Items.Count.ToString();

                profile_box.Items.Add(item);

                // SelectedIndex still points at the previous item here, so this clears that item's
                // highlight. ResetUi blanks the page for the empty new profile.
                if (profile_box.Items.Count >= 2)
                {
                    ProfileItem TempItem = (ProfileItem)profile_box.Items[profile_box.SelectedIndex];
                    TempItem.IsSelect = false;

                    //refresh UI
                    pageMacro.ResetUi();
                }

                // Appending the data entry keeps _profileInfo the same length as the list before
                // the new item is selected.
                ProfileInfo tempInfo = new ProfileInfo();

                tempInfo.ProfileName = item.myName.Text;
                tempInfo.ProfileIconPath = "";
                tempInfo.IsSelected = true;

                _profileInfo.Add(tempInfo);

                // The SelectionChanged handler is unhooked, so moving the selection here does not
                // start another save-and-reload.
                profile_box.SelectedIndex = profile_box.Items.Count - 1;
                iNowIndex = profile_box.SelectedIndex;
                
                // With the two lists now equal in length, this takes SaveCurrentProfile's update
                // branch: the blank page state is stored in the new profile and the file is
                // written without the notice.
                SaveCurrentProfile((ProfileItem)profile_box.Items[iNowIndex], xmlFileName, false);

                // Shows the down arrow in its active image once there are four or more items.
                if (profile_box.Items.Count >= 4)
                {
                    btn_arrowdown.Source = new ImageSourceConverter().ConvertFromString(
                        "pack://siteoforigin:,,,/MainImg/btn_arrowdown_mouseover.png") as ImageSource;
                }

                SetKbData();

                profile_box.ScrollIntoView(profile_box.SelectedItem);
                profile_box.SelectionChanged += profile_box_SelectionChanged;
                IsLockSelected = false;
            }
        }

        /// <summary>
        /// The last remaining profile cannot be deleted. The selected entry is removed and the
        /// first one is marked selected, so the rebuild selects it and resets iNowIndex. Nothing
        /// here writes the file; the removal reaches profile.xml on the next SaveCurrentProfile.
        /// </summary>
        void DeleteProfile()
        {
            if (profile_box.Items.Count == 1)
            {
                return;
            }

            IsLockSelected = true;
            profile_box.SelectionChanged -= profile_box_SelectionChanged;

            _profileInfo.RemoveAt(profile_box.SelectedIndex);
            _profileInfo[0].IsSelected = true;
      
            UpdateProfileListBox();
            SetKbData();

            LoadProfile(iNowIndex);

            profile_box.SelectionChanged += profile_box_SelectionChanged;
            IsLockSelected = false;
        }

        /// <summary>
        /// A file that loads replaces the in-memory profiles, rebuilds the list and is then copied
        /// into the app's own profile.xml. A file that fails leaves the current profiles untouched.
        /// IsLockSelected covers the whole load.
        /// </summary>
        void ImportProfile()
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Title = "Import profile";
            dlg.Filter = "XML Files (*.xml)|*.xml";

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                IsLockSelected = true;
                if (LoadXml(dlg.FileName))
                {                   
                    profile_box.SelectionChanged -= profile_box_SelectionChanged;

                    UpdateUiAfterLoadFile();
                    SetKbData();

                    profile_box.SelectionChanged += profile_box_SelectionChanged;
                    XmlRW.Save2Xml(_profileInfo,xmlFileName);
                }
                else
                {
                    MessageBox.Show("The format is not correct in this profile!", "Load fail", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                IsLockSelected = false;
            }
        }

        /// <summary>
        /// SaveCurrentProfile first stores the open page into the current profile, then writes
        /// every profile in _profileInfo to the chosen file. It also rewrites _profileInfo, not
        /// just the exported file.
        /// </summary>
        void ExportProfile()
        {
            SaveFileDialog dlg = new SaveFileDialog();

            dlg.Title = "Export profile";
            dlg.Filter = "XML Files (*.xml)|*.xml";

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                if (dlg.FileName != "")
                {
                    SaveCurrentProfile((ProfileItem)profile_box.SelectedItem, dlg.FileName, true);
                }
            }

        }

        /// <summary>
        /// A black save label means nothing is pending. pageMacro_NotifySaveEvent turns it white,
        /// and the back button checks that colour.
        /// </summary>
        void Save()
        {
            SaveCurrentProfile((ProfileItem)profile_box.SelectedItem, xmlFileName,true);
            SetKbData();
            lbl_save.Foreground = System.Windows.Media.Brushes.Black;
        }
        #endregion

        void SetKbColor()
        {
            pageKbcolor.LoadUi(_profileInfo[profile_box.SelectedIndex].kbColorData);
        }

        /// <summary>
        /// Both filters are cleared before anything is applied. With both devices disabled, no keys
        /// are pushed and the tray icon is set to 0. Otherwise each key is sent according to its
        /// action type, with other types skipped, and each device's filter is enabled or disabled
        /// on its own. For example, keyboard on and mouse off gives key data, SetKbEnableFilter,
        /// SetMouseDisableFilter and tray icon 1.
        /// </summary>
        void SetKbData()
        {
            setkb.SetKbCleanFilter();
            setkb.SetMouseCleanFilter();

            Boolean isKBEnable = _profileInfo[profile_box.SelectedIndex].IsKbEnable;
            Boolean isMouseEnable = _profileInfo[profile_box.SelectedIndex].IsMouseEnable;

            if (!isKBEnable && !isMouseEnable)
            {
                setkb.SetKbDisableFilter();
                setkb.SetMouseDisableFilter();
                wmi.UpdateTrayIcon(0);
                return;
            }
            else
            {
                wmi.UpdateTrayIcon(1);
                foreach (KeyInfo item in _profileInfo[profile_box.SelectedIndex].profileData)
                {
                    switch (item.ActionType)
                    {
                        case KeyGlobal.KeyActionType.Macro:
                            setkb.SetMacroKey(item);
                            break;
                        case KeyGlobal.KeyActionType.Program:
                            setkb.SetLaunchApp(item);
                            break;
                        case KeyGlobal.KeyActionType.Text:
                            setkb.SetTextMacro(item);
                            break;
                        case KeyGlobal.KeyActionType.Disable:
                            setkb.SetKeyDisable(item);
                            break;
                    }
                }

                if (isKBEnable)
                {
                    setkb.SetKbEnableFilter();
                }
                else
                {
                    setkb.SetKbDisableFilter();
                }

                if (isMouseEnable)
                {
                    setkb.SetMouseEnableFilter();
                }
                else
                {
                    setkb.SetMouseDisableFilter();
                }
            }
        }

        void Save2Xml(String filename)
        {
            XmlRW.Save2Xml(_profileInfo, filename);
        }

        /// <summary>
        /// Returns false when the file is missing, when XmlRW reports a failure, or when it returns
        /// no profiles. The constructor answers false with a fresh profile, and import answers it
        /// with an error message.
        /// </summary>
        bool LoadXml(String fileName)
        {
            if (!File.Exists(fileName))
            {
                return false;
            }

            // XmlRW fills a list of its own. It replaces _profileInfo only when the file loaded
            // and holds profiles; otherwise _profileInfo stays as it was.
            List<ProfileInfo> loadedInfo;

            if (!XmlRW.LoadXml(fileName, out loadedInfo))
            {
                return false;
            }

            if (loadedInfo.Count == 0)
            {
                return false;
            }

            _profileInfo = loadedInfo;
            return true;
        }

        /// <summary>
        /// If the selected index equals the data count, the list holds an item with no data yet,
        /// and a new entry is appended. Otherwise the page is written into _profileInfo[iNowIndex],
        /// not into the selected index, which lets callers save the outgoing profile before moving
        /// iNowIndex.
        /// </summary>
        void SaveCurrentProfile(ProfileItem SelecedItem, string filename,bool bSaveNotify)
        {
            Console.WriteLine("save currt");
            if (profile_box.SelectedIndex == _profileInfo.Count)
            {
                ProfileInfo nProfileInfo = new ProfileInfo();

                nProfileInfo.ProfileName = SelecedItem.ItemName;
                nProfileInfo.ProfileIndex = profile_box.SelectedIndex;
                iNowIndex = profile_box.SelectedIndex;

                nProfileInfo.profileData = pageMacro.Save();
                
                if (Support3LedKB)
                {
                     nProfileInfo.kbColorData = pageKbcolor.Save();
                }
                
                nProfileInfo.CurrentDevice = pageMacro.CurrentDevicePage;
                nProfileInfo.IsKbEnable = pageMacro.IsKbEnable;
                nProfileInfo.IsMouseEnable = pageMacro.IsMouseEnable;

                _profileInfo.Add(nProfileInfo);
            }
            else
            {
                _profileInfo[iNowIndex].profileData = pageMacro.Save();
                if (Support3LedKB)
                {
                    _profileInfo[iNowIndex].kbColorData = pageKbcolor.Save();
                }
                _profileInfo[iNowIndex].ProfileIndex = profile_box.SelectedIndex;
                _profileInfo[iNowIndex].CurrentDevice = pageMacro.CurrentDevicePage;
                _profileInfo[iNowIndex].IsKbEnable = pageMacro.IsKbEnable;
                _profileInfo[iNowIndex].IsMouseEnable = pageMacro.IsMouseEnable;
            }

            // On every save, each Program action across all profiles is renumbered in list order,
            // starting at 0x100. For example, two such keys in profile 0 get 0x100 and 0x101, and
            // one in profile 1 gets 0x102.
            int Applevel = 0x100;
            
            for (int i = 0; i < _profileInfo.Count; i++)
            {
                for (int j = 0; j < _profileInfo[i].profileData.Count; j++)
                {
                    if (_profileInfo[i].profileData[j].ActionType == KeyGlobal.KeyActionType.Program)
                    {
                        _profileInfo[i].profileData[j].AppEventId = Applevel;
                        Applevel++;
                    }
                }
            }

            // Always writes the whole profile list. The notice window appears only when
            // bSaveNotify is true.
            Save2Xml(filename);
            if (bSaveNotify)
            {
                SaveNotice sn = new SaveNotice();
                sn.Show();
            }
        }

        /// <summary>
        /// An index past the end only blanks the page. Otherwise the page is reset, its device view
        /// is set to the keyboard with the profile's enable flags, and the key and colour data are
        /// loaded. Exceptions are written to the console and the page stays as far as it got.
        /// </summary>
        void LoadProfile(int index)
        {
            try
            {
                if (index >= _profileInfo.Count)
                {
                    pageMacro.ResetUi();
                    return;
                }

                //clear first
                pageMacro.ResetUi();
                pageMacro.UpdateDevice((int)KeyGlobal.DeviceType.Keyboard,
                    _profileInfo[index].IsKbEnable,_profileInfo[index].IsMouseEnable);

                pageMacro.LoadUi(_profileInfo[index].profileData);
                if (Support3LedKB)
                {
                    pageKbcolor.LoadUi(_profileInfo[index].kbColorData);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        
        /// <summary>
        /// Rebuilds every list item from _profileInfo. Each item marked selected becomes the
        /// selection and sets iNowIndex, so if several are marked the last one wins.
        /// </summary>
        void UpdateProfileListBox()
        {
            profile_box.Items.Clear();

            foreach (ProfileInfo item in _profileInfo)
            {
                ProfileItem userControl = new ProfileItem(item.IsSelected);
                userControl.ItemName = item.ProfileName;
                userControl.ImageFileName = item.ProfileIconPath;
                profile_box.Items.Add(userControl);

                if (item.IsSelected)
                {
                    profile_box.SelectedItem = userControl;
                    iNowIndex = profile_box.Items.Count - 1;
                }
            }
            profile_box.ScrollIntoView(profile_box.SelectedItem);
        }

        /// <summary>
        /// Toggling a device saves and applies at once; the device and flag arguments are not read
        /// here.
        /// </summary>
        void pageMacro_DeviceEnableEvent(KeyGlobal.DeviceType device, bool bEnable)
        {
            Save();
        }

        void pageMacro_NotifySaveEvent()
        {
            // White marks unsaved changes. Save and reset turn it back to black.
            lbl_save.Foreground = System.Windows.Media.Brushes.White;
        }

        /// <summary>
        /// Macro and Static both show pageMacro, each in a different mode. The colour tab turns the
        /// LEDs on and refreshes the colour through wmi before showing the colour page. It then
        /// unlocks the profile panel, which also enables each filter flagged on in the selected
        /// profile.
        /// </summary>
        void page_TabSelectedEvent(Object sender, int tab)
        {
            switch (tab)
            {
                case (int)KeyGlobal.TabType.Macro:
                    myFrame.NavigationService.Navigate(pageMacro);
                    pageMacro.Change2Macro();
                    break;
                case (int)KeyGlobal.TabType.Static:
                    myFrame.NavigationService.Navigate(pageMacro);
                    pageMacro.Change2Static();
                    break;
                case (int)KeyGlobal.TabType.Kbcolor:
                    pageKbcolor.TurnOnLed();
                    setcolor.SetLEDKBOn();
                    wmi.UpdateKbColor();
                    myFrame.NavigationService.Navigate(pageKbcolor);
                    pageMacro_LockSelectionEvent(false);
                    break;
            }
        }

        /// <summary>
        /// Routes the profile panel buttons by sender. Clicks are ignored while IsLock is set.
        /// </summary>
        void Profile_MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            if (IsLock)
            {
                return;
            }

            if (sender == btn_delete)
            {
                DeleteProfile();
                return;
            }

            if (sender == btn_add)
            {
                AddProfile();
                return;
            }

            if (sender == btn_import)
            {
                ImportProfile();
                return;
            }

            if (sender == btn_export)
            {
                ExportProfile();
                return;
            }
        }
        
        /// <summary>
        /// The order matters. The outgoing profile is saved at the old iNowIndex first; moving
        /// iNowIndex earlier would write the old page into the newly chosen profile. Then the
        /// highlights and IsSelected flags are synced, the new profile is applied and loaded, and a
        /// quiet save stores the new selection flags.
        /// </summary>
        private void profile_box_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLockSelected)
            {
                return;
            }

            Console.WriteLine("profile_box_SelectionChanged");
            SaveCurrentProfile((ProfileItem)profile_box.Items[iNowIndex], xmlFileName, true);


            for (int i = 0; i < profile_box.Items.Count; i++)
            {
                ProfileItem item = (ProfileItem)profile_box.Items[i];

                if (i == profile_box.SelectedIndex)
                {
                    item.IsSelect = true;
                }
                else
                {
                    item.IsSelect = false;
                }

                // Relies on _profileInfo having at least as many entries as the list.
                _profileInfo[i].IsSelected = item.IsSelect;
            }

            iNowIndex = profile_box.SelectedIndex;
            SetKbData();
            LoadProfile(profile_box.SelectedIndex);
            SaveCurrentProfile((ProfileItem)profile_box.Items[iNowIndex], xmlFileName, false);
        }

        /// <summary>
        /// Reaches the ListBox's ScrollViewer through the first child of its template and moves the
        /// vertical offset by one unit per click.
        /// </summary>
        void btn_arrow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Decorator border = VisualTreeHelper.GetChild(profile_box, 0) as Decorator;
            ScrollViewer _scrollviewer = border.Child as ScrollViewer;

            if (_scrollviewer != null)
            {
                if (sender == btn_arrowdown)
                {
                    _scrollviewer.ScrollToVerticalOffset(_scrollviewer.VerticalOffset + 1);
                }
                else if (sender == btn_arrowup)
                {
                    _scrollviewer.ScrollToVerticalOffset(_scrollviewer.VerticalOffset - 1);
                }
            }
        }

        /// <summary>
        /// Opens the editor modally. Its ProfileEditEvent updates the list item live. After the
        /// dialog closes, its IconPath and ProfileName are copied into the selected profile
        /// whatever the outcome. They reach the file on the next save.
        /// </summary>
        private void profile_box_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsLock)
            {
                return;
            }

            if (profile_box.SelectedItem != null)
            {
                pageMacro.Tips = _strTips4ProfileEdit;
                ProfileEditor pe = new ProfileEditor();
                
                pe.ProfileEditEvent += pe_ProfileEditEvent;
                pe.ShowDialog();
                
                _profileInfo[profile_box.SelectedIndex].ProfileIconPath = pe.IconPath;
                _profileInfo[profile_box.SelectedIndex].ProfileName = pe.ProfileName;
            }
        }

        /// <summary>
        /// Updates only the visible item. _profileInfo is updated after the editor closes.
        /// </summary>
        void pe_ProfileEditEvent(String name, System.Windows.Media.ImageSource source)
        {
            ProfileItem item = (ProfileItem)profile_box.Items[profile_box.SelectedIndex];

            item.myName.Text = name;
            item.myImage.Source = source;
        }

        /// <summary>
        /// The up arrow is dimmed at the top. The down arrow is dimmed when the viewport bottom
        /// meets the extent: with extent 10, viewport 4 and offset 6, 4+6 = 10, so it is off. A sum
        /// above the extent leaves the down arrow unchanged.
        /// </summary>
        private void profile_box_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.VerticalOffset == 0)
            {
                btn_arrowup.Source = new ImageSourceConverter().ConvertFromString(
                    "pack://siteoforigin:,,,/MainImg/btn_arrowup_off.png") as ImageSource;
            }
            else
            {
                btn_arrowup.Source = new ImageSourceConverter().ConvertFromString(
                    "pack://siteoforigin:,,,/MainImg/btn_arrowup_mouseover.png") as ImageSource;
            }

            if ((e.ViewportHeight + e.VerticalOffset) == e.ExtentHeight)
            {
                btn_arrowdown.Source = new ImageSourceConverter().ConvertFromString(
                    "pack://siteoforigin:,,,/MainImg/btn_arrowdown_off.png") as ImageSource;
            }
            else if ((e.ViewportHeight + e.VerticalOffset) < e.ExtentHeight)
            {
                btn_arrowdown.Source = new ImageSourceConverter().ConvertFromString(
                    "pack://siteoforigin:,,,/MainImg/btn_arrowdown_mouseover.png") as ImageSource;
            }
        }
 
        /// <summary>
        /// Also refreshes the colour through wmi when colour is supported.
        /// </summary>
        void btn_save_MouseLeftBtnDown(object sender, MouseButtonEventArgs e)
        {
            if (IsLock)
            {
                return;
            }
            Save();
            if (Support3LedKB)
            {
                wmi.UpdateKbColor();
            }
        }

        /// <summary>
        /// With unsaved changes, the user confirms exit: OK exits and Cancel stays. Without pending
        /// changes, the process exits at once through Environment.Exit.
        /// </summary>
        void btn_back_MouseLeftBtnDown(object sender, MouseButtonEventArgs e)
        {
            if (lbl_save.Foreground == Brushes.White)
            {
                MessageBoxResult result = MessageBox.Show(_strBackNotice, _strComboKeys, MessageBoxButton.OKCancel, MessageBoxImage.Question);

                if (result == MessageBoxResult.OK)
                {
                    Environment.Exit(0);
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    return;
                }
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// After confirmation, clears both filters, blanks the macro page and the colour page, and
        /// saves that empty state into the current profile with the notice. It then marks nothing
        /// pending and sets the tray icon to 0.
        /// </summary>
        void btn_clean_MouseLeftBtnDown(object sender, MouseButtonEventArgs e)
        {
            if (IsLock)
            {
                return;
            }

            MessageBoxResult result = MessageBox.Show(_strCleanNotice, _strComboKeys, MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                setkb.SetKbCleanFilter();
                setkb.SetMouseCleanFilter();
                pageMacro.ResetUi();
                if (Support3LedKB)
                {
                    pageKbcolor.Reset();
                }
                SaveCurrentProfile((ProfileItem)profile_box.SelectedItem, xmlFileName, true);
                lbl_save.Foreground = System.Windows.Media.Brushes.Black;
                wmi.UpdateTrayIcon(0);
            }
        }

        void pageMacro_NotifyDragMoveEvent()
        {
            // Lets a drag on the page move the whole window.
            DragMove();
        }

        void pageMacro_Lock4StaEvent(Page_KB.StaState state)
        {
            // Every state starts by covering the profile panel; only NotLock uncovers it. A state
            // not listed below leaves just this cover in place.
            profile_disable.Visibility = System.Windows.Visibility.Visible;

            // Recording states hide Save and Reset but leave the profile panel usable. Playback
            // locks every profile action and dims the bottom row. NotLock uncovers the profile
            // panel, restores the buttons and marks the page as having unsaved changes.
            switch (state)
            {
                case Page_KB.StaState.MacroRecordStart_TextMacroKeySelect:
                    IsLock = false;
                    lastrow_disable.Visibility = System.Windows.Visibility.Hidden;
                    btn_clean.Visibility = System.Windows.Visibility.Hidden;
                    img_clean.Visibility = System.Windows.Visibility.Hidden;
                    lbl_clean.Visibility = System.Windows.Visibility.Hidden;
                    btn_save.Visibility = System.Windows.Visibility.Hidden;
                    btn_save_img.Visibility = System.Windows.Visibility.Hidden;
                    lbl_save.Visibility = System.Windows.Visibility.Hidden;
                    break;

                case Page_KB.StaState.MacroRecordEnd_TextMacroKey:
                    IsLock = false;
                    lastrow_disable.Visibility = System.Windows.Visibility.Hidden;
                    btn_clean.Visibility = System.Windows.Visibility.Hidden;
                    img_clean.Visibility = System.Windows.Visibility.Hidden;
                    lbl_clean.Visibility = System.Windows.Visibility.Hidden;
                    btn_save.Visibility = System.Windows.Visibility.Hidden;
                    btn_save_img.Visibility = System.Windows.Visibility.Hidden;
                    lbl_save.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case Page_KB.StaState.MacroPlayAction:
                    IsLock = true;
                    lastrow_disable.Visibility = System.Windows.Visibility.Visible;
                    break;
                    
                case Page_KB.StaState.NotLock:
                    IsLock = false;
                    profile_disable.Visibility = System.Windows.Visibility.Hidden;
                    lastrow_disable.Visibility = System.Windows.Visibility.Hidden;
                    btn_clean.Visibility = System.Windows.Visibility.Visible;
                    img_clean.Visibility = System.Windows.Visibility.Visible;
                    lbl_clean.Visibility = System.Windows.Visibility.Visible;
                    btn_save.Visibility = System.Windows.Visibility.Visible;
                    btn_save_img.Visibility = System.Windows.Visibility.Visible;
                    lbl_save.Visibility = System.Windows.Visibility.Visible;
                    lbl_save.Foreground = System.Windows.Media.Brushes.White;
                    break;
            }
        }

        /// <summary>
        /// Locking shows the no-entry cursor, hides Save and Reset, covers the profile panel and
        /// disables both filters. Unlocking restores the panel and re-enables only the filters
        /// flagged on in the selected profile. A device flagged off is left as it was.
        /// </summary>
        void pageMacro_LockSelectionEvent(bool bLock)
        {
            IsLock = bLock;
            Cursor MyCursor;

            if (IsLock)
            {
                MyCursor = System.Windows.Input.Cursors.No;
                profile_disable.Visibility = System.Windows.Visibility.Visible;
                btn_clean.Visibility = System.Windows.Visibility.Hidden;
                img_clean.Visibility = System.Windows.Visibility.Hidden;
                lbl_clean.Visibility = System.Windows.Visibility.Hidden;
                btn_save.Visibility = System.Windows.Visibility.Hidden;
                btn_save_img.Visibility = System.Windows.Visibility.Hidden;
                lbl_save.Visibility = System.Windows.Visibility.Hidden;

                setkb.SetKbDisableFilter();
                setkb.SetMouseDisableFilter();

            }
            else
            {
                MyCursor = System.Windows.Input.Cursors.Hand;
                profile_disable.Visibility = System.Windows.Visibility.Hidden;
                btn_clean.Visibility = System.Windows.Visibility.Visible;
                img_clean.Visibility = System.Windows.Visibility.Visible;
                lbl_clean.Visibility = System.Windows.Visibility.Visible;
                btn_save.Visibility = System.Windows.Visibility.Visible;
                btn_save_img.Visibility = System.Windows.Visibility.Visible;
                lbl_save.Visibility = System.Windows.Visibility.Visible;

                if (_profileInfo[profile_box.SelectedIndex].IsKbEnable)
                {
                    setkb.SetKbEnableFilter();
                }
                if (_profileInfo[profile_box.SelectedIndex].IsMouseEnable)
                {
                    setkb.SetMouseEnableFilter();
                }
            }
            profile_box.Cursor = MyCursor;

            lbl_add.Cursor = MyCursor;
            lbl_del.Cursor = MyCursor;
            lbl_export.Cursor = MyCursor;
            lbl_import.Cursor = MyCursor;
        }

        /// <summary>
        /// The rectangle's Tag picks the button: "0" back, "1" save, "2" reset. Each lights its
        /// image and shows its tip, and any other tag does nothing.
        /// </summary>
        void btn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (((Rectangle)sender).Tag.ToString() == "0")
            {
                btn_back_img.Opacity = 1.0;
                pageMacro.Tips = _strTips4Back;
            }
            else if (((Rectangle)sender).Tag.ToString() == "1")
            {
                btn_save_img.Opacity = 1.0;
                pageMacro.Tips = _strTips4Save;
            }
            else if (((Rectangle)sender).Tag.ToString() == "2")
            {
                img_clean.Opacity = 1.0;
                pageMacro.Tips = _strTips4CleanAll;
            }
        }

        /// <summary>
        /// Returns the tagged button's image to half opacity. The tip text stays as set on enter.
        /// </summary>
        void btn_MouseLeave(object sender, MouseEventArgs e)
        {
            if (((Rectangle)sender).Tag.ToString() == "0")
            {
                btn_back_img.Opacity = 0.5;
            }
            else if (((Rectangle)sender).Tag.ToString() == "1")
            {
                btn_save_img.Opacity = 0.5;
            }
            else if (((Rectangle)sender).Tag.ToString() == "2")
            {
                img_clean.Opacity = 0.5;
            }
        }

        /// <summary>
        /// Hovering the profile list or its background shows the profile tip on pageMacro.
        /// </summary>
        private void profile_box_MouseEnter(object sender, MouseEventArgs e)
        {
            pageMacro.Tips = _strTips4Profile;
        }

        private void profile_bg_MouseEnter(object sender, MouseEventArgs e)
        {
            pageMacro.Tips = _strTips4Profile;
        }

    }
}
