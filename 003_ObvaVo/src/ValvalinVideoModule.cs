/*
 * Reads and writes EDID data for a video module product. ValvalinVideoModule pulls the 256-byte
 * output EDID over DDC one register at a time, and its subclasses only supply a product name.
 * ValvalinEdidManager reads and writes the RAM EDID pages through micro-controller registers and
 * hands EEPROM EDID access to the product's EEPROM EdidConfig. Before its first EEPROM write, it
 * keeps a static copy of the existing EEPROM EDID that is shared by all managers.
 */
using System.ComponentModel;

namespace ObvaVo
{
    /// <summary>
    /// Video module id, the low nibble of register 0x4203.
    /// </summary>
    public enum EVideoModuleType : byte
    {
        None = 0,
        Hdmi = 1,
        HdmiModKeyboard = 3,
        HdmiModMouse = 4,
        AnalogTx = 5,
        AnalogRx = 6,
        RxScaler = 7,
        Wallplate = 8
    }

    public abstract class ValvalinVideoModule
    {

        #region Public Properties

        public abstract string ProductName { get; }

        protected LandeNex Product { get; set; }

        public Edid OutputEdid { get; set; }

        #endregion

        #region Constructors

        public ValvalinVideoModule(LandeNex product)
        {
            Product = product;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true only when all 256 bytes were read; progress is reported before each read,
        /// so it never reaches the final byte's own percentage inside the loop.
        /// </summary>
        public bool UpdateOutputEdid(BackgroundWorker worker)
        {
            const int EdidLength = 256;

            bool errorOccurred = false;
            byte[] OutputData = new byte[EdidLength];
            for (int i = 0; i < EdidLength; i++)
            {
                int progressPercent = QuabeRex.FindPercentInt(i, EdidLength);
                if (worker.WorkerReportsProgress)
                    worker.ReportProgress(progressPercent);

                DdcCommand ddcCommand = null;
                OutputData[i] = DdcCommand.GetRegisterValue(Product, (byte)i, ref ddcCommand, EDestination.Local);
                // A missing DDC acknowledgement stops the read at that byte. Bytes from that point
                // on stay zero in the array.
                if (ddcCommand.ErrorCode == EDdcCommandError.NoDdcAck)
                {
                    errorOccurred = true;
                    break;
                }
            }
            // OutputEdid is replaced even after a failed read, but it holds the partial bytes
            // unparsed.
            OutputEdid = new Edid(OutputData);
            if (!errorOccurred)
            {
                OutputEdid.Parse();
                return true;
            }

            return false;

        }

        #endregion
    }

    /// <summary>
    /// Each subclass differs only in the name it returns.
    /// </summary>
    public class ValvalinAnalogRx : ValvalinVideoModule
    {

        #region Public Properties

        public override string ProductName => "Valvalin Analog RX";

        #endregion

        #region Constructors

        public ValvalinAnalogRx(LandeNex product) : base(product)
        {
        }

        #endregion
    }

    public class ValvalinAnalogTx : ValvalinVideoModule
    {

        #region Public Properties

        public override string ProductName => "Valvalin Analog TX";

        #endregion

        #region Constructors

        public ValvalinAnalogTx(LandeNex product) : base(product)
        {
        }

        #endregion
    }

    public class ValvalinDviRx : ValvalinVideoModule
    {

        #region Public Properties

        public override string ProductName => "Valvalin DVI RX";

        #endregion

        #region Constructors

        public ValvalinDviRx(LandeNex product) : base(product)
        {
        }

        #endregion
    }

    public class ValvalinDviTx : ValvalinVideoModule
    {

        #region Public Properties

        public override string ProductName => "Valvalin DVI TX";

        #endregion

        #region Constructors

        public ValvalinDviTx(LandeNex product) : base(product)
        {
        }

        #endregion
    }

    /// <summary>
    /// EDID access of a product: the EDIDs held in the micro-controller RAM (one 256-byte page per
    /// EdidRam type) and the EDID stored in the EEPROM table 4 through Eeprom.CEdidConfig.
    /// </summary>
    public class ValvalinEdidManager
    {
        /// <summary>
        /// First micro-controller register of the RAM EDID pages; page n starts at base + n * 0x100.
        /// </summary>
        private const short RamEdidBaseAddress = 0x0800;
        private const int EdidLength = 256;

        /// <summary>
        /// The EEPROM EDID as it was before this program first wrote one.
        /// </summary>
        public static Edid ManufacturerEdidBackup { get; private set; }

        private LandeNex Product { get; set; }

        public ValvalinEdidManager(LandeNex product)
        {
            Product = product;
        }

        /// <summary>
        /// Every EEPROM method below goes through this property, so each throws EepromException
        /// when the product has no EEPROM, an unsupported one or no EDID configuration.
        /// </summary>
        private Eeprom.CEdidConfig EdidConfig
        {
            get
            {
                if (Product.Eeprom == null || !Product.Eeprom.IsSupported || Product.Eeprom.EdidConfig == null)
                    throw new EepromException("No EEPROM EDID on this product");
                return Product.Eeprom.EdidConfig;
            }
        }

        public Edid ReadRamEdid(EdidRam type)
        {
            string log = "";
            byte[] data = new byte[EdidLength];
            for (int i = 0; i < EdidLength; i++)
            {
                // The page address is base plus type times 0x100 plus the offset. A type value of
                // 1 with offset 5 gives 0x0800 + 0x100 + 5 = 0x0905.
                data[i] = MicroControllerCommand.GetRegisterValue(Product, (short)(RamEdidBaseAddress + ((int)type << 8) + i), ref log);
            }
            Edid edid = new Edid(data);
            edid.Parse();
            return edid;
        }

        public void WriteRamEdid(EdidRam type, Edid edid)
        {
            string log = "";
            // The loop runs over RawEdid's own length rather than EdidLength, and the written
            // bytes are not read back.
            for (int i = 0; i < edid.RawEdid.Length; i++)
            {
                MicroControllerCommand.SetRegisterValue(Product, (short)(RamEdidBaseAddress + ((int)type << 8) + i), edid.RawEdid[i], ref log);
            }
        }

        public Edid ReadEepromEdid(System.Action<int> progress)
        {
            Edid edid = EdidConfig.ReadEepromEdid(progress);
            // The first EEPROM read also fills the backup, which then stays fixed for the rest of
            // the process.
            if (ManufacturerEdidBackup == null)
                ManufacturerEdidBackup = edid;
            return edid;
        }

        public void WriteEepromEdid(Edid edid, System.Action<int> progress)
        {
            // The backup read passes a no-op callback, so the caller's progress only tracks the
            // write.
            if (ManufacturerEdidBackup == null)
                ManufacturerEdidBackup = EdidConfig.ReadEepromEdid(percent => { });
            EdidConfig.WriteEepromEdid(edid, progress);
        }

        public void SelectForceEdid()
        {
            EdidConfig.SelectForceEdid();
        }
    }
}
