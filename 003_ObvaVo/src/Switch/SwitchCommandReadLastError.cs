  /*
   * Asks the switch for its last error with %RE and keeps the first piece of the reply, or the
   * virtual switch's LastError when simulated.
   */
  using System;
using System.Linq;

namespace ObvaVo.Switch
{
    public class SwitchCommandReadLastError : SwitchCommand
    {
        #region Constants
        public const string ReadLastError = "%RE";
        #endregion
        #region Properties

        public string CommandWithError { get; protected set; }

        #endregion

        #region C'Tor

        public SwitchCommandReadLastError()
            : base("%RE", "Read Last Error", true)
        {
        }

        #endregion

        public override bool IsSupportedByFirmware
        {
            get { return true; }
        }

        public override void Simulate(VirtualSwitch matrix)
        {
            CommandWithError = matrix.LastError;
            Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            // Splitting on CR and "OK>" removes the reply's framing; for example "%XY\rOK>\r"
            // gives "%XY", and a reply with nothing else gives "No error".
            string[] split = InputText.Split(new string[] { End_r, "OK>" }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Count() > 0)
            {
                CommandWithError = split[0];
            }
            else
            {
                CommandWithError = "No error";
            }
            Success = true;
        }

    }
}
