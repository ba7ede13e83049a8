/*
 * Installs firmware on the switch micro-controller from a text script. DoWork runs three steps in
 * order: ParseFile keeps the usable lines in Lines, CreateUcCommands turns their hex tokens into
 * UcCommand objects in UcCommands, and ExecuteUsbCommands replays those frames over USB. The USB
 * step reuses one send, one read and one status action for every frame. After each send it polls
 * the status action until Busy clears, then reads the micro-controller's reply. A failed connect
 * or erase throws CommandException and stops the install.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.Actions
{
    public class ActionWriteUcFirmware : ScriptAction
    {
        #region Properties
        public Actor Actor { get; protected set; }
        private string FileName { get; set; }
        #endregion

        #region Privates
        /// <summary>
        /// Filled by ParseFile and read only by CreateUcCommands.
        /// </summary>
        private List<string> Lines = new List<string>();
        private List<UcCommand> UcCommands = new List<UcCommand>();
        private List<SwitchCommand> UsbCommands = new List<SwitchCommand>();
        #endregion

        #region Methods
        public ActionWriteUcFirmware(Actor actor, string fileName, BackgroundWorker worker)
            : base(worker)
        {
            Actor = actor;
            Worker = worker;
            FileName = fileName;
        }

        public override string Description { get { return "Write the firmware for the switch Uc"; } }
        public override string Name { get { return "ActionWriteUcFirmware"; } }


        protected override void DoWork()
        {
            // A missing or unreadable file throws from the StreamReader before any USB traffic
            // starts.
            ParseFile();
            CreateUcCommands();
            ExecuteUsbCommands();
        }

        private void ParseFile()
        {            
            using (StreamReader _SR = new StreamReader(FileName))
            {
                string _line;
                while ((_line = _SR.ReadLine()) != null)
                {                    
                    // A line that contains '#' anywhere is dropped whole, not only from the '#'
                    // onward. Blank and whitespace-only lines are dropped too.
                    if (!string.IsNullOrEmpty(_line) && !string.IsNullOrWhiteSpace(_line) && !_line.Contains("#"))                    
                    {
                        Lines.Add(_line);                       
                    }
                }
            }
        }

        private void CreateUcCommands()
        {
            // These five values live outside the line loop, so one command can be assembled from
            // an SB line and a later RB line. They are cleared only once a command is built or a
            // frame is discarded.
            int _bytesToSend = 0;
            int _bytesToReceive = 0;
            int _cmdId = 0; 
            List<byte> _data = new List<byte>();
            List<byte> _answer = new List<byte>();
            foreach (string _line in Lines)
            {
                // These flags reset on every line, so a token counts as send or receive data only
                // if its own line carries the SB or RB marker before it.
                bool _send = false;
                bool _receive = false;
                string[] _bytes = _line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                bool _modified = false;
                byte _byteParsed = 0; 
                foreach (string _s in _bytes)
                {
                    switch(_s)
                    {
                        case "SB":
                            _send = true;
                            break;
                        case "RB":
                            _receive = true;
                            break;
                        default:
                            // After a marker, the first hex token is the length and the following
                            // tokens are payload. For example, SB 06 followed by the Write id, two
                            // address bytes, 02 and two data bytes gives _bytesToSend 6 and six
                            // bytes in _data.
                            if (_send == true && _bytesToSend == 0)
                                _bytesToSend = Byte.Parse(_s, System.Globalization.NumberStyles.HexNumber);
                            else if (_receive == true && _bytesToReceive == 0)
                                _bytesToReceive = Byte.Parse(_s, System.Globalization.NumberStyles.HexNumber);
                            else if (_send == true)
                            {
                                _byteParsed = Byte.Parse(_s, System.Globalization.NumberStyles.HexNumber);

                                // The first payload byte is the command id. A frame whose id
                                // equals the ack byte 0xFC is flagged and cleared below instead of
                                // becoming a command. Because the flag lasts for the rest of the
                                // line, every later token on that line is cleared as well.
                                if (_cmdId == 0)
                                {
                                    _cmdId = _byteParsed;
                                    if (_cmdId == 0xFC)
                                        _modified = true;
                                }

                                _data.Add(_byteParsed);
                            }
                            else if (_receive == true)
                                _answer.Add(Byte.Parse(_s, System.Globalization.NumberStyles.HexNumber));
                            break;
                    }

                    // This check runs after every token, so a command is built as soon as its last
                    // byte is read, not at the end of the line.
                    bool _createCommand = false;
                    if (_modified == false 
                        && _bytesToSend != 0 
                        && _cmdId != 0
                        && _data.Count() == _bytesToSend)
                    {
                        // Every id except Quit must wait for an RB length. Quit can be built from
                        // its send bytes alone.
                        if (_cmdId != (int)EUcCommandId.Quit && _bytesToReceive == 0)
                            continue;

                        // Every id except Read must also have collected exactly that many answer
                        // bytes. Continuing the example, RB 01 FC sets _bytesToReceive to 1 and
                        // _answer to one byte, so the Write is built.
                        if (_cmdId != (int)EUcCommandId.Read && _answer.Count() != _bytesToReceive)
                            continue;

                        EUcCommandId _cmd = (EUcCommandId)(byte)_cmdId;
                        switch (_cmd)
                        {
                            case EUcCommandId.Connect:
                                UcCommands.Add(new UcConnect());
                                _createCommand = true;
                                break;
                            case EUcCommandId.Erase:
                                {
                                    // Bytes 1 and 2 of the frame hold the address, directly after
                                    // the id byte.
                                    Int16 _address = ConversionHelper.ByteArrayToInt16(new byte[] { _data[1], _data[2] });
                                    UcCommands.Add(new UcErase(_address));
                                    _createCommand = true;
                                }
                                break;
                            case EUcCommandId.Write:
                                {
                                    Int16 _address = ConversionHelper.ByteArrayToInt16(new byte[] { _data[1], _data[2] });
                                    byte _byteWritten = _data[3];                        
                                    // The payload starts after the id, the two address bytes and
                                    // the count byte at index 3. In the example, _outData has two
                                    // bytes, which matches _data[3] = 2. Any mismatch rejects the
                                    // file.
                                    byte[] _outData = _data.ToArray().Part(4, _data.Count()).Cast<byte>().ToArray();                        
                                    if (_byteWritten != (byte)_outData.Count())
                                        throw new CommandException(String.Format("Corrupted file: Written date size [byte 4] is {0} but actual data size is {1}. Line: {2}", _byteWritten, _outData.Count(), _line));
                                    UcCommands.Add(new UcWrite(_address, _outData));
                                    _createCommand = true;
                                }
                                break;
                            case EUcCommandId.Quit:
                                {
                                    UcCommands.Add(new UcQuit());
                                    _createCommand = true;
                                }
                                break;
                            case EUcCommandId.Read:
                                {
                                    Int16 _address = ConversionHelper.ByteArrayToInt16(new byte[] { _data[1], _data[2] });
                                    // Byte 3 is the number of bytes to read starting at the
                                    // address.
                                    byte _count = _data[3];
                                    UcCommands.Add(new UcRead(_address, (byte)_count));
                                    _createCommand = true;
                                }
                                break;
                            case EUcCommandId.Info:
                                {
                                    UcCommands.Add(new UcGetInfo());
                                    _createCommand = true;
                                }
                                break;
                        }
                    }

                    // A built command or a discarded 0xFC frame clears all shared state, so the
                    // next SB starts a fresh frame.
                    if (_createCommand == true || _modified == true)
                    {
                        _cmdId = 0;
                        _bytesToSend = 0;
                        _data.Clear();
                        _bytesToReceive = 0;
                        _answer.Clear();
                    }
                }
            }
        }

        private void ExecuteUsbCommands()
        {            
            int _progress    = 0;
            ActionUsbEnableUcCommand _enableCmd = null;
            ActionUsbSendBytesToUc _sendCmd = null;
            ActionUsbReadBytesFromUc _readCmd = null;
            ActionUsbGetUcStatus _checkCmd = null;
            Worker.ReportProgress(_progress, "Installing switch micro-controller firmware." + Environment.NewLine);
            // These four actions are created once and reused for every frame. The code calls
            // Compile again after each SetData or Count change, before Execute.
            _enableCmd = new ActionUsbEnableUcCommand(Actor.Product, true);
            _sendCmd = new ActionUsbSendBytesToUc(Actor.Product,null);
            _readCmd = new ActionUsbReadBytesFromUc(Actor.Product,0); 
            _checkCmd = new ActionUsbGetUcStatus(Actor.Product);
            // The status check is compiled once and then executed repeatedly in the busy loops
            // below. Uc command mode is enabled before any frame is sent.
            _checkCmd.Compile();
            _enableCmd.Compile();
            _enableCmd.Execute();  
            int _cmdCnt = 0;
            foreach (UcCommand _cmd in UcCommands)
            {                
                 // Only Connect, Quit, Erase and Write have a case here. Read and Info entries
                 // built from the file are not sent; they only advance progress.
                 switch((EUcCommandId)_cmd.Id)
                 {
                    case EUcCommandId.Connect:
                    {
                        _sendCmd.SetData(_cmd.BytesToSend);
                        _sendCmd.Compile();
                        _sendCmd.Execute();
                        Worker.ReportLog("Micro Firmware", LogEntryStatus.Ok, "CONNECT: {0}", _sendCmd.TxtLog);
                        // Waits, with no timeout, until the status action no longer reports Busy.
                        do
                        {
                            _checkCmd.Execute();
                            if (Actor.Product.Mvm.Logger.ShowAdvancedLogging)
                                Worker.ReportLog("Micro Firmware", LogEntryStatus.Ok, "BUSY: {0}", _checkCmd.TxtLog);
                        } while (_checkCmd.Busy);
                        //Step1: wait for Busy = 0. 

                        //Step2: readBuffer & Check ACK
                        bool _success = false;
                        // Success needs an ack byte followed by an empty read, meaning the ack was
                        // the last byte and nothing more is waiting. Any later non-ack byte clears
                        // _receivedAck again.
                        bool _receivedAck = false;
                        _readCmd.Count = 1;
                        _readCmd.Compile(); 
                        DateTime _startMoment = System.DateTime.Now;
                        DateTime _endMoment = System.DateTime.Now;
                        // TimeSpan.Seconds is the seconds component, not the total, so the loop
                        // gives up once about 10 seconds have passed.
                        while (!_success && ((_endMoment - _startMoment).Seconds < 10))
                        {
                            _readCmd.Execute();
                            if (Actor.Product.Mvm.Logger.ShowAdvancedLogging)
                                Worker.ReportLog("Micro Firmware", LogEntryStatus.Ok, "READ_WAIT: {0}", _readCmd.TxtLog);
                            if(_readCmd.DataInput.Count() == 0)
                            {
                                if(_receivedAck)
                                    _success = true;
                                else
                                    Thread.Sleep(10);                            
                            }
                            else
                            {
                                Worker.ReportLog("Micro Firmware", LogEntryStatus.Ok, "Data Input (expecting 0xFC): {0}", _readCmd.DataInput[0].ToString("X2"));
                                _receivedAck = (_readCmd.DataInput[0] == (byte)UcCommand.AckId);                            
                            }
                            _endMoment = System.DateTime.Now; 
                        }

                        if (!_success)
                        {
                            Worker.ReportProgress(_progress, "Unable to connect to the micro-controller");
                            // This throw ends the whole install, so no frame after Connect is
                            // sent.
                            throw new CommandException("Unable to connect to the Uc");
                        }
                    }                    
                    break;
                    case EUcCommandId.Quit:
                    {
                        _sendCmd.SetData(_cmd.BytesToSend);
                        // This longer wait stays set on the shared send action for every frame
                        // sent after Quit.
                        _sendCmd.WaitOverride = 1000;
                        _sendCmd.Compile();

                        // MessageBox.Show blocks this worker thread until the user clicks OK. A
                        // fixed 5 second pause follows.
                        MessageBox.Show("This will shutdown the touchscreen embedded on the switch. Press OK to continue", "MagUI");
                        Thread.Sleep(5000);

                        // Any exception from sending Quit is discarded, so the install moves on to
                        // the restart prompt whether or not the send succeeded.
                        try
                        {
                            _sendCmd.Execute();
                            Worker.ReportLog("Micro Firmware", LogEntryStatus.Ok, "QUIT: {0}", _sendCmd.TxtLog);
                        }
                        catch (Exception) { }

                        MessageBox.Show("Restart the switch and press OK to continue", "MagUI");
                        Thread.Sleep(5000);
                    }
                    break;
                    case EUcCommandId.Erase:
                    {
                        _sendCmd.SetData(_cmd.BytesToSend);
                        _sendCmd.Compile();
                        _sendCmd.Execute();
                        if (Actor.Product.Mvm.Logger.ShowAdvancedLogging)
                            Worker.ReportLog("Micro Firmware", LogEntryStatus.Ok, "ERASE: {0}", _sendCmd.TxtLog);
                        do
                        {
                            _checkCmd.Execute();
                            if (Actor.Product.Mvm.Logger.ShowAdvancedLogging)
                                Worker.ReportLog("Micro Firmware", LogEntryStatus.Ok, "STATUS: {0}", _checkCmd.TxtLog);
                        } while (_checkCmd.Busy);

                        bool _success = false;
                        _readCmd.Count = 1;
                        _readCmd.Compile();
                        DateTime _startMoment = System.DateTime.Now;
                        DateTime _endMoment = System.DateTime.Now;
                        // Unlike Connect, Erase succeeds on the first non-empty read that holds
                        // the ack byte. Any other byte keeps the loop reading until the 10 second
                        // limit.
                        while (!_success && ((_endMoment - _startMoment).Seconds < 10))
                        {
                            _readCmd.Execute();
                            if (Actor.Product.Mvm.Logger.ShowAdvancedLogging)
                                Worker.ReportLog("Micro Firmware", LogEntryStatus.Ok, "READ_WAIT: {0}", _readCmd.TxtLog);
                            if (_readCmd.DataInput.Count() == 0)
                                Thread.Sleep(10);                                                        
                            else
                                _success = (_readCmd.DataInput[0] == (byte)UcCommand.AckId);
                            _endMoment = System.DateTime.Now;
                        }

                        if (!_success)
                        {
                            Worker.ReportProgress(_progress, string.Format("An error occured during the micro-controller update {0}.", _cmd.ToString()));
                            throw new CommandException("Unable to erase the Uc");
                        }
                    }
                    break;
                    case EUcCommandId.Write:
                    {
                        // A Write is resent in full, including data and read-back, until the
                        // read-back matches. There is no limit on the number of attempts.
                        bool _retry = true;
                        while(_retry)
                        {
                            _retry = false;

                            Worker.ReportProgress(_progress);
                            //I - Transmit data = CMD + ADDRESS + NUMBER_OF_BYTE_SUPPLIED + DATA
                            UcWrite _write = (UcWrite)_cmd;
                            int _ind = 0;
                            int _bytesToTransmit = _cmd.BytesToSend.Count();
                            // Sends the frame in blocks of at most 32 bytes and waits for Busy to
                            // clear after each one. A 44-byte frame goes out as bytes 0 to 31,
                            // then 32 to 43.
                            while (_bytesToTransmit > 0)
                            {
                                //32 bytes per hid command
                                int _maxByteToTransmitInBlock = Math.Min(32, (int)_bytesToTransmit);
                                byte[] _bytes = _cmd.BytesToSend.Part(_ind, _ind + _maxByteToTransmitInBlock).Cast<byte>().ToArray();
                                _sendCmd.SetData(_bytes);
                                _sendCmd.Compile();
                                _sendCmd.Execute();
                                if (Actor.Product.Mvm.Logger.ShowAdvancedLogging)
                                    Worker.ReportLog("Micro Firmware", LogEntryStatus.Ok, "WRITE: {0}", _sendCmd.TxtLog);
                                do
                                {
                                    _checkCmd.Execute();
                                    if (Actor.Product.Mvm.Logger.ShowAdvancedLogging)
                                        Worker.ReportLog("Micro Firmware", LogEntryStatus.Ok, "STATUS: {0}", _checkCmd.TxtLog);
                                } while (_checkCmd.Busy);

                                _bytesToTransmit -= _maxByteToTransmitInBlock;
                                _ind += _maxByteToTransmitInBlock;
                            }

                            //II - Get ACK
                            bool _busy = false;
                            // _busy turns true only when the ack byte is read. After 5 seconds
                            // without it the loop stops, but the read-back below still runs, so a
                            // missing ack alone causes no retry.
                            _readCmd.Count = 1;
                            _readCmd.Compile();
                            DateTime _startMoment = System.DateTime.Now;
                            DateTime _endMoment = System.DateTime.Now;

                            while (!_busy)
                            {
                                if ((_endMoment - _startMoment).Seconds >= 5)
                                    break;

                                _readCmd.Execute();                                
                                if (Actor.Product.Mvm.Logger.ShowAdvancedLogging)
                                    Worker.ReportLog("Micro Firmware", LogEntryStatus.Ok, "READ_WAIT: {0}", _readCmd.TxtLog);
                                if (_readCmd.DataInput.Count() == 0)
                                {
                                    Thread.Sleep(10);
                                }
                                else
                                    _busy = (_readCmd.DataInput[0] == (byte)UcCommand.AckId);
                                _endMoment = System.DateTime.Now;
                            }

                            //III - Read back data
                            UcRead _read = new UcRead(_write.Address, _write.Count);
                            // Reads back the same address and length that were just written,
                            // sending the UcRead frame through the shared send action.
                            _sendCmd.SetData(_read.BytesToSend);
                            _sendCmd.Compile();
                            _sendCmd.Execute();
                            if (Actor.Product.Mvm.Logger.ShowAdvancedLogging)
                                Worker.ReportLog("Micro Firmware", LogEntryStatus.Ok, "READ: {0}", _sendCmd.TxtLog);
                            do
                            {
                                _checkCmd.Execute();
                                if (Actor.Product.Mvm.Logger.ShowAdvancedLogging)
                                    Worker.ReportLog("Micro Firmware", LogEntryStatus.Ok, "STATUS: {0}", _checkCmd.TxtLog);
                            } while (_checkCmd.Busy);

                            List<byte> _recvData = new List<byte>();
                            // Requests up to 32 bytes per read and appends them until the total
                            // equals AnswerCount. If it still hasn't matched after more than 5
                            // seconds, _retry is set and the write starts over.
                            _readCmd.Count = 32;
                            _readCmd.Compile();
                            _startMoment = System.DateTime.Now;
                            while (_recvData.Count() != _read.AnswerCount)
                            {
                                if ((System.DateTime.Now - _startMoment).Seconds > 5)
                                {
                                    Worker.ReportProgress(_progress);
                                    _retry = true;
                                    break;
                                }
                                _readCmd.Execute();
                                if (Actor.Product.Mvm.Logger.ShowAdvancedLogging)
                                    Worker.ReportLog("Micro Firmware", LogEntryStatus.Ok, "READ: {0}", _readCmd.TxtLog);
                                _recvData.AddRange(_readCmd.DataInput);
                            }

                            if (_retry == false)
                            {
                                bool _valid = true;
                                // Compares each read-back byte with the written payload. The first
                                // mismatch triggers another full attempt.
                                for (int _count = 0; _count < _read.AnswerCount; _count++)
                                {
                                    if (_write.Data[_count] != _recvData[_count])
                                    {
                                        Worker.ReportProgress(_progress, "Warning: retry");
                                        _valid = false;
                                        break;
                                    }
                                }

                                if (_valid == false)
                                {
                                    _retry = true;
                                }
                            }

                        }                        
                    }
                    break;
                 }
                                   
                // Progress is computed before _cmdCnt increments. With four frames the reports are
                // 0, 25, 50 and 75, and the final 100 comes after the loop.
                _progress = (int)((double)_cmdCnt / (double)UcCommands.Count() * 100.0f);
                _cmdCnt++;
                Worker.ReportProgress(_progress);
            }

            // Reached only when every frame has been handled; any throw above skips this message.
            Worker.ReportProgress(100, Environment.NewLine + "Switch micro-controller firmware successfully installed");
        }
        #endregion
    }   
}
