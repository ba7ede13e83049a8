  /*
   * Reads the switch's two power supplies with the %DG1 command and turns the reply, or a
   * VirtualSwitch's supplies when simulated, into installed and fail flags plus a Green, Yellow or
   * Red status.
   */
  using System;
using System.Linq;

namespace ObvaVo.Switch
{
    public class SwitchCommandPowerSupplyReport : SwitchCommand
    {
        #region Properties
        public bool Power1Installed
        {
            get;
            set;
        }

        public bool Power2Installed
        {
            get;
            set;
        }

        public bool Power1Fail
        {
            get;
            set;
        }

        public bool Power2Fail
        {
            get;
            set;
        }
        #endregion

        #region CTor
        public SwitchCommandPowerSupplyReport()
            : base("%DG1", "Power Supply Report", true)
        {
        }

        #endregion

        public override bool IsSupportedByFirmware
        {
            get { return true; }
        }

        /// <summary>
        /// Copies the first two supplies of the virtual switch, so it needs at least two entries
        /// there.
        /// </summary>
        public override void Simulate(VirtualSwitch matrix)
        {
            this.Power1Installed = matrix.PowerSupplies[0].Installed;
            this.Power1Fail = matrix.PowerSupplies[0].Fail;
            this.Power2Installed = matrix.PowerSupplies[1].Installed;
            this.Power2Fail = matrix.PowerSupplies[1].Fail;
            this.Success = true;
        }
        protected override void ProcessSpecificCommandAnswer()
        {
            if (InputText.Count() == 0)
            {
                Exception = new SerialException(string.Format("Power Supply Report: Empty Input string."));
                return ;
            }

            // format is 1,1,0,1 id/nok/id/nok
            string[] split = InputText.Split(new string[] { ",", End_r_ok_r }, StringSplitOptions.RemoveEmptyEntries);
            // The reply must split into exactly four fields; for example "1,0,1,1\rOK>\r" gives 1,
            // 0, 1 and 1.
            if (split.Count() != 4)
            {
                throw new SerialException(string.Format("Power Supply Report: Invalid power supply items count ({0}). Expecting 4 items.", split.Count()));
                
            }

            // Only the text "1" counts as true; any other field value reads as false.
            this.Power1Installed = (split[0] == "1");
            this.Power1Fail = (split[1] == "1");
            this.Power2Installed = (split[2] == "1");
            this.Power2Fail = (split[3] == "1");

            // Green needs both supplies installed and working, Yellow needs one, and Red covers
            // none; for example 1,0,1,1 gives Yellow.
            Status = (Power1Installed && !Power1Fail && Power2Installed && !Power2Fail)
                ? EMonitoringStatus.Green
                : ((Power1Installed && !Power1Fail) || (Power2Installed && !Power2Fail)) ? EMonitoringStatus.Yellow : EMonitoringStatus.Red;

            Success = true;
        }
    }
}
