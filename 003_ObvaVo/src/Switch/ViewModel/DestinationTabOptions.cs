/*
 * View models for the tabs of a multi-switch screen. DestinationTabOptions tracks one destination
 * port (PortTo), the source connected to it (PortFrom) and a source picked in the UI
 * (SelectedPortFrom). Its two commands change the connection through Msvm.SetConnection, update
 * PortFrom and post a message to Msvm.Logger. The quick connection and source tab classes hold no
 * state and ignore the view model passed to them.
 */
using System;
using System.Windows.Input;
using ObvaVo;
using ObvaVo.Scripts;
using ObvaVo.UI;

namespace ObvaVo.Switch.ViewModel
{
    public class DestinationTabOptions : BasicViewModel
    {
        private PortViewModel _PortFrom { get; set; }
        private ICommand removePortCommand;
        private ICommand addPortCommand;

        protected internal MultiSwitchViewModel Msvm { get; set; }

        public PortViewModel PortFrom
        {
            get
            {
                return _PortFrom;
            }
            set
            {
                // Change notification fires only when a different instance is assigned;
                // reassigning the same object is silent.
                if (!object.ReferenceEquals(_PortFrom, value))
                {
                    _PortFrom = value;
                    NotifyPropertyChanged("PortFrom");
                }
            }
        }

        private PortViewModel _PortTo { get; set; }
        private PortViewModel _SelectedPortFrom { get; set; }

        public PortViewModel PortTo
        {
            get
            {
                return _PortTo;

            }
            set
            {
                if (!object.ReferenceEquals(_PortTo, value))
                {
                    _PortTo = value;
                    NotifyPropertyChanged("PortTo");
                }
            }
        }

        public PortViewModel SelectedPortFrom
        {
            get
            {
                return _SelectedPortFrom;

            }
            set
            {
                if (!object.ReferenceEquals(_SelectedPortFrom, value))
                {
                    _SelectedPortFrom = value;
                    NotifyPropertyChanged("SelectedPortFrom");
                }
            }
        }

        public ICommand RemovePortCommand
        {
            get
            {
                // Created on first access and cached, so bindings always get the same command
                // instance; both commands can execute only while PortTo is set.
                if (removePortCommand == null)
                    removePortCommand = new RelayCommand(
                        param => {
                            // The connection is cleared on the switch first, then PortFrom is
                            // reset so the view stops showing a source.
                            Msvm.SetConnection(null, PortTo);
                            PortFrom = null;

                            Msvm.Logger.SetMessage(String.Format("Port {0} is not disconnected", PortTo.Id), EIconType.IconOk, "");
                        },
                        param => PortTo!=null );

                return removePortCommand;
            }
        }

        public ICommand AddPortCommand
        {
            get
            {
                if (addPortCommand == null)
                    addPortCommand = new RelayCommand(
                        param =>
                        {
                            // The parameter must be a PortViewModel or null: any other type makes
                            // the cast throw, while null leaves the connection and PortFrom
                            // untouched.
                            PortViewModel portFrom = (PortViewModel)param;
                            if (portFrom == null)
                                return;
                            Msvm.SetConnection(portFrom?? null, PortTo);
                            // Set after SetConnection and before the message, so the log shows the
                            // new source's Id.
                            PortFrom = portFrom;

                            Msvm.Logger.SetMessage(String.Format("Port {0} is now connected to port {1}.", PortTo.Id, PortFrom.Id), EIconType.IconOk, "");
                        },
                        param => PortTo != null);

                return addPortCommand;
            }
        }

        public DestinationTabOptions(MultiSwitchViewModel msvm)
        {
            this.Msvm = msvm;
        }
    }

    /// <summary>
    /// Options of the quick connection tab.
    /// </summary>
    public class QuickConnectionTabOptions : BasicViewModel
    {
        public QuickConnectionTabOptions(MultiSwitchViewModel msvm)
        {
        }
    }

    /// <summary>
    /// Options of the source tab.
    /// </summary>
    public class SourceTabOptions : BasicViewModel
    {
        public SourceTabOptions(MultiSwitchViewModel msvm)
        {
        }
    }
}
