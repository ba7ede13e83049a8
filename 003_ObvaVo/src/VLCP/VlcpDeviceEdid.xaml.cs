using System.Windows;
using System.Windows.Controls;
using System.Windows;
using FreescaleHelper.Interfaces;
using FreescaleHelper.Instrument;
using FreescaleHelper.TestLib;
using ObvaVo.VLCP.VlcpHwInfo;
using ObvaVo.App;
using FreescaleHelper.HdmiLib;

namespace ObvaVo.VLCP
{
    public partial class VlcpDeviceEdid : UserControl
    {
        public VlcpDeviceEdid()
        {
            // Loads the XAML and creates lvEdidModes, which stays null until this call returns.
            InitializeComponent();
        }
    }
}
