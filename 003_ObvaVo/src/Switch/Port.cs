/*
 * Holds the alias data for one switch, shaped for XmlSerializer: a name and description keyed by
 * serial number, the switch's IO cards with their ports, zones that group ports, and preset infos.
 * Attributes map each property to an XML attribute or a wrapped list. For example, a SwitchAlias
 * is written as a Switch element with serial_number and name attributes, holding IoCards/IoCard
 * and Zones/Zone lists, and each of those holds Ports/Port entries. The constructors start strings
 * as empty and lists as new, empty instances.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace ObvaVo.Switch
{
	/// <summary>
	/// When this is the top-level object, it is written as an element named Switch.
	/// </summary>
	[Serializable]
	[XmlRoot("Switch")]
	public class SwitchAlias
	{
		/// <summary>
		/// XmlSerializer needs this parameterless constructor. Starting the lists empty lets
		/// callers add entries without null checks. Description has no default and stays null until
		/// it is set or read from XML.
		/// </summary>
		public SwitchAlias()
		{
			SerialNumber = "";
			Name = "";
			IoCards = new List<IoCardAliases>();
			Zones = new List<ZoneAlias>();
			PresetInfos = new List<PresetInfo>();
		}

		/// <summary>
		/// Chains to this() for the defaults, then stores the serial number.
		/// </summary>
		public SwitchAlias(string serialNumber):
			this()
		{
			SerialNumber = serialNumber;
			Name = "";
			IoCards = new List<IoCardAliases>();
			Zones = new List<ZoneAlias>();
			PresetInfos = new List<PresetInfo>();
		}

		[XmlAttribute("serial_number")]
		public string SerialNumber { get; set; }

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("description")]
		public string Description { get; set; }

		/// <summary>
		/// Each list is written as a wrapper element with one child per entry. For example, two
		/// cards give an IoCards element holding two IoCard elements.
		/// </summary>
		[XmlArray("IoCards")]
		[XmlArrayItem("IoCard")]
		public List<IoCardAliases> IoCards { get; set; }

		[XmlArray("Zones")]
		[XmlArrayItem("Zone")]
		public List<ZoneAlias> Zones { get; set; }

		[XmlArray("PresetNames")]
		[XmlArrayItem("PresetInfo")]
		public List<PresetInfo> PresetInfos { get; set; }
	}

	[XmlRoot("IoCard")]
	public class IoCardAliases
	{
		/// <summary>
		/// This constructor leaves SlotId at 0 until the id attribute is read.
		/// </summary>
		public IoCardAliases()
		{
			DuplexName = "";
			SimplexName = "";
			Ports = new List<PortAlias>();
		}

		public IoCardAliases(int id)
		{
			SlotId = id;
			SimplexName = "";
			DuplexName = "";
			Ports = new List<PortAlias>();
		}

		[XmlAttribute("id")]
		public int SlotId { get; set; }

		[XmlAttribute("DuplexName")]
		public string DuplexName { get; set; }

		[XmlAttribute("SimplexName")]
		public string SimplexName { get; set; }

		[XmlArray("Ports")]
		[XmlArrayItem("Port")]
		public List<PortAlias> Ports { get; set; }
	}

	[XmlRoot("Zone")]
	public class ZoneAlias
	{
		/// <summary>
		/// New zones default to DualSwitching mode and Mixed type; Picture stays null.
		/// </summary>
		public ZoneAlias()
		{
			BackgroundColor = "";
			Name = "";
			ZoneMode = ESystemMode.DualSwitching;
			ZoneType = EZoneType.Mixed;
			Ports = new List<PortAlias>();
		}

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("ZoneMode")]
		public ESystemMode ZoneMode { get; set; }

		[XmlAttribute("type")]
		public EZoneType ZoneType { get; set; }

		[XmlAttribute("color")]
		public string BackgroundColor { get; set; }

		[XmlAttribute("picture")]
		public string Picture { get; set; }

		/// <summary>
		/// Zone ports reuse PortAlias, whose switch attribute can hold the serial number of the
		/// switch that owns the port.
		/// </summary>
		[XmlArray("Ports")]
		[XmlArrayItem("Port")]
		public List<PortAlias> Ports { get; set; }
	}

	[XmlRoot("Port")]
	public class PortAlias
	{
		/// <summary>
		/// Chains to this() so every name starts empty before the id is set.
		/// </summary>
		public PortAlias(int id)
		:this()
		{
			PortId = id;
		}

		public PortAlias()
		{
			SwitchSerialNumber = "";
			DuplexName = "";
			ExtraDuplexName = "";
			SimplexReceiverName = "";
			SimplexTransmitterName = "";
			ExtraSimplexReceiverName = "";
			ExtraSimplexTransmitterName = "";
			// XmlSerializer leaves out a null attribute but writes an empty string as an empty
			// attribute. So Picture is omitted until it is set, while the name attributes always
			// appear.
			Picture = null;
		}

		[XmlAttribute("switch")]
		public string SwitchSerialNumber { get; set; }

		[XmlAttribute("id")]
		public int PortId { get; set; }

		[XmlAttribute("Duplex")]
		public string DuplexName { get; set; }

		[XmlAttribute("ExtraDuplex")]
		public string ExtraDuplexName { get; set; }

		[XmlAttribute("SimplexTX")]
		public string SimplexTransmitterName { get; set; }

		[XmlAttribute("ExtraSimplexTX")]
		public string ExtraSimplexTransmitterName { get; set; }

		[XmlAttribute("SimplexRX")]
		public string SimplexReceiverName { get; set; }

		[XmlAttribute("ExtraSimplexRX")]
		public string ExtraSimplexReceiverName { get; set; }

		[XmlAttribute("Picture")]
		public string Picture { get; set; }
	}
}
