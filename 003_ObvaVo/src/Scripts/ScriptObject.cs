  /*
   * Provides the base objects of a script. ScriptObject holds a name, source line, attributes and
   * a text log, and renders itself as an XML tag. ScriptType adds Init and Clean hooks, and
   * ScriptCommand is a runnable step. Attributes and AttributesFormat drive a format template that
   * XmlTag and XmlTagNoValue build on first use and then reuse. Text and progress reach the
   * BackgroundWorker running the script as ScriptNotificationInfo objects. RunCommands runs nested
   * steps under pause, step and cancellation control, and HardwareCommand frames USB packets as
   * length, merged id byte, data and checksum.
   */
  using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Threading;


namespace ObvaVo.Scripts
{
    /// <summary>
    /// Common state of everything parsed from a script: its name, source line, attributes, value
    /// and log.
    /// </summary>
    public class ScriptObject
    {
        #region Properties
        public string Name { get; set; }
        public string Description { get; set; }
        public int Line { get; set; }
        public Script Script { get; set; }
        protected string AttributesTemplate { get; set; }
        /// <summary>
        /// Optional format suffix per attribute name, inserted right after the placeholder index,
        /// so it must carry its own ':' or ',' prefix; for example ":X2" yields "{0:X2}".
        /// </summary>
        protected Dictionary<string, string> AttributesFormat;
        /// <summary>
        /// Attribute values in the order their names are added; that order fixes the placeholder
        /// indexes in AttributesTemplate.
        /// </summary>
        public Dictionary<string, object> Attributes;
        
        /// <summary>
        /// Log text of this object; nested commands' logs are appended to it by RunCommands.
        /// </summary>
        public StringBuilder _log { get; set; }
        public string Log
        {
            get
            {
                return _log.ToString();
            }
            // Assigning appends rather than replaces, so Log = "x" adds "x" to the existing text.
            set
            {
                _log.Append(value);
            }
        }
        #endregion

        /// <summary>
        /// Reports one notification at 100 percent. For the Log target, the exception's message
        /// (or, when there is none, the formatted template) goes to the log and is sent as the log
        /// text, with an empty output text. For other targets the formatted template is sent as
        /// output text and nothing is logged.
        /// </summary>
        public void LogAndReport(BackgroundWorker worker, EScriptStatus status, ObvaVo.Scripts.EMessageOutput targetOutput, System.Exception e, string template, params object[] param)
        {
            string err = "";
            string msg = "";

            if (targetOutput == EMessageOutput.Log)
            {
                if (e != null && err.Count() == 0)
                {
                    err = string.Format("Error: {0}", e.Message);
                    _log.Append(err);
                }
                else
                {
                    err = string.Format(template, param);
                    _log.Append(err);
                }
            }
            else
            {
                // For a non-log target the exception is still passed in the notification, but its
                // message is not formatted here.
                msg = string.Format(template, param);
            }
            worker.ReportProgress(100, new ScriptNotificationInfo(status, this, msg, err, e));
        }

        #region Properties

        public string ValueVariableName { get; set; }

        public virtual string ValueString { get; set; }

        public object CustomData { get; set; }

        #endregion

        /// <summary>
        /// Renders the object as an element with its attributes and ValueString as content.
        /// </summary>
        public string XmlTag
        {
            get
            {
                // The template is built only while it is empty, so it reflects the attribute names
                // present at the first render.
                if (AttributesTemplate.Count() == 0)
                {
                    int index = 0;
                    foreach (string attrName in Attributes.Keys)
                    {
                        string format = "";
                        if (AttributesFormat.ContainsKey(attrName))
                        {
                            format = AttributesFormat[attrName];
                        }
                        // Example: attributes quietBefore and addrBegin with no formats give the
                        // template quietBefore="{0}" addrBegin="{1}" followed by a space.
                        AttributesTemplate = AttributesTemplate + attrName + "=\"{" + index + format + "}\" ";
                        index++;
                    }
                }

                string ret = "";
                string attributes = "";
                if (Attributes.Count() > 0)
                {
                    // Values fill the placeholders in dictionary order, which matches the key
                    // order the template was built from as long as no keys have been added or
                    // removed since.
                    attributes = string.Format(AttributesTemplate, Attributes.Values.ToArray());
                }
                // With no attributes the tag still has a space after the name, e.g. <Name
                // >value</Name>.
                ret = "<" + Name + " " + attributes + ">" + ValueString + "</" + Name + ">" + Environment.NewLine;
                return ret;
            }
        }

        /// <summary>
        /// Same as XmlTag, but with an empty element body in place of ValueString.
        /// </summary>
        public string XmlTagNoValue
        {
            get
            {
                if (AttributesTemplate.Count() == 0)
                {
                    int index = 0;
                    foreach (string attrName in Attributes.Keys)
                    {
                        string format = "";
                        if (AttributesFormat.ContainsKey(attrName))
                        {
                            format = AttributesFormat[attrName];
                        }
                        AttributesTemplate = AttributesTemplate + attrName + "=\"{" + index + format + "}\" ";
                        index++;
                    }
                }

                string ret = "";
                string attributes = "";
                if (Attributes.Count() > 0)
                {
                    object[] tempAttributes = Attributes.Values.ToArray();
                    attributes = string.Format(AttributesTemplate, tempAttributes);
                }
                ret = "<" + Name + " " + attributes + "></" + Name + ">" + Environment.NewLine;
                return ret;
            }
        }

        public string XmlOpeningTag { get { return "<" + Name + ">"; } }
        public string XmlClosingTag { get { return "</" + Name + ">"; } }
        #region C'Tor
        /// <summary>
        /// Every collection and string starts empty, so XmlTag works before any attribute is set.
        /// </summary>
        public ScriptObject(Script script, string name, int line, string description)
        {
            this.Script = script;
            _log = new StringBuilder();
            this.Line = line;
            this.Name = name;
            this.Description = description;
            Attributes = new Dictionary<string,object>();
            AttributesFormat = new Dictionary<string, string>();
            AttributesTemplate = "";
            ValueVariableName = "";
        }
        #endregion
    }

    /// <summary>
    /// Declared script type that is set up by Init and torn down by Clean, each receiving the
    /// worker running the script.
    /// </summary>
    public abstract class ScriptType : ScriptObject
    {
        #region const
        public const string AttributeName = "name";
        public const string CrLf = "\r\n";
        #endregion

        #region Properties

        public string VariableName { get; set; }

        #endregion

        public abstract void Init(BackgroundWorker worker);
        public abstract void Clean(BackgroundWorker worker);

        public ScriptType(Script script, string name, int line, string description)
            : base(script, name, line, description)
        {
        }
    }

    /// <summary>
    /// Script type holding a serial address frame: the quiet times around the address and its begin
    /// and end markers, all stored in Attributes.
    /// </summary>
    public class SerialScriptVoyagerAddressFormat : ScriptType
    {
        #region Constants
        public const string TypeName = "SetAddressFormat";
        public const string AttributeQuietBefore = "quietBefore";
        public const string AttributeAddrBegin = "addrBegin";
        public const string AttributeAddrEnd = "addrEnd";
        public const string AttributeQuietAfter = "quietAfter";
        public const string XmlTemplateFormat = "<SetAddressFormat name=\"$addrFormat\" quietBefore=\"{0}\" addrBegin=\"{1}\" addrEnd=\"{2}\" quietAfter=\"{3}\" />";
        #endregion

        #region Properties

        /// <summary>
        /// Typed views over Attributes; the getters cast, so each entry must hold a value of that
        /// exact type.
        /// </summary>
        public int QuietBefore { get { return (int)Attributes[AttributeQuietBefore]; } set { Attributes[AttributeQuietBefore] = value; } }

        public string AddrBegin { get { return (string)Attributes[AttributeAddrBegin]; } set { Attributes[AttributeAddrBegin] = value; } }

        public string AddrEnd { get { return (string)Attributes[AttributeAddrEnd]; } set { Attributes[AttributeAddrEnd] = value; } }

        public int QuietAfter { get { return (int)Attributes[AttributeQuietAfter]; } set { Attributes[AttributeQuietAfter] = value; } }

        #endregion

        #region Fabric

        /// <summary>
        /// Builds the type from an XML element; a missing or empty name attribute raises
        /// CommandException with the current line.
        /// </summary>
        public static SerialScriptVoyagerAddressFormat CreateType(XPathNavigator nav, ref int line, Script script)
        {
            string newName = nav.GetAttribute(AttributeName, "");
            if (newName == string.Empty)
            {
                throw new CommandException(TypeName, line, AttributeName, "<empty>");
            }

            // script.GetAttributeValue converts the raw attribute text for int, and the result is
            // unboxed to int here.
            int quietBefore = (int)script.GetAttributeValue(line, TypeName, AttributeQuietBefore, nav.GetAttribute(AttributeQuietBefore, ""), "d#", typeof(int), null);
            // Address markers are taken as raw text; an absent attribute yields an empty string
            // from XPathNavigator.GetAttribute.
            string begin = nav.GetAttribute(AttributeAddrBegin, "");
            string end = nav.GetAttribute(AttributeAddrEnd, "");
            int quietAfter = (int)script.GetAttributeValue(line, TypeName, AttributeQuietAfter, nav.GetAttribute(AttributeQuietAfter, ""), "d#", typeof(int), null);
            SerialScriptVoyagerAddressFormat ret = new SerialScriptVoyagerAddressFormat(line, script)
            {
                VariableName = newName,
                QuietBefore = quietBefore,
                AddrBegin = begin,
                AddrEnd = end,
                QuietAfter = quietAfter
            };
            return ret;
        }

        #endregion

        #region Overriden methods

        public override void Init(BackgroundWorker worker) { return; }
        public override void Clean(BackgroundWorker worker) { return; }

        #endregion

        #region C'Tor
        /// <summary>
        /// Only Fabric accessible
        /// </summary>
        /// <param name="script"></param>
        protected SerialScriptVoyagerAddressFormat(int line, Script script)
            : base(script, "SetAddressFormat", line, "Set Address Serial Format")
        {
            // Replaces the dictionary from the base constructor; these four keys fix the XmlTag
            // attribute order. CreateType overwrites all four values.
            Attributes = new Dictionary<string, object> {
                { AttributeQuietBefore, 2000 },
                { AttributeAddrBegin, "@" },
                { AttributeAddrEnd, "@" },
                { AttributeQuietAfter, 2000 }
            };
        }
        #endregion
    }

    /// <summary>
    /// A script step that runs: the commands of a function, loop or condition, and the hardware
    /// and serial commands.
    /// </summary>
    public abstract class ScriptCommand : ScriptObject
    {
        #region Properties

        /// <summary>
        /// Outcome of the last Run, set by the concrete command.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Set when a Break was met in the commands run, so the enclosing loop stops.
        /// </summary>
        public bool BreakPending { get; set; }

        public bool TimeOut { get; set; }

        public bool Suspend { get; set; }

        public int RetryCount { get; set; }

        /// <summary>
        /// Used by ReportProgress, so it must be assigned before that method is called.
        /// </summary>
        public BackgroundWorker Worker { get; set; }

        #endregion

        #region C'Tor
        protected ScriptCommand(Script script, string name, int line, string description)
            : base(script, name, line, description)
        {
        }
        #endregion

        /// <summary>
        /// Executes this step, reporting through the given worker.
        /// </summary>
        public abstract void Run(BackgroundWorker worker);

        /// <summary>
        /// Runs the commands in order, holding while the script is paused (one command a step),
        /// and stops at a Break or on cancellation. Each command's log is added to this one.
        /// </summary>
        public void RunCommands(List<ScriptCommand> commands, BackgroundWorker worker)
        {
            foreach (ScriptCommand command in commands)
            {
                // While paused, the loop polls every 50 ms; setting Step lets exactly one command
                // through, and cancellation also ends the wait.
                while (Script.Pause && !Script.Step && !worker.CancellationPending)
                {
                    Thread.Sleep(50);
                }
                // Step is consumed here, so the next command waits again while the script stays
                // paused.
                Script.Step = false;
                if (worker.CancellationPending)
                {
                    LogAndReport(worker, EScriptStatus.Cancelling, EMessageOutput.Log, null, "Script cancelled");
                    return;
                }

                command.Run(worker);
                // The child's log is appended after it runs, so this command's log lists its
                // children in run order.
                _log.Append(command.Log);

                // A Break, or an If whose branch met one, ends these commands; a loop keeps its own.
                if (command is ScriptBreakCommand || (command is ScriptIfCommand && command.BreakPending))
                {
                    BreakPending = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Logs one step of the command and reports it with the given percentage.
        /// </summary>
        public void ReportProgress(int percent, string format, params object[] args)
        {
            // Unlike LogAndReport, the percent is the caller's, and the text is sent as the log
            // message with a null output message.
            string message = string.Format(format, args);
            _log.AppendLine(message);
            Worker.ReportProgress(percent, new ScriptNotificationInfo(EScriptStatus.InProgress, this, null, message, null));
        }
    }

    /// <summary>
    /// A script command sent to a hardware component of a product over USB. The packet is
    /// [length][command id | interface][command data...][checksum].
    /// </summary>
    public abstract class HardwareCommand : ScriptCommand
    {
        #region Properties

        /// <summary>
        /// Product whose USB link carries the packet.
        /// </summary>
        public LandeNex Product { get; set; }

        public HardwareComponent HardwareComponent { get; set; }

        public ECommandId CommandId { get; set; }

        public List<byte> DataOut { get; set; }

        public List<byte> DataIn { get; set; }

        /// <summary>
        /// Read timeout in ms of the USB exchange.
        /// </summary>
        public int WaitOverride { get; set; }

        #endregion

        #region C'Tor
        protected HardwareCommand(string name, int line, string description, LandeNex product, HardwareComponent hardwareComponent, ECommandId commandId, Script script)
            : base(script, name, line, description)
        {
            Product = product;
            HardwareComponent = hardwareComponent;
            CommandId = commandId;
            DataOut = new List<byte>();
            DataIn = new List<byte>();
            WaitOverride = 1000;
        }
        #endregion

        /// <summary>
        /// Starts DataOut with the header; the command adds its data, then calls PreparePacket.
        /// </summary>
        public virtual bool Pack()
        {
            // Without a component there is no interface to address, so packing fails and DataOut
            // is left untouched.
            if (HardwareComponent == null)
            {
                return false;
            }
            DataOut = new List<byte>();
            // Placeholder for the length byte; PreparePacket overwrites it once the data is in.
            DataOut.Add(0);
            DataOut.Add(ConversionHelper.MergeBytes((byte)CommandId, HardwareComponent.ComponentInterface));
            return true;
        }

        /// <summary>
        /// Checks the length and the checksum of the reply in DataIn.
        /// </summary>
        public virtual bool Unpack()
        {
            // A reply needs at least length, id and checksum, and its length byte must fit in the
            // buffer.
            if (DataIn == null || DataIn.Count < 3 || DataIn[0] < 3 || DataIn[0] > DataIn.Count)
            {
                _log.AppendFormatLine("Invalid reply length");
                return false;
            }
            // The checksum is the last byte inside the stated length, so padding after it is
            // ignored.
            byte received = DataIn[DataIn[0] - 1];
            byte calculated = Checksum.ValidateChecksum(DataIn, DataIn[0]);
            if (received != calculated)
            {
                _log.AppendFormatLine("Invalid Checksum. Received: {0} Calculated: {1}", received, calculated);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the length in front and the checksum at the end of DataOut.
        /// </summary>
        public void PreparePacket()
        {
            // The +1 counts the checksum about to be added; for example, 2 header bytes plus 3
            // data bytes give length 6 and a 6-byte packet.
            DataOut[0] = (byte)(DataOut.Count + 1);
            DataOut.Add(Checksum.CalculateChecksum(DataOut));
        }

        /// <summary>
        /// 0x00 is a success; any other code is logged as an error.
        /// </summary>
        public bool ValidateErrorByte(byte error)
        {
            if (error == 0x00)
            {
                return true;
            }
            _log.AppendFormatLine("Error: the device returned the error code 0x{0}", error.ToString("X2"));
            return false;
        }
    }

    /// <summary>
    /// What a running script reports: its state, the item running, text for the output and the log.
    /// </summary>
    public class ScriptNotificationInfo
    {
        public EScriptStatus Status { get; set; }
        public ScriptObject CurrentObject { get; set; }
        public string OutputMessage { get; set; }
        public string LogMessage { get; set; }
        public Exception Error { get; set; }

        public Script Script
        {
            // Derived from the current object, so a notification without one has no script.
            get { return CurrentObject == null ? null : CurrentObject.Script; }
        }

        public ScriptNotificationInfo(EScriptStatus status, ScriptObject currentObject, string outputMessage, string logMessage, Exception error)
        {
            Status = status;
            CurrentObject = currentObject;
            OutputMessage = outputMessage;
            LogMessage = logMessage;
            Error = error;
        }
    }
}
