/*
 * Holds a switch's identity and network settings and fills them from the device over one of three
 * paths. RefreshFromSerial sends fifteen attribute queries as one batch through the product's
 * primary manager and copies each successful reply into the matching property. RefreshFromUsb runs
 * four read commands in sequence, and RefreshDhcp re-reads only the DHCP values. Both loop-based
 * refreshes repeat for up to five seconds until DHCP is off or a nonzero DHCP address appears,
 * reporting progress through the supplied BackgroundWorker. Command logs go to LogCB, which
 * forwards them to LogCB_Event when one is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;

namespace ObvaVo.Switch
{
    public class SwitchConfigurationSettings
    {
        public EDeviceType ModelId { get; set; }
        public string SerialNumber { get; set; }
        public MacAddress MacAddress { get; set; }
        public IpAddress IpAddress { get; set; }
        public IpAddress IpNetMask { get; set; }
        public IpAddress IpGateway { get; set; }
        public bool IsDhcpEnabled { get; set; }
        public int PortHttp { get; set; }
        public int PortTelnet { get; set; }
        public IpAddress DhcpIpAddress { get; set; }
        public IpAddress DhcpIpNetMask { get; set; }
        public IpAddress DhcpIpGateway { get; set; }

        public bool EthernetAppendLf { get; set; }
        public bool BuzzerEnabled { get; set; }
        public int FilterReplacementInterval { get; set; }

        /// <summary>
        /// Optional sink for log lines; when it is null, LogCB drops the message without formatting
        /// it.
        /// </summary>
        public Action<LogEntryStatus, string> LogCB_Event { get; set; }
        /// <summary>
        /// message is a composite format string that String.Format fills from args before the sink
        /// is called.
        /// </summary>
        public void LogCB(LogEntryStatus status, string message, params object[] args)
        {
            if (LogCB_Event != null)
                LogCB_Event(status, String.Format(message, args));
        }

        /// <summary>
        /// Creating every address object up front means the zero-address check in RefreshDhcp has
        /// an object to read even before any reply has replaced DhcpIpAddress.
        /// </summary>
        public SwitchConfigurationSettings()
        {
            MacAddress = new MacAddress();
            IpAddress = new IpAddress();
            IpNetMask = new IpAddress();
            IpGateway = new IpAddress();
            DhcpIpAddress = new IpAddress();
            DhcpIpNetMask = new IpAddress();
            DhcpIpGateway = new IpAddress();
        }

        public bool RefreshDhcp(LorroRel product, BackgroundWorker bw)
        {
            bool Success = false;
            DateTime CommandStartTime = DateTime.Now;
            // The time limit is checked only between rounds, so a round that begins at 4.9 seconds
            // still runs all four queries and its sleep.
            while (!Success && (DateTime.Now - CommandStartTime).TotalSeconds < 5)
            {
                // Each callback stores one reply; if a call stores nothing, the value from an
                // earlier round or from the constructor stays in place for the check below.
                product.SafeCommandCall(
                    new SwitchCommandSwitchConfig(SwitchConfigAttributes.DhcpEnable, data: null, waitForResult: true),
                    cmd => IsDhcpEnabled = ((SwitchCommandSwitchConfig)cmd).DhcpEnable, 2,
                    log => LogCB(LogEntryStatus.Ok, log)
                );
                product.SafeCommandCall(
                    new SwitchCommandSwitchConfig(SwitchConfigAttributes.DhcpAddress, data: null, waitForResult: true),
                    cmd => DhcpIpAddress = ((SwitchCommandSwitchConfig)cmd).DhcpAddress, 2,
                    log => LogCB(LogEntryStatus.Ok, log)
                );
                product.SafeCommandCall(
                    new SwitchCommandSwitchConfig(SwitchConfigAttributes.DhcpMask, data: null, waitForResult: true),
                    cmd => DhcpIpNetMask = ((SwitchCommandSwitchConfig)cmd).DhcpMask, 2,
                    log => LogCB(LogEntryStatus.Ok, log)
                );
                product.SafeCommandCall(
                    new SwitchCommandSwitchConfig(SwitchConfigAttributes.DhcpGateway, data: null, waitForResult: true),
                    cmd => DhcpIpGateway = ((SwitchCommandSwitchConfig)cmd).DhcpGateway, 2,
                    log => LogCB(LogEntryStatus.Ok, log)
                );

                bool isZeroAddress = DhcpIpAddress.A == 0 && DhcpIpAddress.B == 0 && DhcpIpAddress.C == 0 && DhcpIpAddress.D == 0;
                if(IsDhcpEnabled && isZeroAddress)
                {
                    bw.ReportProgress(0, "Waiting for address...");
                    // Pauses before polling again; if the address stays zero, this repeats until
                    // the five-second limit ends the loop.
                    Thread.Sleep(500);
                }
                else
                {
                    bw.ReportProgress(0, "Address found!");
                    Success = true;
                }
            }

            return Success;
        }

        /// <summary>
        /// Sends all fifteen queries as one batch and applies the replies inside the callback; the
        /// method itself neither checks nor returns whether any of them succeeded.
        /// </summary>
        public void RefreshFromSerial(LorroRel product)
        {
            //The configure port gets the model id number although it doesn't have a new serial number....
            //And LAN gets the serial number :/ but it's needed for programming serial...
            List<SwitchCommand> cmds = new List<SwitchCommand>();
            cmds.Add(new SwitchCommandSwitchConfig(SwitchConfigAttributes.Model, data: null, waitForResult: true));
            cmds.Add(new SwitchCommandSwitchConfig(SwitchConfigAttributes.SerialNumber, data: null, waitForResult: true));
            cmds.Add(new SwitchCommandSwitchConfig(SwitchConfigAttributes.MacAddress, data: null, waitForResult: true));
            cmds.Add(new SwitchCommandSwitchConfig(SwitchConfigAttributes.IpAddress, data: null, waitForResult: true));
            cmds.Add(new SwitchCommandSwitchConfig(SwitchConfigAttributes.IpMask, data: null, waitForResult: true));
            cmds.Add(new SwitchCommandSwitchConfig(SwitchConfigAttributes.IpGateway, data: null, waitForResult: true));
            cmds.Add(new SwitchCommandSwitchConfig(SwitchConfigAttributes.DhcpEnable, data: null, waitForResult: true));
            cmds.Add(new SwitchCommandSwitchConfig(SwitchConfigAttributes.DhcpAddress, data: null, waitForResult: true));
            cmds.Add(new SwitchCommandSwitchConfig(SwitchConfigAttributes.DhcpMask, data: null, waitForResult: true));
            cmds.Add(new SwitchCommandSwitchConfig(SwitchConfigAttributes.DhcpGateway, data: null, waitForResult: true));
            cmds.Add(new SwitchCommandSwitchConfig(SwitchConfigAttributes.HttpPort, data: null, waitForResult: true));
            cmds.Add(new SwitchCommandSwitchConfig(SwitchConfigAttributes.TelnetPort, data: null, waitForResult: true));
            cmds.Add(new SwitchCommandSwitchConfig(SwitchConfigAttributes.Buzzer, data: null, waitForResult: true));
            cmds.Add(new SwitchCommandSwitchConfig(SwitchConfigAttributes.LanAppendLf, data: null, waitForResult: true));
            cmds.Add(new SwitchCommandSwitchConfig(SwitchConfigAttributes.FilterDayReplacement, data: null, waitForResult: true));
            product.PrimaryManager.SendCommands(cmds.ToArray(), (cmdArray, errors) =>
            {
                foreach (var cmd in cmdArray)
                {
                    // Failed queries are skipped and their properties keep their previous values,
                    // so a partial reply leaves a mix of new and old settings.
                    if (cmd.Success)
                    {
                        // Every command placed in the batch above is a SwitchCommandSwitchConfig,
                        // which is what makes this cast hold.
                        SwitchCommandSwitchConfig swcfg = (SwitchCommandSwitchConfig)cmd;
                        // Attribute says which reply field is filled; each case copies that one
                        // field into its property.
                        switch (swcfg.Attribute)
                        {
                            case SwitchConfigAttributes.Model:
                                ModelId = swcfg.Model;
                                break;
                            case SwitchConfigAttributes.SerialNumber:
                                SerialNumber = swcfg.SerialNumber;
                                break;
                            case SwitchConfigAttributes.MacAddress:
                                MacAddress = swcfg.MacAddress;
                                break;
                            case SwitchConfigAttributes.IpAddress:
                                IpAddress = swcfg.IpAddress;
                                break;
                            case SwitchConfigAttributes.IpMask:
                                IpNetMask = swcfg.IpMask;
                                break;
                            case SwitchConfigAttributes.IpGateway:
                                IpGateway = swcfg.IpGateway;
                                break;
                            case SwitchConfigAttributes.DhcpEnable:
                                IsDhcpEnabled = swcfg.DhcpEnable;
                                break;
                            case SwitchConfigAttributes.DhcpAddress:
                                DhcpIpAddress = swcfg.DhcpAddress;
                                break;
                            case SwitchConfigAttributes.DhcpMask:
                                DhcpIpNetMask = swcfg.DhcpMask;
                                break;
                            case SwitchConfigAttributes.DhcpGateway:
                                DhcpIpGateway = swcfg.DhcpGateway;
                                break;
                            case SwitchConfigAttributes.HttpPort:
                                PortHttp = swcfg.HttpPort;
                                break;
                            case SwitchConfigAttributes.TelnetPort:
                                PortTelnet = swcfg.TelnetPort;
                                break;
                            case SwitchConfigAttributes.Buzzer:
                                BuzzerEnabled = swcfg.BuzzerEnabled;
                                break;
                            case SwitchConfigAttributes.LanAppendLf:
                                EthernetAppendLf = swcfg.AppendLf;
                                break;
                            case SwitchConfigAttributes.FilterDayReplacement:
                                FilterReplacementInterval = swcfg.FilterDayReplacement;
                                break;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Unlike RefreshFromSerial, this path does not read the buzzer, LF-append or filter
        /// interval, so those properties keep their previous values. It returns true as soon as
        /// DHCP is off or the DHCP address is nonzero, and false after five seconds.
        /// </summary>
        public bool RefreshFromUsb(LandeNex product, BackgroundWorker bw)
        {
            DateTime CommandStartTime = DateTime.Now;
            bool Success = false;
            while (!Success && (DateTime.Now - CommandStartTime).TotalSeconds < 5) //No more than 5 seconds
            {
                SwitchSerialNumberCommand serialReadCmd;
                SwitchMacAddressCommand macAddrReadCmd;
                SwitchModelCommand modelReadCmd;
                SwitchIpConfigCommand ipCfgReadCmd;

                // Each command is created in read mode, compiled, then executed, and its result
                // fields are read only after Execute.
                serialReadCmd = new SwitchSerialNumberCommand(product, ECommandMode.Read);
                serialReadCmd.Compile();
                serialReadCmd.Execute();
                LogCB(LogEntryStatus.Ok, serialReadCmd.TxtLog);

                this.SerialNumber = serialReadCmd.SerialNumber;

                macAddrReadCmd = new SwitchMacAddressCommand(product, ECommandMode.Read);
                macAddrReadCmd.Compile();
                macAddrReadCmd.Execute();
                LogCB(LogEntryStatus.Ok, macAddrReadCmd.TxtLog);

                this.MacAddress = macAddrReadCmd.MacAddress;

                modelReadCmd = new SwitchModelCommand(product, ECommandMode.Read);
                modelReadCmd.Compile();
                modelReadCmd.Execute();
                LogCB(LogEntryStatus.Ok, modelReadCmd.TxtLog);

                ModelId = modelReadCmd.Model;

                // One IP-config read supplies all nine network fields, both the static settings
                // and the DHCP-assigned ones.
                ipCfgReadCmd = new SwitchIpConfigCommand(product, ECommandMode.Read);
                ipCfgReadCmd.Compile();
                ipCfgReadCmd.Execute();
                LogCB(LogEntryStatus.Ok, ipCfgReadCmd.TxtLog);

                this.IpAddress = ipCfgReadCmd.IpAddress;
                this.IpNetMask = ipCfgReadCmd.IpNetMask;
                this.IpGateway = ipCfgReadCmd.IpGateway;
                this.IsDhcpEnabled = ipCfgReadCmd.IsDhcpEnabled;
                this.PortHttp = ipCfgReadCmd.PortHttp;
                this.PortTelnet = ipCfgReadCmd.PortTelnet;
                this.DhcpIpAddress = ipCfgReadCmd.DhcpIpAddress;
                this.DhcpIpNetMask = ipCfgReadCmd.DhcpIpNetMask;
                this.DhcpIpGateway = ipCfgReadCmd.DhcpIpGateway;

                bool isZeroAddress = DhcpIpAddress.A == 0 && DhcpIpAddress.B == 0 && DhcpIpAddress.C == 0 && DhcpIpAddress.D == 0;
                if (IsDhcpEnabled && isZeroAddress)
                {
                    bw.ReportProgress(0, "Waiting for address...");
                    // This wait is half of RefreshDhcp's 500 ms, so more polling rounds fit in the
                    // five seconds.
                    Thread.Sleep(250);
                }
                else
                {
                    bw.ReportProgress(0, "Address found!");
                    Success = true;
                }
            }
            
            return Success;
        }
    }
}
