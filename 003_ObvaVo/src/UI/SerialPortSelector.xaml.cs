/*
 * Code-behind for a WPF UserControl whose constructor builds the content declared in its XAML.
 */
#region Using Directives
using System.Windows.Controls;
#endregion

namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for SerialPortSelector.xaml
    /// </summary>
    public partial class SerialPortSelector : UserControl
    {
        public SerialPortSelector()
        {
            // Loads the XAML markup; the control's named elements are not set until this call
            // runs.
            InitializeComponent();
        }
    }
}
