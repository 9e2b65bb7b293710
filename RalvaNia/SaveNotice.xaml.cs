using System;
using System.Windows;
using System.Windows.Threading;

namespace RalvaNia
{
    /// <summary>
    /// Says that the profile was saved. MainWindow only shows it, so it closes itself after a
    /// second.
    /// </summary>
    public partial class SaveNotice : Window
    {
        DispatcherTimer closeTimer = new DispatcherTimer();

        public SaveNotice()
        {
            InitializeComponent();

            closeTimer.Interval = TimeSpan.FromSeconds(1);
            closeTimer.Tick += closeTimer_Tick;
            closeTimer.Start();
        }

        void closeTimer_Tick(object sender, EventArgs e)
        {
            closeTimer.Stop();
            Close();
        }
    }
}
