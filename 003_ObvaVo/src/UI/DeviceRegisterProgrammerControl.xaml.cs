/*
 * Code-behind for a WPF user control; its constructor calls InitializeComponent to build the
 * control from XAML and adds nothing else.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for DeviceRegisterProgrammerControl.xaml
    /// </summary>
    public partial class DeviceRegisterProgrammerControl : UserControl
    {
        public DeviceRegisterProgrammerControl()
        {
            InitializeComponent();
        }
    }
}
