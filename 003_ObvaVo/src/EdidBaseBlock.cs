/*
 * Converts between the 128-byte EDID base block and editable properties. Construction from a byte
 * array copies the first 128 bytes into RawData. Parse then checks the fixed header and the
 * version, decodes the fields, and passes sub-ranges to the nested chromaticity,
 * established-timing and standard-timing classes, and the descriptor areas to
 * DescriptorBlockFactory; each of these has its own Parse. Generate runs the reverse path: it
 * calls Validate, then packs every property and each nested object's Generate output into a fresh
 * RawData, with a checksum last. Generate needs BasicDisplayParameters, ChromaticityCoordinates
 * and EstablishedTimings set beforehand, either by Parse or by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaVo
{
	/// <summary>
	/// Holds one EDID base block twice, as RawData and as decoded properties. The two views are
	/// brought into step only by Parse, which turns bytes into properties, and Generate, which
	/// turns properties into bytes.
	/// </summary>
	public class EdidBaseBlock
	{
		public string ManufacturerID { get; set; }
		public string ProductCode { get; set; }
		public string SerialNumber { get; set; }
		public byte WeekManuf { get; set; }
		/// <summary>
		/// Full year, while the byte at offset 17 counts years from 1990; Parse adds 1990 and
		/// Generate subtracts it.
		/// </summary>
		public int YearManuf { get; set; }
		/// <summary>
		/// Text "major.minor" built from bytes 18 and 19, so bytes 1 and 4 give "1.4".
		/// </summary>
		public string EdidVersion { get; set; }
		public CBasicDisplayParameters BasicDisplayParameters { get; set; }
		public CChromaticityCoordinates ChromaticityCoordinates { get; set; }
		public CEstablishedTimings EstablishedTimings { get; set; }
		/// <summary>
		/// Byte 37, which Parse and Generate both copy through unchanged.
		/// </summary>
		public byte ManufacturerReservedTiming { get; set; }
		/// <summary>
		/// After Parse this holds eight two-byte entries from bytes 38-53. Generate writes the
		/// entries in list order from byte 38, so more than eight would run into the descriptor
		/// area that starts at 54.
		/// </summary>
		public List<CStandardTimings> StandardTimings { get; set; }
		/// <summary>
		/// Holds at most four entries. Parse drops areas for which the factory returns null, so a
		/// position in this list need not match the 18-byte area the entry came from.
		/// </summary>
		public List<DescriptorBlock> DescriptorBlocks { get; set; }

		/// <summary>
		/// Holds 128 zero bytes until the byte-array constructor or the copy constructor fills it.
		/// Generate replaces it with a new 256-byte array and leaves its last 128 bytes zero.
		/// </summary>
		public byte[] RawData = new byte[128];

		/// <summary>
		/// Same text as ToString, a hex dump of the first 128 bytes.
		/// </summary>
		public string RawDataString { get { return ToString(); } }

		/// <summary>
		/// RawData stays all zero, so Parse on this instance fails the header check; fill the
		/// properties and call Generate instead.
		/// </summary>
		public EdidBaseBlock()
		{
			DescriptorBlocks = new List<DescriptorBlock>();
			StandardTimings = new List<CStandardTimings>();
		}

		/// <summary>
		/// Only the first 128 bytes are kept, and any extra bytes are ignored. Shorter input throws
		/// EdidException. No field is decoded until Parse is called.
		/// </summary>
		public EdidBaseBlock(byte[] rawData)
		{
			if (rawData.Count() < 128)
			{
				throw new EdidException("Wrong Edid size");
			}

			Array.Copy(rawData, 0, RawData, 0, 128);
			
			DescriptorBlocks = new List<DescriptorBlock>();
			StandardTimings = new List<CStandardTimings>();
		}

		/// <summary>
		/// BasicDisplayParameters, chromaticity, established timings, standard timings and the
		/// descriptor blocks are shared by reference with the source instance.
		/// </summary>
		public EdidBaseBlock(EdidBaseBlock other)
		{
			// Copies the bytes, so later edits to either instance's RawData do not show in the
			// other.
			other.RawData.CopyTo(RawData, 0);
			ManufacturerID = other.ManufacturerID;
			ProductCode = other.ProductCode;
			SerialNumber = other.SerialNumber;
			WeekManuf = other.WeekManuf;
			YearManuf = other.YearManuf;
			EdidVersion = other.EdidVersion;
			BasicDisplayParameters = other.BasicDisplayParameters;
			ChromaticityCoordinates = other.ChromaticityCoordinates;
			EstablishedTimings = other.EstablishedTimings;
			ManufacturerReservedTiming = other.ManufacturerReservedTiming;
			// The two lists are new, so adding or removing entries on one instance leaves the
			// other's list unchanged; the entries themselves are still shared.
			StandardTimings = new List<CStandardTimings>(other.StandardTimings);
			DescriptorBlocks = new List<DescriptorBlock>(other.DescriptorBlocks.ToArray());
		}

		/// <summary>
		/// Decodes RawData into the properties in byte order. A failed check throws EdidException,
		/// and properties set before the failure keep their new values.
		/// </summary>
		public void Parse()
		{
			// Bytes 0-7 must be exactly the fixed pattern 00 FF FF FF FF FF FF 00.
			if (RawData[0] != 0 ||
				RawData[1] != 255 ||
				RawData[2] != 255 ||
				RawData[3] != 255 ||
				RawData[4] != 255 ||
				RawData[5] != 255 ||
				RawData[6] != 255 ||
				RawData[7] != 0)
			{
				throw new EdidException("Invalid Edid Header");
			}

			// Each letter is a 5-bit number in which 1 stands for 'A', hence an offset of 'A'
			// minus 1. Bits 6-2 of byte 8 hold the first letter, bits 1-0 of byte 8 joined with
			// bits 7-5 of byte 9 hold the second, and bits 4-0 of byte 9 hold the third. For
			// example, bytes 0x04 0x43 give 1, 2 and 3, which is "ABC".
			int offset = System.Convert.ToInt16('A') - 1;
			char ch1 = System.Convert.ToChar(offset + ((RawData[8] & 124) >> 2));
			char ch2 = System.Convert.ToChar(offset + ((((RawData[8] & 3) << 3) | ((RawData[9] & 224) >> 5))));
			char ch3 = System.Convert.ToChar(offset + ((RawData[9] & 31)));
			ManufacturerID = string.Format("{0}{1}{2}", ch1, ch2, ch3);
			// Bytes 10-11 go to ConversionHelper in stored order. Validate and Generate expect the
			// same text form back and need it to convert to exactly two bytes.
			ProductCode = ConversionHelper.BytesArrayToStringNoSpace(new byte[] { RawData[10], RawData[11] });
			// Bytes 12-15 are joined with a space separator; Generate reads this text back through
			// StringToByteArray and needs four bytes.
			SerialNumber = ConversionHelper.BytesArrayToString(new byte[] { RawData[12], RawData[13], RawData[14], RawData[15] }, 0, 0, " ");
			WeekManuf = RawData[16];
			YearManuf = 1990 + RawData[17];
			EdidVersion = Convert.ToString(RawData[18]) + "." + Convert.ToString(RawData[19]);

			// Rejects a major version below 1 or a minor version below 3, so 1.3 and 1.4 pass and
			// 1.2 throws. EdidVersion is already set when this throws.
			if (RawData[18] < 1 || RawData[19] < 3)
			{
				throw new EdidException(string.Format("Non Supported Edid Version: {0}", EdidVersion));
			}

			BasicDisplayParameters = new CBasicDisplayParameters();
			BasicDisplayParameters.IsDigital = (RawData[20] & 128) == 128;
			// The level is in bits 6-5; shifted down one bit it gives the 0, 16, 32 or 48 that
			// FindVideoLevel accepts. Bit 4 is the blank-to-black flag below.
			BasicDisplayParameters.VideoLevel = CBasicDisplayParameters.FindVideoLevel((byte)((RawData[20] & 96) >> 1));
			// Bits 4-0 are single flags, each tested with its own mask.
			BasicDisplayParameters.IsBlankToBlackSetup = (RawData[20] & 16) == 16;
			BasicDisplayParameters.IsSeparateSyncs = (RawData[20] & 8) == 8;
			BasicDisplayParameters.IsCompositeSync = (RawData[20] & 4) == 4;
			BasicDisplayParameters.IsSyncOnGreen = (RawData[20] & 2) == 2;
			BasicDisplayParameters.IsSerrationVsync = (RawData[20] & 1) == 1;

			BasicDisplayParameters.MaxHorizontalImageSize = RawData[21];
			BasicDisplayParameters.MaxVerticalImageSize = RawData[22];

			// Byte 23 stores gamma times 100, minus 100, so a stored 120 decodes to 2.2.
			BasicDisplayParameters.DisplayGamma = (double)(((double)RawData[23] / 100.0) + 1d);
			BasicDisplayParameters.IsStandBySupported = (RawData[24] & 128) == 128;
			BasicDisplayParameters.IsSuspendSupported = (RawData[24] & 64) == 64;
			BasicDisplayParameters.IsActiveOffLowPowerSupported = (RawData[24] & 32) == 32;
			// Mask 24 keeps bits 4-3 without shifting them. Only 0, 8, 16 or 24 can therefore
			// reach FindDisplayType, and its default case is never hit from here.
			BasicDisplayParameters.DisplayType = CBasicDisplayParameters.FindDisplayType((byte)((RawData[24] & 24)));
			BasicDisplayParameters.IsStandardColorSpaceSupported = (RawData[24] & 4) == 4;
			BasicDisplayParameters.IsPreferredTimingAvailable = (RawData[24] & 2) == 2;
			BasicDisplayParameters.IsDefaultGTFSupported = (RawData[24] & 1) == 1;

			// Bytes 25-34 are copied into a separate 10-byte array, which the nested object then
			// decodes.
			byte[] chromaticityCoordinates = new byte[10];
			Array.Copy(RawData, 25, chromaticityCoordinates, 0, 10);
			ChromaticityCoordinates = new CChromaticityCoordinates(chromaticityCoordinates);
			ChromaticityCoordinates.Parse();

			EstablishedTimings = new CEstablishedTimings(RawData[35], RawData[36]);
			EstablishedTimings.Parse();

			ManufacturerReservedTiming = RawData[37];

			// Bytes 38-53 hold eight two-byte entries. Clear stops a repeated Parse from appending
			// a second set.
			byte[] standardTimingsData = new byte[16];
			Array.Copy(RawData, 38, standardTimingsData, 0, 16);
			StandardTimings.Clear();
			for (int i = 0; i < 16; i += 2)
			{
				StandardTimings.Add(new CStandardTimings(standardTimingsData[i], standardTimingsData[i + 1]));
			}
			// Each entry decodes its own two bytes, and this happens only after all eight entries
			// exist.
			StandardTimings.ForEach(item =>
			{
				item.Parse();
			});

			ParseDescriptorBlocks();
		}

		/// <summary>
		/// Splits bytes 54-125 into four 18-byte areas starting at 54, 72, 90 and 108 and asks
		/// DescriptorBlockFactory for a block for each. Null results are dropped, and every kept
		/// block is then parsed.
		/// </summary>
		private void ParseDescriptorBlocks()
		{
			DescriptorBlocks.Clear();
			for (int i = 0; i < 4; i++)
			{
				byte startIndex = (byte)(54 + (i * 18));
				DescriptorBlock localBlock = DescriptorBlockFactory.Create(RawData, startIndex);
				if (localBlock != null)
				{
					DescriptorBlocks.Add(localBlock);
				}
			}
			DescriptorBlocks.ForEach(item =>
			{
				item.Parse();
			});
		}

		/// <summary>
		/// Checks the text and numeric properties that Generate packs by hand and throws
		/// EdidException at the first failure. The nested objects are not checked here.
		/// </summary>
		public void Validate()
		{
			// Counts characters, so "AB" or "ABCD" fails.
			if (ManufacturerID.Count() != 3)
			{
				throw new EdidException("ManufacturerID must be 3 characters");
			}
			// Any exception from the conversion, including the size EdidException thrown inside
			// this try, is caught and rethrown as a new EdidException with the original as its
			// inner exception.
			try
			{
				byte[] manufacturerBytes = ConversionHelper.StringNoSpaceToByteArray(ProductCode).ToArray();
				if (manufacturerBytes.Count() != 2)
				{
					throw new EdidException("Product Code must be 2 bytes (represented in Hex in UI non separated by space. ex: 4B02");
				}
			}
			catch (Exception ex)
			{
				throw new EdidException("Product Code must be 2 bytes (represented in Hex in UI non separated by space. ex: 4B02", ex);
			}

			// Same pattern as the product code, so the caller always sees the longer message with
			// its example, never the size message.
			try
			{
				byte[] serialNumberBytes = ConversionHelper.StringToByteArray(SerialNumber, true).ToArray();
				if (serialNumberBytes.Count() != 4)
				{
					throw new EdidException("Invalid serial number size");
				}
			}
			catch (Exception ex)
			{
				throw new EdidException("Serial Number must be 4 byte (in HEX) separated by a space ex: 00 12 B4 EE", ex);
			}
			if (WeekManuf < 0 || WeekManuf > 54)
			{
				throw new EdidException("Manufacturing Week is Invalid");
			}
			// Keeps the stored offset, YearManuf minus 1990, from going below zero.
			if (YearManuf - 1990 < 0 || YearManuf - 1990 > 256)
			{
				throw new EdidException("Invalid year (must be between 1990 and 2246)");
			}
		}

		/// <summary>
		/// Rebuilds RawData from the properties. Validate runs first; then come the fixed fields,
		/// the nested Generate calls and the descriptor blocks. Byte 126 and the checksum are
		/// written last because the checksum depends on every earlier byte.
		/// </summary>
		public void Generate()
		{
			Validate();

			// A fresh zero-filled array is needed because bytes 20 and 24 are built with |=;
			// reusing the old array would leave stale bits set.
			RawData = new byte[256];

			RawData[0] = 0x00;
			RawData[1] = 0xFF;
			RawData[2] = 0xFF;
			RawData[3] = 0xFF;
			RawData[4] = 0xFF;
			RawData[5] = 0xFF;
			RawData[6] = 0xFF;
			RawData[7] = 0x00;

			// Reverses Parse's letter packing. "ABC" gives 1, 2 and 3, so byte 8 = (1<<2 & 124) |
			// (2>>3 & 3) = 0x04 and byte 9 = (2<<5 & 224) | 3 = 0x43.
			int offset = System.Convert.ToInt16('A') - 1;
			byte cch1 = (byte)((byte)ManufacturerID[0] - offset);
			byte cch2 = (byte)((byte)ManufacturerID[1] - offset);
			byte cch3 = (byte)((byte)ManufacturerID[2] - offset);

			byte b1 = (byte)(cch1 << 2);
			byte manufB1 = (byte)((b1 & 124) | ((cch2 >> 3) & 3));
			byte b2 = (byte)(cch2 << 5);
			byte manufB2 = (byte)((b2 & 224) | cch3 & 31);

			RawData[8] = manufB1;
			RawData[9] = manufB2;

			// Validate has already confirmed two product-code bytes and four serial-number bytes,
			// so the fixed indexes below are in range.
			byte[] productCodeBytes = ConversionHelper.StringNoSpaceToByteArray(ProductCode).ToArray();
			RawData[10] = productCodeBytes[0];
			RawData[11] = productCodeBytes[1];

			byte[] serialNumberBytes = ConversionHelper.StringToByteArray(SerialNumber, true).ToArray();
			RawData[12] = serialNumberBytes[0];
			RawData[13] = serialNumberBytes[1];
			RawData[14] = serialNumberBytes[2];
			RawData[15] = serialNumberBytes[3];

			RawData[16] = WeekManuf;
			RawData[17] = (byte)(YearManuf - 1990);

			// The version is always written as 1.3, whatever EdidVersion holds.
			RawData[18] = 1;
			RawData[19] = 3;

			if (BasicDisplayParameters.IsDigital)
			{
				RawData[20] |= 128;
			}
			// GetVideoLevelByte gives bits 5-4, shifted up into the level's bits 6-5.
			RawData[20] |= (byte)(CBasicDisplayParameters.GetVideoLevelByte(BasicDisplayParameters.VideoLevel) << 1);
			if (BasicDisplayParameters.IsBlankToBlackSetup)
			{
				RawData[20] |= 16;
			}
			if (BasicDisplayParameters.IsSeparateSyncs)
			{
				RawData[20] |= 8;
			}
			if (BasicDisplayParameters.IsCompositeSync)
			{
				RawData[20] |= 4;
			}
			if (BasicDisplayParameters.IsSyncOnGreen)
			{
				RawData[20] |= 2;
			}
			if (BasicDisplayParameters.IsSerrationVsync)
			{
				RawData[20] |= 1;
			}

			RawData[21] = BasicDisplayParameters.MaxHorizontalImageSize;
			RawData[22] = BasicDisplayParameters.MaxVerticalImageSize;

			// Inverse of the gamma decode. The cast truncates instead of rounding, and the result
			// only fits a byte for gamma from 1.0 to 3.55.
			RawData[23] = (byte)((BasicDisplayParameters.DisplayGamma - 1d) * 100d);

			if (BasicDisplayParameters.IsStandBySupported)
			{
				RawData[24] |= 128;
			}
			if (BasicDisplayParameters.IsSuspendSupported)
			{
				RawData[24] |= 64;
			}
			if (BasicDisplayParameters.IsActiveOffLowPowerSupported)
			{
				RawData[24] |= 32;
			}
			// The display-type value is already at bits 4-3, so it is ORed in without a shift.
			RawData[24] |= CBasicDisplayParameters.GetDisplayTypeByte(BasicDisplayParameters.DisplayType);
			if (BasicDisplayParameters.IsStandardColorSpaceSupported)
			{
				RawData[24] |= 4;
			}
			if (BasicDisplayParameters.IsPreferredTimingAvailable)
			{
				RawData[24] |= 2;
			}
			if (BasicDisplayParameters.IsDefaultGTFSupported)
			{
				RawData[24] |= 1;
			}

			// Each nested Generate rewrites that object's own raw bytes, so it must run before
			// those bytes are copied here.
			ChromaticityCoordinates.Generate();
			Array.Copy(ChromaticityCoordinates.RawData, 0, RawData, 25, 10);

			EstablishedTimings.Generate();
			RawData[35] = EstablishedTimings.RawOne;
			RawData[36] = EstablishedTimings.RawTwo;

			RawData[37] = this.ManufacturerReservedTiming;

			// temp is the offset of the current entry within bytes 38-53 and advances by two per
			// entry.
			int temp = 0;
			foreach (CStandardTimings x in this.StandardTimings)
			{
				x.Generate();
				RawData[38 + temp] = x.FirstRaw;
				RawData[38 + temp + 1] = x.SecondRaw;
				temp += 2;
			}

			// Blocks are written into the 18-byte areas in list order, so a block's list position
			// decides where it lands, not the area it was parsed from.
			int blockIndex = 0;
			foreach (DescriptorBlock item in DescriptorBlocks)
			{
				item.Generate();
				int nextIndex = (byte)(54 + (blockIndex * 18));
				item.RawDescriptorBlock.CopyTo(RawData, nextIndex);
				blockIndex++;
			}

			// Byte 126 is set to 1; in the EDID layout this byte is the count of extension blocks.
			RawData[126] = 1;

			// The checksum is computed only after every other byte has been written.
			RawData[127] = Checksum.CalculateChecksum(RawData, 0, 126);
		}

		/// <summary>
		/// Places a block at positions 0-3. An existing entry at that index is replaced; otherwise
		/// the block is appended, so with one entry present, index 3 lands at position 1. Appending
		/// happens only when the index is at least the count, so the list never grows past four.
		/// </summary>
		public void SetDescriptorBlock(int descriptorBlockIndex, DescriptorBlock block)
		{
			if (descriptorBlockIndex < 0 || descriptorBlockIndex > 3)
			{
				throw new EdidException("Invalid descriptor Block Index");
			}
			if (descriptorBlockIndex < DescriptorBlocks.Count())
			{
				DescriptorBlocks.RemoveAt(descriptorBlockIndex);
				DescriptorBlocks.Insert(descriptorBlockIndex, block);
			}
			else
			{
				DescriptorBlocks.Add(block);
			}
		}

		/// <summary>
		/// Returns a hex dump of bytes 0-127 in rows of ten, each led by its decimal start offset.
		/// The 256-byte array left by Generate is accepted, but only its first 128 bytes are shown.
		/// </summary>
		public override string ToString()
		{
			if (RawData == null || (RawData.Count() != 128 && RawData.Count() != 256))
			{
				return "Invalid Edid Format";
			}
			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.AppendLine("EDID Block 0, Bytes 0-127");

			stringBuilder.AppendLine("128 BYTES OF EDID CODE:");
			stringBuilder.AppendLine("         0   1   2   3   4   5   6   7   8   9");
			stringBuilder.AppendLine("      ________________________________________");

			for (int i = 0; i < 128; i += 10)
			{
				stringBuilder.Append(string.Format("{0,3}  |  {1}  {2}  {3}  {4}  {5}  {6}  {7}  {8}",
							i.ToString("D"),
							RawData[i].ToString("X2"),
							RawData[i + 1].ToString("X2"),
							RawData[i + 2].ToString("X2"),
							RawData[i + 3].ToString("X2"),
							RawData[i + 4].ToString("X2"),
							RawData[i + 5].ToString("X2"),
							RawData[i + 6].ToString("X2"),
							RawData[i + 7].ToString("X2")));

				// The last row starts at 120 and holds only bytes 120-127, so the two extra
				// columns are skipped there.
				if (i < 120)
				{
					stringBuilder.Append(string.Format("  {0}  {1}",
							RawData[i + 8].ToString("X2"),
							RawData[i + 9].ToString("X2")));
				}

				stringBuilder.AppendLine();

			}
			stringBuilder.AppendLine();
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Decoded flags and values of bytes 20-24. Static methods map each enum to and from its
		/// bit value, and the dictionaries give a display label for each enum value.
		/// </summary>
		public class CBasicDisplayParameters
		{
			public enum EVideoLevel
			{
				Levelp7_p3,
				Levelp714_p286,
				Level1_p4,
				Levelp7_0
			}

			public enum EDisplayType
			{
				Monochrome,
				RGB,
				NonRGBMultiColor,
				Undefined
			}

			/// <summary>
			/// Display label for each video level; VideoLevels returns this same dictionary object.
			/// </summary>
			public static Dictionary<EVideoLevel, string> VideoLevelDictionary = new Dictionary<EVideoLevel, string>
			{
				{ EVideoLevel.Levelp7_p3, "Level 0.7   0.3 (Vpp)" },
				{ EVideoLevel.Levelp714_p286, "Level 0.714 0.286 (Vpp)" },
				{ EVideoLevel.Level1_p4, "Level 1.0   0.4 (Vpp)" },
				{ EVideoLevel.Levelp7_0, "Level 0.7   0.0 (Vpp)" }
			};
			public static Dictionary<EVideoLevel, string> VideoLevels { get { return VideoLevelDictionary; } }
			public static Dictionary<EDisplayType, string> DisplayTypeDictionary = new Dictionary<EDisplayType, string>{
				{ EDisplayType.Monochrome, "Monochrome" },
				{ EDisplayType.RGB, "RGB" },
				{ EDisplayType.NonRGBMultiColor, "Non RGB Color Display" },
				{ EDisplayType.Undefined, "Other" },
			};
			public static Dictionary<EDisplayType, string> DisplayTypes { get { return DisplayTypeDictionary; } }
			public bool IsDigital { get; set; }
			public EVideoLevel VideoLevel { get; set; }
			public bool IsBlankToBlackSetup { get; set; }
			public bool IsSeparateSyncs { get; set; }
			public bool IsCompositeSync { get; set; }
			public bool IsSyncOnGreen { get; set; }
			public bool IsSerrationVsync { get; set; }
			public byte MaxHorizontalImageSize { get; set; }
			public byte MaxVerticalImageSize { get; set; }
			public double DisplayGamma { get; set; }
			public bool IsStandBySupported { get; set; }
			public bool IsSuspendSupported { get; set; }
			public bool IsActiveOffLowPowerSupported { get; set; }
			public EDisplayType DisplayType { get; set; }
			public bool IsStandardColorSpaceSupported { get; set; }
			public bool IsPreferredTimingAvailable { get; set; }
			public bool IsDefaultGTFSupported { get; set; }

			/// <summary>
			/// Takes the level bits after Parse shifts them right one place, so only 0, 16, 32 or
			/// 48 are valid and anything else throws.
			/// </summary>
			public static EVideoLevel FindVideoLevel(byte videoLevelByte)
			{
				switch (videoLevelByte)
				{
					case 0:
						return EVideoLevel.Levelp7_p3;
					case 16:
						return EVideoLevel.Levelp714_p286;
					case 32:
						return EVideoLevel.Level1_p4;
					case 48:
						return EVideoLevel.Levelp7_0;
					default:
						throw new EdidException("Invalid Edid - Basic Video Parameters: Video Level");
				}
			}
			/// <summary>
			/// Inverse of FindVideoLevel; Generate shifts the result left one place before ORing it
			/// into byte 20.
			/// </summary>
			public static byte GetVideoLevelByte(EVideoLevel videoLevel)
			{
				switch (videoLevel)
				{
					case EVideoLevel.Levelp7_p3:
						return 0;
					case EVideoLevel.Levelp714_p286:
						return 16;
					case EVideoLevel.Level1_p4:
						return 32;
					case EVideoLevel.Levelp7_0:
						return 48;
					default:
						throw new EdidException("Invalid Edid - Basic Video Parameters: Video Level");
				}
			}

			/// <summary>
			/// Maps bits 4-3 of byte 24, left in place, to a type; values outside 0, 8, 16 and 24
			/// throw.
			/// </summary>
			public static EDisplayType FindDisplayType(byte displayTypeByte)
			{
				switch (displayTypeByte)
				{
					case 0:
						return EDisplayType.Monochrome;
					case 8:
						return EDisplayType.RGB;
					case 16:
						return EDisplayType.NonRGBMultiColor;
					case 24:
						return EDisplayType.Undefined;
					default:
						throw new EdidException("Invalid Edid - Basic Video Parameters: Video Level");
				}
			}
			public static byte GetDisplayTypeByte(EDisplayType displayType)
			{
				switch (displayType)
				{
					case EDisplayType.Monochrome:
						return 0;
					case EDisplayType.RGB:
						return 8;
					case EDisplayType.NonRGBMultiColor:
						return 16;
					case EDisplayType.Undefined:
						return 24;
					default:
						throw new EdidException("Invalid Edid - Basic Video Parameters: Video Level");
				}
			}
		}

		/// <summary>
		/// Covers the ten bytes 25-34. Bytes 0-1 pack the low two bits of the eight coordinates,
		/// and bytes 2-9 hold their high eight bits.
		/// </summary>
		public class CChromaticityCoordinates
		{
			public byte[] RawData = new byte[10];

			public CChromaticityCoordinates()
			{

			}
			/// <summary>
			/// Copies the caller's array into the fixed 10-byte buffer; a longer array makes CopyTo
			/// throw.
			/// </summary>
			public CChromaticityCoordinates(byte[] rawData)
			{
				rawData.CopyTo(RawData, 0);
			}
			public double RedX { get; set; }
			public double RedY { get; set; }
			public double GreenX { get; set; }
			public double GreenY { get; set; }
			public double BlueX { get; set; }
			public double BlueY { get; set; }
			public double WhiteX { get; set; }
			public double WhiteY { get; set; }

			/// <summary>
			/// Rebuilds each 10-bit value as its high byte shifted left two places, ORed with its
			/// pair of low bits, and scales 0-1023 onto 0-0.999. For example, byte 2 = 160 with low
			/// bits 2 gives 642, so RedX is about 0.627.
			/// </summary>
			public void Parse()
			{
				// Byte 0 holds the low bits of red x, red y, green x and green y, from its top
				// pair to its bottom pair; byte 1 holds the same for blue and white.
				byte cch1Raw1 = (byte)((RawData[0] & 192) >> 6);
				byte cch1Raw2 = (byte)((RawData[0] & 48) >> 4);
				byte cch1Raw3 = (byte)((RawData[0] & 12) >> 2);
				byte cch1Raw4 = (byte)((RawData[0] & 3));
				byte cch1Raw5 = (byte)((RawData[1] & 192) >> 6);
				byte cch1Raw6 = (byte)((RawData[1] & 48) >> 4);
				byte cch1Raw7 = (byte)((RawData[1] & 12) >> 2);
				byte cch1Raw8 = (byte)((RawData[1] & 3));
				ushort redX = (ushort)((RawData[2] << 2) | cch1Raw1);
				ushort redY = (ushort)((RawData[3] << 2) | cch1Raw2);
				ushort greenX = (ushort)((RawData[4] << 2) | cch1Raw3);
				ushort greenY = (ushort)((RawData[5] << 2) | cch1Raw4);
				ushort blueX = (ushort)((RawData[6] << 2) | cch1Raw5);
				ushort blueY = (ushort)((RawData[7] << 2) | cch1Raw6);
				ushort whiteX = (ushort)((RawData[8] << 2) | cch1Raw7);
				ushort whiteY = (ushort)((RawData[9] << 2) | cch1Raw8);

				RedX = ((double)((double)(redX) * 0.999) / 1023);
				RedY = ((double)((double)(redY) * 0.999) / 1023);
				GreenX = ((double)((double)(greenX) * 0.999) / 1023);
				GreenY = ((double)((double)(greenY) * 0.999) / 1023);
				BlueX = ((double)((double)(blueX) * 0.999) / 1023);
				BlueY = ((double)((double)(blueY) * 0.999) / 1023);
				WhiteX = ((double)((double)(whiteX) * 0.999) / 1023);
				WhiteY = ((double)((double)(whiteY) * 0.999) / 1023);
			}
			public void Generate()
			{
				// Inverse of Parse: the 10-bit value is scaled back by 1023 / 0.999, its high 8 bits
				// go to bytes 2-9 and its low 2 bits are packed in pairs into bytes 0-1.
				short redX = (short)Math.Round(RedX * 1023d / 0.999);
				short redY = (short)Math.Round(RedY * 1023d / 0.999);
				short greenX = (short)Math.Round(GreenX * 1023d / 0.999);
				short greenY = (short)Math.Round(GreenY * 1023d / 0.999);
				short blueX = (short)Math.Round(BlueX * 1023d / 0.999);
				short blueY = (short)Math.Round(BlueY * 1023d / 0.999);
				short whiteX = (short)Math.Round(WhiteX * 1023d / 0.999);
				short whiteY = (short)Math.Round(WhiteY * 1023d / 0.999);

				// The low-bit order matches Parse. Inputs from 0 to 0.999 scale to 0-1023, which
				// fits ten bits.
				RawData[0] = (byte)((redX & 3) << 6 | (redY & 3) << 4 | (greenX & 3) << 2 | (greenY & 3));
				RawData[1] = (byte)((blueX & 3) << 6 | (blueY & 3) << 4 | (whiteX & 3) << 2 | (whiteY & 3));
				RawData[2] = (byte)(redX >> 2);
				RawData[3] = (byte)(redY >> 2);
				RawData[4] = (byte)(greenX >> 2);
				RawData[5] = (byte)(greenY >> 2);
				RawData[6] = (byte)(blueX >> 2);
				RawData[7] = (byte)(blueY >> 2);
				RawData[8] = (byte)(whiteX >> 2);
				RawData[9] = (byte)(whiteY >> 2);
			}
		}

		/// <summary>
		/// Bytes 35-36, one flag per mode, running from the top bit of RawOne down to the bottom
		/// bit of RawTwo.
		/// </summary>
		public class CEstablishedTimings
		{
			public byte RawOne { get; set; }
			public byte RawTwo { get; set; }
			public bool Mode720x400x60 { get; set; }
			public bool Mode720x400x88 { get; set; }
			public bool Mode640x480x60 { get; set; }
			public bool Mode640x480x67 { get; set; }
			public bool Mode640x480x72 { get; set; }
			public bool Mode640x480x75 { get; set; }
			public bool Mode800x600x56 { get; set; }
			public bool Mode800x600x60 { get; set; }
			public bool Mode800x600x72 { get; set; }
			public bool Mode800x600x75 { get; set; }
			public bool Mode832x624x75 { get; set; }
			public bool Mode1024x768x87i { get; set; }
			public bool Mode1024x768x60 { get; set; }
			public bool Mode1024x768x70 { get; set; }
			public bool Mode1024x768x75 { get; set; }
			public bool Mode1280x1024x75 { get; set; }

			public CEstablishedTimings()
			{

			}

			public CEstablishedTimings(byte timingsOne, byte timingsTwo)
			{
				RawOne = timingsOne;
				RawTwo = timingsTwo;
			}
			/// <summary>
			/// Reads only RawOne and RawTwo, so these must be set, as the two-byte constructor
			/// does, before calling.
			/// </summary>
			public void Parse()
			{
				Mode720x400x60 = (RawOne & 128) == 128;
				Mode720x400x88 = (RawOne & 64) == 64;
				Mode640x480x60 = (RawOne & 32) == 32;
				Mode640x480x67 = (RawOne & 16) == 16;
				Mode640x480x72 = (RawOne & 8) == 8;
				Mode640x480x75 = (RawOne & 4) == 4;
				Mode800x600x56 = (RawOne & 2) == 2;
				Mode800x600x60 = (RawOne & 1) == 1;
				Mode800x600x72 = (RawTwo & 128) == 128;
				Mode800x600x75 = (RawTwo & 64) == 64;
				Mode832x624x75 = (RawTwo & 32) == 32;
				Mode1024x768x87i = (RawTwo & 16) == 16;
				Mode1024x768x60 = (RawTwo & 8) == 8;
				Mode1024x768x70 = (RawTwo & 4) == 4;
				Mode1024x768x75 = (RawTwo & 2) == 2;
				Mode1280x1024x75 = (RawTwo & 1) == 1;
			}
			/// <summary>
			/// Both bytes are cleared before ORing, so a mode switched off since Parse is dropped.
			/// </summary>
			public void Generate()
			{
				RawOne = 0x00;
				RawTwo = 0x00;

				if (this.Mode720x400x60)
				{
					RawOne = (byte)(RawOne | 128);
				}
				if (this.Mode720x400x88)
				{
					RawOne = (byte)(RawOne | 64);
				}
				if (this.Mode640x480x60)
				{
					RawOne = (byte)(RawOne | 32);
				}
				if (this.Mode640x480x67)
				{
					RawOne = (byte)(RawOne | 16);
				}
				if (this.Mode640x480x72)
				{
					RawOne = (byte)(RawOne | 8);
				}
				if (this.Mode640x480x75)
				{
					RawOne = (byte)(RawOne | 4);
				}
				if (this.Mode800x600x56)
				{
					RawOne = (byte)(RawOne | 2);
				}
				if (this.Mode800x600x60)
				{
					RawOne = (byte)(RawOne | 1);
				}
				if (this.Mode800x600x72)
				{
					RawTwo = (byte)(RawTwo | 128);
				}
				if (this.Mode800x600x75)
				{
					RawTwo = (byte)(RawTwo | 64);
				}
				if (this.Mode832x624x75)
				{
					RawTwo = (byte)(RawTwo | 32);
				}
				if (this.Mode1024x768x87i)
				{
					RawTwo = (byte)(RawTwo | 16);
				}
				if (this.Mode1024x768x60)
				{
					RawTwo = (byte)(RawTwo | 8);
				}
				if (this.Mode1024x768x70)
				{
					RawTwo = (byte)(RawTwo | 4);
				}
				if (this.Mode1024x768x75)
				{
					RawTwo = (byte)(RawTwo | 2);
				}
				if (this.Mode1280x1024x75)
				{
					RawTwo = (byte)(RawTwo | 1);
				}
			}
		}

		/// <summary>
		/// One two-byte standard timing entry, decoded into width, aspect ratio and refresh rate.
		/// </summary>
		public class CStandardTimings
		{
			public enum EAspectRatio
			{
				Ratio16_10,
				Ratio4_3,
				Ratio5_4,
				Ratio16_9
			}

			public static Dictionary<EAspectRatio, string> AspectRatioDictionary = new Dictionary<EAspectRatio, string>
			{
				{ EAspectRatio.Ratio16_10, "16:10" },
				{ EAspectRatio.Ratio4_3, "4:3" },
				{ EAspectRatio.Ratio5_4, "5:4" },
				{ EAspectRatio.Ratio16_9, "16:9" }
			};

			public static Dictionary<EAspectRatio, string> AspectRatios { get { return AspectRatioDictionary; } }

			public byte FirstRaw { get; set; }
			public byte SecondRaw { get; set; }
			public short HorizontalResolution { get; set; }
			public EAspectRatio AspectRatio { get; set; }
			public byte VerticalFrequency { get; set; }

			public CStandardTimings(byte first, byte second)
			{
				FirstRaw = first;
				SecondRaw = second;
			}
			/// <summary>
			/// For example, 0x81 and 0x40 give 129*8+248 = 1280, aspect code 1 (4:3) and 0+60 = 60.
			/// </summary>
			public void Parse()
			{
				HorizontalResolution = (short)((FirstRaw * 8) + 248);
				AspectRatio = FindAspectRatio((byte)((SecondRaw & 192) >> 6));
				VerticalFrequency = (byte)((SecondRaw & 63) + 60);
			}

			/// <summary>
			/// Expects a width of 248 plus a multiple of 8, up to 2288, and a frequency of 60-123.
			/// Integer division truncates other widths, and a frequency offset above 63 would spill
			/// into the aspect bits.
			/// </summary>
			public void Generate()
			{
				FirstRaw = (byte)((HorizontalResolution - 248) / 8);
				SecondRaw = (byte)((GetAspectRatioByte(AspectRatio) << 6) | ((byte)(VerticalFrequency - 60)));
			}

			/// <summary>
			/// Takes the two-bit aspect code; the default case covers code 3.
			/// </summary>
			private static EAspectRatio FindAspectRatio(byte raw)
			{
				switch (raw)
				{
					case 0:
						return EAspectRatio.Ratio16_10;
					case 1:
						return EAspectRatio.Ratio4_3;
					case 2:
						return EAspectRatio.Ratio5_4;
					default:
						return EAspectRatio.Ratio16_9;
				}
			}

			private static byte GetAspectRatioByte(EAspectRatio ratio)
			{
				switch (ratio)
				{
					case EAspectRatio.Ratio16_10:
						return 0;
					case EAspectRatio.Ratio4_3:
						return 1;
					case EAspectRatio.Ratio5_4:
						return 2;
					default:
						return 3;
				}
			}
		}
	}
}
