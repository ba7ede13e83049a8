/*
 * Sets a device's real-time clock through a write command with id 0x0A. The constructor encodes
 * the time as packed decimal, one byte per field, into Data. Compile appends that payload after
 * the base output and then computes id, length and checksum.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ObvaVo
{
    public class SwitchSetRealTimeClockCommand : SwitchCommand
    {
        public const int CMDID = 0x0A;
        public SwitchSetRealTimeClockCommand(LandeNex product, DateTime time)
            : base(product, ECommandMode.Write, CMDID)
        {
            Data = new List<byte>();
            // Each field is printed as two decimal digits and read back as hex, so 45 seconds
            // becomes byte 0x45. The year is split into its first two and last two digits, which
            // requires a four-digit year.
            Data.AddRange(new byte[]
            {
                Byte.Parse(time.Second.ToString("D2"),NumberStyles.HexNumber),
                Byte.Parse(time.Minute.ToString("D2"),NumberStyles.HexNumber),
                Byte.Parse(time.Hour.ToString("D2"),NumberStyles.HexNumber),
                Byte.Parse(time.Day.ToString("D2"),NumberStyles.HexNumber),
                Byte.Parse(time.Month.ToString("D2"),NumberStyles.HexNumber),
                Byte.Parse(time.Year.ToString().Substring(0,2),NumberStyles.HexNumber),
                Byte.Parse(time.Year.ToString().Substring(2,2),NumberStyles.HexNumber),
                1,

            });
            
        }

        /// <summary>
        /// The length and checksum step runs last, so it covers the 0x08 byte and the full Data
        /// payload added before it.
        /// </summary>
        public override void Compile()
        {
            base.Compile();

            Output.Add(0x08);
            Output.AddRange(Data);
            CompileCommandIdLengthCheckSum();
        }
        public override void Execute()
        {
            base.Execute();
        }
    }
}
