using System.Windows;

namespace MagUIScreenTouch
{
    /// <summary>
    /// Opens MainWindow, which builds the view model when it is loaded.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new MainWindow().Show();
        }
    }
}
