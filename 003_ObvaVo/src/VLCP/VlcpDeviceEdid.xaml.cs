/*
 * WPF user control code-behind; its constructor only builds the layout defined in the paired XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows;

namespace ObvaVo.VLCP
{
    public partial class VlcpDeviceEdid : UserControl
    {
        public VlcpDeviceEdid()
        {
            InitializeComponent();
        }
    }
}
