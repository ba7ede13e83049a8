/*
 * Drives an editor for linking ports between two switches, with InterSwitchConnectionsViewModel
 * holding the shared state. Refresh fills LeftList with one wrapper per product and selects the
 * first. Selecting a left switch rebuilds RightList from the other switches and selects one, and
 * selecting a right switch reloads the existing connections between the pair. A port's AddPort
 * command stores it as the manager's left or right pick. AddConnection then records the pair
 * through the multi-switch view model, and RemoveConnection removes a shown connection from every
 * list that holds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Input;

using ObvaVo.Switch.ViewModel;
using ObvaVo.Switch;

namespace ObvaVo.UI.Switch
{
  /// <summary>
  /// Wraps one switch port for the editor. Product links it to its switch wrapper, so its commands
  /// can tell which side it belongs to.
  /// </summary>
  public class InterSwitchPortViewModel : BasicViewModel
  {
    public InterConnectSwitchViewModel Product { get; set; }
    public PortViewModel PortVM { get; set; }
    /// <summary>
    /// The key under which the owning switch wrapper stores this port in Ports.
    /// </summary>
    public Int32 Id
    {
      get
      {
        return PortVM.Id;
      }
    }
    Boolean _IsInterSwitch { get; set; }
    /// <summary>
    /// Set while the port is part of a shown or newly added connection. It notifies only on an
    /// actual change.
    /// </summary>
    public Boolean IsInterSwitch
    {
      get
      {
        return _IsInterSwitch;
      }
      set
      {
        if (_IsInterSwitch != value)
        {
          _IsInterSwitch = value;
          NotifyPropertyChanged("IsInterSwitch");
        }
      }
    }

    public InterSwitchPortViewModel(InterConnectSwitchViewModel product, PortViewModel port)
    {
      this.Product = product;
      this.PortVM = port;
    }

    private RelayCommand _AddPort;
    /// <summary>
    /// Makes this port the pick for the side its switch is selected on. The left side is checked
    /// first. A port whose switch is not selected on either side does nothing.
    /// </summary>
    public ICommand AddPort
    {
      get
      {
        if (_AddPort == null)
        {
          _AddPort = new RelayCommand(
              param =>
              {
                if (Product.Manager.SelectedLeftSwitch == Product)
                {
                  Product.Manager.LeftPortConnection = this;
                }
                else if (Product.Manager.SelectedRightSwitch == Product)
                {
                  Product.Manager.RightPortConnection = this;
                }
              },
              param => true);
        }
        return _AddPort;
      }
    }

    private RelayCommand _Clear;
    /// <summary>
    /// Clears the pick only when this port is the current one. IsInterSwitch is left as it is.
    /// </summary>
    public ICommand Clear
    {
      get
      {
        if (_Clear == null)
        {
          _Clear = new RelayCommand(
              param =>
              {
                if (Product.Manager.LeftPortConnection == this)
                {
                  Product.Manager.LeftPortConnection = null;

                }
                else if (Product.Manager.RightPortConnection == this)
                {
                  Product.Manager.RightPortConnection = null;
                }
              },
              param => true);
        }
        return _Clear;
      }
    }
  }

  /// <summary>
  /// One shown connection between a left and a right port. It keeps the underlying
  /// InterSwitchConnection so the model entry can be removed too.
  /// </summary>
  public class InterSwitchConnectionViewModel : BasicViewModel
  {
    public InterSwitchConnectionsViewModel Manager { get; protected set; }
    public InterSwitchConnection Connection { get; protected set; }

    InterSwitchPortViewModel _Left { get; set; }
    public InterSwitchPortViewModel Left
    {
      get
      {
        return _Left;
      }
      set
      {
        _Left = value;
        NotifyPropertyChanged("Left");
      }
    }
    InterSwitchPortViewModel _Right { get; set; }
    public InterSwitchPortViewModel Right
    {
      get
      {
        return _Right;
      }
      set
      {
        _Right = value;
        NotifyPropertyChanged("Right");
      }
    }

    public InterSwitchConnectionViewModel(InterSwitchConnectionsViewModel manager, InterSwitchPortViewModel left, InterSwitchPortViewModel right, InterSwitchConnection connection)
    {
      this.Manager = manager;
      this.Left = left;
      this.Right = right;
      this.Connection = connection;
    }

    private RelayCommand _RemoveConnection;
    /// <summary>
    /// Resets both ports' flags, then removes the connection from the multi-switch view model, from
    /// the model's list and from the manager's shown list.
    /// </summary>
    public ICommand RemoveConnection
    {
      get
      {
        if (_RemoveConnection == null)
        {
          _RemoveConnection = new RelayCommand(
              param =>
              {
                Left.IsInterSwitch = false;
                Right.IsInterSwitch = false;

                Manager.Msvm.RemoveInterSwitchConnection(this);
                Manager.Msvm.Msm.InterSwitchConnections.Remove(Connection);
                Manager.InterSwitchConnections.Remove(this);
              },
              param => true);
        }
        return _RemoveConnection;
      }
    }
  }

  /// <summary>
  /// Wraps a SwitchViewModel for one side of the editor. Every selection rebuild creates new
  /// instances.
  /// </summary>
  public class InterConnectSwitchViewModel : BasicViewModel
  {
    public InterSwitchConnectionsViewModel Manager { get; set; }
    public SwitchViewModel Svm { get; set; }


    /// <summary>
    /// Port wrappers keyed by port Id, used to match stored connections to ports. It is filled by
    /// Refresh.
    /// </summary>
    public Dictionary<Int32, InterSwitchPortViewModel> Ports { get; private set; }

    /// <summary>
    /// Two groups, left then right, each holding one row of port wrappers per IO card.
    /// </summary>
    public AsyncObservableCollection<AsyncObservableCollection<AsyncObservableCollection<InterSwitchPortViewModel>>> PortsRowSets { get; set; }

    /// <summary>
    /// Derived from the manager's selections. The constructor turns changes to either selection
    /// into IsSelected notifications.
    /// </summary>
    public Boolean IsSelected
    {
      get
      {
        return (((Manager.SelectedLeftSwitch == this) || (Manager.SelectedRightSwitch == this)));
      }
    }

    public InterConnectSwitchViewModel(InterSwitchConnectionsViewModel manager, SwitchViewModel svm)
    {
      this.Manager = manager;
      this.Svm = svm;

      this.Manager.PropertyChanged += (s, arg) =>
      {
        if (arg.PropertyName == "SelectedLeftSwitch")
        {
          NotifyPropertyChanged("IsSelected");
        }
        else if (arg.PropertyName == "SelectedRightSwitch")
        {
          NotifyPropertyChanged("IsSelected");
        }
      };

      this.Ports = new Dictionary<Int32, InterSwitchPortViewModel>();
      this.PortsRowSets = new AsyncObservableCollection<AsyncObservableCollection<AsyncObservableCollection<InterSwitchPortViewModel>>>();

    }

    /// <summary>
    /// Cards alternate between the left and right groups, starting with left, and each row is
    /// inserted at the front. So cards 0 to 3 give left [card 2, card 0] and right [card 3, card
    /// 1]. A port Id repeated across cards keeps the later wrapper. The two new groups are appended
    /// to PortsRowSets without clearing it.
    /// </summary>
    public void Refresh()
    {
      Ports.Clear();
      AsyncObservableCollection<AsyncObservableCollection<InterSwitchPortViewModel>> groupL = new AsyncObservableCollection<AsyncObservableCollection<InterSwitchPortViewModel>>();
      AsyncObservableCollection<AsyncObservableCollection<InterSwitchPortViewModel>> groupR = new AsyncObservableCollection<AsyncObservableCollection<InterSwitchPortViewModel>>();
      bool alternate = true;
      foreach (IoCardViewModel iocardVm in this.Svm.IoCards)
      {
        AsyncObservableCollection<InterSwitchPortViewModel> rowset = new AsyncObservableCollection<InterSwitchPortViewModel>();
        foreach (PortViewModel portVm in iocardVm.Ports)
        {
          InterSwitchPortViewModel vm = new InterSwitchPortViewModel(this, portVm);
          this.Ports[portVm.Id] = vm;
          rowset.Add(vm);
        }
        if (alternate == true)
          groupL.Insert(0, rowset);
        else
          groupR.Insert(0, rowset);
        alternate = !alternate;
      }
      PortsRowSets.Add(groupL);
      PortsRowSets.Add(groupR);
    }
  }

  /// <summary>
  /// Central state of the editor, reached by every wrapper through its Manager reference.
  /// </summary>
  public class InterSwitchConnectionsViewModel : BasicViewModel
  {
    public MultiSwitchViewModel Msvm { get; set; }

    public AsyncObservableCollection<InterConnectSwitchViewModel> LeftList { get; set; }
    public AsyncObservableCollection<InterConnectSwitchViewModel> RightList { get; set; }

    /// <summary>
    /// Pending port picks for a new connection. AddConnection is enabled only when both are set.
    /// </summary>
    InterSwitchPortViewModel _LeftPortConnection { get; set; }
    public InterSwitchPortViewModel LeftPortConnection
    {
      get
      {
        return _LeftPortConnection;
      }
      set
      {
        _LeftPortConnection = value;
        NotifyPropertyChanged("LeftPortConnection");
      }
    }

    InterSwitchPortViewModel _RightPortConnection { get; set; }
    public InterSwitchPortViewModel RightPortConnection
    {
      get
      {
        return _RightPortConnection;
      }
      set
      {
        _RightPortConnection = value;
        NotifyPropertyChanged("RightPortConnection");
      }
    }

    public AsyncObservableCollection<InterSwitchConnectionViewModel> InterSwitchConnections { get; set; }


    InterConnectSwitchViewModel _SelectedLeftSwitch { get; set; }
    /// <summary>
    /// Re-selecting the same wrapper does nothing, and null is stored with no rebuild and no
    /// notification. Otherwise the picks and shown connections are dropped, and RightList is
    /// rebuilt from every product whose serial number differs from the new left switch. Selecting
    /// RightList's first entry then loads the connections. The field must be assigned before that,
    /// because the right setter returns early while SelectedLeftSwitch is null.
    /// </summary>
    public InterConnectSwitchViewModel SelectedLeftSwitch
    {
      get
      {
        return _SelectedLeftSwitch;
      }
      set
      {
        if (_SelectedLeftSwitch == value)
          return;

        _SelectedLeftSwitch = value;
        if (value == null)
          return;

        InterSwitchConnections.Clear();
        RightList.Clear();
        LeftPortConnection = null;
        RightPortConnection = null;
        foreach (SwitchViewModel svm in Msvm.Products)
        {
          if (svm.SwitchInfoVM.SerialNumber != this._SelectedLeftSwitch.Svm.SwitchInfoVM.SerialNumber)
          {
            InterConnectSwitchViewModel model = new InterConnectSwitchViewModel(this, svm);
            model.Refresh();
            RightList.Add(model);
          }
        }
        if (RightList.Count() > 0)
        {
          SelectedRightSwitch = RightList[0];
        }

        // Raised last, once the right side and connections are ready.
        NotifyPropertyChanged("SelectedLeftSwitch");
      }
    }
    InterConnectSwitchViewModel _SelectedRightSwitch { get; set; }
    /// <summary>
    /// Unlike the left setter there is no equality check, so re-selecting the same switch still
    /// reloads the connections.
    /// </summary>
    public InterConnectSwitchViewModel SelectedRightSwitch
    {
      get
      {
        return _SelectedRightSwitch;
      }
      set
      {
        _SelectedRightSwitch = value;
        NotifyPropertyChanged("SelectedRightSwitch");

        if ((value == null) || (SelectedLeftSwitch == null))
          return;

        LeftPortConnection = null;
        RightPortConnection = null;
        this.InterSwitchConnections.Clear();

        // The model list is updated before it is read below.
        Msvm.Msm.UpdateInterSwitchConnections();

        // A stored connection matches when its switches are the selected pair in either order. For
        // reversed ones, Swap is called on the model object in the list, and the connection is
        // then read with PortLeft on the selected left switch. All others are skipped. Example:
        // with A on the left and B on the right, B→A is swapped and A→C is skipped.
        foreach (InterSwitchConnection conn in Msvm.Msm.InterSwitchConnections)
        {
          if ((conn.SwitchLeft != SelectedLeftSwitch.Svm.Product) || (conn.SwitchRight != SelectedRightSwitch.Svm.Product))
          {
            if ((conn.SwitchLeft != SelectedRightSwitch.Svm.Product) || (conn.SwitchRight != SelectedLeftSwitch.Svm.Product))
              continue;
            else
              conn.Swap();
          }

          // A connection whose port Ids are not among the wrappers' Ports is not shown.
          if ((SelectedLeftSwitch.Ports.ContainsKey(conn.PortLeft.Id)) && (SelectedRightSwitch.Ports.ContainsKey(conn.PortRight.Id)))
          {
            InterSwitchPortViewModel vm1 = SelectedLeftSwitch.Ports[conn.PortLeft.Id];
            InterSwitchPortViewModel vm2 = SelectedRightSwitch.Ports[conn.PortRight.Id];
            vm1.IsInterSwitch = true;
            vm2.IsInterSwitch = true;
            InterSwitchConnections.Add(new InterSwitchConnectionViewModel(this, vm1, vm2, conn));
          }
        }
      }
    }

    #region methods

    /// <summary>
    /// Assigning the picks here already raises property changes during construction.
    /// </summary>
    public InterSwitchConnectionsViewModel(MultiSwitchViewModel msvm)
    {
      Msvm = msvm;

      LeftList = new AsyncObservableCollection<InterConnectSwitchViewModel>();
      RightList = new AsyncObservableCollection<InterConnectSwitchViewModel>();
      LeftPortConnection = null;
      RightPortConnection = null;
      InterSwitchConnections = new AsyncObservableCollection<InterSwitchConnectionViewModel>();
    }

    #endregion

    private RelayCommand _Refresh;
    /// <summary>
    /// Builds fresh wrappers for every product. Because they are new instances, the left setter's
    /// equality check never skips the rebuild. With no products, the lists end up empty but the
    /// previous selections remain.
    /// </summary>
    public ICommand Refresh
    {
      get
      {
        if (_Refresh == null)
        {
          _Refresh = new RelayCommand(
              param =>
              {
                LeftList.Clear();
                RightList.Clear();
                foreach (SwitchViewModel svm in Msvm.Products)
                {
                  InterConnectSwitchViewModel left = new InterConnectSwitchViewModel(this, svm);
                  left.Refresh();
                  LeftList.Add(left);
                }
                if (LeftList.Count() > 0)
                {
                  SelectedLeftSwitch = LeftList[0];
                }
              },
              param => true);
        }
        return _Refresh;
      }
    }

    private RelayCommand _AddConnection;
    /// <summary>
    /// Marks both picked ports, hands the pair to the multi-switch view model and clears the picks,
    /// which disables the command again. The can-execute check rejects a missing pick and a pair
    /// already shown with the same left and right wrappers.
    /// </summary>
    public ICommand AddConnection
    {
      get
      {
        if (_AddConnection == null)
        {
          _AddConnection = new RelayCommand(
              param =>
              {
                LeftPortConnection.IsInterSwitch = true;
                RightPortConnection.IsInterSwitch = true;
                Msvm.AddInterSwitchConnection(LeftPortConnection, RightPortConnection);

                LeftPortConnection = null;
                RightPortConnection = null;
              },
              param =>
              {
                if ((LeftPortConnection == null) || (RightPortConnection == null))
                  return false;
                bool connExist = this.InterSwitchConnections.FirstOrDefault(item => item.Left == LeftPortConnection && item.Right == RightPortConnection) != null;
                return !connExist;
              });
        }
        return _AddConnection;
      }
    }
  }

}
