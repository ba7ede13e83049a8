/*
 * Builds G-Probe command frames and parses their replies. Each subclass passes a command code, a
 * payload and a handling mode to the base constructor. That constructor also picks an
 * inter-command wait from one of two static tables, keyed by the runtime type's full name.
 * ToByteArray turns the command into a length-prefixed frame. The reply bytes are later passed to
 * SetResult, which sets Success and fills ReadData according to the command code, and throws
 * CommandException on short or negative replies. UseFastValues selects the wait table, so it must
 * be set before commands are constructed to affect their InterWait.
 */
using System.Collections.Generic;
using System.Linq;
namespace ObvaVo.VgaModule
{
    public class GProbeCommand
    {
        /// <summary>
        /// This switch is read by GetWait and by every constructor, so changing it later does not
        /// alter the InterWait of commands that already exist.
        /// </summary>
        public static bool UseFastValues = false;

        /// <summary>
        /// Both maps are keyed by Type.ToString(), the namespace-qualified type name. The
        /// constructor's dictionary lookup throws KeyNotFoundException for any concrete command
        /// type that has no entry.
        /// </summary>
        public static Dictionary<string, int> FastInterWaitMap = new Dictionary<string, int>();
        public static Dictionary<string, int> SlowInterWaitMap = new Dictionary<string, int>();

        /// <summary>
        /// The fast table is mostly 0, while the slow table uses 120 for most commands. Both give
        /// FlashErase 150. Of the fast-flash data commands, only the single-shot and End commands
        /// have a non-zero wait: 20 fast, 45 slow.
        /// </summary>
        static GProbeCommand()
        {
            FastInterWaitMap[typeof(GProbeCustomCommand).ToString()] = 0;
            FastInterWaitMap[typeof(EnterDebugMode).ToString()] = 0;
            FastInterWaitMap[typeof(ExitDebugMode).ToString()] = 0;
            FastInterWaitMap[typeof(AutoPhaseAdjust).ToString()] = 0;
            FastInterWaitMap[typeof(GProbeGetFirmwareVersion).ToString()] = 0;
            FastInterWaitMap[typeof(ChipInformation).ToString()] = 0;
            FastInterWaitMap[typeof(WriteRam).ToString()] = 4;
            FastInterWaitMap[typeof(ReadRam2).ToString()] = 0;
            FastInterWaitMap[typeof(WriteRam2).ToString()] = 0;
            FastInterWaitMap[typeof(RunCode).ToString()] = 0;
            FastInterWaitMap[typeof(FlashErase).ToString()] = 150;
            FastInterWaitMap[typeof(FlashRead).ToString()] = 0;
            FastInterWaitMap[typeof(FlashWrite).ToString()] = 0;
            FastInterWaitMap[typeof(ReadRegister).ToString()] = 0;
            FastInterWaitMap[typeof(WriteRegister).ToString()] = 0;
            FastInterWaitMap[typeof(Reset).ToString()] = 0;
            FastInterWaitMap[typeof(FlashId).ToString()] = 0;
            FastInterWaitMap[typeof(FastFlashWritePrimer).ToString()] = 0;
            FastInterWaitMap[typeof(FastFlashWriteData).ToString()] = 20;
            FastInterWaitMap[typeof(GProbeCommand).ToString()] = 0;
            FastInterWaitMap[typeof(FastFlashWriteDataBegin).ToString()] = 0;
            FastInterWaitMap[typeof(FastFlashWriteDataMiddle).ToString()] = 0;
            FastInterWaitMap[typeof(FastFlashWriteDataEnd).ToString()] = 20;

            SlowInterWaitMap[typeof(GProbeCustomCommand).ToString()] = 120;
            SlowInterWaitMap[typeof(EnterDebugMode).ToString()] = 120;
            SlowInterWaitMap[typeof(ExitDebugMode).ToString()] = 120;
            SlowInterWaitMap[typeof(AutoPhaseAdjust).ToString()] = 120;
            SlowInterWaitMap[typeof(GProbeGetFirmwareVersion).ToString()] = 120;
            SlowInterWaitMap[typeof(ChipInformation).ToString()] = 120;
            SlowInterWaitMap[typeof(WriteRam).ToString()] = 120;
            SlowInterWaitMap[typeof(ReadRam2).ToString()] = 120;
            SlowInterWaitMap[typeof(WriteRam2).ToString()] = 120;
            SlowInterWaitMap[typeof(RunCode).ToString()] = 120;
            SlowInterWaitMap[typeof(FlashErase).ToString()] = 150;
            SlowInterWaitMap[typeof(FlashRead).ToString()] = 120;
            SlowInterWaitMap[typeof(FlashWrite).ToString()] = 120;
            SlowInterWaitMap[typeof(ReadRegister).ToString()] = 120;
            SlowInterWaitMap[typeof(WriteRegister).ToString()] = 120;
            SlowInterWaitMap[typeof(Reset).ToString()] = 120;
            SlowInterWaitMap[typeof(FlashId).ToString()] = 120;
            SlowInterWaitMap[typeof(FastFlashWritePrimer).ToString()] = 0;
            SlowInterWaitMap[typeof(FastFlashWriteData).ToString()] = 45;
            SlowInterWaitMap[typeof(GProbeCommand).ToString()] = 0;
            SlowInterWaitMap[typeof(FastFlashWriteDataBegin).ToString()] = 0;
            SlowInterWaitMap[typeof(FastFlashWriteDataMiddle).ToString()] = 0;
            SlowInterWaitMap[typeof(FastFlashWriteDataEnd).ToString()] = 45;
        }

        /// <summary>
        /// Looks up the type's wait in the table selected by UseFastValues. For example, with
        /// UseFastValues false, GetWait(typeof(FlashErase)) returns 150. An unregistered type
        /// throws.
        /// </summary>
        static public int GetWait(System.Type type)
        {
            if(UseFastValues)
            {
                return FastInterWaitMap[type.ToString()];
            }
            else
            {
                return SlowInterWaitMap[type.ToString()];
            }
        }

        /// <summary>
        /// The slow table is always updated, and the fast table only when UseFastValues is true, so
        /// with fast values on both tables end up holding val. Commands already constructed keep
        /// their old InterWait.
        /// </summary>
        static public void SetWait(System.Type type, int val)
        {
            if(UseFastValues)
            {
                FastInterWaitMap[type.ToString()] = val;
            }

            SlowInterWaitMap[type.ToString()] = val;
        }

        public bool Success { get; set; }
        public EGProbeCommand Cmd { get; set; }
        public List<byte> Data { get; set; }
        /// <summary>
        /// Filled only by SetResult, from the reply bytes that remain after any echoed header bytes
        /// are removed.
        /// </summary>
        public List<byte> ReadData { get; protected set; }
        public EGProbeHandling Handling { get; set; }

        /// <summary>
        /// BeginPollWait and EndPollWait come only from the optional constructor arguments. No
        /// subclass here passes them, so they stay 0 for all of them.
        /// </summary>
        public int BeginPollWait { get; set; }

        public int InterWait { get; set; }

        public int EndPollWait { get; set; }

        public GProbeCommand(EGProbeCommand cmd, byte[] data, EGProbeHandling handling, int beginPollWait = 0, int endPollWait = 0)
        {
            Data = new List<byte>();
            ReadData = new List<byte>();

            BeginPollWait = beginPollWait;
            EndPollWait = endPollWait;

            // GetType() returns the most derived type, so a GProbeGetFirmwareVersion uses its own
            // table entry rather than the one for GProbeCustomCommand.
            InterWait = UseFastValues ? FastInterWaitMap[this.GetType().ToString()] : SlowInterWaitMap[this.GetType().ToString()];
            
            Cmd = cmd;

            // A null payload leaves Data empty. Subclasses append further bytes after this
            // constructor returns.
            if(data != null)
            {
                Data.AddRange(data);
            }

            Handling = handling;
        }

        public override string ToString()
        {
            // The placeholders are numbered out of argument order: {4} is the type name and {5}
            // the inter-wait. With slow values a Reset prints as "[ObvaVo.VgaModule.Reset]: Reset
            // H: SendReceive B: 0ms I: 120ms E: 0ms".
            return string.Format("[{4}]: {0} H: {1} B: {2}ms I: {5}ms E: {3}ms", Cmd, Handling, BeginPollWait, EndPollWait, this.GetType().ToString(), InterWait);
        }

        /// <summary>
        /// The frame is laid out as: length byte, command byte, payload, handling byte. A
        /// WriteRegister with a 4-byte payload holds 1 + 4 + 1 = 6 bytes before the prefix. The
        /// prefix is then 6 + 1 = 7, matching the 7-byte array returned.
        /// </summary>
        public byte[] ToByteArray()
        {
            List<byte> data = new List<byte>();

            // Frames for None and FastFlashWriteData carry no command byte, so their payload
            // directly follows the length byte.
            if(Cmd != EGProbeCommand.None && Cmd != EGProbeCommand.FastFlashWriteData)
            {
                data.Add((byte)Cmd);
            }

            if (Data.Count > 0)
            {
                data.AddRange(Data);
            }

            //for totalling purposes
            data.Add((byte)Handling);

            // The count is taken before the insert, and the + 1 makes the length byte count
            // itself.
            data.Insert(0, (byte)(data.Count + 1));

            return data.ToArray();
        }

        /// <summary>
        /// Pass result into here, method will set Sucess = true/false
        /// </summary>
        /// <param name="data"></param>
        public virtual void SetResult(byte[] data)
        {
            // Success is cleared first, so any exception below leaves it false. Some short replies
            // also leave it false without throwing.
            Success = false;

            // An empty reply throws whatever the command.
            if (data.Length < 1)
            {
                throw new CommandException("G-Probe command Id not present in result");
            }

            // For a custom command, the first reply byte must echo the command code. Byte 1 is the
            // custom id, which GProbeCustomCommand checks, and only bytes from index 2 on become
            // ReadData. ReadData is not cleared first, so a second call appends to earlier
            // results. A 7-byte reply adds 5 bytes.
            if (Cmd == EGProbeCommand.CustomCommand)
            {
                if (data[0] != (byte)Cmd)
                {
                    throw new CommandException("Invalid G-Probe command");
                }

                //!!!! Calling this command has too much variability in return, leave to specific implementation
                if (data.Count() > 2)
                {
                    ReadData.AddRange(data.ToList().GetRange(2, data.Count() - 2));
                    Success = true;
                }
            }
            else 
            {
                switch (Cmd)
                {
                    //always returns ACK/NACK
                    case EGProbeCommand.FastFlashWriteData:
                    case EGProbeCommand.RegisterWrite:
                    case EGProbeCommand.EnterDebugMode:
                    case EGProbeCommand.ExitDebugMode:
                    case EGProbeCommand.I2cWrite:
                    case EGProbeCommand.FastFlashWritePrimer:
                    case EGProbeCommand.AppTestsParam:
                    case EGProbeCommand.ApplicationTests:
                    case EGProbeCommand.RamWrite:
                    case EGProbeCommand.NvRamWrite:
                    case EGProbeCommand.FlashErase:
                    case EGProbeCommand.FlashWrite:
                    case EGProbeCommand.RunCode:
                    case EGProbeCommand.Reset:
                    case EGProbeCommand.RegisterWrite2:
                    case EGProbeCommand.RamWrite2:
                    case EGProbeCommand.RunCode2:

                        // These commands answer with a status byte at index 0. Nack throws "NACK",
                        // ExecuteAck sets Success, and any other value throws with that byte in
                        // the message.
                        if (data[0] == (byte)EGProbeHandling.Nack)
                        {
                            throw new CommandException("NACK");
                        }
                        
                        if (data[0] == (byte)EGProbeHandling.ExecuteAck)
                        {
                            Success = true;
                        }
                        else
                        {
                            throw new CommandException(string.Format("Unknown byte received: {0}", data[0]));
                        }

                        break;

                    //parse out the command header (byte 2), other data has some value
                    case EGProbeCommand.RegisterRead:
                        // The first three reply bytes are dropped. A 5-byte reply gives 2 bytes of
                        // ReadData, and exactly 3 bytes give empty ReadData with Success true. A
                        // reply of 2 bytes or fewer leaves Success false without throwing.
                        ReadData.Clear();

                        if (data.Count() > 2)
                        {
                            ReadData.AddRange(data.ToList().GetRange(3, data.Count() - 3));
                            Success = true;
                        }

                        break;
                    //parse out only the command header (byte 1), other data has value
                    case EGProbeCommand.FlashRead:
                    case EGProbeCommand.FlashId:
                    case EGProbeCommand.GetInfo:
                    case EGProbeCommand.RamRead2:
                        // Only the first reply byte is dropped. A single-byte reply leaves
                        // ReadData empty and Success false.
                        ReadData.Clear();

                        if (data.Count() > 1)
                        {
                            ReadData.AddRange(data.ToList().GetRange(1, data.Count() - 1));
                            Success = true;
                        }

                        break;

                    case EGProbeCommand.None:
                        // With no command code, the whole reply, including its first byte, becomes
                        // ReadData.
                        ReadData.Clear();
                        
                        if(data.Count() > 0)
                        {
                            ReadData.AddRange(data);
                            Success = true;
                        }
                        break;

                    default:
                        // Codes not listed above are accepted without inspecting the reply, and
                        // ReadData is left as it was.
                        Success = true;
                        break;

                }

            }
        }


        /// <summary>
        /// Text form of ReadData, built by ConversionHelper with a space separator. It is empty
        /// when ReadData is null.
        /// </summary>
        public string ReadDataStr
        {
            get 
            {
                if(ReadData == null)
                {
                    return "";
                }

                return ConversionHelper.BytesArrayToString(ReadData.ToArray(), 0, 0, " ");
            }
        }
    }

    /// <summary>
    /// Frames a CustomCommand whose payload starts with the custom id byte, followed by any extra
    /// bytes.
    /// </summary>
    public class GProbeCustomCommand : GProbeCommand
    {
        public EGProbeCustomCommandId CmdId { get; set; }
        public GProbeCustomCommand(EGProbeCustomCommandId cmdId, byte[] extraData)
            : base(EGProbeCommand.CustomCommand, new byte[] { (byte)cmdId }, EGProbeHandling.SendReceive)
        {
            CmdId = cmdId;

            if (extraData != null)
            {
                Data.AddRange(extraData);
            }
        }

        /// <summary>
        /// Base parsing runs first, so ReadData may already be filled and Success true before the
        /// checks here throw.
        /// </summary>
        public override void SetResult(byte[] data)
        {
            base.SetResult(data);

            if (data.Count() < 2)
            {
                throw new CommandException("Invalid data size");
            }

            // The reply must echo at index 1 the custom id sent as the first payload byte.
            if (data[1] != (byte)CmdId)
            {
                throw new CommandException("Invalid custom g-probe command id");
            }
        }
    }

    public class EnterDebugMode : GProbeCommand
    {
        public EnterDebugMode()
            : base(EGProbeCommand.EnterDebugMode, null, EGProbeHandling.SendReceive)
        {
        }
    }

    public class ExitDebugMode : GProbeCommand
    {
        public ExitDebugMode()
            : base(EGProbeCommand.ExitDebugMode, null, EGProbeHandling.SendReceive)
        {
        }
    }

    /// <summary>
    /// Sends an ApplicationTests command whose one payload byte selects the phase-adjust test. Its
    /// reply goes through the ACK/NACK branch of SetResult.
    /// </summary>
    public class AutoPhaseAdjust : GProbeCommand
    {
        public AutoPhaseAdjust()
            : base(EGProbeCommand.ApplicationTests, new byte[] { (byte)EAppTests.PhaseAdjust }, EGProbeHandling.SendReceive)
        {
        }
    }

    /// <summary>
    /// Sends GetInfo with the test-results selector. The reply, minus its first byte, becomes
    /// ReadData.
    /// </summary>
    public class ChipInformation : GProbeCommand
    {
        public ChipInformation()
            : base(EGProbeCommand.GetInfo, new byte[] { (byte)EGProbeGetInfoCmds.TestResults }, EGProbeHandling.SendReceive)
        {
        }
    }

    public class RunCode : GProbeCommand
    {
        public RunCode(ushort code)
            : base(EGProbeCommand.RunCode, ConversionHelper.UInt16ToByteArray(code), EGProbeHandling.SendReceive)
        {

        }

    }

    public class Reset : GProbeCommand
    {
        public Reset(byte resetType)
            : base(EGProbeCommand.Reset, new byte[] { resetType }, EGProbeHandling.SendReceive)
        {
        }
    }

    public class WriteRam : GProbeCommand
    {
        /// <summary>
        /// The payload is the 16-bit address followed by the bytes to write. A null array sends the
        /// address alone.
        /// </summary>
        public WriteRam(ushort address, byte[] data)
            : base(EGProbeCommand.RamWrite, ConversionHelper.UInt16ToByteArray(address), EGProbeHandling.SendReceive)
        {
            if (data != null)
            {
                Data.AddRange(data);
            }
        }
    }

    public class ReadRam2 : GProbeCommand
    {
        /// <summary>
        /// The payload is the 32-bit address followed by the 32-bit count, both converted with the
        /// same ConversionHelper flag.
        /// </summary>
        public ReadRam2(uint address, uint count)
            : base(EGProbeCommand.RamRead2, ConversionHelper.UInt32ToByteArray(address, false), EGProbeHandling.SendReceive)
        {
            Data.AddRange(ConversionHelper.UInt32ToByteArray(count, false));
        }
    }

    public class WriteRam2 : GProbeCommand
    {
        public WriteRam2(uint address, byte[] data)
            : base(EGProbeCommand.RamWrite2, ConversionHelper.UInt32ToByteArray(address, false), EGProbeHandling.SendReceive)
        {
            if (data != null)
            {
                Data.AddRange(data);
            }
        }
    }

    public class FlashErase : GProbeCommand
    {
        /// <summary>
        /// The erase payload is fixed, so no address or length comes from the caller.
        /// </summary>
        public FlashErase()
            : base(EGProbeCommand.FlashErase, new byte[] { 0xff, 0xff }, EGProbeHandling.SendReceive)
        {
        }
    }

    public class FlashRead : GProbeCommand
    {
        /// <summary>
        /// The count is cast to a single byte, so only its low 8 bits follow the 16-bit address.
        /// </summary>
        public FlashRead(ushort address, uint count)
            : base(EGProbeCommand.FlashRead, ConversionHelper.UInt16ToByteArray(address), EGProbeHandling.SendReceive)
        {
            Data.Add((byte)count);
        }
    }

    public class FlashWrite : GProbeCommand
    {
        /// <summary>
        /// data must not be null, since AddRange throws ArgumentNullException for a null array.
        /// </summary>
        public FlashWrite(ushort address, byte[] data)
            : base(EGProbeCommand.FlashWrite, ConversionHelper.UInt16ToByteArray(address), EGProbeHandling.SendReceive)
        {
            Data.AddRange(data);
        }
    }

    /// <summary>
    /// Sent with SendOnly handling and no payload. Its wait is 0 in both tables.
    /// </summary>
    public class FastFlashWritePrimer : GProbeCommand
    {
        public FastFlashWritePrimer()
            : base(EGProbeCommand.FastFlashWritePrimer, null, EGProbeHandling.SendOnly)
        {

        }
    }

    public class FastFlashWriteData : GProbeCommand
    {
        /// <summary>
        /// Writes one block in a single frame: a 4-byte address, a 4-byte length of data, the data
        /// itself, then its CRC16 widened to 4 bytes. ToByteArray omits the command byte for this
        /// code. For 16 data bytes the list holds 4 + 4 + 16 + 4 + 1 = 29 bytes, so the frame is 30
        /// bytes long.
        /// </summary>
        public FastFlashWriteData(uint address, byte[] data)
            : base(EGProbeCommand.FastFlashWriteData, ConversionHelper.UInt32ToByteArray(address, false), EGProbeHandling.SendRawWithReceive)
        {
            Data.AddRange(ConversionHelper.Int32ToByteArray(data.Count(), false));
            Data.AddRange(data);

            // The CRC covers only the data bytes, not the address or the length.
            ushort crc = QuabeRex.CRC16(data);

            Data.AddRange(ConversionHelper.UInt32ToByteArray(crc, false));
        }
    }

    /// <summary>
    /// Begin, Middle and End split a write over several frames. Begin sends the address and total
    /// byte count, each Middle sends a raw chunk, and End sends the CRC. Only End expects a reply,
    /// and only End has a non-zero wait.
    /// </summary>
    public class FastFlashWriteDataBegin : GProbeCommand
    {
        public FastFlashWriteDataBegin(uint address, uint totalCount)
            : base(EGProbeCommand.FastFlashWriteData, ConversionHelper.UInt32ToByteArray(address, false), EGProbeHandling.SendRawNoRececeive)
        {
            Data.AddRange(ConversionHelper.UInt32ToByteArray(totalCount, false));
        }
    }

    public class FastFlashWriteDataMiddle : GProbeCommand
    {
        public FastFlashWriteDataMiddle(byte[] data)
            : base(EGProbeCommand.FastFlashWriteData, data, EGProbeHandling.SendRawNoRececeive)
        {
        }
    }

    public class FastFlashWriteDataEnd : GProbeCommand
    {
        /// <summary>
        /// The CRC comes from the caller; nothing here compares it with the chunks sent.
        /// </summary>
        public FastFlashWriteDataEnd(uint crc)
            : base(EGProbeCommand.FastFlashWriteData, ConversionHelper.UInt32ToByteArray(crc, false), EGProbeHandling.SendRawWithReceive)
        {
        }
    }

    public class ReadRegister : GProbeCommand
    {
        /// <summary>
        /// The RegisterRead reply branch drops three header bytes before storing the value.
        /// </summary>
        public ReadRegister(ushort address)
            : base(EGProbeCommand.RegisterRead, ConversionHelper.UInt16ToByteArray(address), EGProbeHandling.SendReceive)
        {

        }
    }

    public class WriteRegister : GProbeCommand
    {
        /// <summary>
        /// The payload is the 16-bit address followed by the 16-bit value.
        /// </summary>
        public WriteRegister(ushort address, ushort data)
            : base(EGProbeCommand.RegisterWrite, ConversionHelper.UInt16ToByteArray(address), EGProbeHandling.SendReceive)
        {
            Data.AddRange(ConversionHelper.UInt16ToByteArray(data));
        }
    }

    public class FlashId : GProbeCommand
    {
        /// <summary>
        /// The payload is fixed: two EGProbeFlashIDCmds selectors, each followed by two zero bytes.
        /// </summary>
        public FlashId()
            : base(EGProbeCommand.FlashId, new byte[] { (byte)EGProbeFlashIDCmds.PageAddress, 0, 0, (byte)EGProbeFlashIDCmds.HeaderId, 0, 0 }, EGProbeHandling.SendReceive)
        {
        }
    }


    public class GProbeGetFirmwareVersion : GProbeCustomCommand
    {
        public System.Version FirmwareVersion { get; set; }
        public GProbeGetFirmwareVersion()
            : base(EGProbeCustomCommandId.GetFirmwareVersion, null)
        {

        }

        /// <summary>
        /// The base checks the echoed command and custom id, then at least 7 bytes are required.
        /// Bytes 2 to 4 give major, minor and build, and QuabeRex.ToShort combines bytes 5 and 6
        /// into the revision.
        /// </summary>
        public override void SetResult(byte[] data)
        {
            base.SetResult(data);

            if(data.Count() < 7)
            {
                throw new CommandException("Invalid data size");
            }

            byte major = data[2];
            byte minor = data[3];
            byte build = data[4];
            short svnVersion = QuabeRex.ToShort(data[5], data[6]);

            // The combined short is read as unsigned, so revisions above 32767 stay positive.
            FirmwareVersion = new System.Version(major, minor, build, (ushort)svnVersion);
        }

    }
}
