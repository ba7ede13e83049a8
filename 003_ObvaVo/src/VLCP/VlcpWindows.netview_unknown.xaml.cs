/*
 * Code-behind for a user control that, when the left mouse button is released over it, makes the
 * device view model in its data context the selected device of that model's Vvm.
 */
namespace ObvaVo.VLCP
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  /// <summary>
  /// Interaction logic for VlcpNetView_Unknown.xaml
  /// </summary>
  public partial class VlcpNetView_Unknown : UserControl
  {
    public VlcpNetView_Unknown()
    {
      this.InitializeComponent();
    }

    private void UserControl_PreviewMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
    {
      // Does nothing when the sender is not a UserControl or its DataContext is not a
      // VlcpDeviceViewModel.
      var ctrl = sender as UserControl;
      if ( ctrl != null )
      {
        var node = ctrl.DataContext as VlcpDeviceViewModel;
        if ( node != null )
        {
          node.Vvm.SelectedDevice = node;
        }
      }
    }
  }
}
