/*
 * WPF user control code-behind that adds no logic beyond loading its XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for AutomatisationMonitorVariablesControl.xaml
    /// </summary>
    public partial class AutomatisationMonitorVariablesControl : UserControl
    {
        public AutomatisationMonitorVariablesControl()
        {
            // Builds the elements declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
