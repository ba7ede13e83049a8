  /*
   * Models the USB commands sent to a product over its HID device, and the exceptions they raise.
   * Compile fills Output, then Execute writes Output to the device, reads the reply into Input and
   * adds a trace to the text log. HidCommand does the raw write and read without parsing.
   * VoyagerCommand wraps its Data in a packet of length byte, merged command and interface byte,
   * data and checksum. On Execute it checks the reply's length, checksum, interface and command id
   * before exposing the reply's data in DataInput. Failures surface as HidCommandException, whose
   * message lists the command and both buffers; VoyagerCommandException adds a device error code.
   */
  using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics.Contracts;

namespace ObvaVo
{
    /// <summary>
    /// Exception tied to the HID command that failed, so a handler can read its name and buffers
    /// through Command.
    /// </summary>
    public class HidCommandException : CommandException
    {
        #region Properties

        public HidCommand Command { get; protected set; }
        
        #endregion

        #region C'Tor. D'Tor

        /// <summary>
        /// This overload builds no message from the command; only Command is recorded.
        /// </summary>
        public HidCommandException(HidCommand cmd)
        {
            this.Command = cmd;
        }

        /// <summary>
        /// The message is built before the body runs and reads the command's members there, so cmd
        /// must not be null.
        /// </summary>
        public HidCommandException(HidCommand cmd, string message)
            : base(CreateMessage(cmd, message))
        {
            this.Command = cmd;
        }

        public HidCommandException(HidCommand cmd, string message, Exception inner)
            : base(CreateMessage(cmd, message), inner)
        {
            this.Command = cmd;
        }

        #endregion
        /// <summary>
        /// Produces a header line with the command's name and description, then the given message
        /// on the next line. After that comes one tab-indented line for Output and one for Input,
        /// each only when that list exists, with the bytes rendered by
        /// ConversionHelper.BytesArrayToString and separated by spaces.
        /// </summary>
        private static string CreateMessage(HidCommand cmd, string message)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Error in command {0} ({1}):{2}{3}", cmd.Name, cmd.Description, Environment.NewLine, message);
            if (cmd.Output != null)
            {
                sb.AppendFormat("{1}\tOutput: {0}", ConversionHelper.BytesArrayToString(cmd.Output.ToArray(), 0, 0, " "), Environment.NewLine);
            }
            if (cmd.Input != null)
            {
                sb.AppendFormat("{1}\tInput: {0}", ConversionHelper.BytesArrayToString(cmd.Input.ToArray(), 0, 0, " "), Environment.NewLine);
            }
            return sb.ToString();
        }

    }


    /// <summary>
    /// HidCommandException that also carries the error byte returned by a Voyager device.
    /// </summary>
    public class VoyagerCommandException : HidCommandException
    {
        #region Properties

        public byte ErrorCode { get; protected set; }

        #endregion

        #region C'Tors, D'Tor

        /// <summary>
        /// ErrorCode stays 0 in the overloads that take no error code.
        /// </summary>
        public VoyagerCommandException(VoyagerCommand cmd)
            : base(cmd)
        {
        }

        public VoyagerCommandException(VoyagerCommand cmd, string message)
            : base(cmd, message)
        {
        }

        /// <summary>
        /// The text passes through both CreateMessage steps: first this class appends the error
        /// code, then the base class prefixes the command header and appends the buffers.
        /// </summary>
        public VoyagerCommandException(VoyagerCommand cmd, string message, byte errorCode)
            : base(cmd, CreateMessage(message, errorCode))
        {
            this.ErrorCode = errorCode;
        }

        public VoyagerCommandException(VoyagerCommand cmd, string message, byte errorCode, Exception inner)
            : base(cmd, CreateMessage(message, errorCode), inner)
        {
            this.ErrorCode = errorCode;
        }

        private static string CreateMessage(string message, byte errorCode)
        {
            // The code is shown as two upper-case hex digits; for example, message "Copy failed"
            // with code 10 becomes "Copy failed [Voyager Error Code = 0x0A]".
            return string.Format("{0} [Voyager Error Code = 0x{1}]", message, errorCode.ToString("X2"));
        }


        #endregion
    }

    /// <summary>
    /// base command abstract class
    /// </summary>
    public abstract class Command
    {
        #region Properties

        /// <summary>
        /// Name of the command
        /// </summary>
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Snapshot of the text log as it stands now; it is rebuilt on each read.
        /// </summary>
        public string TxtLog
        {
            get { return txtLog.ToString(); }
        }

        #endregion

        /// <summary>
        /// Cleared by the shown Compile overrides and appended to by HidCommand.Execute, so it
        /// holds one run's trace only when Compile precedes each Execute.
        /// </summary>
        protected StringBuilder txtLog;

        #region C'Tor

        /// <summary>
        /// Command constructor
        /// </summary>
        /// <param name="name">Should be 3 letters</param>
        /// <param name="description"></param>

        public Command(string name, string description)
        {
            Name = name;
            Description = description;
            txtLog = new StringBuilder();
        }

        #endregion
        #region Abstract Members

        /// <summary>
        /// Prepares Output for Execute; the shown overrides clear the text log first.
        /// </summary>
        public abstract void Compile();

        /// <summary>
        /// send data
        /// get data
        /// check checksum
        /// check command
        /// </summary>
        public abstract void Execute();

        #endregion
    }

    /// <summary>
    /// HidCommand: Basic USB command on the product when using the low level HID interface.
    /// No parsing applied.
    /// </summary>
    public class HidCommand : Command
    {
        #region Fields

        /// <summary>
        /// One lock object per command instance, so Execute calls are serialised only on the same
        /// command object, not across commands sharing a device.
        /// </summary>
        private object locker = new object();

        #endregion

        #region Properties

        /// <summary>
        /// Hid data
        /// </summary>
        protected HidDevice Hid { get; set; }

        /// <summary>
        /// Output buffer
        /// </summary>
        public List<byte> Output { get; protected set; }

        /// <summary>
        /// Input buffer
        /// </summary>
        public List<byte> Input { get; protected set; }

        /// <summary>
        ///  Delay in ms after sending the command, and before reading the response
        /// </summary>
        public int WaitBeforeRead { get; set; }

        /// <summary>
        ///  Read timeout in ms applied to this command instance
        /// </summary>
        public int WaitOverride { get; set; }
        
        #endregion

        #region C'Tor

        /// <summary>
        /// The given bytes are copied into Output as the packet to send; waitOverride is the read
        /// timeout in ms handed to HidDevice.Read.
        /// </summary>
        public HidCommand(HidDevice device, byte[] data, int waitBeforeRead = 0, int waitOverride = 1000)
            : base("HID", "Low level USB I/O. No parsing done.")
        {
            Hid = device;
            WaitBeforeRead = waitBeforeRead;
            WaitOverride = waitOverride;

            Output = new List<byte>(data);
        }

        /// <summary>
        /// For subclasses: Output starts empty and is filled by their own Compile.
        /// </summary>
        protected HidCommand(string name, string description, HidDevice device, int waitBeforeRead, int waitOverride)
            : base(name, description)
        {
            Hid = device;
            WaitBeforeRead = waitBeforeRead;
            WaitOverride = waitOverride;
            Output = new List<byte>();
        }

        #endregion

        /// <summary>
        /// Nothing to build here: Output already holds the bytes given to the constructor.
        /// </summary>
        public override void Compile()
        {
            txtLog.Clear();
            return;
        }

        /// <summary>
        /// Steps: connect, write Output, optionally sleep WaitBeforeRead ms, read with the
        /// WaitOverride timeout, keep the reply in Input and check its size. The device is
        /// disconnected in all cases.
        /// </summary>
        public override void Execute()
        {
            lock (locker)
            {
                StringBuilder sb = new StringBuilder();
                bool exceptionCaught = false;
                try
                {
                    // append output buffer for debug
                    sb.AppendFormat("[{0}]> ", Name);
                    //connect to get write rights
                    Hid.SpecialConnect();
                    //send command
                    sb.Append("\tO: ");
                    string outputString = ConversionHelper.BytesArrayToString(Output.ToArray(), 0, Output[0], " ");
                    sb.Append(outputString);
                    // The whole Output list is written as is; any framing must already be in it.
                    Hid.Write(Output.ToArray());
                    //wait a bit if user told to
                    if (this.WaitBeforeRead > 0)
                    {
                        System.Threading.Thread.Sleep(this.WaitBeforeRead);
                    }
                    //get the response
                    byte[] tmp = new byte[Hid.InputSize - 1];
                    sb.Append("\tI:");
                    // Read hands back its own array through out, so the length check below
                    // compares what the device returned with InputSize - 1.
                    Hid.Read(out tmp, WaitOverride);
                    // append input buffer for debug
                    string inputString = ConversionHelper.BytesArrayToString(tmp.ToArray(), 0, tmp[0], " ");
                    sb.Append(inputString);
                    //stock output values
                    Input = new List<byte>(tmp);

                    if (tmp.Count() != (Hid.InputSize - 1))
                    {
                        throw new HidCommandException(this, string.Format("Inconsistent input buffer size for this HID device: cmd={0} vs dev={1}", tmp.Count(), (Hid.InputSize - 1)));
                    }
                }
                catch (HidCommandException he)
                {
                    exceptionCaught = true;
                    // Exceptions of this type are passed on unwrapped, so they are not wrapped
                    // twice by the catch below.
                    throw he;
                }
                catch (Exception e)
                {
                    exceptionCaught = true;
                    // Any other failure, such as a device I/O error, is wrapped with this command
                    // so the message shows the buffers, keeping the original as the inner
                    // exception.
                    throw new HidCommandException(this, e.Message, e);
                }
                finally
                {
                    // disconnect
                    Hid.SpecialDisconnect();
                    // append str to text log
                    if (Properties.Settings.Default.LogManager_ShowAdvancedLogging || exceptionCaught)
                    {
                        // The trace is kept only when advanced logging is enabled in the settings
                        // or the exchange failed.
                        this.txtLog.Append(sb.ToString());
                    }
                }
            }
        }
    }

    /// <summary>
    /// HID command using the Voyager packet layout: [length][command id |
    /// interface][data...][checksum]. Compile builds that packet from Data, and Execute validates
    /// the reply the same way before exposing its payload in DataInput.
    /// </summary>
    public class VoyagerCommand : HidCommand
    {
        #region Fields

        /// <summary>
        /// Payload of the last valid reply, without its length, id and checksum bytes; it is set
        /// only when every check in Execute passes.
        /// </summary>
        public List<byte> DataInput;

        #endregion

        #region Properties

        public LandeNex LandeNex { get; set; }

        public ECommInterfaces InterfaceId { get; set; }

        public byte CommandId { get; set; }

        /// <summary>
        /// Payload to send; Compile copies it into Output and adds the framing around the copy.
        /// </summary>
        public List<byte> Data { get; set; }

        /// <summary>
        /// Last code given to AnalyseErrorCode, stored even when that call throws.
        /// </summary>
        public byte ErrorCode { get; protected set; }

        #endregion

        #region C'Tors

        /// <summary>
        /// Sends no wait before reading and uses a 1000 ms read timeout; a null data leaves Data
        /// empty.
        /// </summary>
        public VoyagerCommand(LandeNex product, ECommInterfaces interfaceId, byte commandId, byte[] data = null)
            : base("VGR", "Basic Voyager USB", product.Hid, 0, 1000)
        {
            this.LandeNex = product;
            this.InterfaceId = interfaceId;
            this.CommandId = commandId;
            this.Data = new List<byte>();

            if (data != null)
            {
                this.Data.AddRange(data);
            }
        }

        protected VoyagerCommand(LandeNex product, ECommInterfaces interfaceId, byte commandId, string name, string description, int waitBeforeRead, int waitOverride)
            : base(name, description, product.Hid, waitBeforeRead, waitOverride)
        {
            this.LandeNex = product;
            this.InterfaceId = interfaceId;
            this.CommandId = commandId;
            this.Data = new List<byte>();
        }

        #endregion

        /// <summary>
        /// Copies the array into a new Data list; null leaves the current Data unchanged.
        /// </summary>
        public void SetData(byte[] data)
        {
            if (data != null)
            {
                this.Data = new List<byte>(data);
            }
        }

        /// <summary>
        /// Copies the data into the output buffer.
        /// </summary>
        public void CompileData()
        {
            // Output is rebuilt from Data, so framing from an earlier Compile is discarded.
            Output = new List<byte>(Data);
        }

        /// <summary>
        /// Order matters: the data is copied first, and then the id byte, the length byte and the
        /// checksum are added around it.
        /// </summary>
        public override void Compile()
        {
            txtLog.Clear();
            CompileData();
            CompileCommandIdLengthCheckSum();
        }

        protected void CompileCommandIdLengthCheckSum()
        {
            // Example: with 3 data bytes, inserting the id byte makes Count 4, so the length
            // inserted in front is 6. Appending the checksum then brings the packet to 6 bytes,
            // matching that length.
            Output.Insert(0, ConversionHelper.MergeBytes(CommandId, (byte)InterfaceId));
            Output.Insert(0, (byte)(Output.Count() + 2)); //+2 for itself and the checksum
            Output.Add(Checksum.CalculateChecksum(Output));
        }

        public override void Execute()
        {
            // base.Execute leaves the raw reply, padded to the device input size, in Input.
            base.Execute();
            // Data integrity checks
            // Check length
            if (Input[0] < 3)
            {
                throw new HidCommandException(this, string.Format("Invalid Message Length Received: {0}", Input[0]));
            }
            if (Input[0] > Input.Count())
            {
                throw new HidCommandException(this, string.Format("Invalid Message Length. Received: {0} Max: {1}", Input[0], Input.Count()));
            }
            // A valid length lies between 3 (length, id and checksum with no data) and the buffer
            // size; the reply is cut to that length so padding is dropped before the checksum is
            // read from the last byte.
            Input = Input.GetRange(0, Input[0]);
            // Check checksum
            byte calculatedChecksum;
            byte receivedChecksum = Input[Input.Count() - 1];
            // The received checksum is compared with the value Checksum.ValidateChecksum computes
            // over the trimmed reply.
            calculatedChecksum = Checksum.ValidateChecksum(Input, (byte)Input.Count());
            if (receivedChecksum != calculatedChecksum)
            {
                throw new HidCommandException(this, string.Format("Invalid Checksum. Received: {0} Calculated: {1}", receivedChecksum, calculatedChecksum));
            }
            byte commandId;
            byte interfaceId;

            // The second byte carries both ids merged, as Compile built them, and is split back to
            // compare each with this command.
            ConversionHelper.UnMergeBytes(Input[1], out commandId, out interfaceId);
            // Check interfaceID
            if (interfaceId != (byte)InterfaceId)
            {
                throw new HidCommandException(this, string.Format("Invalid Interface ID: {0} (should be {1})", interfaceId, (byte)InterfaceId));
            }
            // Check command ID
            if (commandId != CommandId)
            {
                throw new HidCommandException(this, string.Format("Invalid Command ID: {0} (should be {1})", commandId, CommandId));
            }
            // Skips the length and id bytes at the front and the checksum at the end; for example,
            // a 6-byte reply yields the 3 bytes at indexes 2 to 4.
            DataInput = Input.GetRange(2, Input.Count() - 3); // 3: foot print in input buffer
        }

        /// <summary>
        /// Maps a Voyager status byte to an outcome. It returns true for 0x00 and for 0x09, where
        /// the command failed but its status must be checked with other commands, and false for
        /// 0x03. It throws VoyagerCommandException for 0x04 to 0x07 and for any other code.
        /// </summary>
        protected bool AnalyseErrorCode(byte errorCode)
        {
            ErrorCode = errorCode;
            if (errorCode == 0x03)
            {
                return false;
            }
            if (errorCode == 0x04)
            {
                throw new VoyagerCommandException(this, "Copy Data is not possible (Possible cause: bad address, copy protection, firmware limitation for large memory size, SPI transaction jam on I/O Card)", errorCode);
            }
            // Wrong destination checksum
            if (errorCode == 0x05)
            {
                throw new VoyagerCommandException(this, "Copy Data returned bad checksum", errorCode);
            }
            // Firmware PCB incompatibility
            if (errorCode == 0x06)
            {
                throw new VoyagerCommandException(this, string.Format("The firmware is not compatible with the PCB Version ({0}) of the detected hardware ({1})", LandeNex.FirmwareVersion, LandeNex.Name), errorCode);
            }
            // Shift Board None Generic Board or Invalid USB Command
            if (errorCode == 0x07)
            {
                throw new VoyagerCommandException(this, string.Format("This PCB ({0}) is not a Golden Board or USB command not valid.", LandeNex.Name), errorCode);
            }
            // Return status fail => command failed, but need to check status commands
            if (errorCode == 0x09)
            {
                return true;
            }
            // Command ok
            if (errorCode == 0x00)
            {
                return true;
            }
            throw new VoyagerCommandException(this, string.Format("Command {0} failed.", Name), errorCode);
        }
    }

}
