/*
 * Finds and checks switches that can be reached over USB, TCP/Ethernet or RS-232 serial ports, and
 * also handles virtual switches, by sending the "%DI" command and reading a serial number from the
 * reply. Each public Test method calls a private probe, stores the outcome in the matching result
 * flag, pairs the device with a SwitchInfo and SwitchAlias from the MultiSwitchManager's shared
 * settings and aliases (or new ones when none match), and appends a TestDeviceResult to
 * TestResults. UpdateDevices re-checks every saved switch through those methods, while
 * ScanEthernet and ScanRs232 sweep address ranges and baud rates. Results pile up until ClearTests
 * is called, and each flag holds only the latest probe of its kind, so callers read it right after
 * the test call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVo.SydaLix.ViewModel;
using ObvaVo.UI;
using System.IO.Ports;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace ObvaVo.Switch
{
    public class ConnectionToSwitchManager
    {
        #region Props

        /// <summary>
        /// Products from this view model are searched by serial number to find the USB device
        /// behind a saved or startup switch; the constructor reads it, so it must not be null at
        /// construction.
        /// </summary>
        public ValvalinViewModel Mvm { get; set; }

        /// <summary>
        /// Supplies the shared settings and aliases, the list of products already connected, the
        /// SendSwitchReport call and the NotifyMessage sink that every probe reports its progress
        /// through.
        /// </summary>
        public MultiSwitchManager Msm { get; set; }

        /// <summary>
        /// Read through Msm on every access, so a later change to Msm or to its Settings is seen by
        /// all following calls.
        /// </summary>
        private SwitchSettings Settings { get { return Msm.Settings; } }

        private SwitchAliases Aliases { get { return Msm.Aliases; } }

        /// <summary>
        /// The gateway to be preloaded for testing
        /// </summary>
        public IPAddress FirstAvailableGateway { get; protected set; }

        /// <summary>
        /// The ethernet address to test
        /// </summary>
        public IPEndPoint AddressToTest { get; set; }

        /// <summary>
        /// Result of testEthernetConnection
        /// </summary>
        public bool TestEthernetConnectionResult { get; protected set; }

        /// <summary>
        /// The ethernet port to start scanning from
        /// </summary>
        public IPEndPoint EthernetScanFrom { get; set; }

        /// <summary>
        /// The ethernet port to stop scanning at
        /// </summary>
        public IPEndPoint EthernetScanTo { get; set; }

        /// <summary>
        /// The COM port to test
        /// </summary>
        public SerialPort PortToTest { get; set; }

        /// <summary>
        /// Result of testRs232Connection
        /// </summary>
        public bool TestRs232ConnectionResult { get; protected set; }

        /// <summary>
        /// The USB Device To Test
        /// </summary>
        public LandeNex UsbDeviceToTest { get; set; }

        /// <summary>
        /// Result of TestUsbConnection
        /// </summary>
        public bool TestUsbConnectionResult { get; protected set; }

        /// <summary>
        /// List holding all test results
        /// </summary>
        public List<TestDeviceResult> TestResults { get; set; }

        /// <summary>
        /// Clears all tests
        /// </summary>
        public void ClearTests()
        {
            // Resets the three per-kind flags together with the result list, so a later read does
            // not report an outcome from before the clear.
            TestEthernetConnectionResult = false;
            TestRs232ConnectionResult = false;
            TestUsbConnectionResult = false;
            // TestResults is created in the constructor, so this never runs on a null list unless
            // a caller has replaced it with null.
            TestResults.Clear();
        }

        /// <summary>
        /// Should the manager perform a Ethernet Scan on startup/refresh, or should it just verify the known devices?
        /// </summary>
        public Boolean ScanEthernetAtStartup
        {
            get { return Settings.ScanEthernetAtStartup; }
            set
            {
                // The setter writes straight into the shared settings object and saves it at once,
                // so every assignment, even of an unchanged value, triggers a save.
                Settings.ScanEthernetAtStartup = value;
                SwitchSettings.Save(Settings, "");
            }
        }

        /// <summary>
        /// Should the manager perform a RS-232 Scan on startup/refresh, or should it just verify the known devices?
        /// </summary>
        public Boolean ScanRs232AtStartup
        {
            get { return Settings.ScanRs232AtStartup; }
            set
            {
                Settings.ScanRs232AtStartup = value;
                SwitchSettings.Save(Settings, "");
            }
        }

        /// <summary>
        /// Should the manager skip verifying ARP packets to check for the Switch?  We can unconditionally send %DI and trust the user that they did this on purpose?
        /// </summary>
        public Boolean SkipArpCheck
        {
            get { return Settings.SkipArpCheck; }
            set
            {
                Settings.SkipArpCheck = value;
                SwitchSettings.Save(Settings, "");
            }
        }
        #endregion

        #region CSTOR

        /// <summary>
        /// Mvm and Msm are assigned first because the property setters below go through
        /// Msm.Settings and would fail on a null manager.
        /// </summary>
        public ConnectionToSwitchManager(ValvalinViewModel mvm, MultiSwitchManager manager)
        {
            Mvm = mvm;
            Msm = manager;

            // Each of these three lines reads a value from manager.Settings and passes it back
            // through its setter, so the stored values stay the same but the settings are saved
            // once per line.
            ScanEthernetAtStartup = manager.Settings.ScanEthernetAtStartup;
            ScanRs232AtStartup = manager.Settings.ScanRs232AtStartup;
            SkipArpCheck = manager.Settings.SkipArpCheck;
            TestResults = new List<TestDeviceResult>();

            // Defaults the port under test to the first port known to SerialPortHelper, or to an
            // unconfigured SerialPort when that list is empty, so PortToTest is not null after
            // construction.
            if(SerialPortHelper.SerialPortList.Count() > 0)
            {
                PortToTest = SerialPortHelper.SerialPortList[0];
            }
            else
            {
                PortToTest = new SerialPort();
            }

            if (Mvm.Products != null && Mvm.Products.Count() > 0)
            {
                // Only a product flagged IsSwitchMain is taken; when none exists UsbDeviceToTest
                // stays null, and TestUsb then records a failed result.
                LandeNex product = Mvm.Products.FirstOrDefault(item => item.IsSwitchMain);
                if (product != null)
                {
                    UsbDeviceToTest = product;
                }
            }

            GatewayIPAddressInformation gateway = GetFirstAvailableGatewayAddresses();
            // Uses the first gateway reported by an active network interface, or the fixed address
            // written here when no interface has one.
            FirstAvailableGateway = gateway != null ? gateway.Address : new IPAddress(new byte[] { 10, 10, 2, 0 });
        }
        #endregion

        #region Methods

        /// <summary>
        /// Updates all saved devices with JUST THE PRODUCT INFO HEADER.  
        /// 
        /// This does NOT update their current active Switch connections.
        /// </summary>
        public void UpdateDevices(Action<string> progress)
        {
            // Walks every saved switch, probes it by its saved connection type and reports each
            // step as text through progress; the outcomes reach the caller only through
            // TestResults and the flags.
            progress("Verifying saved devices...");

            foreach (SwitchInfo devInfo in Settings.Switches)
            {
                progress(String.Format("Verifying device {0}...", devInfo.SerialNumber));

                // The alias is looked up or created here but used only when an Ethernet or serial
                // probe finds a different serial number than the saved one.
                SwitchAlias alias = Aliases.Switches.Find(item => item.SerialNumber == devInfo.SerialNumber);
                if (alias == null)
                {
                    alias = new SwitchAlias(devInfo.SerialNumber);
                }

                //if virtual device
                if (devInfo.ConnectionType == EConnectionType.Virtual)
                {
                    progress(String.Format("Verifying virtual connection for {0}...", devInfo.SerialNumber));

                    // A virtual switch is tested only when a product with the same serial number
                    // is present; TestVirtual always reports it as supported.
                    LandeNex prod = Mvm.Products.FirstOrDefault(item => item.SerialNumber.SerialNumberString == devInfo.SerialNumber);

                    if (prod != null)
                    {
                        TestDeviceResult result = TestVirtual(devInfo.FrameSize, devInfo.SerialNumber);
                        result.Supported = true;

                        progress(String.Format("Device {0} supported.", devInfo.SerialNumber));

                    }
                    else
                    {
                        progress(String.Format("Virtual Device with serial number: '{0}' not found.", devInfo.SerialNumber));
                    }
                }
                else if (devInfo.ConnectionType == EConnectionType.Usb)
                {
                    progress(String.Format("Verifying USB connection for {0}...", devInfo.SerialNumber));

                    LandeNex deviceToTest = Mvm.Products.FirstOrDefault(item => item.SerialNumber.SerialNumberString == devInfo.SerialNumber);
                    if (deviceToTest != null)
                    {
                        // The property is overwritten, so after this loop it holds the last USB
                        // device that was checked.
                        UsbDeviceToTest = deviceToTest;

                        // TestUsb sets TestUsbConnectionResult, which is read on the next line;
                        // the result object is already in TestResults, so setting Supported
                        // changes that list entry.
                        TestDeviceResult result = TestUsb(UsbDeviceToTest);
                        if (TestUsbConnectionResult)
                        {
                            result.Supported = true;
                            progress(String.Format("Device {0} supported.", devInfo.SerialNumber));
                        }
                        else
                        {
                            result.Supported = false;
                            progress(String.Format("Device {0} is not supported.", devInfo.SerialNumber));
                        }
                    }
                    else
                    {
                        progress(String.Format("USB Device with serial number: '{0}' not found.", devInfo.SerialNumber));
                    }
                }
                else if (devInfo.ConnectionType == EConnectionType.Ethernet)
                {
                    progress(String.Format("Verifying ethernet connection at {0}...", devInfo.IpAddrInfo.ToString()));

                    // Only the Address and Port of the existing AddressToTest object are changed,
                    // so it must already hold an IPEndPoint; the four saved bytes form the IPv4
                    // address in order A.B.C.D.
                    AddressToTest.Address = new IPAddress(new byte[] { (devInfo.IpAddrInfo.IpAddressA), (devInfo.IpAddrInfo.IpAddressB), (devInfo.IpAddrInfo.IpAddressC), (devInfo.IpAddrInfo.IpAddressD) });
                    AddressToTest.Port = (int)(devInfo.IpAddrInfo.Port);

                    TestDeviceResult result = TestEthernet(AddressToTest);
                    if (TestEthernetConnectionResult)
                    {
                        // When a switch answers but reports another serial number, the result is
                        // pointed back at the saved entry and its alias and marked unsupported, so
                        // the saved device is not replaced by the one found; the same object is
                        // already in TestResults, so the list shows these changes.
                        if (result.Info.SerialNumber != devInfo.SerialNumber)
                        {
                            progress(String.Format("Device at {0} is supported but has a different serial number: File = {1}, Switch = {2}.", AddressToTest, result.Info.SerialNumber, devInfo.SerialNumber));
                            result.Info = devInfo;
                            result.Alias = alias;
                            result.Supported = false;
                        }
                        else
                        {
                            progress(String.Format("Device at {0} supported.", AddressToTest));
                        }
                    }
                    else
                    {
                        progress(String.Format("No device at {0} are supported/detected.", AddressToTest));
                    }
                }
                else if (devInfo.ConnectionType == EConnectionType.Serial)
                {
                    progress(String.Format("Verifying serial connection at {0}...", devInfo.ApplicationComPort.Name));

                    // The system port is found by the saved name; a port that no longer exists is
                    // skipped without adding anything to TestResults.
                    PortToTest = SerialPortHelper.SerialPortList.Find(item => item.PortName == devInfo.ApplicationComPort.Name);
                    if (PortToTest == null)
                    {
                        progress(String.Format("Serial Port '{0}' is not found on this system (skipping)", devInfo.ApplicationComPort.Name));
                        continue;
                    }
                    
                    //Set the port to the right settings
                    PortToTest.BaudRate = (int)devInfo.ApplicationComPort.BaudRate;
                    PortToTest.DataBits = (int)devInfo.ApplicationComPort.DataBits;
                    PortToTest.Parity = devInfo.ApplicationComPort.PortParity;
                    PortToTest.StopBits = devInfo.ApplicationComPort.StopBit;
                    // The saved baud rate, data bits, parity and stop bits are applied before
                    // probing, because the probe opens the port with whatever settings it carries.
                    TestDeviceResult result = TestRs232Connection(PortToTest);
                    if (TestRs232ConnectionResult)
                    {
                        // Same mismatch handling as the Ethernet branch: the result is reset to
                        // the saved info and alias and flagged unsupported.
                        if (result.Info.SerialNumber != devInfo.SerialNumber)
                        {
                            progress(String.Format("Device at {0} is supported but has a different serial number: File = {1}, Switch = {2}.", AddressToTest, result.Info.SerialNumber, devInfo.SerialNumber));
                            result.Info = devInfo;
                            result.Alias = alias;
                            result.Supported = false;
                        }
                        else
                        {
                            progress("Connection supported!");
                        }
                    }
                    else
                    {
                        progress("Connection not supported");
                    }
                }
            }

            progress("Verifying saved devices done.");
        }

        /// <summary>
        /// Scans the ethernet addresses from EthernetScanFrom to EthernetScanTo for a switch on the TCP port of EthernetScanFrom
        /// </summary>
        /// <param name="progress">A delegate to send back progress percentage and status information</param>
        public void ScanEthernet(Action<int, String> progress)
        {
            // Only the last byte of each address varies; the first three bytes and the TCP port
            // come from EthernetScanFrom alone, and only the last byte of EthernetScanTo is read.
            byte start = EthernetScanFrom.Address.GetAddressBytes()[3];
            byte end = EthernetScanTo.Address.GetAddressBytes()[3];

            // For example, from x.x.x.10 to x.x.x.19 total is 10; when the end byte is lower than
            // the start byte the loop below does not run.
            int total = end - start + 1;

            for (int i = start; i <= end; i++)
            {
                // A new IPEndPoint is built for each address, so AddressToTest ends up holding the
                // last address scanned.
                AddressToTest = new IPEndPoint(new IPAddress(new byte[] { EthernetScanFrom.Address.GetAddressBytes()[0], EthernetScanFrom.Address.GetAddressBytes()[1], EthernetScanFrom.Address.GetAddressBytes()[2], (byte)i }), EthernetScanFrom.Port);

                // Every probe, passing or failing, appends a result to TestResults, so a sweep of
                // 10 addresses adds 10 entries.
                TestEthernet(AddressToTest);

                // Percentage of addresses done, counting this one: with start 10 and total 10, i =
                // 14 gives (4 + 1) * 100 / 10 = 50.
                int percentReportInt = (((i - start) + 1) * 100 / total);

                if (TestEthernetConnectionResult)
                {
                    progress(percentReportInt, String.Format("Switch detected at address: '{0}'", AddressToTest));
                }
                else
                {
                    progress(percentReportInt, String.Format("No switch detected/supported at address: '{0}'", AddressToTest));
                }
            }
        }

        /// <summary>
        /// Scans the RS-232 ports for a valid switch response
        /// *NOTE: This takes a LONG time
        /// </summary>
        /// <param name="progress">A delegate to send back progress percentage and status information</param>
        public void ScanRs232(Action<int, EIconType, String> progress)
        {
            // The port names come from the system, but the SerialPort objects come from
            // SerialPortHelper's list, matched by name below.
            string[] ports = SerialPort.GetPortNames();
            if (ports.Count() == 0)
            {
                progress(100, EIconType.IconOk, "No RS-232 ports detected on this system");
                return;
            }
            
            // Three EBaudRate values are skipped in the loop below, so total is the number of
            // ports times the baud rates actually tried; with 2 ports and 8 enum values it would
            // be 2 * 5 = 10.
            int total = ports.Count() * (Enum.GetValues(typeof(EBaudRate)).Length - 3);
            // Starts at 1 and grows by one for each failed baud attempt, so the percentage
            // reported for a port reflects the attempts made before it.
            int success = 1;

            foreach (string portName in ports)
            {
                // Computed once per port, before any baud rate on that port is tried, so the
                // messages for one port all carry the same percentage.
                int percentReportInt = (success) * 100 / total;

                PortToTest = SerialPortHelper.SerialPortList.Find(item => item.PortName == portName);

                //if it's already open, then it must be connected to, so we want to use it...
                if (PortToTest.IsOpen)
                {
                    progress(percentReportInt, EIconType.IconOk, String.Format("Port {0} already open, skipping", portName));
                    continue;
                }

                // The object was found by this same name, so the assignment leaves the name
                // unchanged.
                PortToTest.PortName = portName;

                bool found = false;
                // Baud rates are tried in enum order, and the scan of this port stops at the first
                // rate that answers.
                foreach (EBaudRate baud in Enum.GetValues(typeof(EBaudRate)))
                {
                    //Don't allow old rate 2400, or old 4800, or new 230400
                    switch (baud)
                    {
                        case EBaudRate.BR_2400:
                        case EBaudRate.BR_4800:
                        case EBaudRate.BR_230400:
                            // These three rates are not tried at all and do not count toward total
                            // or success.
                            break;

                        default:
                            PortToTest.BaudRate = (int)baud;

                            // TestRs232Connection opens and closes the port itself and adds a
                            // result to TestResults for every rate tried.
                            TestRs232Connection(PortToTest);
                            if (TestRs232ConnectionResult)
                            {
                                progress(percentReportInt, EIconType.IconOk, String.Format("Switch found on port '{0}'", PortToTest.PortName));
                                found = true;
                                // This break leaves only the switch statement; the found flag is
                                // what stops the foreach over baud rates.
                                break;
                            }

                            // Counts failed attempts only; a success does not increase it.
                            success++;
                            break;
                    }

                    if (found)
                        break;
                }
            }
        }

        /// <summary>
        /// Tests to see if a given virtual switch is supported
        /// </summary>
        public TestDeviceResult TestVirtual(EFrameSize size, String serialNumber)
        {
            // The saved entry with this serial number is reused and changed to a virtual
            // connection with the new frame size; otherwise a new, unsaved SwitchInfo is built.
            SwitchInfo info = Settings.Switches.FirstOrDefault(p => p.SerialNumber == serialNumber);
            SwitchAlias alias;

            if (info == null)
            {
                info = new SwitchInfo()
                {
                    ConnectionType = EConnectionType.Virtual,
                    SerialNumber = serialNumber,
                    FrameSize = size
                };
            }
            else
            {
                info.ConnectionType = EConnectionType.Virtual;
                info.FrameSize = size;
            }

            alias = Aliases.Switches.Find(a => a.SerialNumber == serialNumber);
            if (alias == null)
            {
                alias = new SwitchAlias(serialNumber);
            }

            // A virtual switch needs no probe, so the result is always marked supported and the
            // USB, Ethernet and serial flags are left unchanged.
            TestDeviceResult result = new TestDeviceResult(size, info, alias, true);
            TestResults.Add(result);

            return result;
        }

        /// <summary>
        /// Tests to see if a given USB device is supported
        /// </summary>
        public TestDeviceResult TestUsb(LandeNex usbDev)
        {
            // Filled by IsUsbSupported from the device's reply; it stays empty when the probe
            // fails before parsing.
            string serialNumber = "";
            if (usbDev == null)
            {
                TestUsbConnectionResult = false;
            }
            else
            {
                TestUsbConnectionResult = IsUsbSupported(usbDev, ref serialNumber);
            }

            // On failure, the saved USB entry with the device's serial number is looked up so that
            // its alias can still be paired with the failed result.
            if (!TestUsbConnectionResult)
            {
                //For the switch alias save - don't like this, but it works for now...
                SwitchInfo partialInfo = Settings.Switches.FirstOrDefault(p =>
                    {
                        // With a null device nothing matches, so partialInfo and alias both stay
                        // null in the failed result.
                        if (usbDev == null) return false;
                        if (p.ConnectionType != EConnectionType.Usb) return false;
                        if (p.SerialNumber != usbDev.SerialNumber.SerialNumberString) return false;

                        return true;
                    });


                SwitchAlias alias = null;
                if (partialInfo != null)
                {
                    alias = Aliases.Switches.Find(a =>
                    {
                        return partialInfo.SerialNumber == a.SerialNumber;
                    });
                    if (alias == null)
                    {
                        alias = new SwitchAlias(partialInfo.SerialNumber);
                    }
                }

                // partialInfo and alias may both be null here, for example when the device is not
                // saved or is null.
                TestDeviceResult failResult = new TestDeviceResult(usbDev, partialInfo, alias, false);
                TestResults.Add(failResult);
                return failResult;
            }

            //usbDev will not be null here, since the function has to pass above
            SwitchInfo info = Settings.Switches.Find(p => p.SerialNumber == serialNumber);

            // The lookup uses the serial number parsed from the %DI reply, not the product's own
            // serial number, and matches any saved connection type.
            if (info == null)
            {
                info = new SwitchInfo()
                {
                    ConnectionType = EConnectionType.Usb,
                    SerialNumber = serialNumber
                };
            }
            else
            {
                // An entry found under another connection type is switched to USB in place;
                // nothing here saves the settings.
                info.ConnectionType = EConnectionType.Usb;
            }

            // A matching alias is reused; otherwise a new one keyed by the reply's serial number
            // is created and not added to Aliases here.
            SwitchAlias usbAlias = Aliases.Switches.Find(a => a.SerialNumber == serialNumber);
            if (usbAlias == null)
            {
                usbAlias = new SwitchAlias(serialNumber);
            }

            TestDeviceResult result = new TestDeviceResult(usbDev, info, usbAlias, true);
            TestResults.Add(result);

            return result;
        }

        /// <summary>
        /// Tests to see if a given ethernet address is supported
        /// </summary>
        public TestDeviceResult TestEthernet(IPEndPoint address)
        {
            string serialNumber = "";
            // serialNumber is used only on success; on failure the probe may leave an error
            // message in it, which is ignored.
            TestEthernetConnectionResult = IsTcpSupported(address, ref serialNumber);

            if (!TestEthernetConnectionResult)
            {
                //For the switch alias save - don't like this, but it works for now...
                SwitchInfo partialInfo = Settings.Switches.FirstOrDefault(p =>
                {
                    // A saved entry matches only when its type is Ethernet and both the address
                    // bytes and the port equal the probed end point.
                    if (p.ConnectionType != EConnectionType.Ethernet) return false;
                    IPEndPoint ep = p.CreateIpEndPoint();
                    if (!ep.Address.GetAddressBytes().SequenceEqual(address.Address.GetAddressBytes())) return false;
                    if (ep.Port != address.Port) return false;

                    return true;
                });


                SwitchAlias alias = null;
                if (partialInfo != null)
                {
                    alias = Aliases.Switches.Find(a =>
                    {
                        return partialInfo.SerialNumber == a.SerialNumber;
                    });
                    if (alias == null)
                    {
                        alias = new SwitchAlias(partialInfo.SerialNumber);
                    }
                }

                // The result keeps the saved info and alias when one matched, and nulls otherwise,
                // so an unanswered saved device keeps its name.
                TestDeviceResult failResult = new TestDeviceResult(address, partialInfo, alias, false);
                TestResults.Add(failResult);
                return failResult;
            }

            // The serial number from the reply is looked up among all saved switches regardless of
            // how they were connected before.
            SwitchInfo info = Settings.Switches.Find(p => p.SerialNumber == serialNumber);

            if (info == null)
            {
                info = new SwitchInfo()
                {
                    ConnectionType = EConnectionType.Ethernet,
                    IpAddrInfo = new IpAddrInfo(address),
                    SerialNumber = serialNumber
                };
            }
            else
            {
                info.ConnectionType = EConnectionType.Ethernet;
                // The stored address is replaced with the one probed, so a saved switch that moved
                // to a new IP is updated in memory.
                info.IpAddrInfo = new IpAddrInfo(address);
            }

            SwitchAlias ethernetAlias = Aliases.Switches.Find(a => a.SerialNumber == serialNumber);
            if (ethernetAlias == null)
            {
                ethernetAlias = new SwitchAlias(serialNumber);
            }

            TestDeviceResult result = new TestDeviceResult(address, info, ethernetAlias, true);
            TestResults.Add(result);

            return result;
        }

        /// <summary>
        /// Determines if a switch is supported on a given USB controller
        /// </summary>
        /// <param name="usbDev">The USB device to test</param>
        /// <param name="serialNumber">The serial number of the switch that was found</param>
        /// <returns>true if supported, false else</returns>
        private bool IsUsbSupported(LandeNex usbDev, ref string serialNumber)
        {
            // Only a product flagged IsSwitchMain is probed; anything else fails without sending a
            // message to the device.
            if (usbDev == null)
                return false;

            if (!usbDev.IsSwitchMain)
                return false;

            Msm.NotifyMessage(EIconType.IconRefresh, "Testing {0}...", usbDev.ToString());
            
            bool returnValue = false;
            try
            {
                Msm.NotifyMessage(EIconType.IconRefresh, "Waiting for valid ACK...");
                String response = Msm.SendSwitchReport(usbDev, "%DI", true, 4000);

                // The reply passes this first check if it contains "ER", "OK" or a comma anywhere;
                // otherwise returnValue stays false.
                if (!response.Contains("ER") && !response.Contains("OK") && !response.Contains(","))
                {
                    Msm.NotifyMessage(EIconType.IconError, "Invalid: {0}", response);
                }
                else
                {
                    // The reply is split on commas and line breaks, with empty pieces dropped; for
                    // a reply "a,b,c,d\r" the fourth piece "d" becomes the serial number.
                    string[] chunks = response.Split(new string[] { ",", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                    if (chunks.Count() < 4)
                    {
                        // Fewer than four pieces means there is no serial number field, so the
                        // probe fails.
                        return false;
                    }

                    serialNumber = chunks[3];

                    string serNumberLocal = serialNumber;
                    // A copy of the ref parameter is used because a ref parameter cannot be
                    // captured by a lambda.
                    LorroRel prod = Msm.Products.FirstOrDefault(item => { return serNumberLocal == item.SwitchInfo.SerialNumber; });

                    //A valid response means it's connected, so there's no reason to touch this switch at all...
                    if (prod != null && prod.IsConnected)
                    {
                        // A switch that answers but already has an active connection is reported
                        // as a failure, so it is not added a second time.
                        Msm.NotifyMessage(EIconType.IconWarning, "Connection is valid, but this switch is already connected.");
                        return false;
                    }

                    Msm.NotifyMessage(EIconType.IconOk, "Success!");
                    returnValue = true;
                }

            }
            catch (TimeoutException)
            {
                // Only a timeout is caught here; other exceptions from SendSwitchReport pass up to
                // the caller.
                Msm.NotifyMessage(EIconType.IconError, "Fail.");  
            }

            return returnValue;
        }

        /// <summary>
        /// Determines if a switch is supported on a given IP/port
        /// </summary>
        /// <param name="endPoint">The IP EndPoint</param>
        /// <param name="serialNumber">The serial number of the switch that was found</param>
        /// <returns>true if the IP is supported, false else</returns>
        private bool IsTcpSupported(IPEndPoint endPoint, ref string serialNumber)
        {
            if (endPoint == null)
                return false;

            Msm.NotifyMessage(EIconType.IconRefresh, "Testing {0}...", endPoint.ToString());
            
            bool success = false;

            // A failed ping ends the probe before any TCP connection is tried.
            success = EthernetUtil.Ping(endPoint.Address, 3, str => Msm.NotifyMessage(EIconType.IconRefresh, str));
            if (!success)
            {
                Msm.NotifyMessage(EIconType.IconWarning, "Unable to ping IP address '{0}'.", endPoint.Address);
                return false;
            }
            Msm.NotifyMessage(EIconType.IconOk, "IP Ping success");

            if (!SkipArpCheck)
            {
                // Unless SkipArpCheck is set, the IP must resolve to a MAC address through the ARP
                // table before anything is sent to it.
                MacAddress addr = EthernetUtil.FindMacAddressFromIp(endPoint.Address);
                if (addr == null)
                {
                    Msm.NotifyMessage(EIconType.IconWarning, "Unable to find MAC address from IP address '{0}'.", endPoint.Address);
                    return false;
                }

                // The first three MAC bytes must equal this fixed prefix; any other device is
                // rejected without a connection attempt.
                if (addr.A != 0xF8 || addr.B != 0x35 || addr.C != 0x53)
                {
                    Msm.NotifyMessage(EIconType.IconWarning, String.Format("MAC address from IP address found ({0}), but is not from a Halvaro product.", addr));
                    return false;
                }

                Msm.NotifyMessage(EIconType.IconOk, "MAC address is Halvaro.");
            }
            else
            {
                Msm.NotifyMessage(EIconType.IconOk, "Skipping ARP Check (testing communication with device)");
            }

            //Else, let's attempt to connect to it
            TcpClient tcpClient = new TcpClient();
            try
            {
                // Send and receive timeouts are set before Connect; the read loop below polls
                // Available with its own time limit.
                tcpClient.SendTimeout = 500;
                tcpClient.ReceiveTimeout = 500;
                tcpClient.Connect(endPoint);
            }
            catch (Exception eEx)
            {
                // Any connect failure ends the probe; the error text is placed in serialNumber,
                // which TestEthernet does not use when the probe fails.
                serialNumber = eEx.Message;
                Msm.NotifyMessage(EIconType.IconError, "Error connecting to {0}: {1}", endPoint.ToString(), eEx.Message);
                return false;
            }

            try
            {
                Msm.NotifyMessage(EIconType.IconRefresh, "Waiting for valid ACK...");

                byte[] toSend = null;
                // The command is converted to ASCII bytes with a carriage return as terminator,
                // the same text the serial probe writes.
                ConversionHelper.StringAsciiToBytesArray("%DI\r", ref toSend);

                NetworkStream stream = tcpClient.GetStream();

                stream.Write(toSend, 0, toSend.Count());

                DateTime begin = DateTime.Now;
                string response = "";
                bool gotAllResponse = false;
                // Polls for up to 1200 ms, reading only the bytes already available, until the
                // collected text contains "OK>"; replies that arrive in several pieces are joined
                // into one string.
                while ((DateTime.Now - begin).TotalMilliseconds < 1200)
                {
                    if (tcpClient.Available > 0)
                    {
                        // The buffer is sized to the bytes available at this moment, so a read
                        // never waits for more data than has arrived.
                        byte[] buffer = new byte[tcpClient.Available];
                        stream.Read(buffer, 0, buffer.Length);
                        
                        response += ConversionHelper.BytesArrayToStringAscii(buffer);

                        //This is the acknowledge character - the device is done sending us 'stuff'
                        if (response.Contains("OK>"))
                        {
                            gotAllResponse = true;
                            break;
                        }
                    }
                }

                // If "OK>" never arrives within the time limit, the switch is treated as not
                // answering and the probe fails.
                if (!gotAllResponse)
                {
                    Msm.NotifyMessage(EIconType.IconWarning, "Unable to communicate with a switch at {0}", endPoint.ToString());
                    return false;
                }

                //this is either the empty version, or a full response..
                tcpClient.Close();

                //pick out the serial number from the response string and return that...
                string[] chunks = response.Split(new string[] { ",", "\n", "\r", "<" }, StringSplitOptions.RemoveEmptyEntries);
                // Skips leading pieces that contain "!" and reads the serial number three pieces
                // after the first piece without one; for pieces "!x", "a", "b", "c", "d" the first
                // such piece is index 1, so the serial number is "d".
                for (int i = 0; i < chunks.Count(); i++)
                {
                    if (!chunks[i].Contains("!"))
                    {
                        // The serial number piece must exist: when the first piece without "!" is
                        // at index i, at least i + 4 pieces are needed.
                        if (chunks.Count() < i + 4)
                        {
                            Msm.NotifyMessage(EIconType.IconError, "Invalid %DI result: {0}", response);
                            return false;
                        }

                        serialNumber = chunks[i + 3];
                        break;
                    }
                }

                string serNumberLocal = serialNumber;
                // Unlike the USB and serial probes, this check looks for any connected product
                // with the serial number, not just the first match.
                LorroRel prod = Msm.Products.FirstOrDefault(item => (serNumberLocal == item.SwitchInfo.SerialNumber) && (item.IsConnected));

                if (prod != null)
                {
                    Msm.NotifyMessage(EIconType.IconWarning, "Connection is valid, but this switch is already connected.");
                    return false;
                }

                Msm.NotifyMessage(EIconType.IconOk, "Success!");
                return true;
            }
            catch (TimeoutException time)
            {
                Msm.NotifyMessage(EIconType.IconError, "An error occured: {0}.", time.Message);
            }
            finally
            {
                // Runs on every exit from the try block, including the early returns, so the
                // client is closed even after the explicit Close on the success path.
                tcpClient.Close();
            }

            // Reached only after a TimeoutException was caught; other exceptions from the stream
            // pass up to the caller.
            return false;
        }

        /// <summary>
        /// Tests to see if a given serial port is supported
        /// </summary>
        /// <param name="port">The serial port to test</param>
        /// <returns>The result of the test</returns>
        public TestDeviceResult TestRs232Connection(SerialPort port)
        {
            string serialNumber = "";
            // The flag is overwritten on every call, so during ScanRs232 it reflects only the baud
            // rate just tried.
            TestRs232ConnectionResult = IsComPortSupported(port, ref serialNumber);

            if (!TestRs232ConnectionResult)
            {
                // Unlike the USB and Ethernet tests, a failed serial probe gets no saved info or
                // alias.
                TestDeviceResult failResult = new TestDeviceResult(port, null, null, false);
                TestResults.Add(failResult);
                return failResult;
            }

            // The serial number from the reply picks the saved entry, which is then switched to
            // this port and its current settings.
            SwitchInfo info = Settings.Switches.Find(p => p.SerialNumber == serialNumber);

            if (info == null)
            {
                info = new SwitchInfo()
                {
                    ConnectionType = EConnectionType.Serial,
                    ApplicationComPort = new ComPortInfo(port),
                    SerialNumber = serialNumber
                };
            }
            else
            {
                info.ConnectionType = EConnectionType.Serial;
                // The port's current settings, including the baud rate the scan was trying, are
                // captured as the saved COM port info.
                info.ApplicationComPort = new ComPortInfo(port);
            }

            SwitchAlias comAlias = Aliases.Switches.Find(a => a.SerialNumber == serialNumber);
            if (comAlias == null)
            {
                // A new alias keyed by the reply's serial number is made when none exists; it is
                // not added to Aliases here.
                comAlias = new SwitchAlias(serialNumber);
            }

            TestDeviceResult result = new TestDeviceResult(port, info, comAlias, true);
            TestResults.Add(result);

            return result;
        }

        /// <summary>
        /// Determines if a switch is supported on a given serial port
        /// </summary>
        /// <param name="comPort">The serial port to test</param>
        /// <param name="serialNumber">The serial number of the switch that was found</param>
        /// <returns>true if the serial port is supported, false else</returns>
        private bool IsComPortSupported(SerialPort comPort, ref string serialNumber)
        {
            if (comPort == null)
            {
                Msm.NotifyMessage(EIconType.IconError, "Invalid Port Name");
                return false;
            }

            Msm.NotifyMessage(EIconType.IconRefresh, "Testing {0} at {1}...", comPort.PortName, comPort.BaudRate);
            
            bool returnValue = false;

            try
            {
                // Opening can fail if the port is missing or in use; that is reported and treated
                // as unsupported, and the port is not closed since it never opened.
                comPort.Open();
            }
            catch (Exception eEx)
            {
                Msm.NotifyMessage(EIconType.IconError, "Error connecting to {0}: {1}", comPort.PortName, eEx.Message);
                return false;
            }

            try
            {
                Msm.NotifyMessage(EIconType.IconRefresh, "Waiting for valid ACK...");
                // Replies are first read up to a carriage return, and both read and write give up
                // after 1000 ms by throwing TimeoutException.
                comPort.NewLine = "\r";
                comPort.ReadTimeout = 1000;
                comPort.WriteTimeout = 1000;
                comPort.Write("%DI\r");
                string response = "";
                // This first reply only proves something is talking; the serial number is read
                // from the replies below.
                response = comPort.ReadLine();

                // Passes if the line contains "ER", "OK" or a comma; otherwise the port is
                // reported invalid and returnValue stays false.
                if (!response.Contains("ER") && !response.Contains("OK") && !response.Contains(","))
                {
                    Msm.NotifyMessage(EIconType.IconError, "Invalid: {0}", response);
                }
                else
                {
                    // From here ReadLine collects everything up to the "OK>" marker, so a
                    // multi-line reply comes back as one string.
                    comPort.NewLine = "OK>";
                    bool gotSerialNumber = false;
                    // Resends %DI until a reply splits into exactly 6 fields, three times at most. A
                    // TimeoutException from ReadLine also ends the test as a failure.
                    int attempts = 0;
                    while (!gotSerialNumber && attempts++ < 3)
                    {
                        comPort.Write("%DI\r");
                        response = comPort.ReadLine();

                        string[] chunks = response.Split(new string[] { ",", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                        // Only a reply with exactly six pieces is accepted, and its fourth piece
                        // is taken as the serial number.
                        if (chunks.Count() == 6)
                        {
                            serialNumber = chunks[3];
                            gotSerialNumber = true;
                        }
                    }
                    if (!gotSerialNumber)
                    {
                        Msm.NotifyMessage(EIconType.IconError, "Invalid: {0}", response);
                        return false;
                    }

                    string serNumberLocal = serialNumber;
                    // Only the first product with this serial number is checked for an active
                    // connection.
                    LorroRel prod = Msm.Products.FirstOrDefault(item => serNumberLocal == item.SwitchInfo.SerialNumber);

                    if (prod != null && prod.IsConnected)
                    {
                        Msm.NotifyMessage(EIconType.IconWarning, "Connection is valid, but this switch is already connected.");
                        return false;
                    }

                    Msm.NotifyMessage(EIconType.IconOk, "Success!");
                    returnValue = true;
                }
            }
            catch (TimeoutException)
            {
                // A read or write timeout ends the probe as a failure; the finally block still
                // closes the port.
                Msm.NotifyMessage(EIconType.IconError, "Fail.");
            }
            finally
            {
                // Closing here frees the port for the next baud rate in ScanRs232 and for later
                // real connections.
                comPort.Close();
            }

            return returnValue;
        }
        #endregion

        /// <summary>
        /// Returns the first gateway of the first network interface that is up and has one, in the
        /// order the system lists the interfaces, or null when none qualifies.
        /// </summary>
        public static GatewayIPAddressInformation GetFirstAvailableGatewayAddresses()
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

            foreach(NetworkInterface ni in nics)
            {
                if(ni.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties ipProps = ni.GetIPProperties();
                    GatewayIPAddressInformationCollection gateIpInfos = ipProps.GatewayAddresses;

                    if (gateIpInfos.Count > 0)
                    {
                        foreach (GatewayIPAddressInformation item in gateIpInfos)
                        {
                            // Returns the first gateway at once; the loop never reaches a second
                            // gateway.
                            return item;
                        }
                    }
                }
            }

            return null;
        }
    
    }

    /// <summary>
    /// Outcome of testing one device (virtual frame size, USB product, IP end point or serial
    /// port): the switch info and alias found, and whether the switch is supported.
    /// </summary>
    public class TestDeviceResult
    {
        public SwitchInfo Info { get; set; }
        public SwitchAlias Alias { get; set; }
        public bool Supported { get; set; }

        public TestDeviceResult(object device, SwitchInfo info, SwitchAlias alias, bool supported)
        {
            Info = info;
            Alias = alias;
            Supported = supported;
        }
    }
}
