/*
 * Controls a VGA transmit module behind a core module through one of two transports. When the
 * core's VLCP link is a GenericUsbComm, binary commands go straight to the USB product's
 * VgaModule; otherwise short text commands are sent over VLCP. Refresh reads the version, the
 * supported panels and the current panel, in that order. The reset methods wait one second and
 * then run that refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using ObvaVo.VgaModule;
using ObvaVo.Scripts;

namespace ObvaVo.VLCP
{
	public class VlcpVgaModule : VideoModule
	{
		public CoreModule Core;
		public string Version;
		public List<string> SupportedPanels = new List<string>();
		public int CurrentPanel;

		// ----- USB Device Product -----
		private LandeNex Product;

		public VlcpVgaModule(CoreModule core)
			: base(core, EVideoModuleType.VGA_TX)
		{
			this.Core = core;
			// Product stays null for any other link type, and that null check picks the path in
			// every command method below.
			if (this.Vlcp.Comm is GenericUsbComm)
				this.Product = (this.Vlcp.Comm as GenericUsbComm).Product;
		}

		// ----- commands -----
		public void Refresh(BackgroundWorker bw)
		{
			this.RefreshVersion(bw);
			this.RefreshSupportedPanels(bw);
			this.RefreshCurrentPanel(bw);
		}

		public void RefreshVersion(BackgroundWorker bw)
		{
			if (this.Product != null)
			{
				VgaModule.GProbeGetFirmwareVersion ret = (VgaModule.GProbeGetFirmwareVersion)this.Product.VgaModule.SendCommand(VgaCommands.CreateGetFirmwareVersion(), bw);
				this.Version = ret.FirmwareVersion.ToString();
			}
			else
			{
				ScriptArray v = this.Vlcp.CallVlcpFunctionWithArray("VM0", this.Device.Remote, bw);
				this.Vlcp.ParseResult(bw, "Get VGA module firmware version", () => {
					this.Version = v.GetArrayElement<string>(0);
				});
			} 
		}

		public void RefreshSupportedPanels(BackgroundWorker bw)
		{
			// Cleared first, so old entries never survive a refresh.
			this.SupportedPanels.Clear();
			if (this.Product != null)
			{
				VgaModule.GProbeCustomCommand ret = (VgaModule.GProbeCustomCommand)this.Product.VgaModule.SendCommand(VgaCommands.CreateCustom(EGProbeCustomCommandId.GetSupportedPanels, null), bw);
				this.Vlcp.ParseResult(bw, "Refresh Supported Panels", () => {
					List<byte> resData = ret.ReadData;
					this.SupportedPanels.Add("Auto");
					// Over USB the list starts with "Auto", and each 4-byte record adds one
					// WIDTHxHEIGHT entry. Bytes 0–1 give the width and bytes 2–3 the height, each
					// pair passed to ByteArrayToUInt16 in swapped order. The loop expects a reply
					// length that is a multiple of four.
					for (int i = 0; i < resData.Count(); i = i + 4)
					{
						byte DotClkHigh = resData[i];
						byte DotClkLow = resData[i+1];
						byte Htotal = resData[i+2];
						byte Vtotal = resData[i+3];
						ushort width = ConversionHelper.ByteArrayToUInt16(new byte[] { DotClkLow, DotClkHigh }, false);
						ushort height = ConversionHelper.ByteArrayToUInt16(new byte[] { Vtotal, Htotal }, false);
						this.SupportedPanels.Add(String.Format("{0}x{1}", width.ToString(), height.ToString()));
					}
				});
			}
			else
			{ 
				ScriptArray panels = this.Vlcp.CallVlcpFunctionWithArray("VM4", this.Device.Remote, bw);
				this.Vlcp.ParseResult(bw, "RefreshSupported Panels", () => {
					// Over VLCP the reply elements are copied as given, with no "Auto" entry
					// added.
					foreach (string panel in panels.ArrayElements)
					{
						this.SupportedPanels.Add(panel);	
					}
				});
			}
		}

		public void RefreshCurrentPanel(BackgroundWorker bw)
		{
			if (this.Product != null)
			{
				// The reply text has its spaces removed and is parsed as hex, e.g. "0 A" gives 10.
				VgaModule.GProbeCustomCommand ret = (VgaModule.GProbeCustomCommand)this.Product.VgaModule.SendCommand(VgaCommands.CreateCustom(EGProbeCustomCommandId.GetSelectedPanel, null), bw);
				// int.Parse runs outside ParseResult, so a reply that is not hex throws here.
				this.CurrentPanel = int.Parse(ret.ReadDataStr.Replace(" ", ""), System.Globalization.NumberStyles.HexNumber);
			}
			else
			{
				ScriptArray currentPanel = this.Vlcp.CallVlcpFunctionWithArray("VM3", this.Device.Remote, bw);
				this.Vlcp.ParseResult(bw, "Get current panel", () => {
					this.CurrentPanel = currentPanel.GetArrayElement<int>(0);
				});
			}
		}

		public void SelectPanel(int panelIndex, BackgroundWorker bw)
		{
			if (this.Product != null)
			{
				// The index goes out as one byte, so only its low 8 bits reach the module.
				this.Product.VgaModule.SendCommand(VgaCommands.CreateCustom(EGProbeCustomCommandId.SelectPanel, new byte[] { (byte)panelIndex }), bw);
			}
			else
			{
				this.Vlcp.SafeCallVlcpFunction("Set Panel", CMD.Vga.SelectPanel(panelIndex), this.Device.Remote, bw);
			}
		}

		public void ResetNvRam(BackgroundWorker bw)
		{
			if (this.Product != null)
			{
				this.Product.VgaModule.SendCommand(VgaCommands.CreateCustom(EGProbeCustomCommandId.Reset_NVRAM, null), bw);
			}
			else
			{
				this.Vlcp.SafeCallVlcpFunction("Reset NvRAM", "VM2", this.Device.Remote, bw);
			}
			// Waits one second, then runs Refresh so the version, panel list and current panel
			// reflect the module after the reset.
			Thread.Sleep(1000);
			this.Refresh(bw);
		}

		public void Reset(BackgroundWorker bw)
		{
			if (this.Product != null)
			{
				this.Product.VgaModule.SendCommand(VgaCommands.CreateCustom(EGProbeCustomCommandId.Reset, null), bw);
			}
			else
			{
				this.Vlcp.SafeCallVlcpFunction("Power Cycle VGA module", "VM1", this.Device.Remote, bw);
			} 
			// Same wait-and-refresh sequence as ResetNvRam, after the power-cycle command.
			Thread.Sleep(1000);
			this.Refresh(bw);
		}

		public void DoPhaseAdjust(BackgroundWorker bw)
		{
			if (this.Product != null)
			{
				VgaModule.AutoPhaseAdjust ret = (VgaModule.AutoPhaseAdjust)this.Product.VgaModule.SendCommand(VgaCommands.CreateAutoPhaseAdjust(), bw);
			}
			else
			{
				this.Vlcp.SafeCallVlcpFunction("Adjust VGA module", "VMF1", this.Device.Remote, bw);
			}
		}
	}
}
