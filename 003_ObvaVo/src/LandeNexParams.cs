/*
 * Maps named device settings onto the EEPROM registers of a LandeNex product. BaseParams keeps a
 * base address and turns each typed get or set into EepromCommand register accesses, one per byte,
 * at the base address plus an offset. Nothing is cached, so every property read or write goes to
 * the device. The derived classes declare fixed offsets and expose them as properties. Bit-field
 * properties read their whole register byte, change their part through QuabeRex, and write the
 * byte back. Integers and strings are spread over consecutive registers, one byte each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static ObvaVo.Eeprom;

namespace ObvaVo
{
	/// <summary>
	/// Holds a parameter name, its expected type and a text value, which starts empty until a
	/// caller fills it.
	/// </summary>
	public class UserParam
	{
		public Type ParamType;
		public string Name = "";
		public string Value = "";

		public UserParam(string name, Type paramType)
		{
			this.Name = name;
			this.ParamType = paramType;
		}
	}

	public class BaseParams
	{
		/// <summary>
		/// Register address of offset 0; every accessor adds its offset to this and casts the sum
		/// to short.
		/// </summary>
		protected short BaseAddress;
		protected byte Length;
		public LandeNex Product { get; set; }

		protected BaseParams(LandeNex product, short baseAddr, byte length)
		{
			this.Product = product;
			this.BaseAddress = baseAddr;
			this.Length = length;
		}

		protected bool GetBool(byte offset)
		{
			byte value = EepromCommand.GetRegisterValue(this.Product, (short)(this.BaseAddress + offset), null);
			// Any nonzero register value reads as true, so a stored 2 also counts as set.
			return !(value == 0);
		}

		protected void SetBool(byte offset, bool val)
		{
			// Writes 1 for true and 0 for false, so a round trip through GetBool is exact.
			EepromCommand.SetRegisterValue(this.Product, (short)(this.BaseAddress + offset), (byte)((val) ? 1 : 0), null);
		}

		protected byte GetByte(byte offset)
		{
			byte value = EepromCommand.GetRegisterValue(this.Product, (short)(this.BaseAddress + offset), null);
			return value;
		}
		protected void SetByte(byte offset, byte val)
		{
			EepromCommand.SetRegisterValue(this.Product, (short)(this.BaseAddress + offset), val, null);
		}

		protected byte[] GetBytes(byte offset, byte count)
		{
			List<byte> buffer = new List<byte>();
			// Reads count registers one at a time in rising address order; a count of 0 returns an
			// empty array.
			for(int i = 0; i < count; i++)
			{
				byte value = EepromCommand.GetRegisterValue(this.Product, (short)(this.BaseAddress + offset + i), null);
				buffer.Add(value);
			}
			return buffer.ToArray();
		}

		protected void SetBytes(byte offset, byte count, byte[] data)
		{
			// Writes exactly count registers and ignores bytes in data beyond count; if data is
			// shorter, the rest are filled with 0, e.g. count 4 with data {7,8} writes 7,8,0,0.
			for (int i = 0; i < count; i++)
			{
				if(i < data.Count())
				{
					EepromCommand.SetRegisterValue(this.Product, (short)(this.BaseAddress + offset + i), data[i], null);
				}
				else
				{
					EepromCommand.SetRegisterValue(this.Product, (short)(this.BaseAddress + offset + i), 0, null);
				}
			}
		}

		protected Int32 GetInt32(byte offset)
		{
			// Reads four consecutive registers and leaves the byte order to ConversionHelper, so
			// SetInt32 must write with the matching layout.
			return ConversionHelper.BytesToInt32(this.GetBytes(offset, 4));
		}

		protected void SetInt32(byte offset, Int32 val)
		{
			this.SetBytes(offset, 4, ConversionHelper.Int32ToByteArray(val, false));
		}

		protected String GetString(byte offset, byte count, bool ascii, bool reverse)
		{
			String val = "";
			byte[] bytes = this.GetBytes(offset, count);
			// With reverse, the last register becomes the first byte before decoding.
			if(reverse)
			{
				Array.Reverse(bytes);
			}
			if (!ascii)
			{
				val = ConversionHelper.BytesArrayToStringNoSpace(bytes);
			}
			else
			{
				val = ConversionHelper.BytesArrayToStringAscii(bytes);
			}
			// Removes NUL characters from the decoded text, so zero padding written by SetBytes
			// does not show in the result.
			val = val.Replace("\0", "");
			return val;
		}

		protected void SetString(byte offset, byte count, String value, bool ascii, bool reverse)
		{
			String newVal = (reverse) ? value.Reverse().ToString() : value;
			byte[] buffer;
			if(ascii)
			{
				// In ASCII mode the buffer holds one byte per character; SetBytes then cuts or
				// zero-pads it to count.
				buffer = new byte[newVal.Count()];
				ConversionHelper.StringAsciiToBytesArray(newVal, ref buffer);
			}
			else
			{
				buffer = ConversionHelper.StringNoSpaceToByteArray(value);
			}

			if (reverse)
			{
				// Reversing before the write matches GetString, which reverses the bytes again
				// after reading.
				Array.Reverse(buffer);
			}

			this.SetBytes(offset, count, buffer);
		}
	}

	public class MiscParams : BaseParams
	{
		public MiscParams(LandeNex product, short baseAddr, byte length)
			: base(product, baseAddr, length)
		{
		}

		/// <summary>
		/// Four single-byte registers at offsets 0 to 3 of the block.
		/// </summary>
		private const byte VersionOffset = 0x00;
		private const byte Spare1Offset = 0x01;
		private const byte Spare2Offset = 0x02;
		private const byte ChecksumOffset = 0x03;

		public byte Version
		{
			set { this.SetByte(VersionOffset, value); }
			get { return this.GetByte(VersionOffset); }
		}

		public byte Spare1
		{
			set { this.SetByte(Spare1Offset, value); }
			get { return this.GetByte(Spare1Offset); }
		}

		public byte Spare2
		{
			set { this.SetByte(Spare2Offset, value); }
			get { return this.GetByte(Spare2Offset); }
		}

		public byte Checksum
		{
			set { this.SetByte(ChecksumOffset, value); }
			get { return this.GetByte(ChecksumOffset); }
		}
	}

	public class SerialParams : BaseParams
	{
		public SerialParams(LandeNex product, short baseAddr, byte length)
			: base(product, baseAddr, length)
		{
		}


		/// <summary>
		/// Baud takes four registers (0x00 to 0x03) as an Int32; the two config bytes, two spare
		/// bytes and an 8-register address follow it.
		/// </summary>
		private const byte BaudOffset = 0x00;
		private const byte RsConfig1Offset = 0x04;
		private const byte RsConfig2Offset = 0x05;
		private const byte Spare2_1Offset = 0x06;
		private const byte Spare2_0Offset = 0x07;
		private const byte AddressOffset = 0x08;

		public int Baud
		{
			set { this.SetInt32(BaudOffset, value); }
			get { return this.GetInt32(BaudOffset); }
		}

		// ----- RS Config 1 -----

		public byte RsConfig1
		{
			set { this.SetByte(RsConfig1Offset, value); }
			get { return this.GetByte(RsConfig1Offset); }
		}

		public byte RsCfg1_HandShacking
		{
			// Updates only part of RsConfig1: it reads the register, merges value in with
			// QuabeRex.SetSubByte and writes the whole byte back, so each set costs one read and
			// one write.
			set { this.RsConfig1 = QuabeRex.SetSubByte(this.RsConfig1, 0, 3, value); }
			get { return QuabeRex.GetSubByte(this.RsConfig1, 0, 3); }
		}

		public byte RsCfg1_UnSelBehav
		{
			set { this.RsConfig1 = QuabeRex.SetSubByte(this.RsConfig1, 3, 2, value); }
			get { return QuabeRex.GetSubByte(this.RsConfig1, 3, 2); }
		}

		public byte RsCfg1_Spare1
		{
			set { this.RsConfig1 = QuabeRex.SetSubByte(this.RsConfig1, 3, 2, value); }
			get { return QuabeRex.GetSubByte(this.RsConfig1, 3, 2); }
		}

		// ----- RS Config 2 -----
		public byte RsConfig2
		{
			set { this.SetByte(RsConfig2Offset, value); }
			get { return this.GetByte(RsConfig2Offset); }
		}

		public byte RsCfg2_Bit
		{
			set
			{
				// Maps a data-bit count to a two-bit code, 5→0, 6→1, 7→2, 8→3; any other value
				// falls through and stores code 0, the same as 5.
				byte val = 0;
				switch(value)
				{
					case 5:
					{
						break;
					}
					case 6:
					{
						val = 1;
						break;
					}
					case 7:
					{
						val = 2;
						break;
					}
					case 8:
					{
						val = 3;
						break;
					}
				}
				this.RsConfig2 = QuabeRex.SetSubByte(this.RsConfig2, 0, 2, val);
			}
			get
			{
				// Turns the stored code back into a bit count, e.g. code 2 returns 7.
				byte val = QuabeRex.GetSubByte(this.RsConfig2, 0, 2);
				switch (val)
				{
					case 0:
					{
						return 5;
					}
					case 1:
					{
						return 6;
					}
					case 2:
					{
						return 7;
					}
					case 3:
					{
						return 8;
					}
				}
				return 7;
			}
		}

		public byte RsCfg2_Parity
		{
			set { this.RsConfig2 = QuabeRex.SetSubByte(this.RsConfig2, 2, 2, value); }
			get { return QuabeRex.GetSubByte(this.RsConfig2, 2, 2); }
		}

		public byte RsCfg2_Stop
		{
			// Stores the stop-bit count minus one in a single bit: 1 stop bit is saved as 0 and 2
			// as 1, and the getter adds the 1 back.
			set { this.RsConfig2 = QuabeRex.SetSubByte(this.RsConfig2, 4, 1, (byte)(value - 1)); }
			get { return (byte)(QuabeRex.GetSubByte(this.RsConfig2, 4, 1) + 1); }
		}

		public byte RsCfg2_AppendLF
		{
			set { this.RsConfig2 = QuabeRex.SetSubByte(this.RsConfig2, 5, 1, value); }
			get { return QuabeRex.GetSubByte(this.RsConfig2, 5, 1); }
		}

		public byte RsCfg2_DuplexCtrl
		{
			set { this.RsConfig2 = QuabeRex.SetSubByte(this.RsConfig2, 6, 2, value); }
			get { return QuabeRex.GetSubByte(this.RsConfig2, 6, 2); }
		}

		// ---- Spare  ----

		public byte Spare2_1
		{
			set { this.SetByte(Spare2_1Offset, value); }
			get { return this.GetByte(Spare2_1Offset); }
		}

		public byte Spare2_0
		{
			set { this.SetByte(Spare2_0Offset, value); }
			get { return this.GetByte(Spare2_0Offset); }
		}

		// ---- Address ----

		public String S8_Address
		{
			// The address spans 8 registers from 0x08, with reverse set on both the write and the
			// read so the byte order is flipped both ways.
			set { this.SetString(AddressOffset, 8, value, false, true); }
			get { return this.GetString(AddressOffset, 8, false, true); }
		}
	}

	public class AudioParams : BaseParams
	{
		public AudioParams(LandeNex product, short baseAddr, byte length)
			: base(product, baseAddr, length){}
	}

	public class VideoParams : BaseParams
	{
		public VideoParams(LandeNex product, short baseAddr, byte length)
			: base(product, baseAddr, length){}
	}

	public class SfpParams : BaseParams
	{
		public SfpParams(LandeNex product, short baseAddr, byte length)
			: base(product, baseAddr, length){}
	}

	public class VlcpParams : BaseParams
	{
		public VlcpParams(LandeNex product, short baseAddr, byte length)
			: base(product, baseAddr, length)
		{
		}

		/// <summary>
		/// Offsets are relative to the block base; 0x04 to 0x07 are not used by any property in
		/// this class.
		/// </summary>
		private byte AddressModeQuietTimeOffset = 0x01;
		private byte AddressModeTimeOutOffset = 0x02;
		private byte CommandModeQuietTimeOffset = 0x03;

		private byte AddressModeDelimiterOffset = 0x08;
		private byte CommandModeDelimiterOffset = 0x0C;
		private byte CommandModeTimeOutOffset = 0x10;

		private byte CommandModeIdleTimeOutOffset = 0x11;
		private byte CoreModuleOperatingModeOffset = 0x12;

		private byte StickyAddressOffset = 0x13;
		private byte StickyAddressNameOffset = 0x14;

		private byte Conf_Offset = 0x00;
		public byte Config
		{
			set { this.SetByte(this.Conf_Offset, value); }
			get { return this.GetByte(this.Conf_Offset); }
		}

		public int S1_AddressModeQuietTime
		{
			// Stored in units of 100, so 1550 writes 15 and reads back as 1500; values above 25500
			// do not fit the one-byte register.
			set { this.SetByte(this.AddressModeQuietTimeOffset, (byte)(value / 100)); }
			get { return this.GetByte(this.AddressModeQuietTimeOffset) * 100; }
		}

		public int S3_AddressModeTimeOut
		{
			set { this.SetByte(this.AddressModeTimeOutOffset, (byte)(value / 100)); }
			get { return this.GetByte(this.AddressModeTimeOutOffset) * 100; }
		}

		public int S4_CommandModeQuietTime
		{
			set { this.SetByte(this.CommandModeQuietTimeOffset, (byte)(value / 100)); }
			get { return this.GetByte(this.CommandModeQuietTimeOffset) * 100; }
		}

		public String S2_AddressModeDelimiter
		{
			// Four ASCII registers from 0x08: longer text is cut to four bytes and shorter text is
			// zero-padded, and GetString strips the padding.
			set { this.SetString(this.AddressModeDelimiterOffset, 4, value, true, false); }
			get { return this.GetString(this.AddressModeDelimiterOffset, 4, true, false); }
		}

		public String S5_CommandModeDelimiter
		{
			set { this.SetString(this.CommandModeDelimiterOffset, 4, value, true, false); }
			get { return this.GetString(this.CommandModeDelimiterOffset, 4, true, false); }
		}

		public int S6_CommandModeTimeOut
		{
			set { this.SetByte(this.CommandModeTimeOutOffset, (byte)(value / 100)); }
			get { return this.GetByte(this.CommandModeTimeOutOffset) * 100; }
		}

		public int S7_CommandModeIdleTimeOut
		{
			// Uses units of 5 instead of 100: 37 writes 7 and reads back as 35, giving a range of
			// 0 to 1275.
			set { this.SetByte(this.CommandModeIdleTimeOutOffset, (byte)(value / 5)); }
			get { return this.GetByte(this.CommandModeIdleTimeOutOffset) * 5; }
		}

		public byte S9_CoreModuleOperatingMode
		{
			set { this.SetByte(this.CoreModuleOperatingModeOffset, value); }
			get { return this.GetByte(this.CoreModuleOperatingModeOffset); }
		}

		public bool S10_StickyAddress
		{
			set { this.SetBool(this.StickyAddressOffset, value); }
			get { return this.GetBool(this.StickyAddressOffset); }
		}

		public String StickyAddressName
		{
			// Eight registers from 0x14, stored like the serial address with the byte order
			// reversed.
			set { this.SetString(this.StickyAddressNameOffset, 8, value, false, true); }
			get { return this.GetString(this.StickyAddressNameOffset, 8, false, true); }
		}

	}

	public class SwitchParams : BaseParams
	{
		public SwitchParams(LandeNex product, short baseAddr, byte length)
			: base(product, baseAddr, length)
		{
		}
	}

}
