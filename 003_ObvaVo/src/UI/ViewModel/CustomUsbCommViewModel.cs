/*
 * Backs a diagnostic panel that sends hand-entered frames to the current product's HID device and
 * shows the replies. SendUsbReport turns space-separated hex into a length-prefixed, checksummed
 * frame, sends it once and shows the reply as hex. SendVlcpReport and SendSwitchReport, like the
 * public Write and Read pair, wrap ASCII text in a header carrying a write ID and send it. They
 * then poll with a read ID, joining text chunks while the reply's continuation byte is 1. The
 * numeric wait time is set through IDataErrorInfo: validating its text parses the value, stores it
 * and saves it to application settings. SelectionValid tracks CurrentProduct on the main view
 * model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;


namespace ObvaVo.UI.ViewModel
{
    public class CustomUsbCommViewModel : BasicViewModel, System.ComponentModel.IDataErrorInfo
    {
        #region Private fields

        // Commands
        private RelayCommand _SendUsbReport;
        /// <summary>
        /// Each command field is filled on the first read of its property, so all bindings share
        /// one RelayCommand per view model.
        /// </summary>
        private RelayCommand _SendVlcpReport;
        private RelayCommand _SendSwitchReport;

        #endregion

        #region Properties

        public ObvaVo.SydaLix.ViewModel.ValvalinViewModel Mvm { get; protected set; }

        private bool _SelectionValid { get; set; }
        public bool SelectionValid
        {
            get { return _SelectionValid; }
            set { _SelectionValid = value; NotifyPropertyChanged("SelectionValid"); }
        }

        #endregion

        #region Constructor

        public CustomUsbCommViewModel(ObvaVo.SydaLix.ViewModel.ValvalinViewModel mvm)
        {
            this.Mvm = mvm;

            // Updated only when CurrentProduct changes, so SelectionValid stays false if a product
            // is already selected when this view model is built.
            this.Mvm.PropertyChanged += (s, arg) =>
            {
                if (arg.PropertyName == "CurrentProduct")
                {
                    this.SelectionValid = (this.Mvm.CurrentProduct != null);
                }
            };


            // Only the text form is loaded here. The numeric UsbReportWaitTime stays 0 until
            // validation of this text copies the parsed value across.
            this.UsbReportWaitTimeText = ObvaVo.Properties.Settings.Default.UsbInputOutputWaitTime.ToString();
            // "00" is a one-byte hex payload, so the text part of SendUsbReport's CanExecute
            // passes from the start.
            this.UsbReportOutputData = "00";
            this.VlcpReportOutputData = "";
            this.SwitchReportOutputData = "";

            this.AddVlcpAutoCR = false;
            // Switch frames get a trailing carriage return by default; VLCP frames do not.
            this.AddSwitchAutoCR = true;
        }
        #endregion

        #region Get parameters from UI

        #region UI Controls

        private string _UsbReportOutputData { get; set; }
        public string UsbReportOutputData
        {
            get { return this._UsbReportOutputData; }
            set
            {
                this._UsbReportOutputData = value;
                this.NotifyPropertyChanged("UsbReportOutputData");
            }
        }
        /// <summary>
        /// Checks only that text is present; hex syntax is checked when SendUsbReport parses it.
        /// </summary>
        public string Validate_UsbReportOutputData()
        {
            if (this.UsbReportOutputData == null || this.UsbReportOutputData.Count() == 0)
            {
                return "Output data is empty";
            }
            
            return null;
        }

        private string _UsbReportInputData { get; set; }
        public string UsbReportInputData
        {
            // Null is replaced by an empty string on first read, so bindings never receive null.
            get { if (this._UsbReportInputData == null) { this._UsbReportInputData = ""; } return this._UsbReportInputData; }
            set
            {
                this._UsbReportInputData = value;
                this.NotifyPropertyChanged("UsbReportInputData");
            }
        }


        private int _UsbReportWaitTime { get; set; }
        /// <summary>
        /// The setter saves every assignment to application settings, including the 40000 fallback
        /// that the VLCP and switch commands write when the value is 0.
        /// </summary>
        private int UsbReportWaitTime
        {
            get { return this._UsbReportWaitTime; }
            set
            {
                this._UsbReportWaitTime = value;
                /* Save value */
                ObvaVo.Properties.Settings.Default.UsbInputOutputWaitTime = value;
                ObvaVo.Properties.Settings.Default.Save();
            }
        }
        private string Validate_UsbReportWaitTime()
        {
            // Any value below 1000 fails, including 0, the value before the text has been parsed.
            if (this.UsbReportWaitTime < 1000)
            {
                return "Usb wait time must be a positive integer bigger than 1000ms (1 sec)";
            }
            else
            {
                return null;
            }
        }

        private string _UsbReportWaitTimeText { get; set; }
        public string UsbReportWaitTimeText
        {
            get { return this._UsbReportWaitTimeText; }
            set
            {
                this._UsbReportWaitTimeText = value;
                this.NotifyPropertyChanged("UsbReportWaitTimeText");
            }
        }
        private string Validate_UsbReportWaitTimeText()
        {
            int i;
            // TryParse accepts signed values, so "-5" parses here and then fails the 1000 ms rule
            // rather than this message.
            if (!int.TryParse(this.UsbReportWaitTimeText, out i))
            {
                return "Invalid Usb wait time (must be an integer between 0 and 2.147.483.647)";
            }
            else
            {
                // Validation has a side effect: a parsed value is stored and saved before the
                // range check. For "500", 500 is saved and the 1000 ms message is returned. For
                // "abc", the stored value is left untouched.
                this.UsbReportWaitTime = i;
                return this["UsbReportWaitTime"];

            }
        }

        #endregion UI Controls

        #region VLCP

        private string _VlcpReportOutputData { get; set; }
        public string VlcpReportOutputData
        {
            get { return this._VlcpReportOutputData; }
            set
            {
                this._VlcpReportOutputData = value;
                this.NotifyPropertyChanged("VlcpReportOutputData");
            }
        }

        private string _VlcpReportInputData { get; set; }
        public string VlcpReportInputData
        {
            get { return this._VlcpReportInputData; }
            set
            {
                this._VlcpReportInputData = value;
                this.NotifyPropertyChanged("VlcpReportInputData");
            }
        }

        #endregion

        #region Switch Mode Commands

        private string _SwitchReportOutputData { get; set; }
        public string SwitchReportOutputData
        {
            get { return this._SwitchReportOutputData; }
            set
            {
                this._SwitchReportOutputData = value;
                this.NotifyPropertyChanged("SwitchReportOutputData");
            }
        }

        private string _SwitchReportInputData { get; set; }
        public string SwitchReportInputData
        {
            get { return this._SwitchReportInputData; }
            set
            {
                this._SwitchReportInputData = value;
                this.NotifyPropertyChanged("SwitchReportInputData");
                // SwitchReportInputDataArray is computed from this text, so its change is raised
                // as well.
                this.NotifyPropertyChanged("SwitchReportInputDataArray");

            }
        }

        public string[] SwitchReportInputDataArray 
        {
            get
            {
                if (this._SwitchReportInputData != null && this._SwitchReportInputData.Count() > 0)
                {
                    // Splits on commas and every line-break form and drops empty pieces, so
                    // "A,B\r\n\r\nC" gives A, B and C. Pieces are not trimmed, so "A, B" gives "A"
                    // and " B".
                    string[] split = this._SwitchReportInputData.Split(new string[] { "," , "\r\n","\r","\n"}, StringSplitOptions.RemoveEmptyEntries);
                    
                    return split.ToArray();
                }

                // Null or empty text gives an empty array rather than null.
                return (new List<string>()).ToArray();
            }
        }
        #endregion

        #endregion

        #region Commands

        #region USB Report
        public ICommand SendUsbReport
        {
            get
            {
                return this._SendUsbReport ??
                    (this._SendUsbReport = new RelayCommand(param =>
                    {
                        // Checked when the command runs, because the CanExecute below never looks
                        // at the product.
                        if (this.Mvm.CurrentProduct == null)
                        {
                            this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Error, "USB Device disconnected");
                            return;
                        }

                        #region Prepare command
                        // Frame layout is a length byte, one byte per hex token, then a checksum.
                        // For "12 B3" the split has 2 tokens, giving a 4-byte array with cmd[0] =
                        // 4, cmd[1] = 0x12 and cmd[2] = 0xB3.
                        string[] split = this.UsbReportOutputData.Split(' ');
                        byte[] cmd = new byte[split.Count() + 2];
                        // The length counts the whole frame, including this byte and the checksum
                        // slot.
                        cmd[0] = (byte)cmd.Count(); // length

                        try
                        {
                            int j = 1;
                            // A token that is not hex, or is above FF, makes Convert.ToByte throw,
                            // which logs a warning and returns before anything is sent.
                            foreach (var item in split)
                            {
                                cmd[j] = Convert.ToByte(item, 16);
                                j++;
                            }
                        }
                        catch (Exception exc)
                        {
                            this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Warning, "Parsing error occured: {0}", exc.Message );
                            this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus. Warning, "Some data could not be converted in byte. Make sure the output data is in the format '12 B3 FF 5D...'");
                            return;
                        }

                        // Update checksum
                        cmd[cmd.Count() - 1] = Checksum.CalculateChecksum(new List<byte>(cmd));
                        #endregion

                        string rlog = "";
                        try
                        {
                            // Send request
                            HidCommand hc = new HidCommand(this.Mvm.CurrentProduct.Hid, cmd, 0, this.UsbReportWaitTime);
                            hc.Compile();
                            hc.Execute();

                            byte[] receivedData = hc.Input.ToArray();
                            rlog = hc.TxtLog;

                            // The first received byte is passed as the count argument, so the hex
                            // shown follows the reply's own leading byte rather than the whole
                            // buffer.
                            this.UsbReportInputData = ConversionHelper.BytesArrayToString(receivedData.ToArray(), 0, receivedData[0], " ");



                        }
                        catch (Exception exc)
                        {
                            this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Error, "An USB error occured: {0}", exc.Message);
                        }

                        // Runs after both success and failure; after a failure rlog is still
                        // empty.
                        this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Ok, rlog);
                    }, param =>
                        {
                            // Also requires the stored wait time to be at least 1000, so the
                            // command stays disabled until the wait-time text has validated to a
                            // large enough number.
                            return (this.UsbReportOutputData != null && this.UsbReportOutputData.Count() > 0 && this.UsbReportWaitTime >= 1000);
                        }));
            }
        }

        #endregion

        #region VLCP Report

        private bool _AddVlcpAutoCR { get; set; }
        public bool AddVlcpAutoCR
        {
            get { return this._AddVlcpAutoCR; }
            set { this._AddVlcpAutoCR = value; this.NotifyPropertyChanged("AddVlcpAutoCR"); }
        }

        private bool _AddSwitchAutoCR { get; set; }
        public bool AddSwitchAutoCR
        {
            get { return this._AddSwitchAutoCR; }
            set { this._AddSwitchAutoCR = value; this.NotifyPropertyChanged("AddSwitchAutoCR"); }
        }

        /// <summary>
        /// Sends ASCII text with the given write ID and logs the exchange, without reading a reply
        /// payload. Device errors are logged and swallowed, but a missing product throws to the
        /// caller.
        /// </summary>
        public void Write(string data, byte writeId)
        {
            #region Check status and conditions
            if (this.Mvm.CurrentProduct == null)
            {
                throw new ArgumentNullException("USB Device disconnected");
            }

            #endregion

            #region Process Data

            // "<CR>" in the text is expanded to a carriage return before encoding.
            string toWrite = data.Replace("<CR>", "\r");
            List<byte> cmd = new List<byte>();

            // The buffer is sized by character count, one byte per character.
            byte[] txtData = new byte[toWrite.Count()];
            ConversionHelper.StringAsciiToBytesArray(toWrite, ref txtData);
            cmd.AddRange(txtData);
            // Follows AddVlcpAutoCR whatever writeId is passed.
            if (this.AddVlcpAutoCR)
            {
                cmd.Add(0x0D);
            }

            // The header is built by inserting at the front in reverse order. For "AB" without CR:
            // [A,B] becomes [2,A,B], then [id,0,0,2,A,B], then [8,id,0,0,2,A,B]. The +2 covers the
            // leading byte itself and the checksum appended next, so the first byte equals the
            // final frame length.
            cmd.Insert(0, (byte)cmd.Count());
            cmd.InsertRange(0, new byte[] { writeId, 0x00, 0x00 });
            cmd.Insert(0, (byte)(cmd.Count() + 2));


            cmd.Add(ObvaVo.Checksum.CalculateChecksum(cmd));
            #endregion

            #region Send command
            string rlog = "";

            try
            {
                // Uses a fixed 3000 here rather than the user's wait time.
                HidCommand hc = new HidCommand(this.Mvm.CurrentProduct.Hid, cmd.ToArray(), 0, 3000);
                hc.Compile();
                hc.Execute();

                byte[] receivedData = hc.Input.ToArray();
                rlog = hc.TxtLog;

                this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Ok, rlog);

                // Byte 4 of the reply is read as a status code. Any nonzero value is thrown and
                // then caught just below, so it only appears in the log.
                if (receivedData[4] != 0)
                {
                    throw new InvalidOperationException(string.Format("The usb return message says there is an error (ID: {0})", receivedData[4]));
                }


            }
            catch (Exception exc)
            {
                this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Error, "An USB error occured: {0}", exc.Message);
                return;
            }
            #endregion
        }

        /// <summary>
        /// Polls the device with the given read ID and returns the joined ASCII payload. Unlike
        /// Write, it does not catch HID or status errors, so they reach the caller.
        /// </summary>
        public string Read(byte readId)
        {
            #region Check status and conditions
            if (this.Mvm.CurrentProduct == null)
            {
                throw new ArgumentNullException("USB Device disconnected");
            }

            #endregion

            #region Prepare Command

            // Fixed read frame: length 6, the read ID and three zero bytes, with the checksum
            // added next to make six bytes.
            byte[] read = new byte[] { 6, readId, 0x00, 0x00, 0x00 };
            var cmd = new List<byte>();
            cmd.AddRange(read);
            cmd.Add(Checksum.CalculateChecksum(cmd));

            #endregion

            #region Send command
            string log = "";
            bool continue_ = true;
            string response = "";

            while (continue_)
            {
                // Every poll, the first included, is preceded by a 110 ms pause on the calling
                // thread.
                System.Threading.Thread.Sleep(110);

                HidCommand hc = new HidCommand(this.Mvm.CurrentProduct.Hid, cmd.ToArray(), 0, 3000);
                hc.Compile();
                hc.Execute();

                byte[] receivedData = hc.Input.ToArray();
                log = hc.TxtLog;
                this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Ok, log);

                // Status 0x0A ends the read with an empty string, which also drops any text
                // gathered in earlier passes of the loop.
                if (receivedData[4] == 0x0A)
                {
                    if (this.Mvm.Logger.ShowAdvancedLogging)
                    {
                        this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Ok, "No data. (ID: {0})", receivedData[4].ToString("X2"));
                    }
                    return ("");
                }
                else if (receivedData[4] != 0)
                {
                    throw new InvalidOperationException(string.Format("The usb return message says there is an error (ID: 0x{0})", receivedData[4].ToString("X2")));
                }

                // A value of 1 in byte 5 means another chunk follows; any other value ends the
                // loop after this chunk is appended.
                continue_ = (receivedData[5] == 1);


                // The payload starts after the 6 header bytes and leaves out the last byte. With
                // Input[0] = 10, the range covers indexes 6 to 8, which is 3 bytes.
                var rcvData = hc.Input.GetRange(6, hc.Input[0] - 7);

                response += ConversionHelper.BytesArrayToStringAscii(rcvData.ToArray());
            }

            return response;
            #endregion
        }

        /// <summary>
        /// Does the same exchange as Write with ID 0x0B followed by Read with 0x1B, but inline. It
        /// uses the user's wait time, stores the text in VlcpReportInputData and can always
        /// execute.
        /// </summary>
        public ICommand SendVlcpReport
        {
            get
            {
                return this._SendVlcpReport ??
                    (this._SendVlcpReport = new RelayCommand(param =>
                    {
                        #region Check status and conditions
                        if(this.Mvm.CurrentProduct == null)
                        {
                            this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Warning, "USB Device disconnected");
                            return;
                        }

                        #endregion

                        #region Prepare command
                        // Framing matches Write. An empty entry still sends a header-only frame,
                        // or a lone carriage return when AddVlcpAutoCR is set.
                        string toWrite = this.VlcpReportOutputData.Replace("<CR>", "\r");
                        List<byte> newCmd = new List<byte>();
                        byte[] txtData = new byte[toWrite.Count()];
                        ConversionHelper.StringAsciiToBytesArray(toWrite, ref txtData);
                        newCmd.AddRange(txtData);
                        if (this.AddVlcpAutoCR)
                        {
                            newCmd.Add(0x0D);
                        }

                        newCmd.Insert(0, (byte)newCmd.Count());
                        newCmd.InsertRange(0, new byte[] { 0x0B, 0x00, 0x00 });
                        newCmd.Insert(0, (byte)(newCmd.Count() + 2));

                        newCmd.Add(ObvaVo.Checksum.CalculateChecksum(newCmd));
                        #endregion

                        #region Send command
                        string rlog = "";

                        try
                        {
                            // A stored 0 becomes 40000, and the setter also saves it to settings,
                            // so the next view model built loads 40000 into the text.
                            if (this.UsbReportWaitTime == 0)
                            {
                                this.UsbReportWaitTime = 40000;
                            }
                            HidCommand hc = new HidCommand(this.Mvm.CurrentProduct.Hid, newCmd.ToArray(), 0, this.UsbReportWaitTime);
                            hc.Compile();
                            hc.Execute();

                            byte[] receivedData = hc.Input.ToArray();
                            rlog = hc.TxtLog;

                            this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Ok, rlog);

                            if (receivedData[4] != 0)
                            {
                                throw new InvalidOperationException(string.Format("The usb return message says there is an error (ID: 0x{0})", receivedData[4].ToString("X2")));
                            }
                        }
                        catch (Exception exc)
                        {
                            this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Error, "An USB error occured: {0}", exc.Message);
                            return;
                        }
                        #endregion

                        // The same list is reused for the read frame, so it is emptied first.
                        newCmd.Clear();

                        // If ask
                        if(this.VlcpReportOutputData.Contains("!I22"))
                        {
                            // When the text contains "!I22", the read is delayed 2.5 s, blocking
                            // the calling thread.
                            this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Ok, "I22 detected, waiting 2.5 seconds for result");
                            System.Threading.Thread.Sleep(2500);
                        }

                        // Read
                        byte[] read = new byte[] { 6, 0x1B, 0x00, 0x00, 0x00 };
                        newCmd.AddRange(read);
                        newCmd.Add(Checksum.CalculateChecksum(newCmd));

                        string response = "";
                        #region Parse data
                        try
                        {
                            bool continue_ = true;

                            while (continue_)
                            {
                                #region Receive data
                                // Polls 100 ms apart here, against 110 ms in Read and 10 ms in the
                                // switch command.
                                System.Threading.Thread.Sleep(100);
                                HidCommand hc = new HidCommand(this.Mvm.CurrentProduct.Hid, newCmd.ToArray(), 0, this.UsbReportWaitTime);
                                hc.Compile();
                                hc.Execute();
                                byte[] receivedData = hc.Input.ToArray();
                                rlog = hc.TxtLog;
                                this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Ok, rlog);

                                if (receivedData[4] == 0x0A)
                                {
                                    if (this.Mvm.Logger.ShowAdvancedLogging)
                                    {
                                        this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Ok, "No data. (ID: {0})", receivedData[4].ToString("X2"));
                                    }
                                    // A no-data status leaves VlcpReportInputData at its previous
                                    // value, since this return skips the assignment below.
                                    return;
                                }
                                else if (receivedData[4] != 0)
                                {
                                    throw new InvalidOperationException(string.Format("The usb return message says there is an error (ID: 0x{0})", receivedData[4].ToString("X2")));
                                }

                                continue_ = (receivedData[5] == 1);
                                #endregion
                                var rcvData = hc.Input.GetRange(6, hc.Input[0] - 7);

                                response += ConversionHelper.BytesArrayToStringAscii(rcvData.ToArray());
                            }
                            // Assigned only after the last chunk, so the view receives the whole
                            // reply at once.
                            this.VlcpReportInputData = response;
                        }
                        catch (Exception exc)
                        {
                            this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Error, "An USB error occured: {0}", exc.Message);
                        }
                        #endregion
                    }, param =>
                        {
                            return (true);
                        }));
            }
        }


        #endregion

        #region Switch Commands

        /// <summary>
        /// Follows the SendVlcpReport pattern with write ID 0x2B, read ID 0x3B, AddSwitchAutoCR, no
        /// delay after sending and a 10 ms poll gap. The reply goes to SwitchReportInputData, which
        /// also refreshes SwitchReportInputDataArray.
        /// </summary>
        public ICommand SendSwitchReport
        {
            get
            {
                return this._SendSwitchReport ??
                    (this._SendSwitchReport = new RelayCommand(param =>
                    {
                        #region Check status and conditions
                        if (this.Mvm.CurrentProduct == null)
                        {
                            this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Warning, "USB Device disconnected");
                            return;
                        }

                        #endregion

                        #region Send command
                        string rlog = "";

                        #region Prepare command
                        string toWrite = this.SwitchReportOutputData.Replace("<CR>", "\r");
                        List<byte> newCmd = new List<byte>();
                        byte[] txtData = new byte[toWrite.Count()];
                        ConversionHelper.StringAsciiToBytesArray(toWrite, ref txtData);
                        newCmd.AddRange(txtData);
                        if (this.AddSwitchAutoCR)
                        {
                            newCmd.Add(0x0D);
                        }

                        newCmd.Insert(0, (byte)newCmd.Count());
                        newCmd.InsertRange(0, new byte[] { 0x2B, 0x00, 0x00 });
                        newCmd.Insert(0, (byte)(newCmd.Count() + 2));


                        newCmd.Add(ObvaVo.Checksum.CalculateChecksum(newCmd));
                        #endregion
                        try
                        {
                            if (this.UsbReportWaitTime == 0)
                            {
                                this.UsbReportWaitTime = 40000;
                            }
                            HidCommand hc = new HidCommand(this.Mvm.CurrentProduct.Hid, newCmd.ToArray(), 0, this.UsbReportWaitTime);
                            hc.Compile();
                            hc.Execute();

                            byte[] receivedData = hc.Input.ToArray();
                            rlog = hc.TxtLog;

                            this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Ok, rlog);

                            if (receivedData[4] != 0)
                            {
                                throw new InvalidOperationException(string.Format("The usb return message says there is an error (ID: 0x{0})", receivedData[4].ToString("X2")));
                            }


                        }
                        catch (Exception exc)
                        {
                            this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Error, "An USB error occured: {0}", exc.Message);
                            return;
                        }
                        #endregion

                        newCmd.Clear();

                        // Read
                        byte[] read = new byte[] { 6, 0x3B, 0x00, 0x00, 0x00 };
                        newCmd.AddRange(read);
                        newCmd.Add(Checksum.CalculateChecksum(newCmd));

                        string response = "";
                        #region Parse data
                        try
                        {
                            bool continue_ = true;

                            while (continue_)
                            {

                                #region Receive data
                                System.Threading.Thread.Sleep(10);
                                HidCommand hc = new HidCommand(this.Mvm.CurrentProduct.Hid, newCmd.ToArray(), 0, this.UsbReportWaitTime);
                                hc.Compile();
                                hc.Execute();
                                byte[] receivedData = hc.Input.ToArray();
                                rlog = hc.TxtLog;
                                this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Ok, rlog);

                                if (receivedData[4] == 0x0A)
                                {
                                    if (this.Mvm.Logger.ShowAdvancedLogging)
                                    {
                                        this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Ok, "No data. (ID: {0})", receivedData[4].ToString("X2"));
                                    }
                                    // On no data, the previous switch reply stays shown.
                                    return;
                                }
                                else if (receivedData[4] != 0)
                                {
                                    throw new InvalidOperationException(string.Format("The usb return message says there is an error (ID: 0x{0})", receivedData[4].ToString("X2")));
                                }

                                continue_ = (receivedData[5] == 1);
                                #endregion
                                var rcvData = hc.Input.GetRange(6, hc.Input[0] - 7);

                                response += ConversionHelper.BytesArrayToStringAscii(rcvData.ToArray());
                            }
                            this.SwitchReportInputData = response;
                        }
                        catch (Exception exc)
                        {
                            this.Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Error, "An USB error occured: {0}", exc.Message);
                        }
                        #endregion
                    }, param =>
                    {
                        return (true);
                    }));
            }
        }


        #endregion



        #endregion

        #region DataError

        /// <summary>
        /// The object-level error is always null; errors are reported per property through the
        /// indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// WPF binding calls this with a property name. Only three names are checked, and any other
        /// returns null. Reading "UsbReportWaitTimeText" stores and saves the parsed wait time as a
        /// side effect.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string result = null;
                switch (name)
                {
                    case "UsbReportWaitTime":
                        result = this.Validate_UsbReportWaitTime();
                        break;

                    case "UsbReportWaitTimeText":
                        result = this.Validate_UsbReportWaitTimeText();
                        break;

                    case "UsbReportOutputData":
                        result = this.Validate_UsbReportOutputData();
                        break;

                    default:
                        break;
                }
                return result;
            }
        }
        #endregion
    }
}
