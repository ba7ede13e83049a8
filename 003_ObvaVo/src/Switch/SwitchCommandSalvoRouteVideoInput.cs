/*
 * Defines the salvo video input route command, which reports itself as unsupported by firmware.
 * Simulating it throws NotSupportedException, and its answer processing does nothing, so Success
 * is never set here.
 */
using System;
using System.Xml.Serialization;

namespace ObvaVo.Switch
{
    public class SwitchCommandSalvoRouteVideoInput : SwitchCommand
    {
        public SwitchCommandSalvoRouteVideoInput() : base("@VI", "Salvo Route Video Input", true)
        {
        }

        public override bool IsSupportedByFirmware { get { return false; } }
        public override void Simulate(VirtualSwitch matrix)
        {
            throw new NotSupportedException("Simulation not supported for this function");
        }

        protected override void ProcessSpecificCommandAnswer()
        {
        }
    }
}
