using System.Windows;

namespace ObvaVo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Startup handler wired in App.xaml.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {

        }
    }
}
