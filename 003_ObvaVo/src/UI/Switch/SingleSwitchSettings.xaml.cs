/*
 * Code-behind for a single switch's settings panel that takes a SwitchViewModel from the sender's
 * DataContext in each handler. The monitoring checkbox handler compares the requested state with
 * the product's current monitoring state and, only when they differ and the command can execute,
 * logs and runs the activate or deactivate command. The save button persists the shared switch
 * settings, and a key handler filters text box input.
 */
using ObvaVo.Switch;
using ObvaVo.Switch.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObvaVo.UI.Switch
{
    /// <summary>
    /// Interaction logic for SingleSwitchSettings.xaml
    /// </summary>
    public partial class SingleSwitchSettings : UserControl
    {
        #region Constructor and initialization

        /// <summary>
        /// Constructor
        /// </summary>
        public SingleSwitchSettings()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Event Handlers
        private void cbEnableMonitoring_Checked(object sender, RoutedEventArgs e)
        {
            // Ignores events raised before the control finishes initializing, so loading the XAML
            // doesn't start or stop monitoring.
            if (!this.IsInitialized)
            {
                return;
            }

            CheckBox cb = (CheckBox)sender;

            if (cb.DataContext is SwitchViewModel)
            {
                SwitchViewModel svm = (SwitchViewModel)cb.DataContext;

                if (svm == null)
                {
                    return;
                }

                // When monitoring already matches the checkbox, nothing runs, so a repeated event
                // doesn't re-issue the command.
                if (svm.Product.PrimaryMonitoring.MonitoringStarted == svm.SwitchInfoVM.EnableMonitoring)
                {
                    return;
                }

                if (svm.SwitchInfoVM.EnableMonitoring)
                {
                    if (svm.ActivateMonitoringCommand.CanExecute(null))
                    {
                        svm.Msvm.Logger.Log = String.Format("Enabling monitoring on switch [{0}].{1}", svm.SwitchInfoVM.SerialNumber, Environment.NewLine);
                        svm.ActivateMonitoringCommand.Execute(null);
                    }
                }
                else
                {
                    if (svm.DeactivateMonitoringCommand.CanExecute(null))
                    {
                        svm.Msvm.Logger.Log = String.Format("Disabling monitoring on switch [{0}].{1}", svm.SwitchInfoVM.SerialNumber, Environment.NewLine);
                        svm.DeactivateMonitoringCommand.Execute(null);
                    }
                }

            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;

            if (button.DataContext is SwitchViewModel)
            {
                SwitchViewModel svm = (SwitchViewModel)button.DataContext;

                // Saves the settings object reached through the view model's Msvm.Msm chain rather
                // than values read from this control.
                SwitchSettings.Save(svm.Msvm.Msm.Settings);
            }
        }

        private void AllowOnlyNumeric(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // A string Tag is parsed as an int for IsKeyValid, otherwise 0 is used, and a
            // non-numeric Tag makes int.Parse throw; a true result sets Handled, which keeps the
            // key from reaching the text box.
            e.Handled = UiLayoutHelper.IsKeyValid(tb.Text, e.Key,
                                    (tb.Tag is string) ? int.Parse((string)tb.Tag) : 0);
        }
        #endregion
    }
}
