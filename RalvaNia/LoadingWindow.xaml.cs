using System.Windows;

namespace RalvaNia
{
    /// <summary>
    /// Says that the program is loading; MainWindow shows it first and closes it once the main
    /// window has rendered.
    /// </summary>
    public partial class LoadingWindow : Window
    {
        public LoadingWindow()
        {
            InitializeComponent();
        }
    }
}
