/*
 * Loads a stored preset on a switch: it sends the command text "%XR" followed by the preset
 * number, for example "%XR3" for preset 3. On a virtual switch it instead copies that preset's
 * video and RS232 routes into the live crosspoint map. It then judges the device reply by whether
 * any text remains once line breaks and prompts are removed.
 */
using System;
using System.Linq;

namespace ObvaVo.Switch
{
    public class SwitchCommandLoadPreset : SwitchCommand
    {
        public int PresetId { get; set; }
        public SwitchCommandLoadPreset(int presetId) : base("%XR" + presetId.ToString(), "Load Preset", true) 
        {
            PresetId = presetId;
        }

        public override bool IsSupportedByFirmware
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// PresetId is 1-based, so preset 1 reads Presets[0]. Only routes listed in the preset are
        /// overwritten, and all other crosspoints keep their current value.
        /// </summary>
        public override void Simulate(VirtualSwitch matrix)
        {
            // Simulate a preset load
            foreach (var vid in matrix.Presets[PresetId - 1].VideoRouting)
            {
                matrix.CrossPointMap.VideoRouting[vid.Key] = vid.Value;
            }
            foreach (var rs232 in matrix.Presets[PresetId - 1].RS232Routing)
            {
                matrix.CrossPointMap.RS232Routing[rs232.Key] = rs232.Value;
            }
            Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            // A clean reply such as "\rOK>" splits to nothing and counts as success. Any leftover
            // text, for example "ERR\rOK>", leaves one piece and is treated as a failure.
            string[] Output = InputText.Split(new string[2] { "\r", "OK>" }, StringSplitOptions.RemoveEmptyEntries);
            if (Output.Count() > 0)
            {
                Exception = new SwitchCommandException("SwitchCommandLoadPreset", String.Format("Unable to apply preset {0}", PresetId), OutputText, InputText);
            }
            else
            {
                Success = true;
            }
        }
    }
}
