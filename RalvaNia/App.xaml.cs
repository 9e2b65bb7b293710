/*
 * WPF application class; startup only runs the base Application behaviour.
 */
using System.Windows;

namespace RalvaNia
{
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }
    }
}
