using System.Collections.Generic;
using Microsoft.Win32;

namespace DataCenter
{
    /// <summary>
    /// Hands key assignments to the keyboard and mouse filter driver. The driver reads them from
    /// HKEY_CURRENT_USER\Software\ComboKey\Driver: KbFilter and MouseFilter switch each device's
    /// filter, and each programmed key has a subkey Keyboard\&lt;KeyCode&gt; or Mouse\&lt;KeyCode&gt;
    /// holding its Action and the action's data.
    /// </summary>
    public class Set2Driver
    {
        const string DriverKey = @"Software\ComboKey\Driver";

        /// <summary>
        /// Whether eMouse.exe found a HID mouse; MainWindow sets it.
        /// </summary>
        public bool IsHidMouseExist { get; set; }

        #region Filter switches
        public void SetKbEnableFilter()
        {
            SetFilter("KbFilter", 1);
        }

        public void SetKbDisableFilter()
        {
            SetFilter("KbFilter", 0);
        }

        public void SetMouseEnableFilter()
        {
            SetFilter("MouseFilter", 1);
        }

        public void SetMouseDisableFilter()
        {
            SetFilter("MouseFilter", 0);
        }

        /// <summary>
        /// Removes every programmed keyboard key.
        /// </summary>
        public void SetKbCleanFilter()
        {
            Registry.CurrentUser.DeleteSubKeyTree(DriverKey + @"\Keyboard", false);
        }

        /// <summary>
        /// Removes every programmed mouse button.
        /// </summary>
        public void SetMouseCleanFilter()
        {
            Registry.CurrentUser.DeleteSubKeyTree(DriverKey + @"\Mouse", false);
        }

        void SetFilter(string name, int state)
        {
            using (RegistryKey driver = Registry.CurrentUser.CreateSubKey(DriverKey))
            {
                driver.SetValue(name, state, RegistryValueKind.DWord);
            }
        }
        #endregion

        #region Programmed keys
        /// <summary>
        /// Keys holds one step a line, "KeyCode KeyMakeBreak KeyDelay", for example "65 KeyMake 30".
        /// </summary>
        public void SetMacroKey(KeyInfo key)
        {
            using (RegistryKey subkey = CreateKey(key, KeyGlobal.KeyActionType.Macro))
            {
                subkey.SetValue("Keys", Steps(key.MacroKey), RegistryValueKind.MultiString);
                subkey.SetValue("IsKeypressDelay", key.IsKeypressDelay ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public void SetLaunchApp(KeyInfo key)
        {
            using (RegistryKey subkey = CreateKey(key, KeyGlobal.KeyActionType.Program))
            {
                subkey.SetValue("AppEventId", key.AppEventId, RegistryValueKind.DWord);
                subkey.SetValue("AppPath", key.AppPath, RegistryValueKind.String);
            }
        }

        public void SetTextMacro(KeyInfo key)
        {
            using (RegistryKey subkey = CreateKey(key, KeyGlobal.KeyActionType.Text))
            {
                subkey.SetValue("StartKey", Steps(key.StartKey), RegistryValueKind.MultiString);
                subkey.SetValue("SendKey", Steps(key.SendKey), RegistryValueKind.MultiString);
                subkey.SetValue("Text", key.TextContent, RegistryValueKind.String);
            }
        }

        public void SetKeyDisable(KeyInfo key)
        {
            CreateKey(key, KeyGlobal.KeyActionType.Disable).Close();
        }

        /// <summary>
        /// Opens the key's subkey under Mouse for a mouse button and under Keyboard otherwise, and
        /// writes its Action.
        /// </summary>
        RegistryKey CreateKey(KeyInfo key, KeyGlobal.KeyActionType action)
        {
            string device = key.Device == KeyGlobal.DeviceType.Mouse ? "Mouse" : "Keyboard";
            RegistryKey subkey = Registry.CurrentUser.CreateSubKey(DriverKey + @"\" + device + @"\" + key.KeyCode);

            subkey.SetValue("Action", (int)action, RegistryValueKind.DWord);
            return subkey;
        }

        static string[] Steps(List<MacrokeyContent> steps)
        {
            return steps.ConvertAll(step => step.KeyCode + " " + step.KeyMakeBreak + " " + step.KeyDelay).ToArray();
        }
        #endregion
    }
}
