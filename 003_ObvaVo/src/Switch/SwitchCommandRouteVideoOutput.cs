/*
 * Routes one video output of a switch to one input, with both numbered from 1. It builds the
 * command text sent to the switch, applies the same route to a simulated matrix and checks the
 * device reply.
 */
using System;

namespace ObvaVo.Switch
{
    public class SwitchCommandRouteVideoOutput : SwitchCommand
    {
        public int OutputIndex { get; set; }
        public int InputIndex { get; set; }

        public SwitchCommandRouteVideoOutput(int outputPortIndex, int inputPortIndex)
            : base("@VO", "Route Video Output", true)
        {
            OutputIndex = outputPortIndex;
            InputIndex = inputPortIndex;

            // Output 3 and input 5 give @VO3,5, and the sent text adds a carriage return.
            CommandName += OutputIndex.ToString() + "," + InputIndex.ToString();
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
            // Converts the ports to 0-based slots: output 3 from input 5 sets VideoRouting[2] to
            // 4.
            matrix.CrossPointMap.VideoRouting[OutputIndex - 1] = InputIndex - 1;
            Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            // Without OK> in the reply, the exception is set and Success is left unchanged.
            if (!InputText.Contains("OK>"))
            {
                Exception = new SwitchException(string.Format("Route video Output {0} to Input {1} failed", OutputIndex, InputIndex));
                return;
            }

            Success = true;
        }
    }
}
