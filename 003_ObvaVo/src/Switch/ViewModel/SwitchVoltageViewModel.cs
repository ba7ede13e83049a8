/*
 * Models one monitored supply rail with a name and a Min/Max range, and classifies every assigned
 * voltage into an alarm status. A band of 15% of the range just inside each limit gives Yellow.
 * For a rail from 10 to 14 the band is 0.6, so 9.9 gives Red, 10.3 gives Yellow, 12 gives Green
 * and 13.5 gives Yellow. Setting Status also refreshes its text form and the text colour.
 */
namespace ObvaVo.Switch.ViewModel
{
    public class SwitchVoltageViewModel : BasicViewModel
    {
        public VoltageMonitoringViewModel Vmvm { get; protected set; }

        private string _Name { get; set; }
        public string Name
        {
            get { return _Name; }
            set { _Name = value; NotifyPropertyChanged("Name"); }
        }
        private EAlarmStatus _Status { get; set; }
        public EAlarmStatus Status
        {
            get { return _Status; }
            set
            {
                _Status = value;
                NotifyPropertyChanged("Status");
                NotifyPropertyChanged("StatusStr");
                NotifyPropertyChanged("VoltageTextColor");
            }
        }
        public string StatusStr { get { return Status.ToString(); } }
        /// <summary>
        /// Black text is used only on Yellow, presumably for contrast on a light background; every
        /// other status gives White.
        /// </summary>
        public string VoltageTextColor
        {
            get
            {
                if (Status == EAlarmStatus.Yellow)
                {
                    return "Black";
                }
                else
                {
                    return "White";
                }
            }
        }

        private double _Voltage { get; set; }
        public double Voltage
        {
            get { return _Voltage; }
            set
            {
                _Voltage = value;
                // The limits themselves are not Red. With a positive band, a value exactly at Min
                // or Max falls into Yellow. If Min equals Max, the band is zero and only that
                // exact value is Green.
                if (_Voltage < Min || _Voltage > Max)
                {
                    Status = EAlarmStatus.Red;
                }
                else if (_Voltage < (Min + YellowTreshold) || _Voltage > (Max - YellowTreshold))
                {
                    Status = EAlarmStatus.Yellow;
                }
                else
                {
                    Status = EAlarmStatus.Green;
                }
                NotifyPropertyChanged("VoltageStr");
                NotifyPropertyChanged("Voltage");
            }
        }

        public double Min { get; protected set; }
        public double Max { get; protected set; }
        protected double YellowTreshold { get; set; }

        public SwitchVoltageViewModel(VoltageMonitoringViewModel vmvm, string name, double min, double max)
        {
            Vmvm = vmvm;
            Name = name;
            Min = min;
            Max = max;

            // The band is computed once from the constructor's range. Changing Min or Max later
            // through the protected setters leaves it unchanged.
            YellowTreshold = (Max - Min) * 0.15;
        }
    }
}
