/*
 * Module class for a product that sets only its display name and takes all other behaviour from
 * ValvalinVideoModule.
 */
namespace ObvaVo
{
    public class ValvalinHdmiRxTx : ValvalinVideoModule
    {
        #region ValvalinModule overriden functions
        public override string ProductName
        {
            get { return "Valvalin HDMI RX/TX"; }
        }
        #endregion

        #region constructor
        public ValvalinHdmiRxTx(LandeNex product) 
            : base(product)
        {
        }
        #endregion
    }
}
