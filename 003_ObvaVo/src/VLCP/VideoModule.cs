/*
 * Models one video module on a core module and the HDMI ports it exposes. The constructor picks
 * the ports from the module type. Refresh updates each port and, for a WallPlate_TX, reads back
 * the selected input and the daisy-chaining flag. The toggle methods send a command built from
 * those cached values, wait briefly and re-read them.
 */
using System.ComponentModel;
using System.Collections.Generic;
using ObvaVo.Scripts;
using System.Threading;

namespace ObvaVo.VLCP
{
	public class VideoModule : VlcpBase
	{
		public enum ESelectedPort
		{
			HDMI,
			DVI
		}

		public enum EVideoModuleType
		{
			Unknown = -1,
			None,
			HDMI_TX,
			HDMI_RX,
			DVI_TX,
			DVI_RX,
			VGA_TX,
			HDMI_RX_Scaler = 7,
			WallPlate_TX,
			WallPlate_RX
		}

		public CoreModule Device;
		public EVideoModuleType Type;

		public VideoModule(CoreModule device, EVideoModuleType type)
			: base(device.Mvm, device.Vlcp)
		{
			this.Device = device;
			this.Type = type;
			this.HdmiPorts = new List<VlcpHdmiPort>();

			// TX-type modules get an input and an output port, RX-type modules get one output
			// port, and None or Unknown get no ports.
			switch(this.Type)
			{
				case EVideoModuleType.HDMI_TX:
				case EVideoModuleType.DVI_TX:
				case EVideoModuleType.VGA_TX:
				case EVideoModuleType.WallPlate_TX:
				{
					this.HdmiPorts.Add(new VlcpHdmiPort(this.Device, EHdmiPortType.TX_Input));
					this.HdmiPorts.Add(new VlcpHdmiPort(this.Device, EHdmiPortType.TX_Output));
					break;
				}
				case EVideoModuleType.HDMI_RX:
				case EVideoModuleType.DVI_RX:
				case EVideoModuleType.HDMI_RX_Scaler:
				case EVideoModuleType.WallPlate_RX:
				{
					this.HdmiPorts.Add(new VlcpHdmiPort(this.Device, EHdmiPortType.RX_Output));
					break;
				}
			}
		}

		// ----- mode -----
		public bool WallPlateDaisyChainingEnabled = false;
		public ESelectedPort SelectedPort;

		// ----- ports -----
		public List<VlcpHdmiPort> HdmiPorts;

		// ----- commands -----
		public void Refresh(BackgroundWorker bw)
		{
			foreach (VlcpHdmiPort port in this.HdmiPorts)
			{
				port.Refresh(bw);
			}

			if (this.Type == EVideoModuleType.WallPlate_TX)
			{
				this.RefreshWallPlate(bw);
			}
		}

		public void RefreshWallPlate(BackgroundWorker bw)
		{
			// Both queries go out in one call, and each result is looked up by its query text.
			var funcsResult = this.Vlcp.CallVlcpFunctionsWithArray(new string[] { "H?", "TD?" }, this.Device.Remote, bw);

			this.Vlcp.ParseResult(bw, "Get Active Port", () => {
				this.SelectedPort = funcsResult["H?"].GetArrayElement<ESelectedPort>(0);
			});

			this.Vlcp.ParseResult(bw, "Get Active Port", () => {
				this.WallPlateDaisyChainingEnabled = funcsResult["TD?"].GetArrayElement<bool>(0);
			});
		}

		public void ToggleWallPlateInput(BackgroundWorker bw)
		{
			if (this.Type != EVideoModuleType.WallPlate_TX)
				return;

			// The command comes from the cached SelectedPort (HDMI gives H1, DVI gives H0), so the
			// cache must match the unit before this is called.
			string inputSelcmd = (this.SelectedPort == ESelectedPort.HDMI) ? "H1" : "H0";
			this.Vlcp.SafeCallVlcpFunction("Toggle Wall Plate Input" ,inputSelcmd, this.Device.Remote, bw);
			// Pauses 100 ms, then re-reads both wall-plate values, updating the cache the next
			// toggle depends on.
			Thread.Sleep(100);
			this.RefreshWallPlate(bw);
		}

		public void ToggleWallPlateDaisyChaining(BackgroundWorker bw)
		{
			if (this.Type != EVideoModuleType.WallPlate_TX)
				return;

			// Sends the cached daisy-chain flag, which the page's check box has already set to the
			// new state; the read-back below shows what the unit took.
			string inputSelcmd = (this.WallPlateDaisyChainingEnabled) ? "TD1" : "TD0"; 
			this.Vlcp.SafeCallVlcpFunction("Toggle Wall Plate Daisy-Chaining", inputSelcmd, this.Device.Remote, bw);
			Thread.Sleep(100);
			this.RefreshWallPlate(bw);
		}
	}
}
