/*
 * Models one core unit reached through Vlcp, set up from its device name and kept current by query
 * commands. The constructor derives CoreType from substrings of the name, then uses that type to
 * choose a video module and an optical port count, and picks an aux module from other name
 * markers. The Update methods each send one query through Vlcp, passing the BackgroundWorker
 * along, and copy the reply into public fields. MuteVideo and ToggleButtonLock push those cached
 * fields back as commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using ObvaVo.Scripts;

namespace ObvaVo.VLCP {
	public class CoreModule : VlcpDevice {
		#region Public Enums
		public enum ECoreType : int {
			Unknown = 0,
			VGTX2 = 1,
			VGRX2 = 2,
			VGTX4 = 6,
			VGRX4 = 7,
			VGRX4Router = 8,
			VGTX2WallPlate = 11,
			VGRX2WallPlate = 12
		}

		public enum EVideoStatus : int {
			NoVideoModule = 0,
			Green_YesSource_YesLocal = 1,
			Green_Fl_YesSource_NoLocal = 2,
			Amber_NoSource_YesLocal = 3,
			Amber_Fl_NoSource_NoLocal = 4,
			Red_WrongVideoModule = 5
		}

		public enum EPowerStatus : int {
			Off = 0,
			Green_On = 1,
			Red_Fl_BackupFirmare = 5
		}

		public enum EAuxStatus : int {
			Off_NotPresent = 0,
			Green_Available = 1,
			Red_Fl_WrongModule = 5
		}

		public enum EVlcpDeviceSystemStatus : int {
			Ok = 0,
			NoVideo = 1,
			HdcpRequired = 2
		}
		#endregion

		#region Public properties
		public ECoreType CoreType;
		public VideoModule Video;
		public AuxModule Aux;
		public bool ButtonsLocked;
		public EVideoStatus VideoStatus;
		public EPowerStatus PowerStatus;
		public EAuxStatus AuxStatus;
		public List<VlcpOpticalPort> OpticalPorts;
		public VlcpAudio Audio;
		public VlcpEdidModes EdidModes;

		// GetMuteStatus
		public bool IsMute = false;
		public int MuteRed = 0;
		public int MuteGreen = 0;
		public int MuteBlue = 0;

		// GetSystemStatus
		public EVlcpDeviceSystemStatus SystemStatus;
		#endregion

		#region Constructors
		/// <summary>
		/// The steps depend on order: DetectVideoModule reads IsRubyFamily and IsTitanFamily, which
		/// depend on the CoreType set just before. A name matching no pattern leaves CoreType
		/// Unknown, which gives no video module and no optical ports.
		/// </summary>
		public CoreModule( Vlcp vlcp, bool remote, string moduleType, string moduleSerial, string moduleAlias )
			: base( vlcp, remote, moduleType, moduleSerial, moduleAlias ) {
			ProductType = EProductType.CORE;

			// Detect what type of core has
			DetectCoreType();

			DetectVideoModule();

			DetectAuxModule();

			// Init public properties
			SystemStatus = EVlcpDeviceSystemStatus.NoVideo;
			OpticalPorts = new List<VlcpOpticalPort>();

			// Get Optical ports availables
			int count = 0;
			// Two-port types create ports numbered 1 and 2, four-port types 1 to 4, and Unknown
			// creates none.
			if ( IsRx2 || IsTx2 || IsRx2WallPlate || IsTx2WallPlate )
				count = 2;
			else if ( IsRx4 || IsTx4 || IsRx4Router )
				count = 4;

			for ( int i = 1; i <= count; i++ ) {
				VlcpOpticalPort port = new VlcpOpticalPort( this, i );
				OpticalPorts.Add( port );
			}

			EdidModes = new VlcpEdidModes( this );

			// Create audio object
			Audio = new VlcpAudio( this );
		}
		#endregion

		#region Public methods
		#region Get RX TX property
		private void DetectCoreType() {
			// Checks run in order and the first match wins; wall plates are recognized by their
			// own markers.
			if ( DeviceName.Contains( "VGTX2" ) )
				CoreType = ECoreType.VGTX2;
			else if ( DeviceName.Contains( "VGRX2" ) )
				CoreType = ECoreType.VGRX2;
			else if ( DeviceName.Contains( "VGRX4" ) )
				CoreType = ECoreType.VGRX4;
			else if ( DeviceName.Contains( "VGTX4" ) )
				CoreType = ECoreType.VGTX4;
			else if ( DeviceName.Contains( "VGTXWPDIG" ) ) {
				CoreType = ECoreType.VGTX2WallPlate;
			} else if ( DeviceName.Contains( "VGRXWPDIG" ) ) {
				CoreType = ECoreType.VGRX2WallPlate;
			}
		}

		private void DetectVideoModule() {
			Video = null;

			if ( IsRubyFamily ) {
				#region Ruby
				// The scaler marker is tested before "-HDMI" because any name containing
				// "-HDMI_SCALEMAX" also contains "-HDMI". The wall plate marker has underscores
				// before HDMI and DVI, so it matches neither earlier test.
				if ( DeviceName.Contains( "-HDMI_SCALEMAX" ) )
					Video = new VlcpScalerModule( this );
				else if ( DeviceName.Contains( "-HDMI" ) )
					Video = new VideoModule( this, VideoModule.EVideoModuleType.HDMI_RX );
				else if ( DeviceName.Contains( "-DVI" ) )
					Video = new VideoModule( this, VideoModule.EVideoModuleType.DVI_RX );
				else if ( DeviceName.Contains( "-WALLPLATE_HDMI_DVI" ) )
					Video = new VideoModule( this, VideoModule.EVideoModuleType.WallPlate_RX );
				#endregion
			} else if ( IsTitanFamily ) {
				#region Titan
				if ( DeviceName.Contains( "-HDMI" ) ) {
					Video = new VideoModule( this, VideoModule.EVideoModuleType.HDMI_TX );
				} else if ( DeviceName.Contains( "-DVI" ) ) {
					Video = new VideoModule( this, VideoModule.EVideoModuleType.DVI_TX );
				} else if ( DeviceName.Contains( "-WALLPLATE_HDMI_DVI" ) ) {
					Video = new VideoModule( this, VideoModule.EVideoModuleType.WallPlate_TX );
				} else if ( DeviceName.Contains( "-VGA" ) ) {
					Video = new VlcpVgaModule( this );
				}
				#endregion
			}
		}

		private void DetectAuxModule() {
			Aux = null;

			// "-ISA" is matched case-sensitively while the pro audio marker ignores case; if both
			// appear, "-ISA" wins.
			if ( DeviceName.Contains( "-ISA" ) )
				Aux = new AuxModule( Mvm, Vlcp, this, AuxModule.EAuxModuleType.Aux );
			else if ( DeviceName.Contains( "-PRO_AUDIO", StringComparison.InvariantCultureIgnoreCase ) )
				Aux = new VlcpProAudioModule( Mvm, Vlcp, this );
		}
		#endregion

		public void UpdateOpticalPorts( BackgroundWorker bw ) {
			foreach ( VlcpOpticalPort port in OpticalPorts )
				port.Refresh( bw );
		}

		public void UpdateVideo( BackgroundWorker bw ) {
			if ( Video != null )
				Video.Refresh( bw );
		}

		public void UpdateMute( BackgroundWorker bw ) {
			// Get the array
			ScriptArray array = Vlcp.CallVlcpFunctionWithArray( "V?", Remote, bw );

			Vlcp.ParseResult( bw, "Video Mute", delegate() {
				// More than three elements carry the mute flag (1 means muted) and the red, green
				// and blue values. A single element means not muted and keeps the old colour
				// values, and any other count changes nothing.
				if ( array.ArrayElements.Count() > 3 ) {
					IsMute = array.GetArrayElement<int>( 0 ) == 1;
					MuteRed = array.GetArrayElement<int>( 1 );
					MuteGreen = array.GetArrayElement<int>( 2 );
					MuteBlue = array.GetArrayElement<int>( 3 );
				} else if ( array.ArrayElements.Count() == 1 ) {
					IsMute = false;
				}
			} );
		}

		public void MuteVideo( BackgroundWorker bw ) {
			// Sends the cached IsMute and colour fields as they stand, so callers set them first;
			// nothing is read back or toggled.
			Vlcp.CallVlcpFunction( CMD.SetMuteStatus( IsMute, MuteRed, MuteGreen, MuteBlue ), Remote, bw );
		}

		public void UpdateButtonsLock( BackgroundWorker bw ) {
			// Get the array
			ScriptArray array = Vlcp.CallVlcpFunctionWithArray( "L?", Remote, bw );

			Vlcp.ParseResult( bw, "Buttons Lock", delegate() {
				ButtonsLocked = array.GetArrayElement<bool>( 0 );
			} );
		}

		public void ToggleButtonLock( BackgroundWorker bw ) {
			// The cached flag is flipped before sending, so the command carries the new value.
			ButtonsLocked = !ButtonsLocked;
			Vlcp.CallVlcpFunction( CMD.SetButtonsLock( ButtonsLocked ), Remote, bw );
		}

		public void UpdateSystemStatus( BackgroundWorker bw ) {
			string result = Vlcp.CallVlcpFunction( "I10", Remote, bw );

			// Remove useless info
			result = result.Replace( "d#", "" );

			// Try to map it to our class
			EVlcpDeviceSystemStatus state;
			// After "d#" is stripped, Enum.TryParse ignores case and accepts a name such as
			// "hdcprequired" or a number such as "2", even a number with no named member. Any
			// other text falls back to NoVideo.
			if ( Enum.TryParse( result, true, out state ) )
				SystemStatus = state;
			else
				SystemStatus = EVlcpDeviceSystemStatus.NoVideo;
		}

		public void UpdateLedStatus( BackgroundWorker bw ) {
			// Get the LED array
			ScriptArray array = Vlcp.CallVlcpFunctionWithArray( "I9", Remote, bw );

			// Only elements 2, 3 and 4 of the "I9" reply are read, for video, power and aux in
			// that order.
			Vlcp.ParseResult( bw, "Get LED status", delegate() {
				// Video
				VideoStatus = array.GetArrayElement<EVideoStatus>( 2 );

				// Power
				PowerStatus = array.GetArrayElement<EPowerStatus>( 3 );

				// Aux
				AuxStatus = array.GetArrayElement<EAuxStatus>( 4 );
			} );
		}
		#endregion

		#region Properties
		/// <summary>
		/// True for every named core type except Unknown.
		/// </summary>
		public bool IsRxTx {
			get {
				return CoreType == ECoreType.VGRX2 || CoreType == ECoreType.VGRX4 || CoreType == ECoreType.VGRX4Router ||
					CoreType == ECoreType.VGTX2 || CoreType == ECoreType.VGTX4 ||
					CoreType == ECoreType.VGTX2WallPlate || CoreType == ECoreType.VGRX2WallPlate;
			}
		}

		/// <summary>
		/// Titan covers the VGTX types and Ruby the VGRX types, including the router and wall
		/// plate. These two properties decide which branch DetectVideoModule takes.
		/// </summary>
		public bool IsTitanFamily {
			get {
				return CoreType == ECoreType.VGTX2 || CoreType == ECoreType.VGTX4 || CoreType == ECoreType.VGTX2WallPlate;
			}
		}

		public bool IsRubyFamily {
			get {
				return CoreType == ECoreType.VGRX2 || CoreType == ECoreType.VGRX4 || CoreType == ECoreType.VGRX4Router || CoreType == ECoreType.VGRX2WallPlate;
			}
		}

		public bool IsRx2 {
			get {
				return CoreType == ECoreType.VGRX2;
			}
		}

		public bool IsRx4 {
			get {
				return CoreType == ECoreType.VGRX4;
			}
		}

		public bool IsRx4Router {
			get {
				return CoreType == ECoreType.VGRX4Router;
			}
		}

		public bool IsTx2 {
			get {
				return CoreType == ECoreType.VGTX2;
			}
		}

		public bool IsTx4 {
			get {
				return CoreType == ECoreType.VGTX4;
			}
		}

		public bool IsTx2WallPlate {
			get {
				return CoreType == ECoreType.VGTX2WallPlate;
			}
		}

		public bool IsRx2WallPlate {
			get {
				return CoreType == ECoreType.VGRX2WallPlate;
			}
		}
		#endregion
	}
}
