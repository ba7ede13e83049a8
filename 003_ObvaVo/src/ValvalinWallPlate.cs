/*
 * Module class for a product that sets only its display name and takes all other behaviour from
 * ValvalinVideoModule.
 */
namespace ObvaVo
{
    public class ValvalinWallPlate : ValvalinVideoModule
    {
        #region ValvalinModule overriden functions
        public override string ProductName
        {
            get { return "Valvalin HDMI/DVI Wall Plate"; }
        }
        #endregion

        #region constructor
        public ValvalinWallPlate(LandeNex product) 
            : base(product)
        {
        }
        #endregion
    }
}
