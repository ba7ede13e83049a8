/*
 * Video module that reads its firmware version while it is being constructed. It builds a
 * command-processor command with code 0x05 and no data, then compiles and executes it at once. It
 * takes four version parts from reply bytes 3 to 6. A reply of seven bytes or fewer leaves Version
 * at 0.0.0.0.
 */
using System;
using System.Linq;

namespace ObvaVo
{
    public class ValvalinScalerRx : ValvalinVideoModule
    {
        #region ValvalinModule overriden functions
        public override string ProductName
        {
            get { return "Valvalin Scaler Module (RX)"; }
        }
        #endregion
        #region properties
        public Version Version { get; set; }
        #endregion
        #region constructor
        public ValvalinScalerRx(LandeNex product) 
            : base(product)
        {
            #region get version
            VoyagerCommand cmd = new VoyagerCommand(Product, ECommInterfaces.Command_Processor, 0x05, null);
            cmd.Compile();
            cmd.Execute();
            // More than six bytes are required because indices 3 through 6 are read; for example,
            // a reply of exactly seven bytes is enough.
            if (cmd.DataInput.Count() > 6)
            {
                Version = new Version(cmd.DataInput[3], cmd.DataInput[4], cmd.DataInput[5], cmd.DataInput[6]);
            }
            else Version = new Version(0, 0, 0, 0);
            #endregion
        }
        #endregion
    }
}
