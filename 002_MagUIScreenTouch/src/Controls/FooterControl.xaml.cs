/*
 * Footer buttons that end the session. Quit closes only this application after a yes/no prompt.
 * Shut down first warns, then tells each switch product in the main window's shared view model to
 * shut down, and then powers off the PC.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics;
using ObvaVo;
using ObvaVo.Switch;
using ObvaVo.Switch.ViewModel;
using ObvaVo.SydaLix.ViewModel;

namespace MagUIScreenTouch.Controls {
    /// <summary>
    /// Interaction logic for FooterControl.xaml
    /// </summary>
    public partial class FooterControl : UserControl {
        public FooterControl() {
            InitializeComponent();
        }

        private void buttonQuit_Click(object sender, RoutedEventArgs e) {
            MessageBoxResult result = MessageBox.Show(
                @"Are you sure you want to exit?",
                "PelriRex",
                MessageBoxButton.YesNo);
            // Any answer other than Yes leaves the application running.
            if (result == MessageBoxResult.Yes)
                Application.Current.Shutdown();
        }
        private void buttonShutDown_Click(object sender, RoutedEventArgs e) {
            MessageBoxResult result = MessageBox.Show(
                @"Warning! Clicking ‘yes’ will shut down the Voyager Matrix switch.",
                @"PelriRex",
                MessageBoxButton.YesNo);
            // Switch commands run before the PC shutdown starts. If Msvm is null, only the PC is
            // shut down. The shutdown arguments -s -f -t 1 power off, force open applications
            // closed, and wait one second.
            if (result == MessageBoxResult.Yes) {
                // Shutdown the Voyager switch first
                if (MainWindow.Mvm.Msvm != null)
                    foreach (SwitchViewModel svm in MainWindow.Mvm.Msvm.Products)
                        svm.ShutDownCommand.Execute(null);
                // Shut down the PC:
                Process.Start("Shutdown", "-s -f -t 1");
            }
        }
    }
}
