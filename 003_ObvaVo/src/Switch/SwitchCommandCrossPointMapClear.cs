/*
 * Clears the switch's crosspoint map with command %XX; in simulation only the virtual matrix's
 * video map is cleared, and any device answer counts as success.
 */
using System.Diagnostics;

namespace ObvaVo.Switch
{
    public class SwitchCommandCrossPointMapClear : SwitchCommand
    {
        public SwitchCommandCrossPointMapClear() : base("%XX", "Clear CrossPoint Map", true) { }

        public override bool IsSupportedByFirmware
        {
            get { return true; }
        }

        public override void Simulate(VirtualSwitch matrix)
        {
            matrix.CrossPointMap.ClearVideo();
            Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            Success = true;
        }
    }
}
