/*
 * Reads or writes a six-byte MAC address as switch command 3. In Write mode the constructor copies
 * bytes A to F into Data, and Compile appends 6 and those bytes before
 * CompileCommandIdLengthCheckSum. In Read mode Execute rebuilds MacAddress from the reply bytes in
 * order.
 */
using System.Linq;
using System.Collections.Generic;

namespace ObvaVo
{
    public class SwitchMacAddressCommand : SwitchCommand
    {
        public const int CMDID = 3;

        public MacAddress MacAddress { get; protected set; }

        public SwitchMacAddressCommand(LandeNex product, ECommandMode mode, MacAddress macAddress = null)
            : base(product, mode, CMDID)
        {
            MacAddress = macAddress;
            // Write mode needs a non-null macAddress, since its six bytes are read here.
            if (CommandMode == ECommandMode.Write)
            {
                Data = new List<byte>
                {
                    macAddress.A, macAddress.B, macAddress.C, macAddress.D, macAddress.E, macAddress.F,
                };
            }
        }

        public override void Compile()
        {
            base.Compile();
            
            Output.Add((byte)6);
            Output.AddRange(Data);
            CompileCommandIdLengthCheckSum();
        }

        public override void Execute()
        {
            base.Execute();

            if (CommandMode == ECommandMode.Read)
            {
                // A reply shorter than six bytes leaves MacAddress as it was; extra bytes past the
                // sixth are ignored.
                if (DataInput.Count() < 6)
                    return;

                MacAddress = new MacAddress
                {
                    A = DataInput[0], B = DataInput[1], C = DataInput[2], D = DataInput[3], E = DataInput[4], F = DataInput[5]
                };

            }
        }
    }
}
