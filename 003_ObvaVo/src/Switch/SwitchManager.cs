/*
 * Defines two switch commands on top of SwitchCommand: one asks for per-port information and
 * parses the reply into PortData records, and the other clears the RS-232 routing map. The clear
 * command works either on a VirtualSwitch through Simulate or by checking a device reply. Each
 * command hands its command text and description to the base constructor. Its
 * ProcessSpecificCommandAnswer reads InputText and then sets either Success or Exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVo.Switch
{
    public class SwitchCommandSystemGeometryPortInfo : SwitchCommand
    {
        /// <summary>
        /// Filled in reply order. If a line fails to parse, the entries before it stay in the list
        /// and Success is not set.
        /// </summary>
        public List<PortData> PortDataList = new List<PortData>();

        public SwitchCommandSystemGeometryPortInfo() :
            base("%SG1.*", "System Geometry: Port Info", true)
        {
            // The command is sent as its name followed by a carriage return.
            OutputText = CommandName + "\r";
        }

        public override bool IsSupportedByFirmware
        {
            get
            {
                return false;
            }
        }

        public override void Simulate(VirtualSwitch matrix)
        {
            throw new NotImplementedException("%SG1 not implemented");
        }

        //>SG1
        //33,12
        //36,12
        //39,12
        //42,12
        //45,12
        //48,12
        //51,12
        //54,6
        //57,6
        //60,6
        //63,6
        //OK>
        protected override void ProcessSpecificCommandAnswer()
        {
            // The OK> prompt and empty pieces are dropped, so the reply "33,12\r36,12\rOK>" yields
            // the two lines "33,12" and "36,12".
            string[] responceLines = InputText.Split(new string[] { "\r", "OK>" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string line in responceLines)
            {
                PortData data = new PortData();
                // Each line must have exactly two comma-separated fields. For "54,6", the port is
                // 54 and the SFP type is whatever Enum.TryParse gets from "6"; that call accepts
                // either a member name or a number.
                string[] prms = line.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                if (prms.Count() != 2)
                {
                    Exception = new SwitchCommandException(CommandDescription, "Invalid Input parameter count (expecting 3 parameters)", OutputText, InputText);
                    return;
                }

                int port;
                if (!Int32.TryParse(prms[0], out port))
                {
                    Exception = new SwitchCommandException(CommandDescription, String.Format("Invalid port number: {0}", prms[0]), OutputText, InputText);
                    return;
                }
                else
                    data.PortNumber = port;

                ESFPType type;
                if (!Enum.TryParse<ESFPType>(prms[1], out type))
                {
                    Exception = new SwitchCommandException(CommandDescription, String.Format("Invalid SFP Type: {0}",prms[1]), OutputText, InputText);
                    return;
                }
                else
                    data.SfpType = type;

                // Added only after both fields have parsed.
                PortDataList.Add(data);
            }

            // Reached only when every line has parsed. A reply holding nothing but "OK>" gives an
            // empty list and still succeeds.
            Success = true;
        }
    }

    public class SwitchCommandRs232RoutingMapClear : SwitchCommand
    {
        public SwitchCommandRs232RoutingMapClear() :
            base("%RX", "Clear RS-232 Routing Map", true)
        {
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
            // Clears the RS-232 entries of the virtual switch's cross-point map and reports
            // success without waiting for any device reply.
            matrix.CrossPointMap.ClearRs232();
            Success = true;
        }

        protected override void ProcessSpecificCommandAnswer()
        {
            // Any reply that contains the "OK>" prompt anywhere counts as success.
            if (!InputText.Contains("OK>"))
            {
                Exception = new SwitchException("Clear RS-232 routing failed");
                return;
            }

            Success = true;
        }
    }
}
