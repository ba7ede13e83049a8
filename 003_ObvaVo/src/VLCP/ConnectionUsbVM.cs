/*
 * Drives the USB VLCP connection panel: it tracks the selected product, mirrors the device's quiet
 * times into the BypassSerialDelays flag and runs a connection test on a background worker.
 * Settings come from one of two sources: a VoyagerVlcpConfig built for the product, or the
 * product's EEPROM user parameters when that config is absent or throws. UsbInterface is the state
 * they share: it stays null until CurrentSelectionChanged builds it, and it is cleared again when
 * no product is current or the config fails. A null UsbInterface sends both the BypassSerialDelays
 * setter and the test's setup step to the EEPROM path. The test runs in a fixed order: reset the
 * selection, push the settings, begin VLCP, query I0 and I2, end VLCP, release the comm, then
 * parse the replies into the parent's selection.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using ObvaVo.SydaLix;
using ObvaVo.SydaLix.ViewModel;
using ObvaVo.Scripts;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// Class implementing Voyager VLCP connection
    /// </summary>
    public class ConnectionUsbVM : BasicViewModel
    {
        /// <summary>
        /// Null until CurrentSelectionChanged succeeds for a current product; every read through it
        /// must either check for null or sit inside a try whose catch falls back to the EEPROM.
        /// </summary>
        private VoyagerVlcpConfig UsbInterface;

        /// <summary>
        /// Binded Valvalin
        /// </summary>
        public ValvalinViewModel Mvm { get; protected set; }

        /// <summary>
        /// Binded ConnectionVM
        /// </summary>
        public ConnectionVM ConnectionVm { get; protected set; }

        public VlcpViewModel Vvm { get; protected set; }

        private Vlcp Vlcp { get; set; }

        /// <summary>
        /// Selected Product
        /// </summary>
        private LandeNex _SelectedDevice { get; set; }
        /// <summary>
        /// Selected Product
        /// </summary>
        public LandeNex SelectedDevice
        {
            get { return _SelectedDevice; }
            set
            {
                _SelectedDevice = value;
                // Raised on every assignment, even when the value is unchanged.
                NotifyPropertyChanged("SelectedDevice");
            }
        }

        /// <summary>
        /// Bypass Serial Delays
        /// </summary>
        private bool _BypassSerialDelays { get; set; }
        /// <summary>
        /// Bypass Serial Delays
        /// </summary>
        public bool BypassSerialDelays
        {
            get { return _BypassSerialDelays; }
            set
            {
                // The backing field takes the new value before any check, so it holds it even when
                // the method returns early without raising a notification.
                _BypassSerialDelays = value;
                try
                {
                    // Without a device there is nowhere to write, so the flag changes silently.
                    if (SelectedDevice == null)
                        return;
                    // Throwing here, rather than returning, routes a missing config into the catch
                    // below and its EEPROM fallback.
                    if (UsbInterface == null)
                        throw new InvalidOperationException("No VLCP interface available");

                    var userAddress = UsbInterface.UserAddress;

                    // Bypassing means both quiet times become 0; restoring writes 2000 to each,
                    // which the test logs report in ms.
                    if (value == true)
                    {
                        UsbInterface.AddressModeQuietTime = 0;
                        // LastCmdLog is read after each write so the log shows the command that
                        // write produced.
                        Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, UsbInterface.LastCmdLog);
                        UsbInterface.CommandModeQuietTime = 0;
                        Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, UsbInterface.LastCmdLog);
                    }
                    else
                    {
                        UsbInterface.AddressModeQuietTime = 2000;
                        Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, UsbInterface.LastCmdLog);
                        UsbInterface.CommandModeQuietTime = 2000;
                        Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, UsbInterface.LastCmdLog);
                    }
                    // Only reached when both writes succeed; a failure skips it and goes to the
                    // catch instead.
                    NotifyPropertyChanged("BypassSerialDelays");
                }
                catch (Exception ex)
                {
                    // The failure is logged as a warning, not an error, because the EEPROM path
                    // below may still apply the value.
                    Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Warning, ex.Message);
                    if (SelectedDevice != null && SelectedDevice.Eeprom != null && SelectedDevice.Eeprom.IsSupported)
                    {
                        Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "Setting values using the classic way");
                        if (value == true)
                        {
                            SelectedDevice.Eeprom.UserParamsMod.Vlcp.S1_AddressModeQuietTime = 0;
                            // UsbInterface is usually null on this path, which is why it was
                            // taken, so these entries fall back to an empty string.
                            Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, UsbInterface != null ? UsbInterface.LastCmdLog : string.Empty);
                            SelectedDevice.Eeprom.UserParamsMod.Vlcp.S4_CommandModeQuietTime = 0;
                            Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, UsbInterface != null ? UsbInterface.LastCmdLog : string.Empty);
                        }
                        else
                        {
                            SelectedDevice.Eeprom.UserParamsMod.Vlcp.S1_AddressModeQuietTime = 2000;
                            Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, UsbInterface != null ? UsbInterface.LastCmdLog : string.Empty);
                            SelectedDevice.Eeprom.UserParamsMod.Vlcp.S4_CommandModeQuietTime = 2000;
                            Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, UsbInterface != null ? UsbInterface.LastCmdLog : string.Empty);
                        }
                        NotifyPropertyChanged("BypassSerialDelays");
                    }
                    else
                    {
                        // With neither source available, the value stays only in the backing field
                        // and no change is raised.
                        Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "Eeprom not supported");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// TestResult string
        /// </summary>
        private string _TestResult { get; set; }
        /// <summary>
        /// TestResult string
        /// </summary>
        public string TestResult
        {
            get { return _TestResult; }
            set
            {
                _TestResult = value;
                NotifyPropertyChanged("TestResult");
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ConnectionUsbVM(ConnectionVM connectionVm)
        {
            // Save the ConnectionVM (the parent view-model)
            ConnectionVm = connectionVm;
            // Mvm, Vvm and Vlcp are copied from the parent once here and are never reassigned
            // afterwards.
            this.Mvm = ConnectionVm.Mvm;
            this.Vvm = ConnectionVm.Vvm;
            this.Vlcp = ConnectionVm.Vlcp;

            // Select first device by default if exists
            if (Mvm.Products.Count() > 0)
                SelectedDevice = Mvm.Products[0];

            // Add a listener to listen when SelectedProduct is changed
            this.Mvm.PropertyChanged += (s, arg) =>
            {
                // Only the product change is handled; any other property raised by Mvm is ignored.
                if (arg.PropertyName == "CurrentProduct")
                {
                    try
                    {
                        CurrentSelectionChanged();
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are caught and logged here so that a failed refresh cannot
                        // escape the property-changed event.
                        this.Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Error, ex.Message);
                    }
                }
            };
        }

        /// <summary>
        /// React to current product selection changed
        /// </summary>
        public void CurrentSelectionChanged()
        {
            if (ConnectionVm.Mvm == null)
                return;

            // Clearing UsbInterface here keeps a stale config for a previous product from being
            // used.
            if (ConnectionVm.Mvm.CurrentProduct == null)
            {
                this.UsbInterface = null;
                this.Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Error, "No product selected/detected");
                return;
            }

            // Both start at 0 and are overwritten by whichever source succeeds; an early return
            // below leaves the flag untouched.
            int AddressModeQuietTime = 0, CommandModeQuietTime = 0;
            try
            {
                SelectedDevice = ConnectionVm.Mvm.CurrentProduct;
                // Building the config or reading it can throw, for example on firmware that lacks
                // it, and that sends control to the EEPROM branch.
                this.UsbInterface = new VoyagerVlcpConfig(SelectedDevice);

                AddressModeQuietTime = UsbInterface.AddressModeQuietTime;
                CommandModeQuietTime = UsbInterface.CommandModeQuietTime;
            }
            catch (Exception ex)
            {
                // UsbInterface is cleared here, so a later BypassSerialDelays setter writes the
                // quiet times to the EEPROM user parameters instead.
                this.UsbInterface = null;
                // Fallback to old way
                Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Warning, "Old firmware version detected, using alternative way to get VLCP connection info");
                // The EEPROM is only used when it exists and reports itself supported.
                if (SelectedDevice != null && SelectedDevice.Eeprom != null && SelectedDevice.Eeprom.IsSupported)
                {
                    AddressModeQuietTime = SelectedDevice.Eeprom.UserParamsMod.Vlcp.S1_AddressModeQuietTime;
                    CommandModeQuietTime = SelectedDevice.Eeprom.UserParamsMod.Vlcp.S4_CommandModeQuietTime;
                }
                else
                {
                    Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "Eeprom not supported");
                    return;
                }
            }

            // Bypass counts as on only when both times are 0; for example, 0 and 2000 give false.
            if (AddressModeQuietTime == 0 && CommandModeQuietTime == 0)
            {
                // Writing the backing field directly avoids the setter, which would send the times
                // straight back to the device.
                _BypassSerialDelays = true;
                NotifyPropertyChanged("BypassSerialDelays");
            }
            else
            {
                _BypassSerialDelays = false;
                NotifyPropertyChanged("BypassSerialDelays");
            }
        }

        private RelayCommand _Test;
        /// <summary>
        /// VLCP Test button command
        /// </summary>
        public ICommand Test
        {
            get
            {
                if (_Test == null)
                {
                    // Created once and cached on first access; its can-execute delegate always
                    // returns true.
                    _Test = new RelayCommand(param =>
                    {
                        // Reset selection according to current user settings
                        ConnectionVm.ResetSelection();
                        // The previous result is cleared before the null check, so a rejected run
                        // still leaves the result blank.
                        TestResult = "";
                        // Check if user selected anything first
                        if (SelectedDevice == null)
                        {
                            Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Error, "No product selected/detected");
                            return;
                        }
                        var bw = new BackgroundWorker();
                        bw.WorkerReportsProgress = true;
                        // Marks the panel busy; the finally in the completion handler is what sets
                        // it idle again.
                        Vvm.IsIdle = false;
                        TestResult = "Testing...";
                        
                        bw.DoWork += (s, arg) =>
                        {
                            try
                            {
                                // With a null UsbInterface the first property read throws, so the
                                // catch runs the EEPROM path instead.
                                SetValuesNewWay(bw);
                            }
                            catch (Exception ex)
                            {
                                bw.ReportLog("VLCP", LogEntryStatus.Warning, ex.Message);
                                bw.ReportLog("VLCP", LogEntryStatus.Warning, "Setting values using the old ways");
                                // An exception thrown here is not caught, so DoWork ends and the
                                // completion handler sees arg.Error.
                                SetValuesOldWay(bw);
                            }

                            try
                            {
                                Vlcp.VlcpBegin(bw);
                                var results = Vlcp.CallVlcpFunctions(new[] { "I0", "I2" }, false, bw);
                                arg.Result = results;
                            }
                            finally
                            {
                                // The nested finally blocks make VlcpEnd run even if begin or the
                                // query throws, and ReleaseComm run even if VlcpEnd throws.
                                try
                                {
                                    Vlcp.VlcpEnd(bw);
                                }
                                finally
                                {
                                    Vlcp.ReleaseComm(bw);
                                }
                            }
                        };
                        bw.ProgressChanged += Mvm.DefaultProgressChanged;
                        bw.RunWorkerCompleted += (s, arg) =>
                        {
                            Mvm.DefaultRunWorkerCompleted(s, arg);
                            try
                            {
                                // Any error or cancel, whether from setup, the query or the
                                // teardown, leads to the firmware message below.
                                if (arg.Error == null && arg.Cancelled == false)
                                {
                                    var results = arg.Result as System.Collections.Generic.Dictionary<string, string>;
                                    this.Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "Command {0} result: {1}", "I0", results["I0"].ToString());
                                    this.Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "Command {0} result: {1}", "I2", results["I2"].ToString());

                                    // An "ER>" marker anywhere in either reply counts as a
                                    // failure.
                                    if (results["I0"].Contains("ER>") || results["I2"].Contains("ER>"))
                                    {
                                        TestResult = "Fail (make sure you have the latest drivers installed)";
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // I2 is split on commas and its first two fields are
                                            // passed on with I0; a reply with no comma yields one
                                            // element, so index 1 throws and the catch reports an
                                            // invalid result.
                                            ConnectionVm.SetSelection(results["I0"], results["I2"].Split(',')[0], results["I2"].Split(',')[1]);
                                            TestResult = "Success!";
                                        }
                                        catch (Exception)
                                        {
                                            TestResult = "Fail (Invalid Result from I0/I2)";
                                        }
                                    }
                                }
                                else
                                {
                                    TestResult = "Fail: VLCP via USB not supported (Update Firmware to latest version)";
                                }
                                this.Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "Test Completed");
                            }
                            finally
                            {
                                // In a finally so the panel returns to idle even if reading or
                                // parsing the results throws.
                                Vvm.IsIdle = true;
                            }
                        };
                        bw.RunWorkerAsync();
                    }, param => true);
                }
                return _Test;
            }
        }

        /// <summary>
        /// Runs on the worker thread and needs a non-null UsbInterface; reading from a null one
        /// throws to the caller, which then uses SetValuesOldWay.
        /// </summary>
        private void SetValuesNewWay(BackgroundWorker bw)
        {
            var AddressModeTimeOut = UsbInterface.AddressModeTimeOut;
            var CommandModeTimeOut = UsbInterface.CommandModeTimeOut;
            var CommandModeIdleDuration = UsbInterface.CommandModeIdleDuration;
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Vlcp Timeouts:");
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S3] Address Mode Timeout: {0}ms", AddressModeTimeOut);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S6] Command Mode Timeout: {0}ms", CommandModeTimeOut);
            // S7 is logged in seconds, while S3 and S6 above are logged in ms.
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S7] Command Mode Idle duration: {0}seconds", CommandModeIdleDuration);

            var AddressModeQuietTime = UsbInterface.AddressModeQuietTime;
            var AddressModeDelimiter = UsbInterface.AddressModeDelimiter;
            var CommandModeQuietTime = UsbInterface.CommandModeQuietTime;
            var CommandModeDelimiter = UsbInterface.CommandModeDelimiter;
            var Address = UsbInterface.UserAddress;
            
            // A sixteen-zero address is replaced with the device's serial number string.
            if (Address == "0000000000000000")
            {
                MessageBox.Show(string.Format("FATAL ERROR: Device has highly dangerous address ({0}). Resetting to serial number ({1}).", Address, SelectedDevice.SerialNumber.SerialNumberString));
                UsbInterface.UserAddress = SelectedDevice.SerialNumber.SerialNumberString;
                // The address is read back from the interface so the log and SetAddress use the
                // stored value.
                Address = UsbInterface.UserAddress;
            }

            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Trying to communicate USB with the following settings:");
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S1] Address Mode Quiet Time: {0}ms", AddressModeQuietTime);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S2] Address Mode Delimiter: {0}", AddressModeDelimiter);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S4] Command Mode Quiet Time: {0}ms", CommandModeQuietTime);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S5] Command Mode Delimiter: {0}", CommandModeDelimiter);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S8] Device Address: {0} ", Address);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Sending Commands: {0}, {1}", "I0", "I2");

            // The four S values are also stored as script variables under "VLCP", so scripts read
            // the same settings as this run.
            Script.SetVariable("VLCP", "$CmdS1", AddressModeQuietTime);
            Script.SetVariable("VLCP", "$CmdS2", AddressModeDelimiter);
            Script.SetVariable("VLCP", "$CmdS4", CommandModeQuietTime);
            Script.SetVariable("VLCP", "$CmdS5", CommandModeDelimiter);

            var CommInterface = SelectedDevice.VlcpComm;
            // The comm is set before the address, and both happen before the caller's VlcpBegin.
            Vlcp.SetComm(CommInterface, bw);
            Vlcp.SetAddress(Address, bw);
        }

        /// <summary>
        /// Repeats SetValuesNewWay's steps, but every value comes from the EEPROM user parameters,
        /// and the address comes from its Serial section.
        /// </summary>
        private void SetValuesOldWay(BackgroundWorker bw)
        {
            // Returning here skips SetComm and SetAddress entirely; the caller still goes on to
            // VlcpBegin.
            if (SelectedDevice == null || SelectedDevice.Eeprom == null || !SelectedDevice.Eeprom.IsSupported)
            {
                bw.ReportLog("VLCP", LogEntryStatus.Ok, "Eeprom not supported");
                return;
            }

            var AddressModeTimeOut = SelectedDevice.Eeprom.UserParamsMod.Vlcp.S3_AddressModeTimeOut;
            var CommandModeTimeOut = SelectedDevice.Eeprom.UserParamsMod.Vlcp.S6_CommandModeTimeOut;
            var CommandModeIdleDuration = SelectedDevice.Eeprom.UserParamsMod.Vlcp.S7_CommandModeIdleTimeOut;
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Vlcp Timeouts:");
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S3] Address Mode Timeout: {0}ms", AddressModeTimeOut);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S6] Command Mode Timeout: {0}ms", CommandModeTimeOut);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S7] Command Mode Idle duration: {0}seconds", CommandModeIdleDuration);

            var AddressModeQuietTime = SelectedDevice.Eeprom.UserParamsMod.Vlcp.S1_AddressModeQuietTime;
            var AddressModeDelimiter = SelectedDevice.Eeprom.UserParamsMod.Vlcp.S2_AddressModeDelimiter;
            var CommandModeQuietTime = SelectedDevice.Eeprom.UserParamsMod.Vlcp.S4_CommandModeQuietTime;
            var CommandModeDelimiter = SelectedDevice.Eeprom.UserParamsMod.Vlcp.S5_CommandModeDelimiter;
            var Address = SelectedDevice.Eeprom.UserParamsMod.Serial.S8_Address;

            if (Address == "0000000000000000")
            {
                MessageBox.Show(string.Format("FATAL ERROR: Device has highly dangerous address ({0}). Resetting to serial number ({1}).", Address, SelectedDevice.SerialNumber.SerialNumberString));
                // The reset address is written to the EEPROM user parameters rather than to the
                // config interface.
                SelectedDevice.Eeprom.UserParamsMod.Serial.S8_Address = SelectedDevice.SerialNumber.SerialNumberString;
                Address = SelectedDevice.Eeprom.UserParamsMod.Serial.S8_Address;
            }

            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Trying to communicate USB with the following settings:");
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S1] Address Mode Quiet Time: {0}ms", AddressModeQuietTime);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S2] Address Mode Delimiter: {0}", AddressModeDelimiter);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S4] Command Mode Quiet Time: {0}ms", CommandModeQuietTime);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S5] Command Mode Delimiter: {0}", CommandModeDelimiter);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S8] Device Address: {0} ", Address);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Sending Commands: {0}, {1}", "I0", "I2");
            Script.SetVariable("VLCP", "$CmdS1", AddressModeQuietTime);
            Script.SetVariable("VLCP", "$CmdS2", AddressModeDelimiter);
            Script.SetVariable("VLCP", "$CmdS4", CommandModeQuietTime);
            Script.SetVariable("VLCP", "$CmdS5", CommandModeDelimiter);

            // Uses the same comm source as the other path; only where the settings are read from
            // differs.
            var CommInterface = SelectedDevice.VlcpComm;
            Vlcp.SetComm(CommInterface, bw);
            Vlcp.SetAddress(Address, bw);
        }
    }
}
