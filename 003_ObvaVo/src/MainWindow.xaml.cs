using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private ValvalinViewModel Mvm
        {
            get { return DataContext as ValvalinViewModel; }
        }

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Runs while the window still exists: the switch settings saved here read its size.
            if (Mvm != null)
                Mvm.Terminate.Execute(null);
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // F11: full screen, the log pane hides.
            if ((e.Key == Key.F11) && (Mvm != null))
                Mvm.ToggleFullScreenVisibility();
        }
    }
}
