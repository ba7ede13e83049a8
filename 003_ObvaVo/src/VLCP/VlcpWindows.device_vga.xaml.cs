namespace ObvaVo.VLCP
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for VlcpDeviceVga.xaml
  /// </summary>
  public partial class VlcpDeviceVga : UserControl
  {
    public VlcpDeviceVga()
    {
      // Builds the controls declared in XAML; they stay null until this runs.
      this.InitializeComponent();
    }
  }
}
