/*
 * Maps the audio and optical-input settings of a LandeNex product onto device registers reached
 * through MicroControllerCommand, and exposes each setting as a typed property. Register-backed
 * getters read a register, usually through a bit mask, and cast the field to an enum. Their
 * setters write the field, then read the whole register back and mirror it into
 * Product.Eeprom.FpgaConfig. Volumes are kept in DacConfig bytes and pushed into an indirect audio
 * RAM through WriteAudioRegisterValue. Most properties return a fixed default, or skip the write,
 * when Product.Eeprom is null, and most register calls log their text under the "Audio" tag after
 * each call.
 */
using System;
using System.Collections.Generic;

namespace ObvaVo
{
    /// <summary>
    /// Keeps no cached register values. Register-backed getters read the device on every access,
    /// while the volume getters read the DacConfig bytes.
    /// </summary>
    public class AudioSettings
    {
        #region Register Addresses

        /// <summary>
        /// DATA0 carries two fields: the output sampling rate in bits 0-3 (mask 0x0F) and the
        /// output data width in bits 4-6 (mask 0x70). Both setters OR bit 7 into the byte they
        /// pass.
        /// </summary>
        private const short AUDIO_REG_DATA0 = 0x0700;
        private const short AUDIO_REG_DATA1 = 0x0701;

        /// <summary>
        /// DATA12 holds the HDMI output channel selection in its low five bits.
        /// </summary>
        private const short AUDIO_REG_DATA12 = 0x0712;
        private const short AUDIO_REG_EDID_SAMPLING_RATE = 0x0713;
        private const short AUDIO_REG_EDID_DATA_WIDTH = 0x0714;
        /// <summary>
        /// Read by AudioTone and OutputSamplingRate to get the working rate code when the output
        /// rate is Auto, or when the tone must follow a new rate.
        /// </summary>
        private const short AUDIO_REG_WORKING_FREQUENCY = 0x0715;

        /// <summary>
        /// DATA20 to DATA24 each hold two 4-bit EChannelOutput codes, one per nibble, for a pair of
        /// output channels.
        /// </summary>
        private const short AUDIO_REG_DATA20 = 0x0720;
        private const short AUDIO_REG_DATA21 = 0x0721;
        private const short AUDIO_REG_DATA22 = 0x0722;
        private const short AUDIO_REG_DATA23 = 0x0723;
        private const short AUDIO_REG_DATA24 = 0x0724;

        #endregion Register Addresses

        #region Output Data Width

        /// <summary>
        /// Field mask for bits 4-6 of DATA0. The value constants below already sit in that field,
        /// so reads and writes need no shift.
        /// </summary>
        private const byte AUDIO_DATA0_OUTPUTDATAWIDTH_MSK = 0x70;
        private const byte AUDIO_DATA0_OUTPUTDATAWIDTH_VAL_AUTO = 0x00;
        private const byte AUDIO_DATA0_OUTPUTDATAWIDTH_VAL_16 = 0x10;
        private const byte AUDIO_DATA0_OUTPUTDATAWIDTH_VAL_20 = 0x20;
        private const byte AUDIO_DATA0_OUTPUTDATAWIDTH_VAL_24 = 0x30;
        /// <summary>
        /// Bit 7, OR'd into the width byte by the OutputDataWidth setter. It lies outside the 0x70
        /// field mask.
        /// </summary>
        private const byte AUDIO_DATA0_OUTPUTDATAWIDTHSELECTIONTRIGGER = 0x80;

        /// <summary>
        /// Enum values equal the raw field bits, so a masked register read casts straight to a
        /// member: 0x20 becomes Width_20.
        /// </summary>
        public enum EOutputDataWidth
        {
            Auto = AUDIO_DATA0_OUTPUTDATAWIDTH_VAL_AUTO,
            Width_16 = AUDIO_DATA0_OUTPUTDATAWIDTH_VAL_16,
            Width_20 = AUDIO_DATA0_OUTPUTDATAWIDTH_VAL_20,
            Width_24 = AUDIO_DATA0_OUTPUTDATAWIDTH_VAL_24
        }

        /// <summary>
        /// Returns the very instance held in OutputDataWidthDictionary, so a change made through it
        /// is seen by every AudioSettings object.
        /// </summary>
        public static Dictionary<EOutputDataWidth, string> OutputDataWidths
        {
            get { return OutputDataWidthDictionary; }
        }

        /// <summary>
        /// Display names keyed by enum member, held in a public mutable static field.
        /// </summary>
        public static Dictionary<EOutputDataWidth, string> OutputDataWidthDictionary = new Dictionary<EOutputDataWidth, string>
        {
            { EOutputDataWidth.Auto, "Auto" },
            { EOutputDataWidth.Width_16, "16 bits" },
            { EOutputDataWidth.Width_20, "20 bits" },
            { EOutputDataWidth.Width_24, "24 bits" }
        };

        public EOutputDataWidth OutputDataWidth
        {
            get
            {
    			// Without EEPROM data the getter reports 16 bits and does not touch the device.
    			if (Product.Eeprom == null)
    			{ return EOutputDataWidth.Width_16; }

                string localLog = "";
                // The masked value stays in bits 4-6 and is cast without shifting. Because C# enum
                // casts accept any number, a raw 0x70 would come back as an unnamed
                // EOutputDataWidth value.
                byte value = (byte)MicroControllerCommand.GetRegisterValueMask(Product, AUDIO_REG_DATA0, AUDIO_DATA0_OUTPUTDATAWIDTH_MSK, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                return (EOutputDataWidth)value;
            }
            set
            {
                if (Product.Eeprom == null)
    			{ return; }

                string localLog = "";
                // Example: Width_24 (0x30) OR 0x80 gives 0xB0, which is passed to the masked
                // write.
                MicroControllerCommand.SetRegisterValueMask(Product, AUDIO_REG_DATA0, AUDIO_DATA0_OUTPUTDATAWIDTH_MSK, ref localLog, (byte)((byte)value | AUDIO_DATA0_OUTPUTDATAWIDTHSELECTIONTRIGGER));
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                
                // The whole DATA0 byte is read back and stored. The sampling-rate setter stores
                // the same register into HDMIOutputSamplingRate, because DATA0 holds both fields.
                Product.Eeprom.FpgaConfig.HDMIOutputSamplingRate = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_DATA0, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
            }
        }

        #endregion Output Data Width

        #region Output Channels

        /// <summary>
        /// Four-bit source codes from 0x00 to 0x0A, one per nibble of DATA20-DATA24.
        /// </summary>
        public enum EChannelOutput
        {
            FrontLeft = 0x00,
            FrontRight = 0x01,
            Subwoofer = 0x02,
            Center = 0x03,
            SurroundLeft = 0x04,
            SurroundRight = 0x05,
            SurroundBackLeft = 0x06,
            SurroundBackRight = 0x07,
            AnalogLeft = 0x08,
            AnalogRight = 0x09,
            Mute = 0x0A
        }

        public static Dictionary<EChannelOutput, string> OutputChannels
        {
            get { return OutputChannelDictionary; }
        }

        public static Dictionary<EChannelOutput, string> OutputChannelDictionary = new Dictionary<EChannelOutput, string>
        {
            {EChannelOutput.FrontLeft, "Front Left"},
            {EChannelOutput.FrontRight, "Front Right"},
            {EChannelOutput.Subwoofer, "Subwoofer"},
            {EChannelOutput.Center, "Center"},
            {EChannelOutput.SurroundLeft, "Surround Left"},
            {EChannelOutput.SurroundRight, "Surround Right"},
            {EChannelOutput.SurroundBackLeft, "Surround Back Left"},
            {EChannelOutput.SurroundBackRight, "Surround Back Right"},
            {EChannelOutput.AnalogLeft, "Analog Left"},
            {EChannelOutput.AnalogRight, "Analog Right"},
            {EChannelOutput.Mute, "Mute"}
        };

        /// <summary>
        /// Low nibble of DATA20. Its partner ChannelFrontRight uses the high nibble of the same
        /// register.
        /// </summary>
        public EChannelOutput ChannelFrontLeft
        {
            get
            {
                // Mute is the fallback when no EEPROM data is loaded.
                if (Product.Eeprom == null)
                { return EChannelOutput.Mute; }

                // Low-nibble fields need no shift: a register byte of 0x35 masked with 0x0F gives
                // 5, which is SurroundRight.
                byte value = (byte)MicroControllerCommand.GetRegisterValueMask(Product, AUDIO_REG_DATA20, 0b00001111, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                return (EChannelOutput)value;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                MicroControllerCommand.SetRegisterValueMask(Product, AUDIO_REG_DATA20, 0b00001111, ref localLog, (byte)value);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                // The byte read back carries both the front-left and front-right codes, which is
                // why both setters store it in Channel_01.
                Product.Eeprom.FpgaConfig.Channel_01 = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_DATA20, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
            }
        }

        /// <summary>
        /// High nibble of DATA20, sharing the register and the Channel_01 mirror with
        /// ChannelFrontLeft.
        /// </summary>
        public EChannelOutput ChannelFrontRight
        {
            get
            {
                if (Product.Eeprom == null)
                { return EChannelOutput.Mute; }

                // The field sits in bits 4-7 and is shifted down: 0x35 masked with 0xF0 is 0x30,
                // and shifting by 4 gives 3, which is Center.
                byte value = (byte)((MicroControllerCommand.GetRegisterValueMask(Product, AUDIO_REG_DATA20, 0b11110000, ref localLog)) >> 4);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                return (EChannelOutput)value;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                // The code is shifted into the high nibble before the masked write, so Subwoofer
                // (2) becomes 0x20.
                MicroControllerCommand.SetRegisterValueMask(Product, AUDIO_REG_DATA20, 0b11110000, ref localLog, (byte)((byte)value << 4));
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                Product.Eeprom.FpgaConfig.Channel_01 = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_DATA20, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
            }
        }

        /// <summary>
        /// Low nibble of DATA21. Both this setter and the ChannelCenter setter mirror DATA21 into
        /// Channel_32.
        /// </summary>
        public EChannelOutput ChannelSubwoofer
        {
            get
            {
                if (Product.Eeprom == null)
                { return EChannelOutput.Mute; }

                byte value = (byte)MicroControllerCommand.GetRegisterValueMask(Product, AUDIO_REG_DATA21, 0b00001111, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                return (EChannelOutput)value;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                MicroControllerCommand.SetRegisterValueMask(Product, AUDIO_REG_DATA21, 0b00001111, ref localLog, (byte)value);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                Product.Eeprom.FpgaConfig.Channel_32 = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_DATA21, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
            }
        }

        /// <summary>
        /// High nibble of DATA21.
        /// </summary>
        public EChannelOutput ChannelCenter
        {
            get
            {
                if (Product.Eeprom == null)
                { return EChannelOutput.Mute; }

                byte value = (byte)((MicroControllerCommand.GetRegisterValueMask(Product, AUDIO_REG_DATA21, 0b11110000, ref localLog)) >> 4);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                return (EChannelOutput)value;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                MicroControllerCommand.SetRegisterValueMask(Product, AUDIO_REG_DATA21, 0b11110000, ref localLog, (byte)((byte)value << 4));
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                Product.Eeprom.FpgaConfig.Channel_32 = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_DATA21, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
            }
        }

        /// <summary>
        /// Low nibble of DATA22. This setter and the ChannelSurroundRight setter mirror DATA22 into
        /// Channel_54.
        /// </summary>
        public EChannelOutput ChannelSurroundLeft
        {
            get
            {
                if (Product.Eeprom == null)
                { return EChannelOutput.Mute; }
                
                byte value = (byte)MicroControllerCommand.GetRegisterValueMask(Product, AUDIO_REG_DATA22, 0b00001111, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                return (EChannelOutput)value;
            }
            set
            {
                // This setter passes its own local string to the register calls instead of the
                // shared localLog field.
                string addedLog = "";
                if (Product.Eeprom == null)
                { return; }

                MicroControllerCommand.SetRegisterValueMask(Product, AUDIO_REG_DATA22, 0b00001111, ref addedLog, (byte)value);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, addedLog);
                Product.Eeprom.FpgaConfig.Channel_54 = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_DATA22, ref addedLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, addedLog);
            }
        }

        /// <summary>
        /// High nibble of DATA22.
        /// </summary>
        public EChannelOutput ChannelSurroundRight
        {
            get
            {
                if (Product.Eeprom == null)
                { return EChannelOutput.Mute; }

                byte value = (byte)((MicroControllerCommand.GetRegisterValueMask(Product, AUDIO_REG_DATA22, 0b11110000, ref localLog)) >> 4);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                return (EChannelOutput)value;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                MicroControllerCommand.SetRegisterValueMask(Product, AUDIO_REG_DATA22, 0b11110000, ref localLog, (byte)((byte)value << 4));
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                Product.Eeprom.FpgaConfig.Channel_54 = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_DATA22, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
            }
        }

        /// <summary>
        /// Low nibble of DATA23. This setter and the ChannelSurroundBackRight setter mirror DATA23
        /// into Channel_76.
        /// </summary>
        public EChannelOutput ChannelSurroundBackLeft
        {
            get
            {
                if (Product.Eeprom == null)
                { return EChannelOutput.Mute; }

                byte value = (byte)MicroControllerCommand.GetRegisterValueMask(Product, AUDIO_REG_DATA23, 0b00001111, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                return (EChannelOutput)value;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                MicroControllerCommand.SetRegisterValueMask(Product, AUDIO_REG_DATA23, 0b00001111, ref localLog, (byte)value);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                Product.Eeprom.FpgaConfig.Channel_76 = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_DATA23, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
            }
        }

        /// <summary>
        /// High nibble of DATA23.
        /// </summary>
        public EChannelOutput ChannelSurroundBackRight
        {
            get
            {
                if (Product.Eeprom == null)
                { return EChannelOutput.Mute; }

                byte value = (byte)((MicroControllerCommand.GetRegisterValueMask(Product, AUDIO_REG_DATA23, 0b11110000, ref localLog)) >> 4);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                return (EChannelOutput)value;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                MicroControllerCommand.SetRegisterValueMask(Product, AUDIO_REG_DATA23, 0b11110000, ref localLog, (byte)((byte)value << 4));
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                Product.Eeprom.FpgaConfig.Channel_76 = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_DATA23, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
            }
        }

        /// <summary>
        /// Low nibble of DATA24. This setter and the ChannelAnalogRight setter mirror DATA24 into
        /// Channel_98.
        /// </summary>
        public EChannelOutput ChannelAnalogLeft
        {
            get
            {
                if (Product.Eeprom == null)
                { return EChannelOutput.Mute; }

                byte value = (byte)MicroControllerCommand.GetRegisterValueMask(Product, AUDIO_REG_DATA24, 0b00001111, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                return (EChannelOutput)value;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                MicroControllerCommand.SetRegisterValueMask(Product, AUDIO_REG_DATA24, 0b00001111, ref localLog, (byte)value);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                Product.Eeprom.FpgaConfig.Channel_98 = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_DATA24, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
            }
        }

        /// <summary>
        /// High nibble of DATA24.
        /// </summary>
        public EChannelOutput ChannelAnalogRight
        {
            get
            {
                if (Product.Eeprom == null)
                { return EChannelOutput.Mute; }

                byte value = (byte)((MicroControllerCommand.GetRegisterValueMask(Product, AUDIO_REG_DATA24, 0b11110000, ref localLog)) >> 4);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                return (EChannelOutput)value;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                MicroControllerCommand.SetRegisterValueMask(Product, AUDIO_REG_DATA24, 0b11110000, ref localLog, (byte)((byte)value << 4));
                Product.Eeprom.FpgaConfig.Channel_98 = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_DATA24, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
            }
        }

        #endregion Output Channels

        #region Audio Tone

        private const byte AUDIO_DATA1_AUDIOTONE_MSK = 0x01;
        private const byte AUDIO_DATA1_AUDIOTONE_VAL_ON = 0x01;
        private const byte AUDIO_DATA1_AUDIOTONE_VAL_OFF = 0x00;
        /// <summary>
        /// Bits 1-3 of DATA1 hold the tone frequency code. The AudioTone getter treats any nonzero
        /// code as tone on.
        /// </summary>
        private const byte AUDIO_DATA1_AUDIOTONEFREQ_MSK = 0x0E;

        /// <summary>
        /// The tone is on while its frequency field is nonzero. Turning it on writes a code derived
        /// from the output sampling rate; turning it off writes zero.
        /// </summary>
        public bool AudioTone
        {
            get
            {
                if (Product.Eeprom == null)
                { return false; }

                // Reads DATA1 through the 0x0E frequency mask, so each of the codes 2, 4 and 6
                // returns true.
                bool value = MicroControllerCommand.GetRegisterValueMask(Product, AUDIO_REG_DATA1, AUDIO_DATA1_AUDIOTONEFREQ_MSK, ref localLog) > 0;
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                return value;
                
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                // The reference rate is chosen in three steps. It starts as the configured output
                // rate, is forced to 48 kHz on the Titan family, and, if still Auto, is replaced
                // by the rate code read from the working-frequency register.
                var referenceSampling = OutputSamplingRate;
                if (Product.IsTitanFamily)
                {
                    referenceSampling = EOutputSamplingRate.Sampling_48;
                }
                if (referenceSampling == EOutputSamplingRate.Sampling_Auto)
                {
                    // The raw register byte is cast to the enum, so a code outside the four named
                    // members goes straight into the formula below.
                    referenceSampling = (EOutputSamplingRate)MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_WORKING_FREQUENCY, ref localLog);
                    Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                }

                // Code plus one, doubled, lands in bits 1-3: 32 kHz (0) gives 2, 44.1 kHz (1)
                // gives 4, and 48 kHz (2) gives 6. All three fit inside the 0x0E mask.
                var storedByteFreq = (byte)((byte)((int)referenceSampling + 1) * 2);

                // Only the frequency field is targeted. Writing false stores 0, which the getter
                // reads as off.
                MicroControllerCommand.SetRegisterValueMask(Product, AUDIO_REG_DATA1, AUDIO_DATA1_AUDIOTONEFREQ_MSK, ref localLog, (byte)(value ? storedByteFreq : 0x00));
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                // The whole DATA1 byte is read back into FpgaConfig.Tone.
                Product.Eeprom.FpgaConfig.Tone = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_DATA1, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
            }
        }

        #endregion Audio Tone

        #region Sampling Rate

        /// <summary>
        /// Low nibble of DATA0. Codes 0x03-0x06 have constants here but no EOutputSamplingRate
        /// member.
        /// </summary>
        private const byte AUDIO_DATA0_OUTPUTSAMPLINGRATE_MSK = 0x0F;
        private const byte AUDIO_DATA0_OUTPUTSAMPLINGRATE_VAL_32 = 0x00;
        private const byte AUDIO_DATA0_OUTPUTSAMPLINGRATE_VAL_44 = 0x01;
        private const byte AUDIO_DATA0_OUTPUTSAMPLINGRATE_VAL_48 = 0x02;
        private const byte AUDIO_DATA0_OUTPUTSAMPLINGRATE_VAL_88 = 0x03;
        private const byte AUDIO_DATA0_OUTPUTSAMPLINGRATE_VAL_96 = 0x04;
        private const byte AUDIO_DATA0_OUTPUTSAMPLINGRATE_VAL_176 = 0x05;
        private const byte AUDIO_DATA0_OUTPUTSAMPLINGRATE_VAL_192 = 0x06;
        private const byte AUDIO_DATA0_OUTPUTSAMPLINGRATE_VAL_AUTO = 0x0F;

        /// <summary>
        /// Values equal the raw codes; Auto is 0x0F, the full nibble.
        /// </summary>
        public enum EOutputSamplingRate
        {
            Sampling_32 = 0x00,
            Sampling_44p1 = 0x01,
            Sampling_48 = 0x02,
            Sampling_Auto = 0x0F
        }

        public static Dictionary<EOutputSamplingRate, string> SamplingRates
        {
            get { return SamplingRateDictionary; }
        }

        /// <summary>
        /// Auto comes first in initializer order, ahead of the fixed rates.
        /// </summary>
        public static Dictionary<EOutputSamplingRate, string> SamplingRateDictionary = new Dictionary<EOutputSamplingRate, string>
        {
            { EOutputSamplingRate.Sampling_Auto, "Auto" },
            { EOutputSamplingRate.Sampling_32, "32 kHz" },
            { EOutputSamplingRate.Sampling_44p1, "44.1 kHz" },
            { EOutputSamplingRate.Sampling_48, "48 kHz" }
        };

        public EOutputSamplingRate OutputSamplingRate
        {
            get
            {
                if (Product.Eeprom == null)
                {
                    // 48 kHz is reported when no EEPROM data exists.
                    return EOutputSamplingRate.Sampling_48;
                }

                // 0x0F is the same mask as AUDIO_DATA0_OUTPUTSAMPLINGRATE_MSK. A register field of
                // 0x04 yields an enum value with no name.
                var samplingRate = (EOutputSamplingRate)MicroControllerCommand.GetRegisterValueMask(Product, AUDIO_REG_DATA0, 0x0F, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                return samplingRate;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                // Bit 7 is OR'd in, as in the width setter, so 48 kHz is passed as 0x82.
                MicroControllerCommand.SetRegisterValueMask(Product, AUDIO_REG_DATA0, 0x0F, ref localLog, (byte)((byte)value | 0x80));
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);

                // DATA0 is read back whole, so the stored byte also carries the data-width field.
                Product.Eeprom.FpgaConfig.HDMIOutputSamplingRate = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_DATA0, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);

                // Uses the AudioTone getter, which does its own DATA1 read. The tone code is
                // rewritten only while the tone is on, so a silent tone stays at zero.
                if (AudioTone)
                {
                    // The working-frequency code is stored as twice (code + 1), the same as the
                    // AudioTone setter.
                    var storedByteFreq = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_WORKING_FREQUENCY, ref localLog);
                    Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                    // Example: working code 1 becomes (1 + 1) * 2 = 4, the same code the AudioTone
                    // setter writes for 44.1 kHz.
                    storedByteFreq = (byte)((storedByteFreq + 1) * 2);

                    MicroControllerCommand.SetRegisterValueMask(Product, AUDIO_REG_DATA1, AUDIO_DATA1_AUDIOTONEFREQ_MSK, ref localLog, storedByteFreq);
                    Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                    Product.Eeprom.FpgaConfig.Tone = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_DATA1, ref localLog);
                    Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                }
            }
        }

        #endregion Sampling Rate

        #region Analog Channel Selection And HDMI Output Channel Selection

        /// <summary>
        /// Register 0x0705 takes a whole byte, with the left source code in the low nibble and the
        /// right source code in the high nibble.
        /// </summary>
        private const short AUDIO_REG_ANALOGCHANNELSELECTION = 0x0705;
        private const byte AUDIO_ANALOGCHANNELSELECTION_VAL_LEFTHDMI_0_RIGHTHDMI_1 = 0x10;
        private const byte AUDIO_ANALOGCHANNELSELECTION_VAL_LEFTHDMI_2_RIGHTHDMI_3 = 0x32;
        private const byte AUDIO_ANALOGCHANNELSELECTION_VAL_LEFTHDMI_4_RIGHTHDMI_5 = 0x54;
        private const byte AUDIO_ANALOGCHANNELSELECTION_VAL_LEFTHDMI_6_RIGHTHDMI_7 = 0x76;
        private const byte AUDIO_ANALOGCHANNELSELECTION_VAL_LEFTANALOG_0_RIGHTANALOG_1 = 0x98;
        private const byte AUDIO_ANALOGCHANNELSELECTION_VAL_DOWNMIXSTEREO = 0xBA;

        /// <summary>
        /// Low five bits of DATA12. The setter ORs bit 7 into the byte it writes.
        /// </summary>
        private const byte AUDIO_REG_DATA12_OUTPUTCHANNELSELECTION_MSK = 0x1F;
        private const byte AUDIO_REG_DATA12_OUTPUTCHANNELSELECTION_VAL_AUTO = 0x00;
        private const byte AUDIO_REG_DATA12_OUTPUTCHANNELSELECTION_VAL_STEREO = 0x02;
        private const byte AUDIO_REG_DATA12_OUTPUTCHANNELSELECTION_VAL_SURROUND51 = 0x06;
        private const byte AUDIO_REG_DATA12_OUTPUTCHANNELSELECTION_VAL_SURROUND71 = 0x08;
        private const byte AUDIO_REG_DATA12_OUTPUTCHANNELSELECTION_VAL_ANALOG = 0x12;
        private const byte AUDIO_REG_DATA12_OUTPUTCHANNELSELECTIONTRIGGER = 0x80;

        /// <summary>
        /// Each value packs two 4-bit codes. 0x10 is left 0, right 1. 0x98 is left 8, right 9, the
        /// codes EChannelOutput gives AnalogLeft and AnalogRight. 0xBA is low nibble 0x0A and high
        /// nibble 0x0B.
        /// </summary>
        public enum EAnalogOutputChannelSelection
        {
            LeftHDMI_0_RightHDMI_1 = 0x10,
            LeftHDMI_2_RightHDMI_3 = 0x32,
            LeftHDMI_4_RightHDMI_5 = 0x54,
            LeftHDMI_6_RightHDMI_7 = 0x76,
            LeftAnalog_0_RightAnalog_1 = 0x98,
            DownMixStereo = 0xBA
        }

        public static Dictionary<EAnalogOutputChannelSelection, string> AnalogOutputChannelSelections
        {
            get { return AnalogOutputChannelSelectionDictionary; }
        }

        public static Dictionary<EAnalogOutputChannelSelection, string> AnalogOutputChannelSelectionDictionary = new Dictionary<EAnalogOutputChannelSelection, string>
        {
            { EAnalogOutputChannelSelection.LeftHDMI_0_RightHDMI_1, "Left: HDMI channel 0 | Right: HDMI channel 1" },
            { EAnalogOutputChannelSelection.LeftHDMI_2_RightHDMI_3, "Left: HDMI channel 2 | Right: HDMI channel 3" },
            { EAnalogOutputChannelSelection.LeftHDMI_4_RightHDMI_5, "Left: HDMI channel 4 | Right: HDMI channel 5" },
            { EAnalogOutputChannelSelection.LeftHDMI_6_RightHDMI_7, "Left: HDMI channel 6 | Right: HDMI channel 7" },
            { EAnalogOutputChannelSelection.LeftAnalog_0_RightAnalog_1, "Left: Analog channel 0 | Right: Analog channel 1" },
            { EAnalogOutputChannelSelection.DownMixStereo, "Downmix Stereo" }
        };

        /// <summary>
        /// Reads and writes the full selection register with no mask.
        /// </summary>
        public EAnalogOutputChannelSelection AnalogOutputChannelSelection
        {
            get
            {
                if (Product.Eeprom == null)
                { return EAnalogOutputChannelSelection.LeftAnalog_0_RightAnalog_1; }

                // A byte that matches no member casts to an unnamed value rather than failing.
                var value = (EAnalogOutputChannelSelection)MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_ANALOGCHANNELSELECTION, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                return value;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                MicroControllerCommand.SetRegisterValue(Product, AUDIO_REG_ANALOGCHANNELSELECTION, (byte)value, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                // The EEPROM copy is the value written, not a read-back as in the masked setters.
                Product.Eeprom.FpgaConfig.AnalogChannelSelection = (byte)value;
            }
        }

        /// <summary>
        /// Values equal the raw five-bit field codes.
        /// </summary>
        public enum EHdmiOutputChannelSelection
        {
            Auto = 0x00,
            Stereo = 0x02,
            Surround5_1 = 0x06,
            Surround7_1 = 0x08,
            Analog = 0x12
        }

        public static Dictionary<EHdmiOutputChannelSelection, string> HdmiOutputChannels
        {
            get { return HdmiOutputChannelSelectionDictionary; }
        }

        public static Dictionary<EHdmiOutputChannelSelection, string> HdmiOutputChannelSelectionDictionary = new Dictionary<EHdmiOutputChannelSelection, string>
        {
            { EHdmiOutputChannelSelection.Auto, "Auto" },
            { EHdmiOutputChannelSelection.Stereo, "Stereo" },
            { EHdmiOutputChannelSelection.Surround5_1, "Surround 5.1" },
            { EHdmiOutputChannelSelection.Surround7_1, "Surround 7.1" },
            { EHdmiOutputChannelSelection.Analog, "Analog Channel" }
        };

        public EHdmiOutputChannelSelection HdmiSelectedOutputChannel
        {
            get
            {
                if (Product.Eeprom == null)
                { return EHdmiOutputChannelSelection.Auto; }

				// Masking with 0x1F drops bit 7, so a register holding 0x86 reads as Surround5_1.
				var value = (EHdmiOutputChannelSelection)MicroControllerCommand.GetRegisterValueMask(Product, AUDIO_REG_DATA12, AUDIO_REG_DATA12_OUTPUTCHANNELSELECTION_MSK, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                return value;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                // This is a full-register write: Stereo is written as 0x82, which also writes bits
                // 5 and 6 as zero.
                MicroControllerCommand.SetRegisterValue(Product, AUDIO_REG_DATA12, (byte)((byte)value | AUDIO_REG_DATA12_OUTPUTCHANNELSELECTIONTRIGGER), ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                // Stores the code without the bit 7 flag.
                Product.Eeprom.FpgaConfig.HDMIOutputChannelSelection = (byte)value;
            }
        }

        #endregion Analog Channel Selection And HDMI Output Channel Selection

        #region Analog Gain

        /// <summary>
        /// The first three registers form an indirect write path into audio RAM, used by
        /// WriteAudioRegisterValue. Register 0x0730 holds the left input gain in its low nibble and
        /// the right in its high nibble.
        /// </summary>
        private const short AUDIO_REG_RAM_VALUE = 0x0702;
        private const short AUDIO_REG_RAM_ADDRESS = 0x0703;
        private const short AUDIO_REG_RAM_TOGGLE_EXECUTEWRITE = 0X0704;
        private const short AUDIO_REG_MASTER_GAIN = 0x0730;

        /// <summary>
        /// RAM slot addresses for the input and output volume bytes.
        /// </summary>
        private const byte AUDIO_RAM_INPUTVOLUME_LEFT = 0x00;
        private const byte AUDIO_RAM_INPUTVOLUME_RIGHT = 0x01;
        private const byte AUDIO_RAM_OUTPUTVOLUME_LEFT = 0x02;
        private const byte AUDIO_RAM_OUTPUTVOLUME_RIGHT = 0x03;

        /// <summary>
        /// Bit 7 set in an input RAM byte, and in the stored DacConfig byte, marks that channel as
        /// muted.
        /// </summary>
        private const byte AUDIO_RAM_INPUTVOLUME_MUTE = 0x80;
        /// <summary>
        /// 0x79 (121) is the level the output mute setters write when unmuting; OutputVolumeLeftDb
        /// and OutputVolumeRightDb map it to 0 dB.
        /// </summary>
        private const byte AUDIO_RAM_OUTPUTVOLUME_DEFAULT = 0x79;

        #region Input Volumes

        /// <summary>
        /// The level is the stored DacConfig byte without its mute bit. The setter splits it into a
        /// master-gain nibble and a DAC RAM byte.
        /// </summary>
        public byte InputVolumeLeft
        {
            get
            {
                if (Product.Eeprom == null)
                { return 0; }

                // Masking with 0x7F hides the mute flag, so a muted channel still reports its
                // level.
                byte localValue = (byte)(Product.Eeprom.DacConfig.VolumeLeftLineInOut & 0x7F);
                return localValue;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

				// The comparison uses the stored byte with the mute bit included. While muted, the
				// same level compares unequal and is written again, and it is then stored without
				// the mute bit.
				if (Product.Eeprom.DacConfig.VolumeLeftLineInOut == value)
				{ return; }

				// The level splits in two: bits 2-7, shifted down, for the master gain, and bits
				// 0-1 added to 0x1C for the DAC. Example 0x2B: value76 = 0x28 >> 2 = 0x0A, and
				// valueDac = 0x1C + 3 = 0x1F.
				var value76 = (byte)((value & 0xFC) >> 2);
				var valueDac = (byte)(0x1C + (byte)(value & 0x03));
				LogCB(LogEntryStatus.Ok, "Changing Audio: Value = 0x{0}, Reg = 0x{1}, DAC = 0x{2}", value.ToString("X2"), value76.ToString("X2"), valueDac.ToString("X2"));
				
                var localValue = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_MASTER_GAIN, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                // The left volume occupies the low nibble of the master gain, so the high nibble,
                // the right channel, is kept. value76 can reach 0x1F, so only its low four bits
                // are merged into the left nibble.
                localValue = (byte)((localValue & 0xF0) | (byte)(value76 & 0x0F));
                // The RAM byte is written first, then the master gain register, and the EEPROM
                // copy last.
                WriteAudioRegisterValue(AUDIO_RAM_INPUTVOLUME_LEFT, valueDac);
                MicroControllerCommand.SetRegisterValue(Product, AUDIO_REG_MASTER_GAIN, localValue, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                Product.Eeprom.DacConfig.VolumeLeftLineInOut = value;
            }
        }

        /// <summary>
        /// Each step is 1.5 dB up from -30 dB: level 20 gives 0 dB, and level 0x2B (43) gives 34.5
        /// dB.
        /// </summary>
        public double InputVolumeLeftDb
        {
            get
            {
                return -30.0 + (InputVolumeLeft * 1.5);
            }
        }

        /// <summary>
        /// The getter reads bit 7 of the stored byte. The setter rewrites the current level with
        /// that bit set or cleared.
        /// </summary>
        public bool InputVolumeLeftMute
        {
            get
            {
                if (Product.Eeprom == null)
                { return false; }
                return (Product.Eeprom.DacConfig.VolumeLeftLineInOut & 0x80) == 0x80;
            }
            set
            {
                // Read before the null check. With no EEPROM the getter returns 0, and the setter
                // then returns at the check.
                var volume = InputVolumeLeft;
                if (Product.Eeprom == null)
                { return; }

				// Same split as the InputVolumeLeft setter, applied to the current masked level.
				var value76 = (byte)((volume & 0xFC) >> 2);
				var valueDac = (byte)(0x1C + (byte)(volume & 0x03));
				LogCB(LogEntryStatus.Ok, "Changing Audio: Value = 0x{0}, Reg = 0x{1}, DAC = 0x{2}", volume.ToString("X2"), value76.ToString("X2"), valueDac.ToString("X2"));

				var localValue = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_MASTER_GAIN, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                localValue = (byte)((localValue & 0xF0) | (byte)(value76 & 0x0F));
				// Muting sets bit 7 of the DAC byte only; the master gain nibble is still written
				// from the level.
				if (value)
				{ valueDac |= AUDIO_RAM_INPUTVOLUME_MUTE; }
				WriteAudioRegisterValue(AUDIO_RAM_INPUTVOLUME_LEFT, valueDac);
				MicroControllerCommand.SetRegisterValue(Product, AUDIO_REG_MASTER_GAIN, localValue, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
				// The stored byte gets the same flag, which lets the mute getter read it while
				// InputVolumeLeft masks it off.
				if (value)
				{ volume |= AUDIO_RAM_INPUTVOLUME_MUTE; }
                Product.Eeprom.DacConfig.VolumeLeftLineInOut = volume;
            }
        }

        /// <summary>
        /// Same scheme as InputVolumeLeft for the right channel, using the high nibble of the
        /// master gain and RAM slot 1.
        /// </summary>
        public byte InputVolumeRight
        {
            get
            {
                if (Product.Eeprom == null)
                { return 0; }

                byte localValue = (byte)(Product.Eeprom.DacConfig.VolumeRightLineInOut & 0x7F);
                return localValue;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

				if (Product.Eeprom.DacConfig.VolumeRightLineInOut == value)
				{ return; }
				var value76 = (byte)((value & 0xFC) >> 2);
				// Moves the gain part into the high nibble. 0x2B gives 0x0A and then 0xA0; 0x7F
				// gives 0x1F, which shifts to 0x1F0 and is cast to 0xF0.
				value76 = (byte)(value76 << 4);
				var valueDac = (byte)(0x1C + (byte)(value & 0x03));
				LogCB(LogEntryStatus.Ok, "Changing Audio: Value = 0x{0}, Reg = 0x{1}, DAC = 0x{2}", value.ToString("X2"), value76.ToString("X2"), valueDac.ToString("X2"));

				var localValue = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_MASTER_GAIN, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                // Keeps the left channel's low nibble and replaces the high nibble.
                localValue = (byte)((localValue & 0x0F) | (byte)(value76));
                WriteAudioRegisterValue(AUDIO_RAM_INPUTVOLUME_RIGHT, valueDac);
                MicroControllerCommand.SetRegisterValue(Product, AUDIO_REG_MASTER_GAIN, localValue, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                Product.Eeprom.DacConfig.VolumeRightLineInOut = value;
            }
        }

        /// <summary>
        /// Same scale as InputVolumeLeftDb: -30 dB plus 1.5 dB per step.
        /// </summary>
        public double InputVolumeRightDb
        {
            get
            {
                return -30.0 + (InputVolumeRight * 1.5);
            }
        }

        /// <summary>
        /// Reads bit 7 of the right channel's stored byte.
        /// </summary>
        public bool InputVolumeRightMute
        {
            get
            {
                if (Product.Eeprom == null)
                { return false; }
                return (Product.Eeprom.DacConfig.VolumeRightLineInOut & 0x80) == 0x80;
            }
            set
            {
                // Read before the null check, as in InputVolumeLeftMute.
                var volume = InputVolumeRight;
                if (Product.Eeprom == null)
                { return; }

				var value76 = (byte)((volume & 0xFC) >> 2);
				value76 = (byte)(value76 << 4);
				var valueDac = (byte)(0x1C + (byte)(volume & 0x03));
				LogCB(LogEntryStatus.Ok, "Changing Audio: Value = 0x{0}, Reg = 0x{1}, DAC = 0x{2}", volume.ToString("X2"), value76.ToString("X2"), valueDac.ToString("X2"));

				var localValue = MicroControllerCommand.GetRegisterValue(Product, AUDIO_REG_MASTER_GAIN, ref localLog);
				Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                localValue = (byte)((localValue & 0x0F) | (byte)(value76));
				// Muting sets bit 7 of the right DAC byte, which goes to RAM slot 1.
				if (value)
				{ valueDac |= AUDIO_RAM_INPUTVOLUME_MUTE; }
				WriteAudioRegisterValue(AUDIO_RAM_INPUTVOLUME_RIGHT, valueDac);
				MicroControllerCommand.SetRegisterValue(Product, AUDIO_REG_MASTER_GAIN, localValue, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
				if (value)
				{ volume |= AUDIO_RAM_INPUTVOLUME_MUTE; }
                Product.Eeprom.DacConfig.VolumeRightLineInOut = volume;
            }
        }

        #endregion Input Volumes

        #region Output Volumes

        /// <summary>
        /// Reads and writes the same DacConfig byte as InputVolumeLeft, but whole: bit 7 is not
        /// masked here.
        /// </summary>
        public byte OutputVolumeLeft
        {
            get
            {
                if (Product.Eeprom == null)
                { return 0; }

                byte localValue = Product.Eeprom.DacConfig.VolumeLeftLineInOut;
                return localValue;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                // Stores the byte first, then writes RAM slot 2. No master gain register is
                // involved.
                Product.Eeprom.DacConfig.VolumeLeftLineInOut = value;
                WriteAudioRegisterValue(AUDIO_RAM_OUTPUTVOLUME_LEFT, value);
            }
        }

        /// <summary>
        /// The level minus 121 dB: 0x79 (121) is 0 dB, and 0 is -121 dB.
        /// </summary>
        public double OutputVolumeLeftDb
        {
            get
            {
                return -121.0 + OutputVolumeLeft;
            }
        }

        /// <summary>
        /// Muted means a stored level of 0.
        /// </summary>
        public bool OutputVolumeLeftMute
        {
            get
            {
                if (Product.Eeprom == null)
                { return false; }
                return OutputVolumeLeft == 0;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                // The RAM slot is written here and then again through the OutputVolumeLeft setter,
                // which also stores the byte. Unmuting always restores 0x79, not the level set
                // before muting.
                WriteAudioRegisterValue(AUDIO_RAM_OUTPUTVOLUME_LEFT, (value ? (byte)0x00 : AUDIO_RAM_OUTPUTVOLUME_DEFAULT));
                OutputVolumeLeft = (byte)(value ? 0 : AUDIO_RAM_OUTPUTVOLUME_DEFAULT);
            }
        }

        /// <summary>
        /// Same scheme as OutputVolumeLeft, using VolumeRightLineInOut and RAM slot 3.
        /// </summary>
        public byte OutputVolumeRight
        {
            get
            {
                if (Product.Eeprom == null)
                { return 0; }

                byte localValue = Product.Eeprom.DacConfig.VolumeRightLineInOut;
                return localValue;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                Product.Eeprom.DacConfig.VolumeRightLineInOut = value;
                WriteAudioRegisterValue(AUDIO_RAM_OUTPUTVOLUME_RIGHT, value);
            }
        }

        /// <summary>
        /// Same scale as OutputVolumeLeftDb.
        /// </summary>
        public double OutputVolumeRightDb
        {
            get
            {
                return -121.0 + OutputVolumeRight;
            }
        }

        public bool OutputVolumeRightMute
        {
            get
            {
                if (Product.Eeprom == null)
                { return false; }
                // Muted means a stored right level of 0.
                return OutputVolumeRight == 0;
            }
            set
            {
                if (Product.Eeprom == null)
                { return; }

                // Writes RAM slot 3 here and again through the OutputVolumeRight setter; unmuting
                // restores 0x79.
                WriteAudioRegisterValue(AUDIO_RAM_OUTPUTVOLUME_RIGHT, (value ? (byte)0x00 : AUDIO_RAM_OUTPUTVOLUME_DEFAULT));
                OutputVolumeRight = (byte)(value ? 0 : AUDIO_RAM_OUTPUTVOLUME_DEFAULT);
            }
        }

        #endregion Output Volumes

        #endregion Analog Gain

        #region SFP Manager

        /// <summary>
        /// One register holds the optical input mode: bit 4 selects manual mode and the low nibble
        /// holds the port index.
        /// </summary>
        protected const short SFP_REG_DATA = 0x070A;

        protected const byte SFP_DATA_MODE_MSK = 0x10;
        protected const byte SFP_DATA_MODE_VAL_AUTO = 0x00;
        protected const byte SFP_DATA_MODE_VAL_MANUAL = 0x10;

        protected const byte SFP_DATA_INPUT_MSK = 0x0F;
        protected const byte SFP_DATA_INPUT_VAL_0 = 0x00;
        protected const byte SFP_DATA_INPUT_VAL_1 = 0x01;
        protected const byte SFP_DATA_INPUT_VAL_2 = 0x02;
        protected const byte SFP_DATA_INPUT_VAL_3 = 0x03;

        /// <summary>
        /// Auto is 0, and Manual1-Manual4 are 0x10 to 0x13: the manual bit plus a zero-based port
        /// index.
        /// </summary>
        public enum ESfpMode
        {
            Auto = (byte)AudioSettings.SFP_DATA_MODE_VAL_AUTO,
            Manual1 = (byte)AudioSettings.SFP_DATA_MODE_VAL_MANUAL,
            Manual2 = (byte)(AudioSettings.SFP_DATA_MODE_VAL_MANUAL + (byte)1),
            Manual3 = (byte)(AudioSettings.SFP_DATA_MODE_VAL_MANUAL + (byte)2),
            Manual4 = (byte)(AudioSettings.SFP_DATA_MODE_VAL_MANUAL + (byte)3)
        }

        /// <summary>
        /// Four-port list, returned by AvailableOpticalPorts for any product that is not RxTx2.
        /// </summary>
        public static Dictionary<ESfpMode, string> SfpModesDictionary4x = new Dictionary<ESfpMode, string>
        {
            { ESfpMode.Auto, ObvaVo.Localization.FeaturesControls.SFP_Mode_Auto },
            { ESfpMode.Manual1, "SFP 1" },
            { ESfpMode.Manual2, "SFP 2" },
            { ESfpMode.Manual3, "SFP 3" },
            { ESfpMode.Manual4, "SFP 4" }
        };

        /// <summary>
        /// Two-port list, returned by AvailableOpticalPorts for RxTx2 products.
        /// </summary>
        public static Dictionary<ESfpMode, string> SfpModesDictionary2x = new Dictionary<ESfpMode, string>
        {
            { ESfpMode.Auto, ObvaVo.Localization.FeaturesControls.SFP_Mode_Auto },
            { ESfpMode.Manual1, "SFP 1" },
            { ESfpMode.Manual2, "SFP 2" }
        };

        /// <summary>
        /// Chooses the two-port list when Product.IsRxTx2 is true, otherwise the four-port list.
        /// </summary>
        public Dictionary<ESfpMode, string> AvailableOpticalPorts
        {
            get
            {
                if (Product.IsRxTx2)
                {
                    return SfpModesDictionary2x;
                }
                else
                {
                    return SfpModesDictionary4x;
                }
            }
        }

        public ESfpMode SelectedOpticalPorts
        {
            get
            {
                // Dereferences Product.Eeprom to reach FpgaConfig, so callers need a loaded
                // Eeprom. A null FpgaConfig yields Auto.
                if (Product.Eeprom.FpgaConfig == null)
                { return ESfpMode.Auto; }

                // Full-byte read: a register value of 0x12 casts to Manual3.
                var value = (ESfpMode)MicroControllerCommand.GetRegisterValue(Product, SFP_REG_DATA, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                return value;
            }
            set
            {
                if (Product.Eeprom.FpgaConfig == null)
                { return; }

                MicroControllerCommand.SetRegisterValue(Product, SFP_REG_DATA, (byte)value, ref localLog);
                Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
                // The EEPROM copy is the value written, not a read-back.
                Product.Eeprom.FpgaConfig.InputSelectionMode = (byte)value;
            }
        }

        #endregion SFP Manager

        #region Private Methods

        /// <summary>
        /// Stores the product and callback only. Nothing touches the device until a property is
        /// used.
        /// </summary>
        public AudioSettings(LandeNex product, Action<LogEntryStatus, string> logCB)
        {
            Product = product;
            _LogCB = logCB;
        }

        /// <summary>
        /// All register calls and EEPROM mirrors in this class go through this product.
        /// </summary>
        private LandeNex Product { get; set; }
        /// <summary>
        /// May be null, in which case LogCB drops its messages.
        /// </summary>
        private Action<LogEntryStatus, string> _LogCB { get; set; }
        /// <summary>
        /// Shared string passed by reference into most MicroControllerCommand calls here and logged
        /// under "Audio" after each call.
        /// </summary>
        private string localLog = "";
        /// <summary>
        /// Writes one byte into audio RAM indirectly. It sets the value register, then the address
        /// register, then raises the execute register to 1 and lowers it to 0. Value and address
        /// are in place before the pulse, and ending at 0 means the next call again produces a
        /// 0-to-1 change.
        /// </summary>
        private void WriteAudioRegisterValue(byte address, byte value)
        {
            MicroControllerCommand.SetRegisterValue(Product, AUDIO_REG_RAM_VALUE, value, ref localLog);
            Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);

            MicroControllerCommand.SetRegisterValue(Product, AUDIO_REG_RAM_ADDRESS, address, ref localLog);
            Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
			MicroControllerCommand.SetRegisterValue(Product, AUDIO_REG_RAM_TOGGLE_EXECUTEWRITE, 1, ref localLog);
			Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
			MicroControllerCommand.SetRegisterValue(Product, AUDIO_REG_RAM_TOGGLE_EXECUTEWRITE, 0, ref localLog);
			Product.Mvm.Logger.Log = new LogEntry("Audio", LogEntryStatus.Ok, localLog);
        }

        #endregion Private Methods

        /// <summary>
        /// Calls string.Format only when a callback is set, so a placeholder count that does not
        /// match the arguments throws FormatException only in that case.
        /// </summary>
        protected void LogCB(LogEntryStatus status, string message, params object[] args)
        {
            if (_LogCB != null)
            {
                _LogCB(status, string.Format(message, args));
            }
        }
    }
}
