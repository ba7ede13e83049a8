/*
 * Queries IO card presence and fills IoCardsAvailable with one flag per card. The flags are parsed
 * from a comma-separated answer, or read from a virtual switch's cards in simulation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVo.Switch
{
    public class SwitchCommandGetIoCardStatus : SwitchCommand
    {
        public List<bool> IoCardsAvailable { get; set; }

        public SwitchCommandGetIoCardStatus()
            : base("%SG3", "IO Card Status", true)
        {
            IoCardsAvailable = new List<bool>();
        }

        public override bool IsSupportedByFirmware
        {
            get { return true; }
        }

        public override void Simulate(VirtualSwitch matrix)
        {
            // Each simulated card adds its IsDetected flag, in the order the matrix lists its
            // cards.
            IoCardsAvailable.Clear();

            foreach (var card in matrix.IoCards)
            {
                IoCardsAvailable.Add(card.IsDetected);
            }

            Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {

            // An empty answer sets a SerialException, and Success stays unset.
            if (InputText.Count() == 0)
            {
                this.Exception = new SerialException(String.Format("Fan report: Empty Input string.", this.InputText)); return;
            }
            var ar = InputText.Split( new string[] {",", End_r_ok_r}, StringSplitOptions.RemoveEmptyEntries);
            
            foreach (var result in ar)
            {
                // Only the exact token "1" counts as present, so an answer of "1,0,1" adds true,
                // false and true.
                IoCardsAvailable.Add(result == "1");
            }

            Success = true;
        }
    }
}
