/*
 * Sends command 0x02 to tell a resolved destination that a firmware update was cancelled. The
 * static Do helpers build, compile and execute the command in one step and hand back its log text.
 */
namespace ObvaVo
{
    using System.Collections.Generic;
    using System.Text;
    public class NotifyFirmwareUpdateCancel : McSpiCommand
    {
        public const byte Id = 0x02;


        /// <summary>
        /// Replaces the caller's string with the command log, whereas the StringBuilder overload
        /// appends to text already there.
        /// </summary>
        public static void Do(LandeNex product, EDestination destination, ref string txtLog)
        {
            NotifyFirmwareUpdateCancel cmd = new NotifyFirmwareUpdateCancel(product, destination);
            cmd.Compile();
            cmd.Execute();
            txtLog = cmd.TxtLog;
        }
        public static void Do(LandeNex product, EDestination destination, StringBuilder txtLog)
        {
            NotifyFirmwareUpdateCancel cmd = new NotifyFirmwareUpdateCancel(product, destination);
            cmd.Compile();
            cmd.Execute();
            txtLog.Append(cmd.TxtLog);
        }

        public EDestination Destination { get; set; }

        public NotifyFirmwareUpdateCancel(LandeNex product, EDestination destination)
            : base(product, Id, null)
        {
           
            
            Description = "> Notify Firmware Update Cancel";
            
            // AllFiber must be resolved to a specific fiber side before this command is built.
            if (destination == EDestination.AllFiber)
            {
                throw new CommandException(string.Format("Fiber destination hasn't been resolve (ruby or titan) [{0}]", GetType().ToString()));
            }
            Name = "NotifyFirmwareUpdateCancel";
            Destination = destination;
        }

        public override void Compile()
        {
            CompileData();
            // The length pair is 0, 0 because no parameter bytes follow the destination.
            List<byte> headerData = new List<byte>() { (byte)Destination, 0, 0 };
            Output.InsertRange(0, headerData);
            CompileCommandIdLengthCheckSum();
        }

        public override void Execute()
        {

            base.Execute();
            // A VoyagerCommandException raised by the error-code check is caught below and not
            // rethrown. Execute and both Do helpers therefore return normally after such a device
            // error.
            try
            {
                byte error_code = Input[4];
                byte returned_data = Input[5];
                //check answer
                AnalyseErrorCode(error_code);
                
            }
            catch (VoyagerCommandException ex)
            {
                byte error_code = ex.ErrorCode;

            }
        }
    }
}
