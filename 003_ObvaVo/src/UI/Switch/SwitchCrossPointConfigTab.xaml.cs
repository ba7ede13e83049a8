/*
 * Code-behind for a WPF user control that only loads the content defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for SwitchCrossPointConfigTab.xaml
    /// </summary>
    public partial class SwitchCrossPointConfigTab : UserControl
    {
        public SwitchCrossPointConfigTab()
        {
            // Builds the XAML-defined element tree; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
