/*
 * Reads the RS-232 routing map from the switch into a dictionary keyed by zero-based destination
 * port. The answer is a list of "destination,source" pairs. In simulation the virtual switch's map
 * is taken directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVo.Switch
{
    public class SwitchCommandRs232RoutingMap : SwitchCommand
    {
        public Dictionary<int, ERs232RoutingSource> MapOutputToInput { get; set; }

        public SwitchCommandRs232RoutingMap() : 
            base("%RD", "Get RS-232 map", true)
        {
            MapOutputToInput = new Dictionary<int, ERs232RoutingSource>();
        }
        public override bool IsSupportedByFirmware { get { return true; } }
        public override void Simulate(VirtualSwitch matrix)
        {
            // Takes the dictionary that CrossPointMap.RS232Routing returns, with no copy made
            // here.
            MapOutputToInput = matrix.CrossPointMap.RS232Routing;
            Success = true;
        }
        protected override void ProcessSpecificCommandAnswer()
        {
            // A fresh dictionary for each answer keeps entries from an earlier answer out of the
            // result.
            MapOutputToInput = new Dictionary<int, ERs232RoutingSource>();
            // Carriage returns, the "OK>" prompt and spaces all separate items, so each remaining
            // item should be one pair.
            var parsed = InputText.Split(new string[] { "\r", "OK>", " " }, 
                StringSplitOptions.RemoveEmptyEntries);
            foreach(string item in parsed)
            {
                var props = item.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                // Any malformed item sets Exception and stops parsing. The pairs already read stay
                // in the map, and Success stays unset.
                if (props.Count() != 2)
                {
                    Exception = new SwitchCommandException(CommandDescription, "Invalid Input parameter count (expecting 2 parameters)", OutputText, InputText);
                    return;
                }
                int videoDestPort;
                if (Int32.TryParse(props[0], out videoDestPort) == false)
                {
                    Exception = new SwitchCommandException(CommandDescription, String.Format("Invalid video destination port id: {0}", props[0]), OutputText, InputText);
                    return;
                }
                // Port ids above 160 are rejected, and the same bound is applied to the source
                // below.
                if (videoDestPort > 160)
                {
                    Exception = new SwitchCommandException(CommandDescription, String.Format("Invalid video destination port id: {0}", videoDestPort), OutputText, InputText);
                    return;
                }
                int videoSourcePort;
                if (Int32.TryParse(props[1], out videoSourcePort) == false)
                {
                    Exception = new SwitchCommandException(CommandDescription, String.Format("Invalid video source port id: {0}", props[1]), OutputText, InputText);
                    return;
                }
                if (videoSourcePort > 160)
                {
                    Exception = new SwitchCommandException(CommandDescription, String.Format("Invalid video source port id: {0}", videoSourcePort), OutputText, InputText);
                    return;
                }
                // The destination is shifted to zero-based: the pair "3,5" stores key 2 with the
                // value (ERs232RoutingSource)5.
                MapOutputToInput[videoDestPort - 1] = (ERs232RoutingSource)videoSourcePort;
            }
            Success = true;
        }
    }
}
