/*
 * Switch command "%DG5" for the IO card report, with IsSupportedByFirmware fixed at false.
 */
namespace ObvaVo.Switch
{
    public class SwitchCommandIoCardReport : SwitchCommand
    {
        public SwitchCommandIoCardReport()
            : base("%DG5", "IO Card Report", true)
        {
        }
        public override bool IsSupportedByFirmware { get { return false; } }
    }
}
