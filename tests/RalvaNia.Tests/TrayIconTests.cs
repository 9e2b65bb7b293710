/*
 * Checks that TrayIcon chooses its icon from the state GetWmiEvent.UpdateTrayIcon writes under
 * HKCU\Software\ComboKey. The state is checked at construction and again after it changes.
 */
using System.Diagnostics;
using System.Windows.Forms;
using ComboKeyTray;
using DataCenter;
using Microsoft.Win32;
using Xunit;

namespace RalvaNia.Tests
{
    [Collection("Registry")]
    public class TrayIconTests
    {
        [Fact]
        public void TheIconFollowsTheStateRalvaNiaWrites()
        {
            GetWmiEvent wmi = new GetWmiEvent();
            TrayIcon tray = null;

            try
            {
                // State 1 is written before the tray is built, so the constructor starts with
                // IconOn.
                wmi.UpdateTrayIcon(1);
                tray = new TrayIcon();

                // Assert.Same checks reference identity with IconOn, not an equal image.
                Assert.Same(tray.IconOn, tray.notifyIcon.Icon);

                wmi.UpdateTrayIcon(0);

                Stopwatch watch = Stopwatch.StartNew();
                // Waits up to 5 s, calling Application.DoEvents on each pass so queued Windows
                // Forms messages are processed while waiting.
                while (tray.notifyIcon.Icon != tray.IconOff && watch.ElapsedMilliseconds < 5000)
                {
                    Application.DoEvents();
                }

                Assert.Same(tray.IconOff, tray.notifyIcon.Icon);
            }
            finally
            {
                if (tray != null)
                {
                    // Disposing the NotifyIcon removes it from the notification area.
                    tray.notifyIcon.Dispose();
                }
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\ComboKey", true))
                {
                    // Removes only the TrayIcon value; false means no error if it is absent.
                    key.DeleteValue("TrayIcon", false);
                }
            }
        }
    }
}
