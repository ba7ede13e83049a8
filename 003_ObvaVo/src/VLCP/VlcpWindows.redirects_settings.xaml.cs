namespace ObvaVo.VLCP
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for VlcpRemoteRs232Settings.xaml
  /// </summary>
  public partial class VlcpRemoteRs232Settings : UserControl
  {
    public VlcpRemoteRs232Settings()
    {
      // Loads the panel's XAML content; its declared controls are null before this call.
      this.InitializeComponent();
    }
  }
}
