using ObvaVo.SydaLix.ViewModel;
using System.ComponentModel;
using System.Windows.Input;

namespace ObvaVo.VLCP
{
  /// <summary>
  /// Base for the view model of one VLCP device module. The Refresh, Apply and Reset commands are
  /// created on first access. Each one runs the subclass's RefreshData, ApplyCommand or ResetData
  /// on a background worker through Vvm.SendCommandAsync. When the worker completes,
  /// RefreshProperties is called so the UI reads the updated values. Open makes this module the
  /// selection and then runs Refresh.
  /// </summary>
  public abstract class VlcpModuleViewModel : BasicViewModel
  {
    #region ICommand

    private RelayCommand _Refresh;

    private RelayCommand _Apply;

    private RelayCommand _Reset;

    private RelayCommand _Open;

    private RelayCommand _ShowModuleFromSelection;

    #endregion ICommand

    #region abstract members

    public abstract bool Supported { get; }

    public abstract string ModuleName { get; }

    protected abstract void RefreshData(BackgroundWorker bw);

    protected abstract void ApplyCommand(string commandName, BackgroundWorker bw);

    protected abstract void ResetData(BackgroundWorker bw);

    public abstract void RefreshProperties();

    #endregion abstract members

    #region shortcut members

    public VlcpViewModel Vvm { get; set; }

    public VlcpDeviceViewModel DeviceVM { get; set; }

    /// <summary>
    /// Mvm and Vlcp are read through Vvm, so Vvm must be set before they are used.
    /// </summary>
    public ValvalinViewModel Mvm { get { return Vvm.Mvm; } }

    public Vlcp Vlcp { get { return Vvm.Vlcp; } }

    protected VlcpDevice Device { get; set; }

    #endregion shortcut members

    /// <summary>
    /// Initialized is false from the start of a Refresh until its completion callback has run
    /// RefreshProperties.
    /// </summary>
    public bool Initialized { get; set; }

    public VlcpModuleViewModel(VlcpViewModel vvm, VlcpDeviceViewModel deviceVM, VlcpDevice device)
    {
      Vvm = vvm;
      DeviceVM = deviceVM;
      Device = device;
    }

    #region ICommands

    public ICommand Refresh
    {
      get
      {
        if (_Refresh == null)
        {
          _Refresh = new RelayCommand(delegate(object param)
          {
            Initialized = false;
            Vvm.SendCommandAsync(string.Format("Refreshing {0}", ModuleName),
              delegate(object s, DoWorkEventArgs arg, BackgroundWorker bw)
              {
                RefreshData(bw);
              },
              delegate(object s, RunWorkerCompletedEventArgs arg)
              {
                RefreshProperties();
                Initialized = true;
              });
          });
        }
        return _Refresh;
      }
    }

    public ICommand Apply
    {
      get
      {
        if (_Apply == null)
        {
          _Apply = new RelayCommand(delegate(object param)
          {
            // The command parameter is the setting name that ApplyCommand switches on. It must be
            // non-null, because ToString is called on it.
            string action = param.ToString();
            string what = string.Format("Applying {0}", action);

            Vvm.SendCommandAsync(what,
              delegate(object s, DoWorkEventArgs arg, BackgroundWorker bw)
              {
                ApplyCommand(action, bw);
              },
              delegate(object s, RunWorkerCompletedEventArgs arg)
              {
                RefreshProperties();
              });
          });
        }
        return _Apply;
      }
    }

    public ICommand Reset
    {
      get
      {
        if (_Reset == null)
        {
          _Reset = new RelayCommand(delegate(object param)
          {
            Vvm.SendCommandAsync(string.Format("Resetting {0}", ModuleName),
              delegate(object s, DoWorkEventArgs arg, BackgroundWorker bw)
              {
                ResetData(bw);
              },
              delegate(object s, RunWorkerCompletedEventArgs arg)
              {
                RefreshProperties();
              });
          }
          );
        }
        return _Reset;
      }
    }

    public ICommand Open
    {
      get
      {
        if (_Open == null)
        {
          _Open = new RelayCommand(delegate(object param)
          {
            // The device and this module are selected before Refresh runs, so the refreshed module
            // is the one on show.
            Vvm.SelectedDevice = DeviceVM;
            DeviceVM.SelectedModule = this;
            Refresh.Execute(null);
          },
          param => true);
        }
        return _Open;
      }
    }

    public ICommand ShowModuleFromSelection
    {
      get
      {
        if (_ShowModuleFromSelection == null)
        {
          _ShowModuleFromSelection = new RelayCommand(param => { }, param => true);
        }
        return _ShowModuleFromSelection;
      }
    }

    #endregion ICommands
  }
}
