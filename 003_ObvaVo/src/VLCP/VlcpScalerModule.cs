using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ObvaVo.Scripts;

namespace ObvaVo.VLCP
{
	/// <summary>
	/// The HDMI scaler video module. Read with the SC queries of CMD.Scaler; SCc gives the registers
	/// in EScalerRegister order (the reply element at the register number). Written with
	/// "SC{command},{values}", command being the EScalerCommand number.
	/// </summary>
	public class VlcpScalerModule : VideoModule
	{
		public bool Supported;
		public string ScalerVersion;
		public string ProgMode;
		public int CurrentMode;
		public List<string> SupportedModes = new List<string>();
		public bool IsModeAuto;
		public bool IsFadeOut;
		public int ZoomPreset = 100;

		// ----- scaling -----
		public int HShrink, VShrink, HOffset, VOffset, HZoom, VZoom, HPan, VPan;

		// ----- timings of the user mode -----
		public int PClk, HDisp, HSync_Start, HSync_End, HTotal, HPol, VDisp, VSync_Start, VSync_End, VTotal, VPol, Interlaced;

		// ----- front panel LEDs (0 off, 1 green, 2 red, 3 orange) -----
		public int LeftLED, MiddleLED, RightLED;

		public VlcpScalerModule(CoreModule device)
			: base(device, EVideoModuleType.HDMI_RX_Scaler)
		{
		}

		public void Refresh(BackgroundWorker bw)
		{
			var result = this.Vlcp.CallVlcpFunctionsWithArray(new string[] { CMD.Scaler.GetVersion, CMD.Scaler.GetModes, CMD.Scaler.GetScalerMode,
				CMD.Scaler.GetScalerAuto, CMD.Scaler.GetZoomPreset, CMD.Scaler.GetConfig, CMD.Scaler.GetLEDStatus }, this.Device.Remote, bw);

			this.Supported = this.Vlcp.ParseResult(bw, "Scaler Version", () => {
				this.ScalerVersion = string.Join(".", result[CMD.Scaler.GetVersion].ArrayElements);
			});
			// The mode list is read only when empty; callers clear it to read it again.
			if (this.SupportedModes.Count == 0)
			{
				this.Vlcp.ParseResult(bw, "Scaler Modes", () => {
					this.SupportedModes.AddRange(result[CMD.Scaler.GetModes].ArrayElements);
				});
			}
			this.Vlcp.ParseResult(bw, "Scaler Mode", () => {
				this.CurrentMode = result[CMD.Scaler.GetScalerMode].GetArrayElement<int>(0);
				this.ProgMode = this.CurrentMode < this.SupportedModes.Count ? this.SupportedModes[this.CurrentMode] : "";
			});
			this.Vlcp.ParseResult(bw, "Scaler Auto", () => {
				this.IsModeAuto = result[CMD.Scaler.GetScalerAuto].GetArrayElement<bool>(0);
			});
			this.Vlcp.ParseResult(bw, "Scaler Zoom Preset", () => {
				this.ZoomPreset = result[CMD.Scaler.GetZoomPreset].GetArrayElement<int>(0);
			});
			this.Vlcp.ParseResult(bw, "Scaler Configuration", () => {
				ScriptArray c = result[CMD.Scaler.GetConfig];
				int flags = c.GetArrayElement<int>((int)EScalerRegister.MD_SPG_FLAGS1);
				this.Interlaced = flags & 1;
				this.HPol = (flags >> 1) & 1;
				this.VPol = (flags >> 2) & 1;
				this.PClk = c.GetArrayElement<int>((int)EScalerRegister.MD_SPG_PLL_N);
				this.HDisp = c.GetArrayElement<int>((int)EScalerRegister.MD_SPG_HDISP);
				this.HSync_Start = c.GetArrayElement<int>((int)EScalerRegister.MD_SPG_HSYNC_START);
				this.HSync_End = c.GetArrayElement<int>((int)EScalerRegister.MD_SPG_HSYNC_END);
				this.HTotal = c.GetArrayElement<int>((int)EScalerRegister.MD_SPG_HTOTAL);
				this.VDisp = c.GetArrayElement<int>((int)EScalerRegister.MD_SPG_VDISP);
				this.VSync_Start = c.GetArrayElement<int>((int)EScalerRegister.MD_SPG_VSYNC_START);
				this.VSync_End = c.GetArrayElement<int>((int)EScalerRegister.MD_SPG_VSYNC_END);
				this.VTotal = c.GetArrayElement<int>((int)EScalerRegister.MD_SPG_VTOTAL);
				this.IsFadeOut = c.GetArrayElement<int>((int)EScalerRegister.MD_C2_SCALER_FLAGS_FADE_OUT) != 0;
				this.HShrink = c.GetArrayElement<int>((int)EScalerRegister.MD_C2_SCALER_HSHRINK);
				this.VShrink = c.GetArrayElement<int>((int)EScalerRegister.MD_C2_SCALER_VSHRINK);
				this.HOffset = c.GetArrayElement<int>((int)EScalerRegister.MD_C2_SCALER_HOFFSET);
				this.VOffset = c.GetArrayElement<int>((int)EScalerRegister.MD_C2_SCALER_VOFFSET);
				this.HZoom = c.GetArrayElement<int>((int)EScalerRegister.MD_C2_SCALER_HZOOM);
				this.VZoom = c.GetArrayElement<int>((int)EScalerRegister.MD_C2_SCALER_VZOOM);
				this.HPan = c.GetArrayElement<int>((int)EScalerRegister.MD_C2_SCALER_HPAN);
				this.VPan = c.GetArrayElement<int>((int)EScalerRegister.MD_C2_SCALER_VPAN);
			});
			this.Vlcp.ParseResult(bw, "Scaler LEDs", () => {
				ScriptArray leds = result[CMD.Scaler.GetLEDStatus];
				this.LeftLED = leds.GetArrayElement<int>(0);
				this.MiddleLED = leds.GetArrayElement<int>(1);
				this.RightLED = leds.GetArrayElement<int>(2);
			});
		}

		/// <summary>
		/// The values a command sends, taken from the fields.
		/// </summary>
		public int[] CommandValues(EScalerCommand command)
		{
			switch (command)
			{
				case EScalerCommand.SetMode: return new[] { CurrentMode };
				case EScalerCommand.SetAuto: return new[] { IsModeAuto ? 1 : 0 };
				case EScalerCommand.SetFadeOut: return new[] { IsFadeOut ? 1 : 0 };
				case EScalerCommand.SetHShrink: return new[] { HShrink };
				case EScalerCommand.SetVShrink: return new[] { VShrink };
				case EScalerCommand.SetHOffset: return new[] { HOffset };
				case EScalerCommand.SetVOffset: return new[] { VOffset };
				case EScalerCommand.SetHZoom: return new[] { HZoom };
				case EScalerCommand.SetVZoom: return new[] { VZoom };
				case EScalerCommand.SetHPan: return new[] { HPan };
				case EScalerCommand.SetVPan: return new[] { VPan };
				case EScalerCommand.UpdateScaling: return new[] { HShrink, VShrink, HOffset, VOffset, HZoom, VZoom, HPan, VPan };
				case EScalerCommand.SetUmH: return new[] { HDisp, HSync_Start, HSync_End, HTotal, HPol };
				case EScalerCommand.SetUmV: return new[] { VDisp, VSync_Start, VSync_End, VTotal, VPol };
				case EScalerCommand.SetUmPll:
				case EScalerCommand.SetUmScPll: return new[] { PClk };
				case EScalerCommand.SetUmMisc: return new[] { Interlaced };
				case EScalerCommand.SetZoomPreset: return new[] { ZoomPreset };
				default: return new int[0];
			}
		}

		public void ApplyCommand(EScalerCommand command, BackgroundWorker bw)
		{
			string cmd = "SC" + ((int)command).ToString() + string.Concat(CommandValues(command).Select(v => "," + v.ToString()));
			this.Vlcp.SafeCallVlcpFunction(command.ToString(), cmd, this.Device.Remote, bw);
		}

		public void ApplyMode(BackgroundWorker bw)
		{
			ApplyCommand(EScalerCommand.SetMode, bw);
		}

		/// <summary>
		/// Stores the user mode timings in the scaler.
		/// </summary>
		public void SaveUserMode(BackgroundWorker bw)
		{
			ApplyCommand(EScalerCommand.SetUmH, bw);
			ApplyCommand(EScalerCommand.SetUmV, bw);
			ApplyCommand(EScalerCommand.SetUmPll, bw);
			ApplyCommand(EScalerCommand.SetUmMisc, bw);
		}

		/// <summary>
		/// Programs the scaler with the user mode, the last one of the mode list.
		/// </summary>
		public void ApplyUserMode(BackgroundWorker bw)
		{
			ApplyCommand(EScalerCommand.SetUmScPll, bw);
			if (this.SupportedModes.Count > 0)
				this.CurrentMode = this.SupportedModes.Count - 1;
			ApplyMode(bw);
		}

		public void ShowEdidMode(BackgroundWorker bw)
		{
			bw.ReportLog("VLCP", LogEntryStatus.Ok, "Scaler mode {0} ({1}): {2}x{3}, total {4}x{5}, {6}", CurrentMode, ProgMode, HDisp, VDisp, HTotal, VTotal, Interlaced == 0 ? "progressive" : "interlaced");
		}
	}
}
