/*
 * Copies power-supply reports from the product's primary monitoring into four bindable flags and
 * turns them into alarm colours on the owning switch view model. The constructor subscribes to
 * PowerSupplyUpdate. Each update first assigns the installed and fail flags, which raises change
 * notifications. It then sets the PS1_Fail and PS2_Fail alarms: Black when that supply is not
 * installed, Red when it is installed and failing, and Green otherwise.
 */
namespace ObvaVo.Switch.ViewModel
{
    public class PowerSupplyMonitoringViewModel : BasicViewModel
    {
        private SwitchViewModel Svm { get; set; }

        private bool _Power1Installed { get; set; }
        public bool Power1Installed
        {
            get { return _Power1Installed; }
            set { _Power1Installed = value; NotifyPropertyChanged("Power1Installed"); }
        }
        private bool _Power1Fail { get; set; }
        public bool Power1Fail
        {
            get { return _Power1Fail; }
            set { _Power1Fail = value; NotifyPropertyChanged("Power1Fail"); }
        }

        private bool _Power2Installed { get; set; }
        public bool Power2Installed
        {
            get { return _Power2Installed; }
            set { _Power2Installed = value; NotifyPropertyChanged("Power2Installed"); }
        }
        private bool _Power2Fail { get; set; }
        public bool Power2Fail
        {
            get { return _Power2Fail; }
            set { _Power2Fail = value; NotifyPropertyChanged("Power2Fail"); }
        }

        public PowerSupplyMonitoringViewModel(SwitchViewModel svm)
        {
            Svm = svm;

            // The constructor reads Svm.Product.PrimaryMonitoring at once, so the switch view
            // model must already have its product and monitoring objects when this view model is
            // built.
            Svm.Product.PrimaryMonitoring.PowerSupplyUpdate += (psInfo) =>
            {
                // The flags are stored before the alarm checks because those checks read the
                // properties back rather than psInfo.
                Power1Installed = psInfo.Power1Installed;
                Power1Fail = psInfo.Power1Fail;
                Power2Installed = psInfo.Power2Installed;
                Power2Fail = psInfo.Power2Fail;

                // Checking Installed first means that a fail flag on an absent supply shows Black,
                // not Red. For example, Power1Installed false with Power1Fail true still gives
                // Black.
                if (Power1Installed)
                {
                    Svm.SetAlarmStatus(EAlarmType.PS1_Fail, (Power1Fail ? EAlarmStatus.Red : EAlarmStatus.Green));
                }
                else
                {
                    Svm.SetAlarmStatus(EAlarmType.PS1_Fail, EAlarmStatus.Black);
                }

                if (Power2Installed)
                {
                    Svm.SetAlarmStatus(EAlarmType.PS2_Fail, (Power2Fail ? EAlarmStatus.Red : EAlarmStatus.Green));
                }
                else
                {
                    Svm.SetAlarmStatus(EAlarmType.PS2_Fail, EAlarmStatus.Black);
                }
            };

        }
    }

}
