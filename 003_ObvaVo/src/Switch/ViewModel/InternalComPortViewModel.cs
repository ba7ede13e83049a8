/*
 * View model for one serial port on the switch, wrapping a ComPortInfo that stores every setting.
 * Each property setter writes straight into that ComPortInfo and raises a change notification,
 * keeping the bound UI and the object in step. ApplyComSettings sends the settings to the switch
 * on a background worker and reports progress through the parent SwitchViewModel. ToSerialPort
 * copies the line settings onto a matching local SerialPort.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Windows.Controls;
using System.Windows.Input;
using ObvaVo.Switch;
using ObvaVo.Switch.ViewModel;
using System.CodeDom.Compiler;
using ObvaVo.UI;

namespace ObvaVo.Switch.ViewModel
{
    public class InternalComPortViewModel : BasicViewModel
    {
        public SwitchViewModel Svm { get; set; }

        public ComPortInfo ComPortInfo { get; set; }

        public InternalComPortViewModel(SwitchViewModel svm, ComPortInfo comPortInfo)
        {
            Svm = svm;
            ComPortInfo = comPortInfo;

            // A null info is replaced with a fresh default object, so every property accessor can
            // dereference ComPortInfo without checks.
            if (comPortInfo == null) ComPortInfo = new ComPortInfo();
        }

        public string[] PortNames { get { return SerialPortHelper.AvailablePortNames; } }

        public string Name
        {
            get { return ComPortInfo.Name; }
            set
            {
                ComPortInfo.Name = value; NotifyPropertyChanged("Name");
            }
        }

        public string SwitchName
        {
            get { return ComPortInfo.SwitchName; }
            set
            {
                ComPortInfo.SwitchName = value; NotifyPropertyChanged("SwitchName");
            }
        }

        public EBaudRate BaudRate
        {
            get { return ComPortInfo.BaudRate; }
            set
            {
                ComPortInfo.BaudRate = value; NotifyPropertyChanged("BaudRate");
            }
        }

        public Parity PortParity
        {
            get { return ComPortInfo.PortParity; }
            set
            {
                ComPortInfo.PortParity = value; NotifyPropertyChanged("PortParity");
            }
        }

        public StopBits StopBit
        {
            get { return ComPortInfo.StopBit; }
            set
            {
                ComPortInfo.StopBit = value; NotifyPropertyChanged("StopBit");
            }
        }

        public EDataBits DataBits
        {
            get { return ComPortInfo.DataBits; }
            set
            {
                ComPortInfo.DataBits = value; NotifyPropertyChanged("DataBits");
            }
        }

        public bool HardwareFlow
        {
            get { return ComPortInfo.HardwareFlow; }
            set
            {
                ComPortInfo.HardwareFlow = value; NotifyPropertyChanged("HardwareFlow");
            }
        }

        public EComInterfaceType ComInterfaceType
        {
            get { return ComPortInfo.ComInterfaceType; }
            set
            {
                ComPortInfo.ComInterfaceType = value; NotifyPropertyChanged("ComInterfaceType");
            }
        }

        public bool AppendLf
        {
            get { return ComPortInfo.AppendLf; }
            set
            {
                ComPortInfo.AppendLf = value; NotifyPropertyChanged("AppendLf");
            }
        }

        /// <summary>
        /// Reads true when either the port's own flag or IsReadOnly is set. Setting it stores only
        /// the port's own flag, so it can still read true afterwards.
        /// </summary>
        public bool InterfaceTypeReadOnly
        {
            get { return ComPortInfo.InterfaceTypeReadOnly || IsReadOnly; }
            set
            {
                ComPortInfo.InterfaceTypeReadOnly = value; NotifyPropertyChanged("InterfaceTypeReadOnly");
            }
        }
        public bool IsReadOnly
        {
            get { return ComPortInfo.IsReadOnly; }
            set
            {
                // InterfaceTypeReadOnly depends on this value, so its notification is raised too;
                // without it a bound control would keep the old state.
                ComPortInfo.IsReadOnly = value; NotifyPropertyChanged("IsReadOnly");
                NotifyPropertyChanged("InterfaceTypeReadOnly");
            }
        }

        private ICommand _ApplyComSettings { get; set; }

        public ICommand ApplyComSettings
        {
            get
            {
                if (_ApplyComSettings == null)
                {
                    // Executing the command starts a BackgroundWorker so the blocking sends run
                    // off the calling thread; the command parameter is ignored.
                    _ApplyComSettings = new RelayCommand(param =>
                    {
                        var worker = new BackgroundWorker();
                        worker.WorkerReportsProgress = true;
                        // The values sent are the ones current when the work starts, since the
                        // properties are read inside DoWork.
                        worker.DoWork += delegate(object s, DoWorkEventArgs arg)
                        {
                            var listCommand = new List<SwitchCommand>();
                            // COM1 and COM2 each get settings, append-LF and interface-type
                            // commands, while COM3 gets only settings and append-LF. Any other
                            // name builds an empty list, so nothing is sent and only the busy flag
                            // flips on and off.
                            switch (Name)
                            {
                                case "COM1":
                                    listCommand.AddRange(new[]
                                    {
                                        new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com1Settings, ComPortInfo, true),
                                        new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com1AppendLf, AppendLf, true),
                                        new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com1InterfaceType, ComInterfaceType, true)
                                    });
                                    break;
                                case "COM2":
                                    listCommand.AddRange(new[]
                                    {
                                        new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com2Settings, ComPortInfo, true),
                                        new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com2AppendLf, AppendLf, true),
                                        new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com2InterfaceType, ComInterfaceType, true)
                                    });
                                    break;
                                case "COM3":
                                    listCommand.AddRange(new[]
                                    {
                                        new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com3Settings, ComPortInfo, true),
                                        new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com3AppendLf, AppendLf, true)
                                    });
                                    break;
                            }

                            // Commands are sent one at a time, each through SendCommandAndWait
                            // with 5000 as its second argument before the next starts. Each
                            // command reports a start message and its own outcome, so COM1 yields
                            // up to six messages.
                            foreach (var c in listCommand)
                            {
                                worker.ReportProgress(0, String.Format("Changing '{0}' settings...", Name));
                                Svm.Product.PrimaryManager.SendCommandAndWait(c, 5000);
                                if (c.Success)
                                {
                                    worker.ReportProgress(0, String.Format("'{0}' settings changed", Name));
                                }
                                else
                                {
                                    // The progress percentage here carries the icon type rather
                                    // than a percentage: 0 for progress and success, 2 for
                                    // failure. ProgressChanged casts it to EIconType.
                                    worker.ReportProgress(2, String.Format("Unable to change settings for '{0}'", Name));
                                }
                            }
                        };
                        // BackgroundWorker raises ProgressChanged and RunWorkerCompleted through
                        // the synchronization context captured by RunWorkerAsync. When the command
                        // runs on the UI thread, these handlers therefore touch Svm on that
                        // thread.
                        worker.ProgressChanged += delegate(object s, ProgressChangedEventArgs arg)
                        {
                            Svm.SetMessage((string)arg.UserState, (EIconType)arg.ProgressPercentage);
                        };
                        // RunWorkerCompleted also fires when DoWork throws, so the busy flag is
                        // cleared even after a failed send.
                        worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs arg)
                        {
                            Svm.IsBusy = false;
                        };

                        Svm.IsBusy = true;
                        worker.RunWorkerAsync();
                    });
                }

                return _ApplyComSettings;
            }
        }


        /// <summary>
        /// Looks up the port by name in SerialPortHelper.SerialPortList and returns null when none
        /// matches. The found instance is changed in place, not copied, so other holders of that
        /// SerialPort see the new baud rate, data bits, parity and stop bits. BaudRate and DataBits
        /// pass their enum values to SerialPort as plain ints.
        /// </summary>
        public SerialPort ToSerialPort()
        {
            var sp = SerialPortHelper.SerialPortList.Find(item => item.PortName == Name);
            if (sp == null) return null;
            sp.BaudRate = (int) BaudRate;
            sp.DataBits = (int) DataBits;
            sp.Parity = PortParity;
            sp.StopBits = StopBit;
            return sp;
        }
    }
}
