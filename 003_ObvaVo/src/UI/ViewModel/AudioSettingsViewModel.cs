/*
 * Exposes one product's audio settings as bindable properties for a settings view. Every getter
 * reads from the product's AudioSettings, and every setter writes there before raising
 * NotifyPropertyChanged for its own name and, where values are linked, for the related volume, dB
 * and mute names. Lists of choices for the selectors come from dictionaries on AudioSettings. Two
 * commands set all ten channel mappings at once, either to Mute or to the default one-to-one
 * mapping. Product must be set, as the constructor does, before any property is read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Xml.Serialization;

namespace ObvaVo.UI.ViewModel
{
    public class AudioSettingsViewModel : BasicViewModel 
    {
        /// <summary>
        /// Replacing Product switches every property to another AudioSettings object, but raises no
        /// change notifications.
        /// </summary>
        public LandeNex Product { get; set; }

        /// <summary>
        /// Re-reads Product.AudioSettings on each access, so a null Product or null settings fails
        /// on the first property access.
        /// </summary>
        private AudioSettings Audio { get { return Product.AudioSettings; } }

        #region Notify Property
#region Audio
        /// <summary>
        /// Raises a change only for its own name.
        /// </summary>
        public bool AudioTone
        {
            get { return Audio.AudioTone; }
            set{ Audio.AudioTone = value;NotifyPropertyChanged("AudioTone"); }
        }
#endregion

#region Output

        public byte OutputVolumeLeft
        {
            get { return Audio.OutputVolumeLeft; }
            // Also raises changes for the dB and mute names, so views bound to those re-read
            // AudioSettings after the volume changes.
            set {  Audio.OutputVolumeLeft = value;NotifyPropertyChanged("OutputVolumeLeft"); NotifyPropertyChanged("OutputVolumeLeftDb"); NotifyPropertyChanged("OutputVolumeLeftMute");}
        }

        /// <summary>
        /// Read-only. Views learn of new values only through the notifications raised by the volume
        /// and mute setters.
        /// </summary>
        public double OutputVolumeLeftDb
        {
            get { return Audio.OutputVolumeLeftDb; }
        }

        public bool OutputVolumeLeftMute
        {
            get { return Audio.OutputVolumeLeftMute; }
            // Muting also raises changes for the volume and dB names of the same channel, so all
            // three bound controls refresh together.
            set { Audio.OutputVolumeLeftMute = value; NotifyPropertyChanged("OutputVolumeLeftMute"); NotifyPropertyChanged("OutputVolumeLeft");NotifyPropertyChanged("OutputVolumeLeftDb"); }
        }

        public byte OutputVolumeRight
        {
            get { return Audio.OutputVolumeRight; }
            set { Audio.OutputVolumeRight = value; NotifyPropertyChanged("OutputVolumeRight"); NotifyPropertyChanged("OutputVolumeRightDb");NotifyPropertyChanged("OutputVolumeRightMute"); }
        }

        public double OutputVolumeRightDb
        {
            get { return Audio.OutputVolumeRightDb; }
        }

        public bool OutputVolumeRightMute
        {
            get { return Audio.OutputVolumeRightMute; }
            set { Audio.OutputVolumeRightMute = value; NotifyPropertyChanged("OutputVolumeRightMute"); NotifyPropertyChanged("OutputVolumeRight"); NotifyPropertyChanged("OutputVolumeRightDb"); }
        }

         /// <summary>
         /// Comes from a static member of AudioSettings, so every view model returns the same
         /// dictionary rather than a per-product copy.
         /// </summary>
         public Dictionary<AudioSettings.EAnalogOutputChannelSelection, string> AnalogOutputChannelSelections
        {
            get { return AudioSettings.AnalogOutputChannelSelections; }
        }

        public AudioSettings.EAnalogOutputChannelSelection AnalogOutputChannelSelection
        {
            get { return Audio.AnalogOutputChannelSelection; }
            set { Audio.AnalogOutputChannelSelection = value; NotifyPropertyChanged("AnalogOutputChannelSelection"); }
        }

#endregion

#region Input

        public byte InputVolumeLeft
        {
            get { return Audio.InputVolumeLeft; }
            set { Audio.InputVolumeLeft = value; NotifyPropertyChanged("InputVolumeLeft"); NotifyPropertyChanged("InputVolumeLeftDb");NotifyPropertyChanged("InputVolumeLeftMute"); }
        }

        public double InputVolumeLeftDb
        {
            get { return Audio.InputVolumeLeftDb; }
        }

        /// <summary>
        /// Unlike the output mute setters, this one raises a change only for its own name.
        /// </summary>
        public bool InputVolumeLeftMute
        {
            get { return Audio.InputVolumeLeftMute; }
            set { Audio.InputVolumeLeftMute = value; NotifyPropertyChanged("InputVolumeLeftMute"); }
        }

        public byte InputVolumeRight
        {
            get { return Audio.InputVolumeRight; }
            set { Audio.InputVolumeRight = value; NotifyPropertyChanged("InputVolumeRight"); NotifyPropertyChanged("InputVolumeRightDb"); NotifyPropertyChanged("InputVolumeRightMute"); }
        }

        public double InputVolumeRightDb
        {
            get { return Audio.InputVolumeRightDb; }
        }

        public bool InputVolumeRightMute
        {
            get { return Audio.InputVolumeRightMute; }
            set { Audio.InputVolumeRightMute = value; NotifyPropertyChanged("InputVolumeRightMute"); }
        }

#endregion

#region Mode

        /// <summary>
        /// Both the dictionary's keys and the OutputSamplingRate property use the
        /// EOutputSamplingRate type, so a selector can bind its items here and its selected value
        /// to that property.
        /// </summary>
        public  Dictionary<AudioSettings.EOutputSamplingRate, string> SamplingRates
        {
            get { return AudioSettings.SamplingRates; }
        }

        public AudioSettings.EOutputSamplingRate OutputSamplingRate
        {
            get { return Audio.OutputSamplingRate; }
            set { Audio.OutputSamplingRate = value; NotifyPropertyChanged("OutputSamplingRate"); }
        }

         public  Dictionary<AudioSettings.EOutputDataWidth, string> OutputDataWidths
        {
            get { return AudioSettings.OutputDataWidths; }
        }

        public AudioSettings.EOutputDataWidth OutputDataWidth
        {
            get { return Audio.OutputDataWidth; }
            set { Audio.OutputDataWidth = value; NotifyPropertyChanged("OutputDataWidth"); }
        }

        public Dictionary<AudioSettings.EHdmiOutputChannelSelection, string> HdmiOutputChannels
        {
            get { return AudioSettings.HdmiOutputChannels; }
        }

        public AudioSettings.EHdmiOutputChannelSelection HdmiSelectedOutputChannel
        {
            get { return Audio.HdmiSelectedOutputChannel; }
            set { Audio.HdmiSelectedOutputChannel = value; NotifyPropertyChanged("HdmiSelectedOutputChannel"); }
        }

        public Dictionary<AudioSettings.EChannelOutput, string> OutputChannels
        {
            get { return AudioSettings.OutputChannels; }
        }

        /// <summary>
        /// Each channel setter raises a change only for its own name, so mapping several channels
        /// raises one notification per channel.
        /// </summary>
        public AudioSettings.EChannelOutput ChannelFrontLeft
        {
            get { return Audio.ChannelFrontLeft; }
            set { Audio.ChannelFrontLeft = value; NotifyPropertyChanged("ChannelFrontLeft"); }
        }

        public AudioSettings.EChannelOutput ChannelFrontRight
        {
            get { return Audio.ChannelFrontRight; }
            set { Audio.ChannelFrontRight = value; NotifyPropertyChanged("ChannelFrontRight"); }
        }

        public AudioSettings.EChannelOutput ChannelSubwoofer
        {
            get { return Audio.ChannelSubwoofer; }
            set { Audio.ChannelSubwoofer = value; NotifyPropertyChanged("ChannelSubwoofer"); }
        }

        public AudioSettings.EChannelOutput ChannelCenter
        {
            get { return Audio.ChannelCenter; }
            set { Audio.ChannelCenter = value; NotifyPropertyChanged("ChannelCenter"); }
        }

        public AudioSettings.EChannelOutput ChannelSurroundLeft
        {
            get { return Audio.ChannelSurroundLeft; }
            set { Audio.ChannelSurroundLeft = value; NotifyPropertyChanged("ChannelSurroundLeft"); }
        }

        public AudioSettings.EChannelOutput ChannelSurroundRight
        {
            get { return Audio.ChannelSurroundRight; }
            set { Audio.ChannelSurroundRight = value; NotifyPropertyChanged("ChannelSurroundRight"); }
        }

        public AudioSettings.EChannelOutput ChannelSurroundBackLeft
        {
            get { return Audio.ChannelSurroundBackLeft; }
            set { Audio.ChannelSurroundBackLeft = value; NotifyPropertyChanged("ChannelSurroundBackLeft"); }
        }

        public AudioSettings.EChannelOutput ChannelSurroundBackRight
        {
            get { return Audio.ChannelSurroundBackRight; }
            set { Audio.ChannelSurroundBackRight = value; NotifyPropertyChanged("ChannelSurroundBackRight"); }
        }

        public AudioSettings.EChannelOutput ChannelAnalogLeft
        {
            get { return Audio.ChannelAnalogLeft; }
            set { Audio.ChannelAnalogLeft = value; NotifyPropertyChanged("ChannelAnalogLeft"); }
        }

        public AudioSettings.EChannelOutput ChannelAnalogRight
        {
            get { return Audio.ChannelAnalogRight; }
            set { Audio.ChannelAnalogRight = value; NotifyPropertyChanged("ChannelAnalogRight"); }
        }

#endregion
#endregion

#region Commands

        /// <summary>
        /// Created on first access to MuteOutputChannels and reused afterwards.
        /// </summary>
        RelayCommand _MuteOutputChannels;

        /// <summary>
        /// Returns the command that, when invoked, attempts
        /// to mute all channels.
        /// </summary>
        public ICommand MuteOutputChannels
        {
            get
            {
                if (_MuteOutputChannels == null)
                {
                    // Assigns through the public properties rather than through Audio, so each of
                    // the ten channels raises its own change notification.
                    _MuteOutputChannels = new RelayCommand(param =>
                    {
                        // If one assignment throws, the channels after it are not changed while
                        // those before it stay muted. The error is then logged through the
                        // product's logger under "Audio".
                        try
                        {
                            ChannelFrontLeft = AudioSettings.EChannelOutput.Mute;
                            ChannelFrontRight = AudioSettings.EChannelOutput.Mute;
                            ChannelSubwoofer = AudioSettings.EChannelOutput.Mute;
                            ChannelCenter = AudioSettings.EChannelOutput.Mute;
                            ChannelSurroundLeft = AudioSettings.EChannelOutput.Mute;
                            ChannelSurroundRight = AudioSettings.EChannelOutput.Mute;
                            ChannelSurroundBackLeft = AudioSettings.EChannelOutput.Mute;
                            ChannelSurroundBackRight = AudioSettings.EChannelOutput.Mute;
                            ChannelAnalogLeft = AudioSettings.EChannelOutput.Mute;
                            ChannelAnalogRight = AudioSettings.EChannelOutput.Mute;
                        }
                        catch (Exception ex)
                        {
                            Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Error, ex.Message);
                        }
                    }, param =>
                    {
                        // The command can always execute; there is no condition that disables it.
                        return true;
                    });
                }

                return _MuteOutputChannels;
            }
        }

        RelayCommand _SetDefaultOutputChannelMapping;

        /// <summary>
        /// Returns the command that, when invoked, attempts
        /// to set default mapping to all channels.
        /// </summary>
        public ICommand SetDefaultOutputChannelMapping
        {
            get
            {
                if (_SetDefaultOutputChannelMapping == null)
                {
                    // Same structure as the mute command: built lazily, assigns all ten channels
                    // through their setters, and logs any exception.
                    _SetDefaultOutputChannelMapping = new RelayCommand(param =>
                    {
                        try
                        {
                            // Each channel is mapped to the output member with the same name as
                            // the channel.
                            ChannelFrontLeft = AudioSettings.EChannelOutput.FrontLeft;
                            ChannelFrontRight = AudioSettings.EChannelOutput.FrontRight;
                            ChannelSubwoofer = AudioSettings.EChannelOutput.Subwoofer;
                            ChannelCenter = AudioSettings.EChannelOutput.Center;
                            ChannelSurroundLeft = AudioSettings.EChannelOutput.SurroundLeft;
                            ChannelSurroundRight = AudioSettings.EChannelOutput.SurroundRight;
                            ChannelSurroundBackLeft = AudioSettings.EChannelOutput.SurroundBackLeft;
                            ChannelSurroundBackRight = AudioSettings.EChannelOutput.SurroundBackRight;
                            ChannelAnalogLeft = AudioSettings.EChannelOutput.AnalogLeft;
                            ChannelAnalogRight = AudioSettings.EChannelOutput.AnalogRight;
                        }
                        catch (Exception ex)
                        {
                            Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Error, ex.Message);
                        }
                    }, param =>
                    {
                        return true;
                    });
                }

                return _SetDefaultOutputChannelMapping;
            }
        }
#endregion

#region Optical Ports
         /// <summary>
         /// Unlike the other choice lists, this dictionary comes from the product's own
         /// AudioSettings instance rather than a static member.
         /// </summary>
         public Dictionary<AudioSettings.ESfpMode, string> AvailableOpticalPorts
    
        {
            get { return Audio.AvailableOpticalPorts; }
        }

        public AudioSettings.ESfpMode SelectedOpticalPorts
        {
            get { return Audio.SelectedOpticalPorts; }
            set { Audio.SelectedOpticalPorts = value; NotifyPropertyChanged("AvailableOpticalPorts"); }
        }
#endregion
       /// <summary>
       /// Only stores the product. Nothing is copied, so every later read and write goes straight
       /// to the product's settings.
       /// </summary>
       public AudioSettingsViewModel(LandeNex product)
        {
            Product = product;
        }
    }
}
