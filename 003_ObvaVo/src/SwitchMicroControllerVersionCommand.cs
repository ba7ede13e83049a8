/*
 * Read command with id 13. Compile appends a 4 and the empty Data list, then runs
 * CompileCommandIdLengthCheckSum. Execute decodes the reply bytes into MicroVersion.
 */
using System;
using System.Collections.Generic;

namespace ObvaVo
{
    public class SwitchMicroControllerVersionCommand : SwitchCommand
    {
        public const int CMDID = 13;

        public Version MicroVersion { get; protected set; }

        ////
        ////  CONSTRUCTORS
        ////
        #region Constructors
        public SwitchMicroControllerVersionCommand(LandeNex product) : base(product, ECommandMode.Read, CMDID) 
        {
            Data = new List<byte>();
        }

        #endregion

        ////
        ////  COMPILE COMMAND
        ////
        #region Compile Commands

        public override void Compile()
        {
            base.Compile();

            Output.Add(4);
            Output.AddRange(Data);

            CompileCommandIdLengthCheckSum();
        }

        #endregion

        ////
        ////  EXECUTE COMMAND
        ////
        #region Execute Commands

        public override void Execute()
        {
            base.Execute();

            // This needs at least four input bytes: byte 0 gives major and minor, byte 1 gives
            // build, and bytes 3 and 2 give the revision.
            byte major = QuabeRex.ByteMSB(DataInput[0]);
            byte minor = QuabeRex.ByteLSB(DataInput[0]);
            byte build = DataInput[1];
            short revision = QuabeRex.ToShort(DataInput[3], DataInput[2]); 

            // Only a major of 5 is accepted; anything else gives 0.0.0.0. The ushort cast keeps
            // the revision non-negative, so short -1 becomes 65535, since Version rejects negative
            // parts.
            if(major == 5) MicroVersion = new Version(major, minor, build, (ushort)revision);
            else MicroVersion = new Version(0, 0, 0, 0);
        }

        #endregion
    }
}
