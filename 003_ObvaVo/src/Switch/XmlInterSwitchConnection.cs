/*
 * Describes one link between two switches, each end given by a serial number and a port, read from
 * and written to the aliases file as XML attributes.
 */
using System;
using System.Xml.Serialization;

namespace ObvaVo.Switch
{
    [Serializable()]
    public class XmlInterSwitchConnection
    {
        [XmlAttribute("SerialLeft")]
        public String SerialLeft { get; set; }

        [XmlAttribute("SerialRight")]
        public String SerialRight { get; set; }

        [XmlAttribute("PortLeft")]
        public int PortLeft { get; set; }

        [XmlAttribute("PortRight")]
        public int PortRight { get; set; }
    }
}
