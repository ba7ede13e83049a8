using System;

namespace ObvaVo.VLCP
{
	/// <summary>
	/// The VLCP link settings (S1..S8) of a USB product, kept in its EEPROM user parameters
	/// (UserParams.Vlcp and UserParams.Serial.S8_Address); each write makes the firmware take them
	/// at once (EepromCommand.SetRegisterValue). LastCmdLog tells the last write.
	/// </summary>
	public class VoyagerVlcpConfig
	{
		private LandeNex Product;

		public string LastCmdLog { get; protected set; }

		public VoyagerVlcpConfig(LandeNex product)
		{
			if (product == null || product.Eeprom == null || !product.Eeprom.IsSupported)
				throw new InvalidOperationException("The product has no VLCP settings");
			this.Product = product;
			this.LastCmdLog = "";
		}

		private VlcpParams Vlcp { get { return this.Product.Eeprom.UserParamsMod.Vlcp; } }

		public int AddressModeQuietTime
		{
			get { return Vlcp.S1_AddressModeQuietTime; }
			set
			{
				Vlcp.S1_AddressModeQuietTime = value;
				LastCmdLog = string.Format("[S1] Address Mode Quiet Time set to {0}ms", value);
			}
		}

		public string AddressModeDelimiter { get { return Vlcp.S2_AddressModeDelimiter; } }

		public int AddressModeTimeOut { get { return Vlcp.S3_AddressModeTimeOut; } }

		public int CommandModeQuietTime
		{
			get { return Vlcp.S4_CommandModeQuietTime; }
			set
			{
				Vlcp.S4_CommandModeQuietTime = value;
				LastCmdLog = string.Format("[S4] Command Mode Quiet Time set to {0}ms", value);
			}
		}

		public string CommandModeDelimiter { get { return Vlcp.S5_CommandModeDelimiter; } }

		public int CommandModeTimeOut { get { return Vlcp.S6_CommandModeTimeOut; } }

		public int CommandModeIdleDuration { get { return Vlcp.S7_CommandModeIdleTimeOut; } }

		public string UserAddress
		{
			get { return this.Product.Eeprom.UserParamsMod.Serial.S8_Address; }
			set
			{
				this.Product.Eeprom.UserParamsMod.Serial.S8_Address = value;
				LastCmdLog = string.Format("[S8] Device Address set to {0}", value);
			}
		}
	}
}
