using ObvaVo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVo
{
  /// <summary>
  /// Interface a packet comes from, sent after the command ID.
  /// </summary>
  public enum EPacketSource : byte { IF_USB = 0x00 }

  public class SwitchCommand : VoyagerCommand
  {
    #region ID conversion

    /// <summary>
    /// Index 0 maps to id 0; after that each card takes a block of 8 ids starting at 1, so index 1
    /// gives id 1 and index 3 gives id 17.
    /// </summary>
    public static int IoCardIndexToId(int ioCardIndex)
    {
      if (ioCardIndex == 0)
        return 0;
      return ((ioCardIndex - 1) * 8 + 1);
    }

    public static int IoCardIdToIndex(int ioCardId)
    {
      if (ioCardId == 0)
        return 0;
      // Inverse of IoCardIndexToId; any id inside a block maps back to its card, so ids 9 to 16
      // all give index 2.
      return ((ioCardId - 1) / 8 + 1);
    }

    #endregion ID conversions

    public short ID { get; set; }

    public ECommandMode CommandMode
    {
      get
      {
        return (ECommandMode)CommandId;
      }
    }

    public SwitchCommand(LandeNex product, ECommandMode mode, short id)
      : base(product, ECommInterfaces.Switch, (byte)mode, null)
    {
      ID = id;
    }

    #region command impl

    public override void Compile()
    {
      Output = new List<byte>();

      // The packet starts with the 16-bit ID, big-endian: MSB first, then LSB.
      Output.InsertRange(0, new byte[]
      {
        QuabeRex.MSB(ID),
        QuabeRex.LSB(ID)
      });
    }

    /// <summary>
    /// Method use to strip all headers and check on data Input
    /// If all is ok, only Data Bytes are present in DataIntput list
    /// else throw exceptions accordingly
    /// </summary>
    public override void Execute()
    {
      base.Execute();

      // Analyse Return Packet
      if (DataInput.Count() < 3)
        throw new CommandException("Invalid USB return packet size for a switch command");

      // correct Size

      // get cmdID
      short receivedCmdId = QuabeRex.ToShort(DataInput[0], DataInput[1]);
      // The reply must echo the ID that was sent, as its first two bytes.
      if (receivedCmdId != ID)
        throw new CommandException("Wrong command id returned");

      // Analyse error state
      if (DataInput[2] != (byte)0)
      {
        // If the status byte is non-zero, the headers are not removed, so DataInput still holds
        // the raw reply.
        AnalyseErrorCode(DataInput[2]);
      }
      else
      {
        // Cut out all headers
        DataInput = DataInput.GetRange(3, DataInput.Count() - 3);
      }
    }

    #endregion command impl
  }

  /// <summary>
  /// CmdID 2
  /// Write the MCU Serial number, which uniquely identifies the device (12 bytes)
  /// The MCU automatically stores the bytes in flash, any previously stored serial number is erased
  /// </summary>
  public class SwitchSerialNumberCommand : SwitchCommand
  {
    public const int CMDID = 2;

    string _SerialNumber;

    public string SerialNumber { get { return _SerialNumber; } set { _SerialNumber = value; } }

    /// <summary>
    /// write command constructor
    /// </summary>
    /// <param name="product"></param>
    /// <param name="mode"></param>
    /// <param name="serialNumber"></param>
    /// <param name="hasSerialNumberStringSpaceBetweenEachBytes">set to true if the serial number string has space between each bytes : ex: "30 30 30 30"</param>
    public SwitchSerialNumberCommand(LandeNex product, ECommandMode mode, string serialNumber = null, bool hasSerialNumberStringSpaceBetweenEachBytes = false)
      : base(product, mode, CMDID)
    {
      // Data is filled only in Write mode, so a Compile in Read mode relies on whatever Data
      // already holds.
      _SerialNumber = serialNumber;

      if (CommandMode == ECommandMode.Write)
      {
        if(hasSerialNumberStringSpaceBetweenEachBytes)
          Data = new List<byte>(ConversionHelper.StringToByteArray(_SerialNumber, true));
        else
          Data = new List<byte>(ConversionHelper.StringNoSpaceToByteArray(_SerialNumber));
      }
    }

    public override void Compile()
    {
      base.Compile();
      // Subclass fields follow the ID: the source byte first, then the serial bytes.
      Output.Add((byte)EPacketSource.IF_USB);
      Output.AddRange(Data);

      CompileCommandIdLengthCheckSum();
    }

    public override void Execute()
    {
      base.Execute();

      // Only Execute specific stuff if read command
      if (((byte)CommandMode) == 0x00) // Read
      {
        // Replies with fewer than 8 data bytes leave SerialNumber unchanged and raise no error.
        if (DataInput.Count() < 8)
          return;

        _SerialNumber = ConversionHelper.BytesArrayToStringNoSpace(DataInput.ToArray());
      }
    }

  }
}
