/*
 * View model that edits one register held in RegisterData. It shows the register's address and
 * value as hex text, the value in decimal, and the low eight bits as separate flags with optional
 * descriptions. Each register property reads and writes Data directly, then raises notifications
 * for every property derived from the same field, so the bit, hex and decimal views stay in step.
 * Read and Write run Data.Get or Data.Set against the main view model's current product on a
 * BackgroundWorker. The address step commands move by Data.AddressIncrement and then read the new
 * register.
 */
using System;
using System.Linq;
using ObvaVo.SydaLix.ViewModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Globalization;

namespace ObvaVo.UI
{
    public class RegisterEditorViewModel : BasicViewModel
    {
        #region Register Related properties
        /// <summary>
        /// Shared state behind every register property; replacing Data raises no notification, so
        /// bindings must be refreshed by whoever swaps it.
        /// </summary>
        public RegisterData Data { get; set; }
        public string Name
        {
            get
            {
                return Data.Name;
            }
            protected set
            {
                Data.Name = value;
                NotifyPropertyChanged("Name");
            }
        }
        public string Description
        {
            get { return Data.Description; }
            protected set { Data.Description = value; NotifyPropertyChanged("Description"); }
        }
        /// <summary>
        /// Hex text of Data.Address, two hex digits for each of Data.AddressSize bytes.
        /// </summary>
        public string Address
        {
            get
            {
                string addr;
                // A read-only address is zero-padded to the full width: AddressSize 2 and address
                // 0x1A show as 001A.
                if (CanModifyAddress == false)
                { //Displayed at maximum, just need to match the size
                    Int32 intAddr = Data.Address;
                    return intAddr.ToString("X" + (Data.AddressSize * 2).ToString());
                }
                // An editable address is shown unpadded, and only the last AddressSize*2 digits
                // are kept: 0x12345 with AddressSize 2 shows as 2345.
                addr = Data.Address.ToString("X");
                if (addr.Count() > Data.AddressSize * 2)
                { addr = addr.Substring(addr.Count() - Data.AddressSize * 2); }
                return addr;
            }
            set
            {
                // Input longer than the width keeps its rightmost digits, so ABCDE with
                // AddressSize 2 parses as 0xBCDE.
                string tempAddress = value;
                if (tempAddress.Count() > Data.AddressSize * 2)
                { tempAddress = tempAddress.Substring(tempAddress.Count() - Data.AddressSize * 2); }
                int newVal = 0;
                // Text that does not parse is logged and leaves Data.Address unchanged, with no
                // notification raised.
                if (int.TryParse(tempAddress, NumberStyles.HexNumber, null, out newVal))
                {
                    Data.Address = newVal;
                    NotifyPropertyChanged("Address");
                }
                else
                { Mvm.Logger.Log = new LogEntry("RegisterEditor", LogEntryStatus.Error, "Invalid address: {0}", tempAddress); }
            }
        }
        /// <summary>
        /// Backing store for CanModifyAddress, which also decides whether Address is zero-padded.
        /// </summary>
        private bool _CanModifyAddress { get; set; }
        public bool CanModifyAddress
        {
            get { return _CanModifyAddress; }
            set { _CanModifyAddress = value; NotifyPropertyChanged("CanModifyAddress"); }
        }
        /// <summary>
        /// Uses the same width rule as an editable Address but with Data.ValueSize: 0x1234 with
        /// ValueSize 1 shows as 34.
        /// </summary>
        public string Value
        {
            get
            {
                string value = Data.Value.ToString("X");
                if (value.Count() > Data.ValueSize * 2)
                { value = value.Substring(value.Count() - Data.ValueSize * 2); }
                return value;
            }
            set
            {
                string tempValue = value;
                ulong newValue = 0;
                if (ulong.TryParse(tempValue, NumberStyles.HexNumber, null, out newValue))
                {
                    // Largest value that fits in ValueSize bytes: ValueSize 1 gives 2^8 - 1 = 255,
                    // so input 1FF (511) is logged and clamped to FF.
                    ulong maxValue = (ulong)(Math.Pow(2, (Data.ValueSize * 8)) - 1);
                    if (newValue > maxValue)
                    {
                        Mvm.Logger.Log = new LogEntry(
                                    "RegisterEditor",
                                    LogEntryStatus.Error,
                                    "Value is too big! ({0}) Showing max value: '{1}'",
                                    newValue.ToString("X"),
                                    maxValue.ToString("X")
                                    );
                        newValue = maxValue;
                    }
                    // NotifyValueChanged refreshes the hex view, the decimal view and all eight
                    // bit flags together, since each of them is derived from Data.Value.
                    Data.Value = (int)newValue;
                    NotifyValueChanged();
                }
                else
                {
                    Mvm.Logger.Log
                        = new LogEntry("RegisterEditor", LogEntryStatus.Error, "Invalid value: {0}", tempValue);
                }
            }
        }

        /// <summary>
        /// Read-only decimal view of the same value; it has no setter, so the setters elsewhere
        /// raise its notification.
        /// </summary>
        public string ValueDecimal
        {
            get { return Data.Value.ToString(); }
        }
        /// <summary>
        /// B0 to B7 each map to one bit of Data.Value, bit n having mask 1 &lt;&lt; n; only the low
        /// eight bits are exposed this way.
        /// </summary>
        public bool B0
        {
            get { return (Data.Value & 0x01) > 0; }
            // Setting or clearing a bit touches only that bit, then raises notifications for the
            // hex and decimal views as well as for this flag.
            set
            {
                if (value == true)
                { Data.Value |= 0x01; }
                else
                { Data.Value &= ~0x01; } //~ = not
                NotifyPropertyChanged("B0");
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("ValueDecimal");
            }
        }

        /// <summary>
        /// Description of bit 0 from Data.BitsDescription, or an empty string when that bit has
        /// none; each later _Desc property does the same for its own index.
        /// </summary>
        public string B0_Desc
        {
            get
            {
                if (!Data.BitsDescription.ContainsKey(0))
                { return ""; }
                return Data.BitsDescription[0];
            }
        }

        public bool B1
        {
            get { return (Data.Value & 0x02) > 0; }
            set
            {
                if (value == true)
                { Data.Value |= 0x02; }
                else
                { Data.Value &= ~0x02; } //~ = not
                NotifyPropertyChanged("B1");
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("ValueDecimal");
            }
        }

        public string B1_Desc
        {
            get
            {
                if (!Data.BitsDescription.ContainsKey(1))
                { return ""; }
                return Data.BitsDescription[1];
            }
        }

        public bool B2
        {
            get { return (Data.Value & 0x04) > 0; }
            set
            {
                if (value == true)
                { Data.Value |= 0x04; }
                else
                { Data.Value &= ~0x04; } //~ = not
                NotifyPropertyChanged("B2");
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("ValueDecimal");
            }
        }

        public string B2_Desc
        {
            get
            {
                if (!Data.BitsDescription.ContainsKey(2))
                { return ""; }
                return Data.BitsDescription[2];
            }
        }

        public bool B3
        {
            get { return (Data.Value & 0x08) > 0; }
            set
            {
                if (value == true)
                { Data.Value |= 0x08; }
                else
                { Data.Value &= ~0x08; } //~ = not
                NotifyPropertyChanged("B3");
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("ValueDecimal");
            }
        }

        public string B3_Desc
        {
            get
            {
                if (!Data.BitsDescription.ContainsKey(3))
                { return ""; }
                return Data.BitsDescription[3];
            }
        }

        public bool B4
        {
            get { return (Data.Value & 0x10) > 0; }
            set
            {
                if (value == true)
                { Data.Value |= 0x10; }
                else
                { Data.Value &= ~0x10; } //~ = not
                NotifyPropertyChanged("B4");
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("ValueDecimal");
            }
        }

        public string B4_Desc
        {
            get
            {
                if (!Data.BitsDescription.ContainsKey(4))
                { return ""; }
                return Data.BitsDescription[4];
            }
        }

        public bool B5
        {
            get { return (Data.Value & 0x20) > 0; }
            set
            {
                if (value == true)
                { Data.Value |= 0x20; }
                else
                { Data.Value &= ~0x20; } //~ = not
                NotifyPropertyChanged("B5");
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("ValueDecimal");
            }
        }

        public string B5_Desc
        {
            get
            {
                if (!Data.BitsDescription.ContainsKey(5))
                { return ""; }
                return Data.BitsDescription[5];
            }
        }

        public bool B6
        {
            get { return (Data.Value & 0x40) > 0; }
            set
            {
                if (value == true)
                { Data.Value |= 0x40; }
                else
                { Data.Value &= ~0x40; } //~ = not
                NotifyPropertyChanged("B6");
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("ValueDecimal");
            }
        }

        public string B6_Desc
        {
            get
            {
                if (!Data.BitsDescription.ContainsKey(6))
                { return ""; }
                return Data.BitsDescription[6];
            }
        }

        public bool B7
        {
            get { return (Data.Value & 0x80) > 0; }
            set
            {
                if (value == true)
                { Data.Value |= 0x80; }
                else
                { Data.Value &= ~0x80; } //~ = not
                NotifyPropertyChanged("B7");
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("ValueDecimal");
            }
        }

        public string B7_Desc
        {
            get
            {
                if (!Data.BitsDescription.ContainsKey(7))
                { return ""; }
                return Data.BitsDescription[7];
            }
        }

        private bool _CanModifyValue { get; set; }
        public bool CanModifyValue
        {
            get { return _CanModifyValue; }
            set { _CanModifyValue = value; NotifyPropertyChanged("CanModifyValue"); }
        }

        /// <summary>
        /// Selects which bit panel is shown; None shows neither of them.
        /// </summary>
        public enum EBitsLayoutType
        { None, Horizontal, Vertical }
        private EBitsLayoutType _Layout { get; set; }
        /// <summary>
        /// Both Show flags are computed from _Layout, so this setter raises their notifications as
        /// well.
        /// </summary>
        public EBitsLayoutType Layout
        {
            get { return _Layout; }
            set
            {
                _Layout = value;
                NotifyPropertyChanged("Layout");
                NotifyPropertyChanged("ShowHorizontalBits");
                NotifyPropertyChanged("ShowVerticalBits");
            }
        }

        public bool ShowHorizontalBits
        {
            get
            {
                return _Layout == EBitsLayoutType.Horizontal;
            }
        }

        public bool ShowVerticalBits
        {
            get
            {
                return _Layout == EBitsLayoutType.Vertical;
            }
        }

#endregion
        /// <summary>
        /// Main view model that supplies the logger and the current product used by Read, Write and
        /// RefreshSync.
        /// </summary>
        private ValvalinViewModel Mvm { get; set; }
        /// <summary>
        /// Layout and the two Can flags are assigned through their setters, so their notifications
        /// fire during construction; Data is assigned directly and raises none.
        /// </summary>
        public RegisterEditorViewModel(
                ValvalinViewModel mvm,
                EBitsLayoutType layout = EBitsLayoutType.None,
                bool canModifyAddress = false,
                bool canModifyValue = true,
                RegisterData data = null
            )
        {
            Mvm = mvm;
            Data = data;
            Layout = layout;
            CanModifyAddress = canModifyAddress;
            CanModifyValue = canModifyValue;
        }

        #region Command objects

        private RelayCommand _Read;
        public ICommand Read
        {
            get
            {
                // The command is created on first access and reused after that, and its
                // can-execute delegate always returns true.
                if (_Read == null)
                { _Read = new RelayCommand((param) => this.ReadImpl(), (param) => { return true; }); }
                return _Read;
            }
        }

        private RelayCommand _Write;
        public ICommand Write
        {
            get
            {
                if (_Write == null)
                { _Write = new RelayCommand((param) => this.WriteImpl(), (param) => { return true; }); }
                return _Write;
            }
        }

        private RelayCommand _IncrementAddress;
        public ICommand IncrementAddress
        {
            get
            {
                if (_IncrementAddress == null)
                {
                    // Moves the address by Data.AddressIncrement, refreshes the address text, then
                    // starts an asynchronous read of the new register. No limit is applied here;
                    // the editable display keeps only the last AddressSize*2 digits.
                    _IncrementAddress = new RelayCommand(
                        (param) =>
                        {
                            Data.Address = Data.Address + Data.AddressIncrement;
                            NotifyPropertyChanged("Address");
                            ReadImpl();
                        }, (param) => { return true; }
                    );
                }
                return _IncrementAddress;
            }
        }

        private RelayCommand _DecrementAddress;
        public ICommand DecrementAddress
        {
            get
            {
                if (_DecrementAddress == null)
                {
                    // Mirrors IncrementAddress, subtracting Data.AddressIncrement before the read.
                    _DecrementAddress = new RelayCommand(
                        (param) =>
                        {
                            Data.Address = Data.Address - Data.AddressIncrement;
                            NotifyPropertyChanged("Address");
                            ReadImpl();
                        }, (param) => { return true; }
                    );
                }
                return _DecrementAddress;
            }
        }

        private RelayCommand _IncrementValue;
        public ICommand IncrementValue
        {
            get
            {
                if (_IncrementValue == null)
                {
                    // Adds one without the ValueSize clamp that the Value setter applies; the
                    // Value getter still shows only the low digits, so 0xFF + 1 with ValueSize 1
                    // displays as 00.
                    _IncrementValue = new RelayCommand(
                        (param) =>
                        {
                            Data.Value = Data.Value + 1;
                            NotifyValueChanged();
                        }, (param) => { return true; }
                    );
                }
                return _IncrementValue;
            }
        }

        private RelayCommand _DecrementValue;
        public ICommand DecrementValue
        {
            get
            {
                if (_DecrementValue == null)
                {
                    // Subtracts one with no lower limit and stores the result straight into
                    // Data.Value.
                    _DecrementValue = new RelayCommand(
                        (param) =>
                        {
                            Data.Value = Data.Value - 1;
                            NotifyValueChanged();
                        }, (param) => { return true; }
                    );
                }
                return _DecrementValue;
            }
        }
        #endregion

        /// <summary>
        /// Does nothing when no product is selected; otherwise Data.Set runs on a worker thread and
        /// this method returns at once.
        /// </summary>
        private void WriteImpl()
        {
            if (Mvm.CurrentProduct != null)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += new DoWorkEventHandler((s, arg) =>
                {
                    Data.Set(Mvm.CurrentProduct, worker);
                });
                // Progress from Data.Set goes to the logger's default handler. ProgressChanged and
                // RunWorkerCompleted are raised through the synchronization context captured by
                // RunWorkerAsync, so when the worker is started from the UI thread they run there.
                worker.ProgressChanged += new ProgressChangedEventHandler(Mvm.Logger.DefaultProgressLog);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                    (s, ar) =>
                    {
                        // An exception thrown by Data.Set arrives here as ar.Error and is logged;
                        // the value views are refreshed whether or not the write failed.
                        if (ar.Error != null)
                        { Mvm.Logger.Log = new LogEntry("RegisterEditor", LogEntryStatus.Error, "Write failed: {0}", ar.Error.Message); }
                        NotifyValueChanged();
                    }
                );
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Same flow as WriteImpl but with Data.Get, so the displayed value updates only when the
        /// read finishes.
        /// </summary>
        private void ReadImpl()
        {
            if (Mvm.CurrentProduct != null)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += new DoWorkEventHandler((s, arg) =>
                {
                    Data.Get(Mvm.CurrentProduct, worker);
                });
                worker.ProgressChanged += new ProgressChangedEventHandler(Mvm.Logger.DefaultProgressLog);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                    (s, ar) =>
                    {
                        if (ar.Error != null)
                        { Mvm.Logger.Log = new LogEntry("RegisterEditor", LogEntryStatus.Error, "Read failed: {0}", ar.Error.Message); }
                        NotifyValueChanged();
                    }
                );
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Reads on the caller's thread with the caller's worker and raises no notifications, so
        /// NotifyValueChanged must be called afterwards for the bindings to update. Unlike
        /// ReadImpl, it does not check whether a current product is set.
        /// </summary>
        public void RefreshSync(BackgroundWorker worker)
        {
            Data.Get(Mvm.CurrentProduct, worker);
        }

        /// <summary>
        /// Address, Name and Description are left out because only Data.Value feeds these ten
        /// properties.
        /// </summary>
        public void NotifyValueChanged()
        {
            NotifyPropertyChanged("Value");
            NotifyPropertyChanged("ValueDecimal");
            NotifyPropertyChanged("B0");
            NotifyPropertyChanged("B1");
            NotifyPropertyChanged("B2");
            NotifyPropertyChanged("B3");
            NotifyPropertyChanged("B4");
            NotifyPropertyChanged("B5");
            NotifyPropertyChanged("B6");
            NotifyPropertyChanged("B7");
        }
    }
}
