/*
 * Wraps G-Probe commands in Voyager commands sent over the video-module interface. A send command
 * carries the G-Probe frame and returns a message id. A response command later queries that id
 * and, once the module is not busy, hands the embedded G-Probe reply to that command's SetResult.
 * In every reply, byte 2 is a status code: 1 and 4 throw, and 3 means busy. A firmware-wait
 * command sets the module's wait time the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVo.VgaModule
{
    public class VgaVideoModuleSetFirmwareWait : VoyagerCommand
    {
        public VgaVideoModuleSetFirmwareWait(LandeNex product, Byte waitTime)
            : base(product, ECommInterfaces.VideoModule, 2, new byte[] { 0, 0, 1, waitTime }) //data data.Count, 01 = set wait time, val = wait time
        {
            Name = "SetFirmwareUsbWaitTime";
            Description = "Set the Firmware wait time between each USB call";
        }

        public override void Compile()
        {
            base.Compile();
        }
        
        public override void Execute()
        {
            txtLog.Clear();

            base.Execute();

            if(DataInput.Count() < 3)
            {
                if(DataInput.Count() == 3 && DataInput[2] == 3)
                {
                    ErrorCode = DataInput[2];
                    return;
                }

                throw new CommandException("Invalid return size");
            }

            // Status codes other than 1 and 4 return normally with ErrorCode set.
            ErrorCode = DataInput[2];
            if(ErrorCode == 1)
            {
                throw new CommandException("Error code 1: No STDP detected");
            }
            else if(ErrorCode == 4)
            {
                throw new CommandException("Error code 4: No valid Response");
            }
        }
    }

    public class VgaVideoModuleSendCommand : VoyagerCommand
    {
        public byte MessageId { get; set; }
        private GProbeCommand Command { get; set; }

        public VgaVideoModuleSendCommand(LandeNex product, GProbeCommand gProbeCmd)
            : base(product, ECommInterfaces.VideoModule, 0, gProbeCmd.ToByteArray())
        {
            Command = gProbeCmd;
            // The name is the G-Probe type name without its namespace, for example "WriteRam".
            Name = gProbeCmd.GetType().ToString().Replace("ObvaVo.VgaModule.", "");
            Description = Name;
        }

        public override void Compile()
        {
            // Each insert goes to index 0, so the frame becomes 0, 0, length, then the G-Probe
            // bytes. The length is read before the zeros are added, so a 7-byte G-Probe frame
            // becomes 0, 0, 7 followed by those 7 bytes.
            Data.Insert(0, (byte)Data.Count());
            Data.Insert(0, 0);
            Data.Insert(0, 0);

            base.Compile();
        }

        public override void Execute()
        {
            txtLog.Clear();

            base.Execute();

            // A 3-byte reply with status 3 means busy: ErrorCode is set and MessageId is left
            // unchanged. Any other reply under 4 bytes throws.
            if (DataInput.Count() < 4)
            {
                if (DataInput.Count() == 3 && DataInput[2] == 3)
                {
                    ErrorCode = DataInput[2];
                    return;
                }

                throw new CommandException("Invalid return size");
            }

            ErrorCode = DataInput[2];
            if (ErrorCode == 1)
            {
                throw new CommandException("Error code 1: No STDP detected");
            }
            else if (ErrorCode == 4)
            {
                throw new CommandException("Error code 4: No valid Response");
            }

            // Byte 3 is the id that a VgaVideoModuleResponseCommand takes in order to fetch the
            // result.
            MessageId = DataInput[3];
        }

        /// <summary>
        /// True after a reply with status 3.
        /// </summary>
        public bool IsBusy { get { return ErrorCode == 3; } }
    }

    public class VgaVideoModuleResponseCommand : VoyagerCommand
    {
        public byte MessageId { get; set; }
        public GProbeCommand Command { get; set; }

        public VgaVideoModuleResponseCommand(LandeNex product, byte messageId, GProbeCommand gProbeCmd)
            : base(product, ECommInterfaces.VideoModule, 1, null)
        {
            MessageId = messageId;
            Command = gProbeCmd;

            Name = gProbeCmd.GetType().ToString().Replace("ObvaVo.VgaModule.", "");
            Description = "Query result for command: " + Name;
        }

        public override void Compile()
        {
            Data.AddRange(new byte[3]);
            
            base.Compile();
        }

        public override void Execute()
        {
            txtLog.Clear();

            base.Execute();

            if (DataInput.Count() < 4)
            {
                throw new CommandException("Invalid return size");
            }

            ErrorCode = DataInput[2];
            if (ErrorCode == 1)
            {
                throw new CommandException("Error code 1: No STDP detected");
            }
            else if (ErrorCode == 4)
            {
                throw new CommandException("Error code 4: No valid Response");
            }

            // The id is checked before the busy test, so even a busy reply for another id throws.
            byte messageId = DataInput[3];
            if(MessageId != messageId)
            {
                throw new CommandException("Invalid message ID received");
            }

            // A busy reply returns without calling SetResult, so the G-Probe command's Success and
            // ReadData are untouched, and IsBusy reports true.
            if(ErrorCode == 3)
            {
                //command still processing, exit
                return;
            }

            if (DataInput.Count() < 6)
            {
                throw new CommandException("Invalid return size");
            }

            // Byte 4 counts itself: GetRange takes count - 1 bytes from index 5, so a count of 4
            // passes bytes 5 to 7 to SetResult. A reply shorter than that makes GetRange throw
            // ArgumentException.
            byte cmdDataReceivedCount = DataInput[4];

            List<byte> cmdData = DataInput.GetRange(5, cmdDataReceivedCount - 1);

            Command.SetResult(cmdData.ToArray());
        }

        public bool IsBusy { get { return ErrorCode == 3; } }
    }
}
