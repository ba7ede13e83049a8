/*
 * Code-behind for a WPF settings panel whose sliders pass scaler commands to a view model. Each
 * slider's left-button-up handler names a command, and ApplyCommand runs the Apply command of a
 * VlcpScalerViewModel found in DataContext, passing that name as a string. The zoom preset slider
 * sends a fixed string instead of an enum value.
 */
namespace ObvaVo.VLCP
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// VLCP scaler module setting control
    /// </summary>
    public partial class VlcpScalerModuleSettings : UserControl
    {
        #region initialization

        ///<summary>
        ///VlcpScalerModuleSettings
        ///</summary>
        public VlcpScalerModuleSettings()
        {
            // Loads the XAML markup, so it must run before any named element of the control is
            // used.
            this.InitializeComponent();
        }

        #endregion

        #region slider mouse button up event handlers

        /// <summary>
        /// Fires on mouse release, so one command goes out per drag, not per slider value change.
        /// </summary>
        private void slHShrink_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ApplyCommand(EScalerCommand.SetHShrink);
        }

        private void slHOffset_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ApplyCommand(EScalerCommand.SetHOffset);
        }

        private void slHZoom_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ApplyCommand(EScalerCommand.SetHZoom);
        }

        private void slHPan_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ApplyCommand(EScalerCommand.SetHPan);
        }

        private void slVShrink_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ApplyCommand(EScalerCommand.SetVShrink);
        }

        private void slVOffset_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ApplyCommand(EScalerCommand.SetVOffset);
        }

        private void slVZoom_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ApplyCommand(EScalerCommand.SetVZoom);
        }

        private void slVPan_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ApplyCommand(EScalerCommand.SetVPan);
        }

        private void slZoomPresets_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Sends the literal "ZoomPreset", so renaming an EScalerCommand member does not affect
            // this handler.
            if (this.DataContext is VlcpScalerViewModel)
            {
                VlcpScalerViewModel vm = (VlcpScalerViewModel)this.DataContext;
                vm.Apply.Execute("ZoomPreset");
            }
        }

        #endregion

        #region method

        /// <summary>
        /// Does nothing when DataContext is null or of another type. The enum's ToString yields its
        /// member name, so SetHShrink arrives as "SetHShrink", and renaming a member changes the
        /// string the view model receives.
        /// </summary>
        private void ApplyCommand(EScalerCommand command)
        {
            if (this.DataContext is VlcpScalerViewModel)
            {
                VlcpScalerViewModel vm = (VlcpScalerViewModel)this.DataContext;
                vm.Apply.Execute(command.ToString());
            }
        }

        #endregion
    }
}
