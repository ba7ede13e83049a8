/*
 * Holds the display state of one fan: its name, speed and status, plus colour names derived from
 * the status for the UI. Each setter raises change notifications for itself and for the derived
 * properties that read it, so bindings to SpeedStr and both colours refresh whenever Speed or
 * FanStatus is assigned. FanMonitoringViewModel creates these objects and pushes report values
 * into them.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace ObvaVo.Switch.ViewModel
{
    /// <summary>
    /// Describes a fan with its name and values.
    /// </summary>
    public class SwitchFanViewModel : BasicViewModel
    {
        #region Properites
        public FanMonitoringViewModel Tmvm { get; protected set; }

        private string _Name { get; set; }
        /// <summary>
        /// Name of the fan
        /// e.g. "Upper-Left"
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private int _Speed { get; set; }
        /// <summary>
        /// Speed of the fan, 0 if invalid
        /// </summary>
        public int Speed
        {
            get
            {
                return _Speed;
            }
            set
            {
                _Speed = value;
                // SpeedStr has no setter and is computed from Speed, so its notification has to be
                // raised here or its bindings would show stale text.
                NotifyPropertyChanged("SpeedStr");
                NotifyPropertyChanged("Speed");
            }
        }
        /// <summary>
        /// The value -99 shows as two blanks; anything else is zero-padded to at least four digits,
        /// e.g. 850 becomes "0850", 12345 stays "12345" and -5 becomes "-0005".
        /// </summary>
        public string SpeedStr { get { if (Speed == -99) return "  "; return Speed.ToString("D4"); } }


        private EFanStatus _FanStatus { get; set; }
        /// <summary>
        /// Status of the fan, e.g. whether fan is OK or defect
        /// </summary>
        public EFanStatus FanStatus
        {
            get { return _FanStatus; }
            set
            {
                _FanStatus = value;
                NotifyPropertyChanged("FanStatus");
                // Both colour properties are computed from FanStatus, so they are announced
                // together with it.
                NotifyPropertyChanged("FanStatusColor");
                NotifyPropertyChanged("FanStatusTextColor");
            }
        }

        public string FanStatusColor
        {
            get
            {
                // Normal gives green, Low and High give yellow, and RotorLocked or any other value
                // falls through to red.
                switch (FanStatus)
                {
                    case EFanStatus.Normal: return "Green";
                    case EFanStatus.Low: return "Yellow";
                    case EFanStatus.High: return "Yellow";
                    case EFanStatus.RotorLocked: return "Red";
                    default: return "Red";
                }
            }
        }

        public string FanStatusTextColor
        {
            get
            {
                // Black text appears only on the yellow statuses; every other status, including
                // unknown values, uses white.
                switch (FanStatus)
                {
                    case EFanStatus.Normal: return "White";
                    case EFanStatus.Low: return "Black";
                    case EFanStatus.High: return "Black";
                    case EFanStatus.RotorLocked: return "White";
                    default: return "White";
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Only the owner and name are stored; Speed and FanStatus keep their default values until
        /// the first report arrives.
        /// </summary>
        public SwitchFanViewModel(FanMonitoringViewModel tmvm, string name, int min, int max)
        {
            this.Tmvm = tmvm;
            this.Name = name;
        }
        #endregion


    }
}
