/*
 * Allows one running copy: startup creates a named mutex from the type's GUID, shows the main
 * window if the mutex is new, and otherwise warns and shuts down.
 */
using System.Threading;
using System.Windows;

namespace VeldeFen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void App_Startup(object sender, StartupEventArgs e)
        {
            bool createdNew;
            // Usually, the GUID consist of 32 lowercase alphabet and numbers, and 4 hyphen.
            Mutex mutex = new Mutex(true, this.GetType().GUID.ToString(), out createdNew);
            if (createdNew)
            {
                MainWindow appWindow = new MainWindow();
                // Holding the mutex until the window closes keeps later launches blocked for the
                // whole session.
                appWindow.Closed += (sender2, args) => mutex.Close();
                appWindow.Show();
            }
            else
            {
                MessageBox.Show("atCrypt läuft bereits auf diesem Computer!\n\nEs kann immer nur eine Instanz vom atCrypt gestartet werden.", "atCrypt läuft bereits.", MessageBoxButton.OK, MessageBoxImage.Warning);
                // Releases this process's handle before shutdown.
                mutex.Close();
                Application.Current.Shutdown();
            }
        }
    }
}
