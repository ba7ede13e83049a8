/*
 * Code-behind for a WPF log tab that keeps its text box scrolled to the newest text.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for SwitchLogTab.xaml
    /// </summary>
    public partial class SwitchLogTab : UserControl
    {
        public SwitchLogTab()
        {
            InitializeComponent();
        }

        private void tbLog_TextChanged( object sender, TextChangedEventArgs e )
        {
            // Scrolling on every text change keeps the last lines visible as the log grows.
            tbLog.ScrollToEnd();
        }

        private void MenuItem_Click( object sender, RoutedEventArgs e )
        {
            
        }
    }
}
