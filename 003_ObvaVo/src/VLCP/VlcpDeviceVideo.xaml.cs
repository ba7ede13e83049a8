/*
 * Code-behind that only loads the control's XAML-defined layout.
 */
using ObvaVo.VgaModule;
using System.Windows.Controls;

namespace ObvaVo.VLCP {
  public partial class VlcpDeviceVideo : UserControl {
    public VlcpDeviceVideo() {
      InitializeComponent();
    }
  }
}
