using System;

namespace ObvaVo.Switch
{
    /// <summary>
    /// Shut Down command.
    /// </summary>
    public class SwitchShutDownCommand : SwitchCommand
    {
        #region Public Members

        /// <summary>
        /// Switch command name
        /// </summary>
        public const string CmdName = "%SD";

        /// <summary>
        /// Password used to validate command
        /// </summary>
        public const string Password = "0123456789";

        #endregion

        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        public SwitchShutDownCommand() : base(CmdName, "Shut Down", true)
        {
            // This command must be passworded as any other command
            OutputText = CmdName + Password + "\r";
        }

        #endregion

        #region SwitchCommand implementation

        /// <summary>
        /// Always true, so this command is offered whatever firmware version the switch reports.
        /// </summary>
        public override bool IsSupportedByFirmware
        {
            get { return true; }
        }

        /// <summary>
        /// A shutdown changes nothing the virtual switch models, so simulating it only marks the
        /// command as successful.
        /// </summary>
        public override void Simulate(VirtualSwitch matrix)
        {
            // No need to do anything
            Success = true;
        }

        /// <summary>
        /// Any answer containing "OK&gt;", in any letter case, counts as success. Anything else
        /// sets Exception and leaves Success unset.
        /// </summary>
        protected override void ProcessSpecificCommandAnswer()
        {
            // Check OK returned
            if (!InputText.Contains("OK>", StringComparison.InvariantCultureIgnoreCase))
            {
                Exception = new SwitchCommandException(String.Format("{0} (shut down) command bad return value: '{1}'",
                                                                    CmdName, InputText));
                // Returning here keeps a bad reply from ever being reported as success.
                return;
            }

            Success = true;
        }

        #endregion
    }
}
