/*
 * Exercises three classes that communicate through HKCU. Set2Driver writes per-key values under
 * ComboKey\Driver\<device>\<code>, Set2KbColor writes colour strings under ComboKey\KbColor, and
 * GetWmiEvent watches values under Software\hotkey and raises events when they change. All three
 * classes join the "Registry" collection, so xUnit does not run them in parallel. Each test
 * deletes what it wrote in a finally block.
 */
using System.Collections.Generic;
using System.Threading;
using DataCenter;
using Microsoft.Win32;
using Xunit;

namespace RalvaNia.Tests
{
    /// <summary>
    /// Tests that use the registry run one after another.
    /// </summary>
    [CollectionDefinition("Registry")]
    public class RegistryCollection
    {
    }

    [Collection("Registry")]
    public class Set2DriverTests
    {
        /// <summary>
        /// The finally block deletes this whole tree, including anything already under it.
        /// </summary>
        const string Driver = @"Software\ComboKey\Driver";

        /// <summary>
        /// One macro step; Set2Driver stores it as the string "code MakeBreak delay".
        /// </summary>
        static MacrokeyContent Step(int code, KeyGlobal.MakeBreak makeBreak, int delay)
        {
            return new MacrokeyContent() { KeyCode = code, KeyMakeBreak = makeBreak, KeyDelay = delay };
        }

        static object Read(string subkey, string name)
        {
            // Registry.GetValue returns the null default when the key or value is missing, which
            // the Assert.Null checks rely on.
            return Registry.GetValue(@"HKEY_CURRENT_USER\" + Driver + @"\" + subkey, name, null);
        }

        [Fact]
        public void ProgrammedKeysReachTheDriversKeys_AndACleanRemovesThem()
        {
            Set2Driver driver = new Set2Driver();
            KeyInfo macro = new KeyInfo() { Device = KeyGlobal.DeviceType.Keyboard, KeyCode = 65, ActionType = KeyGlobal.KeyActionType.Macro, IsKeypressDelay = true };
            macro.MacroKey.Add(Step(66, KeyGlobal.MakeBreak.KeyMake, 0));
            macro.MacroKey.Add(Step(66, KeyGlobal.MakeBreak.KeyBreak, 30));
            KeyInfo app = new KeyInfo() { Device = KeyGlobal.DeviceType.Mouse, KeyCode = 5, ActionType = KeyGlobal.KeyActionType.Program, AppPath = @"C:\Tools\calc.exe", AppEventId = 0x100 };
            KeyInfo text = new KeyInfo() { Device = KeyGlobal.DeviceType.Keyboard, KeyCode = 112, ActionType = KeyGlobal.KeyActionType.Text, TextContent = "hello" };
            text.StartKey.Add(Step(17, KeyGlobal.MakeBreak.KeyMake, 0));
            text.SendKey.Add(Step(13, KeyGlobal.MakeBreak.KeyMake, 10));
            KeyInfo disabled = new KeyInfo() { Device = KeyGlobal.DeviceType.Keyboard, KeyCode = 91, ActionType = KeyGlobal.KeyActionType.Disable };

            try
            {
                driver.SetMacroKey(macro);
                driver.SetLaunchApp(app);
                driver.SetTextMacro(text);
                driver.SetKeyDisable(disabled);
                // Writes KbFilter as a value directly on the Driver key, not under a device
                // subkey.
                driver.SetKbEnableFilter();

                // Action codes as stored: Macro 1, Program 2, Text 3, Disable 4. A true
                // IsKeypressDelay is stored as 1.
                Assert.Equal(1, Read("Keyboard\\65", "Action"));
                // Step(66, KeyMake, 0) becomes "66 KeyMake 0", and the steps keep their order in
                // the multi-string.
                Assert.Equal(new[] { "66 KeyMake 0", "66 KeyBreak 30" }, Read("Keyboard\\65", "Keys"));
                Assert.Equal(1, Read("Keyboard\\65", "IsKeypressDelay"));

                Assert.Equal(2, Read("Mouse\\5", "Action"));
                Assert.Equal(@"C:\Tools\calc.exe", Read("Mouse\\5", "AppPath"));
                // 0x100 reads back as the integer 256.
                Assert.Equal(0x100, Read("Mouse\\5", "AppEventId"));
                // Keys are separated by device: mouse code 5 leaves Keyboard\5 empty.
                Assert.Null(Read("Keyboard\\5", "Action"));

                Assert.Equal(3, Read("Keyboard\\112", "Action"));
                Assert.Equal(new[] { "17 KeyMake 0" }, Read("Keyboard\\112", "StartKey"));
                Assert.Equal(new[] { "13 KeyMake 10" }, Read("Keyboard\\112", "SendKey"));
                Assert.Equal("hello", Read("Keyboard\\112", "Text"));

                Assert.Equal(4, Read("Keyboard\\91", "Action"));

                Assert.Equal(1, Read("", "KbFilter"));
                driver.SetKbDisableFilter();
                Assert.Equal(0, Read("", "KbFilter"));

                // Removes the whole Keyboard subkey while the Mouse entries stay, as the next
                // assert shows.
                driver.SetKbCleanFilter();
                Assert.Null(Registry.CurrentUser.OpenSubKey(Driver + @"\Keyboard"));
                Assert.Equal(2, Read("Mouse\\5", "Action"));

                driver.SetMouseCleanFilter();
                Assert.Null(Registry.CurrentUser.OpenSubKey(Driver + @"\Mouse"));
            }
            finally
            {
                // Passing false makes a missing tree no error, so cleanup also works when a write
                // failed early.
                Registry.CurrentUser.DeleteSubKeyTree(Driver, false);
            }
        }
    }

    [Collection("Registry")]
    public class Set2KbColorTests
    {
        const string KbColor = @"Software\ComboKey\KbColor";

        static Dictionary<string, object> ColorAll(bool tp, bool lightbar)
        {
            // These two flags decide whether Tp and LightBar are written beside the three keyboard
            // zones.
            Set2KbColor color = new Set2KbColor() { _SupportTp = tp, _SupportLightbar = lightbar };
            Dictionary<string, object> values = new Dictionary<string, object>();

            try
            {
                // Each component becomes two uppercase hex digits: 255, 16, 0 gives "#FF1000".
                color.SetColorAll(255, 16, 0, KeyGlobal.KbColorPart.all);

                // All value names are read, so the test compares the complete set of values
                // written, not just the expected ones.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KbColor))
                {
                    foreach (string name in key.GetValueNames())
                    {
                        values[name] = key.GetValue(name);
                    }
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(KbColor, false);
            }
            return values;
        }

        [Fact]
        public void ColorAll_ColoursTheTouchpadAndLightbarOnlyWhereTheyExist()
        {
            Assert.Equal(new Dictionary<string, object>() { { "Left", "#FF1000" }, { "Mid", "#FF1000" }, { "Right", "#FF1000" } }, ColorAll(false, false));
            Assert.Equal(new Dictionary<string, object>() { { "Left", "#FF1000" }, { "Mid", "#FF1000" }, { "Right", "#FF1000" }, { "Tp", "#FF1000" }, { "LightBar", "#FF1000" } }, ColorAll(true, true));
        }
    }

    [Collection("Registry")]
    public class GetWmiEventTests
    {
        const string Hotkey = @"HKEY_CURRENT_USER\Software\hotkey";

        [Fact]
        public void ChangedHotkeyValuesRaiseTheirEvents_TheFirstReadingDoesNot()
        {
            // -1 matches no status, so a handler that never ran cannot pass the status check.
            int status = -1;
            ManualResetEventSlim raised = new ManualResetEventSlim();
            ManualResetEventSlim brightness = new ManualResetEventSlim();

            try
            {
                // Both values exist before GetWmiEvent is built, so its first reading sees them as
                // the starting state.
                Registry.SetValue(Hotkey, "FilterCtrl", 0, RegistryValueKind.DWord);
                Registry.SetValue(Hotkey, "KbBrightness", 2, RegistryValueKind.DWord);

                GetWmiEvent wmi = new GetWmiEvent();
                wmi.FilterCtrlEvent += value => { status = value; raised.Set(); };
                wmi.BrightnessChangeEvent += () => brightness.Set();

                // 1.2 s with no event shows that the initial values are not reported as changes.
                Assert.False(raised.Wait(1200));
                Assert.False(brightness.IsSet);

                Registry.SetValue(Hotkey, "FilterCtrl", 1, RegistryValueKind.DWord);

                // The handlers set reset events, so the test can wait for them with a 5 s limit.
                Assert.True(raised.Wait(5000));
                Assert.Equal((int)GetWmiEvent.FilterCtrlStatus.On, status);
                // A FilterCtrl change raises only FilterCtrlEvent, not the brightness event.
                Assert.False(brightness.IsSet);

                Registry.SetValue(Hotkey, "KbBrightness", 3, RegistryValueKind.DWord);

                Assert.True(brightness.Wait(5000));
            }
            finally
            {
                // Opened writable so the values can be deleted; the hotkey key itself is left in
                // place.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\hotkey", true))
                {
                    key.DeleteValue("FilterCtrl", false);
                    key.DeleteValue("KbBrightness", false);
                }
            }
        }
    }
}
