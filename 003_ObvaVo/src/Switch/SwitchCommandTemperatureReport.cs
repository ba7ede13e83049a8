/*
 * Requests a temperature report with "%ST" and parses it into power supply, cross-point chip and
 * per-card I/O temperatures; when simulating, it copies them from a VirtualSwitch instead. Both
 * paths end in UpdateStatus, which turns the readings into a Red, Yellow or Green monitoring
 * status. Rejected answers are stored as a SerialException and leave Success unset.
 */
using System.Linq;
using System.Collections.Generic;

namespace ObvaVo.Switch
{
    public class SwitchCommandTemperatureReport : SwitchCommand
    {
        #region Construction & Destruction
        public SwitchCommandTemperatureReport()
            : base(TemperatureReport, "Temperature Report", waitForResult: true)
        {
            IoCardTemperatures = new List<int>();
        }
        #endregion //Construction & Destruction

        #region Public Properties
        public int PowerSupply1Temperature { get; protected set; }
        public int PowerSupply2Temperature { get; protected set; }
        public int CrossPointChipTemperature { get; protected set; }
        public List<int> IoCardTemperatures { get; protected set; }
        #endregion //Public Properties

        #region Protected Const & Fields
        protected const string TemperatureReport = "%ST";
        #endregion //Protected Const & Fields

        #region Abstract and Virtual Methods

        public override bool IsSupportedByFirmware
        {
            get { return true; }
        }

        public override void Simulate(VirtualSwitch matrix)
        {
            // Reads entries 0 and 1 of PowerSupplies, so the virtual switch must have at least two
            // power supplies.
            PowerSupply1Temperature = matrix.PowerSupplies[0].Temperature;
            PowerSupply2Temperature = matrix.PowerSupplies[1].Temperature;
            CrossPointChipTemperature = matrix.Temperature;

            // Cleared before filling, so repeated runs replace the card list rather than append to
            // it.
            IoCardTemperatures.Clear();
            foreach(IoCardInfo io in matrix.IoCards)
            {
                IoCardTemperatures.Add(io.Temperature);
            }

            UpdateStatus();
            Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            if (InputText.Count() == 0)
            {
                Exception = new SerialException(string.Format("Temperature report: Empty Input string.", InputText));
                return;
            }

            // Commas and the End_r_ok_r terminator both split the answer, and empty pieces are
            // dropped.
            var split = InputText.Split(new string[] { ",", End_r_ok_r }, System.StringSplitOptions.RemoveEmptyEntries);
            if (split.Count() < 3)
            {
                Exception = new SerialException(string.Format("Temperature Report: Invalid Temperature Input items count ({0}). Expecting 23 or 9 items.", split.Count()));
                return;
            }
            // The first three fields are power supply 1, power supply 2 and the cross-point chip,
            // and the rest are I/O card readings. So 23 fields give 20 cards and 9 fields give 6.
            if (split.Count() != 23 && split.Count() != 9)
            {
                Exception = new SerialException(string.Format("Temperature Report: Invalid Serial Input items count ({0}). Expecting 23 or 9 items.", split.Count()));
                return;
            }

            IoCardTemperatures.Clear();
            PowerSupply1Temperature = int.Parse(split[0]);
            PowerSupply2Temperature = int.Parse(split[1]);
            CrossPointChipTemperature = int.Parse(split[2]);

            // Adds fields from split[3] onward in order, so card i of the list comes from field 3
            // + i.
            for (int i = 0; i < split.Count() - 3; ++i)
            {
                if (i < split.Count())
                {
                    IoCardTemperatures.Add(int.Parse(split[3 + i]));
                }
            }

            UpdateStatus();
            Success = true;
        }

        /* Temperature
        Green: OK ( -49˚C&~89˚C)
        Red: NG (-50˚C or 90˚C~)
        */

        private void UpdateStatus()
        {
            // A reading of -99 counts as OK for the power supplies and I/O cards but not for the
            // cross-point chip. Any other value must lie strictly between -50 and 90, so 89 passes
            // and 90 fails.
            bool isPw1TempOk = (PowerSupply1Temperature == -99) || ((PowerSupply1Temperature > -50) && (PowerSupply1Temperature < 90));
            bool isPw2TempOk = (PowerSupply2Temperature == -99) || ((PowerSupply2Temperature > -50) && (PowerSupply2Temperature < 90));
            bool isXpTempOk = ((CrossPointChipTemperature > -50) && (CrossPointChipTemperature < 90));

            // Power supply or cross-point faults take priority and give Red without the cards
            // being checked.
            if (!isPw1TempOk || !isPw2TempOk || !isXpTempOk)
            {
                Status = EMonitoringStatus.Red;
                return;
            }


            // Card faults alone give Yellow. Example: supplies at 45 and -99, chip at 60, cards at
            // 40 and 95; the first three pass, 95 fails, so Status becomes Yellow.
            var isIoTempOk = true;
            IoCardTemperatures.ForEach(ioCardTemp => {
                if (ioCardTemp != -99 && ((ioCardTemp <= -50) || (ioCardTemp >= 90)))
                    isIoTempOk = false;
                });

            if (!isIoTempOk)
            {
                Status = EMonitoringStatus.Yellow;
                return;
            }
            Status = EMonitoringStatus.Green;
        }
        #endregion //Abstract and Virtual Methods
    }
}
