/*
 * Represents a VGM switch device. CreateDevice builds one for device types containing VGM, and the
 * constructor tags it with ProductType VGM after the shared base setup.
 */
namespace ObvaVo.VLCP
{
    public class CoreMatrix : VlcpDevice
    {
        #region Variables
        public ESwitchType SwitchType;

        public enum ESwitchType
        {
            Unknown,
            VGM_160, 
            VGM_48,
        }

        #endregion

        public CoreMatrix(Vlcp vlcp, bool remote, string moduleType, string moduleSerial, string moduleAlias) : base(vlcp, remote, moduleType, moduleSerial, moduleAlias)
        {
            ProductType = EProductType.VGM;
        }
    }
}
