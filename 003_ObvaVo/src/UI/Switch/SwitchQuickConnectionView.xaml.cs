/*
 * Code-behind for the quick connection view; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for SwitchQuickConnectionView.xaml
    /// </summary>
    public partial class SwitchQuickConnectionView : UserControl
    {
        public SwitchQuickConnectionView()
        {
            InitializeComponent();
        }
    }
}
