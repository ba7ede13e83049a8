/*
 * Holds the last-read video state of one HDMI port on a VlcpDevice and refreshes it with VLCP
 * queries sent through the device's Vlcp object to Device.Remote. Refresh chooses its queries by
 * PortType, and each assignment block is passed to ParseResult with a label. The video status
 * reply fills resolution, refresh rate, bits per pixel, scan mode, scaling and HDCP from array
 * elements 1 to 7. Fields keep their initial values until a Refresh assigns them.
 */
using ObvaVo.Scripts;
using System.ComponentModel;

namespace ObvaVo.VLCP
{
    public class VlcpHdmiPort : VlcpBase
    {
        VlcpDevice Device;

        public EHdmiPortType PortType;

        /// <summary>
        /// Stays "Unknown" until a Refresh assigns a name.
        /// </summary>
        public string MonitorName = "Unknown";
        public int HorizontalRes = default(int);
        public int VerticalRes = default(int);
        public int RefreshRate = default(int);
        public int Bpp = default(int);
        public EScanMode ScanMode = default(EScanMode);
        public EScaling Scaling;
        /// <summary>
        /// Starts as true before the first Refresh.
        /// </summary>
        public bool HdcpRequired = true;

        public VlcpHdmiPort(VlcpDevice dev, EHdmiPortType portType) : base(dev.Mvm, dev.Vlcp) 
        {
            this.PortType = portType;
            Device = dev;
        }

        /// <summary>
        /// The BackgroundWorker is passed to every query and ParseResult call.
        /// </summary>
        public void Refresh(BackgroundWorker bw)
        {
            // INFO: We get something slightly different from port 2 vs port 1
            if (this.PortType == EHdmiPortType.TX_Output)
            {
                // TX_Output gets only the video status query, with no monitor name query.
                ScriptArray hostPortInfo =
                    Vlcp.CallVlcpFunctionWithArray(CMD.GetDeviceVideoStatus((int)PortType), Device.Remote, bw, false);
                Vlcp.ParseResult(bw, "Mode Info", () =>
                {
                    // "---" tells a refreshed TX_Output apart from a port never refreshed, which
                    // shows "Unknown".
                    MonitorName = "---";

                    // Element 0 is not read; the fields come from elements 1 to 7 in a fixed
                    // order.
                    HorizontalRes = hostPortInfo.GetArrayElement<int>(1);
                    VerticalRes = hostPortInfo.GetArrayElement<int>(2);
                    RefreshRate = hostPortInfo.GetArrayElement<int>(3);
                    Bpp = hostPortInfo.GetArrayElement<int>(4);
                    ScanMode = hostPortInfo.GetArrayElement<EScanMode>(5);
                    Scaling = hostPortInfo.GetArrayElement<EScaling>(6);
                    HdcpRequired = hostPortInfo.GetArrayElement<bool>(7);
                });
            }
            else
            {
                // Both monitor name and video status, cannot use CallVlcpFunctionWithArray() here since the command delimiter in
                // 'I7' conflicts with the 'array' delimiter.
                var result =
                    Vlcp.CallVlcpFunctionsWithArray(new string[] { CMD.GetMonitorName, CMD.GetDeviceVideoStatus((int)PortType) }, Device.Remote, bw, false);

                Vlcp.ParseResult(bw, "Monitor Name", () =>
                {
                    // The name is the first element of the I11 reply.
                    MonitorName = result[CMD.GetMonitorName].GetArrayElement<string>(0);
                });
                Vlcp.ParseResult(bw, "Mode Info", () =>
                {
                    // Results are keyed by the exact command string, so the key is rebuilt with
                    // the same call and must match the string that was sent.
                    ScriptArray monitorModeInfo = result[CMD.GetDeviceVideoStatus((int)PortType)];
                    HorizontalRes = monitorModeInfo.GetArrayElement<int>(1);
                    VerticalRes = monitorModeInfo.GetArrayElement<int>(2);
                    RefreshRate = monitorModeInfo.GetArrayElement<int>(3);
                    Bpp = monitorModeInfo.GetArrayElement<int>(4);
                    ScanMode = monitorModeInfo.GetArrayElement<EScanMode>(5);
                    Scaling = monitorModeInfo.GetArrayElement<EScaling>(6);
                    HdcpRequired = monitorModeInfo.GetArrayElement<bool>(7);
                });
            }
        }
    }
}
