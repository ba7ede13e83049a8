namespace ObvaVo.VLCP
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for VlcpTab.xaml
  /// </summary>
  public partial class VlcpMain : UserControl
  {
    public VlcpMain()
    {
      // Must run first: it creates the tab's XAML elements and named fields.
      this.InitializeComponent();
    }
  }
}
