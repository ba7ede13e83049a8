using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVo
{
  class VoyagerMiscCommand : VoyagerCommand
  {
    public enum EMiscCommand : int
    {
      SyncEepromAudioModif = 0x0000,
      SyncEepromRs232Modif = 0x0001,
      SyncEepromValues = 0x0002,
      Null = 0xFFFF,
    }

    public EMiscCommand ID { get; set; }

    public VoyagerMiscCommand(LandeNex product, ECommandMode mode, EMiscCommand cmd)
      : base(product, ECommInterfaces.VGR_MISC, (byte)mode, "VGR-MISC", "Misc commands", 0, 1000)
    {
      ID = cmd;
    }

    #region command impl

    public override void Compile()
    {
      Output = new List<byte>();

      // The packet body is the 16-bit command id, big-endian, followed by one zero byte.
      Output.InsertRange(0, new byte[]
      {
        QuabeRex.MSB((short)ID),
        QuabeRex.LSB((short)ID),
        0x00, // null byte @see protocol description
      });

      CompileCommandIdLengthCheckSum();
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
      // The reply must echo the command id, and its third byte is the status; zero means success.
      if (receivedCmdId != (short)ID)
        throw new CommandException("Wrong command id returned");

      // Analyse error state
      if (DataInput[2] != (byte)0)
      {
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
}
