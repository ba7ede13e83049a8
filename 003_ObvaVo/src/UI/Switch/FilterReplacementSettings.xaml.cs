/*
 * Code-behind for a WPF user control whose constructor only loads the layout its XAML declares.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for FilterReplacementSettings.xaml
    /// </summary>
    public partial class FilterReplacementSettings : UserControl
    {
        public FilterReplacementSettings()
        {
            // Named elements from the XAML stay null until this call builds the control tree.
            InitializeComponent();
        }
    }
}
