using System;
using System.Drawing;
using System.Windows.Forms;
using ComboKeyTray.Properties;
using Microsoft.Win32;

namespace ComboKeyTray
{
    static class Program
    {
        /// <summary>
        /// Shows the tray icon and runs the message loop; there is no window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            TrayIcon tray = new TrayIcon();

            Application.Run();
        }
    }

    /// <summary>
    /// The tray icon that shows whether key assignment is on. RalvaNia writes the state to
    /// HKEY_CURRENT_USER\Software\ComboKey\TrayIcon (1 on, anything else off); a Windows Forms
    /// timer reads it every 500 ms.
    /// </summary>
    internal class TrayIcon
    {
        // Loaded once, so each update hands the NotifyIcon one of these two and no new icon.
        internal readonly Icon IconOn = Resources.icon_combo_on;
        internal readonly Icon IconOff = Resources.icon_combo_off;

        internal readonly NotifyIcon notifyIcon = new NotifyIcon();
        readonly Timer timer = new Timer();

        internal TrayIcon()
        {
            UpdateIcon();
            notifyIcon.Visible = true;

            timer.Interval = 500;
            timer.Tick += timer_Tick;
            timer.Start();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            UpdateIcon();
        }

        void UpdateIcon()
        {
            object state = Registry.GetValue(@"HKEY_CURRENT_USER\Software\ComboKey", "TrayIcon", null);

            notifyIcon.Icon = (state is int && (int)state == 1) ? IconOn : IconOff;
        }
    }
}
