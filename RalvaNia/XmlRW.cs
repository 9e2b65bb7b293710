/*
 * Serializes a list of ProfileInfo objects, with their key assignments and optional keyboard color
 * settings, to an XML file and reads them back. Save2Xml builds a root element holding one
 * Profile_ element per profile, each with Set_ children for assigned keys, action-specific
 * grandchildren and, when oem.ini enables it, a ColorKb block. LoadXml walks the same shape back
 * into new objects, skipping keys or color blocks that fail to parse, and reports overall failure
 * through its return value. LoadActiveProfile reads only the first selected profile and lets parse
 * errors reach its caller. AddMacroKeyData is the shared reader for Macro, StartKey and SendKey
 * entries used by both loaders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using DataCenter;
using System.Windows.Media;

namespace RalvaNia
{
    /// <summary>
    /// Holds no state: every member is static and each call builds or loads its own XmlDocument.
    /// </summary>
    public class XmlRW
    {
        /// <summary>
        /// Booleans are stored as 0 or 1 and the Device and Action enums as their integer values,
        /// which is the form LoadXml converts back; KeyMakeBreak is stored as its enum name.
        /// </summary>
        public static void Save2Xml(List<ProfileInfo> _profileInfo, string filename)                // 寫入
        {
            XmlDocument xmlDoc = new XmlDocument();

            //declaration
            var xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            xmlDoc.AppendChild(xmldecl);

            //root node
            XmlElement root = xmlDoc.CreateElement("root");
            xmlDoc.AppendChild(root);

            // Path of oem.ini in the folder of the running executable; the flag read from it
            // decides, for every profile, whether the ColorKb block is written.
            string path = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + "\\oem.ini";
            bool isHaveKbPage = UiStringTable.GetSupport3LedKB(path);

            // TmpCount numbers Set_ elements from 1 within each profile; TmpCount1 numbers a
            // macro's Index_ elements from 0.
            int TmpCount = 0;
            int TmpCount1 = 0;

            foreach (ProfileInfo _profile in _profileInfo)
            {
                XmlElement profile = xmlDoc.CreateElement("Profile_" + _profile.ProfileIndex.ToString());     // <Profile_x, Name="">       < Set_x, Device="" KeyCode="" UiName="" Action="">    <Index_x KeyCode="" 
                profile.SetAttribute("Name", _profile.ProfileName);                                                                                                                                      //                                                                                                        Devicd="" KeyCode="" UiNme=""  />          
                profile.SetAttribute("IsSelected", Convert.ToInt32(_profile.IsSelected).ToString());
                // Each selected profile overwrites root's Active attribute, so if several are
                // selected the last one wins; LoadXml and LoadActiveProfile read IsSelected on
                // each profile instead.
                if (_profile.IsSelected)
                    root.SetAttribute("Active", _profile.ProfileIndex.ToString());
                profile.SetAttribute("CurrentDevice", _profile.CurrentDevice.ToString());
                profile.SetAttribute("IsKbEnable", Convert.ToInt32(_profile.IsKbEnable).ToString());
                profile.SetAttribute("IsMouseEnable", Convert.ToInt32(_profile.IsMouseEnable).ToString());
                profile.SetAttribute("Icon", _profile.ProfileIconPath);
                root.AppendChild(profile);

                TmpCount = 0;
                TmpCount1 = 0;
                foreach (KeyInfo xdata in _profile.profileData)
                {
                    // The counter advances before the NA check, so unassigned keys leave gaps:
                    // keys [Macro, NA, Program] produce Set_1 and Set_3. LoadXml ignores the
                    // number, so after a reload the list holds only the assigned keys, in their
                    // original order.
                    TmpCount++;

                    if (xdata.ActionType != KeyGlobal.KeyActionType.NA)
                    {
                        XmlElement data = xmlDoc.CreateElement("Set_" + TmpCount.ToString());
                        data.SetAttribute("Device", Convert.ToString((int)xdata.Device));                       // 1:Keyboard or 2:Mouse or 3:Game Operation
                        data.SetAttribute("KeyCode", xdata.KeyCode.ToString());                                 // Key Code
                        data.SetAttribute("UiName", xdata.KeyName);                                             // UI Name
                        data.SetAttribute("KeyDisplay", xdata.KeyDisplay);                                      // Key Display String
                        data.SetAttribute("Action", Convert.ToString((int)xdata.ActionType));                   // Action 1:Macro or 2:Program or 3:General Text Input
                        data.SetAttribute("IsKeypressDelay", Convert.ToInt32(xdata.IsKeypressDelay).ToString());


                        data.SetAttribute("Tip", xdata.Tip);             // Tip字串 , For 報橘按鍵 查看目前按鍵是否被reset回預設值
                        profile.AppendChild(data);


                        switch (xdata.ActionType)
                        {
                            case KeyGlobal.KeyActionType.Macro:
                                // Index_ numbers restart at 0 for each key and follow list order;
                                // reading back appends entries in document order and never parses
                                // the number.
                                TmpCount1 = 0;
                                foreach (MacrokeyContent ydata in xdata.MacroKey)
                                {
                                    XmlElement xindex = xmlDoc.CreateElement("Index_" + TmpCount1.ToString());
                                    xindex.SetAttribute("KeyCode", ydata.KeyCode.ToString());
                                    xindex.SetAttribute("KeysGroup", ydata.KeysGroup.ToString());
                                    // Written as the enum name; AddMacroKeyData recognises only
                                    // the names KeyMake and KeyBreak when reading it back.
                                    xindex.SetAttribute("KeyMakeBreak", ydata.KeyMakeBreak.ToString());
                                    xindex.SetAttribute("KeyDelay", ydata.KeyDelay.ToString());
                                    xindex.SetAttribute("KeyDisplay", ydata.KeyDisplay);
                                    TmpCount1++;
                                    data.AppendChild(xindex);
                                }
                                break;

                            case KeyGlobal.KeyActionType.Program:
                                TmpCount1 = 0;
                                // Program keys get a single Index_0 child holding the application
                                // path and event id.
                                XmlElement xindex1 = xmlDoc.CreateElement("Index_" + TmpCount1.ToString());
                                xindex1.SetAttribute("AppPath", xdata.AppPath);
                                xindex1.SetAttribute("AppEventId", xdata.AppEventId.ToString());
                                data.AppendChild(xindex1);
                                break;

                            case KeyGlobal.KeyActionType.Text:
                                // Text keys are written as all StartKey elements, then one Text
                                // element, then all SendKey elements; no KeysGroup is written
                                // here, matching AddMacroKeyData, which reads KeysGroup only for
                                // Macro.
                                foreach (MacrokeyContent ydata in xdata.StartKey)
                                {
                                    XmlElement xindex = xmlDoc.CreateElement("StartKey");
                                    xindex.SetAttribute("KeyCode", ydata.KeyCode.ToString());
                                    xindex.SetAttribute("KeyMakeBreak", ydata.KeyMakeBreak.ToString());
                                    xindex.SetAttribute("KeyDelay", ydata.KeyDelay.ToString());
                                    xindex.SetAttribute("KeyDisplay", ydata.KeyDisplay);
                                    data.AppendChild(xindex);
                                }

                                XmlElement xindex3 = xmlDoc.CreateElement("Text");
                                xindex3.SetAttribute("TextContent", xdata.TextContent);
                                data.AppendChild(xindex3);

                                foreach (MacrokeyContent ydata in xdata.SendKey)
                                {
                                    XmlElement xindex = xmlDoc.CreateElement("SendKey");
                                    xindex.SetAttribute("KeyCode", ydata.KeyCode.ToString());
                                    xindex.SetAttribute("KeyMakeBreak", ydata.KeyMakeBreak.ToString());
                                    xindex.SetAttribute("KeyDelay", ydata.KeyDelay.ToString());
                                    xindex.SetAttribute("KeyDisplay", ydata.KeyDisplay);
                                    data.AppendChild(xindex);
                                }
                                break;
                        }
                    }
                }


                if (isHaveKbPage)
                {
                    // Add color page data 2017.6.6
                    XmlElement color = xmlDoc.CreateElement("ColorKb");
                    color.SetAttribute("ActiveGroup", Convert.ToString(_profile.kbColorData.ActiveGroup));
                    color.SetAttribute("Brightness", Convert.ToString(_profile.kbColorData.Brightness));
                    color.SetAttribute("Mode", Convert.ToString(_profile.kbColorData.Mode));
                    profile.AppendChild(color); // Add  < Color, ActiveGroup"">

                    // Group_Left's count drives the loop, so every other group list needs at least
                    // that many entries, otherwise indexing throws ArgumentOutOfRangeException
                    // before Save runs and no file is written.
                    for (int j = 0; j < _profile.kbColorData.Group_Left.Count; j++)
                    {
                        // Each GroupN element stores one color per region as the value's ToString
                        // text; LoadXml rebuilds the lists by appending in child order and ignores
                        // N.
                        XmlElement group = xmlDoc.CreateElement("Group" + j);
                        group.SetAttribute("Group_Left", _profile.kbColorData.Group_Left[j].ToString());
                        group.SetAttribute("Group_Mid", _profile.kbColorData.Group_Mid[j].ToString());
                        group.SetAttribute("Group_Right", _profile.kbColorData.Group_Right[j].ToString());
                        group.SetAttribute("Group_Tp", _profile.kbColorData.Group_Tp[j].ToString());
                        group.SetAttribute("Group_LightBar", _profile.kbColorData.Group_LightBar[j].ToString());
                        group.SetAttribute("Group_KbAll", _profile.kbColorData.Group_KbAll[j].ToString());

                        color.AppendChild(group);
                    }
                }
            }

            // XmlDocument.Save replaces any existing file at filename.
            xmlDoc.Save(filename);
        }

        /// <summary>
        /// Returns false when the file can't be loaded or a profile-level attribute is missing or
        /// malformed; _profileInfo then keeps the profiles completed before the error. A document
        /// element not named root yields true with an empty list.
        /// </summary>
        public static bool LoadXml(string filename, out List<ProfileInfo> _profileInfo)       // 讀取
        {
            _profileInfo = new List<ProfileInfo>();

            try
            {
                XmlDocument xmlDoc = new XmlDocument();                                        // << <root>... >> 按順序讀取 
                // With no resolver, Load does not fetch external DTDs or entities referenced by
                // the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(filename);

                // An XML document has exactly one document element, so this list holds zero or one
                // node.
                XmlNodeList root = xmlDoc.SelectNodes("root");                                 // root 下 Profile_X  複數 表示有幾個Porfile

                for (int i = 0; i < root.Count; i++)
                {
                    // Every child of root is read as a profile whatever its element name. The
                    // Profile_ number is not used: ProfileIndex is the profile's position.
                    foreach (System.Xml.XmlNode profile in root.Item(i).ChildNodes)
                    {
                        ProfileInfo _profile = new ProfileInfo();
                        // A missing attribute makes the indexer return null and the Value access
                        // throws; a non-element child such as an XML comment has no attributes at
                        // all. Either case ends the whole load with false.
                        _profile.ProfileName = profile.Attributes["Name"].Value;
                        // 0 reads as false and any other integer as true; text that is not an
                        // integer throws FormatException.
                        _profile.IsSelected = Convert.ToBoolean(Convert.ToInt32(profile.Attributes["IsSelected"].Value));
                        _profile.CurrentDevice = Convert.ToInt32(profile.Attributes["CurrentDevice"].Value);
                        _profile.IsKbEnable = Convert.ToBoolean(Convert.ToInt32(profile.Attributes["IsKbEnable"].Value));
                        _profile.IsMouseEnable = Convert.ToBoolean(Convert.ToInt32(profile.Attributes["IsMouseEnable"].Value));
                        _profile.ProfileIconPath = profile.Attributes["Icon"].Value;
                        _profile.ProfileIndex = _profileInfo.Count;

                        foreach (System.Xml.XmlNode data in profile.ChildNodes)
                        {
                            // Matched with Contains, so any child whose name includes Set_ is read
                            // as a key.
                            if (data.Name.Contains("Set_"))
                            {
                                // A key that fails to parse is dropped on its own; the rest of the
                                // profile still loads.
                                try
                                {
                                    KeyInfo _data = new KeyInfo();
                                    _data.Device = (KeyGlobal.DeviceType)Convert.ToInt32(data.Attributes["Device"].Value);
                                    _data.ActionType = (KeyGlobal.KeyActionType)Convert.ToInt32(data.Attributes["Action"].Value);
                                    _data.KeyCode = Convert.ToInt32(data.Attributes["KeyCode"].Value);
                                    _data.KeyDisplay = data.Attributes["KeyDisplay"].Value;
                                    _data.KeyName = data.Attributes["UiName"].Value;
                                    _data.Tip = data.Attributes["Tip"].Value;

                                    _data.IsKeypressDelay = Convert.ToBoolean(Convert.ToInt32(data.Attributes["IsKeypressDelay"].Value));

                                    // Children are handled by the key's action type. For Program,
                                    // each child overwrites AppPath and AppEventId, so the last
                                    // one wins; for a type with no case here, children are
                                    // ignored.
                                    foreach (System.Xml.XmlNode TmpData in data.ChildNodes)
                                    {
                                        switch (_data.ActionType)
                                        {
                                            case KeyGlobal.KeyActionType.Macro:
                                                _data.MacroKey = AddMacroKeyData(TmpData, _data.MacroKey, KeyGlobal.KeyActionType.Macro);
                                                break;

                                            case KeyGlobal.KeyActionType.Program:
                                                _data.AppPath = TmpData.Attributes["AppPath"].Value;
                                                _data.AppEventId = Convert.ToInt32(TmpData.Attributes["AppEventId"].Value);
                                                break;

                                            case KeyGlobal.KeyActionType.Text:
                                                // The three names are tested independently; StartKey
                                                // and SendKey do not contain Text, so each element
                                                // written by Save2Xml matches exactly one branch.
                                                if (TmpData.Name.Contains("StartKey"))
                                                {
                                                    _data.StartKey = AddMacroKeyData(TmpData, _data.StartKey, KeyGlobal.KeyActionType.Text);
                                                }

                                                if (TmpData.Name.Contains("Text"))
                                                {
                                                    _data.TextContent = TmpData.Attributes["TextContent"].Value;
                                                }

                                                if (TmpData.Name.Contains("SendKey"))
                                                {
                                                    _data.SendKey = AddMacroKeyData(TmpData, _data.SendKey, KeyGlobal.KeyActionType.Text);
                                                }
                                                break;
                                        }

                                    }

                                    _profile.profileData.Add(_data);
                                }
                                catch
                                {
                                }
                                
                            }

                            // Add color page data 2017.6.6
                            if (data.Name.Contains("ColorKb"))
                            {
                                // A ColorKb block that fails to parse leaves kbColorData as
                                // created by new ProfileInfo and does not affect the keys already
                                // read.
                                try
                                {
                                    string strColor = "";

                                    DevicePage.KbColorStruct Kbcolor = new DevicePage.KbColorStruct();

                                    Kbcolor.ActiveGroup = Convert.ToInt32(data.Attributes["ActiveGroup"].Value);
                                    Kbcolor.Brightness = Convert.ToInt32(data.Attributes["Brightness"].Value);
                                    Kbcolor.Mode = Convert.ToInt32(data.Attributes["Mode"].Value);

                                    // Each GroupN child adds one entry to every region list, so
                                    // all six lists end up the same length, in document order.
                                    foreach (XmlNode subcolor in data.ChildNodes)
                                    {
                                        strColor = subcolor.Attributes["Group_Left"].Value;
                                        Kbcolor.Group_Left.Add(MyColorTranslator(strColor));

                                        strColor = subcolor.Attributes["Group_Mid"].Value;
                                        Kbcolor.Group_Mid.Add(MyColorTranslator(strColor));

                                        strColor = subcolor.Attributes["Group_Right"].Value;
                                        Kbcolor.Group_Right.Add(MyColorTranslator(strColor));

                                        strColor = subcolor.Attributes["Group_Tp"].Value;
                                        Kbcolor.Group_Tp.Add(MyColorTranslator(strColor));

                                        strColor = subcolor.Attributes["Group_LightBar"].Value;
                                        Kbcolor.Group_LightBar.Add(MyColorTranslator(strColor));

                                        strColor = subcolor.Attributes["Group_KbAll"].Value;
                                        Kbcolor.Group_KbAll.Add(MyColorTranslator(strColor));
                                    }

                                    _profile.kbColorData = Kbcolor;
                                }
                                catch
                                {
                                }
                            }
                        }
                        // The profile is added only after all its children are read, so a
                        // profile-level failure never leaves a half-built entry in the list.
                        _profileInfo.Add(_profile);
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses an HTML-style color string through System.Drawing and converts it to a WPF color;
        /// alpha is dropped because FromRgb takes only R, G and B, so the result is opaque.
        /// Example: #102030 gives R=0x10, G=0x20, B=0x30, A=255. Unparseable text throws, which
        /// LoadXml's ColorKb catch absorbs.
        /// </summary>
        private static System.Windows.Media.Color MyColorTranslator(string strColor)
        {
            System.Drawing.Color result = System.Drawing.ColorTranslator.FromHtml(strColor);
            return System.Windows.Media.Color.FromRgb(result.R, result.G, result.B);
        }


        /// <summary>
        /// Returns the first profile whose IsSelected is nonzero as soon as it is read; with no
        /// such profile it returns an empty new ProfileInfo. There is no try/catch, so load or
        /// parse errors reach the caller.
        /// </summary>
        public static ProfileInfo LoadActiveProfile(string filename)                                    // for ADM.exe
        {
            ProfileInfo _profile = new ProfileInfo();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(filename);

            XmlNodeList root = xmlDoc.SelectNodes("root");                                 // root 下 Profile_X  複數 表示有幾個Porfile

            // The position of each profile among root's children, which is its ProfileIndex.
            int profilePosition = 0;

            for (int i = 0; i < root.Count; i++)
            {
                foreach (System.Xml.XmlNode profile in root.Item(i).ChildNodes)
                {
                    bool isActive = Convert.ToBoolean(Convert.ToInt32(profile.Attributes["IsSelected"].Value));

                    if (isActive)
                    {
                        _profile.ProfileName            = profile.Attributes["Name"].Value;
                        _profile.IsSelected             = isActive;
                        _profile.ProfileIconPath        = profile.Attributes["Icon"].Value;
                        _profile.ProfileIndex           = profilePosition;
                        _profile.CurrentDevice          = Convert.ToInt32(profile.Attributes["CurrentDevice"].Value);
                        _profile.IsKbEnable             = Convert.ToBoolean(Convert.ToInt32(profile.Attributes["IsKbEnable"].Value));
                        _profile.IsMouseEnable          = Convert.ToBoolean(Convert.ToInt32(profile.Attributes["IsMouseEnable"].Value));
                        
                        foreach (System.Xml.XmlNode data in profile.ChildNodes)
                        {
                            // Key entries here set only ActionType, IsKeypressDelay, KeyCode,
                            // KeyDisplay and Tip plus the action's children; Device and UiName are
                            // not read, a bad key throws instead of being skipped, and ColorKb is
                            // not read.
                            if (!data.Name.Contains("Set_")) continue;
                            KeyInfo _data = new KeyInfo();
                            _data.ActionType = (KeyGlobal.KeyActionType)Convert.ToInt32(data.Attributes["Action"].Value);

                            _data.IsKeypressDelay = Convert.ToBoolean(Convert.ToInt32(data.Attributes["IsKeypressDelay"].Value));
                            _data.KeyCode = Convert.ToInt32(data.Attributes["KeyCode"].Value);
                            _data.KeyDisplay = data.Attributes["KeyDisplay"].Value;
                            _data.Tip = data.Attributes["Tip"].Value;

                            foreach (System.Xml.XmlNode tempdata in data.ChildNodes)
                            {
                                switch (_data.ActionType)
                                {
                                    case KeyGlobal.KeyActionType.Macro:
                                        _data.MacroKey = AddMacroKeyData(tempdata, _data.MacroKey, KeyGlobal.KeyActionType.Macro);
                                        break;

                                    case KeyGlobal.KeyActionType.Program:
                                        _data.AppPath = tempdata.Attributes["AppPath"].Value;
                                        _data.AppEventId = Convert.ToInt32(tempdata.Attributes["AppEventId"].Value);
                                        break;

                                    case KeyGlobal.KeyActionType.Text:
                                        // Matches on Start rather than StartKey; for files written
                                        // by Save2Xml the outcome is the same.
                                        if (tempdata.Name.Contains("Start"))
                                        {
                                            _data.StartKey = AddMacroKeyData(tempdata, _data.StartKey, KeyGlobal.KeyActionType.Text);
                                        }

                                        if (tempdata.Name.Contains("Text"))
                                        {
                                            _data.TextContent = tempdata.Attributes["TextContent"].Value;
                                        }

                                        if (tempdata.Name.Contains("SendKey"))
                                        {
                                            _data.SendKey = AddMacroKeyData(tempdata, _data.SendKey, KeyGlobal.KeyActionType.Text);
                                        }
                                        break;
                                }
                            }
                            _profile.profileData.Add(_data);
                        }

                        return _profile;
                    }
                    // Counts profiles passed before the active one, so ProfileIndex equals
                    // LoadXml's for the same file: if the second child is selected, ProfileIndex
                    // is 1.
                    profilePosition++;
                }
            }
            return _profile;
        }

        /// <summary>
        /// Parses one key-step element, appends it to the given list and returns that same list, so
        /// callers assign the result back to the field they passed in.
        /// </summary>
        private static List<MacrokeyContent> AddMacroKeyData(XmlNode data, List<MacrokeyContent> MacroKey, KeyGlobal.KeyActionType action)           // 讀取 MacroKey 部分
        {
            MacrokeyContent _MacroKey = new MacrokeyContent();
            _MacroKey.KeyCode = Convert.ToInt32(data.Attributes["KeyCode"].Value);

            // A KeyMakeBreak value other than KeyMake or KeyBreak leaves the field at whatever
            // MacrokeyContent's constructor set.
            if (data.Attributes["KeyMakeBreak"].Value == "KeyMake")
                _MacroKey.KeyMakeBreak = KeyGlobal.MakeBreak.KeyMake;
            else if (data.Attributes["KeyMakeBreak"].Value == "KeyBreak")
                _MacroKey.KeyMakeBreak = KeyGlobal.MakeBreak.KeyBreak;

            _MacroKey.KeyDelay = Convert.ToInt32(data.Attributes["KeyDelay"].Value);
            _MacroKey.KeyDisplay = data.Attributes["KeyDisplay"].Value;

            // Only Macro steps carry KeysGroup; Text steps are written without it, so reading it
            // for them would throw on the null attribute.
            if (action == KeyGlobal.KeyActionType.Macro)
                _MacroKey.KeysGroup = Convert.ToInt32(data.Attributes["KeysGroup"].Value);

            MacroKey.Add(_MacroKey);
            return MacroKey;
        }
    }
}
