using System;
using System.Linq;

namespace ObvaVo.Switch
{
    public class SwitchCommandSavePreset : SwitchCommand
    {
        public int PresetId { get; set; }

        public SwitchCommandSavePreset(int presetId)
            :base ("%XS" + presetId.ToString(), "Save Preset", true)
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
        /// Preset n is stored at index n - 1, so PresetId must be at least 1. Only routing keys in
        /// the live map are written; other entries keep their values.
        /// </summary>
        public override void Simulate(VirtualSwitch matrix)
        {
            foreach (var c in matrix.CrossPointMap.VideoRouting)
                matrix.Presets[PresetId - 1].VideoRouting[c.Key] = c.Value;
            foreach (var c in matrix.CrossPointMap.RS232Routing)
                matrix.Presets[PresetId - 1].RS232Routing[c.Key] = c.Value;

            Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            // A reply of nothing but carriage returns and "OK>" prompts, or an empty reply, counts
            // as success. Any other text is treated as failure.
            var r = this.InputText.Split(new string[] { "\r", "OK>" }, StringSplitOptions.RemoveEmptyEntries);
            if (r.Count() > 0)
            {
                Exception = new SwitchCommandException("SwitchCommandSavePreset", string.Format("Unable to save preset {0}", PresetId), OutputText, InputText);
            }
            else
            {
                Success = true;
            }
        }
    }
}
