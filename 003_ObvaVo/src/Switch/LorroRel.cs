/*
 * Wraps one physical switch: it holds the command manager and monitor that talk to the device and
 * builds an in-memory model of the switch from its replies. That model covers I/O cards, ports,
 * routing maps, zones, alarms, internal COM ports and unsolicited settings. The constructor
 * prepares empty collections, zones from the alias data and presets, and starts a one-second timer
 * that stops processing and deactivates when the command manager reports the connection lost.
 * Activate chooses a connection from SwitchInfo, starts the command workers and runs Initialize,
 * which queries the switch step by step through the retrying helpers SafeCommandCall and
 * SafeFunctionCall and then calls CreateDatabase to fill the model. Deactivate stops the workers
 * before calling Deinitialize, which throws while workers are still running. The routing setters
 * send a command and change the local maps only when that command's CommandCompleted event fires.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Xml.Serialization;
using ObvaVo.UI;
using System.Collections.ObjectModel;

namespace ObvaVo.Switch
{
    public class LorroRel
    {
        public enum ECommandMode
        {
            AllOnOnePort = 0,   // all command on default port
            UnsolicitedOnPort2, // unsolicited messages are routed on PORT2
        }

        // default path to the Alias and Settings file
        public static string DefaultAliasFileName = Constants.ApplicationPath + "\\Resources\\Switch\\Aliases.xml";
        public static string DefaultSettingsFileName = Constants.ApplicationPath + "\\Resources\\Switch\\SwitchSettings.xml";
        public static string DefaultPresetFileName = Constants.ApplicationPath + "\\Resources\\Switch\\CustomPresets.xml";

        /// <summary>
        /// Shared manager whose Settings, Aliases, NotifyMessage and Mvm.Products are read
        /// throughout; the constructor stores it first because the preset loading and the timer
        /// callback both go through it.
        /// </summary>
        private MultiSwitchManager Msm { get; set; }
        
        /// <summary>
        /// Set true only as the last step of a complete Initialize run; Initialize clears it on
        /// entry and Deinitialize clears it again, so an Initialize that returns early leaves it
        /// false.
        /// </summary>
        public bool IsInitialized { get; protected set; }
        /// <summary>
        /// Collects the Exception of each command whose failure stops Initialize, plus the routing
        /// clear/reread failures; nothing here removes entries, so the list keeps growing across
        /// repeated initializations.
        /// </summary>
        public List<Exception> Errors { get; protected set; }
        public SwitchCommandsManager PrimaryManager { get; protected set; }
        public SwitchMonitoring PrimaryMonitoring { get; protected set; }
        /// <summary>
        /// Filled by the %DI query in Initialize; its TotalPortInstalled drives MaxIoCards,
        /// UpdatePorts and the padding of both routing maps, and Deinitialize sets it back to null.
        /// </summary>
        public SwitchCommandDeviceInfo DeviceInfo { get; protected set; }
        /// <summary>
        /// Filled by the %DI1 query; Deinitialize sets it back to null.
        /// </summary>
        public SwitchCommandDeviceInfoExtra DeviceInfoExtra { get; protected set; }
        /// <summary>
        /// Filled by the %DI2 query, whose failure Initialize tolerates; Deinitialize does not
        /// reset it.
        /// </summary>
        public SwitchCommandDeviceInfoIoCards DeviceInfoIoCards { get; protected set; }

        /// <summary>
        /// One entry per card slot, so the card for slot N sits at index N - 1; UpdateIoCards
        /// replaces the whole list and UpdatePorts then adds each port to its card.
        /// </summary>
        public List<LorroRelIoCard> IoCards { get; protected set; }

        /// <summary>
        /// Flat list of every installed port in port-number order, so port N sits at index N - 1,
        /// which UpdateZones relies on.
        /// </summary>
        public List<LorroRelPort> Ports { get; protected set; }

        /// <summary>
        /// Keyed by zone name; the constructor creates one SwitchZone per alias zone and
        /// UpdateZones looks zones up by name to attach them to ports.
        /// </summary>
        public Dictionary<string, SwitchZone> Zones { get; set; }

        /// <summary>
        /// Maps a zero-based output port to a zero-based input port, as SetConnection stores portTo
        /// - 1 to portFrom - 1; entries padded by UpdateConnections hold -1.
        /// </summary>
        public Dictionary<int, int> Connections { get; set; }

        /// <summary>
        /// Maps a zero-based output port to its RS-232 routing source; entries padded by
        /// UpdateRs232Connections hold ERs232RoutingSource.None.
        /// </summary>
        public Dictionary<int, ERs232RoutingSource> Rs232Connections { get; set; }

        public SwitchInfo SwitchInfo { get; set; }

        public SwitchConfigurationSettings SwitchConfigSettings { get; set; }

        public UnsolicitedSettings UnsolicitedSettings { get; set; }

        public SwitchAlias SwitchAlias { get; protected set; }

        public List<SwitchAlarm> Alarms { get; protected set; }

        /// <summary>
        /// Rebuilt by UpdateInternalComPorts in the order COM1, COM2, COM3, COM4, and left empty
        /// when any of its reads fails.
        /// </summary>
        public List<ComPortInfo> InternalComPorts { get; protected set; }

        /// <summary>
        /// Built in the constructor from the alias PresetInfos.
        /// </summary>
        public SwitchPresets SwitchMemoryPresets {get;protected set;}
        /// <summary>
        /// Loaded only when the settings name an existing preset file; otherwise it stays null.
        /// </summary>
        public SwitchPresets SwitchFilePresets {get;protected set;} 

        /// <summary>
        /// Holding the timer in a property keeps it referenced; an unreferenced
        /// System.Threading.Timer can be garbage collected and stop firing.
        /// </summary>
        private System.Threading.Timer ConnectionLostDetector { get; set; }

        /// <summary>
        /// False while the manager or its connection is missing; otherwise the connection's own
        /// IsOpen decides.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (PrimaryManager == null)
                    return false;
                if (PrimaryManager.Connection == null)
                    return false;
                return PrimaryManager.Connection.IsOpen;
            }
        }

        /// <summary>
        /// Swaps the serial connection under a stopped manager: monitoring stops first and then the
        /// workers, so nothing polls while the connection changes, and both restart in reverse
        /// order. Unlike Activate this does not run Initialize.
        /// </summary>
        public void ConnectSerial(SerialPort port)
        {
            PrimaryMonitoring.StopMonitoring();
            PrimaryManager.StopWorkers();

            PrimaryManager.SetConnection(port);

            PrimaryManager.StartWorkers();
            PrimaryMonitoring.StartMonitoring();
        }

        /// <summary>
        /// Same stop, swap and restart sequence as ConnectSerial, passing the endpoint to
        /// SetConnection for a TCP/IP link; the model is not re-read.
        /// </summary>
        public void ConnectTcpIp(IPEndPoint localEndPoint)
        {
            PrimaryMonitoring.StopMonitoring();
            PrimaryManager.StopWorkers();

            PrimaryManager.SetConnection(localEndPoint);

            PrimaryManager.StartWorkers();
            PrimaryMonitoring.StartMonitoring();

        }

        /// <summary>
        /// Builds the manager, monitor, settings objects, empty databases, zones and presets, then
        /// starts the connection-lost timer last so its callback never sees a null PrimaryManager
        /// or Msm.
        /// </summary>
        public LorroRel(MultiSwitchManager msm,SwitchInfo switchInfo, SwitchAlias alias)
        {
            this.Msm = msm;
            // Created before anything else so any later step can record failures in it.
            Errors = new List<Exception>();
            this.IsInitialized = false;

            this.SwitchInfo = switchInfo;
            this.SwitchAlias = alias;

            // create the primary command processor of the Switch
            PrimaryManager = new SwitchCommandsManager(msm);
            // create the monitoring object attached to the primary pooler
            PrimaryMonitoring = new SwitchMonitoring(this, PrimaryManager);

            // create objects for switch configuration
            SwitchConfigSettings = new SwitchConfigurationSettings();

            // unsolicited states
            UnsolicitedSettings = new UnsolicitedSettings();

            // create alarms database
            Alarms = new List<SwitchAlarm>();
            // create internal COM port  database
            InternalComPorts = new List<ComPortInfo>();

            // create Zones database
            Zones = new Dictionary<string, SwitchZone>();
            // Uses the indexer, so two alias zones with the same name leave only the later
            // SwitchZone in the dictionary.
            foreach (var zone in SwitchAlias.Zones)
            {
                Zones[zone.Name] = new SwitchZone(this, zone.ZoneMode, zone);
            }

            // Memory presets come straight from the alias data; file presets follow in the block
            // below.
            this.SwitchMemoryPresets = new SwitchPresets(this,this.SwitchAlias.PresetInfos);
            {
                // Count() on a string counts its characters, so this requires a non-null,
                // non-empty file name before the file is checked.
                if (Msm.Settings.PresetFileName != null && Msm.Settings.PresetFileName.Count() > 0)
                {
                    if (File.Exists(Msm.Settings.PresetFileName))
                    {
                        // When the file is missing, or no name is set, SwitchFilePresets keeps its
                        // default of null.
                        SwitchFilePresets = SwitchPresets.LoadFromFile(Msm.Settings.PresetFileName);

                        // create at least 16 Presets
                        if (SwitchFilePresets.Presets.Count() == 0)
                        {
                            // Filling happens only when the loaded file has no presets at all; a
                            // file holding 3 presets keeps exactly those 3. An empty file gets
                            // presets with Ids 1 through 16.
                            for (int i = 1; i <= 16; i++)
                            {
                                SwitchFilePresets.Presets.Add(new SwitchPreset() { Id = i });
                            }
                        }
                    }
                }
            }

            // create an object in charge to detect Uart Driver lost
            TimerCallback timerFunc = delegate(object arg)
            {
                // Runs on a thread pool thread every second; when the manager flags a lost
                // connection it saves settings and stops workers through StopCommandProcessing,
                // then tears the session down with Deactivate, in that order.
                if (PrimaryManager.ConnectionLost)
                {
                    Msm.NotifyMessage(EIconType.IconError, "Connection Lost");
                    Msm.NotifyMessage(EIconType.IconError, "Stopping command processing");
                    this.StopCommandProcessing();
                    Msm.NotifyMessage(EIconType.IconError, "Terminating connection");
                    this.Deactivate();
                }
            };
            // Due time 0 runs the first check immediately, then every 1000 milliseconds for the
            // life of this object.
            this.ConnectionLostDetector = new System.Threading.Timer(timerFunc, null, 0, 1000);
        }


        // setup poolers to capture serial messages
        public void Activate()
        {            
            // With pooling disabled in the startup info, Activate does nothing: no connection, no
            // workers and no Initialize.
            if (SwitchInfo.StartupInfo.EnablePooling == true)
            {
                Msm.NotifyMessage(EIconType.IconRefresh, String.Format("Enabling messaging with switch id: {0}.{1}", SwitchInfo.SerialNumber,Environment.NewLine));

                // Only the USB branch assigns this.
                LandeNex product;
                // A connection type not listed here leaves the manager's current connection
                // unchanged before the workers start.
                switch (SwitchInfo.ConnectionType)
                {
                    case EConnectionType.Serial:
                        // set the pooler to pool from the specified COM port
                        PrimaryManager.SetConnection(SwitchInfo.CreateSerialPort());
                        break;
                    case EConnectionType.Ethernet:
                        PrimaryManager.SetConnection(SwitchInfo.CreateIpEndPoint());
                        break;
                    case EConnectionType.Usb:
                        // Matches the USB device by comparing its serial number string with the
                        // one in SwitchInfo; if none matches, a warning is shown and Activate
                        // returns before any worker starts.
                        product = Msm.Mvm.Products.FirstOrDefault(item => item.SerialNumber.SerialNumberString == SwitchInfo.SerialNumber);
                        if (product != null)
                            PrimaryManager.SetConnection(product);
                        else
                        {
                            Msm.NotifyMessage(EIconType.IconWarning, "Switch {0} not found.",SwitchInfo.SerialNumber);
                            return;
                        }
                        break;
                    case EConnectionType.Virtual:
                        // The virtual connection is built from the serial number and frame size.
                        PrimaryManager.SetConnection(new VirtualConnection(SwitchInfo.SerialNumber,SwitchInfo.FrameSize));
                        break;
                }
                
                // enable command workers
                PrimaryManager.StartWorkers();

                // initialize switch by querying aliases
                Initialize(delegate(string message)
                {
                    Msm.NotifyMessage(EIconType.IconRefresh, message);
                });
            }
        }

        /// <summary>
        /// Stops workers, disconnects and resets the connection only when workers are running;
        /// Deinitialize runs in every case and must follow StopWorkers because it throws while
        /// workers run.
        /// </summary>
        public void Deactivate()
        {
            // stop and clear the pooler threads
            if (PrimaryManager.AreWorkersRunning())
            {
                Msm.NotifyMessage(EIconType.IconRefresh, String.Format("Disabling messaging with switch id: {0}.{1}", SwitchInfo.SerialNumber, Environment.NewLine));

                PrimaryManager.StopWorkers();
                // close connection if it is TCP IP (not for Serial connections)
                PrimaryManager.Disconnect();
                // reset the connection it is Serial or Ethernet
                PrimaryManager.ResetConnection();
            }

            Deinitialize();
        }

        public void StartMonitoring()
        {
            PrimaryMonitoring.StartMonitoring();
        }

        public void StopMonitoring()
        {
            PrimaryMonitoring.StopMonitoring();
        }
         

        /// <summary>
        /// Runs action and then done, up to retryCount times, stopping at the first pass where
        /// neither throws. On each failure it reports the message through progress and sleeps 500
        /// ms. Example: retryCount 5 and an action that throws twice then succeeds give three
        /// passes, about one second of sleeping, and true. An exception from done also counts as a
        /// failure and reruns action, and a retryCount of 0 or less runs nothing and returns false.
        /// </summary>
        public bool SafeFunctionCall(Action action, Action done, int retryCount, Action<string> progress)
        {
            bool result = false;
            int totalRetry = retryCount;
            for (int retry = 0; retry < totalRetry; retry++)
            {
                // Cleared at the top of each pass so the returned value reflects only the last
                // attempt.
                result = false;
                try
                {
                    action();
                    done();
                    result = true;
                }
                catch (Exception ex)
                {
                    progress(String.Format("An error occurred ({0}). Retrying...", ex.Message));
                    Thread.Sleep(500);
                }

                if (result == true)
                    break;
            }
            return result;
        }

        /// <summary>
        /// Sends the same command object up to retryCount times, waiting with a 5000 timeout each
        /// time, and calls done after every send that does not throw. Success is taken from
        /// command.Success, so a reply that sets Success false retries at once, with no flush or
        /// sleep. The retry message always names the switch mode, whichever command is being sent.
        /// </summary>
        public bool SafeCommandCall(SwitchCommand command, Action<SwitchCommand> done, int retryCount, Action<string> progress)
        {
            bool result = false;
            int totalRetry = retryCount;
            for (int retry = 0; retry < totalRetry; retry++)
            {
                result = false;
                try
                {
                    PrimaryManager.SendCommandAndWait(command, 5000);
                    done(command);
                    result = command.Success;
                }
                catch (Exception ex)
                {
                    progress(String.Format("Unable to retrieve the current switch mode ({0}). Retrying.", ex.Message));
                    
                    // flush outlying information
                    PrimaryManager.Connection.Flush(); 
                    Thread.Sleep(500);
                }

                if (result == true)
                    break;
            }
            return result;
        }

        /// <summary>
        /// Throws SwitchException while workers run, so callers stop them first as Deactivate does.
        /// Collections are emptied in place rather than replaced, and DeviceInfo and
        /// DeviceInfoExtra are dropped, so MaxIoCards and UpdatePorts cannot run until the next
        /// Initialize. Alarms, presets and settings objects are kept.
        /// </summary>
        public void Deinitialize()
        {
            if (PrimaryManager.AreWorkersRunning())
            {
                throw new SwitchException("The LorroRel cannot be uninitialized because the Serial pooler is running.");
            }

            if (InternalComPorts != null)
                InternalComPorts.Clear();
            if (Zones !=null)
                Zones.Clear();
            if (Connections != null)
                Connections.Clear();
            if (Rs232Connections != null)
                Rs232Connections.Clear();
            if (IoCards != null)
                IoCards.Clear();
            if(Ports != null)
                Ports.Clear();
            DeviceInfoExtra= null;
            DeviceInfo = null;

            IsInitialized = false;
        }

        /// <summary>
        /// Queries the switch in a fixed order through the retrying helpers: mode, configuration,
        /// %DI, %DI1, %DI2, %SG3, %SG0, %XD and %RD. A critical step that fails returns at once
        /// with IsInitialized still false, while %DI2 and routing failures are tolerated.
        /// DeviceInfo must be read before CreateDatabase, since every port count comes from it.
        /// </summary>
        public void Initialize(Action<string> status)
        {
            bool success;

            IsInitialized = false;
            // Precondition: the command workers must already be running, because every query below
            // waits for their replies.
            if (PrimaryManager.AreWorkersRunning() == false)
            {
                throw new SwitchException("The LorroRel cannot be initialized because the Serial pooler is not running");
            }
            
            IsInitialized = false;

            status("Loading switch settings...");
            // get switch mode
            SwitchCommandSwitchMode switchMode = new SwitchCommandSwitchMode();
            // Five attempts; on success the mode reported by the device wins and overwrites
            // Msm.Settings.SwitchMode, with a warning first when the saved value differed.
            success = SafeCommandCall(switchMode, 
                //on success
               delegate(SwitchCommand cmd)
               {
                   if (Msm.Settings.SwitchMode != switchMode.SwitchMode)
                   {
                       status(String.Format("Warning: the Switch mode saved in config file ({0}) is not the same as the current Switch mode Setting ({1}). The Config file is now updated to the the switch setting ({1})." + Environment.NewLine,Msm.Settings.SwitchMode,switchMode.SwitchMode));
                       Msm.Settings.SwitchMode = switchMode.SwitchMode;
                       status("SwitchMode");
                   }
                   else
                       Msm.Settings.SwitchMode = switchMode.SwitchMode;
               }, 
               5, status);

            if(success == false)
            {
                status("Unable to retrieve switch mode.");

                // Records the command's Exception property, which may not be set when the failure
                // came from Success being false rather than a throw.
                Errors.Add(switchMode.Exception);
                return;
            }

            //************************
            // Configuration settings
            //************************

            // Get settings
            success = SafeFunctionCall(
             () =>  // execute this ...
                {
                    status("Retrieving Switch configuration settings...");
                    this.SwitchConfigSettings.RefreshFromSerial(this);
                }, 
                // on success display
                () => status("Switch configuration settings retrieved."), 5, status);

            if (!success)
            {
                status("Unable to get critical switch configuration.");
                return;
            }

            //*************************
            // Get device configuration
            //*************************

            status("Retrieving Device Info (%DI/%DI1/%DI2)");

            this.DeviceInfo = new SwitchCommandDeviceInfo();
            // Five attempts; TotalPortInstalled from this reply sizes the cards, ports and routing
            // maps built later.
            success = SafeCommandCall(this.DeviceInfo, (cmd) => status("%DI done"), 5, status);
            if (success == false)
            {
                status("Unable to retrieve device information.");
                Errors.Add(this.DeviceInfo.Exception);
                return;
            }

            // Get device configuration extra
            this.DeviceInfoExtra = new SwitchCommandDeviceInfoExtra();
            success = SafeCommandCall(this.DeviceInfoExtra, (cmd) => status("%DI1 done"), 5, status);
            if (success == false)
            {
                status("Unable to retrieve device information (%DI1).");
                Errors.Add(this.DeviceInfoExtra.Exception);
                return;
            }

            this.DeviceInfoIoCards = new SwitchCommandDeviceInfoIoCards();
            // Only two attempts, and a failure just reports and carries on; DeviceInfoIoCards then
            // holds the unsuccessful command object.
            success = SafeCommandCall(this.DeviceInfoIoCards, (cmd) => status("%DI2 done"), 2, status);
            if (success == false)
            {
                status("Unable to retrieve device information (%DI2). [not supported in this version]");
            }

            //**********************
            // Get general geometry
            //**********************

            status("Retrieving I/O Cards status (%SG3)");
            // Its IoCardsAvailable flags, indexed by card number minus one, become each port's
            // installed flag in UpdatePorts.
            var geometryCardStatus = new SwitchCommandGetIoCardStatus();
            success = SafeCommandCall(geometryCardStatus, (cmd) => status("%SG3 Done."), 5, status);
            if (success == false)
            {
                status("Unable to retrieve I/O Cards info (%SG3).");
                Errors.Add(geometryCardStatus.Exception);
                return;
            }

            status("Retrieving general info (%SG0)");
            var geometryGeneralInfo = new SwitchCommandSystemGeometryGeneral();
            success = SafeCommandCall(geometryGeneralInfo, (cmd) => status("%SG0 Done."), 5, status);
            if (success == false)
            {
                status("Unable to retrieve general info (%SG0).");
                Errors.Add(geometryGeneralInfo.Exception);
                return;
            }

            //*********************
            // Get current routing
            //*********************

            status("Retrieving fiber routing (%XD)");
            var connectionMap = new SwitchCommandCrossPointMap(0);

            // When the first routing read fails, the table is cleared with %XX and read again. The
            // outcome of the reread is only logged, so Initialize continues and CreateDatabase
            // uses connectionMap either way.
            success = SafeCommandCall(connectionMap, (cmd) => status("%XD Done."), 5, status);
            if (success == false)
            {
                status("Unable to retrieve routing (%XD). Cleaning routing table (%XX)...");
                var clearMap = new SwitchCommandCrossPointMapClear();
                success = SafeCommandCall(clearMap, (cmd) => status("%XX Done"), 5, status);
                if (success == false)
                {
                    status("Unable to reset routing table");
                    Errors.Add(clearMap.Exception);
                }

                success = SafeCommandCall(connectionMap, (cmd) => status("%XD Done."), 5, status);
                if (success == false)
                {
                    status("Still unable to get valid routing table.");
                    Errors.Add(connectionMap.Exception);
                }
            }
            

            //****************************
            // Get current RS232 routing
            //***************************

            status("Retrieving RS-232 routing (%RD)");
            var rs232connectionMap = new SwitchCommandRs232RoutingMap();
            // Unlike the fiber routing, a failed RS-232 routing read is fatal for initialization.
            success = SafeCommandCall(rs232connectionMap, (cmd) => status("%RD Done."), 5, status);
            if (success == false)
            {
                status("Unable to retrieve RS-232 routing (%RD).");
                Errors.Add(rs232connectionMap.Exception);
                return;
            }

            //*************************
            // Create switch database
            //*************************

            CreateDatabase(geometryCardStatus, geometryGeneralInfo, null, null, connectionMap, rs232connectionMap, status);

            // initialization succeeded
            IsInitialized = true;
        }

        /// <summary>
        /// The build order matters. Cards come before ports because UpdatePorts indexes IoCards and
        /// needs the card aliases that UpdateIoCards creates, and ports come before zones because
        /// UpdateZones indexes Ports. The COM-port and unsolicited reads run through
        /// SafeFunctionCall with five attempts, and their results are ignored, so a failure there
        /// does not stop initialization.
        /// </summary>
        private void CreateDatabase(SwitchCommandGetIoCardStatus ioCardStatus, SwitchCommandSystemGeometryGeneral generalInfo, SwitchCommandSystemGeometryCardInfo cardInfo, SwitchCommandSystemGeometryPortInfo portInfo, SwitchCommandCrossPointMap connectionInfo, SwitchCommandRs232RoutingMap rs232connectionInfo, Action<string> progress)
        {
            // ***************
            // I/O Cards setup
            // ***************
            progress("Initializing I/O cards");
            UpdateIoCards(cardInfo);

            // ****************
            // Ports setup
            // ****************
            progress("Initializing ports");
            UpdatePorts(ioCardStatus, portInfo);

            // ******************************
            // Get current connections setup
            // ******************************
            progress("Initializing connections");
            UpdateConnections(connectionInfo);
            
            // *******************************
            // Get current RS-232 connections 
            // *******************************
            progress("Initializing RS-232 connections");
            UpdateRs232Connections(rs232connectionInfo);

            // *************************************
            // Initialize zones using current ports
            // *************************************
            progress("Initializing zones");
            this.UpdateZones();

            // ******************************
            // Setup the configuration items 
            // *******************************
            progress("Initializing settings");
            this.UpdateConfigSettings();

            // ******************************
            // Retrieve all alarms setup
            // ******************************
            progress("Initializing alarms");
            this.UpdateAlarms();

            this.SafeFunctionCall(
                () =>
                {
                    progress("Initializing Serial COM settings...");
                    // ******************************
                    // Retrieve all configurable COM ports
                    // ******************************
                    UpdateInternalComPorts();
                },
                () =>
                {
                    progress("Serial COM settings initialized");
                }
                , 5, progress);

            this.SafeFunctionCall(
                () =>
                {
                    progress("Initializing unsolicited settings...");
                    // *******************************
                    // Retrieve all unsolicited states
                    // ********************************
                    UpdateUnsolicitedSettings();
                },
                () =>
                {
                    progress("Unsolicited messaging initialized.");
                }
                , 5, progress);

        }

        public int MaxIoCards
        {
            get
            {
                // Eight ports per card, rounded up to a whole card. For example, 64 installed ports
                // give 8 cards and 20 give 3. Needs DeviceInfo, so it throws before Initialize has
                // read %DI or after Deinitialize has cleared it.
                return (this.DeviceInfo.TotalPortInstalled + 7) / 8;
            }
        }
        /// <summary>
        /// Uses the same round-up formula as MaxIoCards, so it counts card slots for the installed
        /// ports, not the %SG3 installed-card flags.
        /// </summary>
        public int IoCardsAvailable
        {
            get
            {
                return (this.DeviceInfo.TotalPortInstalled + 7) / 8;
            }
        }

        /// <summary>
        /// Builds one card for each slot from 1 to MaxIoCards; for example, 20 installed ports give
        /// slots 1 to 3. A slot with no alias gets a new IoCardAliases added to
        /// SwitchAlias.IoCards, so the alias data grows to cover every slot. The whole IoCards list
        /// is replaced at the end.
        /// </summary>
        private void UpdateIoCards(SwitchCommandSystemGeometryCardInfo cardInfo)
        {
            if (cardInfo != null)
                throw new NotImplementedException("SwitchCommandSystemGeometryCardInfo is not implemented, please set this parameter to null");

            var ioCards = new List<LorroRelIoCard>();

            for (int ioCardIndex = 1; ioCardIndex <= this.MaxIoCards; ioCardIndex++)
            {
                // get card alias
                IoCardAliases cardAlias = SwitchAlias.IoCards.Find(card => card.SlotId == ioCardIndex);
                if (cardAlias == null)
                {
                    cardAlias = new IoCardAliases(ioCardIndex);
                    this.SwitchAlias.IoCards.Add(cardAlias);
                }

                LorroRelIoCard card = new LorroRelIoCard(this, new CardData(ioCardIndex), cardAlias);

                ioCards.Add(card);
            }

            IoCards = ioCards;
        }

        private void UpdatePorts(SwitchCommandGetIoCardStatus ioCardStatus, SwitchCommandSystemGeometryPortInfo portInfo)
        {
            if (portInfo != null)
                throw new NotImplementedException("SwitchCommandSystemGeometryPortInfo is not currently implemented, please set this parameter to null");

            // Capacity is preset to the installed port count; the list is rebuilt from scratch
            // each time.
            this.Ports = new List<LorroRelPort>(this.DeviceInfo.TotalPortInstalled);

            for (int portNumber = 1; portNumber <= this.DeviceInfo.TotalPortInstalled; portNumber++)
            {
                // Eight ports per card; port 17 gives card 3, whose object sits at IoCards index
                // 2.
                var cardId = GetCardIdFromPortId(portNumber);
                var cardAlias = this.SwitchAlias.IoCards.Find(card => card.SlotId == cardId);
                // The card alias for every slot was created by UpdateIoCards, so this throw means
                // UpdateIoCards did not run first.
                if (cardAlias == null)
                    throw new SwitchException(String.Format("I/O Card Aliases not initialized."));

                if (cardId > this.IoCards.Count())
                    throw new SwitchException(String.Format("Invalid Card ID: {0}", cardId));
                // validate card at index
                LorroRelIoCard card = this.IoCards[cardId - 1];
                if (card == null)
                    throw new SwitchException(String.Format("I/O Cards not initialized."));

                // get port alias
                PortAlias portAlias = null;
                portAlias = cardAlias.Ports.Find(port => port.PortId == portNumber);
                // A missing port alias is created and stored in the card alias, so later alias
                // saves include it.
                if (portAlias == null)
                {
                    portAlias = new PortAlias(portNumber);
                    cardAlias.Ports.Add(portAlias);
                }

                // Every port on a card shares that card's installed flag from %SG3.
                bool installed = ioCardStatus.IoCardsAvailable[cardId - 1];
                
                LorroRelPort port = new LorroRelPort(installed, new PortData(portNumber), portAlias);
                // Each port is added both to its card and to the flat Ports list; the cards are
                // fresh from UpdateIoCards, so no port appears twice.
                card.Ports.Add(port);

                Ports.Add(port);
            }
        }

        // query ports from name or number
        public ObservableCollection<LorroRelPort> QueryPorts(EPortConnector connectorType, bool namedPorts, LorroRelIoCard filterCard)
        {
            // Before the first Initialize builds Ports, callers get an empty collection rather
            // than null.
            if (Ports == null)
                return new ObservableCollection<LorroRelPort>();

            ObservableCollection<LorroRelPort> result = new ObservableCollection<LorroRelPort>(Ports);
            
            if (filterCard != null)
            {
                // Narrows the result to the ports of the card with a matching Id; when no card
                // matches, cards[0] throws.
                var cards = new ObservableCollection<LorroRelIoCard>(IoCards.Where(cardItem => cardItem.Id == filterCard.Id));
                result = new ObservableCollection<LorroRelPort>(cards[0].Ports);
            }
            // Without name filtering the result holds all ports, or the chosen card's ports, in
            // their stored order.
            if (namedPorts == false)
                return result;

            ObservableCollection<LorroRelPort> filteredPorts = new ObservableCollection<LorroRelPort>();
            // The naming rule depends on the switch mode. SingleSwitching checks simplex receiver
            // or transmitter names, and any connector type other than Receiver is treated as
            // Transmitter; every other mode checks duplex names. Each call returns a new
            // collection, so changing it does not change Ports.
            switch (Msm.Settings.SwitchMode)
            {
                case ESystemMode.SingleSwitching:
                    switch(connectorType)
                    {
                        case EPortConnector.Receiver:
                            filteredPorts = new ObservableCollection<LorroRelPort>(result.Where(port => port.IsSimplexReceiverNamed));
                            break;
                        case EPortConnector.Transmitter:
                        default:
                            filteredPorts = new ObservableCollection<LorroRelPort>(result.Where(port => port.IsSimplexTransmitterNamed));
                            break;
                    }
                    
                    break;
                case ESystemMode.DualSwitching:
                default:
                    filteredPorts = new ObservableCollection<LorroRelPort>(result.Where(port => port.IsDuplexNamed));
                    break;
            }
            return filteredPorts;
        }

        /// <summary>
        /// Replaces Connections with the map from the %XD reply and pads any missing outputs with
        /// -1. Example: 16 installed ports and keys 0 to 11 give lastPort 11, so keys 12 to 15 are
        /// added; the bound stays below TotalPortInstalled because the keys are zero-based.
        /// </summary>
        private void UpdateConnections(SwitchCommandCrossPointMap connectionInfo)
        {
            Connections = connectionInfo.MapOutputToInput;

            if (this.DeviceInfo.TotalPortInstalled != this.Connections.Count())
            {
                int lastPort = this.Connections.Last().Key;
                for (int currentPort = lastPort + 1; currentPort < this.DeviceInfo.TotalPortInstalled; currentPort++)
                    this.Connections.Add(currentPort, -1);
            }
        }

        /// <summary>
        /// Same padding as UpdateConnections but with None entries, and starting at key 0 when the
        /// reply is empty: 16 ports and an empty map give keys 0 to 15, all None.
        /// </summary>
        private void UpdateRs232Connections(SwitchCommandRs232RoutingMap rs232ConnectionsInfo)
        {
            Rs232Connections = rs232ConnectionsInfo.MapOutputToInput;

            if (this.DeviceInfo.TotalPortInstalled != this.Rs232Connections.Count())
            {
                int lastPort = this.Rs232Connections.Count() > 0 ? this.Rs232Connections.Last().Key : -1;
                for (int currentPort = lastPort + 1; currentPort < this.DeviceInfo.TotalPortInstalled; currentPort++)
                    Rs232Connections.Add(currentPort, ERs232RoutingSource.None);
            }
        }

        /// <summary>
        /// Attaches each port listed in an alias zone to that zone by its one-based PortId,
        /// skipping ids beyond the installed ports. Duplex zones set ZoneDuplex; simplex zones set
        /// ZoneSimplexTX for source zones and ZoneSimplexRX for every other zone type. The zone is
        /// looked up by name in Zones.
        /// </summary>
        private void UpdateZones()
        {
            foreach (var aliasZone in SwitchAlias.Zones)
            {
                foreach (var aliasPort in aliasZone.Ports)
                {
                    if (aliasPort.PortId <= Ports.Count())
                    {
                        if (aliasZone.ZoneMode == ESystemMode.DualSwitching)
                        {
                            Ports[aliasPort.PortId - 1].ZoneDuplex = this.Zones[aliasZone.Name];
                        }
                        else
                        {
                            if (aliasZone.ZoneType == EZoneType.Sources)
                                Ports[aliasPort.PortId - 1].ZoneSimplexTX = this.Zones[aliasZone.Name];
                            else
                                Ports[aliasPort.PortId - 1].ZoneSimplexRX = this.Zones[aliasZone.Name];
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns as soon as the %XD command is queued; Connections is replaced and padded only
        /// when CommandCompleted fires.
        /// </summary>
        public void RefreshConnections()
        {
            var connectionInfo = new SwitchCommandCrossPointMap(0);
            connectionInfo.CommandCompleted += delegate()
            {
                UpdateConnections(connectionInfo);
            };

            PrimaryManager.SendCommand(connectionInfo);
        }

        /// <summary>
        /// Returns as soon as the %RD command is queued; Rs232Connections is replaced and padded
        /// only when CommandCompleted fires.
        /// </summary>
        public void RefreshRs232Connections()
        {
            var connectionInfo = new SwitchCommandRs232RoutingMap();
            connectionInfo.CommandCompleted += delegate()
            {
                UpdateRs232Connections(connectionInfo);
            };

            PrimaryManager.SendCommand(connectionInfo);
        }

        public void UpdateConfigSettings()
        {
        }

        /// <summary>
        /// Adds the eleven alarm types only on the first call; later calls keep the existing alarm
        /// objects, and Deinitialize does not clear them, so their state survives reinitialization.
        /// </summary>
        public void UpdateAlarms()
        {
            if (Alarms.Count() > 0)
                return;
            Alarms.AddRange(new SwitchAlarm[]{
                    new SwitchAlarm(EAlarmType.Fan_Fault),
                    new SwitchAlarm(EAlarmType.Filter_Fault),
                    new SwitchAlarm(EAlarmType.Filter_Replacement),
                    new SwitchAlarm(EAlarmType.InternalCrossPointChip_Temp),
                    new SwitchAlarm(EAlarmType.InternalDCRail_OutOfRange),
                    new SwitchAlarm(EAlarmType.IoCard_Temp),
                    new SwitchAlarm(EAlarmType.MainPower),
                    new SwitchAlarm(EAlarmType.PS1_Fail),
                    new SwitchAlarm(EAlarmType.PS1_Temp),
                    new SwitchAlarm(EAlarmType.PS2_Fail),
                    new SwitchAlarm(EAlarmType.PS2_Temp),
                });
        }

        /// <summary>
        /// Reads ten configuration values for four COM ports in one batch. COM1 and COM2 get
        /// settings, interface type and line-feed flag; COM3 and COM4 get settings and line-feed
        /// flag only. The list is cleared before sending and refilled in the callback only when no
        /// command failed, so any error leaves it empty.
        /// </summary>
        public void UpdateInternalComPorts()
        {
            SwitchCommandSwitchConfig com1Settings = new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com1Settings, null, true);
            SwitchCommandSwitchConfig com1Type = new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com1InterfaceType, null, true);
            SwitchCommandSwitchConfig com1AppendLF = new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com1AppendLf, null, true);

            SwitchCommandSwitchConfig com2Settings = new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com2Settings, null, true);
            SwitchCommandSwitchConfig com2Type = new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com2InterfaceType, null, true);
            SwitchCommandSwitchConfig com2AppendLF = new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com2AppendLf, null, true);

            SwitchCommandSwitchConfig com3Settings = new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com3Settings, null, true);
            SwitchCommandSwitchConfig com3AppendLF = new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com3AppendLf, null, true);

            SwitchCommandSwitchConfig com4Settings = new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com4Settings, null, true);
            SwitchCommandSwitchConfig com4AppendLF = new SwitchCommandSwitchConfig(SwitchConfigAttributes.Com4AppendLf, null, true);

            InternalComPorts.Clear();
            // The callback reads the command objects captured above, not the array, so the array
            // order does not affect which value goes where.
            this.PrimaryManager.SendCommands(new SwitchCommandSwitchConfig[] { com1Settings, com1Type, com1AppendLF, com2Settings, com2Type, com2AppendLF, com3Settings,com3AppendLF, com4Settings, com4AppendLF }, delegate(SwitchCommand[] array, int errorCount)
            {
                // check for errors
                if (errorCount > 0)
                    return;

                // COM 1 settings
                var portCom1 = new ComPortInfo();
                portCom1.Name = "COM1";
                portCom1.SwitchName = "First serial port rear panel (COM-R1)";
                portCom1.BaudRate = com1Settings.ComSettings.BaudRate;
                portCom1.DataBits = com1Settings.ComSettings.DataBits;
                portCom1.PortParity = com1Settings.ComSettings.PortParity;
                portCom1.StopBit = com1Settings.ComSettings.StopBit;
                portCom1.InterfaceTypeReadOnly = false;
                portCom1.ComInterfaceType = com1Type.InterfaceType;
                portCom1.AppendLf = com1AppendLF.AppendLf;
                portCom1.IsReadOnly = false;
                InternalComPorts.Add(portCom1);

                // COM 2 settings
                var portCom2 = new ComPortInfo();
                portCom2.Name = "COM2";
                portCom2.SwitchName = "Second serial port rear panel (COM-R2)";
                portCom2.BaudRate = com2Settings.ComSettings.BaudRate;
                portCom2.DataBits = com2Settings.ComSettings.DataBits;
                portCom2.PortParity = com2Settings.ComSettings.PortParity;
                portCom2.StopBit = com2Settings.ComSettings.StopBit;
                portCom2.InterfaceTypeReadOnly = false;
                portCom2.ComInterfaceType = com2Type.InterfaceType;
                portCom2.AppendLf = com2AppendLF.AppendLf;
                portCom2.IsReadOnly = false;
                InternalComPorts.Add(portCom2);


                // COM 3 settings
                var portCom3 = new ComPortInfo();
                portCom3.Name = "COM3";
                portCom3.SwitchName = "Serial port front panel (COM-F1)";
                portCom3.BaudRate = com3Settings.ComSettings.BaudRate;
                portCom3.DataBits = com3Settings.ComSettings.DataBits;
                portCom3.PortParity = com3Settings.ComSettings.PortParity;
                portCom3.StopBit = com3Settings.ComSettings.StopBit;
                portCom3.InterfaceTypeReadOnly = true;
                // The front port has no interface-type query; it is fixed to RS232 and locked
                // against editing.
                portCom3.ComInterfaceType = EComInterfaceType.RS232;
                portCom3.AppendLf = com3AppendLF.AppendLf;
                portCom3.IsReadOnly = false;
                InternalComPorts.Add(portCom3);


                // COM 4 settings
                var portCom4 = new ComPortInfo();
                portCom4.Name = "COM4";
                portCom4.SwitchName = "Touchscreen internal COM port (read-only only)";
                portCom4.BaudRate = com4Settings.ComSettings.BaudRate;
                portCom4.DataBits = com4Settings.ComSettings.DataBits;
                portCom4.PortParity = com4Settings.ComSettings.PortParity;
                portCom4.StopBit = com4Settings.ComSettings.StopBit;
                portCom4.InterfaceTypeReadOnly = true;
                portCom4.ComInterfaceType = EComInterfaceType.RS232;
                portCom4.AppendLf = com4AppendLF.AppendLf;
                // COM4 is the only port marked fully read-only.
                portCom4.IsReadOnly = true;
                InternalComPorts.Add(portCom4);
            });

        }

        /// <summary>
        /// Reads the master unsolicited flag and the per-port and Ethernet flags in one batch; if
        /// any read fails, UnsolicitedSettings keeps its previous values.
        /// </summary>
        protected void UpdateUnsolicitedSettings()
        {
            SwitchCommandSwitchConfig unsolMaster = new SwitchCommandSwitchConfig(SwitchConfigAttributes.ReportSolicitedMessage, null, true);
            SwitchCommandSwitchConfig unsolCom1 = new SwitchCommandSwitchConfig(SwitchConfigAttributes.UnsolicitedCom1, null, true);
            SwitchCommandSwitchConfig unsolCom2 = new SwitchCommandSwitchConfig(SwitchConfigAttributes.UnsolicitedCom2, null, true);
            SwitchCommandSwitchConfig unsolCom3 = new SwitchCommandSwitchConfig(SwitchConfigAttributes.UnsolicitedCom3, null, true);
            SwitchCommandSwitchConfig unsolCom4 = new SwitchCommandSwitchConfig(SwitchConfigAttributes.UnsolicitedCom4, null, true);
            SwitchCommandSwitchConfig unsolEthernet = new SwitchCommandSwitchConfig(SwitchConfigAttributes.UnsolicitedEthernet, null, true);

            this.PrimaryManager.SendCommands(new SwitchCommandSwitchConfig[] { unsolMaster, unsolCom1, unsolCom2, unsolCom3, unsolCom4, unsolEthernet }, delegate(SwitchCommand[] array, int errorCount)
            {
                // check for errors
                if (errorCount > 0)
                    return;

                this.UnsolicitedSettings.Master = unsolMaster.UnsolicitedState;
                this.UnsolicitedSettings.Com1 = unsolCom1.UnsolicitedState;
                this.UnsolicitedSettings.Com2 = unsolCom2.UnsolicitedState;
                this.UnsolicitedSettings.Com3 = unsolCom3.UnsolicitedState;
                this.UnsolicitedSettings.Com4 = unsolCom4.UnsolicitedState;
                this.UnsolicitedSettings.Ethernet = unsolEthernet.UnsolicitedState;
            });
        }

        /// <summary>
        /// Eight ports per card, numbered from 1: ports 1 to 8 give card 1, ports 9 to 16 give card
        /// 2, and a port id of 0 or less gives 0.
        /// </summary>
        protected int GetCardIdFromPortId(int portId)
        {
            if (portId <= 0)
                return 0;
            return ((portId - 1) / 8) + 1;
        }

        /// <summary>
        /// Saves aliases and settings, then stops monitoring and the workers, each only when
        /// active. The connection and the model are left in place; the connection-lost timer
        /// follows this with Deactivate for that.
        /// </summary>
        public void StopCommandProcessing()
        {
            // save settings
            if (Msm.Aliases != null)
            {
                SwitchAliases.Save(Msm.Aliases, "");
            }

            if (Msm.Settings != null)
            {
                // save settings
                SwitchSettings.Save(Msm.Settings, Msm.Settings.SettingsFile);
            }
            
            // force monitor stop
            if(PrimaryMonitoring.MonitoringStarted)
                PrimaryMonitoring.StopMonitoring();
            if (PrimaryManager.AreWorkersRunning())
                PrimaryManager.StopWorkers();
        }




        /// <summary>
        /// Takes one-based port numbers and builds the command with the output first. Connections
        /// changes only when the command completes, using zero-based keys: SetConnection(3, 5) sets
        /// Connections[4] to 2.
        /// </summary>
        public void SetConnection(int portFrom, int portTo)
        {
            SwitchCommandRouteVideoOutput cmd = new SwitchCommandRouteVideoOutput(portTo, portFrom);
            cmd.CommandCompleted += delegate()
            {
                Connections[portTo - 1] = portFrom - 1;
            };
            PrimaryManager.SendCommand(cmd);
        }

        /// <summary>
        /// Same as SetConnection but blocks in SendCommandAndWait with a 2000 timeout; the map is
        /// still updated through CommandCompleted.
        /// </summary>
        public void SetConnectionAndWait(int portFrom, int portTo)
        {
            SwitchCommandRouteVideoOutput cmd = new SwitchCommandRouteVideoOutput(portTo, portFrom);
            
            cmd.CommandCompleted += delegate()
            {
                Connections[portTo - 1] = portFrom - 1;
            };
            
            PrimaryManager.SendCommandAndWait(cmd, 2000);
        }

        /// <summary>
        /// Routes an RS-232 source to the one-based output portTo; once the command completes, the
        /// source is stored at key portTo - 1.
        /// </summary>
        public void SetRs232Connection(ERs232RoutingSource source, int portTo)
        {
            SwitchCommandRs232RoutingMapSet cmd = new SwitchCommandRs232RoutingMapSet(portTo, source);

            cmd.CommandCompleted += delegate()
            {
                Rs232Connections[portTo - 1] = source;
            };

            PrimaryManager.SendCommand(cmd);
        }
    }
}
