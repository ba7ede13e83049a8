using System.ComponentModel;

namespace ObvaVo
{
    /// <summary>
    /// Base for the transmitter and receiver modules; each subclass only supplies a display name,
    /// while reading the display identification data is shared.
    /// </summary>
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
        /// Reads 256 registers one at a time and returns true only if every read was acknowledged;
        /// false means the module stopped answering.
        /// </summary>
        public bool UpdateOutputEdid(BackgroundWorker worker)
        {
            const int EdidLength = 256;

            bool errorOccurred = false;
            byte[] OutputData = new byte[EdidLength];
            for (int i = 0; i < EdidLength; i++)
            {
                // Progress is reported before each read, so the last value sent is for register
                // 255 and never reaches 100 from this loop.
                int progressPercent = QuabeRex.FindPercentInt(i, EdidLength);
                if (worker.WorkerReportsProgress)
                    worker.ReportProgress(progressPercent);

                DdcCommand ddcCommand = null;
                OutputData[i] = DdcCommand.GetRegisterValue(Product, (byte)i, ref ddcCommand, EDestination.Local);
                // Only a missing acknowledge stops the loop; other error codes still keep the byte
                // that was returned.
                if (ddcCommand.ErrorCode == EDdcCommandError.NoDdcAck)
                {
                    errorOccurred = true;
                    break;
                }
            }
            // OutputEdid is replaced even after a failure, holding the bytes read so far and zeros
            // after them, but it is parsed only when all reads succeeded.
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
}
