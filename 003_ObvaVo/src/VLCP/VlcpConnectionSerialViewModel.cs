using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVo.SydaLix.ViewModel;
using System.ComponentModel;
using ObvaVo.Scripts;
using ObvaVo.UI.ViewModel;
using System.IO.Ports;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using ObvaVo.Properties;

namespace ObvaVo.VLCP
{
    /*
     * This ViewModel implements everything needed for the controls on the 
     * VlcpConnectionSerial control
     */
    public class VlcpConnectionSerialViewModel : BasicViewModel
    {
        #region GENERAL
        public ValvalinViewModel Mvm { get; set; }
        public ConnectionVM ConnectionVm { get; protected set; }
        public VlcpViewModel Vvm { get; protected set; }

        private Vlcp Vlcp { get; set; }

        //Tells if the test is a success
        private bool _TestSuccess { get; set; }
        public bool TestSuccess
        {
            get { return _TestSuccess; }
            set
            {
                _TestSuccess = value;
                NotifyPropertyChanged("TestSuccess");
            }
        }

        //Implements the result of the test as string
        private string _TestResult { get; set; }
        public string TestResult
        {
            get { return _TestResult; }
            set
            {
                _TestResult = value;
                NotifyPropertyChanged("TestResult");
            }
        }

        //Holds the "key" that is used from other products to connect with this one
        private string _ConnectionSerialKey { get; set; }
        public string ConnectionSerialKey
        {
            get { return _ConnectionSerialKey; }
            set
            {
                _ConnectionSerialKey = value;
                NotifyPropertyChanged("ConnectionSerialKey");
            }
        }
        #endregion

        #region PROPERTIES
        //The selected serial port (collected from SerialPortSelectorViewModel)
        private SerialPortViewModel _SelectedSerialPort { get; set; }
        public SerialPortViewModel SelectedSerialPort
        {
            get { return _SelectedSerialPort; }
            set
            {
                _SelectedSerialPort = value;
                NotifyPropertyChanged("SelectedSerialPort");
            }
        }


        //The key, that needs to be shared with other devices wishing to connect with this
        private string _SerialKey { get; set; }
        public string SerialKey
        {
            get { return _SerialKey; }
            set
            {
                _SerialKey = value;
                NotifyPropertyChanged("SerialKey");
            }
        }
        #endregion

        #region DATAFETCH
        /*
         * This refers to the method we will deploy in order to connect with the device.
         * USB	        -> the app sends some commands and together with some logic we setup our connection.
         *                  This is the prefered and primary method. IsFetchFromUsb is to be used only with the radiobutton
         * Default	    -> the app uses the factory default settings to connect with the device
         * Custom	    -> this is the same as USB except that the user has the opportunity to configure
         *                  the connection this dictates how many commands will be tested
         * Key	        -> Primary method for connecting between devices
         */
        
        //implements the type as ENUM
        private ESerialDataFetchType _SerialDataFetchType { get; set; }
        public ESerialDataFetchType SerialDataFetchType
        {
            get { return _SerialDataFetchType; }
            set
            {
                _SerialDataFetchType = value;
                //send notifications
                NotifyPropertyChanged("SerialDataFetchType");

                NotifyPropertyChanged("IsFetchFromUsbSelected");
                NotifyPropertyChanged("IsFetchFromDefaultValues");
                NotifyPropertyChanged("UseManualValues");

                NotifyPropertyChanged("IsFetchFromUsbBorder");
                NotifyPropertyChanged("IsFetchFromDefaultBorder");
                NotifyPropertyChanged("UseManualBorder");

                NotifyPropertyChanged("IsFetchFromSerialKeySelected");
                NotifyPropertyChanged("IsFetchFromSerialKeyBorder");
            }
        }

        //Implements the radiobutton logic
        public bool IsFetchFromUsbSelected
        {
            get { return SerialDataFetchType == ESerialDataFetchType.USB; }
            set { if (value) { SerialDataFetchType = ESerialDataFetchType.USB; } }
        }

        //this is for the border color (when the radiobutton gets checked)
        public string IsFetchFromUsbBorder
        {
            get { return ((IsFetchFromUsbSelected) ? "Cornsilk" : "Transparent"); }
        }

        //Implements the radiobutton logic
        public bool IsFetchFromDefaultValues
        {
            get { return SerialDataFetchType == ESerialDataFetchType.Default; }
            set { if (value) { SerialDataFetchType = ESerialDataFetchType.Default; } }
        }

        //this is for the border color (when the radiobutton gets checked)
        public string IsFetchFromDefaultBorder
        {
            get { return ((IsFetchFromDefaultValues) ? "Cornsilk" : "Transparent"); }
        }

        //Implements the radiobutton logic
        public bool UseManualValues
        {
            get { return SerialDataFetchType == ESerialDataFetchType.Custom; }
            set { if (value) { SerialDataFetchType = ESerialDataFetchType.Custom; } }
        }

        //this is for the border color (when the radiobutton gets checked)
        public string UseManualBorder
        {
            get { return ((UseManualValues) ? "Cornsilk" : "Transparent"); }
        }

        //Implements the radiobutton logic
        private bool _IsFetchFromSerialKeySelected { get; set; }
        public bool IsFetchFromSerialKeySelected
        {
            get { return SerialDataFetchType == ESerialDataFetchType.Key; }
            set { if (value) { SerialDataFetchType = ESerialDataFetchType.Key; } }
        }

        //this is for the border color (when the radiobutton gets checked)
        public string IsFetchFromSerialKeyBorder
        {
            get { return ((IsFetchFromSerialKeySelected) ? "Cornsilk" : "Transparent"); }
        }
        #endregion

        #region CONNECTION PARAMETERS
        //implements the whole VLCP commands (in VlcpViewModel the remaining VLCP commands are implemented)
        public AsyncObservableCollection<ConnectionParameterVM> ConnectionParameters { get; set; }

        //this is used to easily collect each vlcp command
        private Dictionary<string, ConnectionParameterVM> ConnectionParamsDict = new Dictionary<string, ConnectionParameterVM>();
        #endregion

        //This will be called from the parent ViewModel (ConnectionVM).
        // It basically creates all the necessary items in the "view item"
        public VlcpConnectionSerialViewModel(ConnectionVM connectionVm)
        {
            //set items we are going to need
            //VLCP items
            ConnectionVm = connectionVm;
            Mvm          = ConnectionVm.Mvm;
            Vvm          = ConnectionVm.Vvm;
            Vlcp         = ConnectionVm.Vlcp;

            //SERIALPORT
            //try to set the remembered serial port first (we need to first check if the port is actually present)
            SerialPortViewModel rememberedPort = Mvm.SerialPortSelectorVM.Ports.FirstOrDefault(item => item.Name == ObvaVo.Properties.Settings.Default.Vlcp_CurrentSerialPort);
            //if the selected port exists IN the list, then we use it
            if (rememberedPort != null)
                SelectedSerialPort = rememberedPort;
            //else, we use the primary selected one
            else
                SelectedSerialPort = Mvm.SerialPortSelectorVM.SelectedSerialPort;

            //Try to set the remembered fetch type
            ESerialDataFetchType parsedValue;
            // An unknown or empty saved value falls back to USB.
            bool parseResult = Enum.TryParse<ESerialDataFetchType>(ObvaVo.Properties.Settings.Default.Vlcp_CurrentSerialFetchType, out parsedValue);
            //if the remembered value can be succesfully parsed, use it
            if (parseResult)
                SerialDataFetchType = parsedValue;
            //or else use USB which will invoke "detection"
            else
                SerialDataFetchType = ESerialDataFetchType.USB;

            //SERIAL KEY
            //Recall the S1, S2, S4 & S5 if they are remembered/stored
            string rS1 = ObvaVo.Properties.Settings.Default.Vlcp_SavedS1;
            string rS2 = ObvaVo.Properties.Settings.Default.Vlcp_SavedS2;
            string rS4 = ObvaVo.Properties.Settings.Default.Vlcp_SavedS4;
            string rS5 = ObvaVo.Properties.Settings.Default.Vlcp_SavedS5;

            //SERIALKEY (again) - related (used above)
            //this is used to store the serial key
            SerialKey = ObvaVo.Properties.Settings.Default.VlcpSavedSerialKey;

            //Parameters
            //create each dictionary value with the remebered settings or default if no value was fould
            ConnectionParamsDict["S1"] = new ConnectionParameterVM("S1", "Address Quiet Time", rS1, "ms", "2000");
            ConnectionParamsDict["S2"] = new ConnectionParameterVM("S2", "Address Token", rS2, "", "@");
            ConnectionParamsDict["S4"] = new ConnectionParameterVM("S4", "Command Quiet Time", rS4, "ms", "2000");
            ConnectionParamsDict["S5"] = new ConnectionParameterVM("S5", "Command Token", rS5, "", "+++");
            
            //create the "actual" view items
            ConnectionParameters = new AsyncObservableCollection<ConnectionParameterVM>();
            ConnectionParameters.Add(ConnectionParamsDict["S1"]);
            ConnectionParameters.Add(ConnectionParamsDict["S2"]);
            ConnectionParameters.Add(ConnectionParamsDict["S4"]);
            ConnectionParameters.Add(ConnectionParamsDict["S5"]);

            //listen for new device enumeration on serial port list and adjust the value if it is possible

            //serial port selector's collection changed, to set the collected serial port value
            //(based from the above initialization)
            Mvm.SerialPortSelectorVM.PropertyChanged += (s, arg) =>
            {
                if (arg.PropertyName == "SelectedSerialPort")
                {
                    CurrentSelectionChanged();
                }
            };

            //also fires when a new product is detected. Will check if it needs to switch connection to USB
            Mvm.PropertyChanged += (s, arg) =>
            {
                if (arg.PropertyName == "CurrentProduct")
                {
                    CurrentProductChanged();
                }
            };
        }

        //if the collection of the serial port changes, we need to notify the UI that something changed
        public void CurrentSelectionChanged()
        {
            if (ConnectionVm.Mvm == null)
                return;

            SelectedSerialPort = Mvm.SerialPortSelectorVM.SelectedSerialPort;

            if (SelectedSerialPort == null)
            {
                Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Error, "No serial port selected/detected");
                return;
            }
        }

        //switch to fetch from usb if the shutter is connected but NOT removed
        public void CurrentProductChanged()
        {
            //if no product is selected we return
            if (ConnectionVm.Mvm == null)
                return;

            //if there is no current product AND the connection method is USB, change to Default (usb disconnect
            // event will be thrown before, so everything is set ok)
            if (ConnectionVm.Mvm.CurrentProduct == null && SerialDataFetchType == ESerialDataFetchType.USB)
            {
                SerialDataFetchType = ESerialDataFetchType.Default;
            }
        }
        
        
        #region COMMANDS
        private RelayCommand _Test;
        public ICommand Test
        {
            get
            {
                if (_Test == null)
                {
                    _Test = new RelayCommand(
                       param =>
                       {
                           //set test flag to false
                           TestSuccess = false;

                           //since this is about to be recalculated the controls
                           // might break from the multi value binding
                           ConnectionSerialKey = "";

                           //reset the selection (shutter test again), in case we have error
                           //or 
                           //user changed the serial port and needs a new test
                           ConnectionVm.ResetSelection();

                           //Based from the fetch type, move to the next step
                           switch (SerialDataFetchType)
                           {
                               case ESerialDataFetchType.USB:
                                   TestUsingUSB();
                                   break;
                               case ESerialDataFetchType.Default:
                                   TestUsingDefault();
                                   break;
                               case ESerialDataFetchType.Custom:
                                   TestUsingCustom();
                                   break;
                               case ESerialDataFetchType.Key:
                                   TestUsingSerialKey();
                                   break;
                           }
                       },
                       param => { return true; }
                   );
                }

                return _Test;
            }
        }


        //if the fetch type is usb
        private void TestUsingUSB()
        {
            //set flags
            ConnectionVm.SelectedPortValid = false;
            TestResult = "";

            //Check usb connection and get device info
            if (ConnectionVm.Mvm.CurrentProduct == null)
            {
                Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Error, "No USB product selected/detected");
                return;
            }

            //This will make the following lines a lot more readable
            LandeNex curProd = ConnectionVm.Mvm.CurrentProduct;

            //validate serialport
            if (SelectedSerialPort == null)
            {
                Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Error, "No serial port selected/detected");
                return;
            }

            //make sure backplane has correct firmware
            if ((!curProd.IsSwitchMain) && (curProd.Eeprom == null || !curProd.Eeprom.IsSupported))
            {
                Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "Please update switch backplane to latest firmware version.");
                return;
            }

            //if we reach here we have success and there is a connection everywhere, move on

            //Things needed to be done:
            //          * Get USB device interface settings
            //          * Try to communicate with the following combinations(if available otherwise check deafault)
            //              * S2 = "@" (parameter should receive "2000" in a string)
            //              * S5 = "+++" (parameter should receive "2000" in a string)
            //              * set timeouts to 2000ms

            //if Test Device Info is success
            Vvm.IsIdle = false;

            //update test textbox, to get the user feedback
            TestResult = "Testing...";

            //create a background worker and get stuff done
            BackgroundWorker bw = new BackgroundWorker() { WorkerReportsProgress = true };
            bw.DoWork += (s, arg) =>
            {
                //first of all check if this is a switchmain, in order to get the values
                int baud;
                byte parity, stop, bit;
                if (curProd.IsSwitchMain)
                {
                    //setup a %SC2 report on the custom window, to get the values
                    Mvm.CustomUsbComm.AddSwitchAutoCR = true;
                    Mvm.CustomUsbComm.SwitchReportOutputData = "%SC2";
                    Mvm.CustomUsbComm.SendSwitchReport.Execute(null);

                    //get the report data on a string array, only if there are more than 3 elements 
                    string[] reportAsArray = Mvm.CustomUsbComm.SwitchReportInputDataArray;
                    // Count() > 3 does not guarantee index 4 exists; a four-element report passes
                    // this check and throws on reportAsArray[4]. Index 0 is skipped; the order
                    // read from index 1 is baud, data bits, parity, stop bits.
                    if (reportAsArray.Count() > 3)
                    {
                        baud = int.Parse(reportAsArray[1]);
                        bit = byte.Parse(reportAsArray[2]);
                        parity = byte.Parse(reportAsArray[3]);
                        stop = byte.Parse(reportAsArray[4]);
                    }
                    else
                    {
                        // Thrown inside DoWork, this surfaces as arg.Error in TestCompleted, which
                        // then shows "Fail: Invalid or no data received".
                        throw new NotSupportedException("Switch command support via usb not implemented in this version (update backplane to latest version)");
                    }
                    //write received values on the log (worker-safe)
                    bw.ReportLog("VLCP", LogEntryStatus.Ok, "[%SC2] Serial Settings:");
                }
                else
                {
                    //Last Chance for the backplane
                    if (curProd.Eeprom == null || !curProd.Eeprom.IsSupported)
                    {
                        bw.ReportLog("VLCP", LogEntryStatus.Ok, "Please update switch backplane to latest firmware version.");
                        return;
                    }

                    //get actual values from eeprom
                    baud = curProd.Eeprom.UserParamsMod.Serial.Baud;
                    parity = curProd.Eeprom.UserParamsMod.Serial.RsCfg2_Parity;
                    stop = curProd.Eeprom.UserParamsMod.Serial.RsCfg2_Stop;
                    bit = curProd.Eeprom.UserParamsMod.Serial.RsCfg2_Bit;
                    //write to log (worker-safe)
                    bw.ReportLog("VLCP", LogEntryStatus.Ok, "[S20] Serial Settings:");
                }

                //this is true, if the eeprom is valid
                //we try to parse the values directly from eeprom
                //but if this is not the case (eeprom is not valid or tool is preinstall mode)
                //the relevant settings are retrieved from the tool DB.
                VoyagerVlcpConfig CurrentShutterVlcpConfig = new VoyagerVlcpConfig(ConnectionVm.Mvm.CurrentProduct);
                // Timeouts, quiet times, delimiters and address come from the product's config,
                // not from the values shown in the UI.
                int addressModeTimeOut = CurrentShutterVlcpConfig.AddressModeTimeOut;
                int commandModeTimeOut = CurrentShutterVlcpConfig.CommandModeTimeOut;
                int commandModeIdleDuration = CurrentShutterVlcpConfig.CommandModeIdleDuration;
                int addressModeQuietTime = CurrentShutterVlcpConfig.AddressModeQuietTime;
                string addressModeDelimiter = CurrentShutterVlcpConfig.AddressModeDelimiter;
                int commandModeQuietTime = CurrentShutterVlcpConfig.CommandModeQuietTime;
                string commandModeDelimiter = CurrentShutterVlcpConfig.CommandModeDelimiter;
                string usrAdrr = CurrentShutterVlcpConfig.UserAddress;
                if (usrAdrr == "0000000000000000")
                {
                    // Runs inside DoWork, so this dialog is raised from the worker thread, not the
                    // UI thread. The all-zero address is replaced by the product's serial number
                    // in the config before the test uses it.
                    MessageBox.Show(String.Format("FATAL ERROR: Device has highly dangerous address ({0}). Resetting to serial number ({1}).", usrAdrr, curProd.SerialNumber.SerialNumberString));
                    CurrentShutterVlcpConfig.UserAddress = curProd.SerialNumber.SerialNumberString;
                    usrAdrr = CurrentShutterVlcpConfig.UserAddress;
                }
                arg.Result = TestWithSpecificParams(baud, parity, stop, bit, addressModeTimeOut, commandModeTimeOut, commandModeIdleDuration, addressModeQuietTime, addressModeDelimiter, commandModeQuietTime, commandModeDelimiter, usrAdrr, bw);
            };

            bw.ProgressChanged += Mvm.DefaultProgressChanged;
            bw.RunWorkerCompleted += TestCompleted;
            bw.RunWorkerAsync();
        }

        //if fetch types are "factory defaults", guess it
        private void TestUsingDefault()
        {
            //set flags
            ConnectionVm.SelectedPortValid = false;
            TestResult = "";

            //validate serialport
            if (SelectedSerialPort == null)
            {
                Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Error, "No serial port selected/detected");
                return;
            }

            //if we are here, everything is all right on the serial
            Vvm.IsIdle = false;
            TestResult = "Testing default configs...";

            TestSuccess = false;

            BackgroundWorker bw = new BackgroundWorker() { WorkerReportsProgress = true };
            bw.DoWork += (s, arg) =>
            {
                try
                {
                    //for the first time, we are assuming the factory defaults of the new shutter series (higher baud etc.)
                    //the baud may vary but this is 85% achieved.
                    bw.ReportLog("VLCP", LogEntryStatus.Ok, "Testing 'Fast' config...");
                    Dictionary<string, string> result = TestWithSpecificParams(115200, 0, 1, 8, 2000, 2000, 120, 0, "@", 0, "+++", "0000000000000000", bw);
                    // A null result or an "ER>" reply from I0 or I2 means this attempt failed and
                    // the next one is tried. The first attempt uses 0 ms quiet times; the second
                    // uses 2000 ms.
                    if (result == null || result["I0"].Contains("ER>") || result["I2"].Contains("ER>"))
                    {
                        bw.ReportLog("VLCP", LogEntryStatus.Ok, "Fail (trying with default settings)");
                    }
                    else
                    {
                        // TestSuccess is set from the worker thread, and its change notification
                        // is raised from that thread too.
                        TestSuccess = true;
                        arg.Result = result;
                    }
                }
                catch (Exception ex)
                {
                    // An exception here is only logged, so the 9600 baud attempt still runs.
                    bw.ReportLog("VLCP", LogEntryStatus.Ok, "Invalid Settings (default): {0}", ex.Message);
                }

                //The second guess is the "original factory default" on the produsts
                if (!TestSuccess)
                {
                    bw.ReportLog("VLCP", LogEntryStatus.Ok, "Testing 'Default' config...");
                    Dictionary<string, string> result = TestWithSpecificParams(9600, 0, 1, 8, 2000, 2000, 120, 2000, "@", 2000, "+++", "0000000000000000", bw);
                    if (result == null || result["I0"].Contains("ER>") || result["I2"].Contains("ER>"))
                    {
                        bw.ReportLog("VLCP", LogEntryStatus.Ok, "Make sure you have the latest drivers installed or the connection settings are correct if they have been changed.");
                    }
                    else
                    {
                        TestSuccess = true;
                    }
                    //make sure we return a value so we can grap some data out back-side
                    arg.Result = result;
                }
            };

            bw.ProgressChanged += Mvm.DefaultProgressChanged;
            bw.RunWorkerCompleted += TestCompleted;
            bw.RunWorkerAsync();
        }

        //if the the app guesses
        private void TestUsingCustom()
        {
            //set flags
            ConnectionVm.SelectedPortValid = false;
            TestResult = "";

            //validate serialport
            if (SelectedSerialPort == null)
            {
                Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Error, "No serial port selected/detected");
                return;
            }

            //if we are here, everything is all right on the serial
            Vvm.IsIdle = false;
            TestResult = "Testing...";

            BackgroundWorker bw = new BackgroundWorker() { WorkerReportsProgress = true };
            bw.DoWork += (s, arg) =>
            {
                // Custom uses the port settings and S1 to S5 fields the user entered; the timeouts
                // and idle time are fixed at 2000, 2000 and 120.
                int baud = (int)SelectedSerialPort.BaudRate;
                int parity = (int)SelectedSerialPort.Parity;
                int stop = (int)SelectedSerialPort.StopBits;
                int data = (int)SelectedSerialPort.DataBits;
                int addressModeTimeOut = 2000;
                int commandModeTimeOut = 2000;
                int commandModeIdleDuration = 120;
                //Translate and set S1 (address quiet)
                int addressModeQuietTime = ConnectionParamsDict["S1"].ValueInt32;
                string addressModeDelimiter = ConnectionParamsDict["S2"].Value;
                //Translate and set S4 (command quiet)
                int commandModeQuietTime = ConnectionParamsDict["S4"].ValueInt32;
                string commandModeDelimiter = ConnectionParamsDict["S5"].Value;
                string usrAddress = "0000000000000000";
                arg.Result = TestWithSpecificParams(baud, parity, stop, data, addressModeTimeOut, commandModeTimeOut, commandModeIdleDuration, addressModeQuietTime, addressModeDelimiter, commandModeQuietTime, commandModeDelimiter, usrAddress, bw);
            };

            bw.ProgressChanged += Mvm.DefaultProgressChanged;
            bw.RunWorkerCompleted += TestCompleted;
            bw.RunWorkerAsync();
        }

        //if the app read the key, and connect with it
        private void TestUsingSerialKey()
        {
            //set flags
            ConnectionVm.SelectedPortValid = false;
            TestResult = "";

            //validate serialport
            if (SelectedSerialPort == null)
            {
                Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Error, "No serial port selected/detected");
                return;
            }

            //if we are here, everything is all right on the serial
            Vvm.IsIdle = false;
            TestResult = "Testing...";

            BackgroundWorker bw = new BackgroundWorker() { WorkerReportsProgress = true };
            bw.DoWork += (s, arg) =>
            {
                //splice and ditch all new lines
                string[] vals = SerialKey.Split(new[] { "-", " ", Environment.NewLine, "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                int baud = int.Parse(vals[0]);
                int parity = int.Parse(vals[2]);
                int stop = int.Parse(vals[3]);
                int data = int.Parse(vals[1]);
                int addressModeTimeOut = 2000;
                int commandModeTimeOut = 2000;
                int commandModeIdleDuration = 120;

                int addressModeQuietTime = int.Parse(vals[4]);
                string addressModeDelimiter = vals[5];
                int commandModeQuietTime = int.Parse(vals[6]);
                string commandModeDelimiter = vals[7];
                string usrAddress = "0000000000000000";
                arg.Result = TestWithSpecificParams(baud, parity, stop, data, addressModeTimeOut, commandModeTimeOut, commandModeIdleDuration, addressModeQuietTime, addressModeDelimiter, commandModeQuietTime, commandModeDelimiter, usrAddress, bw);
            };

            bw.ProgressChanged += Mvm.DefaultProgressChanged;
            bw.RunWorkerCompleted += TestCompleted;
            bw.RunWorkerAsync();
        }
        #endregion

        #region Test
        /// <summary>
        /// THIS IS CALLED WITHIN BGWORKER.RUNWORKERALYNC AS A REFERENCE
        /// IT RUNS ON ANOTHER THREAD, LOG ONLY THROUGH THE WORKER
        /// </summary>
        /// <param name="baud"></param>
        /// <param name="parity"></param>
        /// <param name="stop"></param>
        /// <param name="data"></param>
        /// <param name="commandModeTimeOut"></param>
        /// <param name="commandModeIdleDuration"></param>
        /// <returns></returns>
        private Dictionary<string, string> TestWithSpecificParams(int baud, int parity, int stop, int data, int addrTimeOut, int cmdTimeOut, int cmdIdle, int addrQuiet, string addrDelim, int cmdQuiet, string cmdDelimitter, string address, BackgroundWorker bw)
        {
            //log stuff
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Serial Settings:");
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\tBaud: {0}", baud);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\tParity: {0}", parity);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\tStop Bit: {0}", stop);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\tData length: {0}", data);

            //set serialport
            SelectedSerialPort.BaudRate = (EBaudRate)baud;
            SelectedSerialPort.Parity = (System.IO.Ports.Parity)parity;
            SelectedSerialPort.StopBits = (System.IO.Ports.StopBits)stop;
            // The raw ints are cast straight to the enums. A value that is not defined is stored
            // as it is, not rejected.
            SelectedSerialPort.DataBits = (EDataBits)data;

            //log stuff
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Vlcp Timeouts:");
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S3] Address Mode Timeout: {0}ms", addrTimeOut);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S6] Command Mode Timeout: {0}ms", cmdTimeOut);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S7] Command Mode Idle duration: {0}seconds", cmdIdle);

            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Trying to communicate USB with the following settings:");
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S1] Address Mode Quiet Time: {0}ms", addrQuiet);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S2] Address Mode Delimiter: {0}", addrDelim);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S4] Command Mode Quiet Time: {0}ms", cmdQuiet);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S5] Command Mode Delimiter: {0}", cmdDelimitter);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "\tUsing LOCAL Address: {0} ", address);
            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Sending Commands: {0}, {1}", "I0", "I2");

            //this is very important, because ReleaseComm() will assign this directly to the serialport
            ObvaVo.Scripts.Script.SetVariable("VLCP", "$CmdS1", addrQuiet);
            ObvaVo.Scripts.Script.SetVariable("VLCP", "$CmdS2", addrDelim);
            ObvaVo.Scripts.Script.SetVariable("VLCP", "$CmdS4", cmdQuiet);
            ObvaVo.Scripts.Script.SetVariable("VLCP", "$CmdS5", cmdDelimitter);

            //in order also release the collected items, assign them too
            ConnectionParamsDict["S1"].Value = addrQuiet.ToString();
            ConnectionParamsDict["S2"].Value = addrDelim;
            ConnectionParamsDict["S4"].Value = cmdQuiet.ToString();
            ConnectionParamsDict["S5"].Value = cmdDelimitter;

            //set and establish connection
            ICommPort port = SelectedSerialPort as ICommPort;
            Vlcp.SetComm(port, bw);
            Vlcp.SetAddress(address, bw);
            Dictionary<string, string> result = null;
            // The nested finally blocks make sure ReleaseComm runs even if VlcpBegin, the calls,
            // or VlcpEnd throw, so the port is not left locked.
            try
            {
                //call the functions needed to get the data
                Vlcp.VlcpBegin(bw);
                result = Vlcp.CallVlcpFunctions(new[] { "I0", "I2" }, false, bw);
            }
            finally
            {
                //first try to close
                try
                {
                    //close communications
                    Vlcp.VlcpEnd(bw);
                }
                finally
                {
                    //at any rate release the port so we won't have stuff locked locked
                    Vlcp.ReleaseComm(bw);
                }
            }

            //return the result
            return result;
        }

        private void TestCompleted(object sender, RunWorkerCompletedEventArgs arg)
        {
            //close connection shutter otherwise Mvm.Worker_RunWorkerComplete will throw exception
            Mvm.DefaultRunWorkerCompleted(sender, arg);
            Vvm.IsIdle = true;

            if (arg.Error == null && !arg.Cancelled && arg.Result != null)
            {
                // A worker that returned null is handled as a failure, so the result is set here.
                Dictionary<string, string> result = arg.Result as Dictionary<string, string>;
                Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "Command {0} result: {1}", "I0", result["I0"].ToString());
                Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "Command {0} result: {1}", "I2", result["I2"].ToString());

                //do this check here, NOT in the Worker_Do (UI doesn't react to any exception)
                if (result["I0"].Contains("ER>") || result["I2"].Contains("ER>"))
                {
                    TestResult = "Fail (make sure you have the latest drivers installed)";
                }
                else
                {
                    //set test flag to success
                    TestSuccess = true;

                    //have a try on the parsing if I0 or I2 fail, we whale in most cases
                    try
                    {
                        //select the value based on the values
                        //you never know when an error may happen, so make sure no useless values show up
                        ConnectionVm.SetSelection(result["I0"], result["I2"].Split(',')[0], result["I2"].Split(',')[1]);

                        //write feedback to UI
                        TestResult = "Success!";

                        //Generate serial key based upon parameters, only if the connection works
                        UpdateKey();

                        //remember test results
                        if (SerialDataFetchType == ESerialDataFetchType.Custom)
                        {
                            //Save the configuration (only the manuals, the predefined are already in the DB and not needed)
                            Settings.Default.Vlcp_SavedS1 = ConnectionParamsDict["S1"].Value;
                            Settings.Default.Vlcp_SavedS2 = ConnectionParamsDict["S2"].Value;
                            Settings.Default.Vlcp_SavedS4 = ConnectionParamsDict["S4"].Value;
                            Settings.Default.Vlcp_SavedS5 = ConnectionParamsDict["S5"].Value;
                            Settings.Default.Save();
                        }
                    }
                    catch (Exception e)
                    {
                        Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Error, e.Message);
                        TestResult = "Fail: Invalid data received";
                    }
                }
            }
            else
            {
                TestResult = "Fail: Invalid or no data received";
            }


            Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "Test Completed");
        }
        #endregion

        #region Commands: SetSpeed, HowToReset

        //we need this because in the background worker we also need to disconnect
        private bool ChangeSpeedSuccess = false;

        #region Howto Reset
        private RelayCommand _HowToReset;
        public ICommand HowToReset
        {
            get
            {
                if (_HowToReset == null)
                {
                    _HowToReset = new RelayCommand(
                       param =>
                       {
                           MessageBox.Show("To reset your device, unplug the power cable and while holding the F1 button (on the device) put back the power cable." + Environment.NewLine +
                                           "The 3 LEDs will flash 5 times and the device will then be reset.", "MagUI");
                       },
                       param => { return true; }
                   );
                }

                return _HowToReset;
            }
        }
        #endregion

        #region SetHighSpeed
        private RelayCommand _SetHighSpeed;
        public ICommand SetHighSpeed
        {
            get
            {
                if (_SetHighSpeed == null)
                {
                    _SetHighSpeed = new RelayCommand(
                       param =>
                       {
                           //115200 baud, 0ms S1 and S4
                           SetSpeed(115200, 0, 0);
                       },
                       param => { return true; }
                   );
                }

                return _SetHighSpeed;
            }
        }

        private RelayCommand _SetDefault;
        public ICommand SetDefault
        {
            get
            {
                if (_SetDefault == null)
                {
                    _SetDefault = new RelayCommand(
                       param =>
                       {
                           //9600 baud, 2000ms S1 and S4
                           SetSpeed(9600, 2000, 2000);
                       },
                       param => { return true; }
                   );
                }

                return _SetDefault;
            }
        }

        /// <summary>
        /// This method also causes a disconnect which might trigger a CHANGE from usb to manual profile
        /// </summary>
        /// <param name="baud"></param>
        private void SetSpeed(int baud, int addressQuiet, int commandQuiet)
        {
            //EITHER WAY, this can get sent only on successfull test results
            //first, we check the test flag and abort if our requirements are not met
            if (!TestSuccess)
            {
                Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "Test must be successful first.");
                return;
            }

            //VERY VERY IMPORTANT MESSAGEBOX
            MessageBoxResult messageBoxResult = MessageBox.Show(
                        String.Format("This will change your BAUD RATE to {0}, set the VLCP Address Quiet (S1) to {1}ms and Command Quiet (S4) to {2}ms." + Environment.NewLine +
                        "Please take notes of those changes if you reinstall MagUI. (If you have a USB cable this is not an issue)." + Environment.NewLine +
                        "Press OK to proceed or CANCEL to abort.",
                        baud, addressQuiet, commandQuiet), "MagUI", MessageBoxButton.OKCancel);
            //if we still need to proceed
            if (messageBoxResult == MessageBoxResult.OK)
            {
                //first of all, change the state of the UI to be working
                Vvm.IsIdle = false;

                //create and assign a background worker
                BackgroundWorker bw = new BackgroundWorker() { WorkerReportsProgress = true };

                //set flags
                ChangeSpeedSuccess = false;
                TestResult = "Setting high speed...";
                ConnectionSerialKey = "";

                //unkown bug when the port is disconnected at the ReleaseComm (the serialport creates a copy whic is locked)
                //this should be fixed with port being global
                ICommPort port = SelectedSerialPort;
                bw.DoWork += (s, arg) =>
                {
                    //set and receive stuff
                    Vlcp.SetComm(port, bw);

                    bw.ReportLog("VLCP", LogEntryStatus.Ok, "Setting connection to {0}...", baud);

                    //change the baud
                    string newCommand = "S20," + baud + "," + ((int)SelectedSerialPort.DataBits).ToString() + "," + ((int)SelectedSerialPort.Parity).ToString() + "," + ((int)SelectedSerialPort.StopBits).ToString();
                    Script.SetVariable("VLCP", "$Command", newCommand);
                    Vlcp.VlcpCall(new[] { "EnterCommandMode" }, bw);
                    Vlcp.VlcpCall(new[] { "SendCommandNoAnswer" }, bw);
                    //close it
                    port.Close();
                    //hold thread for a while
                    Thread.Sleep(1000);

                    bw.ReportLog("VLCP", LogEntryStatus.Ok, "Connecting to {0}...", baud);
                    //assign the serial port locally
                    SelectedSerialPort.BaudRate = (EBaudRate)baud;
                    Vlcp.SetComm(port, bw);

                    // Command mode is left at the new baud rate before I0 is sent, which checks
                    // that the device answers at that speed.
                    Vlcp.VlcpCall(new[] { "ExitCommandMode" }, bw);
                    bw.ReportLog("VLCP", LogEntryStatus.Ok, "Sending Command: {0}", "I0");

                    string res;
                    try
                    {
                        Vlcp.VlcpBegin(bw);
                        res = Vlcp.CallVlcpFunction("I0", false, bw);
                    }
                    finally
                    {
                        Vlcp.VlcpEnd(bw);
                    }

                    //if the result is not an error -> we can tell that the user needs to reconnect the device
                    if (res != null && res.Count() > 0 && res != "ER>")
                    {
                        bw.ReportLog("VLCP", LogEntryStatus.Ok, res);

                        //the new values are concatenated from the arguments
                        bw.ReportLog("VLCP", LogEntryStatus.Ok, "Changing S1 (Address quiet) to {0}ms and S4 (Command quiet) to {1}ms", addressQuiet, commandQuiet);
                        // The S1 and S4 values are sent in units of 100 ms, so 2000 ms becomes
                        // "S1,20" and 0 ms becomes "S1,0". Integer division drops any remainder
                        // below 100 ms.
                        string newCommandS1 = "S1," + ((int)(addressQuiet / 100)).ToString();
                        string newCommandS4 = "S4," + ((int)(commandQuiet / 100)).ToString();
                        Dictionary<string, string> res2;
                        try
                        {
                            Vlcp.VlcpBegin(bw);
                            res2 = Vlcp.CallVlcpFunctions(new[] { newCommandS1, newCommandS4 }, false, bw);
                        }
                        finally
                        {
                            Vlcp.VlcpEnd(bw);
                        }
                        //log stuff so the user knows what is going on
                        if (res2[newCommandS1] != "")
                        {
                            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Unable to change S1 (Address quiet) to {0}...", addressQuiet);
                        }
                        if (res2[newCommandS4] != "")
                        {
                            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Unable to change S4 (Command quiet) to {0}...", commandQuiet);
                        }

                        //if their any return, we are broken, so exit from here
                        if (res2[newCommandS1] == "" && res2[newCommandS4] == "")
                        {
                            //only now that we know our purpose will be achieved, release ports...
                            Vlcp.ReleaseComm(bw);

                            //now that we are sure the items are correctly written, we can assign them
                            Script.SetVariable("VLCP", "$CmdS1", addressQuiet.ToString());
                            Script.SetVariable("VLCP", "$CmdS4", commandQuiet.ToString());


                            Vlcp.SetComm(port, bw);

                            bw.ReportLog("VLCP", LogEntryStatus.Ok, "Sending Command: {0}", "I0");

                            try
                            {
                                Vlcp.VlcpBegin(bw);
                                res = Vlcp.CallVlcpFunction("I0", false, bw);
                            }
                            finally
                            {
                                Vlcp.VlcpEnd(bw);
                            }

                            //check for error 
                            if (res != null && res.Count() > 0 && res != "ER>")
                            {
                                bw.ReportLog("VLCP", LogEntryStatus.Ok, res);
                                ChangeSpeedSuccess = true;
                            }
                        }
                        else
                        {
                            bw.ReportLog("VLCP", LogEntryStatus.Error, "Unable to communicate with device. Use USB to connect with current settings or reset device and connect with default settings.");
                        }
                    }
                    else
                    {
                        bw.ReportLog("VLCP", LogEntryStatus.Error, "Unable to communicate with device. Use USB to connect with current settings or reset device and connect with default settings.");
                    }
                };

                //assign the background worker report handler
                bw.ProgressChanged += Mvm.DefaultProgressChanged;

                //this will fire the settings of the remaining settings if there was no error
                bw.RunWorkerCompleted += (s, arg) =>
                {
                    //call this so the connection will get closed
                    Mvm.DefaultRunWorkerCompleted(s, arg);
                    //disconnect, since worker might have left it open
                    port.Close();
                    Vvm.IsIdle = true;

                    if (ChangeSpeedSuccess)
                    {
                        //Display action results and assign results based on command
                        TestResult = "New parameters set!";
                        // Runs on the UI thread after success; the fields are set only once the
                        // device has confirmed the new values.
                        ConnectionParamsDict["S1"].Value = addressQuiet.ToString();
                        ConnectionParamsDict["S4"].Value = commandQuiet.ToString();

                        //also write the key variable
                        UpdateKey();

                        //write to log
                        Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, TestResult);
                    }
                    else
                    {
                        TestResult = "An error occurred during parameter change.";
                        Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, TestResult);
                    }
                };

                bw.RunWorkerAsync();
            }
        }
        #endregion

        //call this when we want to update the connection key
        private void UpdateKey()
        {
            //get the pre-commited settings (from the script class) from the selected serial port
            string preS1 = ObvaVo.Scripts.Script.GetVariable("VLCP", "$CmdS1").ToString();
            string preS2 = ObvaVo.Scripts.Script.GetVariable("VLCP", "$CmdS2").ToString();
            string preS4 = ObvaVo.Scripts.Script.GetVariable("VLCP", "$CmdS4").ToString();
            string preS5 = ObvaVo.Scripts.Script.GetVariable("VLCP", "$CmdS5").ToString();
            // Example: 9600 baud, 8 data bits, parity 0, stop 1, S1 2000, S2 "@", S4 2000, S5
            // "+++" gives "9600-8-0-1-2000-@-2000-+++". TestUsingSerialKey parses this exact order
            // back.
            ConnectionSerialKey = "" + ((int)SelectedSerialPort.BaudRate).ToString() +
                    "-" + ((int)SelectedSerialPort.DataBits).ToString() +
                    "-" + ((int)SelectedSerialPort.Parity).ToString() +
                    "-" + ((int)SelectedSerialPort.StopBits).ToString() +
                    "-" + preS1 +
                    "-" + preS2 +
                    "-" + preS4 +
                    "-" + preS5;

            // Mirrors the generated key into SerialKey and saves it, so a later Key test can reuse
            // it.
            SerialKey = ConnectionSerialKey;

            //make sure we also save the serial key for next boot
            Settings.Default.VlcpSavedSerialKey = SerialKey;
            Settings.Default.Save();

        }
        #endregion
    }
}
