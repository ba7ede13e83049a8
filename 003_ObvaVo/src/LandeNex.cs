using ObvaVo.Actions;
using ObvaVo.SydaLix.ViewModel;
using ObvaVo.Scaler;
using ObvaVo.SPI;
using ObvaVo.Switch;
using ObvaVo.UI;
using ObvaVo.UI.ViewModel;
using ObvaVo.VgaModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows.Threading;

namespace ObvaVo
{
	[XmlRoot("LandeNex")]
	public class LandeNex : BasicViewModel
	{
		/// <summary>
		/// All the _Is* helpers classify a unit by the major part of its firmware version, which
		/// holds the product id from register 0. Each throws on a null version.
		/// </summary>
		public static bool _IsProgrammerBoard(Version firmwareVersion)
		{
			return firmwareVersion.Major == (int)LandeNexFactory.EProductId.Programmer;
		}
		public static bool _IsTx2(Version firmwareVersion)
		{
			return firmwareVersion.Major == (int)LandeNexFactory.EProductId.Tx2;
		}
		public static bool _IsRx2(Version firmwareVersion)
		{
			return firmwareVersion.Major == (int)LandeNexFactory.EProductId.Rx2;
		}
		public static bool _IsSwitchMain(Version firmwareVersion)
		{
			return firmwareVersion.Major == (int)LandeNexFactory.EProductId.SwitchMain;
		}
		public static bool _IsSwitchIoCard(Version firmwareVersion)
		{
			return firmwareVersion.Major == (int)LandeNexFactory.EProductId.SwitchIoCard;
		}
		public static bool _IsSwitchMicro(Version firmwareVersion)
		{
			return firmwareVersion.Major == (int)LandeNexFactory.EProductId.SwitchMicro;
		}
		public static bool _IsTx4(Version firmwareVersion)
		{
			return firmwareVersion.Major == (int)LandeNexFactory.EProductId.Tx4;
		}
		public static bool _IsRx4(Version firmwareVersion)
		{
			return firmwareVersion.Major == (int)LandeNexFactory.EProductId.Rx4;
		}
		public static bool _IsRuby4xRouter(Version firmwareVersion)
		{
			return firmwareVersion.Major == (int)LandeNexFactory.EProductId.Ruby4xRouter;
		}
		public static bool _IsRxTx2(Version firmwareVersion)
		{
			return firmwareVersion.Major == (int)LandeNexFactory.EProductId.Rx2 || firmwareVersion.Major == (int)LandeNexFactory.EProductId.Tx2;
		}
		public static bool _IsRxTx4(Version firmwareVersion)
		{
			return firmwareVersion.Major == (int)LandeNexFactory.EProductId.Rx4 || firmwareVersion.Major == (int)LandeNexFactory.EProductId.Tx4 || firmwareVersion.Major == (int)LandeNexFactory.EProductId.Ruby4xRouter;
		}
		/// <summary>
		/// The wall plate belongs to the Titan family but is not part of _IsRxTx4.
		/// </summary>
		public static bool _IsTitanFamily(Version firmwareVersion)
		{
			return firmwareVersion.Major == (int)LandeNexFactory.EProductId.Tx2 || firmwareVersion.Major == (int)LandeNexFactory.EProductId.Tx4 || firmwareVersion.Major == (int)LandeNexFactory.EProductId.WallPlate;
		}
		public static bool _IsRubyFamily(Version firmwareVersion)
		{
			return firmwareVersion.Major == (int)LandeNexFactory.EProductId.Rx2 || firmwareVersion.Major == (int)LandeNexFactory.EProductId.Rx4 || firmwareVersion.Major == (int)LandeNexFactory.EProductId.Ruby4xRouter;
		}
		public static bool _IsRxTx(Version firmwareVersion)
		{
			return _IsTitanFamily(firmwareVersion) || _IsRubyFamily(firmwareVersion);
		}
		public static bool _IsSwitchFamily(Version firmwareVersion)
		{
			return _IsSwitchMain(firmwareVersion) || _IsSwitchIoCard(firmwareVersion) || _IsSwitchMicro(firmwareVersion);
		}
		public static bool _IsScaler(Version firmwareVersion)
		{
			return firmwareVersion.Major == (int)LandeNexFactory.EProductId.ScalerRx;
		}
		public static bool _IsVgaTx(Version firmwareVersion)
		{
			return firmwareVersion.Major == (int)LandeNexFactory.EProductId.VgaTx;
		}
		public static bool _IsWallPlate(Version firmwareVersion)
		{
			return firmwareVersion.Major == (int)LandeNexFactory.EProductId.WallPlate;
		}
		public override string ToString()
		{
			return DescriptionWithFirmwareVersion;
		}

		[XmlAttribute("name")]
		public string Name { get; set; }
		public List<HardwareComponent> HardwareComponents { get; set; }
		[XmlIgnore]
		private HardwareComponent _ComponentConfig_CurrentHardwareComponent { get; set; }
		[XmlIgnore]
		public HardwareComponent ComponentConfig_CurrentHardwareComponent
		{
			// Falls back lazily to the first component. An empty list returns null and is checked
			// again on every get.
			get
			{
				if (this._ComponentConfig_CurrentHardwareComponent == null && this.HardwareComponents.Count() > 0)
				{
					this._ComponentConfig_CurrentHardwareComponent = this.HardwareComponents[0];
				}
				return _ComponentConfig_CurrentHardwareComponent;
			}
			set
			{
				_ComponentConfig_CurrentHardwareComponent = value;
				this.NotifyPropertyChanged("ComponentConfig_CurrentHardwareComponent");
			}
		}
		[XmlIgnore]
		public GenericUsbComm SwitchComm;
		[XmlIgnore]
		public GenericUsbComm VlcpComm;

		[XmlIgnore]
		public Dictionary<EDestination, string> Destinations
		{
			get
			{
				return DestinationDictionary;
			}
		}
		[XmlIgnore]
		private EDestination _CurrentDestination { get; set; }
		[XmlIgnore]
		public EDestination CurrentDestination
		{
			get
			{
				return this._CurrentDestination;
			}
			// Setting a destination starts a background read of that destination and marks the
			// view model busy until it completes. The new value is stored before the worker
			// starts, so UpdateSelectedDestinationInfo sees it.
			set
			{
				_CurrentDestination = value;
				this.Mvm.IsBusy = true;
				BackgroundWorker bw = new BackgroundWorker();
				bw.WorkerReportsProgress = true;
				bw.DoWork += (s, arg) =>
				{
					this.UpdateSelectedDestinationInfo(bw);
				};

				bw.ProgressChanged += this.Mvm.Logger.DefaultProgressLog;

				bw.RunWorkerCompleted += (s, arg) =>
				{
					if (arg.Error != null)
					{
						Mvm.Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Error, "An error occurred: {0}", arg.Error.Message);
					}
					else
					{
						this.NotifyPropertyChanged("CurrentDestinationInt");
						this.NotifyPropertyChanged("CurrentDestination");
						this.NotifyPropertyChanged("Description_ForSelectedDestination");
						this.NotifyPropertyChanged("ProductId_ForSelectedDestination");
						this.NotifyPropertyChanged("FirmwareVersionStr_ForSelectedDestination");
						this.NotifyPropertyChanged("EepromVersionStr_ForSelectedDestination");
					}
					
					this.Mvm.IsBusy = false;
				};
				bw.RunWorkerAsync();
			}
		}
		[XmlIgnore]
		private int _CurrentIoCard { get; set; }
		[XmlIgnore]
		public int CurrentIoCard
		{
			get
			{
				return this._CurrentIoCard;
			}
			set
			{
				this._CurrentIoCard = value;
				this.NotifyPropertyChanged("CurrentIoCard");
			}
		}

		[XmlIgnore]
		public AudioSettingsViewModel AudioVM { get; set; }
		[XmlIgnore]
		public HidDevice Hid { get; set; }
		[XmlIgnore]
		public Version FirmwareVersion { get; set; }
		[XmlIgnore]
		public string FirmwareVersionStr
		{
			get
			{
				if (FirmwareVersion != null)
				{
					return FirmwareVersion.Major.ToString() + "." +
						   FirmwareVersion.Minor.ToString() + "." +
						   FirmwareVersion.Build.ToString() + "." +
						   FirmwareVersion.Revision.ToString();
				}
				return "";
			}
		}
		[XmlIgnore]
		public Version FirmwareSpiVersion { get; set; }
		[XmlIgnore]
		public string FirmwareSpiVersionStr
		{
			get
			{
				if (FirmwareSpiVersion != null)
				{
					return FirmwareSpiVersion.Major.ToString() + "." +
						   FirmwareSpiVersion.Minor.ToString() + "." +
						   FirmwareSpiVersion.Build.ToString() + "." +
						   FirmwareSpiVersion.Revision.ToString();
				}
				return "";
			}
		}
		[XmlIgnore]
		public Version FirmwareBackupVersion { get; set; }
		[XmlIgnore]
		public string FirmwareBackupVersionStr
		{
			get
			{
				if (FirmwareBackupVersion != null)
				{
					return FirmwareBackupVersion.Major.ToString() + "." +
							 FirmwareBackupVersion.Minor.ToString() + "." +
							 FirmwareBackupVersion.Build.ToString() + "." +
							 FirmwareBackupVersion.Revision.ToString();
				}
				return "";
			}
		}
		[XmlIgnore]
		public Version MicroControllerVersion { get; set; }
		[XmlIgnore]
		public string MicroControllerVersionStr
		{
			get
			{
				if (MicroControllerVersion != null)
				{
					return MicroControllerVersion.Major.ToString() + "." +
					   MicroControllerVersion.Minor.ToString() + "." +
					   MicroControllerVersion.Build.ToString() + "." +
					   MicroControllerVersion.Revision.ToString();
				}
				return "";
			}
		}
		[XmlIgnore]
		private string _ScalerModuleVersion { get; set; }
		[XmlIgnore]
		public string ScalerModuleVersion
		{
			get
			{
				return _ScalerModuleVersion;
			}
			set
			{
				_ScalerModuleVersion = value;
				NotifyPropertyChanged("ScalerModuleVersion");
			}
		}
		[XmlIgnore]
		private string _VgaTxModuleVersion { get; set; }
		[XmlIgnore]
		public string VgaTxModuleVersion
		{
			get
			{
				return _VgaTxModuleVersion;
			}
			set
			{
				_VgaTxModuleVersion = value;
				NotifyPropertyChanged("VgaTxModuleVersion");
			}
		}
		public bool IsProgrammerBoard
		{
			get
			{
				return _IsProgrammerBoard(FirmwareVersion);
			}
		}
		public bool IsTx2
		{
			get
			{
				return _IsTx2(FirmwareVersion);
			}
		}
		public bool IsRx2
		{
			get
			{
				return _IsRx2(FirmwareVersion);
			}
		}
		public bool IsSwitchMain
		{
			get
			{
				return _IsSwitchMain(FirmwareVersion);
			}
		}
		public bool IsSwitchIoCard
		{
			get
			{
				return _IsSwitchIoCard(FirmwareVersion);
			}
		}
		public bool IsSwitchMicro
		{
			get
			{
				return _IsSwitchMicro(FirmwareVersion);
			}
		}
		public bool IsTx4
		{
			get
			{
				return _IsTx4(FirmwareVersion);
			}
		}
		public bool IsRx4
		{
			get
			{
				return _IsRx4(FirmwareVersion);
			}
		}
		public bool IsRuby4xRouter
		{
			get
			{
				return _IsRuby4xRouter(FirmwareVersion);
			}
		}
		public bool IsRxTx2
		{
			get
			{
				return _IsRxTx2(FirmwareVersion);
			}
		}
		public bool IsRxTx4
		{
			get
			{
				return _IsRxTx4(FirmwareVersion);
			}
		}
		public bool IsTitanFamily
		{
			get
			{
				return _IsTitanFamily(FirmwareVersion);
			}
		}
		public bool IsRubyFamily
		{
			get
			{
				return _IsRubyFamily(FirmwareVersion);
			}
		}
		public bool IsRxTx
		{
			get
			{
				return _IsRxTx(FirmwareVersion);
			}
		}
		public bool IsSwitchFamily
		{
			get
			{
				return _IsSwitchFamily(FirmwareVersion);
			}
		}
		public bool IsWallPlate
		{
			get
			{
				return _IsWallPlate(FirmwareVersion);
			}
		}
		public bool IsVideoModuleRxScaler
		{
			get
			{
				return VideoModule is ValvalinScalerRx;
			}
		}
		public bool IsVideoModuleHDMI
		{
			get
			{
				return VideoModule is ValvalinHdmiRxTx;
			}
		}
		public bool IsVideoModuleVgaTx
		{
			get
			{
				return VideoModule is ValvalinAnalogTx;
			}
		}
		public bool IsVideoModuleWallPlate
		{
			get
			{
				return VideoModule is ValvalinWallPlate;
			}
		}
        [XmlIgnore]
        public ObvaVo.UI.ViewModel.SerialNumberViewModel SerialNumber { get; set; }
        [XmlIgnore]
		public string UniqueID
		{
			get
			{
				return Hid.UniqueID;
			}
		}
        [XmlIgnore]
        public ObvaVo.UI.ViewModel.SerialNumberViewModel SerialNumberHid { get; set; }
        [XmlIgnore]
		public Version EepromVersion { get; set; }
		[XmlIgnore]
		public string EepromVersionStr
		{
			// Eeprom parts are shown in hex and without a revision: 1.10.2 is displayed as 1.A.2.
			get
			{
				if (EepromVersion != null)
				{
					return EepromVersion.Major.ToString("X") + "." +
						EepromVersion.Minor.ToString("X") + "." +
						EepromVersion.Build.ToString("X");
				}
				return "";
			}
		}
        [XmlIgnore]
        public ValvalinVideoModule VideoModule { get; set; }
        [XmlIgnore]
		public Edid VideoModuleOutputEdid
		{
			get
			{
				if (VideoModule == null)
				{
					return null;
				}
				return VideoModule.OutputEdid;
			}
		}
        [XmlIgnore]
        public ValvalinAuxModule AuxModule { get; set; }
        [XmlIgnore]
		public ModeTable ModeTable { get; set; }
        [XmlIgnore]
        public ValvalinEdidManager EdidManager { get; set; }
        [XmlIgnore]
		public EdidUploaderViewModel EdidUploader { get; set; }
        [XmlIgnore]
        public LandeNexTimingsInfo TimingsInfo { get; set; }
        [XmlIgnore]
        public AudioSettings AudioSettings { get; set; }
        [XmlIgnore]
        public RegisterInfo HardwareInputOutputTester { get; set; }
        [XmlIgnore]
        public Eeprom Eeprom { get; set; }
        [XmlIgnore]
        public Rs232 Rs232Settings { get; set; }
		[XmlIgnore]
		public string Description
		{
			get
			{
				return Hid.Description;
			}
		}
		[XmlIgnore]
		public string DescriptionWithFirmwareVersion
		{
			get
			{
				// Throws when FirmwareVersion has not been read yet, and ToString depends on it,
				// so ToString throws then too.
				if (FirmwareVersion.Major == (byte)LandeNexFactory.EProductId.Programmer)
				{
					return "Programmer special board " + FirmwareVersionStr;
				}
				return Hid.Description + " " + FirmwareVersionStr;
			}
		}
		public static Dictionary<EDestination, string> DestinationDictionary = new Dictionary<EDestination, string>()
		{
			{ EDestination.Local, "Local" },
			{ EDestination.External, "External" },
			{ EDestination.AllFiber, "Optical fiber" }
		};
		[XmlIgnore]
		public string HidName
		{
			get
			{
				return Hid.Product;
			}
		}
        [XmlIgnore]
        public EditSerialNumberViewModel EditSerialNumberTab { get; set; }
        [XmlIgnore]
        public ScalerFirmwareUpdater Scaler { get; set; }
        [XmlIgnore]
        public ScalerFirmwareUpdaterViewModel ScalerViewModel { get; set; }
        [XmlIgnore]
        public BinaryOperationsViewModel BinaryOperationVM { get; set; }
        [XmlIgnore]
        public ValvalinViewModel Mvm { get; set; }
        [XmlIgnore]
        public SerialNumberViewModel SerialNumberManager { get; set; }

        public LandeNex()
        {
            Mvm = LandeNexFactory.Mvm;

            HardwareComponents = new List<HardwareComponent>();
            EdidManager = new ValvalinEdidManager(this);
            EdidUploader = new EdidUploaderViewModel(Mvm, this);
            HardwareInputOutputTester = new RegisterInfo();

            //Vlcp and switch USB endpoints
            VlcpComm = new GenericUsbComm(this, 11, 27);
            SwitchComm = new GenericUsbComm(this, 43, 59);
        }
        /// <summary>
        /// Maps the switch model to its number of I/O card slots. Any unlisted model, or a unit
        /// that is not a switch main board, gives 0, and the slot scan then does nothing.
        /// </summary>
        private int GetSwitchIoCardCount(BackgroundWorker worker)
        {
            if (!IsSwitchMain)
            {
                return 0;
            }
            // Voyager160Matrix160 here is only the device type the read command is built with; the
            // model actually read comes back in command.Model.
            SwitchModelCommand command = new SwitchModelCommand(this, ECommandMode.Read, EDeviceType.Voyager160Matrix160);
            command.Compile();
            command.Execute();
            ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Ok, command.TxtLog);
            switch (command.Model)
            {
                case EDeviceType.Voyager160Matrix16: return 2;
                case EDeviceType.Voyager160Matrix160: return 20;
                case EDeviceType.Voyager160Matrix32: return 4;
                case EDeviceType.Voyager160Matrix80: return 10;
                case EDeviceType.Voyager48Matrix48: return 6;
                default: return 0;
            }
        }
        [XmlIgnore]
		public AsyncObservableCollection<string> IoCardsVersion { get; set; }
        /// <summary>
        /// The placeholder text is set before the worker starts but is not announced until
        /// completion, so bound views show the old values until then. The command stays disabled
        /// while Mvm.IsBusy.
        /// </summary>
        public ICommand UpdateDestinationSelectionInfo
        {
            get
            {
                if (this._UpdateDestinationSelectionInfo == null)
                {
                    this._UpdateDestinationSelectionInfo = new RelayCommand((param) =>
                    {
                        BackgroundWorker worker = new BackgroundWorker();
                        worker.WorkerReportsProgress = true;
                        this.Mvm.IsBusy = true;
                        _FirmwareVersionStr_ForSelectedDestination = "Processing...";
                        _EepromVersionStr_ForSelectedDestination = "Processing...";
                        _Description_ForSelectedDestination = "Processing...";
                        _ProductId_ForSelectedDestination = "Processing...";
                        worker.DoWork += (s, arg) =>
                        {
                            this.UpdateSelectedDestinationInfo(worker);

                        };

                        worker.ProgressChanged += this.Mvm.Logger.DefaultProgressLog;

                        worker.RunWorkerCompleted += (s, arg) =>
                        {
                            this.Mvm.IsBusy = false;
                            this.NotifyPropertyChanged("FirmwareVersionStr_ForSelectedDestination");
                            this.NotifyPropertyChanged("EepromVersionStr_ForSelectedDestination");
                            this.NotifyPropertyChanged("Description_ForSelectedDestination");
                            this.NotifyPropertyChanged("ProductId_ForSelectedDestination");
                        };
                        worker.RunWorkerAsync();
                    }, (param) => !Mvm.IsBusy);
                }
                return this._UpdateDestinationSelectionInfo;
            }
        }
        private RelayCommand _UpdateDestinationSelectionInfo;
        [XmlIgnore]
        private string _FirmwareVersionStr_ForSelectedDestination { get; set; }
        public string FirmwareVersionStr_ForSelectedDestination
        {
            get
            {
                return _FirmwareVersionStr_ForSelectedDestination;
            }
        }
        [XmlIgnore]
        private string _EepromVersionStr_ForSelectedDestination { get; set; }
		public string EepromVersionStr_ForSelectedDestination
		{
			get
			{
				return _EepromVersionStr_ForSelectedDestination;
			}
		}
        [XmlIgnore]
        private string _Description_ForSelectedDestination { get; set; }
        public string Description_ForSelectedDestination
        {
            get
            {
                return _Description_ForSelectedDestination;
            }
        }
        [XmlIgnore]
        private string _ProductId_ForSelectedDestination { get; set; }
        public string ProductId_ForSelectedDestination
        {
            get
            {
                return _ProductId_ForSelectedDestination;
            }
        }
        private bool? _IsOnBackupFirmware { get; set; }
        /// <summary>
        /// Reads once which image is running and caches red for backup, light blue for main. Units
        /// that are neither video/aux units nor a switch main board default to backup and show red.
        /// A read failure leaves the brush null so the next get tries again.
        /// </summary>
        [XmlIgnore]
        public SolidColorBrush FirmwareTypeBackgroundColor
        {
            get
            {
                try
                {
                    if (_IsOnBackupFirmware == null)
                    {
                        string errorString = "";
                        bool isOnBackup = true;
                        if (IsRxTx)
                        {
                            isOnBackup = MicroControllerCommand.GetRegisterValueMask(this, 0x1F, 1, ref errorString) == 1;
                        }
                        else if (IsSwitchMain)
                        {
                            isOnBackup = MicroControllerCommand.GetRegisterValueMask(this, 0x4007, 2, ref errorString) == 2;
                        }
                        _IsOnBackupFirmware = isOnBackup;
                        if (isOnBackup)
                        {
                            Mvm.Logger.Log = new LogEntry("Valvalin", LogEntryStatus.Error, "Produt {0} is running on backup firmware. Update firmware as soon as possible", Description);
                        }
                    }
                }
                catch (Exception)
                {
                    _IsOnBackupFirmware = null;
                }
                if (_IsOnBackupFirmware == null)
                {
                    return null;
                }
                return _IsOnBackupFirmware.Value ? Brushes.Red : Brushes.LightBlue;
            }
        }
        /// <summary>
        /// True when the cached brush is the red one, meaning the unit is running its backup image.
        /// </summary>
        public bool IsOnGOL
        {
            get
            {
                return FirmwareTypeBackgroundColor == Brushes.Red;
            }
        }
        [XmlIgnore]
        public ObvaVo.VgaModule.VgaVideoModule VgaModule { get; set; }
        [XmlIgnore]
        public ObvaVo.VgaModule.VgaModuleViewModel VgaModuleVM { get; set; }
        [XmlIgnore]
        public ICommand UpdateIpAddress
        {
            get
            {
                if (this._UpdateIpAddress == null)
                {
                    this._UpdateIpAddress = new RelayCommand((param) =>
                    {
                        this.Mvm.Msvm.CurrentUsbSwitchSettings.RefreshDhcp.Execute(null);
                        this.NotifyPropertyChanged("SwitchIpAddressDescription");
                    }, (param) => true);
                }
                return this._UpdateIpAddress;
            }
        }
        [XmlIgnore]
        public ICommand FindIoCardVersions
        {
            get
            {
                if (this._FindIoCardVersions == null)
                {
                    this.IoCardsVersion = new AsyncObservableCollection<string>();
                    this._FindIoCardVersions = new RelayCommand((param) =>
                    {
                        // Only a switch main board has I/O card slots; on other units the command
                        // does nothing and does not set busy.
                        if (!IsSwitchMain)
                        {
                            return;
                        }
                        this.Mvm.IsBusy = true;
                        this.IoCardsVersion.Clear();
                        BackgroundWorker worker = new BackgroundWorker();
                        worker.WorkerReportsProgress = true;
                        worker.WorkerSupportsCancellation = true;
                        worker.DoWork += (s, arg) =>
                        {
                            uint carteIoExiste;
                            int nbSlots = GetSwitchIoCardCount(worker);
                            // Slots are numbered from 1, and the number is passed as the card
                            // address byte. Progress goes from 0 up to (n-1)/n, never 100.
                            for (int i = 1; i <= nbSlots; i++)
                            {
                                worker.ReportProgress(((i-1) * 100) / nbSlots);
                                if (worker.CancellationPending)
                                {
                                    arg.Result = false;
                                    arg.Cancel = true;
                                    return;
                                }
                                ActionUsbReadInt32FromIoCard ActionCarteIo_EstElleCeLaGoule = new ActionUsbReadInt32FromIoCard(this, 0x4001, 1, (byte)i);
                                ActionCarteIo_EstElleCeLaGoule.Compile();
                                ActionCarteIo_EstElleCeLaGoule.Execute();
                                ObvaVo.Extensions.ReportLog(worker, "Magneta", LogEntryStatus.Ok, ActionCarteIo_EstElleCeLaGoule.TxtLog);
                                carteIoExiste = ActionCarteIo_EstElleCeLaGoule.ValueInt[0];

                                // Register 0x4001 returns this exact marker only when a card sits
                                // in the slot; any other value is reported as an empty slot.
                                if (carteIoExiste == 0x80AA5501)
                                {
                                    ActionUsbReadInt32FromIoCard plat = new ActionUsbReadInt32FromIoCard(this, 0x4002, 1, (byte)i);
                                    plat.Compile();
                                    plat.Execute();
                                    ActionUsbReadInt32FromIoCard major = new ActionUsbReadInt32FromIoCard(this, 0x4003, 1, (byte)i);
                                    major.Compile();
                                    major.Execute();
                                    ActionUsbReadInt32FromIoCard minor = new ActionUsbReadInt32FromIoCard(this, 0x4004, 1, (byte)i);
                                    minor.Compile();
                                    minor.Execute();
                                    ActionUsbReadInt32FromIoCard index = new ActionUsbReadInt32FromIoCard(this, 0x4005, 1, (byte)i);
                                    index.Compile();
                                    index.Execute();
                                    // An unprogrammed index reads all ones and is shown as 0. The
                                    // (int) casts still wrap values of 0x80000000 and above to
                                    // negative numbers, and Version rejects those.
                                    if (index.ValueInt[0] == 0xffffffff)
                                        index.ValueInt[0] = 0;
                                    var version = new Version((int)plat.ValueInt[0], (int)major.ValueInt[0], (int)minor.ValueInt[0], (int)index.ValueInt[0]);
                                    IoCardsVersion.Add(string.Format("I/O card #{0}: {1}", i, version.ToString()));
                                }
                                else
                                {
                                    IoCardsVersion.Add(string.Format("No I/O card detected at slot #{0}", i));
                                }

                            }
                        };

                        worker.ProgressChanged += this.Mvm.DefaultProgressChanged;

                        worker.RunWorkerCompleted += this.Mvm.DefaultRunWorkerCompleted;

                        worker.RunWorkerAsync();
                    }, (param) => true);
                }
                return this._FindIoCardVersions;
            }
        }
        /// <summary>
        /// Returns "none" for anything other than a switch main board. Otherwise it builds
        /// address:telnet-port from the DHCP fields when DHCP is on, or from the static fields when
        /// it is off.
        /// </summary>
        public string SwitchIpAddressDescription
        {
            get
            {
                if (!IsSwitchMain)
                {
                    return "none";
                }
                if (this.Mvm.Msvm.CurrentUsbSwitchSettings.IsDhcpEnabled)
                {
                    return $"{this.Mvm.Msvm.CurrentUsbSwitchSettings.DhcpIpAddressA}.{this.Mvm.Msvm.CurrentUsbSwitchSettings.DhcpIpAddressB}." +
                        $"{this.Mvm.Msvm.CurrentUsbSwitchSettings.DhcpIpAddressC}.{this.Mvm.Msvm.CurrentUsbSwitchSettings.DhcpIpAddressD}:{this.Mvm.Msvm.CurrentUsbSwitchSettings.PortTelnet}";
                }
                return $"{this.Mvm.Msvm.CurrentUsbSwitchSettings.IpAddressA}.{this.Mvm.Msvm.CurrentUsbSwitchSettings.IpAddressB}." +
                       $"{this.Mvm.Msvm.CurrentUsbSwitchSettings.IpAddressC}.{this.Mvm.Msvm.CurrentUsbSwitchSettings.IpAddressD}:{this.Mvm.Msvm.CurrentUsbSwitchSettings.PortTelnet}";
            }
        }
        [XmlIgnore]
        private RelayCommand _FindIoCardVersions;
        [XmlIgnore]
        private RelayCommand _UpdateIpAddress;
        public void RefreshIpAddress()
        {
            NotifyPropertyChanged("SwitchIpAddressDescription");
        }

        /// <summary>
        /// Identifies the unit over USB. The minimal identification gets two attempts; after that,
        /// the eeprom, serial number, scaler and VGA view models are built. Throws CommandException
        /// when neither attempt succeeds. The catch calls worker.ReportProgress without a null
        /// check, so worker must be non-null here.
        /// </summary>
        public void UpdateInfo(BackgroundWorker worker)
        {
            var success = false;
            Exception currentException = null;

            if (SerialNumberHid == null)
            {
                SerialNumberHid = new SerialNumberViewModel(Mvm, this, new SerialNumber(Hid.SerialNumber), true);
            }

            // After a failure the HID link is reset and the loop pauses 100 ms before the second
            // attempt. Only the last exception is kept as the inner exception.
            for (int i = 0; i < 2; i++)
            {
                try
                {
                    ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Ok, "FirmwareVersion...");
                    FindFirmwareVersion(worker);
                    if (worker != null)
                    {
                        ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Ok, "Version found: {0}", FirmwareVersionStr);
                    }
                    
                    if (!IsSwitchFamily)
                    {
                        try
                        {
                            ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Ok, "Video module (if any)");
                            DetectVideoModule(worker);
                            ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Ok, VideoModule != null ? VideoModule.ProductName : "none");
                        }
                        catch (Exception exc)
                        {
                            throw new CommandException("Unable to find the video module type", exc);
                        }

                        try
                        {
                            ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Ok, "Aux module (if any)");
                            DetectAuxModule(worker);
                            ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Ok, AuxModule != null ? AuxModule.GetModuleName : "none");
                        }
                        catch (Exception exc)
                        {
                            throw new CommandException("Unable to find the auxiliary module type", exc);
                        }

                        MicroControllerVersion = new Version(0, 0, 0, 0);
                    }
                    else
                    {
                        string errorString = "";
                        // Switch FPGA registers are reset before the serial number and
                        // microcontroller version are read over USB.
                        SwitchFpga.ResetToZero(this, ref errorString);
                        ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Ok, errorString);

                        try
                        {
                            ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Ok, "Getting switch serial number...");
                            SwitchSerialNumberCommand SerialNumberCmd = new SwitchSerialNumberCommand(this, ECommandMode.Read);
                            SerialNumberCmd.Compile();
                            SerialNumberCmd.Execute();
                            this.SerialNumber = new SerialNumberViewModel(Mvm, this, new SerialNumber(SerialNumberCmd.DataInput.ToArray()), true);
                            ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Ok, this.SerialNumber.SerialNumberString);

                            try
                            {
                                SwitchMicroControllerVersionCommand microVersionCommand = new SwitchMicroControllerVersionCommand(this);
                                microVersionCommand.Compile();
                                microVersionCommand.Execute();
                                ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Ok, microVersionCommand.TxtLog);
                                MicroControllerVersion = microVersionCommand.MicroVersion;
                            }
                            catch (Exception e)
                            {
                                ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Warning, "This firmware doesn't support the get-uC-version USB message: {0}", e.Message);
                                MicroControllerVersion = new Version(0, 0, 0, 0);
                            }
                        }
                        catch (Exception exc)
                        {
                            throw new CommandException("Unable to find the device serial number", exc);
                        }
                    }

                    success = true;
                }
                catch (Exception e)
                {
                    this.Hid.SpecialDisconnect();
                    worker.ReportProgress(0, e.Message);
                    System.Threading.Thread.Sleep(100);
                    currentException = e;
                }
                if (success)
                {
                    break;
                }
            }

            if (!success)
            {
                throw new CommandException(string.Format("Unable to retrieve minimal info from product {0}", this.Hid.Description), currentException);
            }

            this.Eeprom = new Eeprom(this, worker);
            ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Ok, "Detecting eeprom support...");
            if (this.Eeprom.IsSupported)
            {
                this.EepromVersion = this.Eeprom.EepromVersion;
                // When the eeprom is supported, its serial number replaces the one read from HID
                // or the switch.
                this.SerialNumber = new SerialNumberViewModel(Mvm, this, new SerialNumber(this.Eeprom.SerialNumber), true);
                if (!this.Eeprom.LimitedSupport)
                {
                    this.TimingsInfo = new LandeNexTimingsInfo(this);
                    Action<LogEntryStatus, string> dcm = (status, message) =>
                    {
                        Mvm.Logger.Log = new LogEntry("AUX-Audio", status, message);
                    };
                    this.AudioSettings = new AudioSettings(this, dcm);
                    Rs232Settings = new Rs232(this);
                    AudioVM = new AudioSettingsViewModel(this);
                    ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Ok, "Eeprom version: {0}", this.Eeprom.EepromVersion.ToString());
                    ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Ok, "Serial number: {0}", this.SerialNumber.SerialNumberString);
                }
                UpdateSelectedDestinationInfo(worker);
            }
            else
            {
                this.SerialNumber = this.SerialNumberHid;
                ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Ok, "Eeprom not supported (or detected) for this product");
                // 0xFF.0xFF.0xFF marks "no eeprom" and is shown as FF.FF.FF. Since it is non-null,
                // UpdateModeTable still builds a ModeTable.
                this.EepromVersion = new Version(0xff, 0xff, 0xff);
                this.TimingsInfo = null;
                this.AudioSettings = null;
                Rs232Settings = null;
            }
            
            EditSerialNumberTab = new EditSerialNumberViewModel(Mvm, this);
            EditSerialNumberTab.PropertyChanged += (s, arg) =>
            {
                if (arg.PropertyName == "CurrentSerialNumber")
                {
                    NotifyPropertyChanged("SerialNumber");
                }
            };
            Scaler = new ScalerFirmwareUpdater(this);
            ScalerViewModel = new ScalerFirmwareUpdaterViewModel(Scaler);
            if (VideoModule is ValvalinScalerRx)
            {
                // A scaler reporting major version 0 is treated as too old to give a version.
                if ((VideoModule as ValvalinScalerRx).Version.Major > 0)
                {
                    ScalerModuleVersion = (VideoModule as ValvalinScalerRx).Version.ToString();
                }
                else
                {
                    ScalerModuleVersion = "Update VG-RX first to latest version.";
                }
            }
            BinaryOperationVM = new BinaryOperationsViewModel(this);
            VgaModule = new VgaVideoModule(Mvm._Logger, this);
            VgaModuleVM = new VgaModuleViewModel(this, VgaModule);
            if (VideoModule is ValvalinAnalogTx)
            {
                // The event starts signalled and is never reset here, so WaitOne returns at once
                // unless FindVersion resets it. The 3 s timeout covers only that case.
                AutoResetEvent started = new AutoResetEvent(true);
                VgaModuleVM.FindVersion.Execute(started);
                if (started.WaitOne(3000))
                {
                    VgaTxModuleVersion = VgaModuleVM.Version.ToString();
                }
                else
                {
                    VgaTxModuleVersion = "Update VG-TX first to latest version.";
                }
                
            }

            // Change notifications are sent on the UI thread, because this method runs on a
            // background worker.
            Application.Current.Dispatch(() => 
            {
                NotifyPropertyChanged("FirmwareVersionStr_ForSelectedDestination");
                NotifyPropertyChanged("EepromVersionStr_ForSelectedDestination");
                NotifyPropertyChanged("Description_ForSelectedDestination");
                NotifyPropertyChanged("ProductId_ForSelectedDestination");
            });
        }
        /// <summary>
        /// Builds FirmwareVersion from microcontroller registers 0, 1, 2 and the 16-bit index at
        /// 0x70/0x71. It also reads the main and backup image versions from SPI flash at addresses
        /// chosen by product id.
        /// </summary>
        private void FindFirmwareVersion(BackgroundWorker worker)
        {
            string errorString = "";
            byte productId = MicroControllerCommand.GetRegisterValue(this, 0, ref errorString);
            ObvaVo.Extensions.ReportLog(worker, "USB", LogEntryStatus.Ok, errorString);

            byte revisionNoyau = MicroControllerCommand.GetRegisterValue(this, 1, ref errorString);
            ObvaVo.Extensions.ReportLog(worker, "USB", LogEntryStatus.Ok, errorString);

            byte revisionPlateau = MicroControllerCommand.GetRegisterValue(this, 2, ref errorString);
            ObvaVo.Extensions.ReportLog(worker, "USB", LogEntryStatus.Ok, errorString);

            byte revisionIndexLow = MicroControllerCommand.GetRegisterValue(this, 0x70, ref errorString);
            ObvaVo.Extensions.ReportLog(worker, "USB", LogEntryStatus.Ok, errorString);

            byte revisionIndexHigh = MicroControllerCommand.GetRegisterValue(this, 0x71, ref errorString);
            ObvaVo.Extensions.ReportLog(worker, "USB", LogEntryStatus.Ok, errorString);

            // The index is stored little-endian across two registers: high 0x01 and low 0x2C give
            // 300.
            int firmwareVersion = (ushort)QuabeRex.ToShort(revisionIndexHigh, revisionIndexLow);
            FirmwareVersion = new Version(productId, revisionNoyau, revisionPlateau, Math.Max((ushort)firmwareVersion, (ushort)0));
            
            int fpgaFrontPanelFirmwareVersion = 0;
            int offsetMajor = 0;
           // Main-image version addresses per family. A product id outside these three groups
           // keeps address 0 and offset 0, so the read goes to the start of flash.
           if (productId == (byte)LandeNexFactory.EProductId.Tx2 ||
                productId == (byte)LandeNexFactory.EProductId.Rx2)
            {
                fpgaFrontPanelFirmwareVersion = 0x2DAF00;
                offsetMajor = 6;
            }
            else if (productId == (byte)LandeNexFactory.EProductId.Rx4 ||
                     productId == (byte)LandeNexFactory.EProductId.Tx4 ||
                     productId == (byte)LandeNexFactory.EProductId.Ruby4xRouter ||
                     productId == (byte)LandeNexFactory.EProductId.WallPlate)
            {
                fpgaFrontPanelFirmwareVersion = 0x76F200;
                offsetMajor = 6;
            }
            else if (productId == (byte)LandeNexFactory.EProductId.SwitchMain)
            {
                fpgaFrontPanelFirmwareVersion = 0x846600;
                offsetMajor = 3;
            }

            var readCommand = new SPIREADCommand(this, EDestination.Local, fpgaFrontPanelFirmwareVersion);
            readCommand.Compile();
            readCommand.Execute();
            ObvaVo.Extensions.ReportLog(worker, "USB", LogEntryStatus.Ok, readCommand.TxtLog);

            // Bytes offsetMajor..+3 hold the image build index. Only the low 16 bits reach the
            // Version, through the ushort cast.
            int romFirmwareVersion = ConversionHelper.BytesToInt32(readCommand.DataInput[offsetMajor],
                                                                             readCommand.DataInput[offsetMajor + 1],
                                                                             readCommand.DataInput[offsetMajor + 2],
                                                                             readCommand.DataInput[offsetMajor + 3]);
            // Max against 0 never changes a ushort. The cast is what keeps the value within the
            // ushort range that Version accepts.
            FirmwareSpiVersion = new Version(readCommand.DataInput[0], readCommand.DataInput[1], readCommand.DataInput[2], Math.Max((ushort)romFirmwareVersion, (ushort)0));
            
            // The same families again, this time with the backup-image addresses. The branches
            // must stay in step with the main-image table above.
            if (productId == (byte)LandeNexFactory.EProductId.Tx2 ||
                productId == (byte)LandeNexFactory.EProductId.Rx2)
            {
                fpgaFrontPanelFirmwareVersion = 0x16B000;
                offsetMajor = 6;
            }
            else if (productId == (byte)LandeNexFactory.EProductId.Rx4 ||
                     productId == (byte)LandeNexFactory.EProductId.Tx4 ||
                     productId == (byte)LandeNexFactory.EProductId.Ruby4xRouter ||
                     productId == (byte)LandeNexFactory.EProductId.WallPlate)
            {
                fpgaFrontPanelFirmwareVersion = 0x32F300;
                offsetMajor = 6;
            }
            else if (productId == (byte)LandeNexFactory.EProductId.SwitchMain)
            {
                fpgaFrontPanelFirmwareVersion = 0x406700;
                offsetMajor = 3;
            }

            readCommand = new SPIREADCommand(this, EDestination.Local, fpgaFrontPanelFirmwareVersion);
            readCommand.Compile();
            readCommand.Execute();
            ObvaVo.Extensions.ReportLog(worker, "USB", LogEntryStatus.Ok, readCommand.TxtLog);

            romFirmwareVersion = ConversionHelper.BytesToInt32(readCommand.DataInput[offsetMajor],
                                                                         readCommand.DataInput[offsetMajor + 1],
                                                                         readCommand.DataInput[offsetMajor + 2],
                                                                         readCommand.DataInput[offsetMajor + 3]);
            FirmwareBackupVersion = new Version(readCommand.DataInput[0], readCommand.DataInput[1], readCommand.DataInput[2], Math.Max((ushort)romFirmwareVersion, (ushort)0));            
            
            // The programmer board reports no build index, so its revision is forced to 0.
            if (productId == (byte)LandeNexFactory.EProductId.Programmer)
            {
                FirmwareVersion = new Version(productId, revisionNoyau, revisionPlateau, 0);
            }
            else if (firmwareVersion == 0 || firmwareVersion == ushort.MaxValue)
            {
                ///Verify for Gol
                bool isLocalGolActive = false;
                string errorString2 = "";
                if (productId == (byte)LandeNexFactory.EProductId.SwitchMain)
                {
                    isLocalGolActive = MicroControllerCommand.GetRegisterValueMask(this, 0x4007, 2, ref errorString2) == 2;
                    ObvaVo.Extensions.ReportLog(worker, "USB", LogEntryStatus.Ok, errorString2);
                }
                else
                {
                    isLocalGolActive = MicroControllerCommand.GetRegisterValueMask(this, 0x1F, 1, ref errorString2) == 1;
                    ObvaVo.Extensions.ReportLog(worker, "USB", LogEntryStatus.Ok, errorString2);
                }

                FirmwareVersion = isLocalGolActive ? FirmwareBackupVersion : FirmwareSpiVersion;
            }
        }
        public void UpdateModeTable(Action<int> reportProgress)
        {
            if (EepromVersion != null)
            {
                ModeTable = new ModeTable(this, reportProgress);
            }
        }
        public void DetectVideoModule(BackgroundWorker worker)
        {
            string errorString = "";
            // Register 0x4203 packs two ids: the low nibble is the video module and the high
            // nibble the aux module, which DetectAuxModule decodes from a second read.
            byte videoModuleId = MicroControllerCommand.GetRegisterValue(this, 0x4203, ref errorString);
            ObvaVo.Extensions.ReportLog(worker, "USB", LogEntryStatus.Ok, errorString);

            byte videoModule_Detected = (byte)(videoModuleId & 0x0f);

            switch (videoModule_Detected)
            {
                case (byte)EVideoModuleType.Hdmi:
                    VideoModule = new ValvalinHdmiRxTx(this);
                    break;
                case (byte)EVideoModuleType.AnalogRx:
                    VideoModule = new ValvalinAnalogRx(this);
                    break;
                case (byte)EVideoModuleType.Wallplate:
                    VideoModule = new ValvalinWallPlate(this);
                    break;
                case (byte)EVideoModuleType.AnalogTx:
                    //vga Tx
                    VideoModule = new ValvalinAnalogTx(this);
                    break;
                case (byte)EVideoModuleType.HdmiModKeyboard:
                    VideoModule = new ValvalinDviTx(this);
                    break;
                case (byte)EVideoModuleType.HdmiModMouse:
                    VideoModule = new ValvalinDviRx(this);
                    break;
                case (byte)EVideoModuleType.RxScaler:
                    VideoModule = new ValvalinScalerRx(this);
                    break;
                default:
                    VideoModule = null;
                    break;
            }
        }
        public void DetectAuxModule(BackgroundWorker worker)
        {
            string errorString = "";
            byte videoModuleId = MicroControllerCommand.GetRegisterValue(this, 0x4203, ref errorString);
            byte auxModule_Detected = (byte)((videoModuleId & 0xf0) >> 4);
            switch (auxModule_Detected)
            {
                // Two enum members both mean "no aux module"; any other nibble value, known or
                // not, creates a generic aux module.
                case (byte)EAuxModuleType.None:
                case (byte)EAuxModuleType.NONE:
                    AuxModule = null;
                    break;
                default:
                    AuxModule = new ValvalinGenericAuxModule(this, auxModule_Detected);
                    break;
            }
        }
        /// <summary>
        /// Components with pages own a range of addresses starting at ComponentAddress, two per
        /// page: 4 pages at 0x50 cover 0x50..0x57. Other components need an exact address match,
        /// and a sub-component id when one other than 0xFF is given. The first match in list order
        /// wins.
        /// </summary>
        public HardwareComponent FindHardwareComponent(byte componentInterface, byte componentAddress, byte externalComponentId = 0xff)
        {
            byte address = (byte)(componentAddress);
            foreach (var component in HardwareComponents)
            {
                if (component.ComponentInterface == componentInterface)
                {
                    if (component.PageCount > 0 && component.PageSize > 0)
                    {
                        if (address >= component.ComponentAddress && address < component.ComponentAddress + (component.PageCount * 2))
                        {
                            return component;
                        }
                    }
                    else if (component.ComponentAddress == componentAddress)
                    {
                        if (externalComponentId == 0xff)
                        {
                            return component;
                        }
                        else if (component.SupportsSubComponents && component.SubComponentId == externalComponentId)
                        {
                            return component;
                        }
                    }
                }
            }
            return null;
        }
        public void FinalizeDeserialization()
        {
            foreach (var component in HardwareComponents)
            {
                component.FinalizeDeserialization();
            }
        }
        public void Reboot(BackgroundWorker worker)
        {
            ActionCommandResetFPGA reset = new ActionCommandResetFPGA(Mvm, new Actor(this), EDestination.Local, CurrentIoCard, worker);
            reset.Run();
        }

        /// <summary>
        /// Fills the four *_ForSelectedDestination fields for CurrentDestination. It never throws:
        /// any exception is reported through the worker and the fields keep whatever they held
        /// before, so callers still raise their change notifications.
        /// </summary>
        public void UpdateSelectedDestinationInfo(BackgroundWorker worker)
        {
            try
            {
                switch (CurrentDestination)
                {
                    case EDestination.Local:
                        {
                            _FirmwareVersionStr_ForSelectedDestination = FirmwareVersionStr;
                            _EepromVersionStr_ForSelectedDestination = EepromVersionStr;
                            _Description_ForSelectedDestination = Hid.Description;
                            _ProductId_ForSelectedDestination = FirmwareVersion.Major.ToString();
                        }
                        break;
                    case EDestination.External:
                        {
                            bool noRemote = true;
                            List<byte> firmwareInfo = null;
                            List<byte> eepromInfo = null;
                            byte productId = 0;

                            //Read fpga external main version and infos
                            var firstPage = new SPIReadPage(this, 0, EDestination.External, null, worker);
                            
                            // The remote flash is read page by page. Byte 0x1F of page 0 is a
                            // pointer, and the header page sits at that value shifted left by 8
                            // (0x12 gives page address 0x1200). A pointer of 0x00 or 0xFF is taken
                            // as erased or absent flash.
                            firstPage.Run();
                            var pointerByte = firstPage.Data.GetRange(0x1F, 1);
                            if (pointerByte[0] > 0x00 && pointerByte[0] < 0xFF)
                            {
                                var headerPage = new SPIReadPage(this, (pointerByte[0] << 8), EDestination.External, null, worker);
                                headerPage.Run();

                                var romHeader = headerPage.Data.GetRange(0x28, 4);
                                // The header is used only when its four bytes at offset 0x28 start
                                // with 0x04 and end with 0x93. The two middle bytes form the rom
                                // id that picks the version page.
                                if (romHeader[0] == 0x04 && romHeader[3] == 0x93)
                                {
                                    var romId = QuabeRex.ToShort(romHeader[1], romHeader[2]);
                                    int versionAdress = 0;
                                    // Only the four rom ids listed are recognised. Any other id
                                    // leaves versionAdress at 0 and logs "Unknown FPGA", so a new
                                    // rom layout needs a case here.
                                    switch (romId)
                                    {
                                        //rom LII-IL db dx c3 256ko 049546
                                        case 0x280:
                                            {
                                                versionAdress = 0x2DAF;
                                            }
                                            break;
                                        //rom LII db dx c3 512ko 049460
                                        case 0x2e0:
                                            {
                                                versionAdress = 0x9ADD;
                                            }
                                            break;
                                        //rom LI,LI-I db dx c3 512ko 049591
                                        case 0x310:
                                            {
                                                versionAdress = 0x76F2;
                                            }
                                            break;
                                        //rom LII-IL db dx c3 128ko 049621
                                        case 0x1d0:
                                            {
                                                versionAdress = 0x8466;
                                            }
                                            break;
                                    }
                                    if (versionAdress > 0)
                                    {
                                        var remote = new SPIReadPage(this, versionAdress, EDestination.External, null, worker);
                                        remote.Run();
                                        // Bytes 0..2 of the version page are product id, core
                                        // revision and board revision; bytes 3..5 are the eeprom
                                        // version.
                                        firmwareInfo = remote.Data.GetRange(0, 3);
                                        eepromInfo = remote.Data.GetRange(3, 3);
                                        // The remote counts as present only if the product id is
                                        // in 1..0x13 and neither revision byte is 0xFF. Because of
                                        // this range check, the "case 255" description below can
                                        // never be chosen.
                                        if (firmwareInfo[0] > 0x00 && firmwareInfo[0] < 0x14 && firmwareInfo[1] != 0xff && firmwareInfo[2] != 0xff)
                                        {
                                            productId = firmwareInfo[0];
                                            noRemote = false;
                                        }
                                    }
                                    else
                                    {
                                        Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Warning, "Unknown FPGA");
                                    }
                                }
                                else
                                {
                                    Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Warning, "No valid data in External FPGA.");
                                }
                            }
                            else
                            {
                                Mvm.Logger.Log = new LogEntry("USB", LogEntryStatus.Warning, "No valid data in External FPGA.");
                            }

                            if (noRemote)
                            {
                                _FirmwareVersionStr_ForSelectedDestination = "Unknown";
                                _EepromVersionStr_ForSelectedDestination = "Unknown";
                                _ProductId_ForSelectedDestination = "Unknown";
                                _Description_ForSelectedDestination = "Unknown";
                            }
                            else
                            {
                                _FirmwareVersionStr_ForSelectedDestination = string.Format("{0}.{1}.{2}", firmwareInfo[0], firmwareInfo[1], firmwareInfo[2]);
                                // Eeprom parts are shown in hex, the same way EepromVersionStr
                                // shows them for the local unit, so local and remote values can be
                                // compared directly.
                                _EepromVersionStr_ForSelectedDestination = string.Format("{0}.{1}.{2}", eepromInfo[0].ToString("X"), eepromInfo[1].ToString("X"), eepromInfo[2].ToString("X"));
                                _ProductId_ForSelectedDestination = productId.ToString();
                                switch (productId)
                                {
                                    case (byte)LandeNexFactory.EProductId.Programmer:
                                        {
                                            _Description_ForSelectedDestination = "Programmer Board";
                                        }
                                        break;
                                    case (byte)LandeNexFactory.EProductId.Tx2:
                                        {
                                            _Description_ForSelectedDestination = "VGTX";
                                        }
                                        break;
                                    case (byte)LandeNexFactory.EProductId.Rx2:
                                        {
                                            _Description_ForSelectedDestination = "VGRX";
                                        }
                                        break;
                                    case (byte)LandeNexFactory.EProductId.SwitchMain:
                                        {
                                            _Description_ForSelectedDestination = "VG Matrix";
                                        }
                                        break;
                                    case (byte)LandeNexFactory.EProductId.SwitchIoCard:
                                        {
                                            _Description_ForSelectedDestination = "VG IoCard";
                                        }
                                        break;
                                    case (byte)LandeNexFactory.EProductId.SwitchMicro:
                                        {
                                            _Description_ForSelectedDestination = "VG Matrix I/O Card";
                                        }
                                        break;
                                    case (byte)LandeNexFactory.EProductId.Tx4:
                                        {
                                            _Description_ForSelectedDestination = "VGTX4";
                                        }
                                        break;
                                    case (byte)LandeNexFactory.EProductId.Rx4:
                                        {
                                            _Description_ForSelectedDestination = "VGRX4";
                                        }
                                        break;
                                    case (byte)LandeNexFactory.EProductId.Ruby4xRouter:
                                        {
                                            _Description_ForSelectedDestination = "VGRX4 Router";
                                        }
                                        break;
                                    case 255:
                                        {
                                            _Description_ForSelectedDestination = "Empty flash memory (0xFF)";
                                        }
                                        break;
                                    default:
                                        {
                                            _Description_ForSelectedDestination = "Unknown";
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                    // No single version applies when the destination covers every fibre link, so
                    // only placeholders are shown.
                    case EDestination.AllFiber:
                        {
                            _FirmwareVersionStr_ForSelectedDestination = "-----------";
                            _EepromVersionStr_ForSelectedDestination = "-----------";
                            _Description_ForSelectedDestination = "-----------";
                            _ProductId_ForSelectedDestination = "-----------";
                        }
                        break;
                }

            }
            catch (Exception e)
            {
                ObvaVo.Extensions.ReportLog(worker, "Valvalin", LogEntryStatus.Error, e.Message);
            }
        }
    }
}
