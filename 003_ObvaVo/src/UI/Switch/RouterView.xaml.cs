/*
 * Code-behind for a two-step routing wizard held in the tcRouter tab control: tab 0 picks a source
 * port and tab 1 picks destination ports. The Next button asks the MultiRouterViewModel to update
 * its selected source and moves on only if one exists; otherwise it shows a message box. The Prev
 * button returns to tab 0. Both buttons post guidance text through the view model's Msvm logger
 * when it is set. On unload, step two is reset to step one.
 */
using System.Windows;
using System.Windows.Controls;
using ObvaVo.Switch.ViewModel;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for RouterView.xaml
    /// </summary>
    public partial class RouterView : UserControl
    {
        #region Constructor

        public RouterView()
        {
            InitializeComponent();
        }

        #endregion

        #region Events

        private void btPrev_Click(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is MultiRouterViewModel))
                return;

            // The tab switches before the Msvm check, so the wizard still goes back to step one
            // when no logger is available.
            tcRouter.SelectedIndex = 0;

            MultiRouterViewModel vm = this.DataContext as MultiRouterViewModel;
            if (vm == null)
                return;

            if (vm.Msvm == null)
                return;

            vm.Msvm.Logger.SetMessage(string.Format("Select a source port to connect and press the green arrow (next button) to continue.", vm.SelectedSource.Id), EIconType.IconOk, "");
        }

        private void btNext_Click(object sender, RoutedEventArgs e)
        {
            MultiRouterViewModel vm = this.DataContext as MultiRouterViewModel;
            if (vm == null)
                return;

            // SelectedSource is read right after this call, so whether the wizard advances depends
            // on what this update sets.
            vm.UpdateSelectedSource();

            if (vm.SelectedSource != null)
            {
                tcRouter.SelectedIndex = 1;

                if (vm.Msvm == null)
                    return;

                vm.Msvm.Logger.SetMessage(string.Format("Select the destination port(s) for the selected source port ({0}) and press 'Take' to apply the connection.", vm.SelectedSource.Id), EIconType.IconOk, "");
            }
            else
            {
                MessageBox.Show("Please select a port before continuing", "Video Switch Control", MessageBoxButton.OK);
            }
        }

        private void thisUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is MultiRouterViewModel))
                return;

            // Only step two is reset, so the control shows the source step when it is loaded
            // again.
            if (tcRouter.SelectedIndex == 1)
                tcRouter.SelectedIndex = 0;
        }

        #endregion
    }
}
