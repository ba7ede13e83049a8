/*
 * Code-behind for a user control; the constructor only loads the XAML-defined layout and adds no
 * behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// Interaction logic for VlcpDeviceListBoxItem.xaml
    /// </summary>
    public partial class VlcpDeviceListBoxItem : UserControl
    {
        public VlcpDeviceListBoxItem()
        {
            InitializeComponent();
        }
    }
}
