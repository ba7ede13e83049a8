/*
 * Wraps one System.IO.Ports.SerialPort behind the ICommPort interface, so the program can open,
 * close, read and write it and bind its settings in the UI. Setting properties pass straight
 * through to the port, casting EBaudRate and EDataBits to and from their integer values. Listening
 * is tracked apart from being open: StartListen and StopListen set IsListening and attach or
 * detach the received-data handler, and Open and Close re-attach or detach it so listening
 * survives a close and reopen. Errors from reads and from the port commands are written to
 * Mvm.Logger.
 */
using System;
using System.Windows;
using System.IO;
using System.Threading;
using System.Windows.Input;
using System.IO.Ports;
using System.Windows.Controls;
using ObvaVo.SydaLix.ViewModel;
namespace ObvaVo.UI.ViewModel
{
    public class SerialPortViewModel : BasicViewModel, ICommPort
    {
        private ValvalinViewModel Mvm { get; set; }

        SerialPort Port { get; set; }
        public bool IsEthernet
        {
            get { return false; }
        }
        private bool _IsListening { get; set; }
        public bool IsListening
        {
            get { return _IsListening; }
            set
            {
                _IsListening = value;
                NotifyPropertyChanged("IsListening");
            }
        }
        public SerialPortViewModel(ValvalinViewModel mvm, SerialPort port)
        {
            Mvm = mvm;
            Port = port;
            // Reads and writes give up after 1000 ms instead of blocking indefinitely.
            Port.ReadTimeout = 1000;
            Port.WriteTimeout = 1000;
        }
        public SerialDataReceivedEventHandler DataReceived;
        /// <summary>
        /// Runs on the port's event thread when data arrives. External DataReceived subscribers are
        /// called first. Whatever is still buffered is then drained with ReadExisting and passed to
        /// the selector view model, so anything a subscriber already read does not reach it.
        /// </summary>
        private void ReceiveDataHandler(object sender, SerialDataReceivedEventArgs arg)
        {
            if(DataReceived != null) {
                DataReceived(sender, arg);
            }
            Mvm.SerialPortSelectorVM.NotifyDataReceived(this, Port.ReadExisting());
        }
        #region Port
        #region Properties
        public string Name
        {
            get { return Port.PortName; }
        }
        public EBaudRate BaudRate
        {
            // The cast means the enum's numeric value is used as the rate itself.
            get { return (EBaudRate)Port.BaudRate; }
            set
            {
                Port.BaudRate = (int)value;
                NotifyPropertyChanged("BaudRate");
            }
        }
        public Parity Parity
        {
            get { return Port.Parity; }
            set
            {
                Port.Parity = value;
                NotifyPropertyChanged("Parity");
            }
        }
		public EDataBits DataBits
        {
            get { return (EDataBits)Port.DataBits; }
            set
            {
                Port.DataBits = (int)value;
                NotifyPropertyChanged("DataBits");
            }
        }
        public StopBits StopBits
        {
            get { return Port.StopBits; }
            set
            {
                Port.StopBits = value;
                NotifyPropertyChanged("StopBits");
            }
        }
        /// <summary>
        /// Always reports that pinging is supported.
        /// </summary>
        public bool HasPing()
        {
            return true;
        }
        public bool IsOpen
        {
            get { return Port.IsOpen; }
        }
        #endregion
        #region Commands
        private RelayCommand _OpenPort;
        public ICommand OpenPort
        {
            get
            {
				if(_OpenPort == null)
                    _OpenPort = new RelayCommand(
                        param =>  // function to call when the button is pressed
                        {
                            // Only a missing port (IOException) and a port held elsewhere
                            // (UnauthorizedAccessException) are caught and logged; any other
                            // exception from Open propagates out of the command.
                            try
                            {
								Open();
                            }
                            catch (System.IO.IOException e)
                            {
                                Mvm.Logger.Log = new LogEntry("Serial", LogEntryStatus.Error, "This COM port doesn't exists anymore: {0}", e.Message);
                            }
                            catch (System.UnauthorizedAccessException uae)
                            {
                                Mvm.Logger.Log = new LogEntry("Serial", LogEntryStatus.Error, "This COM port is already in used. Please use another COM port or close the port where it is used: {0}", uae.Message);
                            }
                        },	
                        param => !IsOpen // condition when the button becomes active
                        );                
                return _OpenPort;
            }
        }
        private RelayCommand _ClosePort;
        public ICommand ClosePort
        {
            get {
                if (_ClosePort == null)
                    _ClosePort = new RelayCommand(
                        param => 
                        {
                            // Waits 100 ms before closing, and logs anything Close lets escape.
                            Thread.Sleep(100); try { Close(); } catch (Exception e) { Mvm.Logger.Log = new LogEntry("Serial COM", LogEntryStatus.Error, e.Message); } },
                        param => IsOpen
                        );
                
                return _ClosePort; }
        }
        #endregion
        public void Write(string data)
        {
            Port.Write(data);
        }
        public void Write(byte[] data, int offset, int count)
        {
            Port.Write(data,offset,count);
        }
        public int WaitTime { get; set; }

        public string ReadExisting()
        {
            // On any read failure the error is logged and IsOpen is raised again, so bindings can
            // see that the port may have closed; an empty string is returned instead of throwing.
            try { return Port.ReadExisting(); }
            catch (Exception e) {
                Mvm.Logger.Log = new LogEntry("Serial", LogEntryStatus.Error, "Port {0} error: {1}", Name, e.Message);
                NotifyPropertyChanged("IsOpen");
                return ""; }
        }

        public int BytesToRead
        {
            get { return Port.BytesToRead; }
        }

        public int  ReadByte()
        {
            return Port.ReadByte();
        }

        public string OutputEndToken { get; set; }

        public string InputEndToken { get; set; }
        
        public void Open()
        {
            // Opening an already open port does nothing.
            if (!Port.IsOpen) {
                Port.Open();
                if (IsListening)
                {
                    // Removing before adding keeps a single subscription, even if StartListen
                    // already attached the handler while the port was closed.
                    Port.DataReceived -= ReceiveDataHandler;
                    Port.DataReceived += ReceiveDataHandler;
                }
                NotifyPropertyChanged("IsOpen");
            }
        }
        public void StartListen()
        {
            // The IsListening guard stops repeated calls from attaching the handler twice.
            if (!IsListening)
            {
                IsListening = true;
                Port.DataReceived += ReceiveDataHandler;
            }
        }
        public void StopListen()
        {
            if (IsListening) {
                IsListening = false;
                Port.DataReceived -= ReceiveDataHandler;
            }
        }

        /// <summary>
        /// Reopens the port if it is closed, and raises IsOpen a second time even when Open did
        /// nothing.
        /// </summary>
        public void Restart()
        {
            Open();
            NotifyPropertyChanged("IsOpen");
        }

        public void Close()
        {
            if (Port.IsOpen)
            {
                try
                {
                    // The handler is detached but IsListening stays true, so the next Open
                    // attaches it again.
                    if (IsListening)
                    {
                        Port.DataReceived -= ReceiveDataHandler;
                    }
                    // The 250 ms pauses on each side of Close block the caller for at least half a
                    // second.
                    Thread.Sleep(250);
                    Port.Close();
                    Thread.Sleep(250);
                    NotifyPropertyChanged("IsOpen");
                }
                catch (Exception e)
                {
                    Mvm.Logger.Log = new LogEntry("Serial COM", LogEntryStatus.Error, e.Message);
                }
            }
        }
        /// <summary>
        /// Both calls do nothing for a serial port.
        /// </summary>
        public void BeginStackWrite() { }
        public void EndStackWrite() {}

        /// <summary>
        /// Gives the same count as BytesToRead.
        /// </summary>
        public int Available
        {
            get { return Port.BytesToRead; }
        }

        public void Flush()
        {
            // Discards pending input by reading it and ignoring the result; nothing happens when
            // the port is closed.
            if (!IsOpen)
                return;
            ReadExisting();
        }
        #endregion
        public override string ToString()
        {
            return Port.PortName;
        }
    }
}
