/*
 * Sends the text command %DS followed by mode and delay to load a routing demo, and reports
 * success only when the reply holds nothing but carriage returns and OK> prompts.
 */
using System;
using System.Linq;

namespace ObvaVo.Switch
{
    public class SwitchCommandRoutingDemo : SwitchCommand
    {
        public int Mode { get; protected set; }
        public int Delay { get; protected set; }

        public SwitchCommandRoutingDemo(int mode, int delay)
            : base(string.Format("%DS{0},{1}", mode.ToString(), delay.ToString()), "Load Routing Demo", true)
        {
            this.Mode = mode;
            this.Delay = delay;
        }

        public override bool IsSupportedByFirmware
        {
            get { return true; }
        }


        /// <summary>
        /// Simulation records the demo mode and reports success.
        /// </summary>
        public override void Simulate(VirtualSwitch matrix)
        {
            matrix.DemoMode = this.Mode;

            this.Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            // Splitting on "\r" and "OK>" drops empty pieces, so a bare prompt reply yields
            // nothing and succeeds, while any other text sets the exception.
            var InputParams = this.InputText.Split(new string[] { "\r", "OK>" }, StringSplitOptions.RemoveEmptyEntries);
            if (InputParams.Count() > 0)
            {
                // The exception carries both the sent text and the received text.
                this.Exception = new SwitchCommandException("SwitchCommandRoutingDemo", string.Format("Unable to apply routing demo '{0}'", Mode), this.OutputText, this.InputText);
            }
            else
            {
                this.Success = true;
            }
        }
    }
}
