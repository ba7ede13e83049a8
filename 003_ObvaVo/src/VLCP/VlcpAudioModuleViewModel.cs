/*
 * Presents the audio settings of one core device to the UI and sends edits back to it. Reads and
 * writes go through the VlcpAudio object owned by the CoreModule. Volume steps are turned into
 * decibel text, and each enum setting comes with a static dictionary of display labels. Most
 * setters store the new value on the audio model and then pass a command name to Apply.Execute;
 * ApplyCommand switches on those same names and calls the matching VlcpAudio method with a
 * BackgroundWorker. RefreshProperties re-raises change notices for the groups that fit the device
 * family.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace ObvaVo.VLCP
{
	/// <summary>
	/// Audio settings module for a CoreModule. Its properties fall into two groups: one marked as
	/// Titan-specific and one marked as Ruby/Wasabi. RefreshProperties picks the group to notify
	/// from the device family flags.
	/// </summary>
	public class VlcpAudioModuleViewModel : VlcpModuleViewModel
	{
		public override string ModuleName { get { return "Audio Settings"; } }

		/// <summary>
		/// The "as" cast gives null when Device is not a CoreModule. In that case every access to
		/// Audio or CoreDevice.Aux below throws a NullReferenceException.
		/// </summary>
		private CoreModule CoreDevice { get { return Device as CoreModule; } }
		/// <summary>
		/// Every property below reads and writes this one VlcpAudio instance. The view model keeps
		/// no copy of the values, so a refresh of Audio shows up as soon as a property-changed
		/// notice is raised.
		/// </summary>
		private VlcpAudio Audio { get { return CoreDevice.Audio; } }
		public override bool Supported { get { return true; } }


		#region Titan Specific Properties

		public int InputVolumeLeft
		{
			get { return Audio.InputVolumeLeft; }
			// Stores the raw gain step on the audio model and raises notices for both the step and
			// its dB text. Bound labels for the number and the decibel value then update together.
			set
			{
				Audio.InputVolumeLeft = value;
				NotifyPropertyChanged("InputVolumeLeft");
				NotifyPropertyChanged("InputVolumeLeftDb");
			}
		}
		/// <summary>
		/// Turns the raw step into a gain in dB with 1.5 dB per step, using an offset that depends
		/// on the Aux module. With a VlcpProAudioModule the base is -24, so step 16 gives 0 and
		/// step 0 gives -24. Otherwise the base is -30, so step 20 gives 0 and step 24 gives 6.
		/// </summary>
		public string InputVolumeLeftDb
		{
			get
			{
				if (CoreDevice.Aux is VlcpProAudioModule)
				{
					double gain = -24.0 + (double)InputVolumeLeft * 1.5;
					// double.ToString() with no arguments follows the current culture. Half-steps
					// such as -22.5 can therefore show a comma as the decimal separator.
					return gain.ToString();
				}
				else 
					return ((-1.5 * 20.0) + 1.5 * InputVolumeLeft).ToString();
			}
		}

		/// <summary>
		/// Mute flag for the left input. Unlike the volume setter, a real change is sent to the
		/// device at once under the command name "InputVolumeLeftMute".
		/// </summary>
		public bool InputVolumeLeftMute
		{
			get { return Audio.InputVolumeLeftMute; }
			set
			{
				// Assigning the current value again does nothing, so no duplicate command is
				// queued.
				if (Audio.InputVolumeLeftMute != value)
				{
					Audio.InputVolumeLeftMute = value;
					Apply.Execute("InputVolumeLeftMute");
				}
			}
		}

		/// <summary>
		/// Mirrors InputVolumeLeft for the right channel. It raises notices for the step and for
		/// InputVolumeRightDb.
		/// </summary>
		public int InputVolumeRight
		{
			get { return Audio.InputVolumeRight; }
			set
			{
				Audio.InputVolumeRight = value;
				NotifyPropertyChanged("InputVolumeRight");
				NotifyPropertyChanged("InputVolumeRightDb");
			}
		}

		/// <summary>
		/// Same conversion as InputVolumeLeftDb: 1.5 dB per step from a base of -24 with a pro
		/// audio Aux module, or from -30 otherwise.
		/// </summary>
		public string InputVolumeRightDb
		{
			get
			{
				if (CoreDevice.Aux is VlcpProAudioModule)
				{
					double gain = -24.0 + (double)InputVolumeRight * 1.5;
					return gain.ToString();
				}
				else
					return ((-1.5 * 20.0) + 1.5 * InputVolumeRight).ToString();
			}
		}

		public bool InputVolumeRightMute
		{
			get { return Audio.InputVolumeRightMute; }
			set
			{
				if (Audio.InputVolumeRightMute != value)
				{
					Audio.InputVolumeRightMute = value;
					Apply.Execute("InputVolumeRightMute");
				}
			}
		}

		public int OutputVolumeLeft
		{
			get { return Audio.OutputVolumeLeft; }
			// Stores the output step and notifies both the step and its dB text. The doubled
			// semicolon is only an empty statement.
			set { Audio.OutputVolumeLeft = value; ; NotifyPropertyChanged("OutputVolumeLeft"); NotifyPropertyChanged("OutputVolumeLeftDb"); }
		}

		/// <summary>
		/// Output gain is 1 dB per step and uses integer math, so the text never has a fraction.
		/// With a pro audio Aux module step 60 gives 0 and step 0 gives -60. Otherwise step 73
		/// gives 0 and step 50 gives -23.
		/// </summary>
		public string OutputVolumeLeftDb
		{
			get
			{
				if (CoreDevice.Aux is VlcpProAudioModule)
				{
					// Start at -60
					int gain = (int)-60 + (int)OutputVolumeLeft;
					return gain.ToString();
				}
				else
					// Start at -73
					return ((int)-73 + (int)OutputVolumeLeft).ToString();
			}
		}

		/// <summary>
		/// Sends "OutputVolumeLeftMute" only when the flag actually changes.
		/// </summary>
		public bool OutputVolumeLeftMute
		{
			get { return Audio.OutputVolumeLeftMute; }
			set
			{
				if (Audio.OutputVolumeLeftMute != value)
				{
					Audio.OutputVolumeLeftMute = value;
					Apply.Execute("OutputVolumeLeftMute");
				}
			}
		}

		public int OutputVolumeRight
		{
			get { return Audio.OutputVolumeRight; }
			set { Audio.OutputVolumeRight = value; NotifyPropertyChanged("OutputVolumeRight"); NotifyPropertyChanged("OutputVolumeRightDb"); }
		}


		/// <summary>
		/// Same 1 dB per step mapping as OutputVolumeLeftDb, with a base of -60 for pro audio and
		/// -73 otherwise.
		/// </summary>
		public string OutputVolumeRightDb
		{
			get
			{
				if (CoreDevice.Aux is VlcpProAudioModule)
				{
					// Start at -60
					int gain = (int)-60 + (int)OutputVolumeRight;
					return gain.ToString();
				}
				else
					// Start at -73
					return ((int)-73 + OutputVolumeRight).ToString();
			}
		}

		/// <summary>
		/// Right-channel twin of OutputVolumeLeftMute, sent as "OutputVolumeRightMute".
		/// </summary>
		public bool OutputVolumeRightMute
		{
			get { return Audio.OutputVolumeRightMute; }
			set
			{
				if (Audio.OutputVolumeRightMute != value)
				{
					Audio.OutputVolumeRightMute = value;
					Apply.Execute("OutputVolumeRightMute");
				}
			}
		}

		/// <summary>
		/// Shared by all instances and never changed after creation. It maps each output data width
		/// to its display label.
		/// </summary>
		private static Dictionary<VlcpAudio.EOutputDataWidth, string> OutputDataWidthDictionary = new Dictionary<VlcpAudio.EOutputDataWidth, string>()
		{
			{ VlcpAudio.EOutputDataWidth.Auto, "Auto" }, { VlcpAudio.EOutputDataWidth.Width_16, "16 bits" },
			{ VlcpAudio.EOutputDataWidth.Width_20, "20 bits" }, { VlcpAudio.EOutputDataWidth.Width_24, "24 bits" }
		};

		/// <summary>
		/// Instance property that hands out the static width map.
		/// </summary>
		public Dictionary<VlcpAudio.EOutputDataWidth, string> OutputDataWidths
		{
			get { return OutputDataWidthDictionary; }
		}

		/// <summary>
		/// A changed width is sent under "OutputDataWidth". ApplyCommand routes that name to the
		/// same HDMI output call as the sampling rate and the HDMI channel selection.
		/// </summary>
		public VlcpAudio.EOutputDataWidth OutputDataWidth
		{
			get { return Audio.OutputDataWidth; }
			set
			{
				if (Audio.OutputDataWidth != (VlcpAudio.EOutputDataWidth)value)
				{
					Audio.OutputDataWidth = (VlcpAudio.EOutputDataWidth)value;
					Apply.Execute("OutputDataWidth");
				}
			}
		}

		/// <summary>
		/// Display labels for the eleven channel routing targets, Mute included. The ten Channel*
		/// properties below all use this one list.
		/// </summary>
		public static Dictionary<VlcpAudio.EChannelOutput, string> OutputChannelDictionary = new Dictionary<VlcpAudio.EChannelOutput, string>()
		{
			{ VlcpAudio.EChannelOutput.FrontLeft, "Front Left" }, { VlcpAudio.EChannelOutput.FrontRight, "Front Right" },
			{ VlcpAudio.EChannelOutput.Subwoofer, "Subwoofer" }, { VlcpAudio.EChannelOutput.Center, "Center" },
			{ VlcpAudio.EChannelOutput.SurroundLeft, "Surround Left" }, { VlcpAudio.EChannelOutput.SurroundRight, "Surround Right" },
			{ VlcpAudio.EChannelOutput.SurroundBackLeft, "Surround Back Left" }, { VlcpAudio.EChannelOutput.SurroundBackRight, "Surround Back Right" },
			{ VlcpAudio.EChannelOutput.AnalogLeft, "Analog Left" }, { VlcpAudio.EChannelOutput.AnalogRight, "Analog Right" },
			{ VlcpAudio.EChannelOutput.Mute, "Mute" }
		};

		public Dictionary<VlcpAudio.EChannelOutput, string> OutputChannels
		{
			get { return OutputChannelDictionary; }
		}

		/// <summary>
		/// The Channel* setters only store the value and raise their own notice; none of them calls
		/// Apply.Execute. MuteOutputChannels and SetDefaultOutputChannelMapping work by assigning
		/// all ten of these properties.
		/// </summary>
		public VlcpAudio.EChannelOutput ChannelFrontLeft
		{
			get { return Audio.ChannelFrontLeft; }
			set { Audio.ChannelFrontLeft = value; NotifyPropertyChanged("ChannelFrontLeft"); }
		}

		public VlcpAudio.EChannelOutput ChannelFrontRight
		{
			get { return Audio.ChannelFrontRight; }
			set { Audio.ChannelFrontRight = value; NotifyPropertyChanged("ChannelFrontRight"); }
		}

		public VlcpAudio.EChannelOutput ChannelSubwoofer
		{
			get { return Audio.ChannelSubwoofer; }
			set { Audio.ChannelSubwoofer = value; NotifyPropertyChanged("ChannelSubwoofer"); }
		}

		public VlcpAudio.EChannelOutput ChannelCenter
		{
			get { return Audio.ChannelCenter; }
			set { Audio.ChannelCenter = value; NotifyPropertyChanged("ChannelCenter"); }
		}

		public VlcpAudio.EChannelOutput ChannelSurroundLeft
		{
			get { return Audio.ChannelSurroundLeft; }
			set { Audio.ChannelSurroundLeft = value; NotifyPropertyChanged("ChannelSurroundLeft"); }
		}

		public VlcpAudio.EChannelOutput ChannelSurroundRight
		{
			get { return Audio.ChannelSurroundRight; }
			set { Audio.ChannelSurroundRight = value; NotifyPropertyChanged("ChannelSurroundRight"); }
		}

		public VlcpAudio.EChannelOutput ChannelSurroundBackLeft
		{
			get { return Audio.ChannelSurroundBackLeft; }
			set { Audio.ChannelSurroundBackLeft = value; NotifyPropertyChanged("ChannelSurroundBackLeft"); }
		}

		public VlcpAudio.EChannelOutput ChannelSurroundBackRight
		{
			get { return Audio.ChannelSurroundBackRight; }
			set { Audio.ChannelSurroundBackRight = value; NotifyPropertyChanged("ChannelSurroundBackRight"); }
		}

		public VlcpAudio.EChannelOutput ChannelAnalogLeft
		{
			get { return Audio.ChannelAnalogLeft; }
			set { Audio.ChannelAnalogLeft = value; NotifyPropertyChanged("ChannelAnalogLeft"); }
		}

		public VlcpAudio.EChannelOutput ChannelAnalogRight
		{
			get { return Audio.ChannelAnalogRight; }
			set { Audio.ChannelAnalogRight = value; NotifyPropertyChanged("ChannelAnalogRight"); }
		}

		/// <summary>
		/// The cast turns whatever type Audio.AudioTone has into a plain bool for binding.
		/// </summary>
		public bool AudioTone
		{
			get
			{
				return (bool)Audio.AudioTone;
			}
			set
			{
				// Marks the parent view model busy on every assignment, before the change check.
				// This happens even when the value is the same and no "AudioTone" command is
				// queued.
				Vvm.IsBusy = true;
				if (Audio.AudioTone != value)
				{
					Audio.AudioTone = value;
					Apply.Execute("AudioTone");
				}
			}
		}

		#endregion

		#region Ruby/Wasabi Proeprties

		/// <summary>
		/// Shared labels for the four sampling rate choices, Auto included.
		/// </summary>
		public static Dictionary<VlcpAudio.EOutputSamplingRate, string> SamplingRateDictionary = new Dictionary<VlcpAudio.EOutputSamplingRate, string>()
		{
			{ VlcpAudio.EOutputSamplingRate.Sampling_Auto, "Auto" }, { VlcpAudio.EOutputSamplingRate.Sampling_32, "32 kHz" },
			{ VlcpAudio.EOutputSamplingRate.Sampling_44p1, "44.1 kHz" }, { VlcpAudio.EOutputSamplingRate.Sampling_48, "48 kHz" }
		};

		public Dictionary<VlcpAudio.EOutputSamplingRate, string> SamplingRates
		{
			get { return SamplingRateDictionary; }
		}

		/// <summary>
		/// Sent as "OutputSamplingRate", which goes through the same SetHdmiOutput call as the data
		/// width.
		/// </summary>
		public VlcpAudio.EOutputSamplingRate OutputSamplingRate
		{
			get { return Audio.OutputSamplingRate; }
			set
			{
				if (Audio.OutputSamplingRate != (VlcpAudio.EOutputSamplingRate)value)
				{
					Audio.OutputSamplingRate = (VlcpAudio.EOutputSamplingRate)value;
					Apply.Execute("OutputSamplingRate");
				}
			}
		}

		/// <summary>
		/// Labels for the six ways the analog outputs can take their left and right sources: from
		/// analog channels, a stereo downmix, or a pair of HDMI channels.
		/// </summary>
		public static Dictionary<VlcpAudio.EAnalogOutputChannelSelection, string> AnalogOutputChannelSelectionDictionary = new Dictionary<VlcpAudio.EAnalogOutputChannelSelection, string>()
		{
			{ VlcpAudio.EAnalogOutputChannelSelection.LeftAnalog_0_RightAnalog_1, "Left: Analog channel 0 | Right: Analog channel 1" },
			{ VlcpAudio.EAnalogOutputChannelSelection.DownMixStereo, "Downmix Stereo" },
			{ VlcpAudio.EAnalogOutputChannelSelection.LeftHDMI_0_RightHDMI_1, "Left: HDMI channel 0 | Right: HDMI channel 1" },
			{ VlcpAudio.EAnalogOutputChannelSelection.LeftHDMI_2_RightHDMI_3, "Left: HDMI channel 2 | Right: HDMI channel 3" },
			{ VlcpAudio.EAnalogOutputChannelSelection.LeftHDMI_4_RightHDMI_5, "Left: HDMI channel 4 | Right: HDMI channel 5" },
			{ VlcpAudio.EAnalogOutputChannelSelection.LeftHDMI_6_RightHDMI_7, "Left: HDMI channel 6 | Right: HDMI channel 7" }
		};

		public Dictionary<VlcpAudio.EAnalogOutputChannelSelection, string> AnalogOutputChannelSelections
		{
			get { return AnalogOutputChannelSelectionDictionary; }
		}

		public VlcpAudio.EAnalogOutputChannelSelection AnalogOutputChannelSelection
		{
			get { return Audio.AnalogOutputChannelSelection; }
			set
			{
				if (Audio.AnalogOutputChannelSelection != (VlcpAudio.EAnalogOutputChannelSelection)value)
				{
					Audio.AnalogOutputChannelSelection = (VlcpAudio.EAnalogOutputChannelSelection)value;
					Apply.Execute("AnalogOutputChannelSelection");
				}
			}
		}

		/// <summary>
		/// Unlike the other labels, the Auto entry comes from the localized FeaturesControls
		/// resources, while the port names are fixed English text.
		/// </summary>
		public static Dictionary<VlcpAudio.EAudioOpticalPortSelection, string> AvailableOpticalPortsDictionary = new Dictionary<VlcpAudio.EAudioOpticalPortSelection, string>(){
			{ VlcpAudio.EAudioOpticalPortSelection.Auto, ObvaVo.Localization.FeaturesControls.SFP_Mode_Auto }, 
			{ VlcpAudio.EAudioOpticalPortSelection.Port1, "Port 1" },
			{ VlcpAudio.EAudioOpticalPortSelection.Port2, "Port 2" },
			{ VlcpAudio.EAudioOpticalPortSelection.Port3, "Port 3" },
			{ VlcpAudio.EAudioOpticalPortSelection.Port4, "Port 4" }
		};

		public Dictionary<VlcpAudio.EAudioOpticalPortSelection, string> AvailableOpticalPorts
		{
			get { return AvailableOpticalPortsDictionary; }
		}

		/// <summary>
		/// The property name and its command name differ from the model property
		/// AudioOpticalPortSelection. ApplyCommand must match "SelectedOpticalPorts".
		/// </summary>
		public VlcpAudio.EAudioOpticalPortSelection SelectedOpticalPorts
		{
			get { return Audio.AudioOpticalPortSelection; }
			set
			{
				if (Audio.AudioOpticalPortSelection != value)
				{
					Audio.AudioOpticalPortSelection = value;
					Apply.Execute("SelectedOpticalPorts");
				}
			}
		}

		/// <summary>
		/// Labels for the five HDMI output channel layouts.
		/// </summary>
		public static Dictionary<VlcpAudio.EHdmiOutputChannelSelection, string> HdmiOutputChannelSelectionDictionary = new Dictionary<VlcpAudio.EHdmiOutputChannelSelection, string>()
		{
			{ VlcpAudio.EHdmiOutputChannelSelection.Auto, "Auto" },
			{ VlcpAudio.EHdmiOutputChannelSelection.Stereo, "Stereo" },
			{ VlcpAudio.EHdmiOutputChannelSelection.Surround5_1, "Surround 5.1" },
			{ VlcpAudio.EHdmiOutputChannelSelection.Surround7_1, "Surround 7.1" },
			{ VlcpAudio.EHdmiOutputChannelSelection.Analog, "Analog Channel" }
		};

		public Dictionary<VlcpAudio.EHdmiOutputChannelSelection, string> HdmiOutputChannels
		{
			get { return HdmiOutputChannelSelectionDictionary; }
		}

		/// <summary>
		/// Sent as "HdmiSelectedOutputChannel", which shares SetHdmiOutput with the data width and
		/// sampling rate.
		/// </summary>
		public VlcpAudio.EHdmiOutputChannelSelection HdmiSelectedOutputChannel
		{
			get { return Audio.HdmiOutputChannelSelection; }
			set
			{
				if (Audio.HdmiOutputChannelSelection != value)
				{
					Audio.HdmiOutputChannelSelection = value;
					Apply.Execute("HdmiSelectedOutputChannel");
				}
			}
		}

		#endregion

		/// <summary>
		/// All state is kept by the base class; the device is passed on as a CoreModule, which
		/// CoreDevice casts back.
		/// </summary>
		public VlcpAudioModuleViewModel(VlcpViewModel Vvm, VlcpDeviceViewModel deviceVM, CoreModule device)
			: base(Vvm, deviceVM, device)
		{
		}

		private RelayCommand _MuteOutputChannels;
		public ICommand MuteOutputChannels
		{
			get
			{
				// The command is built the first time it is read and then cached, so every binding
				// gets the same instance. CanExecute always returns true.
				return _MuteOutputChannels ?? (
					_MuteOutputChannels = new RelayCommand(
						param =>
						{
							// Mute all
							ChannelFrontLeft = VlcpAudio.EChannelOutput.Mute;
							// Each assignment goes through the property setter, so ten separate
							// change notices are raised.
							ChannelFrontRight = VlcpAudio.EChannelOutput.Mute;
							ChannelSubwoofer = VlcpAudio.EChannelOutput.Mute;
							ChannelCenter = VlcpAudio.EChannelOutput.Mute;
							ChannelSurroundLeft = VlcpAudio.EChannelOutput.Mute;
							ChannelSurroundRight = VlcpAudio.EChannelOutput.Mute;
							ChannelSurroundBackLeft = VlcpAudio.EChannelOutput.Mute;
							ChannelSurroundBackRight = VlcpAudio.EChannelOutput.Mute;
							ChannelAnalogLeft = VlcpAudio.EChannelOutput.Mute;
							ChannelAnalogRight = VlcpAudio.EChannelOutput.Mute;
						},
						param => true));
			}
		}

		private RelayCommand _SetDefaultOutputChannelMapping;
		public ICommand SetDefaultOutputChannelMapping
		{
			get
			{
				// Cached the same way as MuteOutputChannels. It routes every channel back to the
				// output with the same name.
				return _SetDefaultOutputChannelMapping ?? (
					_SetDefaultOutputChannelMapping = new RelayCommand(
						param =>
						{
							// Set all to defaults
							ChannelFrontLeft = VlcpAudio.EChannelOutput.FrontLeft;
							ChannelFrontRight = VlcpAudio.EChannelOutput.FrontRight;
							ChannelSubwoofer = VlcpAudio.EChannelOutput.Subwoofer;
							ChannelCenter = VlcpAudio.EChannelOutput.Center;
							ChannelSurroundLeft = VlcpAudio.EChannelOutput.SurroundLeft;
							ChannelSurroundRight = VlcpAudio.EChannelOutput.SurroundRight;
							ChannelSurroundBackLeft = VlcpAudio.EChannelOutput.SurroundBackLeft;
							ChannelSurroundBackRight = VlcpAudio.EChannelOutput.SurroundBackRight;
							ChannelAnalogLeft = VlcpAudio.EChannelOutput.AnalogLeft;
							ChannelAnalogRight = VlcpAudio.EChannelOutput.AnalogRight;
						},
						param => true));
			}
		}

		/// <summary>
		/// Reloading goes entirely through VlcpAudio.Refresh. The view is updated later through
		/// RefreshProperties.
		/// </summary>
		protected override void RefreshData(BackgroundWorker bw)
		{
			Audio.Refresh(bw);
		}

		/// <summary>
		/// Maps the command names used by the setters to VlcpAudio calls that take the worker. The
		/// names must match the strings passed to Apply.Execute exactly.
		/// </summary>
		protected override void ApplyCommand(string commandName, BackgroundWorker bw)
		{
			switch (commandName)
			{
				case "ChannelOutputMapping":
					Audio.SetChannelOutputMapping(bw);
					break;
				case "AudioTone":
					Audio.ApplyTone(bw);
					break;
				case "InputVolumeLeft":
					Audio.SetInputLeftGain(bw);
					break;
				case "InputVolumeRight":
					Audio.SetInputRightGain(bw);
					break;
				case "InputVolumeLeftMute":
					Audio.SetInputMuteLeft(bw);
					break;
				case "InputVolumeRightMute":
					Audio.SetInputMuteRight(bw);
					break;
				case "OutputVolumeLeft":
					Audio.SetOutputLeftGain(bw);
					break;
				case "OutputVolumeRight":
					Audio.SetOutputRightGain(bw);
					break;
				case "OutputVolumeLeftMute":
					Audio.SetOutputLeftMute(bw);
					break;
				case "OutputVolumeRightMute":
					Audio.SetOutputRightMute(bw);
					break;
				// These three names share one case, so changing any one of them sends the whole
				// HDMI output configuration through a single call.
				case "OutputDataWidth":
				case "OutputSamplingRate":
				case "HdmiSelectedOutputChannel":
					Audio.SetHdmiOutput(bw);
					break;
				case "AnalogOutputChannelSelection":
					Audio.SetAnalogOutput(bw);
					break;
				case "SelectedOpticalPorts":
					Audio.SetOpticalPort(bw);
					break;
				// Reached through ResetData below, so a reset goes through the same dispatch as
				// every other command.
				case "ResetData":
					Audio.ResetSettings(bw);
					break;
				// Any name with no case is ignored, so a misspelt command name does nothing and
				// raises no error.
				default:
					break;
			}
		}

		/// <summary>
		/// Reset is expressed as the "ResetData" command so that ApplyCommand holds the only switch
		/// into VlcpAudio.
		/// </summary>
		protected override void ResetData(BackgroundWorker bw)
		{
			ApplyCommand("ResetData", bw);
		}

		/// <summary>
		/// AudioTone is always notified. The input and channel properties or the output properties
		/// are then notified according to the device family.
		/// </summary>
		public override void RefreshProperties()
		{
			NotifyPropertyChanged("AudioTone");

			// A device with both family flags set gets only the Titan notices, because the Ruby
			// branch is an else-if.
			if (CoreDevice.IsTitanFamily)
			{
				NotifyPropertyChanged("InputVolumeLeft");
				NotifyPropertyChanged("InputVolumeLeftDb");
				NotifyPropertyChanged("InputVolumeLeftMute");
				NotifyPropertyChanged("InputVolumeRight");
				NotifyPropertyChanged("InputVolumeRightDb");
				NotifyPropertyChanged("InputVolumeRightMute");

				NotifyPropertyChanged("ChannelFrontLeft");
				NotifyPropertyChanged("ChannelFrontRight");
				NotifyPropertyChanged("ChannelSubwoofer");
				NotifyPropertyChanged("ChannelCenter");
				NotifyPropertyChanged("ChannelSurroundLeft");
				NotifyPropertyChanged("ChannelSurroundRight");
				NotifyPropertyChanged("ChannelSurroundBackLeft");
				NotifyPropertyChanged("ChannelSurroundBackRight");
				NotifyPropertyChanged("ChannelAnalogLeft");
				NotifyPropertyChanged("ChannelAnalogRight");
			}
			else if (CoreDevice.IsRubyFamily)
			{
				NotifyPropertyChanged("OutputVolumeLeft");
				NotifyPropertyChanged("OutputVolumeLeftDb");
				NotifyPropertyChanged("OutputVolumeLeftMute");
				NotifyPropertyChanged("OutputVolumeRight");
				NotifyPropertyChanged("OutputVolumeRightDb");
				NotifyPropertyChanged("OutputVolumeRightMute");
				NotifyPropertyChanged("OutputDataWidth");
				NotifyPropertyChanged("OutputSamplingRate");
				NotifyPropertyChanged("AnalogOutputChannelSelection");
				NotifyPropertyChanged("SelectedOpticalPorts");
				NotifyPropertyChanged("HdmiSelectedOutputChannel");
			}

			// Tell the Pro Audio VM to refresh itself as well
			if (CoreDevice.Aux is VlcpProAudioModule)
			{
				// Initialized is set before the refresh call, so the pro audio view model counts
				// as loaded when it re-reads its properties.
				DeviceVM.ProAudioVM.Initialized = true;
				DeviceVM.ProAudioVM.RefreshProperties();
			}

			// Supported is notified last, after every value notice above has been raised.
			NotifyPropertyChanged("Supported");
		}
	}
}
