/*
 * Releasing the left mouse button on an output slider executes an Apply command, naming the
 * setting as a string. Gain goes through the device's pro-audio view model, while left and right
 * volume go through the audio module view model. Nothing happens unless the DataContext is a
 * VlcpAudioModuleViewModel.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ObvaVo.VLCP;

namespace ObvaVo.UI
{
    public partial class AudioRxSettingsControl : UserControl
    {
        public AudioRxSettingsControl()
        {
            InitializeComponent();
        }

        private void SliderOutputGain_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is VlcpAudioModuleViewModel)
            {
                VlcpProAudioViewModel proAudio = ((VlcpAudioModuleViewModel)this.DataContext).DeviceVM.ProAudioVM;
                // If the device has no pro-audio view model, releasing the gain slider applies
                // nothing.
                if (proAudio != null)
                {
                    proAudio.Apply.Execute("OutputGain");
                }
            }
        }

        private void sliderOutputRightVolume_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is VlcpAudioModuleViewModel)
            {
                VlcpAudioModuleViewModel viewModel = this.DataContext as VlcpAudioModuleViewModel;
                viewModel.Apply.Execute("OutputVolumeRight");
            }
        }

        private void sliderOutputLeftVolume_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is VlcpAudioModuleViewModel)
            {
                VlcpAudioModuleViewModel viewModel = this.DataContext as VlcpAudioModuleViewModel;
                viewModel.Apply.Execute("OutputVolumeLeft");
            }
        }
    }
}
