/*
 * Builds and reads switch command 4, which carries a device model byte. In Write mode the
 * constructor turns the model into a one-byte Data list. Compile adds a 0x01 byte and the data
 * after the base output, then calls CompileCommandIdLengthCheckSum. In Read mode, Execute takes
 * the model from the first input byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVo.Switch;

namespace ObvaVo
{
    public class SwitchModelCommand : SwitchCommand
    {
        #region Constants

        public const int CMDID = 4;

        /// <summary>
        /// Indicate the device model
        /// </summary>
        public EDeviceType Model { get; protected set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The model argument only reaches the output in Write mode. In Read mode it is the value
        /// Model keeps when no reply data arrives.
        /// </summary>
        public SwitchModelCommand(LandeNex product, ECommandMode mode, EDeviceType modelType = EDeviceType.Voyager160Matrix160)
            : base(product, mode, CMDID)
        {
            // Private attributes
            Model = modelType;

            if (CommandMode == ECommandMode.Write)
            {
                Data = new List<byte> { (byte)Model };
            }
        }
        #endregion

        #region Public methods

        public override void Compile()
        {
            base.Compile();
            // This fixed 0x01 byte always comes before the payload.
            Output.Add(0x01);
            Output.AddRange(Data);
            CompileCommandIdLengthCheckSum();
        }

        public override void Execute()
        {
            base.Execute();

            if (CommandMode == ECommandMode.Read)
            {
                // An empty reply leaves Model unchanged instead of failing.
                if (DataInput.Count() < 1)
                    return;
                Model = (EDeviceType)DataInput[0];
            }
        }
        #endregion
    }
}
