namespace ObvaVo.UI.Switch
{
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using System.Runtime.CompilerServices;
    using System.Windows.Markup;

    /// <summary>
    /// Interaction logic for SwitchSerialCommandPromptTab.xaml
    /// </summary>
    public partial class SwitchSerialCommandPromptTab : UserControl
    {

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public SwitchSerialCommandPromptTab()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Enables the serial command controls if the switch is connected
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The routed event args</param>
        private void ActivateDebugMode_Click(object sender, RoutedEventArgs e)
        {
            // Only allow this command if we have a connection.
            if (!(DataContext is ObvaVo.Switch.ViewModel.SwitchViewModel))
            {
                // Without a SwitchViewModel the click is ignored and all controls keep their
                // current state.
                return;
            }
            ObvaVo.Switch.ViewModel.SwitchViewModel switchViewModel =
                (ObvaVo.Switch.ViewModel.SwitchViewModel)DataContext;
            // With no connection nothing changes, so debug mode can only be entered once a
            // connection exists.
            if (switchViewModel.Product.PrimaryManager.Connection != null)
            {
                // These three always flip together, so exactly one of the two buttons is enabled
                // and the sender panel matches the deactivate button.
                btActivateDebugMode.IsEnabled = false;
                btDeactivateDebugMode.IsEnabled = true;
                ucSerialDataSender.IsEnabled = true;
            }
        }


        /// <summary>
        /// Disables the serial command controls
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The routed event args</param>
        private void DeactivateDebugMode_Click(object sender, RoutedEventArgs e)
        {
            // Only allow this command if a switch view model is set.
            if (!(DataContext is ObvaVo.Switch.ViewModel.SwitchViewModel))
            {
                return;
            }
            // Leaving debug mode is not tied to a connection, so it still works after the
            // connection is gone.
            btActivateDebugMode.IsEnabled = true;
            btDeactivateDebugMode.IsEnabled = false;
            ucSerialDataSender.IsEnabled = false;
        }
        #endregion
    }
}
