/*
 * Builds the switch command that sets the RS-232 routing source of one output. In simulation it
 * makes the same change on a VirtualSwitch, and it judges a real answer by whether it contains
 * OK>.
 */
using System;

namespace ObvaVo.Switch
{
    public class SwitchCommandRs232RoutingMapSet : SwitchCommand
    {
        public int OutputIndex { get; set; }
        public ERs232RoutingSource Source { get; set; }

        public SwitchCommandRs232RoutingMapSet(int outputPortIndex, ERs232RoutingSource source)
            : base("@RO", "Route Video Output", true)
        {
            OutputIndex = outputPortIndex;
            Source = source;

            // The text is @RO, the output number, a comma and the source's numeric value. For
            // output 2 and a source whose value is 3, OutputText is "@RO2,3" followed by a
            // carriage return.
            CommandName += OutputIndex + "," + ((int)Source);
            OutputText = CommandName + "\r";
        }

        public override bool IsSupportedByFirmware
        {
            get
            {
                return true;
            }
        }

        public override void Simulate(VirtualSwitch matrix)
        {
            // OutputIndex is 1-based, so output 1 is stored at element 0.
            matrix.CrossPointMap.RS232Routing[OutputIndex - 1] = Source;
            Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            // If OK> is missing, the answer sets Exception and returns, and Success is left unset
            // here.
            if (!InputText.Contains("OK>"))
            {
                Exception = new SwitchException(
                    String.Format("Route video Output {0} to Source '{1}' failed",
                        OutputIndex, Source));
                return;
            }

            Success = true;
        }
    }
}
