/*
 * Saves a list of ProfileInfo key-mapping profiles to an XML file and reads them back, either all
 * of them or only the selected one. Save2Xml writes a root element with one child per profile, one
 * Set_ child per mapped key, and children for macro, program and text actions. LoadXml and
 * LoadActiveProfile walk the same shape in document order and rebuild ProfileInfo and KeyInfo
 * objects. Both loaders use AddMacroKeyData to turn a key-step element into a MacrokeyContent.
 * Booleans are stored as "0"/"1" strings and enums as integers, except the make/break flag, which
 * is stored as its enum name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DataCenter;

namespace RalvaNia {
    /// <summary>
    /// Holds no state; every call opens or writes the file itself, so no call has to come before
    /// another.
    /// </summary>
    public class XmlRW {
        /// <summary>
        /// Writes the profiles in list order and replaces the whole file at filename when doc.Save
        /// runs; nothing is appended. Profile elements are named from ProfileIndex, so two profiles
        /// with the same index give two elements with the same name, and the loaders still read
        /// both because they take children by position.
        /// </summary>
        public static void Save2Xml(List<ProfileInfo> _profileInfo, string filename) {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            doc.AppendChild(xmldecl);

            XmlElement root = doc.CreateElement("root");
            doc.AppendChild(root);
          
            foreach (ProfileInfo node in _profileInfo) {
                XmlElement ProfileNode = doc.CreateElement("Profile_" + node.ProfileIndex.ToString());
                ProfileNode.SetAttribute("Name", node.ProfileName);
                // Convert.ToInt32 on a bool gives 1 or 0, so true is stored as "1". The loaders
                // reverse this with Convert.ToBoolean(Convert.ToInt32(...)), which turns any
                // non-zero number into true.
                ProfileNode.SetAttribute("IsSelected", Convert.ToInt32(node.IsSelected).ToString());
                if (node.IsSelected == true) {
                    // SetAttribute replaces an existing attribute, so if several profiles are
                    // selected, Active ends up holding the index of the last one. Neither loader
                    // reads Active; both find the selected profile through each profile's own
                    // IsSelected attribute.
                    root.SetAttribute("Active",node.ProfileIndex.ToString());
                }
                ProfileNode.SetAttribute("CurrentDevice", node.CurrentDevice.ToString());
                ProfileNode.SetAttribute("IsKbEnable", Convert.ToInt32(node.IsKbEnable).ToString());
                ProfileNode.SetAttribute("IsMouseEnable", Convert.ToInt32(node.IsMouseEnable).ToString());
                ProfileNode.SetAttribute("Icon", node.ProfileIconPath);
                root.AppendChild(ProfileNode);

                int KeyIndex = 0;
                int SubIndex = 0;

                foreach (KeyInfo keys in node.profileData) {
                    // KeyIndex is advanced before NA slots are skipped, so a Set_ number keeps
                    // its slot position and gaps appear. The loaders never parse that number: they
                    // add sets in document order, so a skipped slot does not come back as a
                    // placeholder.
                    KeyIndex++;
                    // An NA key writes nothing, not even an empty Set_ element.
                    if (keys.ActionType == KeyGlobal.KeyActionType.NA) {
                        continue;
                    }
                    XmlElement SetNode = doc.CreateElement("Set_" + KeyIndex.ToString());
                    SetNode.SetAttribute("Device", Convert.ToString((int)keys.Device));
                    SetNode.SetAttribute("KeyCode", keys.KeyCode.ToString());
                    SetNode.SetAttribute("KeyDisplay", keys.KeyDisplay);
                    SetNode.SetAttribute("Action", Convert.ToString((int)keys.ActionType));
                    SetNode.SetAttribute("IsKeypressDelay", Convert.ToInt32(keys.IsKeypressDelay).ToString());
                    SetNode.SetAttribute("Tip", keys.Tip);
                    ProfileNode.AppendChild(SetNode);

                    // Each action type gets its own child layout under the Set_ element. Any other
                    // type that is not NA gets a Set_ element with attributes only and no
                    // children.
                    switch (keys.ActionType) {
                        case KeyGlobal.KeyActionType.Macro:
                            SubIndex = 0; 
                            foreach (MacrokeyContent content in keys.MacroKey) {
                                // Children are numbered Index_0, Index_1 and so on in list order.
                                // LoadXml rebuilds MacroKey by appending them in that same
                                // document order, so step order survives a save and load.
                                XmlElement IndexNode = doc.CreateElement("Index_" + SubIndex.ToString());
                                IndexNode.SetAttribute("KeyCode", content.KeyCode.ToString());
                                IndexNode.SetAttribute("KeysGroup", content.KeysGroup.ToString());
                                // ToString on the make/break value writes its enum name, such as
                                // "KeyMake". AddMacroKeyData matches that name by exact comparison
                                // with "KeyMake" and "KeyBreak".
                                IndexNode.SetAttribute("KeyMakeBreak", content.KeyMakeBreak.ToString());
                                IndexNode.SetAttribute("KeyDelay", content.KeyDelay.ToString());
                                IndexNode.SetAttribute("KeyDisplay", content.KeyDisplay);
                                SubIndex++;
                                SetNode.AppendChild(IndexNode);
                            }
                            break;
                        case KeyGlobal.KeyActionType.Program:
                            SubIndex = 0;
                            // A program action writes exactly one Index_0 child holding the path
                            // and the event id.
                            XmlElement PathNode = doc.CreateElement("Index_" + SubIndex.ToString());
                            PathNode.SetAttribute("AppPath", keys.AppPath);
                            PathNode.SetAttribute("AppEventId", keys.AppEventId.ToString());
                            SetNode.AppendChild(PathNode);
                            break;
                        case KeyGlobal.KeyActionType.Text:
                            // StartKey 
                            SubIndex = 0;
                            // Text actions write StartKey elements, then one Text element, then
                            // SendKey elements. The loaders tell these apart by element name, not
                            // by position, and none of them carries a KeysGroup attribute.
                            foreach (MacrokeyContent content in keys.StartKey) {
                                XmlElement IndexNode = doc.CreateElement("StartKey");
                                IndexNode.SetAttribute("KeyCode", content.KeyCode.ToString());
                                IndexNode.SetAttribute("KeyMakeBreak", content.KeyMakeBreak.ToString());
                                IndexNode.SetAttribute("KeyDelay", content.KeyDelay.ToString());
                                IndexNode.SetAttribute("KeyDisplay", content.KeyDisplay);
                                SetNode.AppendChild(IndexNode);
                                SubIndex++;
                            }

                            // Text 
                            XmlElement TextNode = doc.CreateElement("Text");
                            TextNode.SetAttribute("TextContent", keys.TextContent);
                            SetNode.AppendChild(TextNode);

                            // Send Key
                            SubIndex = 0;
                            foreach (MacrokeyContent content in keys.SendKey) {
                                XmlElement IndexNode = doc.CreateElement("SendKey");
                                IndexNode.SetAttribute("KeyCode", content.KeyCode.ToString());
                                IndexNode.SetAttribute("KeyMakeBreak", content.KeyMakeBreak.ToString());
                                IndexNode.SetAttribute("KeyDelay", content.KeyDelay.ToString());
                                IndexNode.SetAttribute("KeyDisplay", content.KeyDisplay);
                                SetNode.AppendChild(IndexNode);
                                SubIndex++;
                            }
                            break;
                    }
                }
            }
            doc.Save(filename);

        }

        /// <summary>
        /// Reads every child of root as a profile and returns true only if the whole file parsed.
        /// Any failure is caught and gives false: a missing file, malformed XML, a missing
        /// attribute (the indexer returns null and .Value throws) or a non-numeric value.
        /// _profileInfo then still holds the profiles finished before the failure, so the list is
        /// only complete when the result is true.
        /// </summary>
        public static bool LoadXml(string filename, out List<ProfileInfo> _profileInfo) {
            _profileInfo = new List<ProfileInfo>();

            try {
                XmlDocument doc = new XmlDocument();
                doc.Load(filename);
                // SelectNodes("root") on the document matches the document element only if it is
                // named root. The outer loop therefore runs once for a file written by Save2Xml
                // and zero times otherwise, which returns true with an empty list.
                XmlNodeList profileList = doc.SelectNodes("root");
                int profileCount = profileList.Count;

                for (int i = 0; i < profileCount; i++) {
                    // Every child of root is treated as a profile, whatever its name. A child with
                    // no attributes, such as a comment node, makes the Attributes lookup throw and
                    // the load return false.
                    foreach (XmlNode profile in profileList.Item(i).ChildNodes) {
                        ProfileInfo profileInfoBuffer = new ProfileInfo();
                        profileInfoBuffer.ProfileName = profile.Attributes["Name"].Value;
                        profileInfoBuffer.IsSelected = Convert.ToBoolean(Convert.ToInt32(profile.Attributes["IsSelected"].Value));
                        profileInfoBuffer.CurrentDevice = Convert.ToInt32(profile.Attributes["CurrentDevice"].Value);
                        profileInfoBuffer.IsKbEnable = Convert.ToBoolean(Convert.ToInt32(profile.Attributes["IsKbEnable"].Value));
                        profileInfoBuffer.IsMouseEnable = Convert.ToBoolean(Convert.ToInt32(profile.Attributes["IsMouseEnable"].Value));
                        profileInfoBuffer.ProfileIconPath = profile.Attributes["Icon"].Value;

                        // ProfileIndex is renumbered from list position, so the third profile read
                        // gets 2 even if its element was named Profile_7. Indexes are contiguous
                        // after a load.
                        profileInfoBuffer.ProfileIndex = _profileInfo.Count;

                        foreach (XmlNode key in profile.ChildNodes) {
                            // Only children whose name contains "Set_" become keys; any other
                            // child is skipped without error.
                            if (key.Name.Contains("Set_") == true) {
                                KeyInfo keyInfoBuffer = new KeyInfo();

                                keyInfoBuffer.Device = (KeyGlobal.DeviceType)Convert.ToInt32(key.Attributes["Device"].Value);
                                keyInfoBuffer.ActionType = (KeyGlobal.KeyActionType)Convert.ToInt32(key.Attributes["Action"].Value);
                                keyInfoBuffer.KeyCode = Convert.ToInt32(key.Attributes["KeyCode"].Value);
                                keyInfoBuffer.KeyDisplay = key.Attributes["KeyDisplay"].Value;
                                keyInfoBuffer.Tip = key.Attributes["Tip"].Value;
                                keyInfoBuffer.IsKeypressDelay = Convert.ToBoolean(Convert.ToInt32(key.Attributes["IsKeypressDelay"].Value));

                                foreach (XmlNode data in key.ChildNodes) {
                                    // The switch runs once per child. For Program, Save2Xml writes
                                    // a single Index_0 child, so its values are the ones kept.
                                    switch (keyInfoBuffer.ActionType) {
                                        case KeyGlobal.KeyActionType.Macro:
                                            // AddMacroKeyData appends to the list passed in and
                                            // returns that same list, so each Index_ child adds
                                            // one step in document order.
                                            keyInfoBuffer.MacroKey = AddMacroKeyData(data, keyInfoBuffer.MacroKey, KeyGlobal.KeyActionType.Macro);
                                            break;
                                        case KeyGlobal.KeyActionType.Program:
                                            keyInfoBuffer.AppPath = data.Attributes["AppPath"].Value;
                                            keyInfoBuffer.AppEventId = Convert.ToInt32(data.Attributes["AppEventId"].Value);
                                            break;
                                        case KeyGlobal.KeyActionType.Text:
                                            // The three name checks are independent. "StartKey"
                                            // and "SendKey" do not contain "Text", so each child
                                            // fills only one field.
                                            if (data.Name.Contains("StartKey") == true) {
                                                keyInfoBuffer.StartKey = AddMacroKeyData(data, keyInfoBuffer.StartKey, KeyGlobal.KeyActionType.Text);
                                            }

                                            if (data.Name.Contains("Text") == true) {
                                                keyInfoBuffer.TextContent = data.Attributes["TextContent"].Value;
                                            }

                                            if (data.Name.Contains("SendKey") == true) {
                                                keyInfoBuffer.SendKey = AddMacroKeyData(data, keyInfoBuffer.SendKey, KeyGlobal.KeyActionType.Text);
                                            }

                                            break;
                                    }
                                }
                                profileInfoBuffer.profileData.Add(keyInfoBuffer);
                            }
                           
                        }
                        _profileInfo.Add(profileInfoBuffer);
                    }                    
                }
            } catch {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first profile whose IsSelected is non-zero. If no profile is selected, or
        /// root is not the document element, it returns a new ProfileInfo left at its defaults. It
        /// has no try/catch, unlike LoadXml, so a missing file, malformed XML or a missing
        /// attribute throws to the caller.
        /// </summary>
        public static ProfileInfo LoadActiveProfile(string filename) {
            ProfileInfo profileInfoBuffer = new ProfileInfo();

            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            XmlNodeList profileList = doc.SelectNodes("root");
            int profileCount = profileList.Count;
            // The position of each profile among root's children, which is its ProfileIndex.
            int profilePosition = 0;

            for (int i = 0; i < profileCount; i++) {
                foreach (XmlNode profile in profileList.Item(i).ChildNodes) {
                    // IsSelected is parsed on every profile up to the selected one. A malformed or
                    // missing value on an earlier profile therefore throws before the selected
                    // profile is reached.
                    bool IsSelected = Convert.ToBoolean(Convert.ToInt32(profile.Attributes["IsSelected"].Value));
                    if (IsSelected == true) {
                        profileInfoBuffer.ProfileName = profile.Attributes["Name"].Value;
                        profileInfoBuffer.IsSelected = IsSelected;
                        profileInfoBuffer.ProfileIconPath = profile.Attributes["Icon"].Value ;
                        profileInfoBuffer.ProfileIndex = profilePosition;
                        profileInfoBuffer.CurrentDevice = Convert.ToInt32(profile.Attributes["CurrentDevice"].Value);
                        profileInfoBuffer.IsKbEnable = Convert.ToBoolean(Convert.ToInt32(profile.Attributes["IsKbEnable"].Value));
                        profileInfoBuffer.IsMouseEnable = Convert.ToBoolean(Convert.ToInt32(profile.Attributes["IsMouseEnable"].Value));

                        foreach (XmlNode key in profile.ChildNodes) {
                            if (key.Name.Contains("Set_") == true) {
                                KeyInfo keyInfoBuffer = new KeyInfo();
                                keyInfoBuffer.Device = (KeyGlobal.DeviceType)Convert.ToInt32(key.Attributes["Device"].Value);
                                keyInfoBuffer.ActionType = (KeyGlobal.KeyActionType)Convert.ToInt32(key.Attributes["Action"].Value);
                                keyInfoBuffer.IsKeypressDelay = Convert.ToBoolean(Convert.ToInt32(key.Attributes["IsKeypressDelay"].Value));
                                keyInfoBuffer.KeyCode = Convert.ToInt32(key.Attributes["KeyCode"].Value);
                                keyInfoBuffer.KeyDisplay = key.Attributes["KeyDisplay"].Value;
                                keyInfoBuffer.Tip = key.Attributes["Tip"].Value;
                                
                                foreach (XmlNode data in key.ChildNodes) {
                                    switch (keyInfoBuffer.ActionType) {
                                        case KeyGlobal.KeyActionType.Macro:
                                            keyInfoBuffer.MacroKey = AddMacroKeyData(data, keyInfoBuffer.MacroKey, KeyGlobal.KeyActionType.Macro);
                                            break;
                                        case KeyGlobal.KeyActionType.Program:
                                            keyInfoBuffer.AppPath = data.Attributes["AppPath"].Value;
                                            keyInfoBuffer.AppEventId = Convert.ToInt32(data.Attributes["AppEventId"].Value);
                                            break;
                                        case KeyGlobal.KeyActionType.Text:
                                            // Each child gets a fresh buffer. AddMacroKeyData adds
                                            // exactly one entry to it, and element [0] is copied
                                            // into StartKey or SendKey, which gives the same
                                            // result as LoadXml's direct append.
                                            List<MacrokeyContent> macroKeyBUffer = new List<MacrokeyContent>();

                                            // Matches "StartKey" through the substring "Start";
                                            // the Text and SendKey element names do not contain
                                            // it.
                                            if (data.Name.Contains("Start") == true) {
                                                macroKeyBUffer.Clear();
                                                macroKeyBUffer = AddMacroKeyData(data, macroKeyBUffer, KeyGlobal.KeyActionType.Text);
                                                keyInfoBuffer.StartKey.Add(macroKeyBUffer[0]);    
                                            }

                                            if (data.Name.Contains("Text") == true) {
                                                keyInfoBuffer.TextContent = data.Attributes["TextContent"].Value;
                                            }

                                            if (data.Name.Contains("SendKey") == true) {
                                                macroKeyBUffer.Clear();
                                                macroKeyBUffer = AddMacroKeyData(data, macroKeyBUffer, KeyGlobal.KeyActionType.Text);
                                                keyInfoBuffer.SendKey.Add(macroKeyBUffer[0]);
                                            }
                                            break;
                                    }
                                }

                                profileInfoBuffer.profileData.Add(keyInfoBuffer);
                            }
                        }
                        // Returning here stops the scan, so later profiles are never parsed and a
                        // second selected profile is not seen. For the same reason profilePosition
                        // only advances past unselected profiles.
                        return profileInfoBuffer;
                    }
                    profilePosition++;
                }
            }
            return profileInfoBuffer;
        }

        /// <summary>
        /// Builds one MacrokeyContent from the attributes of data, adds it to the end of MacroKey
        /// and returns that same list, so callers assign the result back to the field it came from.
        /// KeyCode and KeyDelay must parse as integers, or Convert.ToInt32 throws.
        /// </summary>
        private static List<MacrokeyContent> AddMacroKeyData(XmlNode data, List<MacrokeyContent> MacroKey, KeyGlobal.KeyActionType action) {
            MacrokeyContent content = new MacrokeyContent();
            content.KeyCode = Convert.ToInt32(data.Attributes["KeyCode"].Value);

            // Only the exact strings "KeyMake" and "KeyBreak" are recognised. Any other value
            // leaves KeyMakeBreak at whatever a new MacrokeyContent holds.
            if (data.Attributes["KeyMakeBreak"].Value == "KeyMake") {
                content.KeyMakeBreak = KeyGlobal.MakeBreak.KeyMake;
            } else if(data.Attributes["KeyMakeBreak"].Value =="KeyBreak") {
                content.KeyMakeBreak = KeyGlobal.MakeBreak.KeyBreak;
            }

            content.KeyDelay = Convert.ToInt32(data.Attributes["KeyDelay"].Value);
            content.KeyDisplay = data.Attributes["KeyDisplay"].Value;

            // KeysGroup is written only for Macro actions. StartKey and SendKey elements lack
            // it, so reading it for text actions would throw.
            if (action == KeyGlobal.KeyActionType.Macro) {
                content.KeysGroup = Convert.ToInt32(data.Attributes["KeysGroup"].Value);
            }

            MacroKey.Add(content);
            
            return MacroKey;
        } 
    }
}
