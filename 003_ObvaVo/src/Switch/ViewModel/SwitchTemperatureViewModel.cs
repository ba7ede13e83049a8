/*
 * Temperature monitoring for the switch. Each SwitchTemperatureViewModel holds one sensor reading,
 * classifies it into an alarm status against its own range and formats it in the chosen unit.
 * TemperatureMonitoringViewModel owns the power-supply, core and I/O card sensors, copies readings
 * into them on every TemperatureUpdate report and forwards power-supply alarms to the
 * SwitchViewModel. Sync must be called to rebuild the card sensors whenever the switch's card list
 * changes, because readings are matched to cards by position. FilterReplacementMonitoringViewModel
 * mirrors the air-filter report.
 */
using System;
using System.CodeDom;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Windows.Controls;
using ObvaVo.Switch;
using ObvaVo.Switch.ViewModel;
using System.CodeDom.Compiler;
using ObvaVo.UI;

namespace ObvaVo.Switch.ViewModel
{
    #region Monitoring View Model
    #region SwitchTemperatureViewModel

    public class SwitchTemperatureViewModel : BasicViewModel
    {
        public TemperatureMonitoringViewModel Tmvm { get; protected set; }
        private string _Name { get; set; }
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                NotifyPropertyChanged("Name");
            }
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
            }
        }

        /// <summary>
        /// The value -99 marks a sensor with no reading and is shown in grey regardless of status;
        /// otherwise the status enum name is returned as the color string.
        /// </summary>
        public string StatusStr
        {
            get
            {
                if (Temperature == -99) return "LightGray";
                return Status.ToString();
            }
        }

        private int _Temperature { get; set; }
        public int Temperature
        {
            get { return _Temperature; }
            set
            {
                // The field is stored before Status is set because the Status setter raises
                // StatusStr, which reads Temperature.
                _Temperature = value;
                // Example with the power-supply range -20 to 75 and a yellow margin of 9: below
                // -75 is Black, so the -99 marker is Black. Below -20 or above 75 is Red, -20 to
                // -12 or 67 to 75 is Yellow, and -11 to 66 is Green.
                if (_Temperature < -75) Status = EAlarmStatus.Black;
                else if (_Temperature < Min || _Temperature > Max)
                    Status = EAlarmStatus.Red;
                else if (_Temperature < Min + YellowTreshold || _Temperature > Max - YellowTreshold)
                    Status = EAlarmStatus.Yellow;
                else
                    Status = EAlarmStatus.Green;
                NotifyPropertyChanged("TemperatureTextColor");
                NotifyPropertyChanged("TemperatureStr");
                NotifyPropertyChanged("Temperature");
            }
        }

        public string TemperatureStr
        {
            get
            {
                // Blank for the -99 no-reading marker.
                if (Temperature == -99) return "  ";
                if (Tmvm.TemperatureUnit == ETemperatureUnit.Farenheit)
                {
                    // Conversion truncates toward zero: 25 C gives 77, and -19 C gives -2.2, shown
                    // as -2.
                    int f = (int) (1.8*Temperature + 32);
                    return f.ToString();
                }
                // Celsius is padded to two digits, e.g. 5 as 05 and -5 as -05.
                return Temperature.ToString("D2");
            }
        }

        public string TemperatureTextColor
        {
            get
            {
                if (Status == EAlarmStatus.Yellow) return "Black";
                return "White";
            }
        }

        public int Min { get; protected set; }

        public int Max { get; protected set; }

        protected double PercentThreshold { get; set; }

        protected int YellowTreshold { get; set; }

        public SwitchTemperatureViewModel(TemperatureMonitoringViewModel tmvm, string name, int min, int max, int percentThreshold)
        {
            Tmvm = tmvm;
            Name = name;
            Min = min;
            Max = max;
            PercentThreshold = percentThreshold / 100.0;
            // The yellow margin is a percentage of Max, not of the range, and is truncated: 75 *
            // 0.13 = 9.75 gives 9, and 100 * 0.10 gives 10.
            YellowTreshold = (int)(Max * PercentThreshold);
            // Each sensor listens to its monitor, so a unit change re-renders TemperatureStr
            // without waiting for a new reading.
            Tmvm.PropertyChanged += (s, arg) =>
            {
                if (arg.PropertyName == "TemperatureUnit")
                {
                    NotifyPropertyChanged("TemperatureStr");
                }
            };
        }
    }

    #endregion

    #region TemperatureMonitoringViewModel

    public class TemperatureMonitoringViewModel : BasicViewModel
    {

        /// <summary>
        /// Per-sensor limits in degrees Celsius; the percent threshold sets the yellow band inside
        /// each limit, as worked out in SwitchTemperatureViewModel.
        /// </summary>
        protected const int IoCardMinTemp = -20;
        protected const int IoCardFaultTemp = 75;
        protected const int IoCardPercentThreshold = 13;

        protected const int CrossPointMinTemp = -20;
        protected const int CrossPointFaultTemp = 100;
        protected const int CrossPointPercentThreshold = 10;

        protected const int PowerSupplyMinTemp = -20;
        protected const int PowerSupplyFaultTemp = 75;
        protected const int PowerSupplyPercentThreshold = 13;

        private SwitchViewModel Svm { get; set; }

        public SwitchTemperatureViewModel PS1 { get; protected set; }

        public SwitchTemperatureViewModel PS2 { get; protected set; }

        public SwitchTemperatureViewModel Core { get; protected set; }

        public ObservableCollection<SwitchTemperatureViewModel> IoCards { get; protected set; }

        protected ETemperatureUnit _TemperatureUnit { get; set; }
        public ETemperatureUnit TemperatureUnit
        {
            get { return _TemperatureUnit; }
            set
            {
                _TemperatureUnit = value;
                NotifyPropertyChanged("TemperatureUnit");
                NotifyPropertyChanged("TemperatureUnitStr");
            }
        }

        public string TemperatureUnitStr
        {
            get
            {
                if (TemperatureUnit == ETemperatureUnit.Celsius) return "C";
                return "F";
            }
        }

        public TemperatureMonitoringViewModel(SwitchViewModel svm)
        {
            Svm = svm;
            // The unit is set before any sensor exists, so no sensor is notified here; the sensors
            // read it each time they format a value.
            TemperatureUnit = Svm.Msvm.SwitchSettingsOptions.TemperatureUnit;
            PS1 = new SwitchTemperatureViewModel(this, "PS-1", PowerSupplyMinTemp, PowerSupplyFaultTemp, PowerSupplyPercentThreshold);
            PS2 = new SwitchTemperatureViewModel(this, "PS-2", PowerSupplyMinTemp, PowerSupplyFaultTemp, PowerSupplyPercentThreshold);
            Core = new SwitchTemperatureViewModel(this, "Core", CrossPointMinTemp, CrossPointFaultTemp, CrossPointPercentThreshold);
            IoCards = new ObservableCollection<SwitchTemperatureViewModel>();

            Svm.Product.PrimaryMonitoring.TemperatureUpdate += (SwitchCommandTemperatureReport tempInfo) =>
            {

                // A missing power supply gets the -99 marker and a Black alarm; an installed one
                // forwards the status its reading just produced.
                if (Svm.PowerSupplyMonitoring.Power1Installed)
                {
                    PS1.Temperature = tempInfo.PowerSupply1Temperature;
                    Svm.SetAlarmStatus(EAlarmType.PS1_Temp, PS1.Status);
                }
                else
                {
                    PS1.Temperature = -99;
                    Svm.SetAlarmStatus(EAlarmType.PS1_Temp, EAlarmStatus.Black);
                }


                if (Svm.PowerSupplyMonitoring.Power2Installed)
                {
                    PS2.Temperature = tempInfo.PowerSupply2Temperature;
                    Svm.SetAlarmStatus(EAlarmType.PS2_Temp, PS2.Status);
                }
                else
                {
                    PS2.Temperature = -99;
                    Svm.SetAlarmStatus(EAlarmType.PS2_Temp, EAlarmStatus.Black);
                }

                // The core reading updates only the displayed status; no alarm is sent to Svm for
                // it.
                Core.Temperature = tempInfo.CrossPointChipTemperature;

                int i = 0;
                // Readings are matched to cards by position. Cards past the end of the report keep
                // their previous value and extra readings are ignored, so an empty IoCards list
                // drops every card reading until Sync runs.
                foreach (var ioCard in IoCards)
                {
                    if (i < tempInfo.IoCardTemperatures.Count())
                        ioCard.Temperature = tempInfo.IoCardTemperatures[i];
                    i++;
                }

            };

        }

        /// <summary>
        /// Rebuilds the card sensors from Svm.IoCards as fresh objects, so earlier card readings
        /// are gone until the next report; the notifications refresh bindings to all four members.
        /// </summary>
        public void Sync()
        {
            IoCards.Clear();
            foreach (IoCardViewModel io in Svm.IoCards)
            {
                IoCards.Add(new SwitchTemperatureViewModel(this, String.Format("IoCard #{0}", io.Id), IoCardMinTemp, IoCardFaultTemp,
                    IoCardPercentThreshold));
            }
            NotifyPropertyChanged("PS1");
            NotifyPropertyChanged("PS2");
            NotifyPropertyChanged("Core");
            NotifyPropertyChanged("IoCards");
        }
    }

    #endregion

    #region Filter Replacement Monitoring VM

    public class FilterReplacementMonitoringViewModel : BasicViewModel
    {
        private SwitchViewModel Svm { get; set; }

        private int _RemainingDays { get; set; }
        public int RemainingDays
        {
            get { return _RemainingDays; }
            set
            {
                _RemainingDays = value;
                NotifyPropertyChanged("RemainingDays");
            }
        }

        private EFilterStatus _FilterStatus { get; set; }
        public EFilterStatus FilterStatus
        {
            get { return _FilterStatus; }
            set
            {
                _FilterStatus = value;
                NotifyPropertyChanged("FilterStatus");
            }
        }

        public FilterReplacementMonitoringViewModel(SwitchViewModel svm)
        {
            Svm = svm;
            // Each air-filter report's remaining days and status are copied into the bound
            // properties as it arrives.
            Svm.Product.PrimaryMonitoring.AirFilterUpdate += (SwitchCommandAirFilterReport afInfo) =>
            {
                RemainingDays = afInfo.DaysBeforeReplacement;
                FilterStatus = afInfo.FilterStatus;
            };
        }
    }

    #endregion
    #endregion
}
