using System;
using static ObvaVo.Eeprom;

namespace ObvaVo
{
    /// <summary>
    /// Reads a table of section descriptors from the device memory and builds one handler for each
    /// user-settings section. Construction stops with an EepromException at the first section whose
    /// descriptor is rejected, so a UserParams instance exists only when all seven sections passed.
    /// </summary>
    public class UserParams
    {
        // Base address and length for Table6 
        private Int16 Table6BaseAddress;
        /// <summary>
        /// Table6Length must cover all seven 3-byte descriptors, which is 21 bytes (offsets 0 to
        /// 20). A shorter read makes the later buffer indexing throw IndexOutOfRangeException
        /// instead of EepromException.
        /// </summary>
        private Byte Table6Length;

        // Base address and length for our MISC Params configuration 
        private Int16 UserParamsMiscBaseAddress;
        /// <summary>
        /// Each section is described by a two-byte base address followed by a one-byte length. That
        /// triple always sits at offset 3 × (section index) in the table.
        /// </summary>
        private Byte UserParamsMiscLength;

        // Base address and length for our SERIAL Params configuration 

        private Int16 UserParamsSerialBaseAddress;
        private Byte UserParamsSerialLength;

        // Base address and length for our AUDIO Params configuration 

        private Int16 UserParamsAudioBaseAddress;
        private Byte UserParamsAudioLength;

        // Base address and length for our VIDEO Params configuration 

        private Int16 UserParamsVideoBaseAddress;
        private Byte UserParamsVideoLength;

        // Base address and length for our SFP Params configuration 
        private Int16 UserParamsSfpBaseAddress;
        private Byte UserParamsSfpLength;

        // Base address and length for our VLCP Params configuration 

        private Int16 UserParamsVlcpBaseAddress;
        private Byte UserParamsVlcpLength;

        // Base address and length for our SWITCH Params configuration 

        private Int16 UserParamsSwitchBaseAddress;
        private Byte UserParamsSwitchLength;

        // Product for which this instance is created

        public LandeNex Product { get; set; }

        // Eeprom instance to which we are tied to 

        private Eeprom Eeprom { get; set; }

        // Get/Update instance for MISC section in User Params Area

        public MiscParams Misc { get; set; }

        // Get/Update instance for SERIAL section in User Params Area

        public SerialParams Serial { get; set; }

        // Get/Update instance for AUDIO section in User Params Area

        public AudioParams Audio { get; set; }

        // Get/Update instance for VIDEO section in User Params Area

        public VideoParams Video { get; set; }

        // Get/Update instance for SFP section in User Params Area

        public SfpParams Sfp { get; set; }

        // Get/Update instance for VLCP section in User Params Area

        public VlcpParams Vlcp { get; set; }

        // Get/Update instance for SWITCH section in User Params Area

        public SwitchParams Switch { get; set; }

        // Force constructor to have product type and section address/length
        // for Table6 
        public UserParams (LandeNex product, Eeprom eeprom, 
                            Int16 address, Byte length)
        {
            // Save the info incase its needed later on
            this.Product      = product;
            // The memory handle is stored here, but the table read below goes through
            // EepromCommand with Product and EDestination.Local, not through this instance.
            this.Eeprom       = eeprom;
            Table6BaseAddress = address;
            // Kept so the table's location is known after construction, because the read below
            // uses these stored values rather than the parameters.
            Table6Length      = length;

            // Read Table6 into a temp buffer
            var buffer = EepromCommand.GetRegisterValues (Product, 
                                                         Table6BaseAddress, 
                                                         Table6Length,
                                                         EDestination.Local);

            // Setup Misc User Param Address and Length respectively 
            UserParamsMiscBaseAddress = ConversionHelper.ByteArrayToInt16 ( 
                                            new byte [] { buffer [0], buffer [1] }
                                        );

            // The MISC length is the third byte of its triple, so the MISC descriptor occupies
            // bytes 0 to 2.
            UserParamsMiscLength      = buffer [2];

            // If we find -1 or 255 then the Address defined for respective
            // section cannot be trusted
            if (UserParamsMiscBaseAddress == -1 || UserParamsMiscLength == 255)
                throw new EepromException (
                                "Invalid Base address / Length for User Params"
                                + " MISC section in Eeprom");

            // Create a new instance of MiscParams class and give in the
            // detected Base address and length for User Params MISC section 
            this.Misc = new MiscParams (Product, 
                                        UserParamsMiscBaseAddress, 
                                        UserParamsMiscLength);

            // Setup Serial User Param Address and Length respectively 
            UserParamsSerialBaseAddress = ConversionHelper.ByteArrayToInt16 (
                                              new byte [] { 
                                                                buffer [3], 
                                                                buffer [4]
                                                          }
                                          );

            // The SERIAL descriptor is at offsets 3 and 4 for the address and 5 for the length.
            UserParamsSerialLength       = buffer [5];

            // If we find -1 or 255 then the Address defined for respective
            // section cannot be trusted
            if (UserParamsSerialBaseAddress == -1 || 
                                        UserParamsSerialLength == 255)
                throw new EepromException (
                                "Invalid Base address / Length for User Params" 
                                + " SERIAL section in Eeprom");

            // Created only after the SERIAL check passes. If a later section fails, the handlers
            // already assigned are discarded along with this unfinished object.
            this.Serial = new SerialParams (Product, 
                                            UserParamsSerialBaseAddress, 
                                            UserParamsSerialLength);
            
            // Setup Audio User Param Address and Length respectively 
            UserParamsAudioBaseAddress = ConversionHelper.ByteArrayToInt16 (
                                              new byte [] {
                                                                buffer [6], 
                                                                buffer [7]
                                                        }
                                        );
            
            // The AUDIO descriptor is at offsets 6 and 7 for the address and 8 for the length.
            UserParamsAudioLength      = buffer [8];

            // If we find -1 or 255 then the Address defined for respective
            // section cannot be trusted
            if (UserParamsAudioBaseAddress == -1 || UserParamsAudioLength == 255)
                throw new EepromException (
                                "Invalid Base address / Length for User Params" 
                                + " AUDIO section in Eeprom");
            
            // The Product passed to each handler is the same one used for the table read, so every
            // section is read from the same device.
            this.Audio = new AudioParams (Product, 
                                          UserParamsAudioBaseAddress, 
                                          UserParamsAudioLength);

            // Setup Video User Param Address and Length respectively 
            UserParamsVideoBaseAddress = ConversionHelper.ByteArrayToInt16 (
                                                new byte [] { 
                                                                buffer[9], 
                                                                buffer[10]
                                                        }
                                         );
                        
            // The VIDEO descriptor is at offsets 9 and 10 for the address and 11 for the length.
            // For example, section index 3 times 3 gives 9.
            UserParamsVideoLength      = buffer [11];

            // If we find -1 or 255 then the Address defined for respective
            // section cannot be trusted
            if (UserParamsVideoBaseAddress == -1 || UserParamsVideoLength == 255)
                throw new EepromException (
                                "Invalid Base address / Length for User Params" 
                                + " VIDEO section in Eeprom");

            // Only the exact values -1 and 255 are rejected. A length of 0, or a negative address
            // other than -1, still reaches the handler.
            this.Video = new VideoParams (Product, 
                                          UserParamsVideoBaseAddress, 
                                          UserParamsVideoLength);

            // Setup SFP User Param Address and Length respectively 
            UserParamsSfpBaseAddress = ConversionHelper.ByteArrayToInt16 (
                                            new byte [] { 
                                                            buffer[12], 
                                                            buffer[13]
                                                        }
                                        );

            // The SFP descriptor is at offsets 12 and 13 for the address and 14 for the length.
            UserParamsSfpLength      = buffer [14];

            // If we find -1 or 255 then the Address defined for respective
            // section cannot be trusted
            if (UserParamsSfpBaseAddress == -1 || UserParamsSfpLength == 255)
                throw new EepromException (
                                "Invalid Base address / Length for User Params" 
                                + " SFP section in Eeprom");

            // Sections are validated and built in table order: MISC, SERIAL, AUDIO, VIDEO, SFP,
            // VLCP, then SWITCH. An error message names only the first bad section, even if later
            // sections are also bad.
            this.Sfp = new SfpParams (Product, 
                                      UserParamsSfpBaseAddress, 
                                      UserParamsSfpLength);
            
            // Setup VLCP User Param Address and Length respectively 
            UserParamsVlcpBaseAddress = ConversionHelper.ByteArrayToInt16 (
                                            new byte [] { 
                                                            buffer[15], 
                                                            buffer[16]
                                                         }
                                        );
                        
            // The VLCP descriptor is at offsets 15 and 16 for the address and 17 for the length.
            UserParamsVlcpLength      = buffer [17];

            // If we find -1 or 255 then the Address defined for respective
            // section cannot be trusted
            if (UserParamsVlcpBaseAddress == -1 || UserParamsVlcpLength == 255)
                throw new EepromException (
                                "Invalid Base address / Length for User Params" 
                                + " VLCP section in Eeprom");

            // The address and length here are the values just decoded from the table. They are not
            // checked against each other or against the memory size.
            this.Vlcp = new VlcpParams (Product, 
                                        UserParamsVlcpBaseAddress, 
                                        UserParamsVlcpLength);

            // Setup Switch User Param Address and Length respectively 
            UserParamsSwitchBaseAddress = ConversionHelper.ByteArrayToInt16 (
                                                new byte [] {
                                                                buffer[18],
                                                                buffer[19]
                                                            }
                                          );
                        
            // SWITCH is the last descriptor, at offsets 18 and 19 for the address and 20 for the
            // length. This is the highest offset read, and it sets the 21-byte minimum for the
            // table.
            UserParamsSwitchLength      = buffer [20];

            // If we find -1 or 255 then the Address defined for respective
            // section cannot be trusted
            if (UserParamsSwitchBaseAddress == -1 || 
                UserParamsSwitchLength == 255)
                throw new EepromException (
                                "Invalid Base address / Length for User Params" 
                                + " SWITCH section in Eeprom");

            // This is the final assignment. Once it runs, every section property is non-null for
            // this instance, unless a caller later replaces one through its public setter.
            this.Switch = new SwitchParams (Product, 
                                            UserParamsSwitchBaseAddress, 
                                            UserParamsSwitchLength);
        }
    }
}
