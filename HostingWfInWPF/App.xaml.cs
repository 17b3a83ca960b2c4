using System.Windows;
using System.ComponentModel;

namespace HostingWfInWPF
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        MainWindow mainWindow = null;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length != 0)
            {
                // The first command-line argument, if any, is the file to open at startup.
                mainWindow = new MainWindow(e.Args[0]);
            }
            else
            {
                mainWindow = new MainWindow(Localization.StringTable.GetText0());
            }
            Application.Current.MainWindow.Closing += new CancelEventHandler(Application_Closing);
            mainWindow.Show();
        }

        void Application_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // MainWindow.OnClosing returns before base.OnClosing on Cancel, so this handler runs
            // only when the window really closes.
            mainWindow.app.Close();
        }
    }
}
