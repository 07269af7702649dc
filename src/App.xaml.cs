/*
 * Starts either a windowless registry update, when given exactly one command-line argument, or the
 * interactive window.
 */
using System.Windows;

namespace AddPrintableCal
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Only the number of arguments is checked, and the update's returned message is
            // discarded before shutdown.
            if (e.Args.Length == 1)
            {
                RegistryUpdater.AddPrintableCal();
                this.Shutdown();
            }
            else
            {
                MainWindow wndMain = new MainWindow();
                wndMain.Show();
            }
        }
    }
}
