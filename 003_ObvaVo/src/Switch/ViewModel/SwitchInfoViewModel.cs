/*
 * Wraps one stored switch record (a SwitchInfo plus its SwitchAlias) for data binding. Edits go
 * straight into those objects and raise change notifications for every property derived from them.
 * Live details such as connection state, firmware versions and IO cards are not stored here: each
 * getter looks up the SwitchViewModel in Msvm.Products whose SwitchInfoVM is this instance, reads
 * its Product, and falls back to a default when there is none. Name and description edits are
 * saved by a one-shot timer. The Connect, Disconnect and Remove commands drive the connection
 * lifecycle, running device work on a BackgroundWorker and keeping Msvm.IsBusy set until the
 * completion handler clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ObvaVo.Switch;
using ObvaVo.UI;

using System.ComponentModel;
using System.Windows.Input;
using System.Threading;

namespace ObvaVo.Switch.ViewModel
{
  /// <summary>
  /// Represents a wrapper around the switch info for a product (mergeview style)
  /// </summary>
  public class SwitchInfoViewModel : BasicViewModel
  {
    /// <summary>
    /// Gets or sets the Multi-Switch view model
    /// </summary>
    public MultiSwitchViewModel Msvm { get; set; }

    /// <summary>
    /// Gets the switch info
    /// </summary>
    public SwitchInfo Info { get; private set; }

    /// <summary>
    /// Gets the switch alias
    /// </summary>
    public SwitchAlias Alias { get; private set; }

    /// <summary>
    /// Gets SaveTimer
    /// </summary>
    private System.Threading.Timer SaveTimer { get; set; }

    /// <summary>
    /// Gets or sets the switch name
    /// </summary>
    public string SwitchName
    {
      get { return Alias.Name; }
      set 
      {
        // Stopping the timer and re-arming it below for a single shot 3000 ms later debounces
        // typing (a period of -1 means no repeat). Five keystrokes 1 s apart produce one save, 3 s
        // after the last keystroke.
        SaveTimer.Change(-1, -1);
        Alias.Name = value;
        NotifyPropertyChanged("SwitchName");
        SaveTimer.Change(3000, -1);
      }
    }

    /// <summary>
    /// Gets or sets the switch description
    /// </summary>
    public string SwitchDescription
    {
      get { return Alias.Description; }
      set 
      {
        // Change alone also pushes the due time back, so description edits are debounced the same
        // way and share the one pending save with name edits.
        Alias.Description = value;
        NotifyPropertyChanged("SwitchDescription");
        SaveTimer.Change(3000, -1);
      }
    }

    /// <summary>
    /// Gets a descriptive string of the current connection
    /// </summary>
    public string ConnectionInfoDescription
    {
      get 
      {
        // Ethernet shows the endpoint text; every other type, including Usb and Virtual, shows the
        // RS-232 port name.
        return ConnectionType == EConnectionType.Ethernet ? EthernetConnectionInfo.ToString() : Rs232ConnectionInfo.Name;
      }
    }

    /// <summary>
    /// Backing field for EthernetConnectionInfo; the setter also raises ConnectionInfoDescription
    /// because that text is built from this value.
    /// </summary>
    private EthernetAddressViewModel _EthernetConnectionInfo { get; set; }

    /// <summary>
    /// Gets or sets the ethernet connection information
    /// </summary>
    public EthernetAddressViewModel EthernetConnectionInfo
    {
      get { return _EthernetConnectionInfo; }
      set 
      {
        _EthernetConnectionInfo = value;
        NotifyPropertyChanged("EthernetConnectionInfo");
        NotifyPropertyChanged("ConnectionInfoDescription");
      }
    }

    private InternalComPortViewModel _Rs232ConnectionInfo { get; set; }

    /// <summary>
    /// Gets the RS-232 connection information
    /// </summary>
    public InternalComPortViewModel Rs232ConnectionInfo
    {
      get { return _Rs232ConnectionInfo; }
      // Only the constructor assigns this, from Info.ApplicationComPort; the notifications keep
      // the description in step with it.
      private set 
      {
        _Rs232ConnectionInfo = value;
        NotifyPropertyChanged("Rs232ConnectionInfo");
        NotifyPropertyChanged("ConnectionInfoDescription");
      }
    }

    /// <summary>
    /// Gets or sets the switch serial number
    /// </summary>
    public string SerialNumber
    {
      get { return Info.SerialNumber; }
      set 
      {
        // Written straight into Info; the serial number is also the key that Connect (for Usb and
        // Virtual) and Remove use to match products and settings entries.
        Info.SerialNumber = value;
        NotifyPropertyChanged("SerialNumber");
      }
    }

    /// <summary>
    /// Gets or sets a flag indicating whether to enable monitoring on switch startup
    /// </summary>
    public bool EnableMonitoring
    {
      get { return Info.StartupInfo.EnableMonitoring; }
      set 
      {
        // This is the stored preference that the Connect completion handler reads to decide
        // whether to start monitoring; it does not report whether monitoring is running, which
        // IsMonitoringEnabled does.
        Info.StartupInfo.EnableMonitoring = value;
        NotifyPropertyChanged("EnableMonitoring");
      }
    }

    public EConnectionType[] ConnectionTypes
    {
      // A new array on each get, listing Serial, Ethernet and Usb; Virtual is not included.
      get { return new EConnectionType[] { EConnectionType.Serial, EConnectionType.Ethernet, EConnectionType.Usb }; }
    }

    /// <summary>
    /// Gets or sets the type of connection to use
    /// </summary>
    public EConnectionType ConnectionType
    {
      get { return Info.ConnectionType; }
      set 
      {
        // Every property computed from Info.ConnectionType is announced here, since none of them
        // has its own setter to raise it.
        Info.ConnectionType = value;
        NotifyPropertyChanged("ConnectionType");
        NotifyPropertyChanged("ConnectionTypeStr");
        NotifyPropertyChanged("IsConnectionEthernet");
        NotifyPropertyChanged("IsConnectionRs232");
        NotifyPropertyChanged("IsConnectionUsb");
        NotifyPropertyChanged("IsConnectionVirtual");
        NotifyPropertyChanged("ConnectionInfo");
        NotifyPropertyChanged("ConnectionInfoDescription");
      }
    }

    /// <summary>
    /// Gets a flag indicating whether the switch is connected via ethernet
    /// </summary>
    public bool IsConnectionEthernet
    {
      get { return ConnectionType == EConnectionType.Ethernet; }
    }

    /// <summary>
    /// Gets a flag indicating whether the switch is connected via RS-232
    /// </summary>
    public bool IsConnectionRs232
    {
      get { return ConnectionType == EConnectionType.Serial; }
    }

    /// <summary>
    /// Gets a flag indicating whether the switch is connected via USB
    /// </summary>
    public bool IsConnectionUsb
    {
      get { return ConnectionType == EConnectionType.Usb; }
    }

    /// <summary>
    /// Gets a flag indicating whether the switch is virtual
    /// </summary>
    public bool IsConnectionVirtual
    {
      get { return ConnectionType == EConnectionType.Virtual; }
    }

    /// <summary>
    /// Gets information about the connection
    /// </summary>
    public string ConnectionInfo
    {
      get 
      {
        // Gives the same result as ConnectionInfoDescription for every connection type.
        return ConnectionType == EConnectionType.Ethernet ? EthernetConnectionInfo.ToString() : Rs232ConnectionInfo.Name;
      }
    }

    /// <summary>
    /// Gets or sets a flag indicating whether to automatically connect to this switch on startup
    /// </summary>
    public bool AutomaticallyConnectAtStartup
    {
      get { return Info.AutomaticallyConnectAtStartup; }
      set
      {
        Info.AutomaticallyConnectAtStartup = value;
        NotifyPropertyChanged("AutomaticallyConnectAtStartup");
      }
    }

    /// <summary>
    /// Not stored in config system, but used to provide notification if connected
    /// </summary>
    public bool IsConnected
    {
      get 
      {
        // Matching is by reference, so only the SwitchViewModel built around this exact instance
        // is found; with no match the switch counts as not connected.
        SwitchViewModel svm = Msvm.Products.FirstOrDefault(item => item.SwitchInfoVM == this);
        if (svm == null) return false;
        // A product whose manager has no Connection object yet counts as disconnected instead of
        // throwing.
        return svm.Product.PrimaryManager.Connection == null ? false : svm.Product.PrimaryManager.Connection.IsOpen;
      }
    }

    /// <summary>
    /// Gets a flag indicating whether monitoring is currently active
    /// </summary>
    public bool IsMonitoringEnabled
    {
      get
      {
        SwitchViewModel svm = Msvm.Products.FirstOrDefault(item => item.SwitchInfoVM == this);
        if (svm == null) return false;
        return svm.Product.PrimaryMonitoring.MonitoringStarted;
      }
    }

    /// <summary>
    /// Gets the frame size
    /// </summary>
    public EFrameSize FrameSize
    {
      get
      {
        SwitchViewModel svm = Msvm.Products.FirstOrDefault(item => item.SwitchInfoVM == this);
        // Without a product the frame size falls back to Size48, while the string properties below
        // fall back to "Unknown".
        return svm == null ? EFrameSize.Size48 : svm.Product.DeviceInfo.FrameSize;
      }
    }

    /// <summary>
    /// Gets the frame size string
    /// </summary>
    public string FrameSizeStr
    {
      get
      {
        SwitchViewModel svm = Msvm.Products.FirstOrDefault(item => item.SwitchInfoVM == this);
        return svm == null ? "Unknown" : svm.Product.DeviceInfo.FrameSize.ToString();
      }
    }

    /// <summary>
    /// Gets the product family
    /// </summary>
    public string ProductFamilyStr
    {
      get
      {
        SwitchViewModel svm = Msvm.Products.FirstOrDefault(item => item.SwitchInfoVM == this);
        return svm == null ? "Unknown" : svm.Product.DeviceInfo.ProductFamily.ToString();
      }
    }

    /// <summary>
    /// Gets the switch version
    /// </summary>
    public string SwitchVersionStr
    {
      get
      {
        SwitchViewModel svm = Msvm.Products.FirstOrDefault(item => item.SwitchInfoVM == this);
        return svm == null ? "Unknown" : svm.Product.DeviceInfoExtra.FullFirmwareVersion.ToString();
      }
    }

    /// <summary>
    /// Gets the full controller version
    /// </summary>
    public string FullMicroControllerVersionStr
    {
      get
      {
        SwitchViewModel svm = Msvm.Products.FirstOrDefault(item => item.SwitchInfoVM == this);
        return svm == null ? "Unknown" : svm.Product.DeviceInfoExtra.FullMicroControllerVersion.ToString();
      }
    }

    /// <summary>
    /// Gets a string that represents the date when the latest update occurred
    /// </summary>
    public string LatestUpdateStr
    {
      get
      {
        SwitchViewModel svm = Msvm.Products.FirstOrDefault(item => item.SwitchInfoVM == this);
        return svm == null ? "Unknown" : svm.Product.DeviceInfo.LatestUpdate.ToShortDateString();
      }
    }

    private AsyncObservableCollection<IoCardInfoViewModel> _IoCardVersions { get; set; }

    /// <summary>
    /// Gets a collection of io card versions
    /// </summary>
    public AsyncObservableCollection<IoCardInfoViewModel> IoCardVersions
    {
      get
      {
        SwitchViewModel svm = Msvm.Products.FirstOrDefault(item => item.SwitchInfoVM == this);

        // The same collection instance is kept and refilled on every read, so a binding holding it
        // sees its contents replaced rather than a new object.
        if (_IoCardVersions == null)
        {
          _IoCardVersions = new AsyncObservableCollection<IoCardInfoViewModel>();
        }

        // Each get rebuilds the list; UpdateConnectionStatus raising IoCardVersions is what makes
        // bound views read it again.
        _IoCardVersions.Clear();

        // With no product the list stays empty. Otherwise cards come from DeviceInfoIoCards when
        // it lists any, and from DeviceInfoExtra when it lists none. For example, 0 V3 cards and 2
        // V2.5 cards give two entries, while 3 V3 cards give those three whatever the V2.5 list
        // holds.
        if (svm != null)
        {
          // Check to see whether we use the V2.5+ or V3 ioCardInfo.
          if (svm.Product.DeviceInfoIoCards.IoCards.Count() == 0)
          {
            // V2.5 Version
            foreach (IoCardInfo info in svm.Product.DeviceInfoExtra.IoCards)
            {
              _IoCardVersions.Add(new IoCardInfoViewModel(info));
            }
          }
          else
          {
            // V3 Version
            foreach (IoCardInfo info in svm.Product.DeviceInfoIoCards.IoCards)
            {
              _IoCardVersions.Add(new IoCardInfoViewModel(info));
            }
          }
        }
        return _IoCardVersions;
      }
    }

    /// <summary>
    /// Updates status shown for this empty status instance
    /// </summary>
    public void UpdateConnectionStatus()
    {
      // Announces each value that is looked up from the product, so bindings re-read them after a
      // connect or status change; their values change without passing through any setter here.
      NotifyPropertyChanged("IsConnected");
      NotifyPropertyChanged("IsMonitoringEnabled");
      NotifyPropertyChanged("FrameSizeStr");
      NotifyPropertyChanged("ProductFamilyStr");
      NotifyPropertyChanged("SwitchVersionStr");
      NotifyPropertyChanged("FullMicroControllerVersionStr");
      NotifyPropertyChanged("LatestUpdateStr");
      NotifyPropertyChanged("IoCardVersions");
    }

    /// <summary>
    /// Gets the view model for a switch info
    /// </summary>
    /// <param name="info">The info to wrap</param>
    public SwitchInfoViewModel(MultiSwitchViewModel msvm, SwitchInfo info, SwitchAlias alias)
    {
      Msvm = msvm;

      Info = info;
      Alias = alias;

      // Copies the stored octets and port into an editable view model. The unchecked cast keeps
      // only the low 16 bits of the port, so if it is held in a wider integer a stored 70000
      // becomes 4464.
      EthernetConnectionInfo = new EthernetAddressViewModel
      {
        IpAddressA = Info.IpAddrInfo.IpAddressA,
        IpAddressB = Info.IpAddrInfo.IpAddressB,
        IpAddressC = Info.IpAddrInfo.IpAddressC,
        IpAddressD = Info.IpAddrInfo.IpAddressD,
        Port = unchecked((ushort)Info.IpAddrInfo.Port)
      };

      // Edits flow back into Info.IpAddrInfo one field at a time, and only the instance created
      // just above is subscribed. Raising EthernetConnectionInfo makes bindings to the whole
      // address refresh.
      EthernetConnectionInfo.PropertyChanged += new PropertyChangedEventHandler((s, arg) =>
        {
          switch (arg.PropertyName)
          {
            case "IpAddressA":
              Info.IpAddrInfo.IpAddressA = EthernetConnectionInfo.IpAddressA;
              NotifyPropertyChanged("EthernetConnectionInfo");
              break;
            case "IpAddressB":
              Info.IpAddrInfo.IpAddressB = EthernetConnectionInfo.IpAddressB;
              NotifyPropertyChanged("EthernetConnectionInfo");
              break;
            case "IpAddressC":
              Info.IpAddrInfo.IpAddressC = EthernetConnectionInfo.IpAddressC;
              NotifyPropertyChanged("EthernetConnectionInfo");
              break;
            case "IpAddressD":
              Info.IpAddrInfo.IpAddressD = EthernetConnectionInfo.IpAddressD;
              NotifyPropertyChanged("EthernetConnectionInfo");
              break;
            case "Port":
              Info.IpAddrInfo.Port = EthernetConnectionInfo.Port;
              NotifyPropertyChanged("EthernetConnectionInfo");
              break;
          }
        });

      // Wraps Info.ApplicationComPort; its Name is what the connection descriptions and the Serial
      // duplicate check compare.
      Rs232ConnectionInfo = new InternalComPortViewModel(null, Info.ApplicationComPort);

      // Created with no due time, so it stays idle until a name or description edit arms it. The
      // callback runs on a thread-pool thread and saves the whole Msvm.Msm.Aliases collection, not
      // just this alias.
      SaveTimer = new Timer(new TimerCallback(
        (SaveTimer) =>
        {
          if (Msvm != null)
          {
            SwitchAliases.Save(Msvm.Msm.Aliases, "");
          }
        }));
    }

    /// <summary>
    /// Built once on first access and reused; like the other commands here, it can always execute.
    /// </summary>
    private RelayCommand _Connect = null;
    /// <summary>
    /// Gets the connect command
    /// </summary>
    public ICommand Connect
    {
      get
      {
        if (_Connect == null)
        {
          _Connect = new RelayCommand((param) =>
          {
            SwitchViewModel svm = Msvm.Products.FirstOrDefault(item => item.SwitchInfoVM == this);
            // When this record has no view model yet, a new LorroRel is created from it and
            // registered in both Msvm.Msm.Products and Msvm.Products before the connection is
            // tried.
            if (svm == null)
            {
              LorroRel msw = new LorroRel(this.Msvm.Msm, this.Info, this.Alias);
              Msvm.Msm.Products.Add(msw);
              svm = new SwitchViewModel(Msvm, msw, this);
              Msvm.Products.Add(svm);
            }
            
            // Looks for a product already open on the same link: same connection type plus the
            // same endpoint (Ethernet), port name (Serial) or serial number (Usb, Virtual). This
            // record's own product is in Msm.Products too, so pressing Connect on a switch that is
            // already open also stops here with the warning.
            LorroRel prod = Msvm.Msm.Products.FirstOrDefault(item => ConnectionType == item.SwitchInfo.ConnectionType && item.PrimaryManager.Connection != null && item.PrimaryManager.Connection.IsOpen &&
              (ConnectionType == EConnectionType.Ethernet ? item.SwitchInfo.CreateIpEndPoint().Equals(this.EthernetConnectionInfo.ToEndPoint()) :
              ConnectionType == EConnectionType.Serial ? item.SwitchInfo.ApplicationComPort.Name == Rs232ConnectionInfo.Name : 
              ConnectionType == EConnectionType.Usb ? item.SwitchInfo.SerialNumber == this.SerialNumber :
              ConnectionType == EConnectionType.Virtual ? item.SwitchInfo.SerialNumber == this.SerialNumber : false));

            if (prod != null)
            {
              this.Msvm.Logger.SetMessage(String.Format("Cannot connect to this switch because there is already a switch connected to {0}", this.ConnectionInfoDescription), EIconType.IconWarning, "");
              return;
            }

            // IsBusy stays set until the completion handler clears it, which it does on every path
            // through that handler.
            Msvm.IsBusy = true;

            // DoWork runs on a thread-pool thread, while ProgressChanged and RunWorkerCompleted
            // are raised through the synchronization context of the thread that called
            // RunWorkerAsync.
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(
              (s, arg) =>
              {
                TestDeviceResult result = null;
                // Each branch tests the link before any activation. Ethernet uses the
                // EthernetConnectionInfo endpoint and Serial the Rs232ConnectionInfo port. Usb
                // uses a LandeNex found in Msvm.Mvm.Products by serial number, and Virtual uses
                // the stored frame size and serial number.
                if (ConnectionType == EConnectionType.Ethernet)
                {
                  worker.ReportProgress(0, String.Format("Testing Ethernet connection... '{0}'", svm.SwitchInfoVM.EthernetConnectionInfo.ToEndPoint().ToString()));
                  result = Msvm.Msm.ConnectionManager.TestEthernet(this.EthernetConnectionInfo.ToEndPoint());
                }
                else if (ConnectionType == EConnectionType.Serial)
                {
                  worker.ReportProgress(0, String.Format("Testing RS-232 connection... '{0}'", svm.SwitchInfoVM.Rs232ConnectionInfo.Name));
                  result = Msvm.Msm.ConnectionManager.TestRs232Connection(this.Rs232ConnectionInfo.ToSerialPort());
                }
                else if (ConnectionType == EConnectionType.Usb)
                {
                  worker.ReportProgress(0, String.Format("Testing USB connection... '{0}'", svm.SwitchInfoVM.SerialNumber));
                  LandeNex mp = Msvm.Mvm.Products.FirstOrDefault(item => this.SerialNumber == item.SerialNumber.SerialNumberString);
                  result = Msvm.Msm.ConnectionManager.TestUsb(mp);
                }
                else if (ConnectionType == EConnectionType.Virtual)
                {
                  worker.ReportProgress(0, String.Format("Testing virtual connection... '{0}'", svm.SwitchInfoVM.SerialNumber));
                  LandeNex mp = Msvm.Mvm.Products.FirstOrDefault(item => this.SerialNumber == item.SerialNumber.SerialNumberString);
                  result = Msvm.Msm.ConnectionManager.TestVirtual(this.Info.FrameSize, this.SerialNumber);
                }

                // The product is activated only when the test reports the device as supported;
                // IsInitialized afterwards decides which message is reported.
                if (result.Supported)
                {
                  worker.ReportProgress(0, String.Format("Connecting to '{0}'", svm.SwitchInfoVM.SerialNumber));
                  svm.Product.Activate();
                  if (svm.Product.IsInitialized)
                  {
                    worker.ReportProgress(60, "Successfully connected to switch.");
                  }
                  else
                  {
                    worker.ReportProgress(60, "Unable to connect to switch");
                  }
                }

                // The test result is passed to the completion handler, which repeats the Supported
                // and IsInitialized checks to choose what follows.
                arg.Result = result;
              });
            worker.ProgressChanged += new ProgressChangedEventHandler(
              (s, arg) =>
              {
                // Message-only reports use 0, so they leave Msvm.Progress unchanged; the reports
                // sent with 60 set it to 60.
                if (arg.ProgressPercentage > 0)
                {
                  Msvm.Progress = arg.ProgressPercentage;
                }

                if (arg.UserState is string)
                {
                  Msvm.Logger.SetMessage(arg.UserState as string, EIconType.IconRefresh, "");
                }
              });
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
              (s, arg) =>
              {
                // An exception thrown inside DoWork arrives here as arg.Error instead of
                // propagating.
                if (arg.Error != null)
                {
                  Msvm.Logger.SetMessage("An error occurred while reading switch information", EIconType.IconError, arg.Error.Message);
                }
                else if (arg.Cancelled)
                {
                  Msvm.Logger.SetMessage("Switch info read operation cancelled", EIconType.IconWarning, "");
                }
                else
                {
                  if ((arg.Result as TestDeviceResult).Supported)
                  {
                    if (svm.Product.IsInitialized)
                    {
                      svm.Synch();

                      // Monitoring follows the stored EnableMonitoring preference, not the
                      // product's current monitoring state.
                      if (svm.SwitchInfoVM.EnableMonitoring)
                      {
                        Msvm.Logger.SetMessage(String.Format("Enabling monitoring on '{0}'", svm.SwitchInfoVM.SerialNumber), EIconType.IconRefresh, "");
                        svm.ActivateMonitoring();
                        Msvm.Logger.SetMessage("Monitoring enabled.", EIconType.IconOk, "");
                      }

                      UpdateConnectionStatus();
                    }
                    Msvm.Logger.SetMessage("Connection successful!", EIconType.IconOk, "");
                  }
                  else
                  {
                    Msvm.Logger.SetMessage("Connection failed", EIconType.IconError, "");
                  }

                  // Raised on every outcome that is neither an error nor a cancellation, so the
                  // connected indicators also refresh after a failed connection.
                  NotifyPropertyChanged("IsConnected");
                  NotifyPropertyChanged("IsMonitoringEnabled");
                }

                Msvm.IsBusy = false;
              });
            worker.RunWorkerAsync();
          }, param => true);
        }

        return _Connect;
      }
    }

    private RelayCommand _Disconnect = null;
    /// <summary>
    /// Gets the disconnect command
    /// </summary>
    public ICommand Disconnect
    {
      get
      {
        if (_Disconnect == null)
        {
          _Disconnect = new RelayCommand((param) =>
          {
            SwitchViewModel svm = Msvm.Products.FirstOrDefault(item => item.SwitchInfoVM == this);

            // There is nothing to disconnect when this record has no product view model.
            if (svm == null) return;

            Msvm.IsBusy = true;

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(
              (s, arg) =>
              {
                // Monitoring is stopped before the product is deactivated, and the product leaves
                // Msm.Products only after deactivation.
                if (svm.Product.PrimaryMonitoring.MonitoringStarted)
                {
                  worker.ReportProgress(0, String.Format("Disabling monitoring on '{0}'", svm.SwitchInfoVM.SerialNumber));
                  svm.Product.PrimaryMonitoring.StopMonitoring();
                  worker.ReportProgress(0, "Monitoring is now disabled.");
                }

                worker.ReportProgress(0, String.Format("Disconnecting from '{0}'", svm.SwitchInfoVM.SerialNumber));
                svm.Product.Deactivate();
                svm.Msvm.Msm.Products.Remove(svm.Product);
                worker.ReportProgress(0, "Switch is now disconnected.");
              });
            worker.ProgressChanged += new ProgressChangedEventHandler(
              (s, arg) =>
              {
                // Every report sent by this worker carries a message and uses progress 0, so only
                // the text is shown.
                Msvm.Logger.SetMessage(arg.UserState as string, EIconType.IconRefresh, "");
              });
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
              (s, arg) =>
              {
                // The completion steps run the same way whatever DoWork's outcome, because
                // arg.Error is not examined here.
                Msvm.RefreshFromDisconnect(svm);
                NotifyPropertyChanged("IsConnected");
                NotifyPropertyChanged("IsMonitoringEnabled");
                Msvm.IsBusy = false;
                Msvm.Logger.SetMessage("Disconnection completed", EIconType.IconOk, "");
              });
            worker.RunWorkerAsync();
          }, param => true);
        }
        return _Disconnect;
      }
    }

    private RelayCommand _Remove = null;
    /// <summary>
    /// Gets the remove command
    /// </summary>
    public ICommand Remove
    {
      get
      {
        if (_Remove == null)
        {
          _Remove = new RelayCommand((param) =>
            {
              // A connected switch is left untouched; it has to be disconnected before it can be
              // removed.
              if (IsConnected) 
              { 
                return; 
              }

              // Remove info from multi-switch view model
              SwitchViewModel svm = Msvm.Products.FirstOrDefault(item => item.SwitchInfoVM.SerialNumber == this.Info.SerialNumber);
              // Matching here is by serial number rather than by reference, and FirstOrDefault
              // removes only the first match, so with two entries sharing a serial number one
              // stays in each list.
              if (svm != null) 
              { 
                Msvm.Products.Remove(svm); 
              }
              // The record also leaves the device list in Msvm.ConnectionToSwitchVM, so it
              // disappears from that view as well as from the product lists.
              Msvm.ConnectionToSwitchVM.Devices.Remove(this);
              LorroRel mp = Msvm.Msm.Products.FirstOrDefault(item => item.SwitchInfo.SerialNumber == this.Info.SerialNumber);
              if (mp != null)
              {
                Msvm.Msm.Products.Remove(mp);
              }
              // The record is dropped from the stored settings, which are then written to disk
              // straight away, unlike alias edits, which wait for the timer.
              Msvm.Msm.Settings.Switches.Remove(this.Info);

              // Save the configuration settings
              SwitchSettings.Save(Msvm.Msm.Settings, "");
            }, param => true);
        }
        return _Remove;
      }
    }

  }
}
