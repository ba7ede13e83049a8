/*
 * Reads and selects which I/O card FPGA the switch routes to, using one voyager command whose id
 * picks the operation: 0 reads the current selection, 1 writes it. SwitchFpgaReadWrite puts a
 * three-byte header holding Address in front of the data, and on a read decodes the remote flag
 * and card from the reply. SwitchFpga wraps it in get, set, route-to-backplane, power-reset and
 * prepare operations, each compiling and then executing a fresh command and formatting a log line.
 * On firmware builds up to 8, the power reset saves the current selection first and restores it
 * afterwards, and preparing a card is skipped.
 */
namespace ObvaVo
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using ObvaVo.Switch;
    using System.Threading;

    public class SwitchFpgaReadWrite : VoyagerCommand
    {
        public bool Remote { get; set; }
        public int FPGA { get; set; }

        public byte Address { get; set; }

        public SwitchFpgaReadWrite(LandeNex product, byte commandId, bool remote, int ioCardIndex, byte address)
            : base(product, ECommInterfaces.VoyagerCommand, commandId)
        {

            this.Address = address;

            // Only a write fills Remote and FPGA here; a read leaves them for Execute to decode.
            if (commandId == 1)
            {
                this.Remote = remote;
                FPGA = SwitchCommand.IoCardIndexToId(ioCardIndex);
                // Any card id other than 0 forces remote, whatever value was passed in.
                this.Remote = remote || FPGA != 0x00;
            }
        }

        public override void Compile()
        {
            if (this.CommandId == 1)
            {
                // The write payload is the remote flag as 0x01 or 0x00, followed by the card id.
                this.Data = new List<byte> { Convert.ToByte(this.Remote ? 0x01 : 0x00), (byte)this.FPGA };
            }
       
            this.CompileData();

            {
                List<byte> parameters = null;
                // The header 0x00, Address, 0x02 goes in front of the compiled data; the callers
                // shown pass Address 0, 1 or 12.
                parameters = new List<byte> { 0x00, this.Address, 0x02 };
                this.Output.InsertRange(0, parameters);
            }
            
            this.CompileCommandIdLengthCheckSum();
        }

        public override void Execute()
        {
            base.Execute();

            if(this.CommandId == 0x00) //READ
            {
                // A reply shorter than five bytes keeps the previous Remote and FPGA values.
                if(this.DataInput.Count() < 5)
                {
                    return;
                }

                this.Remote = DataInput[3] > 0x00;
                // A zero in either byte 3 or byte 4 means no card, so FPGA becomes 0.
                if (this.DataInput[3] == 0 || this.DataInput[4] == 0)
                {
                    this.FPGA = 0;
                }
                else
                {
                    this.FPGA = SwitchCommand.IoCardIdToIndex(this.DataInput[4]);
                }
            }
        }
    }

    public static class SwitchFpga
    {
        public static void Get(LandeNex product, out bool isRemote, out int fpgaId, ref string txtLog)
        {
            SwitchFpgaReadWrite cmd = new SwitchFpgaReadWrite(product, 0, false, 0, 0);

            cmd.Compile();
            cmd.Execute();
            isRemote = cmd.Remote;
            fpgaId = cmd.FPGA;

            txtLog = string.Format("Get current selected FPGA: {0} ({1})", cmd.FPGA, cmd.TxtLog);
        }

        public static void Set(LandeNex product, int fpga, ref string txtLog)
        {
            SwitchFpgaReadWrite cmd = new SwitchFpgaReadWrite(product, 1, fpga > 0, fpga, 0);

            cmd.Compile();
            cmd.Execute();

            txtLog = string.Format("Select FPGA: {0} ({1})", cmd.FPGA, cmd.TxtLog);
        }

        public static void ResetToZero(LandeNex product, ref string txtLog)
        {
            SwitchFpgaReadWrite cmd = new SwitchFpgaReadWrite(product, 1, false, 0, 0);

            cmd.Compile();
            cmd.Execute();

            txtLog = string.Format("Route USB to backplane: {0} ({1})", cmd.FPGA, cmd.TxtLog);
        }

        public static void PowerReset(LandeNex product, int fpga, ref string txtLog)
        {
            string backupText = "";
            int fpgaOri = 0;
            if (product.FirmwareVersion.Build <= 8)
            {
                bool dummy;

                Get(product, out dummy, out fpgaOri, ref backupText);
                backupText = backupText + Environment.NewLine;
            }

            SwitchFpgaReadWrite cmd = new SwitchFpgaReadWrite(product, 1, fpga > 0, fpga, 1);
            cmd.WaitOverride = 4500;

            string type = "normal";
            if (product.FirmwareVersion.Build <= 8 && fpga > 0)
            {
                // On old firmware the card number is remapped after construction: card 1 stays 1,
                // card 2 becomes 5, card 3 becomes 9.
                cmd.FPGA = (fpga - 1) * 4 + 1;
                type = "modified";
            }

            cmd.Compile();
            cmd.Execute();

            Thread.Sleep(5000);


            //restore modified selected fpga
            string txtlog2 = "";
            if (product.FirmwareVersion.Build <= 8)
            {
                // fpgaOri is 0 unless the Get above ran, and that Get runs under the same build
                // check.
                Set(product, fpgaOri, ref txtlog2);
                txtlog2 = txtlog2.Insert(0, Environment.NewLine);
            }



            txtLog = string.Format("{0}", backupText) + string.Format("Reset FPGA {0}({1}) (power): ({2})", cmd.FPGA, type, cmd.TxtLog) + txtlog2;
        }

        public static void PrepareIoCard(LandeNex product, int fpga, ref string txtLog)
        {
            if (product.FirmwareVersion.Build <= 8)
            {
                txtLog = string.Format("{0}", "Prepare I/O Card is not implementing in this firmware version (skippin)");
                return;
            }

            SwitchFpgaReadWrite cmd = new SwitchFpgaReadWrite(product, 1, fpga > 0, fpga, 12);
            cmd.WaitOverride = 4500;

                cmd.Compile();
                cmd.Execute();

            Thread.Sleep(5000);

            txtLog = string.Format("Prepare FPGA {0} (power): ({1})", cmd.FPGA, cmd.TxtLog);
        }
    }
}
