/*
 * A write command with id 14 whose single data byte is 0; Compile appends a 1 and the data after
 * base.Compile's output, then adds id, length and checksum.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using ObvaVo;
using ObvaVo.Switch;

namespace ObvaVo
{
    public class SwitchResetSwitchCommand : SwitchCommand
    {
        public const int CMDID = 14;

        public SwitchResetSwitchCommand(LandeNex product)
            : base(product, ECommandMode.Write, CMDID)
        {
            Data.Add(0);
        }

        public override void Compile()
        {
            base.Compile();
            Output.Add(1);
            Output.AddRange(Data);
            CompileCommandIdLengthCheckSum();
        }
    }

}
