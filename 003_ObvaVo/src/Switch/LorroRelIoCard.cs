/*
 * Holds one I/O card of a LorroRel product: its slot data, its port list and its name aliases. Id
 * and PortsCount are derived from CardData, and the count is the number of PortsType entries
 * rather than the size of Ports, which starts empty. DuplexName and SimplexName read and write
 * straight through to the IoCardAliases object passed in, so a change shows wherever that object
 * is shared.
 */
using System.Collections.Generic;
using System.Linq;

namespace ObvaVo.Switch
{
    public class LorroRelIoCard
    {
        #region Constructor & Destructor
        public LorroRelIoCard(LorroRel product, CardData cardData, IoCardAliases nameAliases)
        {
            Product = product;
            Ports = new List<LorroRelPort>();
            CardData = cardData;
            CardAliases = nameAliases;
            
        }
        #endregion //Constructor & Destructor

        #region public const
        public const int IoPortCount = 8;
        #endregion // public const

        #region Public Properties
        public LorroRel Product { get; protected set; }
        public List<LorroRelPort> Ports { get; protected set; }
        public CardData CardData { get; protected set; }
        public int Id { get { return CardData.SlotNumber; } }
        public IoCardAliases CardAliases { get; set; }
        public string DuplexName { get { return CardAliases.DuplexName; } set { CardAliases.DuplexName = value; } }
        public string SimplexName { get { return CardAliases.SimplexName; } set { CardAliases.SimplexName = value; } }
        public int PortsCount { get { return CardData.PortsType.Count(); } }
        #endregion //Public Properties
    }
}
