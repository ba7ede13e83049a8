/*
 * Code-behind for a settings view that applies an audio setting when the user releases the left
 * mouse button on one of three sliders. Each handler passes the name of its setting as a string to
 * an Apply command and does nothing unless the DataContext is a VlcpAudioModuleViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObvaVo.VLCP;

namespace ObvaVo.UI
{
    /// <summary>
    /// Interaction logic for AudioTxSettingsControl.xaml
    /// </summary>
    public partial class AudioTxSettingsControl : UserControl
    {
        public AudioTxSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Input gain is applied through the device's ProAudioVM, not the module view model itself.
        /// If ProAudioVM is null, the release is ignored.
        /// </summary>
        private void SliderInputGain_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is VlcpAudioModuleViewModel)
            {
                VlcpProAudioViewModel vlcpAudioVM = ((VlcpAudioModuleViewModel)DataContext).DeviceVM.ProAudioVM;

                if (vlcpAudioVM != null)
                    vlcpAudioVM.Apply.Execute("InputGain");
            }
        }

        /// <summary>
        /// The left volume is applied through the module view model's own Apply command.
        /// </summary>
        private void sliderInputLeftVolume_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is VlcpAudioModuleViewModel)
            {
                VlcpAudioModuleViewModel vlcpAudioVM = (VlcpAudioModuleViewModel)DataContext;

                if (vlcpAudioVM != null)
                    vlcpAudioVM.Apply.Execute("InputVolumeLeft");
            }
        }

        /// <summary>
        /// Works the same way as the left handler but passes "InputVolumeRight".
        /// </summary>
        private void sliderInputRightVolume_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is VlcpAudioModuleViewModel)
            {
                VlcpAudioModuleViewModel vlcpAudioVM = (VlcpAudioModuleViewModel)DataContext;

                if (vlcpAudioVM != null)
                    vlcpAudioVM.Apply.Execute("InputVolumeRight");
            }
        }
    }
}
