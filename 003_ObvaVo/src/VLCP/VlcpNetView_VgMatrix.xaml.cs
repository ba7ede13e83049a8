/*
 * Lets a click select the device this control is bound to: when the left button is released, the
 * bound device view model becomes the SelectedDevice of that model's Vvm.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// VlcpNetView_VgMatrix.xaml 的交互逻辑
    /// </summary>
    public partial class VgMatrix : UserControl
    {
        public VgMatrix()
        {
            InitializeComponent();
        }

        private void UserControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(sender is System.Windows.Controls.UserControl)
            {
                UserControl control = sender as System.Windows.Controls.UserControl;
                // Controls bound to anything other than a VlcpDeviceViewModel ignore the click.
                if(control.DataContext is VlcpDeviceViewModel)
                {
                    VlcpDeviceViewModel model = control.DataContext as VlcpDeviceViewModel;
                    // Skips the assignment when this device is already selected.
                    if(model.Vvm.SelectedDevice != model)
                    {
                        model.Vvm.SelectedDevice = model;
                    }
                }
            }
        }
    }
}
