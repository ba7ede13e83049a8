/*
 * Holds the state of a simulated switch as plain data objects: routing presets, fans, power
 * supplies, COM ports and Ethernet settings. Only VirtualPreset has logic, which fills and resets
 * its per-port routing tables. The other classes are field holders with no behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVo.Switch
{
    /// <summary>
    /// The keys of both routing tables are the port indices 0 to portCount - 1, all created by the
    /// constructor.
    /// </summary>
    public class VirtualPreset
    {
        public int Id;

        public Dictionary<int, int> VideoRouting = new Dictionary<int,int>();
        public Dictionary<int, ERs232RoutingSource> RS232Routing = new Dictionary<int,ERs232RoutingSource>();

        public VirtualPreset(int id, int portCount)
        {
            Id = id;

            //init
            for(int i = 0; i < portCount; i++)
            {
                // -1 marks a port with no video source, and None marks a port with no RS-232
                // source. ClearVideo and ClearRs232 restore these same values.
                VideoRouting[i] = -1;
                RS232Routing[i] = ERs232RoutingSource.None;
            }
        }

        public void ClearVideo()
        {
            // The loop writes keys 0 to Count - 1, so it relies on the keys being the contiguous
            // range the constructor created.
            for(int i = 0; i < VideoRouting.Count(); i++)
            {
                VideoRouting[i] = -1;
            }
        }

        public void ClearRs232()
        {
            for (int i = 0; i < RS232Routing.Count(); i++)
            {
                RS232Routing[i] = ERs232RoutingSource.None;
            }
        }
    }

    public class VirtualFan
    {
        public int Id;
        public EFanStatus FanStatus;
        public int FanSpeed;
    }

    public class VirtualPowerSupply
    {
        public int Id;
        public bool Installed;
        public bool Fail;
        public int Temperature;
    }

    public class VirtualComPort
    {
        public int Id;
        public string Name;
        
        public ComPortInfo ComSettings;
        public bool ReportUnsolicited;
    }

    public class VirtualEthernet
    {
        public MacAddress MacAddress;

        public bool DhcpEnable;

        public IpAddress Address;
        public IpAddress IpMask;
        public IpAddress IpGateway;

        public IpAddress DhcpAddress;
        public IpAddress DhcpMask;
        public IpAddress DhcpGateway;

        public ushort TelnetPort;
        public ushort HttpPort;

        public bool AppendLineFeed;
        public bool ReportUnsolicited;
    }
}
