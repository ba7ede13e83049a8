using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace ObvaVo
{
    public class Eeprom
    {
        /// <summary>
        /// Size in bytes.
        /// </summary>
        public const int Size = 2048;

        #region Private members
        private LandeNex Product;

        // Base adresses and lenghts of various tables:
        public byte Table1BaseAddress;
        public byte Table1Length;
        public byte Table2BaseAddress;
        public short Table2Length;
        public short Table3BaseAddress;
        public short Table3Length;
        public byte Table3ItemLength;
        public short Table4BaseAddress;
        public short Table4Length;
        public short Table5BaseAddress;
        public byte Table5Length;
        public short Table6BaseAddress;
        public byte Table6Length;

        // Table 1 sub-sections :
        private short SilRxBaseAddress;
        private short SilRxLength;
        private short SilTxBaseAddress;
        private short SilTxLength;
        private short AudioRxBaseAddress;
        private short AudioRxLength;
        private short AudioTxBaseAddress;
        private short AudioTxLength;

        // Table 5 sub-sections:
        private short FpgaConfigTxBaseAddress;
        private short FpgaConfigTxLength;
        private short FpgaConfigRxBaseAddress;
        private short FpgaConfigRxLength;
        private short DacConfigTxBaseAddress;
        private short DacConfigTxLength;
        private short DacConfigRxBaseAddress;
        private short DacConfigRxLength;

        #endregion Private members

        #region Public Properties
        public bool IsSupported { get; protected set; }
        public bool LimitedSupport { get; protected set; }
        public UserParams UserParamsMod { get; protected set; }
        #endregion Public Properties

        #region Address conversion

        /// <summary>
        /// Extracts Page and Pageoffset from a 16bits wide EEPROM address
        /// </summary>
        /// <param name="address">EEPROM Address</param>
        /// <param name="page">Resulting Page value</param>
        /// <param name="pageOffset">Resulting pageoffset</param>
        public static void ExtractOffset(short address, out byte page, out byte pageOffset)
        {
            page = (byte)(address >> 8);       // The high-byte (MSB) is the page address
            page <<= 1;                        // Page need to be shifted of 1 (as explained by Freescale's documentation)
            page += 0xA0;                      // Page are merely zero-indexed , so we need to add 0xA0 as a base offset.
            pageOffset = (byte)address;       // The low-byte (LSB) is the pageOffset
        }

        /// <summary>
        /// Insert Page and Pageoffset into a 16bits wide EEPROM address
        /// </summary>
        /// <param name="page">Page value</param>
        /// <param name="pageOffset">Pageoffset value</param>
        /// <param name="address">EEPROM Address</param>
        public static void InsertOffset(byte page, byte pageOffset, out short address)
        {
            byte temp = page;
            temp -= 0xA0;                           // Need to remove base offset because Freescales documentation states that first page is not 0xA0
            short temp1 = (short)(temp >> 1);       // Shift right by one because of Freescales stupidity
            address = (short)((temp1 << 8) | (pageOffset));
        }

        #endregion Address conversion


        /// <summary>
        /// Constructor for Eeprom object
        /// </summary>
        /// <param name="product"></param>
        public Eeprom(LandeNex product, BackgroundWorker worker)
        {
            // We need to assert if the Product support Eeprom command (Rev C is the first one that does). Furthermore we only want to
            //   instanciate since we're talking directly to FPGA. Whenever we're dealing with MVM, this is pointless.
            Product = product;
            IsSupported = false;
            LimitedSupport = false;
            if (!product.IsSwitchFamily)
            {
                try
                {
                    String log = "";
                    if (EepromCommand.IsResponding(product, ref log))
                        IsSupported = this.Initialize(worker);
                }
                // As of Rev 1.10.17, issuing eeprom read commands causes some issue when using in driver test mode
                catch (Exception e)
                { // no eeprom support, log and continue
                    Debug.WriteLine(e.Message);
#if DEBUG
                    worker.ReportProgress(0, ("No eeprom support in driver test mode ? (" + e.Message + ")"));
#endif
                }
            }

        }

        /// <summary>
        /// Retrieves Eeprom version then, if version is less than 1.10.11, only flags limited support, else enumerate all the EEPROM tables
        /// And initialize corresponding sections
        /// </summary>
        /// <returns></returns>
        public bool Initialize(BackgroundWorker worker)
        {
            try
            {
                int progress = 0;
                int progressStep = 7;

                // Get Eeprom vesion and serial number to determine which sub-sections are already available:
                if (worker != null)
                    worker.ReportLogProgress(progress += progressStep, "Eeprom"
                        , LogEntryStatus.Ok, "Reading EEPROM base info...");

                byte[] Registers = EepromCommand.GetRegisterValues(Product, 0x000, 28, EDestination.Local);

                // the 3 first bytes represent eeprom version
                this.EepromVersion = new System.Version(Registers[0], Registers[1], Registers[2]);

                // Determine Eeprom has been initialized, if not, set BaseAddress and ByteSize to 0
                if (EepromVersion.Major == 255 && EepromVersion.Minor == 255 && EepromVersion.Build == 255)
                    throw new EepromException("Eeprom not initialized");

                System.Version realVersion = new System.Version(Registers[0], Registers[1], Registers[2]);

                // Rev 1.10.9 as bug, version returned is 0xFF, 0xFF, 0xFF, eeprom not initialized but serialnumber valid
                if (realVersion.Major == 255 && realVersion.Minor == 255 && realVersion.Build == 255)
                    throw new EepromException("Invalid version: 0xFF 0xFF 0xFF");

                // Serial number
                this.SerialNumber = new Byte[] { Registers[10], Registers[9], Registers[8], Registers[7], Registers[6], Registers[5], Registers[4], Registers[3] };

                // If version is lower than 1.10.11 , the eeprom has limited support
                if (realVersion < new Version(1, 10, 11))
                {
                    if (worker != null)
                        worker.ReportProgress(0, String.Format("Eeprom version is {0} and has limited support. Please update your eeprom if you want to use any eeprom related features", realVersion));
                    this.LimitedSupport = true;
                    return true;
                }

                // Table 1 infos :
                Table1BaseAddress = Registers[11];
                Table1Length = Registers[12];

                // Determine whether base address and length are valid :
                if (Table1BaseAddress == 0xFF || Table1Length == 0xFF)
                    throw new EepromException("Invalid Table 1 Base Address / Length");

                // Table 2 infos :
                this.Table2BaseAddress = Registers[13];
                this.Table2Length = ConversionHelper.ByteArrayToInt16(new byte[] { Registers[14], Registers[15] });

                // Determine whether base address and length are valid :
                if (Table2BaseAddress == 0xFF || Table2Length == -1)
                    throw new EepromException("Invalid Table 2 Base Address / Lenght");

                // Table 3 infos :
                this.Table3BaseAddress = ConversionHelper.ByteArrayToInt16(new byte[] { Registers[16], Registers[17] });
                this.Table3Length = ConversionHelper.ByteArrayToInt16(new byte[] { Registers[18], Registers[19] });
                this.Table3ItemLength = Registers[20];

                // Determine whether base address and length are valid :
                if (Table3BaseAddress == -1 || Table3Length == -1 || Table3ItemLength == 0xFF)
                    throw new EepromException("Invalid Table 3 Base Address / Length / ItemLength");

                // Table 4 infos :
                this.Table4BaseAddress = ConversionHelper.ByteArrayToInt16(new byte[] { Registers[21], Registers[22] });
                this.Table4Length = ConversionHelper.ByteArrayToInt16(new byte[] { Registers[23], Registers[24] });

                // Determine whether base address and length are valid :
                if (Table4BaseAddress == -1 || Table4Length == -1)
                    throw new EepromException("Invalid Table 4 Base Address / Lenght");

                // Table 5 infos :
                this.Table5BaseAddress = ConversionHelper.ByteArrayToInt16(new byte[] { Registers[25], Registers[26] });
                this.Table5Length = Registers[27];

                // Determine whether base address and length are valid :
                if (Table5BaseAddress == -1 || Table5Length == 0xFF)
                    throw new EepromException("Invalid Table 5 Base Address / Lenght");

                // Table 6 infos :
                // available only with eeprom version >= 1.10.24
                if (EepromVersion >= new Version(1, 10, 24))
                {
                    Registers = EepromCommand.GetRegisterValues(Product, 0x01C, 3, EDestination.Local);
                    Table6BaseAddress = ConversionHelper.ByteArrayToInt16(new byte[] { Registers[0], Registers[1] });
                    Table6Length = Registers[2];
                    // Determine whether base address and length are valid :
                    if (Table6BaseAddress == -1 || Table6Length == 0xFF)
                        throw new EepromException("Invalid Table 6 Base Address / Lenght");
                }


                // Then we need to retrieve sub-sections in table 1 if available :
                if (worker != null)
                    worker.ReportLogProgress(progress += progressStep, "Eeprom"
                        , LogEntryStatus.Ok, "Getting table 1 sub-sections");

                Registers = EepromCommand.GetRegisterValues(Product, Table1BaseAddress, Table1Length, EDestination.Local);
                SilRxBaseAddress = ConversionHelper.ByteArrayToInt16(new byte[] { Registers[0], Registers[1] });
                SilRxLength = Registers[2];
                if (SilRxBaseAddress == -1 || SilRxLength == 0xFF)
                    throw new EepromException("Invalid Base address / Length for Sil RX section in Eeprom");

                SilTxBaseAddress = ConversionHelper.ByteArrayToInt16(new byte[] { Registers[3], Registers[4] });
                SilTxLength = Registers[5];
                if (SilTxBaseAddress == -1 || SilTxLength == 0xFF)
                    throw new EepromException("Invalid Base address / Length for Sil TX section in Eeprom");

                AudioRxBaseAddress = ConversionHelper.ByteArrayToInt16(new byte[] { Registers[6], Registers[7] });
                AudioRxLength = Registers[8];
                if (AudioRxBaseAddress == -1 || AudioRxLength == 0xFF)
                    throw new EepromException("Invalid Base address / Length for Audio RX section in Eeprom");

                AudioTxBaseAddress = ConversionHelper.ByteArrayToInt16(new byte[] { Registers[9], Registers[10] });
                AudioTxLength = Registers[11];
                if (AudioTxBaseAddress == -1 || AudioTxLength == 0xFF)
                    throw new EepromException("Invalid Base address / Length for Audio TX section in Eeprom");


                // Retrieve sub-sections located in table 5
                if (worker != null)
                    worker.ReportLogProgress(progress += progressStep, "Eeprom"
                        , LogEntryStatus.Ok, "Getting table 5 sub-sections");
                Registers = EepromCommand.GetRegisterValues(Product, Table5BaseAddress, 12, EDestination.Local);

                FpgaConfigTxBaseAddress = ConversionHelper.ByteArrayToInt16(new byte[] { Registers[0], Registers[1] });
                FpgaConfigTxLength = Registers[2];
                if (FpgaConfigTxBaseAddress == -1 || FpgaConfigTxLength == 0xFF)
                    throw new EepromException("Invalid Base address / Length for Audio TX section in Eeprom");


                FpgaConfigRxBaseAddress = ConversionHelper.ByteArrayToInt16(new byte[] { Registers[3], Registers[4] });
                FpgaConfigRxLength = Registers[5];

                DacConfigTxBaseAddress = ConversionHelper.ByteArrayToInt16(new byte[] { Registers[6], Registers[7] });
                DacConfigTxLength = Registers[8];
                if (DacConfigTxBaseAddress == -1 || DacConfigTxLength == 0xFF)
                    throw new EepromException("Invalid DAC TX Config Base Address section in Eeprom");

                DacConfigRxBaseAddress = ConversionHelper.ByteArrayToInt16(new byte[] { Registers[9], Registers[10] });
                DacConfigRxLength = Registers[11];
                if (DacConfigRxBaseAddress == -1 || DacConfigRxLength == 0xFF)
                    throw new EepromException("Invalid DAC RX Config Base Address section in Eeprom");

                // user paramaters
                // available only with eeprom version >= 1.10.24
                if (EepromVersion >= new Version(1, 10, 24))
                {
                    if (worker != null)
                        worker.ReportLogProgress(progress += progressStep, "Eeprom"
                            , LogEntryStatus.Ok, "Getting table 6 sections ");
                    UserParamsMod = new UserParams(Product, this, Table6BaseAddress, Table6Length);
                }

                FpgaConfigTX = new CFpgaConfig(Product, this.FpgaConfigTxBaseAddress);
                FpgaConfigRX = new CFpgaConfig(Product, this.FpgaConfigRxBaseAddress);

                DacConfigTX = new CDacConfig(Product, this.DacConfigTxBaseAddress);
                DacConfigRX = new CDacConfig(Product, this.DacConfigRxBaseAddress);

                EdidConfig = new CEdidConfig(Product, this.Table4BaseAddress);

                // done , return true
                return true;
            }
            catch (CommandException) { return false; }
        }
        public class CFpgaConfig
        {
            protected LandeNex Product { get; set; }
            protected short BaseAddress { get; set; }

            public CFpgaConfig(LandeNex product, short baseAddress)
            {
                this.Product = product;
                this.BaseAddress = baseAddress;
            }

            // For these parameters , we need to write them in FPGA in order to inform them to microprocessor for Applying them to AK4117
            // Microprocessor doesn't read them from Eeprom whenever setting parameters by gui
            public byte Channel_01
            {
                get { return EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_Channel_01)); }
                set { EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_Channel_01), value); }
            }
            public byte Channel_32
            {
                get { return EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_Channel_32)); }
                set { EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_Channel_32), value); }
            }
            public byte Channel_54
            {
                get { return EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_Channel_54)); }
                set { EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_Channel_54), value); }
            }
            public byte Channel_76
            {
                get { return EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_Channel_76)); }
                set { EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_Channel_76), value); }
            }
            public byte Channel_98
            {
                get { return EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_Channel_98)); }
                set { EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_Channel_98), value); }
            }
            public byte Tone
            {
                get { return EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_Tone)); }
                set { EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_Tone), value); }
            }
            public byte AnalogChannelSelection
            {
                get { return EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_AnalogChannelSelection)); }
                set { EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_AnalogChannelSelection), value); }
            }
            public byte InputSelectionMode
            {
                get { return EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_InputSelectionMode)); }
                set { EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_InputSelectionMode), value); }
            }
            public byte HDMIOutputSamplingRate
            {
                get { return EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_HDMIOutputSamplingRate)); }
                set { EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_HDMIOutputSamplingRate), value); }
            }
            public byte HDMIOutputChannelSelection
            {
                get { return EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_HDMIOutputChannelSelection)); }
                set { EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_HDMIOutputChannelSelection), value); }
            }

            // Rs232 Config 
            public byte Rs232Config
            {
                get { return EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Config)); }
                set { EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Config), value); }
            }

            // 8 bytes for RS232 Serial number
            private byte[] _Rs232SerialNumber { get; set; }
            public byte[] Rs232SerialNumber
            {
                get
                {
                    if (_Rs232SerialNumber == null)
                    {
                        _Rs232SerialNumber = new byte[]{EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Serial_7))
                                                        ,EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Serial_6))
                                                        ,EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Serial_5))
                                                        ,EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Serial_4))
                                                        ,EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Serial_3))
                                                        ,EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Serial_2))
                                                        ,EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Serial_1))
                                                        ,EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Serial_0))};
                    }
                    return _Rs232SerialNumber;
                }
                set
                {
                    _Rs232SerialNumber = value;
                }
            }

            public void SetSerialNumber(byte[] newSerial, BackgroundWorker worker = null)
            {
                EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Serial_7), newSerial[0]);
               EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Serial_6), newSerial[1]);
               EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Serial_5), newSerial[2]);
               EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Serial_4), newSerial[3]);
               EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Serial_3), newSerial[4]);
               EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Serial_2), newSerial[5]);
               EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Serial_1), newSerial[6]);
               EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_Rs232Serial_0), newSerial[7]);

               _Rs232SerialNumber = newSerial;
            }

            #region offsets
            private const byte Offset_Tone = 0x01;
            private const byte Offset_AnalogChannelSelection = 0x03;
            private const byte Offset_InputSelectionMode = 0x05;
            private const byte Offset_HDMIOutputSamplingRate = 0x07;
            private const byte Offset_HDMIOutputChannelSelection = 0x09;
            private const byte Offset_Rs232Serial_0 = 0x0B;
            private const byte Offset_Rs232Serial_1 = 0x0D;
            private const byte Offset_Rs232Serial_2 = 0x0F;
            private const byte Offset_Rs232Serial_3 = 0x11;
            private const byte Offset_Rs232Serial_4 = 0x13;
            private const byte Offset_Rs232Serial_5 = 0x15;
            private const byte Offset_Rs232Serial_6 = 0x17;
            private const byte Offset_Rs232Serial_7 = 0x19;
            private const byte Offset_Rs232Config = 0x1B;
            private const byte Offset_Channel_01 = 0x1D;
            private const byte Offset_Channel_32 = 0x1F;
            private const byte Offset_Channel_54 = 0x21;
            private const byte Offset_Channel_76 = 0x23;
            private const byte Offset_Channel_98 = 0x25;
            #endregion offsets
        }

        public void WriteSerialNumber( byte[] serialNumber,  BackgroundWorker worker)
        {
            if (worker != null)
                worker.ReportProgress(0);

            EepromCommand.SetRegisterValue(this.Product, 10, serialNumber[0]);
            if (worker != null)
                worker.ReportProgress(8);

            EepromCommand.SetRegisterValue(this.Product, 9, serialNumber[1]);
            if (worker != null)
                worker.ReportProgress(16);

            EepromCommand.SetRegisterValue(this.Product, 8, serialNumber[2]);
            if (worker != null)
                worker.ReportProgress(24);

            EepromCommand.SetRegisterValue(this.Product, 7, serialNumber[3]);
            if (worker != null)
                worker.ReportProgress(32);

            EepromCommand.SetRegisterValue(this.Product, 6, serialNumber[4]);
            if (worker != null)
                worker.ReportProgress(40);

            EepromCommand.SetRegisterValue(this.Product, 5, serialNumber[5]);
            if (worker != null)
                worker.ReportProgress(48);

            EepromCommand.SetRegisterValue(this.Product, 4, serialNumber[6]);
            if (worker != null)
                worker.ReportProgress(56);

            EepromCommand.SetRegisterValue(this.Product, 3, serialNumber[7]);
            if (worker != null)
                worker.ReportProgress(64);
            
            // NOTE: This feature is already implemented in FPGA_Config and FPGA_Config_RX, setting it at eeprom level again could lead corrupt configuration
            if (this.FpgaConfig != null)
                this.FpgaConfig.SetSerialNumber(serialNumber, worker);
        }
        public System.Version EepromVersion { get; protected set; }
        public byte[] SerialNumber { get; set; }

        private CFpgaConfig FpgaConfigTX { get; set; }
        private CFpgaConfig FpgaConfigRX { get; set; }

        public CFpgaConfig FpgaConfig
        {
            get
            {
                // Now returning fpga config var based on the product type

                if (Product.IsRubyFamily)
                    return this.FpgaConfigRX;

                if (Product.IsTitanFamily)
                    return this.FpgaConfigTX;

                return FpgaConfigTX;
            }
        }

        public CDacConfig DacConfig
        {
            get
            {
                // Now returning dac config var based on the product type

                if (Product.IsRubyFamily)
                    return this.DacConfigRX;

                if (Product.IsTitanFamily)
                    return this.DacConfigTX;

                return DacConfigTX;
            }
        }
        private CDacConfig DacConfigTX { get; set; }
        private CDacConfig DacConfigRX { get; set; }

        public class CDacConfig
        {
            protected LandeNex Product { get; set; }
            protected short BaseAddress { get; set; }

            public byte VolumeLeftLineInOut
            {
                get { return EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_VolumeLeftLineInOut)); }
                set { EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_VolumeLeftLineInOut), value); }
            }

            public byte VolumeRightLineInOut
            {
                get { return EepromCommand.GetRegisterValue(Product, (short)(BaseAddress + Offset_VolumeRightLineInOut)); }
                set { EepromCommand.SetRegisterValue(Product, (short)(BaseAddress + Offset_VolumeRightLineInOut), value); }
            }

            protected byte Offset_ActiveRegisterBegin = 0x01;
            protected byte Offset_VolumeLeftLineInOut = 0x03;
            protected byte Offset_VolumeRightLineInOut = 0x05;
            protected byte Offset_AnalogPathControl = 0x07;
            protected byte Offset_DigitalPathControl = 0x09;
            protected byte Offset_PowerDown = 0x0B;
            protected byte Offset_DigitalAudioInterface = 0x0D;
            protected byte OffsetSamplingControl = 0x0F;
            protected byte Offset_ActiveRegisterEnd = 0x11;

            public CDacConfig(LandeNex product, short baseAddress)
            {
                this.Product = product;
                this.BaseAddress = baseAddress;
            }
        }

        public CEdidConfig EdidConfig { get; protected set; }

        public class CEdidConfig
        {
            private LandeNex Product { get; set; }
            private short EdidBaseAddress { get; set; }
            private short SelectedEdidAddress { get; set; }

            public CEdidConfig(LandeNex product, short edidBaseAddress)
            {
                this.Product = product;
                this.EdidBaseAddress = edidBaseAddress;

                this.SelectedEdidAddress = (short)(EdidBaseAddress + 0x100);
            }


            public void SelectForceEdid()
            {
                EepromCommand.SetRegisterValue(Product, SelectedEdidAddress, 0x01);
            }

            public void UnselectForceEdid()
            {
                EepromCommand.SetRegisterValue(Product, SelectedEdidAddress, 0x00);
            }


            private short EdidLocation
            {
                get
                {
                    return (short)(this.EdidBaseAddress);
                }
            }

            public Edid ReadEepromEdid(Action<int> progress)
            {
                byte[] ByteArrary = new Byte[256];
                int i, progress_int;
                try
                {
                    for (i = 0; i < 256; i++)
                    {
                        ByteArrary[i] = EepromCommand.GetRegisterValue(Product, (short)(EdidLocation + i));
                        progress_int = (int)((double)((i + 1) * 100d / (double)256));
                        progress.Invoke(progress_int);
                    }
                }
                catch (CommandException ex)
                {
                    throw new EepromException("An error occured while reading Edid from Eeprom", ex);
                }
                Edid _edid = new Edid(ByteArrary);
                _edid.Parse();
                return _edid;
            }

            public void WriteEepromEdid(Edid edid, Action<int> progress)
            {
                try
                {

                    int progress_count = 0;
                    for (int i = 0; i < 256; i++)
                    {
                        if (i % 5 == 0 && progress != null)
                            progress.Invoke(progress_count++);

                        EepromCommand.SetRegisterValue(Product, (short)(EdidLocation + i), 0x00);
                    }
                    for (int i = 0; i < edid.RawEdid.Count(); i++)
                    {
                        if (i % 5 == 0 && progress != null)
                            progress.Invoke(progress_count++);

                        EepromCommand.SetRegisterValue(Product, (short)(EdidLocation + i), edid.RawEdid[i]);
                    }

                }
                catch (Exception ex)
                {
                    throw new EepromException("An error occured while writing Edid to Eeprom", ex);
                }
            }
        }

        /// <summary>
        /// Class used to construct GET / SET Eeprom register commands.
        /// </summary>
        public abstract class EepromCommand
            : VoyagerCommand
        {
            public static bool IsResponding(LandeNex product, ref String log, EDestination destination = EDestination.Local)
            {
                bool ret = false;
                try
                {
                    EepromReadCommand c = new Eeprom.EepromReadCommand(product, destination, 0x0000, 0x01);
                    c.WaitOverride = 1000;
                    c.Compile();
                    c.Execute();
                    log = c.TxtLog;
                    ret = true;
                }
                catch (Exception)
                {

                }
                return ret;
            }

            // Eeprom GET /SET sprecial commands ; ECommInterface 2 

            public static byte Eeprom_Interface = 2;
            public static UInt16 Eeprom_BaseAddress = 0xA000;

            /// <summary>
            /// Retrieves register value from boards eeprom when product is RX or TX
            /// </summary>
            /// <param name="product"></param>
            /// <param name="address"></param>
            /// <param name="command"></param>
            /// <param name="destination"></param>
            /// <returns></returns>
            public static byte GetRegisterValue(LandeNex product, short address, EepromCommand command = null, EDestination destination = EDestination.Local)
            {
                if (product == null)
                    return 0x00;

                // Check address against maximum allowed values
                if ((address & 0xFFFF) > 0x7FF)
                    throw new CommandException("Invalid eeprom address");

                Thread.Sleep(5);
                Eeprom.EepromReadCommand readCommand = new Eeprom.EepromReadCommand(product, destination, address, 1);
                readCommand.Compile();
                readCommand.Execute();
                product.Mvm.Logger.Log = new LogEntry("EEPROM", LogEntryStatus.Ok, readCommand.TxtLog);

                if (command != null)
                    command = readCommand;
                Thread.Sleep(5);
                return readCommand.RegisterValue;
            }

            /// <summary>
            /// Retrieves register values from boards eeprom when product is RX or TX
            /// </summary>
            /// <param name="product"></param>
            /// <param name="address"></param>
            /// <param name="command"></param>
            /// <param name="destination"></param>
            /// <returns></returns>
            public static byte[] GetRegisterValues(LandeNex product, short address, byte count, EDestination destination = EDestination.Local)
            {
                Eeprom.EepromReadCommand readCommand = new Eeprom.EepromReadCommand(product, destination, address, count);
                readCommand.Compile();
                readCommand.Execute();
                product.Mvm.Logger.Log = new LogEntry("EEPROM", LogEntryStatus.Ok, readCommand.TxtLog);
                Thread.Sleep(5);
                return readCommand.DataInput.ToArray();
            }

            /// <summary>
            /// Sets register value to product's eeprom and and then optionally synchronize its content with active registers.
            /// </summary>
            /// <param name="product"></param>
            /// <param name="address"></param>
            /// <param name="regValue"></param>
            /// <param name="command"></param>
            /// <param name="destination"></param>
            public static void SetRegisterValue(LandeNex product, short address, byte regValue, EepromCommand command = null, EDestination destination = EDestination.Local)
            {
                if (product == null)
                    return;

                // Sleep a while because of too many commands sent at once makes the audio receiving dying.
                Thread.Sleep(15);
                Eeprom.EepromWriteCommand writeCommand = new Eeprom.EepromWriteCommand(product, destination, address, new byte[] { regValue });
                writeCommand.Compile();
                writeCommand.Execute();
                product.Mvm.Logger.Log = new LogEntry("EEPROM", LogEntryStatus.Ok, writeCommand.TxtLog);
                // return a copy of command so one could look at the execution steps.
                if (command != null)
                    command = writeCommand;
                Thread.Sleep(15);

                // Same principle for rs232 settings ; since we're overwriting rs232 FPGA version in eeprom
                VoyagerMiscCommand.EMiscCommand cmd = VoyagerMiscCommand.EMiscCommand.Null;

                if (address == 0x62D)
                    cmd = VoyagerMiscCommand.EMiscCommand.SyncEepromValues;

                if (address >= 0x61D && address <= 0x62B)
                    cmd = VoyagerMiscCommand.EMiscCommand.SyncEepromRs232Modif;
                try
                {
                    VoyagerMiscCommand command2 = new VoyagerMiscCommand(product, ECommandMode.Read, cmd);
                    command2.Compile();
                    command2.Execute();
                    product.Mvm.Logger.Log = new LogEntry("EEPROM", LogEntryStatus.Ok, command2.TxtLog);
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Constructs an eeprom read /write command.
            /// </summary>
            /// <param name="product"></param>
            /// <param name="destination"></param>
            /// <param name="commandId"></param>
            /// <param name="address"></param>
            /// <param name="dataLength"></param>
            /// <param name="data"></param>
            public EepromCommand(LandeNex product, EDestination destination, byte commandId, short address, byte dataLength, byte[] data)
                : base(product, ECommInterfaces.Eeprom, commandId, data)
            {
                WaitBeforeRead = 10;
                this.Address = address;
                this.Address = (short)((Eeprom_BaseAddress + (this.Address & 0xFF00) * 2) + (this.Address & 0X00FF)); // 16 bits address
                this.DataLength = dataLength;
                this.Destination = destination;
            }


            protected EDestination Destination { get; set; }
            protected short Address { get; set; }
            protected byte DataLength { get; set; }

            public byte RegisterValue { get; set; }

            public override void Compile()
            {
                this.CompileData();

                List<byte> register = new List<byte>();
                register.AddRange(ConversionHelper.Int16ToByteArray(this.Address));
                register.Add(this.DataLength);

                this.Output.InsertRange(0, register);
                this.CompileCommandIdLengthCheckSum();
            }

            public override void Execute()
            {
                // On microprocessor side , some more cycles are required in addition to the uC clock cycle in order to read memories 
                // In order to bypass this time , some retries are performed until data has been written/read

                DateTime startTime = DateTime.Now;
                do
                {
                    base.Execute();

                    if (DataInput.Count() < 3)
                        throw new CommandException("Bad Input Data");

                    if ((DateTime.Now - startTime).TotalSeconds > 10)
                        throw new VoyagerCommandException(this, "EEPROM Command Failed: Time out (10 sec)", DataInput[2]);

                } while (!this.AnalyseErrorCode(DataInput[2]));

                DataInput = DataInput.GetRange(3, DataInput.Count() - 3);
            }
        }

        /// <summary>
        /// Command to read Eeprom registers
        /// </summary>
        protected class EepromReadCommand
            : EepromCommand
        {
            public EepromReadCommand(LandeNex product, EDestination destination, short address, byte readSize)
                : base(product, destination, 0x00, address, readSize, null)
            {
            }

            public override void Execute()
            {
                base.Execute();

                // No output is write back in E2 read/write failure

                if (DataInput.Count() == 1)
                    this.RegisterValue = DataInput[0];
            }
        }

        /// <summary>
        /// Command to write Eeprom registers
        /// </summary>
        protected class EepromWriteCommand
            : EepromCommand
        {
            public EepromWriteCommand(LandeNex product, EDestination destination, short address, byte[] data)
                : base(product, destination, 0x01, address, (byte)data.Count(), data)
            {
            }
        }
    }

}
