/*
 * Reads or writes a switch's network settings with command 0x05. In Write mode, Compile packs the
 * static addresses, the DHCP flag and the two ports into a 17-byte payload; in Read mode, Execute
 * unpacks a 29-byte reply that also holds the DHCP-assigned addresses. The IpAddress objects are
 * created in the constructor, so reads fill them in place.
 */
using System;
using System.Linq;
using System.Collections.Generic;


namespace ObvaVo
{
    public class SwitchIpConfigCommand : SwitchCommand
    {
        public const int CMDID = 0x05;

        public IpAddress IpAddress { get; set; }
        public IpAddress IpNetMask { get; set; }
        public IpAddress IpGateway { get; set; }
        public bool IsDhcpEnabled { get; set; }
        public IpAddress DhcpIpAddress { get; set; }
        public IpAddress DhcpIpNetMask { get; set; }
        public IpAddress DhcpIpGateway { get; set; }

        public short PortHttp { get; set; }
        public short PortTelnet { get; set; }

        public SwitchIpConfigCommand(LandeNex product, ECommandMode mode)
            : base(product, mode, CMDID)
        {
            IpAddress = new IpAddress();
            IpNetMask = new IpAddress();
            IpGateway = new IpAddress();
            DhcpIpAddress = new IpAddress();
            DhcpIpNetMask = new IpAddress();
            DhcpIpGateway = new IpAddress();
        }

        public override void Compile()
        {
            if (CommandMode == ECommandMode.Write)
            {
                // Payload layout: bytes 0-11 are the address, mask and gateway; byte 12 is the
                // DHCP flag; then the telnet port and the HTTP port follow, each MSB first.
                Data = new List<byte> {
            this.IpAddress.A, this.IpAddress.B, this.IpAddress.C, this.IpAddress.D,
            IpNetMask.A, IpNetMask.B, IpNetMask.C, IpNetMask.D,
            IpGateway.A, IpGateway.B, IpGateway.C, IpGateway.D,
             Convert.ToByte(IsDhcpEnabled), QuabeRex.MSB(PortTelnet), QuabeRex.LSB(PortTelnet), QuabeRex.MSB(PortHttp), QuabeRex.LSB(PortHttp) };
            }

            // Runs after Data is built. The output is then a length byte, then the payload, and
            // the command ID, length and checksum are filled in last.
            base.Compile();

            // write the length of the data
            this.Output.Add((byte)Data.Count());

            // insert the data
            this.Output.AddRange(Data);
            this.CompileCommandIdLengthCheckSum();
        }

        public override void Execute()
        {
            base.Execute();

            if (CommandMode == ECommandMode.Read)
            {

                // A reply of any length other than 29 bytes leaves every field at its previous
                // value.
                if (this.DataInput.Count() != 29)
                    return;

                this.IpAddress.A = this.DataInput[0];
                this.IpAddress.B = this.DataInput[1];
                this.IpAddress.C = this.DataInput[2];
                this.IpAddress.D = this.DataInput[3];

                this.IpNetMask.A = this.DataInput[4];
                this.IpNetMask.B = this.DataInput[5];
                this.IpNetMask.C = this.DataInput[6];
                this.IpNetMask.D = this.DataInput[7];

                this.IpGateway.A = this.DataInput[8];
                this.IpGateway.B = this.DataInput[9];
                this.IpGateway.C = this.DataInput[10];
                this.IpGateway.D = this.DataInput[11];

                // Any non-zero byte means DHCP is enabled.
                IsDhcpEnabled = this.DataInput[12] > 0;

                this.PortTelnet = QuabeRex.ToShort(this.DataInput[13], this.DataInput[14]);
                this.PortHttp = QuabeRex.ToShort(this.DataInput[15], this.DataInput[16]);

                // Bytes 17 to 28 hold the DHCP address, mask and gateway; these only appear in the
                // read reply and are never written.
                this.DhcpIpAddress.A = this.DataInput[17];
                this.DhcpIpAddress.B = this.DataInput[18];
                this.DhcpIpAddress.C = this.DataInput[19];
                this.DhcpIpAddress.D = this.DataInput[20];

                this.DhcpIpNetMask.A = this.DataInput[21];
                this.DhcpIpNetMask.B = this.DataInput[22];
                this.DhcpIpNetMask.C = this.DataInput[23];
                this.DhcpIpNetMask.D = this.DataInput[24];

                this.DhcpIpGateway.A = this.DataInput[25];
                this.DhcpIpGateway.B = this.DataInput[26];
                this.DhcpIpGateway.C = this.DataInput[27];
                this.DhcpIpGateway.D = this.DataInput[28];


            }
        }
    }

}
