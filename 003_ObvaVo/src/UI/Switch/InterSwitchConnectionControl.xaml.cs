/*
 * WPF user control with no logic of its own; its content comes entirely from the paired markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for InterSwitchConnectionControl.xaml
    /// </summary>
    public partial class InterSwitchConnectionControl : UserControl
    {
        public InterSwitchConnectionControl()
        {
            // Loads the markup-defined content; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
