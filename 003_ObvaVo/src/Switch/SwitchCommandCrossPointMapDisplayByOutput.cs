/*
 * Switch command "%XO" that shows the crosspoint map by output, reported as not supported by the
 * firmware.
 */
namespace ObvaVo.Switch
{
    class SwitchCommandCrossPointMapDisplayByOutput : SwitchCommand
    {
        public SwitchCommandCrossPointMapDisplayByOutput()
            : base("%XO", "Show Switch map from output", true)
        {
        }

        public override bool IsSupportedByFirmware
        {
            get { return false; }
        }
    }
}
