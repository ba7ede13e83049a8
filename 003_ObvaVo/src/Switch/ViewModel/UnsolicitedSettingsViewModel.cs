/*
 * Exposes the unsolicited message flags of a switch for binding and offers one command per flag
 * that sends that flag's current value to the switch. Each flag property reads and writes the
 * UnsolicitedSettings object directly and raises a change notification. Each command is created on
 * first access and builds a SwitchCommandSwitchConfig for its attribute with the flag's current
 * value. It sends the command through the product's primary manager, waits, then reports the
 * outcome through the parent SwitchViewModel. The commands never change the flags, so a flag must
 * be set before its command runs.
 */
using System.Windows;
using System.Windows.Input;
using ObvaVo.Switch;

namespace ObvaVo.Switch.ViewModel
{
    public class UnsolicitedSettingsViewModel : BasicViewModel
    {
        /// <summary>
        /// The parent view model, used both to reach the product's primary manager and to show
        /// status messages.
        /// </summary>
        private SwitchViewModel Svm { get; set; }
        /// <summary>
        /// Holds the flag values. Every public flag property below reads and writes this object, so
        /// its current state is what the commands send.
        /// </summary>
        private UnsolicitedSettings Settings { get; set; }

        private bool _Master { get; set; }
        public bool Master
        {
            // There is no local copy: the getter returns the value in Settings, and the setter
            // notifies under the public name so bound controls refresh.
            get { return Settings.Master; }
            set
            {
                // Setting the flag changes only the Settings object; nothing reaches the switch
                // until ToggleMaster runs.
                Settings.Master = value;
                NotifyPropertyChanged("Master");
            }
        }

        private bool _Com1 { get; set; }
        public bool Com1
        {
            get { return Settings.Com1; }
            set
            {
                Settings.Com1 = value;
                NotifyPropertyChanged("Com1");
            }
        }

        private bool _Com2 { get; set; }
        public bool Com2
        {
            get { return Settings.Com2; }
            set
            {
                Settings.Com2 = value;
                NotifyPropertyChanged("Com2");
            }
        }

        private bool _Com3 { get; set; }
        public bool Com3
        {
            get { return Settings.Com3; }
            set
            {
                Settings.Com3 = value;
                NotifyPropertyChanged("Com3");
            }
        }

        private bool _Com4 { get; set; }
        public bool Com4
        {
            get { return Settings.Com4; }
            set
            {
                Settings.Com4 = value;
                NotifyPropertyChanged("Com4");
            }
        }

        private bool _Ethernet { get; set; }
        public bool Ethernet
        {
            get { return Settings.Ethernet; }
            set
            {
                // As with the other flags, this only updates Settings; ToggleEthernet is what
                // sends the value to the switch.
                Settings.Ethernet = value;
                NotifyPropertyChanged("Ethernet");
            }
        }

        /// <summary>
        /// Toggle master unsolicited message flag
        /// </summary>
        private ICommand _ToggleMaster { get; set; }

        public ICommand ToggleMaster
        {
            get
            {
                if (_ToggleMaster == null)
                {
                    // Created on first read and cached, so every later read returns the same
                    // command. Master is sent with the ReportSolicitedMessage attribute, while the
                    // other flags use their own unsolicited attributes.
                    _ToggleMaster = new RelayCommand((param) =>
                    {
                        var cmd = new SwitchCommandSwitchConfig(
                                SwitchConfigAttributes.ReportSolicitedMessage, Master, true);
                        // The outcome is read from cmd only after this call returns with the wait
                        // of 5000, so the action runs the exchange before showing any message.
                        Svm.Product.PrimaryManager.SendCommandAndWait(cmd, 5000);
                        if (cmd.Success)
                        {
                            Svm.SetMessage(string.Format("{0} settings changed", 
                                cmd.CommandName), ObvaVo.UI.EIconType.IconOk);
                        }
                        else
                        {
                            // A failure that carries no exception shows no message, so the user
                            // sees nothing in that case.
                            if (cmd.Exception != null)
                            {
                                Svm.SetMessage(string.Format("Unable to change settings for {0}: {1}",
                                    cmd.CommandName, cmd.Exception.Message), ObvaVo.UI.EIconType.IconError);
                            }
                        }
                    });
                }
                // The cached command keeps referring to this view model's Svm and Settings for as
                // long as it lives.
                return _ToggleMaster;
            }
        }

        /// <summary>
        /// Toggle Com1 flag to enable unsolicited message
        /// </summary>
        private ICommand _ToggleCom1 { get; set; }

        public ICommand ToggleCom1
        {
            get
            {
                if (_ToggleCom1 == null)
                {
                    _ToggleCom1 = new RelayCommand((param) =>
                    {
                        // Sends the value of Com1 as read when the command executes, not when the
                        // command was created.
                        var cmd = new SwitchCommandSwitchConfig(
                                SwitchConfigAttributes.UnsolicitedCom1, Com1, true);
                        Svm.Product.PrimaryManager.SendCommandAndWait(cmd, 5000);
                        if (cmd.Success)
                        {
                            Svm.SetMessage(string.Format("{0} settings changed",
                                cmd.CommandName), ObvaVo.UI.EIconType.IconOk);
                        }
                        else
                        {
                            if (cmd.Exception != null)
                            {
                                Svm.SetMessage(string.Format("Unable to change settings for {0}: {1}",
                                    cmd.CommandName, cmd.Exception.Message), ObvaVo.UI.EIconType.IconError);
                            }
                        }
                    });
                }
                return _ToggleCom1;
            }
        }

        /// <summary>
        /// Toggle Com2 flag to enable unsolicited message
        /// </summary>
        private ICommand _ToggleCom2 { get; set; }

        public ICommand ToggleCom2
        {
            get
            {
                if (_ToggleCom2 == null)
                {
                    _ToggleCom2 = new RelayCommand((param) =>
                    {
                        // Follows the same steps as ToggleCom1, with the UnsolicitedCom2 attribute
                        // and the Com2 flag; success and failure are reported through Svm in the
                        // same way.
                        var cmd = new SwitchCommandSwitchConfig(
                                SwitchConfigAttributes.UnsolicitedCom2, Com2, true);
                        Svm.Product.PrimaryManager.SendCommandAndWait(cmd, 5000);
                        if (cmd.Success)
                        {
                            Svm.SetMessage(string.Format("{0} settings changed",
                                cmd.CommandName), ObvaVo.UI.EIconType.IconOk);
                        }
                        else
                        {
                            if (cmd.Exception != null)
                            {
                                Svm.SetMessage(string.Format("Unable to change settings for {0}: {1}",
                                    cmd.CommandName, cmd.Exception.Message), ObvaVo.UI.EIconType.IconError);
                            }
                        }
                    });
                }
                return _ToggleCom2;
            }
        }

        /// <summary>
        /// Toggle Com3 flag to enable unsolicited message
        /// </summary>
        private ICommand _ToggleCom3 { get; set; }

        public ICommand ToggleCom3
        {
            get
            {
                if (_ToggleCom3 == null)
                {
                    _ToggleCom3 = new RelayCommand((param) =>
                    {
                        // Uses the UnsolicitedCom3 attribute with the current Com3 value, with the
                        // same wait and the same reporting as the other commands.
                        var cmd = new SwitchCommandSwitchConfig(
                                SwitchConfigAttributes.UnsolicitedCom3, Com3, true);
                        Svm.Product.PrimaryManager.SendCommandAndWait(cmd, 5000);
                        if (cmd.Success)
                        {
                            Svm.SetMessage(string.Format("{0} settings changed", 
                                cmd.CommandName), ObvaVo.UI.EIconType.IconOk);
                        }
                        else
                        {
                            if (cmd.Exception != null)
                            {
                                Svm.SetMessage(string.Format("Unable to change settings for {0}: {1}",
                                    cmd.CommandName, cmd.Exception.Message), ObvaVo.UI.EIconType.IconError);
                            }
                        }
                    });
                }
                return _ToggleCom3;
            }
        }

        /// <summary>
        /// Toggle Com4 flag to enable unsolicited message
        /// </summary>
        private ICommand _ToggleCom4 { get; set; }

        public ICommand ToggleCom4
        {
            get
            {
                if (_ToggleCom4 == null)
                {
                    _ToggleCom4 = new RelayCommand((param) =>
                    {
                        // Uses the UnsolicitedCom4 attribute with the current Com4 value; a
                        // failure without an exception again shows nothing.
                        var cmd = new SwitchCommandSwitchConfig(
                                SwitchConfigAttributes.UnsolicitedCom4, Com4, true);
                        Svm.Product.PrimaryManager.SendCommandAndWait(cmd, 5000);
                        if (cmd.Success)
                        {
                            Svm.SetMessage(string.Format("{0} settings changed",
                                cmd.CommandName), ObvaVo.UI.EIconType.IconOk);
                        }
                        else
                        {
                            if (cmd.Exception != null)
                            {
                                Svm.SetMessage(string.Format("Unable to change settings for {0}: {1}",
                                    cmd.CommandName, cmd.Exception.Message), ObvaVo.UI.EIconType.IconError);
                            }
                        }
                    });
                }
                return _ToggleCom4;
            }
        }

        /// <summary>
        /// Toggle Ethernet flag to enable unsolicited message
        /// </summary>
        private ICommand _ToggleEthernet { get; set; }

        public ICommand ToggleEthernet
        {
            get
            {
                if (_ToggleEthernet == null)
                {
                    _ToggleEthernet = new RelayCommand((param) =>
                    {
                        // Uses the UnsolicitedEthernet attribute. The third constructor argument
                        // is true for every command in this class.
                        var cmd = new SwitchCommandSwitchConfig(
                                SwitchConfigAttributes.UnsolicitedEthernet, Ethernet, true);
                        Svm.Product.PrimaryManager.SendCommandAndWait(cmd, 5000);
                        if (cmd.Success)
                        {
                            Svm.SetMessage(string.Format("{0} settings changed", 
                                cmd.CommandName), ObvaVo.UI.EIconType.IconOk);
                        }
                        else
                        {
                            if (cmd.Exception != null)
                            {
                                Svm.SetMessage(string.Format("Unable to change settings for {0}: {1}",
                                    cmd.CommandName, cmd.Exception.Message), ObvaVo.UI.EIconType.IconError);
                            }
                        }
                    });
                }
                return _ToggleEthernet;
            }
        }

        #region Constructors
        /// <summary>
        /// Both arguments are stored without checks: a null Settings makes each flag property throw
        /// on access, and a null Svm makes each command throw when run.
        /// </summary>
        public UnsolicitedSettingsViewModel(SwitchViewModel svm, UnsolicitedSettings settings)
        {
            Svm = svm;
            Settings = settings;
        }
        #endregion
    }
}
