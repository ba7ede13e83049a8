/*
 * Sends the alarm report query and turns the switch's comma-separated answer into the Alarms list
 * of strings. In simulation it copies a virtual switch's alarm list instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVo.Switch
{
    public class SwitchCommandAlarmReport : SwitchCommand
    {
        public List<string> Alarms = new List<string>();

        public SwitchCommandAlarmReport()
            : base("%DG4", "Alarm Report", true)
        {
        }

        public override bool IsSupportedByFirmware
        {
            get { return true; }
        }

        public override void Simulate(VirtualSwitch matrix)
        {
            // Clearing first means a reused command holds only the simulated switch's current
            // alarms.
            Alarms.Clear();

            foreach (var alarm in matrix.Alarms)
            {
                Alarms.Add(alarm);
            }

            Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {

            // An empty answer is recorded as a SerialException, and Success stays unset.
            if (InputText.Count() == 0)
            {
                this.Exception = new SerialException(String.Format("Alarm Report: Empty Input string.", this.InputText)); return;
            }
            // Splitting on commas and on the End_r_ok_r terminator, with empty entries dropped,
            // turns an answer such as "A,B" followed by the terminator into the two alarms A and
            // B.
            var ar = InputText.Split(new string[] { ",", End_r_ok_r }, StringSplitOptions.RemoveEmptyEntries);
            Alarms.Clear();
            if (ar != null)
            {
                foreach (var alarm in ar)
                {
                    Alarms.Add(alarm);
                }
            }

            Success = true;
        }
    }
}
