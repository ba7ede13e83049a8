/*
 * Represents a port configuration query whose command name is "%PC" followed by the port id and
 * the numeric setting. The command reports itself as not supported by firmware and cannot be
 * simulated. Its answer handler marks success for any answer without reading values from it.
 */
using System.Diagnostics;
using System;

namespace ObvaVo.Switch
{
    public class SwitchCommandIoPortConfig : SwitchCommand
    {
        #region Construction & Destruction
        public SwitchCommandIoPortConfig(int portId, EPortConfigSetting configSetting = EPortConfigSetting.None)
            : base("%PC", "Get Port Type", waitForResult: true)
        {
            Mode = EMode.Get;
            PortId = portId;
            ConfigSetting = configSetting;
            // Appends to the name given to the base, so port 3 with a setting whose numeric value
            // is 2 adds the suffix "3.2".
            CommandName += PortId.ToString() + "." + ((int)ConfigSetting).ToString();
        }
        #endregion //Construction & Destruction

        #region Public Properties
        public EMode Mode { get; set; }

        public EPortConfigSetting ConfigSetting { get; set; }
        public int PortId { get; set; }
        #endregion //Public Properties

        #region Abstract and Virtual Methods

        public override bool IsSupportedByFirmware
        {
            get { return false; }
        }
        /// <summary>
        /// Throws on every call, so this command cannot be run against a VirtualSwitch.
        /// </summary>
        public override void Simulate(VirtualSwitch matrix)
        {
            throw new SwitchException("Port configuration not implemented");
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            var split = InputText.Split(new string[] { "\r", "OK>" }, System.StringSplitOptions.RemoveEmptyEntries);

            Success = true;
        }
        #endregion //Virtual Methods
    }
}
