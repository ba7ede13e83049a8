using System.Windows;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
        }


        /// <summary>
        /// Startup handler wired in App.xaml.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // With arguments: create the firmware file they describe, then end without a window.
            if (e.Args.Length > 0)
            {
                new CommandLineApplier(e.Args).Apply();
                Shutdown();
                return;
            }

            // The switch module activates when a connection is added on its page.
            var window = new MainWindow();
            MainWindow = window;
            window.DataContext = new ValvalinViewModel(true, false);
            window.Show();
        }
    }
}
