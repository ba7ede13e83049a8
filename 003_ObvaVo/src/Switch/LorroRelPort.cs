/*
 * Represents one switch port by combining its hardware data, which supplies the port number, with
 * its alias record, which holds the display names and the picture. The name properties read and
 * write straight through to the PortAlias object, so any change is seen by everyone else holding
 * that object. Each Is...Named flag is true only for a name that is neither null nor empty.
 */
using System;
using System.Linq;

namespace ObvaVo.Switch
{
	public class LorroRelPort
	{
		public PortData PortData { get; protected set; }
		public PortAlias PortAliases { get; protected set; }

		public const string DefaultPortPicture = "DefaultPort.png";

		/// <summary>
		/// Taken from PortData, so Id and IoCardId need a non-null PortData.
		/// </summary>
		public int Id
		{
            get
            {
            	return PortData.PortNumber;
            }
		}

        /// <summary>
        /// Puts eight ports on each card, with cards numbered from 1. Ports 1 to 8 give card 1, and
        /// port 9 gives (8 / 8) + 1 = 2.
        /// </summary>
        public int IoCardId
        {
            get { return ((Id - 1) / 8) + 1; }
        }

        public bool IsAvailable { get; protected set; }

        public SwitchZone ZoneDuplex { get; set; }
        public SwitchZone ZoneSimplexTX { get; set; }
        public SwitchZone ZoneSimplexRX { get; set; }
		
        public string DuplexName 
		{ 
			get { return PortAliases.DuplexName; }
			set { PortAliases.DuplexName = value; }
		}

		public string ExtraDuplexName 
		{ 
			get { return PortAliases.ExtraDuplexName; }
			set { PortAliases.ExtraDuplexName = value; }
		}
		
        /// <summary>
        /// Count() here is the LINQ count of the string's characters, so an empty string counts as
        /// unnamed, just like null.
        /// </summary>
        public bool IsDuplexNamed
        {
            get
            {
                return ((DuplexName != null) && (DuplexName.Count() > 0));
            }
        }

        public bool IsExtraDuplexNamed
        {
            get
            {
                return ((ExtraDuplexName != null) && (ExtraDuplexName.Count() > 0));
            }
        }

		
        public string SimplexReceiverName 
		{ 
			get { return PortAliases.SimplexReceiverName; }
			set { PortAliases.SimplexReceiverName = value; }
		}

		public string ExtraSimplexReceiverName 
		{ 
			get { return PortAliases.ExtraSimplexReceiverName; }
			set { PortAliases.ExtraSimplexReceiverName = value; }
		}
		
        public bool IsSimplexReceiverNamed
        {
            get
            {
                return ((SimplexReceiverName != null) && (SimplexReceiverName.Count() > 0));
            }
        }
		
        public bool IsExtraSimplexReceiverNamed
        {
            get
            {
                return ((ExtraSimplexReceiverName != null) && (ExtraSimplexReceiverName.Count() > 0));
            }
        }
		
		
        public string SimplexTransmitterName 
		{ 
			get { return PortAliases.SimplexTransmitterName; }
			set { PortAliases.SimplexTransmitterName = value; }
		}

		public string ExtraSimplexTransmitterName 
		{ 
			get { return PortAliases.ExtraSimplexTransmitterName; }
			set { PortAliases.ExtraSimplexTransmitterName = value; }
		}
		
        public bool IsSimplexTransmitterNamed
        {
            get
            {
                return ((SimplexTransmitterName != null) && (SimplexTransmitterName.Count() > 0));
            }
        }
		
        public bool IsExtraSimplexTransmitterNamed
        {
            get
            {
                return ((ExtraSimplexTransmitterName != null) && (ExtraSimplexTransmitterName.Count() > 0));
            }
        }

        public string Picture
        {
            get { return PortAliases.Picture; }
            set { PortAliases.Picture = value; }
        }

		/// <summary>
		/// The alias object is kept by reference, so name changes made through this port reach the
		/// caller's PortAlias.
		/// </summary>
		public LorroRelPort(bool available, PortData portData, PortAlias portAlias)
		{
			IsAvailable = available;
			PortData = portData;
			PortAliases = portAlias;
		}
	}
}
