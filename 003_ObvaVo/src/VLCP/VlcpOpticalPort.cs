/*
 * Wraps one optical port of a VLCP device. Refresh queries the link status for this port id and
 * stores elements 1 and 2 of the reply as the TX and RX status. Activate sends the command that
 * marks this port as active.
 */
using System.ComponentModel;
using ObvaVo.Scripts;

namespace ObvaVo.VLCP
{
	public class VlcpOpticalPort : VlcpBase
	{
		private VlcpDevice Device;
		public int PortId;
		public EOpticalLinkStatusTX StatusTx;
		public EOpticalLinkStatusRX StatusRx;

		public VlcpOpticalPort(VlcpDevice dev, int portId)
			: base(dev.Mvm, dev.Vlcp)
		{
			this.PortId = portId;
			this.Device = dev;
		}

		public void Refresh(BackgroundWorker bw)
		{
			ScriptArray status = this.Vlcp.CallVlcpFunctionWithArray(CMD.GetOpticalLinkStatus(this.PortId), this.Device.Remote, bw);
			this.Vlcp.ParseResult(bw, "Get Optical Links Status", () => {
				this.StatusTx = status.GetArrayElement<EOpticalLinkStatusTX>(1);
				this.StatusRx = status.GetArrayElement<EOpticalLinkStatusRX>(2);
			});
		}

		public void Activate(BackgroundWorker bw)
		{
			this.Vlcp.SafeCallVlcpFunction(string.Format("Activate Optical Port {0}", this.PortId), CMD.SetPortAsActive(this.PortId), this.Device.Remote, bw);
		}
	}
}
