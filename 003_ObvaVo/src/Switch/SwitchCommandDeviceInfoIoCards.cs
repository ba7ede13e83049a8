/*
 * Asks a switch for its I/O card list with the %DI2 command and turns the reply into IoCardInfo
 * entries, or copies a VirtualSwitch's list when simulating.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;


namespace ObvaVo.Switch
{
    public class SwitchCommandDeviceInfoIoCards : SwitchCommand
    {
        protected const String DeviceInfo = "%DI2";

        public List<IoCardInfo> IoCards { get; set; }

        public SwitchCommandDeviceInfoIoCards() 
            : base(DeviceInfo, "Get Extra Device Information (i/o cards full version)", true) 
        {
            IoCards = new List<IoCardInfo>();
        }

        public override bool IsSupportedByFirmware
        {
            get { return true; }
        }

        public override void Simulate(VirtualSwitch matrix)
        {
            this.IoCards = matrix.IoCards;
            this.Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            // Cleared first so a repeated command does not append to an earlier answer; an empty
            // reply then sets Exception and leaves Success untouched.
            IoCards.Clear();

            if (InputText.Count() == 0)
            {
                this.Exception = new SerialException(String.Format("Invalid Serial Input text: {0}", InputText));
                return;
            }

            // Empty pieces are dropped, and each remaining piece becomes one card numbered from 1:
            // "A,B" plus the ok terminator gives cards 1 "A" and 2 "B".
            var sSplit = InputText.Split(new String[] { ",", SwitchCommand.End_ok_r, "\r" }, StringSplitOptions.RemoveEmptyEntries);
            if (sSplit.Count() < 1)
            {
                this.Exception = new SwitchCommandException("DeviceInfo (%DI)", String.Format("Invalid parameter size: {0} expecting at least 2 items.",sSplit.Count()), this.OutputText, this.InputText);
                return;
            }

            if (sSplit.Count() > 0)
            {
                for (int i = 0; i < sSplit.Count(); i++ )
                    IoCards.Add(new IoCardInfo(i+1, sSplit[i]));
            }

            this.Success = true;
        }
    }
}
