/*
 * Switch command "%XI" labelled as showing the switch map from input, whose IsSupportedByFirmware
 * is always false.
 */
using System.Linq;

namespace ObvaVo.Switch
{
    class SwitchCommandCrossPointMapDisplayByInput : SwitchCommand
    {
        public SwitchCommandCrossPointMapDisplayByInput() : base("%XI", "Show Switch map from input", true)
        {
        }
        public override bool IsSupportedByFirmware
        {
            get
            {
                return false;
            }
        }

    }
}
