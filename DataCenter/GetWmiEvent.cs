using System.Timers;
using Microsoft.Win32;

namespace DataCenter
{
    /// <summary>
    /// Hears the laptop's hotkey service and talks back to it and to the tray icon. The service
    /// keeps its state under HKEY_CURRENT_USER\Software\hotkey; a background timer reads
    /// FilterCtrl and KbBrightness every 500 ms and raises an event when one changes, so the
    /// handlers run on the timer's thread.
    /// </summary>
    public class GetWmiEvent
    {
        const string HotkeyKey = @"HKEY_CURRENT_USER\Software\hotkey";
        const string ComboKeyKey = @"HKEY_CURRENT_USER\Software\ComboKey";

        public enum FilterCtrlStatus
        {
            Off,
            On
        }

        public delegate void FilterCtrlEventHandler(int status);
        public delegate void BrightnessChangeEventHandler();

        /// <summary>
        /// The hotkey switched key assignment; the argument is the new FilterCtrlStatus.
        /// </summary>
        public event FilterCtrlEventHandler FilterCtrlEvent;

        /// <summary>
        /// The hotkey changed the keyboard's brightness.
        /// </summary>
        public event BrightnessChangeEventHandler BrightnessChangeEvent;

        Timer timer = new Timer(500);
        int? filterCtrl;
        int? brightness;

        /// <summary>
        /// The first reading is only remembered; a value that is missing is not a reading.
        /// </summary>
        public GetWmiEvent()
        {
            filterCtrl = ReadHotkey("FilterCtrl");
            brightness = ReadHotkey("KbBrightness");

            timer.Elapsed += timer_Elapsed;
            timer.Start();
        }

        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            int? value = ReadHotkey("FilterCtrl");

            if (Changed(value, ref filterCtrl))
            {
                FilterCtrlEvent?.Invoke(value.Value);
            }

            if (Changed(ReadHotkey("KbBrightness"), ref brightness))
            {
                BrightnessChangeEvent?.Invoke();
            }
        }

        /// <summary>
        /// Remembers a reading; true when it differs from the reading before it.
        /// </summary>
        static bool Changed(int? value, ref int? last)
        {
            bool changed = value.HasValue && last.HasValue && value != last;

            if (value.HasValue)
            {
                last = value;
            }
            return changed;
        }

        static int? ReadHotkey(string name)
        {
            return Registry.GetValue(HotkeyKey, name, null) as int?;
        }

        /// <summary>
        /// Tells the tray icon whether key assignment is on (1) or off (0).
        /// </summary>
        public void UpdateTrayIcon(int state)
        {
            Registry.SetValue(ComboKeyKey, "TrayIcon", state, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Asks the hotkey service to take up the keyboard colours again.
        /// </summary>
        public void UpdateKbColor()
        {
            Registry.SetValue(HotkeyKey, "UpdateKbColor", 1, RegistryValueKind.DWord);
        }
    }
}
