/*
 * Compiles XML script files into named functions of command objects and runs them one at a time on
 * a single shared BackgroundWorker, which also carries progress and log messages back to the view
 * model. Static state links the steps: Load compiles a file and stores it in LoadedScripts under
 * the caller's name, Call picks a start function and enqueues the script, and RunScript either
 * compiles a file or wraps inline commands, then enqueues directly. The worker loop dequeues each
 * script and runs it, initialising and cleaning its port-like variables around the start function
 * and writing a log file. Commands read their attributes through GetAttributeValue and
 * EvaluateVariableExpression, which resolve $variables, array items, number prefixes and integer
 * arithmetic against the script's Variables dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.Scripts
{
    /// <summary>
    /// Each instance holds one compiled script and its variables; the static members hold the
    /// registry, the run queue and the worker that every script shares.
    /// </summary>
    public class Script
    {
        /// <summary>
        /// XML prolog and opening root element. Together with EndScript they wrap a body of
        /// commands into the shape Compile requires, a root element named by ScriptCommand.
        /// </summary>
        public static readonly string BeginScript = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + Environment.NewLine +
                                    "<Script>" + Environment.NewLine;

        public static readonly string EndScript = "</Script>";
        /// <summary>
        /// Compile rejects any document whose root element has a different name.
        /// </summary>
        public const string ScriptCommand = "Script";
        /// <summary>
        /// Element name for a plain variable declaration; AddVariable stores these under a name
        /// that starts with '$'.
        /// </summary>
        public const string VariableCommand = "Variable";
        /// <summary>
        /// Run writes here only when ScriptFileName is empty, as for scripts built from an inline
        /// command list.
        /// </summary>
        public static readonly string DefaultLogFile = Constants.ScriptPath + @"ValvalinScript.txt";

        /// <summary>
        /// Maps function names to compiled functions. Compile stores the first command block under
        /// StartFunction, each &lt;Function&gt; element adds its own entry, and Call with several
        /// names adds a combined entry.
        /// </summary>
        public Dictionary<string, ScriptFunction> Functions = new Dictionary<string, ScriptFunction>();
        /// <summary>
        /// Registry of compiled scripts, keyed by the name given to Load or RunScript rather than
        /// by file path; the static variable and control helpers look scripts up here.
        /// </summary>
        private static Dictionary<string, Script> LoadedScripts = new Dictionary<string, Script>();
        /// <summary>
        /// Run queue drained by backgroundWorker_DoWork; enqueue and dequeue both lock on it
        /// because callers and the worker thread reach it from different threads.
        /// </summary>
        private static Queue<Script> Scripts = new Queue<Script>();

        /// <summary>
        /// Variable names mapped to strings, ints, ScriptArray instances and port or format
        /// objects. _RunScript replaces this dictionary with the caller's own, so the caller sees
        /// every change the script makes.
        /// </summary>
        private Dictionary<string, object> Variables = new Dictionary<string, object>();

        /// <summary>
        /// Invoked from backgroundWorker_ProgressChanged, so it runs on the synchronisation context
        /// the worker captured when it was started, not on the worker thread.
        /// </summary>
        public Action<object, ScriptNotificationInfo> ScriptNotifications;
        /// <summary>
        /// One worker serves all scripts, so queued scripts run strictly one after another.
        /// </summary>
        private static BackgroundWorker Worker;
        /// <summary>
        /// Script file lines with spaces and tabs removed. Compile fills it and FindLine searches
        /// it to estimate line numbers.
        /// </summary>
        private string[] FileContent;
        /// <summary>
        /// Static, and set only by the first constructor call that finds it null; view models
        /// passed to later Load or RunScript calls are ignored.
        /// </summary>
        static public ValvalinViewModel Mvm { get; set; }
        public string ScriptFileName { get; set; }
        public string LogFileName { get; set; }
        /// <summary>
        /// Key into Functions for the entry point. Both constructors set it to main, and Call
        /// overwrites it.
        /// </summary>
        public string StartFunction { get; set; }
        /// <summary>
        /// Set by Run around the start function; the difference between the two goes into the log
        /// file.
        /// </summary>
        public DateTime startTime { get; set; }
        public DateTime endTime { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Toggled by script name through PauseScript and UnpauseScript.
        /// </summary>
        public bool Pause { get; set; }

        /// <summary>
        /// Set by script name through StepScript.
        /// </summary>
        public bool Step { get; set; }

        /// <summary>
        /// False whenever no function was compiled under StartFunction, for example after a failed
        /// Compile; otherwise the start function's own result decides.
        /// </summary>
        public bool Success 
        {
            get
            {
                if (!Functions.ContainsKey(StartFunction))
                    return false;
                return Functions[StartFunction].Success;
            }
        }

        public List<int> VariablesAsInt
        {
            get
            {
                // Entries are gathered in dictionary enumeration order. Strings, arrays and port
                // objects are skipped, even a string that holds digits.
                var ints = new List<int>();
                foreach (var v in Variables.Values)
                {
                    // Byte, short and int values are all converted to int.
                    if (v is byte || v is short || v is int)
                        ints.Add(Convert.ToInt32(v));
                }
                return ints;
            }
        }

        public List<byte> VariablesAsBytes
        {
            get
            {
                // Only values boxed as byte qualify, so an int 5 or a string "05" is not included.
                var ints = new List<byte>();
                foreach (var v in Variables.Values)
                {
                    if (v is byte)
                        ints.Add((byte) v);
                }
                return ints;
            }
        }

        /// <summary>
        /// Hands out the live dictionary, so a caller that changes it changes the script's
        /// variables.
        /// </summary>
        public Dictionary<string, object > GetVariables()
        {
            return Variables;
        }

        /// <summary>
        /// Static form for callers that know only the script name; an unknown name throws
        /// ScriptException.
        /// </summary>
        public static string GetVariableArrayItem(string scriptName, string varArrayName, int index)
        {
            if (!LoadedScripts.ContainsKey(scriptName))
                throw new ScriptException(string.Format("Unknown script: {0}", scriptName));

            var script = LoadedScripts[scriptName];
            return script.GetVariableArrayItem(varArrayName, index);
        }

        /// <summary>
        /// A variable that is not an array yields its ToString whatever the index. For an array, an
        /// index past the end returns the text "error" instead of throwing, unlike
        /// SetVariableArrayItem and the $x[i] form in EvaluateVariableExpression.
        /// </summary>
        public string GetVariableArrayItem(string varArrayName, int index)
        {
            if (!Variables.ContainsKey(varArrayName))
                throw new ScriptException(string.Format("Invalid variable: {0}", varArrayName));

            if (!(Variables[varArrayName] is ScriptArray))
                return Variables[varArrayName].ToString();

            var array = (ScriptArray) Variables[varArrayName];
            if (array.ArrayElements.Count() <= index)
                return "error";
            return array.ArrayElements[index];
        }

        /// <summary>
        /// Overwrites one element in place. The variable must already exist, be a ScriptArray and
        /// have an element at the index; otherwise a ScriptException is thrown.
        /// </summary>
        public void SetVariableArrayItem(string varArrayName, int index, string value)
        {
            if (!Variables.ContainsKey(varArrayName))
                throw new ScriptException(string.Format("Array '{0}' not found.", varArrayName));

            if (!(Variables[varArrayName] is ScriptArray))
                throw new ScriptException(string.Format("The variable {0} is not an array and can't be indexed", varArrayName));

            var array = (ScriptArray) Variables[varArrayName];
            if (index >= array.ArrayElements.Count())
                throw new ScriptException(string.Format("Invalid index {0} for the array {1}", index, varArrayName));

            array.ArrayElements[index] = value;
        }

        /// <summary>
        /// Returns the live variable dictionary of a registered script.
        /// </summary>
        public static Dictionary<string, object> GetVariables(string scriptName)
        {
            if (!LoadedScripts.ContainsKey(scriptName))
                throw new ScriptException(string.Format("Unknown script: {0}", scriptName));

            var script = LoadedScripts[scriptName];
            return script.Variables;
        }

        public static object GetVariable(string scriptName, string varName)
        {
            if (!LoadedScripts.ContainsKey(scriptName))
                throw new ScriptException(string.Format("Unknown script: {0}", scriptName));

            var script = LoadedScripts[scriptName];
            return script.GetVariable(varName);
        }

        public object GetVariable(string varName)
        {
            if (!Variables.ContainsKey(varName))
                throw new ScriptException(string.Format("Invalid variable: {0}", varName));

            return Variables[varName];
        }

        /// <summary>
        /// Forwards to the instance SetVariable of the registered script, including the extra
        /// delimiters used when a string is split into an array.
        /// </summary>
        public static void SetVariable(string scriptName, string varName, object value, string[] tokensDelimitters = null)
        {
            if (!LoadedScripts.ContainsKey(scriptName))
                throw new ScriptException(string.Format("Unknown script: {0}", scriptName));

            var script = LoadedScripts[scriptName];
            script.SetVariable(varName, value, tokensDelimitters);
        }

        /// <summary>
        /// The first value wins: a name that already exists is left unchanged.
        /// </summary>
        public void AddVariable(string varName, object value)
        {
            if (!Variables.ContainsKey(varName))
                Variables[varName] = value;
        }

        /// <summary>
        /// New names are stored as given, and existing non-array variables are replaced. An
        /// existing array is handled by value type: null empties it in place, another ScriptArray
        /// hands over its element list, a string is split into a fresh array, and any other value
        /// turns the variable into that value's string.
        /// </summary>
        public void SetVariable(string varName, object value, string[] tokensDelimitters = null)
        {
            if (!Variables.ContainsKey(varName))
                Variables[varName] = value;
            else
            {
                if (Variables[varName] is ScriptArray)
                {
                    if (value == null)
                        ((ScriptArray) Variables[varName]).ArrayElements.Clear();
                    else if (value is ScriptArray)
                    {
                        ((ScriptArray) Variables[varName]).ArrayElements = ((ScriptArray) value).ArrayElements;
                    }
                    else if (value is string)
                    {
                        // Caller delimiters come first, then comma and line breaks. Empty pieces
                        // are dropped, so doubled separators leave no blank elements.
                        var delimList = new List<string>();
                        if (tokensDelimitters != null)
                            delimList.AddRange(tokensDelimitters);
                        delimList.AddRange(new[] { "," , "\r" , "\n" , "\r\n" });
                        var elements = ((string) value).Split(delimList.ToArray(), StringSplitOptions.RemoveEmptyEntries);
                        var array = new ScriptArray(this, 0);
                        array.VariableName = varName;
                        foreach (var element in elements)
                        {
                            int v = 0;
                            // Decimal tokens of up to eight characters get a d# prefix so later
                            // evaluation reads them as decimal; other tokens stay bare and are
                            // read as hex. Example: "12,AB" followed by a line break and "OK>"
                            // gives d#12, AB and OK>, which evaluate to 12, 0xAB and the text OK>.
                            // A nine-digit token stays bare.
                            if (element.Count() <= 8 && int.TryParse(element, out v))
                            {
                                array.ArrayElements.Add("d#" + element);
                            }
                            else
                                array.ArrayElements.Add(element);
                        }

                        // The flags are set from the raw text, so an OK> or ER> anywhere in the
                        // string sets them, even inside a longer element.
                        if (((string) value).Contains("OK>"))
                            array.HasOK = true;
                        if (((string) value).Contains("ER>"))
                            array.HasER = true;

                        // Replaces the array object itself, so the previous ScriptArray instance
                        // is no longer the one stored under this name.
                        Variables[varName] = array;
                    }
                    else
                        Variables[varName] = value.ToString();
                }
                else
                    Variables[varName] = value;
            }
        }

        #region Public

        /// <summary>
        /// These control helpers only set flags on the registered script; unknown names throw
        /// ScriptException.
        /// </summary>
        public static void PauseScript(string scriptName)
        {
            if (!LoadedScripts.ContainsKey(scriptName))
                throw new ScriptException(string.Format("Unknown script: {0}", scriptName));

            var script = LoadedScripts[scriptName];
            script.Pause = true;
        }

        public static bool IsPaused(string scriptName)
        {
            if (!LoadedScripts.ContainsKey(scriptName))
                throw new ScriptException(string.Format("Unknown script: {0}", scriptName));

            var script = LoadedScripts[scriptName];
            return script.Pause;
        }

        public static void UnpauseScript(string scriptName)
        {
            if (!LoadedScripts.ContainsKey(scriptName))
                throw new ScriptException(string.Format("Unknown script: {0}", scriptName));

            var script = LoadedScripts[scriptName];
            script.Pause = false;
        }

        public static void StepScript(string scriptName)
        {
            if (!LoadedScripts.ContainsKey(scriptName))
                throw new ScriptException(string.Format("Unknown script: {0}", scriptName));

            var script = LoadedScripts[scriptName];
            script.Step = true;
        }

        /// <summary>
        /// An empty name is refused here because _RunScript treats an empty name as the
        /// inline-command case.
        /// </summary>
        public static void RunScript(ValvalinViewModel mvm, string scriptName, Dictionary<string, object> variables, Action<object, ScriptNotificationInfo> scriptNotifications)
        {
            if (scriptName.Count() == 0)
                throw new ScriptException("No script name given");

            _RunScript(mvm, scriptName, new List<ScriptCommand>(), variables, scriptNotifications);
        }

        /// <summary>
        /// An empty list is refused because _RunScript compiles from a file only when the command
        /// list is empty.
        /// </summary>
        public static void RunScript(ValvalinViewModel mvm, List<ScriptCommand> entries, Dictionary<string, object> variables, Action<object, ScriptNotificationInfo> scriptNotifications)
        {
            if (entries.Count == 0)
                throw new ScriptException("No commands in script");

            _RunScript(mvm, "", entries, variables, scriptNotifications);
        }

        /// <summary>
        /// Runs a file script with a fresh, empty variable dictionary.
        /// </summary>
        public static void RunScript(ValvalinViewModel mvm, string scriptName, Action<object, ScriptNotificationInfo> scriptNotifications)
        {
            _RunScript(mvm, scriptName, new List<ScriptCommand>(), new Dictionary<string, object>(), scriptNotifications);
        }

        public static void RunScript(ValvalinViewModel mvm, List<ScriptCommand> commands, Action<object, ScriptNotificationInfo> scriptNotifications)
        {
            _RunScript(mvm, "", commands, new Dictionary<string, object>(), scriptNotifications);
        }

        /// <summary>
        /// Makes sure the worker is running, then compiles the named script once and registers it.
        /// A name already in LoadedScripts returns at once, so a changed file is read again only
        /// after Unload. Nothing is queued here; Call does that.
        /// </summary>
        public static void Load(ValvalinViewModel mvm, string scriptName)
        {
            // Creating the worker also starts it, so the IsBusy check below only restarts a worker
            // whose loop has ended, as after Cancel.
            if (Worker == null)
            {
                // Create a background worker thread that ReportsProgress &
                // SupportsCancellation
                // Hook up the DoWork and ProgressChanged events
                Worker = new BackgroundWorker();
                Worker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                Worker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
                Worker.WorkerSupportsCancellation = true;
                Worker.WorkerReportsProgress = true;
                Worker.RunWorkerAsync();
            }
            if (!Worker.IsBusy)
            {
                Worker.RunWorkerAsync();
            }

            var scriptFound = false;
            lock (LoadedScripts)
            {
                if (LoadedScripts.ContainsKey(scriptName))
                {
                    scriptFound = true;
                }
            }
            if (scriptFound)
                return;

            Script script = null;
            if (scriptName.Count() > 0)
            {
                // A name containing .xml is used as a path as given; any other name is looked up
                // as ScriptPath + name + .xml.
                if (scriptName.Contains(".xml"))
                    script = new Script(mvm, scriptName);
                else
                    script = new Script(mvm, Constants.ScriptPath + scriptName + ".xml");
            }
            var goodScript = true;
            // Only ScriptException is caught. On that exception the script is not registered, and
            // the error goes to the script's callback if one is set.
            try
            {
                script.Compile();
            }
            catch (ScriptException e)
            {
                goodScript = false;
                if (script.ScriptNotifications != null)
                    script.ScriptNotifications(script, new ScriptNotificationInfo(EScriptStatus.Error, null, "", e.Message, e));
            }

            if (goodScript)
            {
                lock (LoadedScripts)
                {
                    LoadedScripts[scriptName] = script;
                }
            }
        }

        /// <summary>
        /// Removes the script from the registry only; an entry already in the queue still runs.
        /// </summary>
        public static void Unload(string scriptName)
        {
            lock (LoadedScripts)
            {
                if (LoadedScripts.ContainsKey(scriptName))
                {
                    LoadedScripts.Remove(scriptName);
                }
            }
        }

        /// <summary>
        /// Points the registered Script at the requested function and callback, then queues it. The
        /// queue holds the Script object itself, so if Call runs again before the worker reaches
        /// it, every queued entry runs with the latest StartFunction.
        /// </summary>
        public static void Call(string scriptName, string functionName, Action<object, ScriptNotificationInfo> scriptNotif)
        {
            Script script = null;
            lock (LoadedScripts)
            {
                if (!LoadedScripts.ContainsKey(scriptName))
                    throw new ScriptException("Script not found");

                script = LoadedScripts[scriptName];
            }

            if (!script.Functions.ContainsKey(functionName))
                throw new ScriptException("Script function not found");

            script.StartFunction = functionName;
            script.ScriptNotifications = scriptNotif;

            lock (Scripts)

            {
                Scripts.Enqueue(script);
            }
        }

        /// <summary>
        /// Builds a function that calls each named function in order and caches it under the
        /// concatenated names; for example, init and read become initread, and later calls with the
        /// same list reuse it. If any name is missing, nothing is added and a ScriptException names
        /// it.
        /// </summary>
        public static void Call(string scriptName, string[] functionNames, Action<object, ScriptNotificationInfo> scriptNotif)
        {
            Script script = null;
            lock (LoadedScripts)
            {
                if (!LoadedScripts.ContainsKey(scriptName))
                    throw new ScriptException("Script not found");

                script = LoadedScripts[scriptName];
            }

            var function = new ScriptFunction(0, script);
            var functionName = "";
            foreach (var tfn in functionNames)
                functionName += tfn;
            // If a function with the concatenated name already exists, it is used as it stands,
            // even one declared in the file.
            if (!script.Functions.ContainsKey(functionName))
            {
                foreach (var fn in functionNames)
                {
                    if (!script.Functions.ContainsKey(fn))
                        throw new ScriptException(string.Format("Function {0} not found in script {1}", fn, scriptName));
                }

                foreach (var fn in functionNames)
                {
                    var call = new ScriptCallCommand(0, script);
                    call.FunctionName = fn;
                    function.Commands.Add(call);
                }

                script.Functions[functionName] = function;
            }

            Call(scriptName, functionName, scriptNotif);
        }


        /// <summary>
        /// Shared body of the RunScript overloads. A non-empty name means a file script; an empty
        /// name wraps the given commands into a main function of a new Script.
        /// </summary>
        private static void _RunScript(ValvalinViewModel mvm, string scriptName, List<ScriptCommand> commands, Dictionary<string, object> variables,
                                       Action<object, ScriptNotificationInfo> scriptNotifications)
        {
            if (Worker == null)
            {
                // Create a background worker thread that ReportsProgress &
                // SupportsCancellation
                // Hook up the DoWork and ProgressChanged events
                Worker = new BackgroundWorker();
                Worker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                Worker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
                Worker.WorkerSupportsCancellation = true;
                Worker.WorkerReportsProgress = true;
                Worker.RunWorkerAsync();
            }
            if (!Worker.IsBusy)
            {
                Worker.RunWorkerAsync();
            }

            Script script = null;
            if (scriptName.Count() > 0)
            {
                if (scriptName.Contains(".xml"))
                    script = new Script(mvm, scriptName);
                else
                    script = new Script(mvm, Constants.ScriptPath + scriptName + ".xml");
            }
            else
            {
                script = new Script(mvm);
                // Commands built elsewhere are rebound to this Script so their evaluation uses its
                // variables.
                foreach (var command in commands)
                    command.Script = script;
                var fun = new ScriptFunction(0, script);
                fun.Name = script.StartFunction;
                fun.Commands = commands;
                script.Functions["main"] = fun;
            }
            // Assigned before Compile, so Compile's declarations land in this same caller-owned
            // dictionary, and a Variable element with empty text keeps a value the caller preset.
            script.Variables = variables;
            script.ScriptNotifications = scriptNotifications;

            var goodScript = true;
            // An empty command list means a file script: it is compiled and registered under its
            // name, replacing any earlier entry, before it is queued.
            if (commands.Count() == 0)
            {
                try
                {
                    script.Compile();
                    LoadedScripts[scriptName] = script; 
                }
                catch (ScriptException e)
                {
                    goodScript = false;
                    if (script.ScriptNotifications != null)
                    script.ScriptNotifications(script, new ScriptNotificationInfo(EScriptStatus.Error, null, "", e.Message, e));
                }
            }

            // Only inline scripts and file scripts that compiled are queued.
            if (goodScript)
            {
                lock (Scripts)

                {
                    Scripts.Enqueue(script);
                }
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Constructor for a file-based script; the file is not read until Compile.
        /// </summary>
        private Script(ValvalinViewModel mvm, string fileName)
        {
            if (Mvm == null)
            {
                Mvm = mvm;
            }
            StartFunction = "main";
            ScriptFileName = fileName;
        }

        /// <summary>
        /// Constructor for an inline script with no file. ScriptFileName stays null, so Run logs to
        /// DefaultLogFile.
        /// </summary>
        private Script(ValvalinViewModel mvm)
        {
            if (Mvm == null)
            {
                Mvm = mvm;
            }
            StartFunction = "main";
            Functions = new Dictionary<string, ScriptFunction>();
            Variables = new Dictionary<string, object>();
        }

        /// <summary>
        /// Parses the file with DTDs ignored and no external resolver, and keeps a stripped copy of
        /// its lines for line lookup. Any read or parse failure becomes a single "Incorrect xml
        /// file format" ScriptException with the original exception as the inner exception.
        /// </summary>
        private void Compile()
        {
            // Read xml file
            XPathDocument doc = null;
            try
            {
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (var reader = XmlReader.Create(ScriptFileName, settings))
                    doc = new XPathDocument(reader);
                // Read in text file for line # reference later
                var lines = File.ReadAllLines(ScriptFileName);
                var list = new List<string>();
                foreach (string fileLine in lines)
                {
                    string trimmed = fileLine.Replace(" ", "");
                    trimmed = trimmed.Replace("\t", "");
                    list.Add(trimmed);
                }
                FileContent = list.ToArray();
            }
            catch (Exception ex)
            {
                throw new ScriptException("Incorrect xml file format", ex);
            }

            if (doc == null)
                throw new ScriptException(string.Format("Script file '{0}' not found", ScriptFileName));

            var nav = doc.CreateNavigator();
            // Running line estimate. FindLine returns 1-based numbers, and each later search
            // starts from the last result.
            var line = 0;

            if (!nav.MoveToFirstChild())
                throw new ScriptException(string.Format("Script Fail line {0}: Empty Script File", line));

            line++;

            if (nav.Name != ScriptCommand)
                throw new ScriptException(string.Format("Script Fail line {0}: Root Item is not <Script>", line));

            line = FindLine(line, nav);

            // The root's first child is used twice: ScriptFunction.CreateCommand builds the start
            // function from it, and parsing then walks that child and its siblings into the start
            // function's command list.
            if (!nav.MoveToFirstChild())
                throw new ScriptException(string.Format("Script Fail line {0}: No Command in script", line));
            Functions[StartFunction] = ScriptFunction.CreateCommand(nav, ref line, this);
            DoRecursiveParsing(nav, ref line, Functions[StartFunction].Commands);
        }

        /// <summary>
        /// Walks nav and every following sibling, turning each element into a command added to the
        /// list. Container elements recurse into their children and then move back to the parent,
        /// so MoveToNext continues at the same level. Declarations go to Variables and
        /// &lt;Function&gt; elements go to Functions instead of the list. The ref line lets each
        /// step move the line estimate forward.
        /// </summary>
        public void DoRecursiveParsing(XPathNavigator nav, ref int line, List<ScriptCommand> commands)
        {
            do
            {
                line = FindLine(line, nav);

                // In a do-while, continue still evaluates MoveToNext, so comment nodes are skipped
                // rather than ending the loop.
                if (nav.NodeType == XPathNodeType.Comment)
                    continue;
                var name = nav.Name;
                try
                {
                
                    switch (name)
                    {
                        case (VariableCommand):
                        case ("SerialPort"):
                        case ("TcpIpPort"):
                        case ("VariableArray"):
                        case ("UsbPort"):
                        case ("SetAddressFormat"):
                        case ("SetCommandFormat"):
                            // Declarations produce no command; they fill Variables at compile
                            // time.
                            AddVariable(nav, ref line);
                            break;
                        case ("Break"):
                            commands.Add(ScriptBreakCommand.CreateCommand(nav, ref line, this));
                            break;
                        case ("Set"):
                            commands.Add(ScriptSetVariableCommand.CreateCommand(nav, ref line, this));
                            break;
                        case ("For"):
                            var forCommand = ScriptForCommand.CreateCommand(nav, ref line, this);
                            if (nav.MoveToFirstChild())
                            {
                                DoRecursiveParsing(nav, ref line, forCommand.Commands);
                                nav.MoveToParent();
                            }
                            commands.Add(forCommand);
                            break;
                        case ("ForEach"):
                            var forEachCommand = ScriptForEachCommand.CreateCommand(nav, ref line, this);
                            if (nav.MoveToFirstChild())
                            {
                                DoRecursiveParsing(nav, ref line, forEachCommand.Commands);
                                nav.MoveToParent();
                            }
                            commands.Add(forEachCommand);
                            break;
                        case ("If"):
                            var ifCommand = ScriptIfCommand.CreateCommand(nav, ref line, this);
                            // Children of If are read from optional IfTrue and IfFalse wrappers.
                            // Each wrapper needs a MoveToParent after its children are parsed, so
                            // the paired calls bring nav back to the If element.
                            if (nav.MoveToChild("IfTrue", ""))
                            {
                                if (nav.MoveToFirstChild())
                                {
                                    DoRecursiveParsing(nav, ref line, ifCommand.CommandsTrue);
                                    nav.MoveToParent();
                                }
                                nav.MoveToParent();
                            }
                            if (nav.MoveToChild("IfFalse", ""))
                            {
                                if (nav.MoveToFirstChild())
                                {
                                    DoRecursiveParsing(nav, ref line, ifCommand.CommandsFalse);
                                    nav.MoveToParent();
                                }
                                nav.MoveToParent();
                            }
                            commands.Add(ifCommand);
                            break;
                        case ("Sleep"):
                            commands.Add(SleepCommand.CreateCommand(Mvm, nav, ref line, this));
                            break;
                        case ("Write"):
                            // Write and Read take Mvm.CurrentProduct as it is when the script
                            // compiles.
                            commands.Add(MultiRegisterCommand.CreateWriteCommand(Mvm, nav, ref line, Mvm.CurrentProduct, this));
                            break;
                        case ("Read"):
                            commands.Add(MultiRegisterCommand.CreateReadCommand(Mvm, nav, ref line, Mvm.CurrentProduct, this));
                            break;
                        case ("WriteReg"):
                            commands.Add(MultiRegisterCommandV2.CreateCommand(nav, ref line, ECommandId.Write, this));
                            break;
                        case ("ReadReg"):
                            commands.Add(MultiRegisterCommandV2.CreateCommand(nav, ref line, ECommandId.Read, this));
                            break;
                        case ("SendSerialCommand"):
                            commands.Add(SerialCommand.CreateCommand(nav, ref line, this));
                            break;
                        case ("SerialWrite"):
                            commands.Add(SerialWriteCommand.CreateCommand(nav, ref line, this));
                            break;
                        case ("SerialRead"):
                            commands.Add(SerialReadCommand.CreateCommand(nav, ref line, this));
                            break;
                        case ("OutputText"):
                            commands.Add(OutputTextCommand.CreateCommand(nav, ref line, this));
                            break;
                        // A function is registered under its name attribute and is not added to
                        // the current list. A later function with the same name replaces the
                        // earlier one, and nested functions go into the same flat dictionary.
                        case ("Function"):
                            var functionName = nav.GetAttribute("name", "");
                            var newFunction = ScriptFunction.CreateCommand(nav, ref line, this);
                            if (nav.MoveToFirstChild())
                            {
                                DoRecursiveParsing(nav, ref line, newFunction.Commands);
                                nav.MoveToParent();
                            }
                            Functions[functionName] = newFunction;
                            break;
                        case ("Call"):
                            commands.Add(ScriptCallCommand.CreateCommand(nav, ref line, this));
                            break;
                        case ("InstallFirmware"):
                             commands.Add(ScriptInstallFirmwareCommand.CreateCommand(nav, ref line, this));
                             break;
                        default:
                            // Unknown element names fail compilation.
                            throw (new CommandException(name, line, "Unknown Command"));
                    }
                }
                catch (Exception ex)
                {
                    // Every failure is rethrown as a ScriptException that carries the element
                    // name, the line estimate and the original message; the original exception is
                    // not kept as the inner exception.
                    throw new ScriptException(string.Format("Error compiling command {0} line {1}: {2}", name, line, ex.Message));
                }
            } while (nav.MoveToNext());
        }

        /// <summary>
        /// Estimates the 1-based source line of the node by comparing its outer XML, with spaces
        /// removed, against FileContent from lineToStart on. It first looks for a line containing
        /// the whole node, which fits single-line elements, then for a non-empty line contained in
        /// the node, which fits the opening line of a multi-line element. Example: if the previous
        /// result was 5 and the stripped node text appears at index 7, the search starts at index 5
        /// and returns 8.
        /// </summary>
        private int FindLine(int lineToStart, XPathNavigator nav)
        {
            string command = nav.OuterXml.Replace(" ", "");
            for (int i = lineToStart; i < FileContent.Count(); i++)
            {
                if (FileContent[i].Contains(command))
                    return i + 1;
            }
            for (int i = lineToStart; i < FileContent.Count(); i++)
            {
                if (FileContent[i].Count() == 0)
                    continue;
                if (command.Contains(FileContent[i]))
                    return i + 1;
            }
            // With no match, the estimate just moves two lines past the start.
            return lineToStart + 2;
        }

        /// <summary>
        /// Port, array and format elements are built by their own types and stored under the name
        /// attribute exactly as written; only Variable elements get the '$' prefix. A Variable's
        /// text is stored as an unevaluated string. For example, &lt;Variable
        /// name="count"&gt;d#5&lt;/Variable&gt; stores "d#5" under $count, which later evaluates to
        /// 5.
        /// </summary>
        private void AddVariable(XPathNavigator nav, ref int line)
        {
            var name = nav.GetAttribute("name", "");
            // Value is the whole text content of the element, including the text of any child
            // elements.
            var text = nav.Value;
            switch (nav.Name)
            {
                    case (VariableCommand):
                        if (name.Count() == 0)
                            throw new ScriptException("Variable with no name declared...");
                        break;
                    case ("SerialPort"):
                        Variables[name] = SerialScriptSerialPort.CreateType(nav, ref line, this);
                        break;
                    case ("TcpIpPort"):
                        Variables[name] = SerialScriptTcpIpPortType.CreateType(nav, ref line, this);
                        break;
                    case ("UsbPort"):
                        Variables[name] = SerialScriptUsbPortType.CreateType(nav, ref line, this);
                        break;
                    case ("VariableArray"):
                        Variables[name] = ScriptArray.CreateType(nav, ref line, this);
                        break;
                    case ("SetAddressFormat"):
                        Variables[name] = SerialScriptVoyagerAddressFormat.CreateType(nav, ref line, this);
                        break;
                    case ("SetCommandFormat"):
                        Variables[name] = SerialScriptVoyagerCommandFormat.CreateType(nav, ref line, this);
                        break;
            }
            if (nav.Name != VariableCommand)
                return;
            if (name[0] != '$')
                name = '$' + name;

            // Empty text does not overwrite an existing value, so a value preset by the caller of
            // RunScript survives a bare declaration.
            if (!Variables.ContainsKey(name) || text.Count() > 0)
                Variables[name] = text;
        }

        /// <summary>
        ///     backgroundWorker_DoWork runs the queued scripts until
        ///     the worker is cancelled
        /// </summary>
        private static void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Polls the queue every 10 ms and runs one script at a time. Cancellation is checked
            // only between scripts, so Cancel lets a running script finish.
            while (!Worker.CancellationPending)
            {
                Script script = null;
                lock (Scripts)
                {
                    if (Scripts.Count() > 0)
                        script = Scripts.Dequeue();
                }
                if (script != null)
                    script.Run();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs the start function on the worker thread and then writes its log. Variables that are
        /// ScriptType objects get Init before the run and Clean in a finally block, so they are
        /// cleaned even when the function throws. Errors are reported as notifications rather than
        /// rethrown.
        /// </summary>
        private void Run()
        {
            var logFile = Script.DefaultLogFile;
            // A file script logs next to its file with .txt appended; for example, a.xml logs to
            // a.xml.txt. The StreamWriter overwrites that file on each run.
            if (ScriptFileName != null && ScriptFileName.Count() > 0)
                logFile = ScriptFileName + ".txt";
            startTime = DateTime.Now;
            var sb = new StringBuilder();
            try
            {
                if (Functions.ContainsKey(StartFunction))
                {
                    try
                    {
                        foreach (var v in Variables)
                        {
                            if (v.Value is ScriptType)
                                ((ScriptType)v.Value).Init(Worker);
                        }
                        // Progress 0 here leaves InitProgress unchanged, because ProgressChanged
                        // only copies values above 0.
                        Worker.ReportProgress(0, new ScriptNotificationInfo(EScriptStatus.NotStarted, Functions[StartFunction], null, "Beginning Script", null));
                        Functions[StartFunction].Run(Worker);
                    }
                    finally
                    {
                        foreach (var v in Variables)
                        {
                            if (v.Value is ScriptType)
                                ((ScriptType)v.Value).Clean(Worker);
                        }
                    }
                }
            }
              catch (Exception e)
            {
                Worker.ReportProgress(100, new ScriptNotificationInfo(EScriptStatus.Error, Functions[StartFunction], null, string.Format("Script error: {0}", e.Message), e));
            }
            endTime = DateTime.Now;
            var taken = endTime - startTime;
            sb.Append(string.Format("Script time taken: {0} seconds.", taken.TotalSeconds));
            // Creates the folder returned by FileEx.GetFolder when it is missing, before the
            // writer opens the file.
            if (!Directory.Exists(FileEx.GetFolder(logFile)))
                Directory.CreateDirectory(FileEx.GetFolder(logFile));
            using (var sw = new StreamWriter(logFile))

            {
                // The function's own log comes first, then the elapsed time.
                if (Functions.ContainsKey(StartFunction))
                    sw.Write(Functions[StartFunction].Log);
                sw.Write(sb.ToString());
            }
            // Completion is reported after the log file is written, including after an error.
            Worker.ReportProgress(100, new ScriptNotificationInfo(EScriptStatus.ScriptCompleted, Functions[StartFunction], null, null, null));
        }

        /// <summary>
        /// Routes each progress report by the type of its UserState: script notifications go to the
        /// owning script's callback, while log entries and plain strings go to Mvm.Logger.
        /// </summary>
        private static void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState is ScriptNotificationInfo)
            {
                var info = (ScriptNotificationInfo)e.UserState;
                if (info.Script.ScriptNotifications != null)
                    info.Script.ScriptNotifications(sender, info);
            }

            else if (e.UserState is LogEntry)
            {
                // Messages wrapped in braces and the bare <L> and <S> markers are not logged; for
                // example, "{x=1}" is hidden while "{x=1" is logged.
                var entry = e.UserState as LogEntry;
                // hide variable status updates
                if ((!entry.Message.StartsWith("{") || !entry.Message.EndsWith("}"))
                    && entry.Message != "<L>" && entry.Message != "<S>")

                      Mvm.Logger.Log = entry;
                
            }
            else if (e.UserState is string)
            {
                // Plain strings are logged as an Ok entry under the Scripts source.
                Mvm.Logger.Log = new LogEntry("Scripts", LogEntryStatus.Ok, e.UserState as string);
            }
            if (e.ProgressPercentage > 0)
                Mvm.InitProgress = e.ProgressPercentage;
        }

        /// <summary>
        /// Asks the loop in backgroundWorker_DoWork to stop after the current script. A later Load
        /// or RunScript finds the worker idle and starts it again.
        /// </summary>
        public static void Cancel()
        {
            Worker.CancelAsync();
        }

        /// <summary>
        ///     Evaluates the attribute string and converts the result
        ///     to the requested type
        /// </summary>
        public object GetAttributeValue(int line, string commandName, string attributeName, string attributeValue, string format, Type varType, object defVal = null)
        {
            // An empty attribute takes defVal, so a null default makes the attribute required.
            if (attributeValue == string.Empty)
            {
                if (defVal != null)
                    return defVal;
                throw new CommandException(commandName, line, attributeName, "<empty>");
            }
            object value = null;
            // Every attribute goes through EvaluateVariableExpression first. The checks below then
            // convert its int, string or object result to varType in a fixed order.
            value = EvaluateVariableExpression(line, commandName, attributeValue, format);
            
            // special simple cast for object to string
            if (varType == typeof(string) && value.GetType() != typeof(string))
                return value.ToString();

            // A varType of object accepts any result unchanged.
            if (varType == typeof(object))
                return value;

            // bool.Parse accepts true or false in any letter case and throws FormatException
            // otherwise.
            if (value is string && varType == typeof(bool))
                return bool.Parse((string)value);

            // This check is needed because the exact type comparison at the end never matches an
            // interface type.
            if (value is ICommPort && varType == typeof(ICommPort))
            {
                return (ICommPort)value;
            }

            // A string for a product type is passed to Mvm.FindProductFromType.
            if (value is string && varType == typeof(LandeNex))
                return Mvm.FindProductFromType((string)value);

            if (value is string && varType == typeof(EDestination))
            {
                var destination = EDestination.Local;
                if (!Enum.TryParse<EDestination>((string)value, true, out destination))
                    throw new InvalidEnumArgumentException(string.Format("Invalid destination: {0}", value));
                return destination;
            }

            if (value is string && varType == typeof(EDirection))
            {
                var direction = EDirection.Right;
                if (!Enum.TryParse<EDirection>((string)value, true, out direction))
                    throw new InvalidEnumArgumentException(string.Format("Invalid direction: {0}", value));
                return direction;
            }

            // Strings reach these parsers only when evaluation left them unparsed, such as braced
            // literals, and they are read as hex. Example: "{10}" evaluates to the string "10",
            // which becomes the byte 0x10, i.e. 16.
            if (value is string && varType == typeof(byte))
            {
                byte valInt = 0;
                if (!byte.TryParse((string)value, NumberStyles.HexNumber, null, out valInt))
                    throw new InvalidEnumArgumentException(string.Format("can't transform to byte: {0}", value));
                return valInt;
            }

            if (value is string && varType == typeof(short))
            {
                short valInt = 0;
                if (!short.TryParse((string)value, NumberStyles.HexNumber, null, out valInt))
                    throw new InvalidEnumArgumentException(string.Format("can't transform to short: {0}", value));
                return valInt;
            }

            // Same hex parsing for long. An int result is not widened to long; it fails the final
            // type check.
            if (value is string && varType == typeof(long))
            {
                Int64 valInt = 0;
                if (!Int64.TryParse((string)value, NumberStyles.HexNumber, null, out valInt))
                    throw new InvalidEnumArgumentException(string.Format("can't transform to short: {0}", value));
                return valInt;
            }

            // these two specify -1 -> 255 for address end range
            if (value is int && varType == typeof(byte))
            {
                if ((int)value == -1)
                    return (byte)255;
                // Other values outside 0 to 255 make Convert.ToByte throw OverflowException; for
                // example, 300 throws.
                return Convert.ToByte((int)value);
            }

            if (value is short && varType == typeof(byte))
            {
                if ((short)value == -1)
                    return (byte)255;
                return Convert.ToByte((short)value);
            }

            if (value is int && varType == typeof(short))
            {
                // Convert.ToInt16 throws OverflowException outside -32768 to 32767.
                return Convert.ToInt16((int)value);
            }

            // Any other combination must already be exactly varType.
            if (value.GetType() != varType)
                throw new CommandException(commandName, line, attributeName, string.Format("Wrong type ({0})", varType));
            return value;
        }

        /// <summary>
        ///     Evaluates the given expression to a number or string
        ///     $x = value of variable x, evaluated further if it is a string
        ///     {$x} = value of variable x as it is
        ///     $x[i] = element i of the array x
        ///     d#123 = decimal int 123
        ///     h#fa = hex int 0xfa
        ///     {123} = string 123
        ///     a + b, a - b, a * b, a / b = result of the operation
        /// </summary>
        public object EvaluateVariableExpression(int line, string commandName, string expression, string format = "")
        {
            // Empty input comes back as the empty string.
            if (expression.Count() == 0)
                return expression;
            var includeCurly = true;
            // One pair of outer braces with no other opening brace marks a literal. Every brace is
            // removed and includeCurly becomes false, which skips arithmetic, further evaluation
            // of a string variable, and number parsing. So {123} gives the string 123, and {$x}
            // gives $x's stored value as it is.
            if (expression.Count() > 1 && expression.StartsWith("{") && expression.EndsWith("}") && !expression.Substring(1).Contains("{"))
            {
                expression = expression.Replace("{", "");
                expression = expression.Replace("}", "");
                includeCurly = false;
            }
            else
            {
                var containsComma = false;
                // A bare comma blocks arithmetic; the literal {,} lifts that check for the whole
                // expression.
                if (!expression.Contains("{,}"))
                    containsComma = expression.Contains(",");
                // Any exception from the arithmetic, including a divide by zero or an unknown
                // variable, is swallowed and the original text returned; for example, d#4/d#0
                // yields the string d#4/d#0.
                try
                {

                    // Operators are tried in the order -, +, /, *, and the split is at the last
                    // operator of the same rank, so "a-b+c" splits into "a-b" and "c", and both
                    // parts are evaluated further. Any expression with a dot, a bare comma or a
                    // doubled operator skips arithmetic entirely.
                    if (expression.Contains("-") && !expression.Contains(".") && !containsComma && !expression.Contains("--"))
                        return ProcessOperant(line, commandName, expression, format, "-");
                    if (expression.Contains("+") && !expression.Contains(".") && !containsComma && !expression.Contains("++"))
                        return ProcessOperant(line, commandName, expression, format, "+");
                    if (expression.Contains("/") && !expression.Contains(".") && !containsComma && !expression.Contains("//"))
                        return ProcessOperant(line, commandName, expression, format, "/");
                    if (expression.Contains("*") && !expression.Contains(".") && !containsComma && !expression.Contains("**"))
                        return ProcessOperant(line, commandName, expression, format, "*");

                }
                catch (Exception)
                {
                    // bad math
                    return expression;
                }
            }
            // Any remaining text containing $ is a variable reference, looked up by its whole
            // text, so the key must include the $.
            if (expression.Contains("$"))
            {
                object value = null;
                
                // For $x[i], the text before the first [ is the array name, and the text up to the
                // last ] is evaluated as the index in the default hex style, so $buf[10] reads
                // element 16 and $buf[$i] uses $i. An index that is not an int fails the cast, and
                // these errors are not caught in this branch.
                if (expression.Contains("[") && expression.Contains("]")) // array indexer
                {
                    var firstBracket = expression.IndexOf("[");
                    var lastBracket = expression.LastIndexOf("]");
                    var varName = expression.Substring(0, firstBracket);
                    var exprStr = expression.Substring(firstBracket + 1, lastBracket - firstBracket - 1);  // [1]
                    var expr = EvaluateVariableExpression(line, commandName, exprStr, "");
                    var index = (int)expr;
                    if (!Variables.ContainsKey(varName))
                        throw new ScriptException(string.Format("Array '{0}' not found.", expression));

                    if (!(Variables[varName] is ScriptArray))
                        throw new ScriptException(string.Format("The variable {0} is not an array and can't be indexed", varName));

                    var array = (ScriptArray)Variables[varName];
                    if (index >= array.ArrayElements.Count())
                        throw new ScriptException(string.Format("Invalid index {0} for the array {1}", index, varName));

                    value = array.ArrayElements[index];
                }
                else
                {
                    // variable indicator
                    if (!Variables.ContainsKey(expression))
                        throw new ScriptException(string.Format("Variable '{0}' not found.", expression));
                    value = Variables[expression];
                }
                if (value is int)
                    return Variables[expression];
                // A string value is evaluated again unless braces were stripped, so $count holding
                // d#5 gives 5 while {$count} gives d#5. Array elements behave the same way.
                if (value is string)
                {
                    if (includeCurly)
                        return EvaluateVariableExpression(line, commandName, (string)value, format);
                    return value;
                }
                // Arrays, ports and other objects are returned as they are.
                return value;
            }
            // Bare numbers default to hex. A d# or h# prefix is stripped and selects decimal or
            // hex; otherwise format selects the style. Only text with neither a prefix nor a
            // format has [[r]] and [[n]] turned into CR and LF, and [[0]] removed. Examples: ff
            // gives 255, d#10 gives 10, and 10 gives 16.
            var styles = NumberStyles.HexNumber;
            var exp = expression;
            if (expression.StartsWith("d#"))
            {
                exp = expression.Substring(2);
                styles = NumberStyles.Integer;
            }
            else if (expression.StartsWith("h#"))
            {
                exp = expression.Substring(2);
                styles = NumberStyles.HexNumber;
            }
            else if (format == "d#")
            {
                styles = NumberStyles.Integer;
            }
            else if (format == "h#")
            {
                styles = NumberStyles.HexNumber;
            }
            else if (exp != string.Empty)
            {
                exp = exp.Replace("[[r]]", "\r");
                exp = exp.Replace("[[n]]", "\n");
                exp = exp.Replace("[[0]]", "");
            }
            var val = 0;
            // Text that does not parse comes back as a string with any prefix already removed; for
            // example, d#1A returns 1A.
            if (includeCurly && int.TryParse(exp, styles, null, out val))
            {
                return val;
            }
            return exp;
        }

        /// <summary>
        /// Splits the expression at its last operator of the given rank and evaluates both sides
        /// recursively, so operators of equal rank group from the left. Example with default hex:
        /// 10-2+3 splits at + into 10-2 and 3; 10-2 gives 16-2 = 14, and the result is 17.
        /// </summary>
        private object ProcessOperant(int line, string commandName, string expression, string format, string operant)
        {
            string[] left;
            object value = null;
            object rightexp = null;
            var splitAt = expression.LastIndexOf(operant);
            if (operant == "-" || operant == "/")
            {
                // "+" and "*" are tried later, so one of them may be the last of its rank.
                splitAt = Math.Max(splitAt, expression.LastIndexOf(operant == "-" ? "+" : "*"));
                operant = expression.Substring(splitAt, 1);
            }
            // Empty sides are dropped. A leading operator leaves one part, which is applied to 0,
            // so -1 gives 0-1 = -1. An expression that is only the operator leaves no parts and
            // throws.
            left = new[] { expression.Substring(0, splitAt), expression.Substring(splitAt + operant.Length) }.Where(s => s.Length > 0).ToArray();
            if (left.Count() == 1)
            {
                value = 0;
                rightexp = EvaluateVariableExpression(line, commandName, left[0].Trim(), format);
            }
            else if (left.Count() == 2)
            {
                value = EvaluateVariableExpression(line, commandName, left[0].Trim(), format);
                rightexp = EvaluateVariableExpression(line, commandName, left[1].Trim(), format);
            }
            else
                throw new ScriptException(string.Format("Unknown expression (can't divide left and right of operant {0} in expression {1})", operant, expression));

            // A register read stores byte and short values; they count as ints here.
            if (value is byte || value is short)
                value = Convert.ToInt32(value);
            if (rightexp is byte || rightexp is short)
                rightexp = Convert.ToInt32(rightexp);

            // Only + may mix types; the other operators need two ints.
            if (operant!= "+")
            {
                // all parts of the evaluation must be integers
                if (value is string)
                    throw new ScriptException(string.Format("When using the " + operant + ", all sub members must be defined to a integer value (item non-defined: {0})", value));
                if (rightexp is string)
                    throw new ScriptException(string.Format("When using the " + operant + ", all sub members must be defined to a integer value (item non-defined: {0})", rightexp));
            }

            switch (operant)
            {
                case ("+"):
                    // If either side is a string, + concatenates; for example, {ab}+1 gives ab1.
                    if (value is string || rightexp is string)
                        return (value.ToString() + rightexp.ToString());
                    return ((int)value + (int)rightexp);
                case ("-"):
                    return (int)value - (int)rightexp;
                case ("*"):
                    return (int)value * (int)rightexp;
                case ("/"):
                    if ((int)rightexp == 0)
                        throw new ScriptException(string.Format("Divide by 0: ({0})", expression));
                    // Integer division truncates toward zero; for example, 7/2 gives 3.
                    return (int)value / (int)rightexp;
            }
            throw new ScriptException(string.Format("Unknown operant: {0}", operant));
        }

        /// <summary>
        ///     Sends the message to be written to the log, and the console
        /// </summary>
        public static void ReportProgress(BackgroundWorker worker, int progress, EScriptStatus status, ScriptObject curItem, string outputMessage, string logMessage, Exception error = null)
        {
            // Wraps the message in a ScriptNotificationInfo and sends it through the given worker.
            // With the shared Worker, it arrives in backgroundWorker_ProgressChanged on the
            // worker's captured context.
            worker.ReportProgress(progress, new ScriptNotificationInfo(status, curItem, outputMessage, logMessage, error));
        }

        #endregion
    }
}
