 /*
  * Switch command that routes one video input to one output using 1-based indices. It provides a
  * simulation path for a virtual switch and checks the device reply.
  */
 namespace ObvaVo.Switch
{
    public class SwitchCommandRouteVideoInput : SwitchCommand
    {
        public int InputIndex { get; set; }
        public int OutputIndex { get; set; }
        
        public SwitchCommandRouteVideoInput(int inputIndex, int outputIndex) : 
            base("@VI", "Route Video Input",true)
        {
            InputIndex = inputIndex;
            OutputIndex = outputIndex;
            // The output index comes before the input: output 5 with input 2 appends "5,2". The
            // text sent ends with a carriage return.
            CommandName = CommandName + OutputIndex.ToString() + "," + InputIndex.ToString();
            OutputText = CommandName + "\r";
        }

        public override bool IsSupportedByFirmware
        {
            get { return true; }
        }
       public override void Simulate(VirtualSwitch matrix)
        {
            // Converts to zero-based indices: output 5 and input 2 store 1 at VideoRouting[4].
            matrix.CrossPointMap.VideoRouting[OutputIndex-1] = InputIndex-1;
            Success = true;
        }

       protected override void ProcessSpecificCommandAnswer()
       {
           // A failure is recorded in Exception rather than thrown, and Success is not set.
           if (InputText.Contains("OK>") == false)
           {
               Exception = new SwitchException(string.Format("Route video Output {0} to Input {1} failed", OutputIndex, InputIndex));
               return;
           }
           Success = true;
       }
    }
}
