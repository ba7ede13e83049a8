/*
 * Turns a deserialized XML automation script into runnable form and runs it through a
 * BackgroundWorker. The constructor copies the XML's variables, actors, monitors and actions into
 * lists plus name-keyed dictionaries, and checks that each action's actor is declared. Actors then
 * need products, either from the GUI or from AutoGuessDevicesForActors, before Compile resolves
 * each action's parameters and builds its concrete action object from the type name. Execute then
 * runs those objects in order and stops at the first failure or cancellation.
 * AutomatisationScriptsEngine loads every script file from the automation resources folder and
 * tracks the selected one.
 */
using System;
using ObvaVo;
using ObvaVo.UI.ViewModel;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using ObvaVo.SydaLix.ViewModel;
using ObvaVo.Automatisation;
using ObvaVo.Actions;
using ObvaVo.Tests;
using ObvaVo.Switch;

namespace ObvaVo.Automatisation
{
    /// <summary>
    /// One loaded script. The lists keep the XML order, which for Actions is also the run order,
    /// while the dictionaries serve lookups by name.
    /// </summary>
    public class AutomatisationScript
    {
        /// <summary>
        /// Main view model. Its Products feed AutoGuessDevicesForActors, and it is handed to the
        /// connect and reset actions built in Compile.
        /// </summary>
        public ValvalinViewModel Mvm
        {
            get;
            protected set;
        }

        public string ScriptFileName
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Diagram
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public List<Actor> Actors
        {
            get;
            set;
        }

        public Dictionary<string, Actor> ActorDict
        {
            get;
            set;
        }

        public Dictionary<string, AutomatisationVariable> VariableDict
        {
            get;
            set;
        }

        public Dictionary<string, AutomatisationMonitoring> MonitoringDict
        {
            get;
            set;
        }

        public List<AutomatisationScriptAction> Actions
        {
            get;
            set;
        }

        public List<AutomatisationVariable> Variables
        {
            get;
            set;
        }

        public List<AutomatisationMonitoring> Monitoring
        {
            get;
            set;
        }

        private ObvaVo.Automatisation.XML.AutomatisationScript XmlScript
        {
            get;
            set;
        }

        public AutomatisationRolesViewModel AutomatisationRolesVM { get; set; }

        /* Timing Result */

        public DateTime BeginTime
        {
            get;
            protected set;
        }

        public DateTime EndTime
        {
            get;
            protected set;
        }

        /// <summary>
        /// EndTime minus BeginTime, both read from the local clock in Execute; after an early stop
        /// it covers only the actions that ran.
        /// </summary>
        public TimeSpan TotalDuration
        {
            get;
            protected set;
        }

        /// <summary>
        /// Written by Execute: it starts true and is cleared by the first action that fails, throws
        /// or meets a pending cancellation.
        /// </summary>
        public bool Success
        {
            get;
            protected set;
        }
        /***********************************/
        

        public AutomatisationScript(ValvalinViewModel mvm, String fileName, ObvaVo.Automatisation.XML.AutomatisationScript xmlScript)
        {
            // Each section loop below rewraps an AutomatisationException with the element's name
            // and rethrows, so one bad element aborts the whole script; other exception types pass
            // through unwrapped.
            Mvm = mvm;
            ScriptFileName = fileName;
            XmlScript = xmlScript;

            Name = xmlScript.Name;
            // A null or empty diagram name falls back to the default image under the application
            // path. Otherwise the name is joined to ResourcesAutomatisationPath by plain
            // concatenation, so no separator is inserted between them.
            if (xmlScript.DiagramFileName == null || xmlScript.DiagramFileName.Count() == 0)
                Diagram = Constants.ApplicationPath + @"\Resources\Images\DefaultDiagram.png";
            else
                Diagram = Constants.ResourcesAutomatisationPath + xmlScript.DiagramFileName;
            ParseDescription(xmlScript.Description);

            // Actors
            Actors = new List<Actor>();
            Variables = new List<AutomatisationVariable>();
            Monitoring = new List<AutomatisationMonitoring>();
            ActorDict = new Dictionary<string, Actor>();
            VariableDict = new Dictionary<string, AutomatisationVariable>();
            MonitoringDict = new Dictionary<string, AutomatisationMonitoring>();
            Actions = new List<AutomatisationScriptAction>();

            // Variables
            AutomatisationVariable var;
            // Nothing in this constructor reads the variables; parameters are bound to them later,
            // in Compile, through VariableDict.
            foreach (ObvaVo.Automatisation.XML.Variable xmlVar in xmlScript.Variables)
            {
                try
                {
                    var = new AutomatisationVariable(xmlVar.Name, xmlVar.Description, xmlVar.Type, xmlVar.DefaultValue, xmlVar.MaxLength);
                    Variables.Add(var);
                    // A repeated variable name replaces the earlier entry in VariableDict while
                    // both stay in Variables, so Compile binds parameters to the last one.
                    VariableDict[var.Name] = var;
                }
                catch (AutomatisationException e)
                {
                    throw new AutomatisationException(String.Format("Cannot create variable '{0}':{1}\t{2}", xmlVar.Name, Environment.NewLine, e.Message), e);
                }
            }

            // Actors
            Actor actor;
            // Actors must be loaded before the action loop below, which checks and resolves each
            // action's actor through ActorDict.
            foreach (ObvaVo.Automatisation.XML.Actor xmlActor in xmlScript.Actors)
            {
                try
                {
                    actor = new ObvaVo.Actions.Actor(xmlActor.Name, xmlActor.Role);
                    Actors.Add(actor);
                    // With repeated actor names, ActorDict keeps the last actor, while
                    // RetrieveActor searches the Actors list and finds the first.
                    ActorDict[xmlActor.Name] = actor;
                }
                catch (AutomatisationException e)
                {
                    throw new AutomatisationException(String.Format("Cannot create actor '{0}': {1}\t{2}", xmlActor.Name, Environment.NewLine, e.Message), e);
                }
            }

            // Monitoring
            AutomatisationMonitoring monitoring;
            foreach (ObvaVo.Automatisation.XML.Monitor xmlMonitoring in xmlScript.Monitoring)
            {
                try
                {
                    // Monitors are stored by name for the RunScript handler set up in Compile,
                    // which looks them up in MonitoringDict.
                    monitoring = new AutomatisationMonitoring(xmlMonitoring.Name, xmlMonitoring.MonitorVariables);
                    Monitoring.Add(monitoring);
                    MonitoringDict[xmlMonitoring.Name] = monitoring;
                }
                catch (AutomatisationException e)
                {
                    throw new AutomatisationException(String.Format("Cannot create monitoring '{0}': {1}\t{2}", xmlMonitoring.Name, Environment.NewLine, e.Message), e);
                }
            }

            // Actions
            AutomatisationScriptAction action;
            foreach (ObvaVo.Automatisation.XML.Action xmlAction in xmlScript.Actions)
            {
                // This check sits outside the try, so an undeclared actor raises its own message
                // instead of the 'Unable to create action' wrapper. A null Actor is allowed here.
                if (xmlAction.Actor != null && !ActorDict.ContainsKey(xmlAction.Actor))
                    throw new AutomatisationException(String.Format("Actor '{1}' specified in Action '{0}' is not defined in the Actor section.", xmlAction.Name, xmlAction.Actor));

                try
                {
                    action = null;
                    // Actions without an actor use the actor-less constructor. Compile still reads
                    // Actor.Product for types such as the firmware installs, HidTest or DDC, so
                    // those types need an actor to compile.
                    if (xmlAction.Actor != null)
                        action = new AutomatisationScriptAction(xmlAction.Name, ActorDict[xmlAction.Actor], xmlAction.Type, xmlAction.Description, xmlAction.Parameters);
                    else
                        action = new AutomatisationScriptAction(xmlAction.Name, xmlAction.Type, xmlAction.Description, xmlAction.Parameters);
                    Actions.Add(action);
                }
                catch (AutomatisationException e)
                {
                    throw new AutomatisationException(String.Format("Unable to create action '{0}':{1}\t{2}", xmlAction.Name, Environment.NewLine, e.Message), e);
                }
            }

            // Built last, once every section is loaded, and given this script.
            AutomatisationRolesVM = new AutomatisationRolesViewModel(mvm, this);
        }

        /// <summary>
        /// Passes through to the roles view model built at the end of the constructor.
        /// </summary>
        public void RefreshRoles()
        {
            AutomatisationRolesVM.RefreshRoles();
        }

        /// <summary>
        /// Builds Description from the XML lines. Each line's text is followed by two newlines,
        /// leaving a blank line between entries, and a non-null Indent adds a tab, the Indent text
        /// and a space in front. For example, Indent '-' and Text 'Check LEDs' give a tab, '- Check
        /// LEDs' and two newlines. A null list leaves Description empty.
        /// </summary>
        private void ParseDescription(List<Automatisation.XML.Line> lines)
        {
            Description = "";
            if (lines == null)
                return;

            string indent;
            foreach (Automatisation.XML.Line line in lines)
            {
                indent = line.Indent == null ? "" : "\t" + line.Indent + " ";
                Description += String.Format("{0}{1}{2}{3}", indent, line.Text, Environment.NewLine, Environment.NewLine);
            }
        }

        /// <summary>
        /// Required parameter. An absent name throws an AutomatisationException naming the action
        /// and its type. A present one has its Value cast to VarType, so a Value of another runtime
        /// type throws InvalidCastException instead.
        /// </summary>
        private VarType Retrieve<VarType>(AutomatisationScriptAction automAction, Dictionary<string, AutomatisationParameter> dictParameters, string variableName)
        {
            if (!dictParameters.ContainsKey(variableName))
            {
                throw new AutomatisationException(String.Format("No parameter '{0}' have been specified for action {1} and action type {2}", variableName, automAction.Name, automAction.Type));
            }

            VarType value = (VarType)dictParameters[variableName].Value;

            return value;
        }

        /// <summary>
        /// Optional parameter. The default is used only when the name is absent; a present
        /// parameter is cast just as in the required overload, whatever its value.
        /// </summary>
        private VarType Retrieve<VarType>(AutomatisationScriptAction automAction, Dictionary<string, AutomatisationParameter> dictParameters, string variableName, VarType defaultValue)
        {
            VarType value;

            if (dictParameters.ContainsKey(variableName))
            {
                value = (VarType)dictParameters[variableName].Value;
            }
            else
            {
                value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Reads the named parameter as a required string and finds the actor with that Name in
        /// Actors. An unknown name throws an AutomatisationException naming the action and its
        /// type.
        /// </summary>
        private Actor RetrieveActor(AutomatisationScriptAction automAction, Dictionary<string, AutomatisationParameter> dictParameters, string variableName)
        {
            string actorName = Retrieve<string>(automAction, dictParameters, variableName);
            Actor actor = Actors.Find(enumActor=>enumActor.Name == actorName);
            if (actor == null)
                throw new AutomatisationException(String.Format("The actor '{0}' hasn't been defined in the Actor section for action {1} and action type {2}", actorName, automAction.Name, automAction.Type));

            return actor;
        }

        /// <summary>
        /// Must run before Execute, which uses the Action set here. For each script action it
        /// builds a fresh parameter dictionary, checks the actor's product, then sets Action
        /// according to Type, passing worker on so each action reports to it. A Type matching no
        /// case leaves Action unchanged, without an error.
        /// </summary>
        public void Compile(BackgroundWorker worker)
        {
            Dictionary<string, AutomatisationParameter> parameters;
            AutomatisationVariable variableUsed;

            foreach (AutomatisationScriptAction automAction in Actions)
            {
                // A parameter name repeated within one action keeps its last definition.
                parameters = new Dictionary<string, AutomatisationParameter>();

                // Variable
                foreach (ObvaVo.Automatisation.XML.Parameter xmlParam in automAction.Parameters)
                {
                    // Parameter name
                    if (xmlParam.Variable != null)
                    {
                        // A parameter bound to a variable takes that variable's VarType and Value
                        // as they stand when Compile runs. An unknown variable name throws,
                        // reported as a parameter with no assigned value.
                        if (!VariableDict.ContainsKey(xmlParam.Variable))
                            throw new AutomatisationException(String.Format("No value have been assigned to parameter {0} for the action {1}", xmlParam.Name, automAction.Name));

                        variableUsed = VariableDict[xmlParam.Variable];

                        try
                        {
                            // Only variable-bound parameters get this wrapper naming the action
                            // and parameter; errors from the fixed-value parameters below
                            // propagate as thrown.
                            parameters[xmlParam.Name] = new AutomatisationParameter(xmlParam.Name, variableUsed.VarType, variableUsed.Value);
                        }
                        catch (AutomatisationException e)
                        {
                            throw new AutomatisationException(String.Format("Wrong Parameter for action {0} parameter {1}", automAction.Name, xmlParam.Name), e);
                        }
                    }
                    else
                    {
                        // Fixed value
                        parameters[xmlParam.Name] = new AutomatisationParameter(xmlParam.Name, xmlParam.Type, xmlParam.Value);
                    }
                }

                // Retrieving product in GUI
                if (automAction.Actor != null)
                {
                    // Actors marked IsNew may still lack a product. Any other actor must already
                    // have one, chosen in the GUI or by AutoGuessDevicesForActors, or Compile
                    // stops here.
                    bool isNewActor = automAction.Actor.IsNew;

                    if (!isNewActor && automAction.Actor.Product == null)
                        throw new AutomatisationException(String.Format("No Product have been selected for action {0} and actor {1}", automAction.Name, automAction.Actor.Name));
                }

                // Type names are matched exactly, including case. Several spellings share one
                // branch, such as InstallFirmware with InstallFirmware2x, and CopyEeprom with
                // CopyEeprom2x.
                switch (automAction.Type)
                {
                    // Connect and Disconnect build the same action class, told apart by the bool,
                    // which is true to connect.
                    case "Connect":
                        automAction.Action = new ActionConnect(Mvm, automAction.Actor, true, worker);
                        break;
                    case "Disconnect":
                        automAction.Action = new ActionConnect(Mvm, automAction.Actor, false, worker);
                        break;
                    // The four firmware-install branches differ in the block-name enum used for
                    // SourceAddress and DestinationAddress, each defaulting to that enum's Auto
                    // and passed on as an int. Firmware and Destination are required, and the
                    // boolean options default to true, except that the switch branches always pass
                    // false for CopyEeprom.
                    case "InstallFirmware":
                    case "InstallFirmware2x":
                        automAction.Action = new ActionInstallFirmware(automAction.Actor.Product, 
                                                                Retrieve<EFirmwareType>(automAction, parameters, "Firmware"),
                                                                Retrieve<EDestination>(automAction, parameters, "Destination"),
                                                                (int)Retrieve<EVoyager2xBlockName>(automAction, parameters, "SourceAddress", EVoyager2xBlockName.Auto),
                                                                (int)Retrieve<EVoyager2xBlockName>(automAction, parameters, "DestinationAddress", EVoyager2xBlockName.Auto),
                                                                Retrieve<bool>(automAction, parameters, "Checksum", true),
                                                                Retrieve<bool>(automAction, parameters, "CopyEeprom", true),
                                                                Retrieve<bool>(automAction, parameters, "OnlyCopyIfRequired", true),
                                                                Retrieve<bool>(automAction, parameters, "ResetAfter", true),
                                                                Retrieve<bool>(automAction, parameters, "CopyTempFirst", true),
                                                                worker);
                        break;
                    case "InstallFirmware4x":
                        automAction.Action = new ActionInstallFirmware(automAction.Actor.Product,
                                                                Retrieve<EFirmwareType>(automAction, parameters, "Firmware"),
                                                                Retrieve<EDestination>(automAction, parameters, "Destination"),
                                                                (int)Retrieve<EVoyager4xBlockName>(automAction, parameters, "SourceAddress", EVoyager4xBlockName.Auto),
                                                                (int)Retrieve<EVoyager4xBlockName>(automAction, parameters, "DestinationAddress", EVoyager4xBlockName.Auto),
                                                                Retrieve<bool>(automAction, parameters, "Checksum", true),
                                                                Retrieve<bool>(automAction, parameters, "CopyEeprom", true),
                                                                Retrieve<bool>(automAction, parameters, "OnlyCopyIfRequired", true),
                                                                Retrieve<bool>(automAction, parameters, "ResetAfter", true),
                                                                Retrieve<bool>(automAction, parameters, "CopyTempFirst", true),
                                                                worker);
                        break;
                    case "InstallSwitchFirmware":
                        automAction.Action = new ActionInstallFirmware(automAction.Actor.Product,
                            Retrieve<EFirmwareType>(automAction, parameters, "Firmware"),
                            Retrieve<EDestination>(automAction, parameters, "Destination"),
                            (int) Retrieve<ESwitchBlockName>(automAction, parameters, "SourceAddress", ESwitchBlockName.Auto),
                            (int) Retrieve<ESwitchBlockName>(automAction, parameters, "DestinationAddress", ESwitchBlockName.Auto),
                            Retrieve<bool>(automAction, parameters, "Checksum", true),
                            false,
                            Retrieve<bool>(automAction, parameters, "OnlyCopyIfRequired", true),
                            Retrieve<bool>(automAction, parameters, "ResetAfter", true),
                            Retrieve<bool>(automAction, parameters, "CopyTempFirst", true),
                            worker);
                        break;
                    case "InstallSwitchIoCardFirmware":
                        automAction.Action = new ActionInstallFirmware(automAction.Actor.Product,
                            Retrieve<EFirmwareType>(automAction, parameters, "Firmware"),
                            Retrieve<EDestination>(automAction, parameters, "Destination"),
                            (int)Retrieve<ESwitchIoCardBlockName>(automAction, parameters, "SourceAddress", ESwitchIoCardBlockName.Auto),
                            (int)Retrieve<ESwitchIoCardBlockName>(automAction, parameters, "DestinationAddress", ESwitchIoCardBlockName.Auto),
                            Retrieve<bool>(automAction, parameters, "Checksum", true),
                            false,
                            Retrieve<bool>(automAction, parameters, "OnlyCopyIfRequired", true),
                            Retrieve<bool>(automAction, parameters, "ResetAfter", true),
                            Retrieve<bool>(automAction, parameters, "CopyTempFirst", true),
                            worker);
                        break;
                    // Reset always targets FPGA id 0, while ResetSwitch reads FpgaId with 0 as its
                    // default; Destination is required in both.
                    case "Reset":
                        automAction.Action = new ActionCommandResetFPGA(Mvm, automAction.Actor, 
                                                                Retrieve<EDestination>(automAction, parameters, "Destination"),
                                                                0,
                                                                worker,
                                                                false);
                        break;
                    case "ResetSwitch":
                        automAction.Action = new ActionCommandResetFPGA(Mvm, automAction.Actor, 
                                                                Retrieve<EDestination>(automAction, parameters, "Destination"),
                                                                Retrieve<int>(automAction, parameters, "FpgaId", 0), 
                                                                worker,
                                                                false);
                        break;
                    // Override falls back to a built-in default string and is always converted
                    // through ConversionHelper.StringToByteArray into a SerialNumber, whatever
                    // SerialSource holds. EFabric defaults to Vis, and SerialSource is required.
                    case "StampSerialNumber":
                        automAction.Action = new ActionStampSerialNumber(automAction.Actor,
                                                                Retrieve<EFabric>(automAction, parameters, "EFabric", EFabric.Vis),
                                                                Retrieve<ESerialNumberSource>(automAction, parameters, "SerialSource"),
                                                                Retrieve<string>(automAction, parameters, "SerialNumber", ""),
                                                                new SerialNumber(ConversionHelper.StringToByteArray(Retrieve<string>(automAction, parameters, "Override", "00 00 00 00 00 00 00 00"), true).ToArray()),
                                                                worker);
                        break;
                    // Duration is required and is counted in whole seconds by ActionWait; the
                    // empty default Message makes ActionWait skip its message box.
                    case "Wait":
                        automAction.Action = new ActionWait(Retrieve<int>(automAction, parameters, "Duration"),
                                                            Retrieve<string>(automAction, parameters, "Message",""),
                                                            worker);
                        break;
                    // Frequency and Duration both default to 1000 when not given.
                    case "PlaySound":
                        automAction.Action = new ActionPlaySound(Retrieve<int>(automAction, parameters, "Frequency", 1000), Retrieve<int>(automAction, parameters, "Duration", 1000), worker);
                        break;
                    // Firmware is required and is wrapped in a FirmwareFile; EepromSourceBlock
                    // defaults to UserBin of the 2x or 4x block enum.
                    case "CopyEeprom":
                    case "CopyEeprom2x":
                        automAction.Action = new ActionCopyFlashToEeprom(automAction.Actor,
                                                                new FirmwareFile(Retrieve<EFirmwareType>(automAction, parameters, "Firmware")),
                                                                Retrieve<EVoyager2xBlockName>(automAction, parameters, "EepromSourceBlock", EVoyager2xBlockName.UserBin),
                                                                worker);
                        break;
                    case "CopyEeprom4x":
                        automAction.Action = new ActionCopyFlashToEeprom(automAction.Actor,
                                                                new FirmwareFile(Retrieve<EFirmwareType>(automAction, parameters, "Firmware")),
                                                                Retrieve<EVoyager4xBlockName>(automAction, parameters, "EepromSourceBlock", EVoyager4xBlockName.UserBin),
                                                                worker);
                        break;
                    // These single-product tests take Actor.Product directly, so the action needs
                    // an actor with a product.
                    case "HidTest":
                        automAction.Action = new TestHid(automAction.Actor.Product, worker);
                        break;
                    case "LedTest":
                        automAction.Action = new TestLed(automAction.Actor.Product, worker);
                        break;
                    // Transmitter and Receiver are actor names read from the parameters, not the
                    // action's own actor. MaxErrorCount and TestDuration are required; FiberOutput
                    // and FiberInput default to 1, and InternalDelay to 256.
                    case "PacketRouterTest":
                        automAction.Action = new TestPacketRouter(RetrieveActor(automAction, parameters, "Transmitter").Product, 
                                                                RetrieveActor(automAction, parameters, "Receiver").Product,
                                                                Retrieve<int>(automAction, parameters, "MaxErrorCount"),
                                                                Retrieve<int>(automAction, parameters, "TestDuration"),
                                                                Retrieve<int>(automAction, parameters, "FiberOutput", 1),
                                                                Retrieve<int>(automAction, parameters, "FiberInput", 1),
                                                                Retrieve<int>(automAction, parameters, "InternalDelay", 256),
                                                                worker);
                        break;
                    // TestDuration and all three error limits are required, with no defaults.
                    case "CrcTest":
                        automAction.Action = new TestCrc(RetrieveActor(automAction, parameters, "Transmitter").Product, 
                                                                RetrieveActor(automAction, parameters, "Receiver").Product,
                                                                Retrieve<int>(automAction, parameters, "TestDuration"),
                                                                Retrieve<int>(automAction, parameters, "MaxWriteError"),
                                                                Retrieve<int>(automAction, parameters, "MaxReadError"),
                                                                Retrieve<int>(automAction, parameters, "MaxDvoError"),
                                                                worker);
                        break;
                    case "DDC":
                        automAction.Action = new TestDDC(automAction.Actor.Product, worker);
                        break;
                    case "TestHdmiInput":
                        automAction.Action = new TestHdmiInput(automAction.Actor.Product, worker);
                        break;
                    case "TestHdmiOutput":
                        automAction.Action = new TestHdmiOutput(automAction.Actor.Product, worker);
                        break;
                    // FullPath defaults to C:\ and WaitUntilClosed to true.
                    case "RunProcess":
                        automAction.Action = new RunProcessCommand(Retrieve<string>(automAction, parameters, "FullPath", @"C:\"),
                                                Retrieve<bool>(automAction, parameters, "WaitUntilClosed", true), 
                                                worker);
                        break;
                    case "SetupSTChip":
                        automAction.Action = new SetupSTChip(automAction.Actor,
                                                Retrieve<string>(automAction, parameters, "IspUtilityPath", @"C:\"),
                                                worker);
                        break;
                    // Unlike in the install and reset branches, Destination is optional here and
                    // defaults to All.
                    case "ClearFPGA":
                        automAction.Action = new ActionClearFPGA(automAction.Actor,
                                                Retrieve<EDestination>(automAction, parameters, "Destination", EDestination.All),
                                                Retrieve<bool>(automAction, parameters, "ResetAfter", true),
                                                worker);
                        break;
                    case "InstallScalerFirmware":
                        automAction.Action = new ActionInstallScalerFirmware(automAction.Actor.Product,
                                                Retrieve<bool>(automAction, parameters, "InstallBoot", true),
                                                Retrieve<bool>(automAction, parameters, "ResetAfter", true),
                                                worker);
                        break;
                    case "InstallVgaFirmware":
                        automAction.Action = new ActionInstallVgaFirmware(automAction.Actor.Product,
                                                Retrieve<bool>(automAction, parameters, "ResetAfter", true),
                                                worker);
                        break;
                    // The sub-script path is Production_ScriptsLocation followed directly by the
                    // Script name and '.xml'. Its existence is checked now, at compile time, not
                    // when the action runs.
                    case "RunScript":
                        string subScriptName = Retrieve<string>(automAction, parameters, "Script");
                        string subFullName = String.Format(@"{0}{1}.xml", ObvaVo.Properties.Settings.Default.Production_ScriptsLocation, subScriptName);
                        if (!System.IO.File.Exists(subFullName))
                            throw new AutomatisationException(String.Format("Script file '{0}' not found", subFullName));
                        // An empty name means no monitoring. A non-empty name is not checked
                        // against MonitoringDict here; it is looked up only when the handler runs,
                        // where an unknown name throws KeyNotFoundException.
                        String monitoringName = Retrieve<string>(automAction, parameters, "Monitoring", "");
                        automAction.Action = new ActionRunScript(automAction.Actor, subFullName,
                                                                monitoringName, Retrieve<int>(automAction, parameters, "Count", 1),
                                                                Retrieve<int>(automAction, parameters, "Delay", 0),
                                                                worker);
                        ((ActionRunScript)automAction.Action).OnScriptRun += delegate(ActionRunScript action, ObvaVo.Scripts.Script script){
                            // Called through OnScriptRun with the sub-script. For each variable of
                            // the monitor it reads the script variable of the same name; only an
                            // int result marks it monitored and stores the value, and any other
                            // result leaves it as it was. monitoringName is declared inside the
                            // loop body, so each handler keeps its own action's name.
                            if (monitoringName.Count() > 0)
                            {
                                AutomatisationMonitoring monitoring = MonitoringDict[monitoringName];
                                foreach (AutomatisationMonitoringVariable variable in monitoring.Variables)
                                {
                                    var result = script.GetVariable(variable.Name);
                                    if (result is int)
                                    {
                                        variable.VariableMonitored = true;
                                        variable.Value = (int)result;
                                    }
                                }
                            }
                        };
                        break;
                }
            }
        }

        /// <summary>
        /// Runs the compiled actions in list order and stops after the first failure or
        /// cancellation. Each action's begin and finish are reported through ReportProgress, with a
        /// FlageOperation value as the percentage and the action as user state. Timing and Success
        /// are left on the script and logged.
        /// </summary>
        public void Execute(BackgroundWorker worker)
        {
            worker.ReportLog("A-Scripts", LogEntryStatus.Ok, "Running {0} automated script", Name);

            Success = true;

            BeginTime = DateTime.Now;

            foreach (AutomatisationScriptAction automAction in Actions)
            {
                // Cancellation is checked only between actions; an action already running sees it
                // only if it polls the worker itself, as ActionWait does.
                if (worker.CancellationPending == true)
                {
                    worker.ReportProgress((int)ValvalinViewModel.FlageOperation.Cancel, automAction);
                    Success = false;
                    break;
                }


                try
                {
                    worker.ReportProgress((int)ValvalinViewModel.FlageOperation.ScriptActionBegin, automAction);
                    automAction.Execute();
                    worker.ReportProgress((int)ValvalinViewModel.FlageOperation.ScriptActionFinished, automAction);

                    // A normal return with Success false still fails the script. The message shows
                    // the stored Exception when the action recorded one.
                    if (!automAction.Action.Success)
                    {
                        if (automAction.Exception == null)
                            worker.ReportProgress((int)ValvalinViewModel.FlageOperation.Error, "Test failed");
                        else
                            worker.ReportProgress((int)ValvalinViewModel.FlageOperation.Error, String.Format("An error occured during the test: {0}", automAction.Exception));
                        Success = false;
                    }
                }
                catch (Exception e)
                {
                    // A thrown exception is kept on the script action. It is reported as Cancel
                    // when the action flags itself Cancelled, otherwise as Error with the
                    // exception message copied into StatusMessage.
                    automAction.Exception = e;
                    if (automAction.Action.Cancelled)
                        worker.ReportProgress((int)ValvalinViewModel.FlageOperation.Cancel, automAction);
                    else
                    {
                        automAction.Action.StatusMessage = e.Message;
                        worker.ReportProgress((int)ValvalinViewModel.FlageOperation.Error, automAction);
                    }
                    Success = false;
                }

                // Success is only ever cleared inside the loop, so this ends the run at the first
                // failed action.
                if (!Success)
                    break;
            }

            // Reached after a break as well, so the timing covers just the actions that ran.
            EndTime = DateTime.Now;
            TotalDuration= EndTime - BeginTime;

            worker.ReportLog("A-Scripts", LogEntryStatus.Ok, "Script result: Success=\"{0}\" BeginTime=\"{1}\" EndTime=\"{2}\" Duration=\"{3}", Success, BeginTime, EndTime, TotalDuration);
            
            // A percentage of 100 with the script itself as user state tells the progress handler
            // that the run is over.
            worker.ReportProgress(100, this);

            worker.ReportLog("A-Scripts", LogEntryStatus.Ok, "Script finished");
        }

        /// <summary>
        /// Clears every actor's Product and reassigns it from Mvm.Products, walking actors in list
        /// order and products in Products order. Each role maps to a match key, and the actor takes
        /// the first product, not yet given to an earlier actor, that fits the key. An actor whose
        /// role has no case, or with no fitting product left, keeps a null Product.
        /// </summary>
        public void AutoGuessDevicesForActors()
        {
            String compareId;
            LandeNex prod;
            List<LandeNex> prods = new List<LandeNex>();
            foreach (Actor actor in Actors)
            {
                actor.Product = null;

                compareId = "";
                // Keys: 'any' fits a product whose firmware major version is not 0, and '0000' one
                // whose major version is 0. Every other key, including 'none', is compared with
                // the product's Hid.ProductId.
                switch (actor.Role)
                {
                    case ObvaVo.Actions.Actor.ERole.Generic:
                        compareId = "any";
                        break;
                    case ObvaVo.Actions.Actor.ERole.GoldenBoard:
                        compareId = "0000";
                        break;
                    case ObvaVo.Actions.Actor.ERole.TX:
                        compareId = "0001";
                        break;
                    case ObvaVo.Actions.Actor.ERole.TX4:
                        compareId = "0006";
                        break;
                    case ObvaVo.Actions.Actor.ERole.RX4:
                        compareId = "0008";
                        break;
                    case ObvaVo.Actions.Actor.ERole.RX:
                        compareId = "0002";
                        break;
                    case ObvaVo.Actions.Actor.ERole.TXWP:
                        compareId = "0011";
                        break;
                    case ObvaVo.Actions.Actor.ERole.NewRubyDevice:
                    case ObvaVo.Actions.Actor.ERole.NewTitanDevice:
                    case ObvaVo.Actions.Actor.ERole.NewSwitchDevice:
                    case ObvaVo.Actions.Actor.ERole.NewRX4Device:
                    case ObvaVo.Actions.Actor.ERole.NewTX4Device:
                    case ObvaVo.Actions.Actor.ERole.NewTXWPDevice:
                        compareId = "any";
                        break;
                    case ObvaVo.Actions.Actor.ERole.NewIoCardDevice:
                        compareId = "none";
                        break;

                    default:
                        continue;
                }

                // Selecting device
                foreach (LandeNex product in Mvm.Products)
                {
                    // Checking that we are not reusing thesame product for an another role
                    prod = prods.Find(enumDev => enumDev.SerialNumber.SerialNumberString == product.SerialNumber.SerialNumberString);
                    // prods holds the products already assigned in this pass, compared by
                    // serial-number string, so two products with the same serial string count as
                    // one.
                    if (prod == null)
                    {
                        if (compareId == "any")
                        {
                            if (product == null || product.FirmwareVersion.Major == 0)
                                continue;
                            prods.Add(product);
                            actor.Product = product;
                            break;
                        }
                        if (compareId == "0000")
                        {
                            if (product == null || product.FirmwareVersion.Major != 0)
                                continue;
                            prods.Add(product);
                            actor.Product = product;
                            break;
                        }

                        // An RX4 role accepts a product whose id is 0007 as well as one whose id
                        // is 0008.
                        bool rx4comp = product.Hid.ProductId == "0007" && compareId == "0008";

                        if (rx4comp || product.Hid.ProductId == compareId)
                        {
                            prods.Add(product);
                            actor.Product = product;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The automated production scripts found in the automatisation resources folder, and the one
    /// chosen to run.
    /// </summary>
    public class AutomatisationScriptsEngine : BasicViewModel
    {
        private ValvalinViewModel Mvm { get; set; }

        public List<AutomatisationScript> AutomatedScripts { get; protected set; }

        private AutomatisationScript _CurrentAutomatedScript { get; set; }
        /// <summary>
        /// The setter raises change notification so bound views follow the selection.
        /// </summary>
        public AutomatisationScript CurrentAutomatedScript
        {
            get { return _CurrentAutomatedScript; }
            set
            {
                _CurrentAutomatedScript = value;
                NotifyPropertyChanged("CurrentAutomatedScript");
            }
        }

        /// <summary>
        /// Reads every *.xml of Constants.ResourcesAutomatisationPath; a file that can't be read
        /// is logged and left out.
        /// </summary>
        public AutomatisationScriptsEngine(ValvalinViewModel mvm)
        {
            Mvm = mvm;
            AutomatedScripts = new List<AutomatisationScript>();
            if (System.IO.Directory.Exists(Constants.ResourcesAutomatisationPath))
            {
                foreach (string fileName in System.IO.Directory.GetFiles(Constants.ResourcesAutomatisationPath, "*.xml"))
                {
                    try
                    {
                        AutomatedScripts.Add(new AutomatisationScript(mvm, fileName, ReadScriptFile(fileName)));
                    }
                    catch (Exception e)
                    {
                        // Logs the inner exception's message when there is one. For the script
                        // constructor's rewrapped errors that is the original cause, and for
                        // XmlSerializer failures it is the underlying parse error.
                        Mvm.Logger.Log = new LogEntry("A-Scripts", LogEntryStatus.Warning, "Automated script '{0}' not loaded: {1}", fileName, e.InnerException == null ? e.Message : e.InnerException.Message);
                    }
                }
            }
            // The first loaded script, or null when the folder is missing or no file loaded.
            CurrentAutomatedScript = AutomatedScripts.FirstOrDefault();
        }

        /// <summary>
        /// Deserializes one file with XmlSerializer. The stream is disposed even when
        /// deserialization throws, and exceptions propagate to the caller.
        /// </summary>
        public static ObvaVo.Automatisation.XML.AutomatisationScript ReadScriptFile(string fileName)
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(ObvaVo.Automatisation.XML.AutomatisationScript));
            using (var stream = System.IO.File.OpenRead(fileName))
            {
                return (ObvaVo.Automatisation.XML.AutomatisationScript)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Persists the application settings, which include the Production_ScriptsLocation that
        /// Compile uses to find RunScript sub-scripts.
        /// </summary>
        public void SaveGlobalSettings()
        {
            ObvaVo.Properties.Settings.Default.Save();
        }
    }
}
