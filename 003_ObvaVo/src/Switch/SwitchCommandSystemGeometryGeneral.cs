/*
 * Queries general system geometry by sending "%SG0" followed by a carriage return. It reads three
 * comma-separated integers from the answer: frame size, switching mode and total installed ports.
 * Simulate copies the same three values from a VirtualSwitch instead. On a malformed answer the
 * parser stores a SwitchCommandException and returns without setting Success.
 */
using System.Linq;

namespace ObvaVo.Switch
{
    public class SwitchCommandSystemGeometryGeneral : SwitchCommand
    {
        #region Construction & Destruction
        public SwitchCommandSystemGeometryGeneral()
            : base("%SG0", "System Geometry: General Info", waitForResult: true)
        {
            OutputText = CommandName + "\r";
        }
        #endregion //Construction & Destruction

        #region Public Properties
        public EFrameSize FrameSize { get; protected set; }
        public ESystemMode SwitchingMode { get; protected set; }
        public int TotalInstalledPorts { get; protected set; }
        #endregion //Public Properties

        #region Abstract and Virtual Methods

        public override bool IsSupportedByFirmware
        {
            get { return true; }
        }

        public override void Simulate(VirtualSwitch matrix)
        {
            FrameSize = matrix.FrameSize;
            SwitchingMode = matrix.CurrentSwitchingMode;
            TotalInstalledPorts = matrix.TotalPortInstalled;
            Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            // Carriage returns, the "OK>" prompt and commas all act as separators, and empty
            // pieces are dropped. For example, "2,1,64" followed by a carriage return and "OK>"
            // yields "2", "1" and "64".
            var split = InputText.Split(new string[] { "\r", "OK>", "," }, System.StringSplitOptions.RemoveEmptyEntries);
            // Exactly three fields are required; any other count stops parsing here before any
            // property is touched.
            if (split.Count() != 3)
            {
                Exception = new SwitchCommandException(CommandDescription, "Invalid Input parameter count (expecting 5)", OutputText, InputText);
                return;
            }
            int frameSize;
            if (int.TryParse(split[0], out frameSize))
            {
                // The cast accepts any integer, whether or not EFrameSize defines a member for it;
                // the same holds for the switching mode below.
                FrameSize = (EFrameSize) frameSize;
            }
            else
            {
                // Parsing stops at the first bad field, so fields parsed before it keep their new
                // values while Success stays unset.
                Exception = new SwitchCommandException(CommandDescription, "Invalid Switch Size", OutputText, InputText);
                return;
            }
            int switchingMode;
            if (int.TryParse(split[1], out switchingMode))
            {
                SwitchingMode = (ESystemMode)switchingMode;
            }
            else
            {
                Exception = new SwitchCommandException(CommandDescription, "Invalid Switching Mode", OutputText, InputText);
                return;
            }
            int totalInstalledPorts;
            if (int.TryParse(split[2], out totalInstalledPorts))
            {
                TotalInstalledPorts = totalInstalledPorts;
            }
            else
            {
                Exception = new SwitchCommandException(CommandDescription, "Invalid total installed Ports", OutputText, InputText);
                return;
            }

            Success = true;
        }
        #endregion //Virtual Methods
    }
}
