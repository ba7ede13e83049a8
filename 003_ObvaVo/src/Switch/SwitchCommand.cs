  /*
   * Base class for text commands sent to a serial switch and for checking their replies. The text
   * to send is OutputText, the command name followed by a carriage return. Once InputText and the
   * send and receive times are filled in, ProcessCommandAnswer writes a HistoryEntry, maps ERxx>
   * codes to Success and Exception, lets the subclass parse the reply, raises CommandCompleted and
   * marks the message answered. SimulateCommand follows the same path against a VirtualSwitch,
   * with Simulate in place of parsing, and RetrieveSync blocks on CommandCompleted.
   */
  using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace ObvaVo.Switch
{
    public abstract class SwitchCommand
    {
        public const string End_r = "\r";
        /// <summary>
        /// Reply endings and the error markers that AnalyseError looks for in InputText.
        /// </summary>
        public const string End_ok_r = "OK>\r";
        public const string End_r_ok_r = "\rOK>\r";
        public const string SerialCommandError00 = "ER00>";
        public const string SerialCommandError01 = "ER01>";
        public const string SerialCommandError02 = "ER02>";
        public const string SerialCommandError03 = "ER03>";
        public const string SerialCommandError04 = "ER04>";
        public const string SerialCommandError05 = "ER05>";

        public enum EMode
        {
            Get,
            Set
        }

        public ManualResetEvent Done;

        public abstract bool IsSupportedByFirmware { get; }
        
        #region Properties

        public string CommandName { get; protected set; }

        public string CommandDescription { get; protected set; }

        /// <summary>
        /// Creates a fresh command, whatever command held on entry, and sends it through the
        /// manager. It waits up to timeOut ms for CommandCompleted.
        /// </summary>
        public static bool RetrieveSync<CommandType>(SwitchCommandsManager manager, ref CommandType command, int timeOut = 5000) where CommandType : SwitchCommand, new()
        {
            command = new CommandType();
            AutoResetEvent infoObtained = new AutoResetEvent(false);
            
            command.CommandTimeOut = timeOut;
            // The event is raised from ProcessCommandAnswer or SimulateCommand, which releases the
            // wait below.
            command.CommandCompleted += new CommandProcessedDelegate(() =>
            {
                infoObtained.Set();
            });
            
            manager.SendCommand(command);

            // Waits up to timeOut ms; timeOut also sets CommandTimeOut on the command.
            if (!infoObtained.WaitOne(timeOut))
            {
                // On timeout the caller gets null, so it must check the return value before using
                // command.
                command = default(CommandType);
                return false;
            }

            // A completed command may still have failed; Success carries that outcome.
            return command.Success;
        }

        public string OutputText { get; set; }

        public string InputText { get; set; }

        /// <summary>
        /// Makes the control characters visible; for example "%DG1\r" becomes "%DG1&lt;r&gt;".
        /// </summary>
        public string OutputTextShort
        {
            get
            {
                string ret;
                ret = OutputText.Replace(End_r, "<r>");
                ret = ret.Replace("\n", "<n>");
                return ret;
            }
        }

        public string InputTextShort
        {
            get
            {
                string ret;
                ret = InputText.Replace(End_r, "<r>");
                ret = ret.Replace("\n", "<n>");
                return ret;
            }
        }

        public bool Success { get; protected set; }

        protected bool MessageProcessed { get; set; }

        public string XmlLog { get { return xmlLog.ToString(); } }

        protected StringBuilder xmlLog = new StringBuilder();

        #endregion

        #region Events & Delegates

        public delegate void CommandProcessedDelegate();

        public event CommandProcessedDelegate CommandCompleted;

        #endregion

        /// <summary>
        /// Default 10000 ms; RetrieveSync replaces it with its own timeout.
        /// </summary>
        public int CommandTimeOut = 10000;

        public EMonitoringStatus Status { get; protected set; }

        public string HistoryEntry { get; set; }

        public DateTime TimeSend { get; set; }

        public DateTime TimeReceived { get; set; }

        public System.Exception Exception { get; protected set; }

        public bool WaitForResult { get; set; }

        #region C'Tor

        public SwitchCommand(string commandName, string commandDescription, bool waitForResult = true)
        {
            CommandName = commandName;
            CommandDescription = commandDescription;
            WaitForResult = waitForResult;
            // Every command is sent as its name ended by a carriage return, e.g. "%RE\r".
            OutputText = CommandName + End_r;
            InputText = "";
            Status = EMonitoringStatus.Green;
        }

        #endregion

        public bool IsMessageAnswered()
        {
            return MessageProcessed;
        }

        protected virtual void ProcessSpecificCommandAnswer()
        {

        }

        public virtual void Simulate(VirtualSwitch matrix)
        {

        }

        /// <summary>
        /// True once "&gt;\r" appears, which ends an "OK&gt;\r" prompt, and an "ERxx&gt;" reply
        /// only when a carriage return follows it.
        /// </summary>
        public static bool IsMessageComplete(string messageFragment)
        {
            return messageFragment.Contains(">\r");
        }

        /// <summary>
        /// Simulation path: no reply text is checked, so Success is whatever the Simulate override
        /// sets, and stays false with the base Simulate.
        /// </summary>
        public void SimulateCommand(VirtualSwitch matrix)
        {
            try
            {
                HistoryEntry
                    = string.Format("[{0}] {1} ({2}){5}Send/Received {3} / {4}{5}",
                                    DateTime.Now.ToString(),
                                    CommandDescription,
                                    CommandName,
                                    TimeSend.ToLongTimeString(),
                                    TimeReceived.ToLongTimeString(),
                                    Environment.NewLine
                                    );
            }
            catch (Exception e)
            {
                HistoryEntry = e.Message;
            }

            Simulate(matrix);

            // CommandCompleted is raised before MessageProcessed is set, so inside a handler
            // IsMessageAnswered still returns false.
            if (CommandCompleted != null)
                CommandCompleted();

            MessageProcessed = true;
        }

        public void ProcessCommandAnswer()
        {
            // CR and LF are shown as <CR> and <LF> so the history entry stays readable on its own
            // lines.
            string outputText = this.OutputText.Replace(End_r, "<CR>");
            outputText = outputText.Replace("\n", "<LF>");
            string inputText = this.InputText.Replace(End_r, "<CR>");
            inputText = inputText.Replace("\n", "<LF>");

            try
            {
                HistoryEntry
                    = string.Format("[{0}] {1} ({2}){7}Send/Received {3} / {4}{7}Data send: {5}{7}Data received: {6}{7}",
                                    DateTime.Now.ToString(),
                                    CommandDescription,
                                    CommandName,
                                    TimeSend.ToLongTimeString(),
                                    TimeReceived.ToLongTimeString(),
                                    outputText,
                                    inputText,
                                    Environment.NewLine
                                    );
            }
            catch (Exception e)
            {
                HistoryEntry = e.Message;
            }

            // An empty reply fails at once and skips error analysis and parsing.
            if (InputText.Count() == 0)
            {
                Exception = new SwitchCommandException("Input Text is empty");
                Success = false;
                MessageProcessed = true;
                return;
            }

            // Sets Success and Exception from any ERxx> marker in the reply.
            AnalyseError();
            
            if (Success)
            {
                Success = false; // Assume the worst and let the command eventually reset to "true"
                // An exception thrown by the subclass parser leaves this method before
                // CommandCompleted is raised and before MessageProcessed is set.
                ProcessSpecificCommandAnswer();
            }

            if (CommandCompleted != null)
                CommandCompleted();

            MessageProcessed = true;
        }

        protected void AnalyseError()
        {
            // Starts as success; the first error marker found, checked from ER00 to ER04, sets the
            // failure and its message.
            Success = true;
            if (InputText.Contains(SerialCommandError00))
            {
                Success = false;
                Exception = new SwitchCommandException("Error: Invalid User");
                return;
            }

            if (InputText.Contains(SerialCommandError01))
            {
                Success = false;
                Exception = new SwitchCommandException("Error: Invalid Command");
                return;
            }

            if (InputText.Contains(SerialCommandError02))
            {
                Success = false;
                Exception = new SwitchCommandException("Error: Command failed. (Invalid parameter?)");
                return;
            }

            if (InputText.Contains(SerialCommandError03))
            {
                Success = false;
                Exception = new SwitchCommandException("Error: Specified input-port number is not configured as input");
                return;
            }

            if (InputText.Contains(SerialCommandError04))
            {
                Success = false;
                Exception = new SwitchCommandException("Error: Specified output-port number is not configured as output");
                return;
            }

            return;
        }
    }
}
