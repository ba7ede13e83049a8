/*
 * Sends the system init command, whose name is %SI followed by the numeric value of the init type.
 * An answer containing OK> counts as success.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace ObvaVo.Switch
{
	public class SwitchCommandSystemInit : SwitchCommand
	{
		public SwitchInitType	InitType;
		
		public SwitchCommandSystemInit(SwitchInitType switchInitType) : base("%SI" + ((int)switchInitType).ToString(), "System Init", true)
        {
			InitType = switchInitType;
		}

        public override bool IsSupportedByFirmware
        {
            get
            {
                return true;
            }
        }

        public override void Simulate(VirtualSwitch matrix)
        {
        	// Only RestoreManufacturerSettings changes the simulated switch. Every other init type
        	// is reported as a success without any change.
        	switch(InitType)
        	{
        		case SwitchInitType.RestoreManufacturerSettings: matrix.ResetToManufacturer(); break;
        	}
        	
        	Success = true;
        }
        
        protected override void ProcessSpecificCommandAnswer()
        {
			// A missing OK> records a SwitchException that names the command, and Success is left
			// unset.
			if(!InputText.Contains("OK>"))
			{
				Exception = new SwitchException(
					String.Format("Switch init '{0}' failed",
                        CommandName));
				return;
			}

            Success = true;
        }
	}
}
