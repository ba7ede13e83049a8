/*
 * Holds one alarm's type, status and current color; a new alarm starts with status Green and no
 * color set.
 */
using System.Diagnostics;
using ObvaVo.Scripts;

namespace ObvaVo.Switch
{
    public class SwitchAlarm
    {
        public EAlarmType AlarmType { get; set; }
        public EAlarmStatus Status { get; set; }
        public string  CurrentColor { get; set; }

        public SwitchAlarm(EAlarmType alarmType)
        {
            AlarmType = alarmType;
            Status = EAlarmStatus.Green;
        }
    }
}
