/*
 * Holds one switch port's settings: a port number, left at zero by the parameterless constructor,
 * and an SFP type that defaults to SM_long.
 */
namespace ObvaVo.Switch
{
    public class PortData
    {
        #region Public members

        public int PortNumber; //1-based port number
        public ESFPType SfpType = ESFPType.SM_long;

        #endregion

        #region Constructors

        public PortData()
        {
        }

        public PortData(int portNumber)
        {
            this.PortNumber = portNumber;       
        }

        #endregion
    }
}
