/*
 * Code-behind for a view that makes its bound device the selected one when the left mouse button
 * is released over it, by writing the device view model from DataContext into its Vvm's
 * SelectedDevice.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ObvaVo.VLCP
{
    /// <summary>
    /// Interaction logic for VLCPNetView_VGCore.xaml
    /// </summary>
    public partial class VGCore : UserControl
    {
        public VGCore()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Preview events tunnel, so this runs before child elements handle the click.
        /// </summary>
        private void UserControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is UserControl)
            {
                UserControl u = sender as UserControl;
                // Does nothing unless DataContext is a VlcpDeviceViewModel.
                if (u.DataContext is VlcpDeviceViewModel)
                {
                    VlcpDeviceViewModel vm = u.DataContext as VlcpDeviceViewModel;
                    if (vm.Vvm.SelectedDevice != vm)
                    {
                        vm.Vvm.SelectedDevice = vm;
                    }
                }
            }
        }
    }
}
