/*
 * Write command with id 14 whose Data holds the single byte 1; Compile appends a 1, then Data,
 * then runs CompileCommandIdLengthCheckSum.
 */
using System.Collections.Generic;

namespace ObvaVo
{
    public class SwitchResetSettingsCommand : SwitchCommand
    {
        public const int CMDID = 14;

        ////
        ////  CONSTRUCTORS
        ////
        #region Constructors
        public SwitchResetSettingsCommand(LandeNex product) : base(product, ECommandMode.Write, CMDID) 
        {
            Data = new List<byte>();
            Data.Add(1);
        }

        #endregion

        ////
        ////  COMPILE COMMAND
        ////
        #region Compile Commands

        public override void Compile()
        {
            base.Compile();

            // The fixed 1 comes before the Data byte, so the bytes added after the base output are
            // 1, 1.
            Output.Add(1);
            Output.AddRange(Data);

            CompileCommandIdLengthCheckSum();
        }

        #endregion
    }
}
