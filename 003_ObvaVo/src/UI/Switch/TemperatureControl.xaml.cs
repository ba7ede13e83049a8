/*
 * Hosts the temperature display; the code only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for TemperatureControl.xaml
    /// </summary>
    public partial class TemperatureControl : UserControl
    {
        public TemperatureControl()
        {
            InitializeComponent();
        }
    }
}
