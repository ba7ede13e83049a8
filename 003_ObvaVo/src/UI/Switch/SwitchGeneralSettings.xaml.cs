/*
 * Code-behind for the switch general settings user control: the constructor only loads the XAML
 * layout and adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for SwitchGeneralSettings.xaml
    /// </summary>
    public partial class SwitchGeneralSettings : UserControl
    {
        public SwitchGeneralSettings()
        {
            InitializeComponent();
        }
    }
}
