/*
 * Represents a cable between a port on one switch and a port on another, together with the XML
 * element it came from. Swap exchanges the two ends, moving each switch with its own port so the
 * pairs stay intact. XmlConnection and Msm are left unchanged.
 */
using System.Windows;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace ObvaVo.Switch
{
    public class InterSwitchConnection
    {
        public MultiSwitchManager Msm { get; set; }
        public XmlInterSwitchConnection XmlConnection { get; private set; }

        public LorroRel SwitchLeft { get; set; }
        public LorroRel SwitchRight { get; set; }
        public LorroRelPort PortLeft { get; set; }
        public LorroRelPort PortRight { get; set; }

        public InterSwitchConnection(MultiSwitchManager msm, XmlInterSwitchConnection xmlConnection, LorroRel switchLeft, LorroRelPort portLeft, LorroRel switchRight, LorroRelPort portRight)
        {
            Msm = msm;
            XmlConnection = xmlConnection;
            SwitchLeft = switchLeft;
            PortLeft = portLeft;
            SwitchRight = switchRight;
            PortRight = portRight;
        }

        public void Swap()
        {
            var s = SwitchLeft;
            SwitchLeft = SwitchRight;
            SwitchRight = s;

            var p = PortLeft;
            PortLeft = PortRight;
            PortRight = p;
        }
    }
}
