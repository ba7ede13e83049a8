/*
 * Exposes a VGA video module's low-level operations as WPF-bindable string properties and
 * commands: version and chip queries, debug mode, register, RAM and flash reads and writes, code
 * execution, reset, driver and flash uploads, custom commands and a full firmware update. Each
 * short command checks its text inputs, then starts a BackgroundWorker through RunCommandAsync.
 * The worker hands a command object built by VgaCommands to VgaModule.SendCommand. The completion
 * handler writes a status string once IsRunCompletedSuccess has judged the outcome. The paired
 * ...Wait properties read and write per-command-type delays kept statically in GProbeCommand. The
 * firmware update runs on its own worker, bw, with its own progress mapping and cancellation.
 */
using System;
using System.Diagnostics;
using System.Linq;

using ObvaVo.SydaLix.ViewModel;
using System.Windows.Input;
using System.Globalization;
using System.ComponentModel;
using System.Threading;
using System.IO;
using ObvaVo.Properties;

namespace ObvaVo.VgaModule
{
    /// <summary>
    /// Wraps one VgaVideoModule and one LandeNex product. Every worker-based command reports
    /// through Product.Mvm, so Product must be set before any of them runs.
    /// </summary>
    public class VgaModuleViewModel : BasicViewModel
    {
        /// <summary>
        /// Cached command instances. Each ICommand getter fills its field on first read with ??, so
        /// a binding that reads the property again gets the same RelayCommand rather than a new
        /// one.
        /// </summary>
        private RelayCommand _FindVersion;
        private RelayCommand _DoPhaseAdjust;
        private RelayCommand _FindChipInfo;
        private RelayCommand _EnterDebugMode;
        private RelayCommand _ExitDebugMode;
        private RelayCommand _ReadRegister;
        private RelayCommand _WriteRegister;
        private RelayCommand _WriteRam;
        private RelayCommand _ReadRam2;
        private RelayCommand _WriteRam2;
        private RelayCommand _ReadFlash;
        private RelayCommand _WriteFlash;
        private RelayCommand _WriteFastFlash;
        private RelayCommand _RunCode;
        private RelayCommand _Reset;
        private RelayCommand _UploadDriver;
        /// <summary>
        /// Set by UploadDriver just before its worker starts and cleared in its completion handler.
        /// RunCommandAsync's progress handler checks it first, to send percentages to
        /// UploadDriverProgress.
        /// </summary>
        private bool IsUploadingDriver;

        private RelayCommand _FindFlashId;
        private RelayCommand _EraseFlash;
        private RelayCommand _UploadFlash;
        /// <summary>
        /// Counterpart of IsUploadingDriver for UploadFlash. The progress handler only looks at it
        /// when IsUploadingDriver is false, so if both were set, percentages would go to the driver
        /// bar.
        /// </summary>
        private bool IsUploadingFlash;

        private RelayCommand _SendCustomCommand;

        private RelayCommand _SetUsbCheckInterval;

        private RelayCommand _BrowseVMFfile;
        private RelayCommand _UpdateFirmware;
        /// <summary>
        /// Worker for the firmware update alone. It is replaced on each UpdateFirmware run and kept
        /// afterwards so CancelUpdateFirmware can reach it; the short commands use Worker instead.
        /// </summary>
        private BackgroundWorker bw;
        private RelayCommand _CancelUpdateFirmware;

        /// <summary>
        /// Device I/O and the persistent settings (file paths, wait times, block size, USB wait)
        /// live on this module. Several public properties below read and write straight through to
        /// it instead of keeping their own copy.
        /// </summary>
        private VgaVideoModule VgaModule { get; set; }

        public LandeNex Product { get; set; }
        /// <summary>
        /// Shortcut to the main view model, which owns the logger, IsBusy and the default worker
        /// progress and completion handlers. It throws a NullReferenceException if Product is null.
        /// </summary>
        public ValvalinViewModel Mvm { get { return Product.Mvm; } }

        /// <summary>
        /// Pass-through to the module. BrowseVMFfile sets it to the path of the chosen firmware
        /// file.
        /// </summary>
        public string SelectedVMFFile
        {
            get { return VgaModule.SelectedVMFFile; }
            set { VgaModule.SelectedVMFFile = value; NotifyPropertyChanged("SelectedVMFFile"); }
        }
        /// <summary>
        /// Pass-through to the module. BrowseVMFfile fills it from the loaded firmware file, and
        /// UpdateFirmware refuses to start while it is null or empty.
        /// </summary>
        public string SelectedVmfFileVersion
        {
            get { return VgaModule.SelectedVmfFileVersion; }
            set { VgaModule.SelectedVmfFileVersion = value; NotifyPropertyChanged("SelectedVmfFileVersion"); }
        }
        private int _FirmwareUpdateProgress { get; set; }
        /// <summary>
        /// Overall progress of UpdateFirmware. Its progress handler writes raw percentages here or
        /// maps flash-stage percentages into the 24 to 84 band, and its completion handler resets
        /// it to 0.
        /// </summary>
        public int FirmwareUpdateProgress 
        {
            get { return _FirmwareUpdateProgress; }
            set { _FirmwareUpdateProgress = value; NotifyPropertyChanged("FirmwareUpdateProgress"); }
        }

        /// <summary>
        /// Text view of the module's UsbWait. Only positive integers are stored: "0", "-5" or "abc"
        /// are dropped with no change notification. This setter only stores the value;
        /// SetUsbCheckInterval is what sends it to the device, and it applies a tighter range.
        /// </summary>
        public string UsbCheckInterval
        {
            get { return VgaModule.UsbWait.ToString(); }
            set
            {
                int waitTime = 0;
                if (int.TryParse(value, out waitTime))
                {
                    if (waitTime > 0)
                    {
                        VgaModule.UsbWait = waitTime;
                        NotifyPropertyChanged("UsbCheckInterval");
                    }
                }
            }
        }

        /// <summary>
        /// The getter reflects the static GProbeCommand.UseFastValues flag. The setter stores "1"
        /// for true or "100" for false in UsbCheckInterval. It then executes SetUsbCheckInterval
        /// right away, which sends that interval to the module synchronously. UpdateFirmware's
        /// completion handler assigns false here, which sends 100.
        /// </summary>
        public bool UseFastValues
        {
            get { return GProbeCommand.UseFastValues; }
            set
            {
                this.UsbCheckInterval = (value) ? "1" : "100";
                this.SetUsbCheckInterval.Execute(null);

                this.NotifyPropertiesChanged(this);
            }
        }
        
        /// <summary>
        /// The string and int properties from here on share one pattern: a private auto-property
        /// holds the value, and the public setter raises NotifyPropertyChanged with the property's
        /// own name. That name must match exactly for WPF bindings to refresh. Command handlers
        /// assign these properties to show input errors and results.
        /// </summary>
        private string _Version {get; set;}
        public string Version 
        {
            get { return _Version; }
            set { _Version = value; NotifyPropertyChanged("Version"); }
        }

        private string _PhaseAdjustResult { get; set; }
        public string PhaseAdjustResult
        {
            get { return _PhaseAdjustResult; }
            set { _PhaseAdjustResult = value; NotifyPropertyChanged("PhaseAdjustResult"); }
        }

        private string _ChipInformationStr { get; set; }
        public string ChipInformationStr
        {
            get { return _ChipInformationStr; }
            set { _ChipInformationStr = value; NotifyPropertyChanged("ChipInformationStr"); }
        }

        private string _DebugModeStr { get; set; }
        public string DebugModeStr
        {
            get { return _DebugModeStr; }
            set { _DebugModeStr = value; NotifyPropertyChanged("DebugModeStr"); }
        }

        /// <summary>
        /// Hex text without a 0x prefix, parsed by ReadRegister as a ushort. The constructor's
        /// "C802" becomes 0xC802, which is 51202.
        /// </summary>
        private string _ReadRegisterAddress { get; set; }
        public string ReadRegisterAddress
        {
            get { return _ReadRegisterAddress; }
            set { _ReadRegisterAddress = value; NotifyPropertyChanged("ReadRegisterAddress"); }
        }
        private string _ReadRegisterValue { get; set; }
        public string ReadRegisterValue
        {
            get { return _ReadRegisterValue; }
            set { _ReadRegisterValue = value; NotifyPropertyChanged("ReadRegisterValue"); }
        }
        /// <summary>
        /// Seeded with "0", while WriteRegisterValue starts unset. Both are parsed as hex ushort
        /// when WriteRegister runs, so anything above FFFF is rejected. A null value makes TryParse
        /// return false, which shows "Invalid value".
        /// </summary>
        private string _WriteRegisterAddress { get; set; }
        public string WriteRegisterAddress
        {
            get { return _WriteRegisterAddress; }
            set { _WriteRegisterAddress = value; NotifyPropertyChanged("WriteRegisterAddress"); }
        }
        private string _WriteRegisterValue { get; set; }
        public string WriteRegisterValue
        {
            get { return _WriteRegisterValue; }
            set { _WriteRegisterValue = value; NotifyPropertyChanged("WriteRegisterValue"); }
        }
        private string _WriteRegisterResult { get; set; }
        public string WriteRegisterResult
        {
            get { return _WriteRegisterResult; }
            set { _WriteRegisterResult = value; NotifyPropertyChanged("WriteRegisterResult"); }
        }

        /// <summary>
        /// A 16-bit hex address for WriteRam. The matching WriteRamValue is a hex byte string with
        /// no spaces, which ConversionHelper turns into the bytes to send.
        /// </summary>
        private string _WriteRamAddress { get; set; }
        public string WriteRamAddress
        {
            get { return _WriteRamAddress; }
            set { _WriteRamAddress = value; NotifyPropertyChanged("WriteRamAddress"); }
        }
        private string _WriteRamValue { get; set; }
        public string WriteRamValue
        {
            get { return _WriteRamValue; }
            set { _WriteRamValue = value; NotifyPropertyChanged("WriteRamValue"); }
        }
        private string _WriteRamResult { get; set; }
        public string WriteRamResult
        {
            get { return _WriteRamResult; }
            set { _WriteRamResult = value; NotifyPropertyChanged("WriteRamResult"); }
        }

        /// <summary>
        /// ReadRam2 and WriteRam2 take 32-bit hex addresses (uint), unlike WriteRam's 16-bit one.
        /// ReadRam2Count is decimal, so the default "16" means sixteen bytes, not 0x16.
        /// </summary>
        private string _ReadRam2Address { get; set; }
        public string ReadRam2Address
        {
            get { return _ReadRam2Address; }
            set { _ReadRam2Address = value; NotifyPropertyChanged("ReadRam2Address"); }
        }
        private string _ReadRam2Count { get; set; }
        public string ReadRam2Count
        {
            get { return _ReadRam2Count; }
            set { _ReadRam2Count = value; NotifyPropertyChanged("ReadRam2Count"); }
        }
        private string _ReadRam2Value { get; set; }
        public string ReadRam2Value
        {
            get { return _ReadRam2Value; }
            set { _ReadRam2Value = value; NotifyPropertyChanged("ReadRam2Value"); }
        }

        private string _WriteRam2Address { get; set; }
        public string WriteRam2Address
        {
            get { return _WriteRam2Address; }
            set { _WriteRam2Address = value; NotifyPropertyChanged("WriteRam2Address"); }
        }
        private string _WriteRam2Result { get; set; }
        public string WriteRam2Result
        {
            get { return _WriteRam2Result; }
            set { _WriteRam2Result = value; NotifyPropertyChanged("WriteRam2Result"); }
        }
        private string _WriteRam2Value { get; set; }
        public string WriteRam2Value
        {
            get { return _WriteRam2Value; }
            set { _WriteRam2Value = value; NotifyPropertyChanged("WriteRam2Value"); }
        }

        /// <summary>
        /// Flash read and write addresses are 16-bit hex. ReadFlashCount is decimal, parsed with
        /// NumberStyles.Integer, so "0x10" fails while "16" is accepted.
        /// </summary>
        private string _ReadFlashAddress { get; set; }
        public string ReadFlashAddress
        {
            get { return _ReadFlashAddress; }
            set { _ReadFlashAddress = value; NotifyPropertyChanged("ReadFlashAddress"); }
        }
        private string _ReadFlashCount { get; set; }
        public string ReadFlashCount
        {
            get { return _ReadFlashCount; }
            set { _ReadFlashCount = value; NotifyPropertyChanged("ReadFlashCount"); }
        }
        private string _ReadFlashValue { get; set; }
        public string ReadFlashValue
        {
            get { return _ReadFlashValue; }
            set { _ReadFlashValue = value; NotifyPropertyChanged("ReadFlashValue"); }
        }

        private string _WriteFlashAddress { get; set; }
        public string WriteFlashAddress
        {
            get { return _WriteFlashAddress; }
            set { _WriteFlashAddress = value; NotifyPropertyChanged("WriteFlashAddress"); }
        }
        private string _WriteFlashValue { get; set; }
        public string WriteFlashValue
        {
            get { return _WriteFlashValue; }
            set { _WriteFlashValue = value; NotifyPropertyChanged("WriteFlashValue"); }
        }
        private string _WriteFlashResult { get; set; }
        public string WriteFlashResult
        {
            get { return _WriteFlashResult; }
            set { _WriteFlashResult = value; NotifyPropertyChanged("WriteFlashResult"); }
        }

        /// <summary>
        /// A 32-bit hex address. The default "0A0000" is 0xA0000, which is 655360 and lies beyond
        /// the 16-bit range that WriteFlash accepts.
        /// </summary>
        private string _WriteFastFlashAddress { get; set; }
        public string WriteFastFlashAddress
        {
            get { return _WriteFastFlashAddress; }
            set { _WriteFastFlashAddress = value; NotifyPropertyChanged("WriteFastFlashAddress"); }
        }
        private string _WriteFastFlashResult { get; set; }
        public string WriteFastFlashResult
        {
            get { return _WriteFastFlashResult; }
            set { _WriteFastFlashResult = value; NotifyPropertyChanged("WriteFastFlashResult"); }
        }
        private string _WriteFastFlashValue { get; set; }
        public string WriteFastFlashValue
        {
            get { return _WriteFastFlashValue; }
            set { _WriteFastFlashValue = value; NotifyPropertyChanged("WriteFastFlashValue"); }
        }

        /// <summary>
        /// Hex code id passed to RunCode. The default "0500" is 0x0500, the same id that
        /// UploadDriver's success message asks the user to run.
        /// </summary>
        private string _RunCodeId { get; set; }
        public string RunCodeId
        {
            get { return _RunCodeId; }
            set { _RunCodeId = value; NotifyPropertyChanged("RunCodeId"); }
        }
        private string _RunCodeResult { get; set; }
        public string RunCodeResult
        {
            get { return _RunCodeResult; }
            set { _RunCodeResult = value; NotifyPropertyChanged("RunCodeResult"); }
        }

        /// <summary>
        /// Parsed as a single hex byte, so "0" to "FF" are valid and "100" overflows and fails.
        /// </summary>
        private string _ResetType { get; set; }
        public string ResetType
        {
            get { return _ResetType; }
            set { _ResetType = value; NotifyPropertyChanged("ResetType"); }
        }
        private string _ResetResult { get; set; }
        public string ResetResult
        {
            get { return _ResetResult; }
            set { _ResetResult = value; NotifyPropertyChanged("ResetResult"); }
        }

        /// <summary>
        /// Pass-through to the module. UploadDriver and UpdateFirmware both check that the file
        /// exists before starting. BrowseVMFfile replaces it with the driver path extracted from a
        /// chosen firmware file.
        /// </summary>
        public string DriverPath
        {
            get { return VgaModule.DriverPath; }
            set { VgaModule.DriverPath = value; NotifyPropertyChanged("DriverPath"); }
        }
        private string _UploadDriverStatus { get; set; }
        public string UploadDriverStatus
        {
            get { return _UploadDriverStatus; }
            set { _UploadDriverStatus = value; NotifyPropertyChanged("UploadDriverStatus"); }
        }
        /// <summary>
        /// Filled from worker progress while IsUploadingDriver is set. UpdateFirmware also writes
        /// it when a progress report carries a LogEntry whose message is "&lt;S&gt;".
        /// </summary>
        private int _UploadDriverProgress { get; set; }
        public int UploadDriverProgress 
        {
            get { return _UploadDriverProgress; }
            set { _UploadDriverProgress = value; NotifyPropertyChanged("UploadDriverProgress"); }
        }

        private string _FlashId { get; set; }
        public string FlashId
        {
            get { return _FlashId; }
            set { _FlashId = value; NotifyPropertyChanged("FlashId"); }
        }
        private string _EraseFlashResult { get; set; }
        public string EraseFlashResult
        {
            get { return _EraseFlashResult; }
            set { _EraseFlashResult = value; NotifyPropertyChanged("EraseFlashResult"); }
        }

        /// <summary>
        /// Pass-through to the module. UploadFlash and UpdateFirmware require the file to exist,
        /// and BrowseVMFfile replaces it with the firmware path extracted from the chosen file.
        /// </summary>
        public string FlashFilePath
        {
            get { return VgaModule.FlashFilePath; }
            set { VgaModule.FlashFilePath = value; NotifyPropertyChanged("FlashFilePath"); }
        }
        /// <summary>
        /// Filled while IsUploadingFlash is set. UpdateFirmware also writes it for "&lt;L&gt;"
        /// reports, which additionally drive FirmwareUpdateProgress.
        /// </summary>
        private int _UploadFlashProgress { get; set; }
        public int UploadFlashProgress
        {
            get { return _UploadFlashProgress; }
            set { _UploadFlashProgress = value; NotifyPropertyChanged("UploadFlashProgress"); }
        }
        private string _UploadFlashStatus { get; set; }
        public string UploadFlashStatus
        {
            get { return _UploadFlashStatus; }
            set { _UploadFlashStatus = value; NotifyPropertyChanged("UploadFlashStatus"); }
        }

        /// <summary>
        /// Hex bytes to send. Spaces are allowed because SendCustomCommand strips them, so the
        /// default "12 FB" is handed on as "12FB".
        /// </summary>
        private string _CustomDataToSend { get; set; }
        public string CustomDataToSend
        {
            get { return _CustomDataToSend; }
            set { _CustomDataToSend = value; NotifyPropertyChanged("CustomDataToSend"); }
        }
        private string _CustomDataReceived { get; set; }
        public string CustomDataReceived
        {
            get { return _CustomDataReceived; }
            set { _CustomDataReceived = value; NotifyPropertyChanged("CustomDataReceived"); }
        }
        /// <summary>
        /// Parsed as a decimal byte, unlike ResetType: "00" and "255" are valid, but "FF" is not.
        /// </summary>
        private string _CustomHandlingByte { get; set; }
        public string CustomHandlingByte
        {
            get { return _CustomHandlingByte; }
            set { _CustomHandlingByte = value; NotifyPropertyChanged("CustomHandlingByte"); }
        }

        private bool _InvertAddress { get; set; }
        public bool InvertAddress
        {
            get { return _InvertAddress; }
            set { _InvertAddress = value; NotifyPropertyChanged("InvertAddress"); }
        }
        private bool _InvertCount { get; set; }
        public bool InvertCount
        {
            get { return _InvertCount; }
            set { _InvertCount = value; NotifyPropertyChanged("InvertCount"); }
        }
        private bool _InvertData { get; set; }
        public bool InvertData
        {
            get { return _InvertData; }
            set { _InvertData = value; NotifyPropertyChanged("InvertData"); }
        }
        private bool _InvertCrc { get; set; }
        public bool InvertCrc
        {
            get { return _InvertCrc; }
            set { _InvertCrc = value; NotifyPropertyChanged("InvertCrc"); }
        }

        /// <summary>
        /// Timing values for the module, shown as text. Any integer is accepted, including zero and
        /// negatives, and non-numeric input is ignored. WaitBeginMiddle and WaitMiddleEnd map onto
        /// the module's WaitPoolingBegin and WaitPoolingEnd.
        /// </summary>
        public string WaitPrimerBegin
        {
            get { return VgaModule.WaitPrimerBegin.ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val))
                {
                    VgaModule.WaitPrimerBegin = val; NotifyPropertyChanged("WaitPrimerBegin");
                }
            }
        }
        public string WaitBeginMiddle
        {
            get { return VgaModule.WaitPoolingBegin.ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val))
                {
                    VgaModule.WaitPoolingBegin = val; NotifyPropertyChanged("WaitBeginMiddle");
                }
            }
        }
        public string WaitMiddle
        {
            get { return VgaModule.WaitMiddle.ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val))
                {
                    VgaModule.WaitMiddle = val; NotifyPropertyChanged("WaitMiddle");
                }
            }
        }
        public string WaitMiddleEnd
        {
            get { return VgaModule.WaitPoolingEnd.ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val))
                {
                    VgaModule.WaitPoolingEnd = val; NotifyPropertyChanged("WaitMiddleEnd");
                }
            }
        }

        /// <summary>
        /// Same rule as the other wait fields: any integer is written to the module, and other text
        /// is ignored without notification.
        /// </summary>
        public string WaitInterBlock
        {
            get { return VgaModule.WaitInterBlock.ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val))
                {
                    VgaModule.WaitInterBlock = val; NotifyPropertyChanged("WaitInterBlock");
                }
            }
        }

        /// <summary>
        /// Accepted only when it parses and is at least 32. "64" is stored, while "16" or "abc"
        /// leave the module unchanged and raise no notification.
        /// </summary>
        public string BlockSize
        {
            get { return VgaModule.BlockSize.ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val) && val >= 32)
                {
                    VgaModule.BlockSize = val;
                    NotifyPropertyChanged("BlockSize");
                }
            }
        }

        /// <summary>
        /// Worker from the most recent RunCommandAsync call. Each command's DoWork lambda reads
        /// this property when it runs and passes it to the module, so progress reports travel
        /// through the handlers wired in RunCommandAsync.
        /// </summary>
        private BackgroundWorker Worker { get; set; }

        /// <summary>
        /// Product and module are stored first because the path setters below write through to
        /// VgaModule and would throw on a null module. The defaults give every input field a
        /// parseable value. The DriverPath and FlashFilePath assignments overwrite whatever paths
        /// the module held before.
        /// </summary>
        public VgaModuleViewModel(LandeNex product, VgaVideoModule module)
        {
            this.Product = product;
            this.VgaModule = module;

            this.Version = "Unknown";
            this.PhaseAdjustResult = "Unknown";
            this.DebugModeStr = "Disabled";
            this.ChipInformationStr = "Unknown";
            this.WriteRegisterAddress = "0";
            this.ReadRegisterValue = "Unknown";

            DriverPath = @"D:\Data\Firmware\isp_spi_ext.hex";
            ResetType = "0";
            RunCodeId = "0500";
            FlashFilePath = @"D:\Data\Firmware\VGA-TX.hex";

            WriteFastFlashAddress = "0A0000";
            WriteFastFlashValue = "0102030405060708090A0B0C0D0E0F00";

            WriteFlashAddress = "A000";
            WriteFlashValue = "0102030405060708090A0B0C0D0E0F00";
            ReadFlashAddress = "A000";
            ReadFlashCount = "16";

            ReadRam2Address = "0500";
            ReadRam2Count = "16";
            ReadRegisterAddress = "C802";

            CustomDataToSend = "12 FB";
            CustomHandlingByte = "00";

            this.WriteRamAddress = "0000";
            this.WriteRam2Address = "00000000";
            
        }

        /// <summary>
        /// Shared launcher for the short device commands. It makes a fresh BackgroundWorker and
        /// wires the caller's DoWork plus a progress handler and a completion handler. It then
        /// marks Mvm busy and starts the worker. Handlers are attached before RunWorkerAsync so no
        /// event is missed. Progress and completion events come back on the thread that started the
        /// worker, so the completion lambdas can set bound properties directly.
        /// </summary>
        private void RunCommandAsync(DoWorkEventHandler doWork, RunWorkerCompletedEventHandler workFinished)
        {
            Worker = new BackgroundWorker();
            Worker.WorkerReportsProgress = true;
            Worker.WorkerSupportsCancellation = true;
            Worker.DoWork += doWork;

            // Percentages of 0 or less are not copied to the upload bars. A positive value goes to
            // the driver bar when IsUploadingDriver is set, else to the flash bar when
            // IsUploadingFlash is set, else nowhere. For example, 40 during UploadFlash sets
            // UploadFlashProgress to 40.
            Worker.ProgressChanged += new ProgressChangedEventHandler((s, arg) =>
            {
                if (arg.ProgressPercentage > 0)
                {
                    if (this.IsUploadingDriver)
                        this.UploadDriverProgress = arg.ProgressPercentage;
                    else if (this.IsUploadingFlash)
                        this.UploadFlashProgress = arg.ProgressPercentage;
                }
                // The main view model's default progress handler is only called when advanced
                // logging is switched on.
                if (Mvm.Logger.ShowAdvancedLogging)
                {
                    Product.Mvm.DefaultProgressChanged(s, arg);
                }
            });
            // Mvm's default completion handling runs first and the command's own handler second.
            // The command's status text is therefore the last thing written.
            Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, arg) =>
            {
                Product.Mvm.DefaultRunWorkerCompleted(s, arg);

                workFinished.Invoke(s, arg);
            });

            // IsBusy is only ever set to true within this class; nothing here sets it back.
            Mvm.IsBusy = true;
            Worker.RunWorkerAsync();
        }
        
        /// <summary>
        /// Reads the firmware version. The parameter may be an AutoResetEvent, which is signalled
        /// after Version has been updated on either success or failure, so a caller waiting on it
        /// sees the final text. Any other parameter is ignored.
        /// </summary>
        public ICommand FindVersion
        {
            get
            {
                return _FindVersion ?? (_FindVersion = new RelayCommand(param =>
                {
                    this.Version = "Unknown";
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            // Runs on the worker thread. The returned command object becomes
                            // arg.Result, which IsRunCompletedSuccess inspects.
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateGetFirmwareVersion(), Worker);
                        },
                        (s, arg) =>
                        {
                            if (this.IsRunCompletedSuccess(arg))
                            {
                                // IsRunCompletedSuccess has already confirmed that Result is a
                                // GProbeCommand with Success set. This cast expects the
                                // version-specific subtype.
                                GProbeGetFirmwareVersion v = arg.Result as GProbeGetFirmwareVersion;
                                this.Version = v.FirmwareVersion.ToString();
                            }
                            else
                            {
                                this.Version = "Unable to find version";
                            }

                            if (param is AutoResetEvent)
                            {
                                (param as AutoResetEvent).Set();
                            }
                        }
                    );
                }, param => true));
            }
        }
        /// <summary>
        /// Wait for the version request, stored statically in GProbeCommand under the command's
        /// type, so it applies to every sender of that type. Any integer is accepted and
        /// non-numbers are ignored.
        /// </summary>
        public string FindVersionWait
        {
            get { return GProbeCommand.GetWait(typeof(GProbeGetFirmwareVersion)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(GProbeGetFirmwareVersion), val); NotifyPropertyChanged("FindVersionWait"); }
            }
        }

        /// <summary>
        /// Asks the module to adjust phase automatically. The reply carries no data to show, only
        /// success or failure.
        /// </summary>
        public ICommand DoPhaseAdjust
        {
            get
            {
                return _DoPhaseAdjust ?? (_DoPhaseAdjust = new RelayCommand(param =>
                {
                    this.PhaseAdjustResult = "Unknown";
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateAutoPhaseAdjust(), Worker);
                        },
                        (s, arg) =>
                        {
                            if (IsRunCompletedSuccess(arg))
                            {
                                this.PhaseAdjustResult = "Auto phase adjust done";
                            }
                            else
                            {
                                this.PhaseAdjustResult = "Unable to do phase auto phase-adjust";
                            }
                        }
                    );
                }, param => true));
            }
        }
        /// <summary>
        /// Wait for AutoPhaseAdjust. Zero and negative values are passed to SetWait unchanged.
        /// </summary>
        public string DoPhaseAdjustWait
        {
            get { return GProbeCommand.GetWait(typeof(AutoPhaseAdjust)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(AutoPhaseAdjust), val); NotifyPropertyChanged("DoPhaseAdjustWait"); }
            }
        }

        /// <summary>
        /// Reads chip information. The reply bytes are formatted with BytesArrayToString, a
        /// different helper from the one ReadRegister uses.
        /// </summary>
        public ICommand FindChipInfo
        {
            get
            {
                return _FindChipInfo ?? (_FindChipInfo = new RelayCommand(param =>
                {
                    this.ChipInformationStr = "Unknown";
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateGetChipInfo(), this.Worker);
                        },
                        (s, arg) =>
                        {
                            if (this.IsRunCompletedSuccess(arg))
                            {
                                ChipInformation r = arg.Result as ChipInformation;
                                this.ChipInformationStr = r.ReadData.ToArray().BytesArrayToString();
                            }
                            else
                            {
                                this.ChipInformationStr = "Unable to do get chip info.";
                            }
                        }
                    );
                }, param => true));
            }
        }
        /// <summary>
        /// Wait for ChipInformation, with the same parse-or-ignore rule as the other wait
        /// properties.
        /// </summary>
        public string FindChipInfoWait
        {
            get { return GProbeCommand.GetWait(typeof(ChipInformation)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(ChipInformation), val); NotifyPropertyChanged("FindChipInfoWait"); }
            }
        }

        /// <summary>
        /// EnterDebugMode and ExitDebugMode both write DebugModeStr, so it shows whichever finished
        /// last. Each press first resets it to "Unknown".
        /// </summary>
        public ICommand EnterDebugMode
        {
            get
            {
                return _EnterDebugMode ?? (_EnterDebugMode = new RelayCommand(param =>
                {
                    this.DebugModeStr = "Unknown";
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateEnterDebugMode(), Worker);
                        },
                        (s, arg) =>
                        {
                            if (this.IsRunCompletedSuccess(arg))
                            {
                                this.DebugModeStr = "Debug Mode Enabled";
                            }
                            else
                            {
                                this.DebugModeStr = "Unable to enter debug mode.";
                            }
                        }
                    );
                }, param => true));
            }
        }
        /// <summary>
        /// Wait for the EnterDebugMode command type, named in full here; typeof in both getter and
        /// setter must name the same type so they address the same stored value.
        /// </summary>
        public string EnterDebugModeWait
        {
            get { return GProbeCommand.GetWait(typeof(ObvaVo.VgaModule.EnterDebugMode)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(ObvaVo.VgaModule.EnterDebugMode), val); NotifyPropertyChanged("EnterDebugModeWait"); }
            }
        }

        public ICommand ExitDebugMode
        {
            get
            {
                return _ExitDebugMode ?? (_ExitDebugMode = new RelayCommand(param =>
                {
                    this.DebugModeStr = "Unknown";
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateExitDebugMode(), Worker);
                        },
                        (s, arg) =>
                        {
                            if (this.IsRunCompletedSuccess(arg))
                            {
                                this.DebugModeStr = "Debug Mode Disabled";
                            }
                            else
                            {
                                this.DebugModeStr = "Unable to exit debug mode.";
                            }
                        }
                    );
                }, param => true));
            }
        }
        public string ExitDebugModeWait
        {
            get { return GProbeCommand.GetWait(typeof(ObvaVo.VgaModule.ExitDebugMode)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(ObvaVo.VgaModule.ExitDebugMode), val); NotifyPropertyChanged("ExitDebugModeWait"); }
            }
        }

        /// <summary>
        /// The address is parsed as hex on the UI thread before any worker starts, so a bad address
        /// never reaches the device. "C802" gives 0xC802, while "1C802" overflows a ushort and
        /// shows "Invalid address".
        /// </summary>
        public ICommand ReadRegister
        {
            get
            {
                return _ReadRegister ?? (_ReadRegister = new RelayCommand(param =>
                {
                    this.ReadRegisterValue = "Unknown";
                    ushort addr = 0;
                    if(!ushort.TryParse(ReadRegisterAddress, NumberStyles.HexNumber, null, out addr))
                    {
                        this.ReadRegisterValue = "Invalid address";
                        return;
                    }
                    
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateReadRegister(addr), this.Worker);
                        },
                        (s, arg) =>
                        {
                            if (this.IsRunCompletedSuccess(arg))
                            {
                                ReadRegister r = arg.Result as ReadRegister;
                                // Register bytes are shown with the no-space hex helper.
                                this.ReadRegisterValue = r.ReadData.ToArray().BytesArrayToStringNoSpace();
                            }
                            else
                            {
                                this.ReadRegisterValue = "Unable to read register.";
                            }
                        }
                    );
                }, param => true));
            }
        }
        public string ReadRegisterWait
        {
            get { return GProbeCommand.GetWait(typeof(ReadRegister)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(ReadRegister), val); NotifyPropertyChanged("ReadRegisterWait"); }
            }
        }

        /// <summary>
        /// Both address and value must be 16-bit hex. The value is only checked after the address
        /// passes, so the first bad field is the one reported.
        /// </summary>
        public ICommand WriteRegister
        {
            get
            {
                return _WriteRegister ?? (_WriteRegister = new RelayCommand(param =>
                {
                    this.WriteRegisterResult = "Unknown";
                    ushort addr = 0;
                    if (!ushort.TryParse(WriteRegisterAddress, NumberStyles.HexNumber, null, out addr))
                    {
                        this.WriteRegisterResult = "Invalid address";
                        return;
                    }
                    ushort val = 0;
                    if (!ushort.TryParse(WriteRegisterValue, NumberStyles.HexNumber, null, out val))
                    {
                        this.WriteRegisterResult = "Invalid value";
                        return;
                    }
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateWriteRegister(addr, val), this.Worker);
                        },
                        (s, arg) =>
                        {
                            if (this.IsRunCompletedSuccess(arg))
                            {
                                this.WriteRegisterResult = "Success";
                            }
                            else
                            {
                                this.WriteRegisterResult = "Unable to write register.";
                            }
                        }
                    );
                }, param => true));
            }
        }
        /// <summary>
        /// Wait for the WriteRegister command type.
        /// </summary>
        public string WriteRegisterWait
        {
            get { return GProbeCommand.GetWait(typeof(WriteRegister)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(WriteRegister), val); NotifyPropertyChanged("WriteRegisterWait"); }
            }
        }

        /// <summary>
        /// Writes a byte string to a 16-bit RAM address. The value string goes through
        /// ConversionHelper with no space stripping, so "01 02" is handed to it as typed.
        /// </summary>
        public ICommand WriteRam
        {
            get
            {
                return _WriteRam ?? (_WriteRam = new RelayCommand(param =>
                {
                    this.WriteRamResult = "Unknown";
                    ushort addr = 0;
                    if (!ushort.TryParse(WriteRamAddress, NumberStyles.HexNumber, null, out addr))
                    {
                        this.WriteRamResult = "Invalid address";
                        return;
                    }
                    byte[] val;
                    if (!ConversionHelper.TryStringNoSpaceToByteArray(WriteRamValue, out val))
                    {
                        this.WriteRamResult = "Invalid value";
                        return;
                    }
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateRamWrite(addr, val), this.Worker);
                        },
                        (s, arg) =>
                        {
                            if (this.IsRunCompletedSuccess(arg))
                            {
                                this.WriteRamResult = "Success";
                            }
                            else
                            {
                                this.WriteRamResult = "Unable to write to RAM.";
                            }
                        }
                    );
                }, param => true));
            }
        }
        /// <summary>
        /// Wait for the WriteRam command type.
        /// </summary>
        public string WriteRamWait
        {
            get { return GProbeCommand.GetWait(typeof(WriteRam)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(WriteRam), val); NotifyPropertyChanged("WriteRamWait"); }
            }
        }

        /// <summary>
        /// Reads count bytes from a 32-bit hex address. The count is decimal, and 0 parses fine and
        /// is passed on to the command factory.
        /// </summary>
        public ICommand ReadRam2
        {
            get
            {
                return _ReadRam2 ?? (_ReadRam2 = new RelayCommand(param =>
                {
                    this.ReadRam2Value = "Unknown";
                    uint addr = 0;
                    if (!uint.TryParse(ReadRam2Address, NumberStyles.HexNumber, null, out addr))
                    {
                        this.ReadRam2Value = "Invalid address";
                        return;
                    }
                    uint count = 0;
                    if (!uint.TryParse(ReadRam2Count, NumberStyles.Integer, null, out count))
                    {
                        this.ReadRam2Value = "Invalid count";
                        return;
                    }
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateRamRead2(addr, count), this.Worker);
                        },
                        (s, arg) =>
                        {
                            if (this.IsRunCompletedSuccess(arg))
                            {
                                ReadRam2 r = arg.Result as ReadRam2;
                                this.ReadRam2Value = r.ReadData.ToArray().BytesArrayToString();
                            }
                            else
                            {
                                this.ReadRam2Value = "Unable to write to RAM.";
                            }
                        }
                    );
                }, param => true));
            }
        }
        /// <summary>
        /// Wait for the ReadRam2 command type.
        /// </summary>
        public string ReadRam2Wait
        {
            get { return GProbeCommand.GetWait(typeof(ReadRam2)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(ReadRam2), val); NotifyPropertyChanged("ReadRam2Wait"); }
            }
        }

        /// <summary>
        /// Like WriteRam, but with a 32-bit hex address ("00000000" by default) and a separate
        /// command factory.
        /// </summary>
        public ICommand WriteRam2
        {
            get
            {
                return _WriteRam2 ?? (_WriteRam2 = new RelayCommand(param =>
                {
                    this.WriteRam2Result = "Unknown";
                    uint addr = 0;
                    if (!uint.TryParse(WriteRam2Address, NumberStyles.HexNumber, null, out addr))
                    {
                        this.WriteRam2Result = "Invalid address";
                        return;
                    }
                    byte[] val;
                    if (!ConversionHelper.TryStringNoSpaceToByteArray(WriteRam2Value, out val))
                    {
                        this.WriteRam2Result = "Invalid value";
                        return;
                    }
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateRamWrite2(addr, val), this.Worker);
                        },
                        (s, arg) =>
                        {
                            if (this.IsRunCompletedSuccess(arg))
                            {
                                this.WriteRam2Result = "Success";
                            }
                            else
                            {
                                this.WriteRam2Result = "Unable to write to RAM2.";
                            }
                        }
                    );
                }, param => true));
            }
        }
        public string WriteRam2Wait
        {
            get { return GProbeCommand.GetWait(typeof(WriteRam2)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(WriteRam2), val); NotifyPropertyChanged("WriteRam2Wait"); }
            }
        }

        /// <summary>
        /// Reads from a 16-bit hex flash address with a decimal count. The result is formatted by
        /// BytesArrayToStringAscii, a different helper from the hex displays above.
        /// </summary>
        public ICommand ReadFlash
        {
            get
            {
                return _ReadFlash ?? (_ReadFlash = new RelayCommand(param =>
                {
                    this.ReadFlashValue = "Unknown";
                    ushort addr = 0;
                    if (!ushort.TryParse(ReadFlashAddress, NumberStyles.HexNumber, null, out addr))
                    {
                        this.ReadFlashValue = "Invalid address";
                        return;
                    }
                    uint count = 0;
                    if (!uint.TryParse(ReadFlashCount, NumberStyles.Integer, null, out count))
                    {
                        this.ReadFlashValue = "Invalid count";
                        return;
                    }
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateFlashRead(addr, count), this.Worker);
                        },
                        (s, arg) =>
                        {
                            if (this.IsRunCompletedSuccess(arg))
                            {
                                FlashRead r = arg.Result as FlashRead;
                                this.ReadFlashValue = r.ReadData.ToArray().BytesArrayToStringAscii();
                            }
                            else
                            {
                                this.ReadFlashValue = "Unable to read Flash.";
                            }
                        }
                    );
                }, param => true));
            }
        }
        public string ReadFlashWait
        {
            get { return GProbeCommand.GetWait(typeof(FlashRead)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(FlashRead), val); NotifyPropertyChanged("ReadFlashWait"); }
            }
        }

        /// <summary>
        /// Writes a hex byte string to a 16-bit flash address. Validation order and messages match
        /// WriteRam.
        /// </summary>
        public ICommand WriteFlash
        {
            get
            {
                return _WriteFlash ?? (_WriteFlash = new RelayCommand(param =>
                {
                    this.WriteFlashResult = "Unknown";
                    ushort addr = 0;
                    if (!ushort.TryParse(WriteFlashAddress, NumberStyles.HexNumber, null, out addr))
                    {
                        this.WriteFlashResult = "Invalid address";
                        return;
                    }
                    byte[] val;
                    if (!ConversionHelper.TryStringNoSpaceToByteArray(WriteFlashValue, out val))
                    {
                        this.WriteFlashResult = "Invalid value";
                        return;
                    }
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateFlashWrite(addr, val), this.Worker);
                        },
                        (s, arg) =>
                        {
                            if (this.IsRunCompletedSuccess(arg))
                            {
                                this.WriteFlashResult = "Success";
                            }
                            else
                            {
                                this.WriteFlashResult = "Unable to write to Flash.";
                            }
                        }
                    );
                }, param => true));
            }
        }
        public string WriteFlashWait
        {
            get { return GProbeCommand.GetWait(typeof(FlashWrite)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(FlashWrite), val); NotifyPropertyChanged("WriteFlashWait"); }
            }
        }

        /// <summary>
        /// The command parameter selects the steps. "All" (also the default when the parameter is
        /// not a string) sends the primer, waits 800 ms, then sends the data. "Primer" or "Data"
        /// sends only that part. Address and value are validated in every case, even for "Primer",
        /// whose send does not use them.
        /// </summary>
        public ICommand WriteFastFlash
        {
            get
            {
                return _WriteFastFlash ?? (_WriteFastFlash = new RelayCommand(param =>
                {
                    string options = "All";
                    // A string parameter such as "Primer" replaces the default; a null or
                    // non-string parameter keeps "All".
                    if(param is string)
                    {
                        options = param as string;
                    }
                    this.WriteFastFlashResult = "Unknown";
                    uint addr = 0;
                    if (!uint.TryParse(WriteFastFlashAddress, NumberStyles.HexNumber, null, out addr))
                    {
                        this.WriteFastFlashResult = "Invalid address";
                        return;
                    }

                    byte[] val;
                    if (!ConversionHelper.TryStringNoSpaceToByteArray(WriteFastFlashValue, out val))
                    {
                        this.WriteFastFlashResult = "Invalid value";
                        return;
                    }

                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            // In the "All" case, Result is overwritten by the data step, so the
                            // reported outcome is the data command's and the primer's result is
                            // discarded. Any other string sends nothing and leaves Result null,
                            // which IsRunCompletedSuccess treats as failure.
                            if(options == "All")
                            {
                                arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateFastFlashWritePrimer(), Worker);
                                // A fixed 800 ms pause on the worker thread between the two sends;
                                // the UI thread is not blocked.
                                Thread.Sleep(800);
                                arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateFastFlashWriteData(addr, val), Worker);
                            }
                            else if(options == "Primer")
                            {
                                arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateFastFlashWritePrimer(), Worker);
                            }
                            else if(options == "Data")
                            {
                                arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateFastFlashWriteData(addr, val), Worker);
                            }
                        },
                        (s, arg) =>
                        {
                            // A primer-only run skips IsRunCompletedSuccess entirely and always
                            // reports that it is waiting for data.
                            if (options != "Primer")
                            {
                                if (this.IsRunCompletedSuccess(arg))
                                {
                                    this.WriteFastFlashResult = "Success";
                                }
                                else
                                {
                                    this.WriteFastFlashResult = "Unable to write 'fast' to Flash.";
                                }
                            }
                            else
                            {
                                this.WriteFastFlashResult = "Primer send (waiting for data)";
                            }
                        }
                    );
                }, param => true));
            }
        }
        /// <summary>
        /// Wait for FastFlashWriteData only. No wait for the primer command is exposed in this
        /// class.
        /// </summary>
        public string WriteFastFlashWait
        {
            get { return GProbeCommand.GetWait(typeof(FastFlashWriteData)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(FastFlashWriteData), val); NotifyPropertyChanged("WriteFastFlashWait"); }
            }
        }
        
        /// <summary>
        /// Runs code by a 16-bit hex id. After UploadDriver, the status message asks for id 0500,
        /// which is this field's default.
        /// </summary>
        public ICommand RunCode
        {
            get
            {
                return _RunCode ?? (_RunCode = new RelayCommand(param =>
                {
                    this.RunCodeResult = "Unknown";
                    ushort codeId = 0;
                    if (!ushort.TryParse(RunCodeId, NumberStyles.HexNumber, null, out codeId))
                    {
                        this.RunCodeResult = "Invalid codeId parsing";
                        return;
                    }
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateRunCode(codeId), Worker);
                        },
                        (s, arg) =>
                        {
                            if (this.IsRunCompletedSuccess(arg))
                            {
                                this.RunCodeResult = "Success";
                            }
                            else
                            {
                                this.RunCodeResult = "Fail to run code";
                            }
                        }
                    );
                }, param => true));
            }
        }
        /// <summary>
        /// Wait for the RunCode command type.
        /// </summary>
        public string RunCodeWait
        {
            get { return GProbeCommand.GetWait(typeof(RunCode)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(RunCode), val); NotifyPropertyChanged("RunCodeWait"); }
            }
        }

        /// <summary>
        /// Sends a reset with a one-byte hex type. Its failure text is the same as RunCode's.
        /// </summary>
        public ICommand Reset
        {
            get
            {
                return _Reset ?? (_Reset = new RelayCommand(param =>
                {
                    this.ResetResult = "Unknown";
                    byte resetType = 0;
                    if (!byte.TryParse(ResetType, NumberStyles.HexNumber, null, out resetType))
                    {
                        this.ResetResult = "Invalid reset type parsing";
                        return;
                    }
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateReset(resetType), Worker);
                        },
                        (s, arg) =>
                        {
                            if (this.IsRunCompletedSuccess(arg))
                            {
                                this.ResetResult = "Success";
                            }
                            else
                            {
                                this.ResetResult = "Fail to run code";
                            }
                        }
                    );
                }, param => true));
            }
        }
        /// <summary>
        /// Wait for the Reset command type, named in full like the debug-mode types.
        /// </summary>
        public string ResetWait
        {
            get { return GProbeCommand.GetWait(typeof(ObvaVo.VgaModule.Reset)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(ObvaVo.VgaModule.Reset), val); NotifyPropertyChanged("ResetWait"); }
            }
        }

        /// <summary>
        /// Checks on the UI thread that the driver file exists. It then sets IsUploadingDriver and
        /// clears the bar before starting, so RunCommandAsync's progress handler routes the
        /// module's percentages to UploadDriverProgress.
        /// </summary>
        public ICommand UploadDriver
        {
            get
            {
                return _UploadDriver ?? (_UploadDriver = new RelayCommand(param =>
                {
                    if (!File.Exists(DriverPath))
                    {
                        UploadDriverStatus = "File not found";
                        return;
                    }

                    IsUploadingDriver = true;    
                    UploadDriverProgress = 0;
                    UploadDriverStatus = "Do not unplug device";
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            // UploadFlashDriver returns nothing, so Result is set to true once it
                            // returns. An exception thrown inside it becomes arg.Error, and the
                            // status shows "Error".
                            this.VgaModule.UploadFlashDriver(DriverPath, Worker);
                            arg.Result = true;
                        },
                        (s, arg) =>
                        {
                            // The flag and the bar are reset before the outcome is checked, so
                            // they are cleared on success, error and cancellation alike.
                            UploadDriverProgress = 0;
                            IsUploadingDriver = false;
                            if (IsRunCompletedSuccess(arg))
                            {
                                UploadDriverStatus = "Driver is in Memory (Need to RUN CODE 0x0500).";
                            }
                            else
                            {
                                UploadDriverStatus = "Error";
                            }
                        }
                    );
                }, param => true));
            }
        }

        /// <summary>
        /// Reads the flash chip id and shows its bytes via BytesArrayToString.
        /// </summary>
        public ICommand FindFlashId
        {
            get
            {
                return _FindFlashId ?? (_FindFlashId = new RelayCommand(param =>
                {
                    this.FlashId = "Unknown";
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateFlashId(), Worker);
                        },
                        (s, arg) =>
                        {
                            if (IsRunCompletedSuccess(arg))
                            {
                                // The type FlashId and the string property FlashId share a name.
                                // The declaration here uses the type, and this.FlashId the
                                // property.
                                FlashId id = arg.Result as FlashId;
                                this.FlashId = id.ReadData.ToArray().BytesArrayToString();
                            }
                            else
                            {
                                this.FlashId = "Fail to get flash ID";
                            }
                        }
                    );
                }, param => true));
            }
        }
        public string FindFlashIdWait
        {
            get { return GProbeCommand.GetWait(typeof(FlashId)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(FlashId), val); NotifyPropertyChanged("FindFlashIdWait"); }
            }
        }

        /// <summary>
        /// Erases flash without any address input. Success means only that the returned command
        /// reported Success.
        /// </summary>
        public ICommand EraseFlash
        {
            get
            {
                return _EraseFlash ?? (_EraseFlash = new RelayCommand(param =>
                {
                    this.EraseFlashResult = "Unknown";
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateFlashErase(), Worker);
                        },
                        (s, arg) =>
                        {
                            if (IsRunCompletedSuccess(arg))
                            {
                                this.EraseFlashResult = "Success";
                            }
                            else
                            {
                                this.EraseFlashResult = "Fail to erase flash";
                            }
                        }
                    );
                }, param => true));
            }
        }
        /// <summary>
        /// Wait for the FlashErase command type.
        /// </summary>
        public string EraseFlashWait
        {
            get { return GProbeCommand.GetWait(typeof(FlashErase)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(FlashErase), val); NotifyPropertyChanged("EraseFlashWait"); }
            }
        }

        /// <summary>
        /// Same flow as UploadDriver, but with FlashFilePath and IsUploadingFlash. The file is also
        /// handed to the module's UploadFlashDriver, and its progress lands on UploadFlashProgress.
        /// </summary>
        public ICommand UploadFlash
        {
            get
            {
                return _UploadFlash ?? (_UploadFlash = new RelayCommand(param =>
                {
                    if (!File.Exists(FlashFilePath))
                    {
                        UploadFlashStatus = "File not found";
                        return;
                    }

                    IsUploadingFlash = true;
                    UploadFlashProgress = 0;    
                    UploadFlashStatus = "Do not unplug device";
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            // Result is set to true once the upload returns, so only an exception
                            // or cancellation makes IsRunCompletedSuccess report failure.
                            this.VgaModule.UploadFlashDriver(FlashFilePath, Worker);
                            arg.Result = true;
                        },
                        (s, arg) =>
                        {
                            IsUploadingFlash = false;
                            UploadFlashProgress = 0;
                            if (IsRunCompletedSuccess(arg))
                            {
                                UploadFlashStatus = "Flash is in Memory.";
                            }
                            else
                            {
                                UploadFlashStatus = "Error";
                            }
                        }
                    );
                }, param => true));
            }
        }
        /// <summary>
        /// Exposes the wait stored for FastFlashWriteDataEnd.
        /// </summary>
        public string UploadFlashWait
        {
            get { return GProbeCommand.GetWait(typeof(FastFlashWriteDataEnd)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(FastFlashWriteDataEnd), val); NotifyPropertyChanged("UploadFlashWait"); }
            }
        }

        /// <summary>
        /// Unlike the other commands, input parsing happens inside DoWork on the worker thread. A
        /// parse failure there sets CustomDataReceived and returns with Result still null, so the
        /// completion handler treats the run as failed.
        /// </summary>
        public ICommand SendCustomCommand
        {
            get
            {
                return _SendCustomCommand ?? (_SendCustomCommand = new RelayCommand(param =>
                {
                    this.CustomDataReceived = "Unknown";
                    RunCommandAsync
                    (
                        (s, arg) =>
                        {
                            string dataToSend = CustomDataToSend;
                            // Spaces are removed before conversion, so "12 FB" becomes "12FB".
                            if (CustomDataToSend.Contains(" "))
                            {
                                dataToSend = CustomDataToSend.Replace(" ", "");
                            }

                            byte[] data;
                            if (!ConversionHelper.TryStringNoSpaceToByteArray(dataToSend, out data))
                            {
                                this.CustomDataReceived = "Invalid data to send";
                                return;
                            }

                            byte handling = 0;
                            // No NumberStyles argument is given, so this is a decimal parse: "00"
                            // gives 0 and "255" gives 255, while "FF" fails.
                            if(!byte.TryParse(CustomHandlingByte, out handling))
                            {
                                this.CustomDataReceived = "Invalid handling parsing (1 byte)";
                                return;
                            }
                            arg.Result = this.VgaModule.SendCommand(VgaCommands.CreateCustomCommand(data, handling), Worker);
                        },
                        (s, arg) =>
                        {
                            if (IsRunCompletedSuccess(arg))
                            {
                                // The reply is read through the base GProbeCommand, so whichever
                                // command type SendCommand returns can be displayed.
                                GProbeCommand r = arg.Result as GProbeCommand;
                                this.CustomDataReceived = r.ReadData.ToArray().BytesArrayToString();
                            }
                            else
                            {
                                this.CustomDataReceived = "Fail to get flash ID";
                            }
                        }
                    );
                }, param => true));
            }
        }
        /// <summary>
        /// Wait for the GProbeCustomCommand type.
        /// </summary>
        public string SendCustomCommandWait
        {
            get { return GProbeCommand.GetWait(typeof(GProbeCustomCommand)).ToString(); }
            set
            {
                int val = 0;
                if (int.TryParse(value, out val)) { GProbeCommand.SetWait(typeof(GProbeCustomCommand), val); NotifyPropertyChanged("SendCustomCommandWait"); }
            }
        }

        /// <summary>
        /// Re-parses UsbCheckInterval and sends only values from 1 to 254 to the module. "100" is
        /// sent; "300" is logged as an error even though the UsbCheckInterval setter already stored
        /// it on the module. The command runs synchronously on the calling thread, not on a worker,
        /// and non-numeric text does nothing.
        /// </summary>
        public ICommand SetUsbCheckInterval
        {
            get
            {
                return _SetUsbCheckInterval ?? (_SetUsbCheckInterval = new RelayCommand(
                param =>
                {
                    int checkInterval = 0;
                    if (int.TryParse(this.UsbCheckInterval, out checkInterval))
                    {
                        if(checkInterval > 0 && checkInterval < 255)
                        {
                            try
                            {
                                string rep = "";
                                this.VgaModule.SetUsbWait(checkInterval, out rep);
                                // The module's reply text is logged as Ok. Any exception from
                                // SetUsbWait is caught below, and its message is logged as Error.
                                Mvm.Logger.Log = new LogEntry("VGA", LogEntryStatus.Ok, rep);
                            }
                            catch (Exception ex)
                            {
                                Mvm.Logger.Log = new LogEntry("VGA", LogEntryStatus.Error, ex.Message);
                            }
                        }
                        else
                        {
                            Mvm.Logger.Log = new LogEntry("VGA", LogEntryStatus.Error, "Value must be > 0 and < 255...");
                        }
                    }
                }, param => true));
            }
        }

        /// <summary>
        /// Opens a file dialog filtered to the firmware extension from the application settings.
        /// CheckFileExists makes the dialog itself refuse names of files that do not exist.
        /// </summary>
        public ICommand BrowseVMFfile
        {
            get
            {
                return _BrowseVMFfile ?? (_BrowseVMFfile = new RelayCommand(
                param =>
                {
                    // Create OpenFileDialog
                    Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                    // Set filter for file extension and default file extension
                    dlg.Filter = "VGA module firmware file|*" + Settings.Default.CreateBin_VgaExtension;
                    dlg.CheckFileExists = true;

                    // Display OpenFileDialog by calling ShowDialog method
                    bool? result = dlg.ShowDialog();

                    // Load the selected firmware file
                    if (result == true)
                    {
                        // On OK, the chosen file is loaded as a FirmwareFile. Its extracted driver
                        // path, extracted firmware path and version replace DriverPath,
                        // FlashFilePath and SelectedVmfFileVersion, which UpdateFirmware then
                        // checks and uses. Cancelling the dialog leaves all of them unchanged.
                        this.SelectedVMFFile = dlg.FileName;
                        FirmwareFile firm = new FirmwareFile(this.SelectedVMFFile);
                        this.DriverPath = firm.ExtractedVgaDriverPath;
                        this.FlashFilePath = firm.ExtractedVgaFirmwarePath;
                        this.SelectedVmfFileVersion = firm.FirmwareVersion.ToString();
                    }
                }, param => true));
            }
        }

        /// <summary>
        /// Checks, in order, that the driver file exists, that the flash file exists and that a
        /// version string is present, logging and stopping at the first failure. It then runs
        /// VgaModule.UpdateFirmware on a new worker stored in bw. That worker is separate from
        /// Worker, so this command's own progress handler applies instead of RunCommandAsync's.
        /// </summary>
        public ICommand UpdateFirmware
        {
            get
            {
                return _UpdateFirmware ?? (_UpdateFirmware = new RelayCommand(
                param =>
                {
                    if (!File.Exists(DriverPath))
                    {
                        Mvm.Logger.Log = new LogEntry("VGA", LogEntryStatus.Error, "Driver file not found {0}", DriverPath);
                        return;
                    }

                    if (!File.Exists(FlashFilePath))
                    {
                        Mvm.Logger.Log = new LogEntry("VGA", LogEntryStatus.Error, "Flash firmware file not found {0}", FlashFilePath);
                        return;
                    }

                    // Count() is LINQ over the string's characters, so this rejects the empty
                    // string as well as null.
                    if(SelectedVmfFileVersion == null || SelectedVmfFileVersion.Count() == 0)
                    {
                        Mvm.Logger.Log = new LogEntry("VGA", LogEntryStatus.Error, "Unable to find version from firmware file.", FlashFilePath);
                        return;
                    }
                    
                    // A new worker on each run; the previous bw is replaced and no longer
                    // reachable from CancelUpdateFirmware.
                    bw = new BackgroundWorker();
                    bw.WorkerReportsProgress = true;
                    bw.WorkerSupportsCancellation = true;
                    bw.DoWork += new DoWorkEventHandler((s, arg) =>
                    {
                        this.VgaModule.UpdateFirmware(this.bw);
                        // Turns a cancel requested through CancelUpdateFirmware into Cancelled on
                        // the completion args, however far the module got.
                        arg.Cancel = bw.CancellationPending;
                    });
                    // Reports whose UserState is a LogEntry with a positive percent are routed by
                    // message tag: "<S>" feeds the driver bar, "<L>" the flash bar and the overall
                    // bar, and any other message goes to Mvm's default handler. A LogEntry with 0
                    // percent falls through to the else branch.
                    bw.ProgressChanged += new ProgressChangedEventHandler((s, e) =>
                    {
                        //MANAGE PROGRESS
                        if (e.UserState is LogEntry && e.ProgressPercentage > 0)
                        {
                            string message = (e.UserState as LogEntry).Message;
                            if (message == "<S>")
                            {
                                this.UploadDriverProgress = e.ProgressPercentage;
                            }
                            else if (message == "<L>")
                            {
                                this.UploadFlashProgress = e.ProgressPercentage;
                                // Maps flash-stage progress into the overall 24 to 84 band: 50%
                                // gives 24 + 30 = 54 and 100% gives 84. Integer division
                                // truncates, so 1% gives 24 + 0 = 24.
                                int val = (this.UploadFlashProgress * 60) / 100;
                                this.FirmwareUpdateProgress = 24 + val;
                            }

                            // Tag-only messages update the bars but are not forwarded to Mvm.
                            if (message != "<S>" && message != "<L>")
                            {
                                this.Mvm.DefaultProgressChanged(s, e);
                            }
                        }
                        else
                        {
                            // Reports that are not routed by tag set the overall bar directly when
                            // positive and are always forwarded to Mvm's default handler.
                            if (e.ProgressPercentage > 0)
                            {
                                FirmwareUpdateProgress = e.ProgressPercentage;
                            }
                            this.Mvm.DefaultProgressChanged(s, e);
                        }
                    });

                    // Runs at the end of every update, including error and cancel.
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, arg) =>
                    {
                        // Assigning false sends a USB interval of 100 to the module through
                        // SetUsbCheckInterval. After that the flags and all three bars are cleared
                        // before Mvm's default completion handling.
                        this.UseFastValues = false;
                        this.IsUploadingFlash = false;
                        this.IsUploadingDriver = false;
                        this.UploadDriverProgress = 0;
                        this.UploadFlashProgress = 0;
                        this.FirmwareUpdateProgress = 0;

                        this.Mvm.DefaultRunWorkerCompleted(s, arg);
                        this.NotifyPropertiesChanged(this);
                    });

                    bw.RunWorkerAsync();
                }, param => true));
            }
        }
        /// <summary>
        /// Requests cancellation of the firmware-update worker only; workers started by
        /// RunCommandAsync are not affected. CancelAsync only sets CancellationPending, so the
        /// update stops only where VgaModule.UpdateFirmware checks it.
        /// </summary>
        public ICommand CancelUpdateFirmware
        {
            get 
            {
                return _CancelUpdateFirmware ?? ( _CancelUpdateFirmware = new RelayCommand(
                param =>
                {
                    // Before the first update, bw is null and the command does nothing.
                    if(bw != null)
                    {
                        bw.CancelAsync();
                    }
                }, param => true));
            }
        }


        /// <summary>
        /// Decides a command's outcome from its completion arguments. Error and Cancelled are
        /// checked before Result because reading Result throws when either one is set.
        /// </summary>
        private bool IsRunCompletedSuccess(RunWorkerCompletedEventArgs arg)
        {
            if (arg.Error != null)
            {
                return false;
            }
            if(arg.Cancelled)
            {
                return false;
            }
            // A GProbeCommand result gives its own Success flag, and a bool result, as set by the
            // upload commands, gives itself.
            if (arg.Result is GProbeCommand)
            {
                GProbeCommand r = arg.Result as GProbeCommand;
                return r.Success;
            }
            else if (arg.Result is bool)
            {
                return (bool)arg.Result;
            }
            // Anything else counts as failure, including a null Result left by a DoWork that
            // returned early.
            return false;
        }
    }
}
