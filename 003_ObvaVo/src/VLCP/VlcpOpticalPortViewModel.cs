/*
 * Presents one optical port of a core module to the view. It turns the port's current TX and RX
 * status into text and flash patterns through fixed lookup tables. After the model has been
 * updated, RefreshProperties raises the change events so bound views read the new values. The
 * ActivatePort command activates the port on a background worker and reads back the device state.
 * It keeps Vvm.IsBusy set until completion, then refreshes the core module view model and logs the
 * outcome.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using ObvaVo.UI;

namespace ObvaVo.VLCP
{
	public class VlcpOpticalPortViewModel : BasicViewModel
	{
		/// <summary>
		/// Read through DeviceVM, so DeviceVM must be set before Vvm or Mvm is read.
		/// </summary>
		public VlcpViewModel Vvm
		{
			get
			{
				return DeviceVM.Vvm;
			}
		}

		public VlcpDeviceViewModel DeviceVM { get; set; }

		public ObvaVo.SydaLix.ViewModel.ValvalinViewModel Mvm { get { return Vvm.Mvm; } }

		private CoreModule Device { get; set; }
		private VlcpOpticalPort Port { get; set; }

		public int PortId { get { return Port.PortId; } }

		/// <summary>
		/// For example, PortId 2 gives "OPTICAL 2".
		/// </summary>
		public string Name { get { return "OPTICAL " + Port.PortId; } }

		/// <summary>
		/// The Dictionary indexer in StatusTX throws KeyNotFoundException for any status value that
		/// is not listed here.
		/// </summary>
		private Dictionary<EOpticalLinkStatusTX, string> StatusTxDict = new Dictionary<EOpticalLinkStatusTX, string>()
		{
			{EOpticalLinkStatusTX.SFP_NotDetected, "SFP not detected"},
			{EOpticalLinkStatusTX.SFP_Fault, "SFP fault detected"},
			{EOpticalLinkStatusTX.PCS_Idle, "Idle"},
			{EOpticalLinkStatusTX.PCS_TX_Video, "Transmitting Video only"},
			{EOpticalLinkStatusTX.PCS_TX_Data, "Transmitting Data only"},
			{EOpticalLinkStatusTX.PCS_TX_Both, "Transmitting Video and Data"},
		};
		/// <summary>
		/// For example, PCS_TX_Data maps to OffBlink and SFP_NotDetected maps to Off.
		/// </summary>
		private Dictionary<EOpticalLinkStatusTX, EFlashPattern> StatusTxToFlashPatternDict =
			new Dictionary<EOpticalLinkStatusTX, EFlashPattern>()
		{
			{EOpticalLinkStatusTX.PCS_Idle, EFlashPattern.SlowFlash},
			{EOpticalLinkStatusTX.PCS_TX_Both, EFlashPattern.OnBlink},
			{EOpticalLinkStatusTX.PCS_TX_Data,  EFlashPattern.OffBlink},
			{EOpticalLinkStatusTX.PCS_TX_Video, EFlashPattern.On},
			{EOpticalLinkStatusTX.SFP_Fault, EFlashPattern.FastFlash},
			{EOpticalLinkStatusTX.SFP_NotDetected, EFlashPattern.Off},
		};

		private Dictionary<EOpticalLinkStatusRX, string> StatusRxDict = new Dictionary<EOpticalLinkStatusRX, string>()
		{
			{EOpticalLinkStatusRX.SFP_NotDetected, "SFP not detected"},
			{EOpticalLinkStatusRX.SFP_NoSignalDetected, "No signal detected on SFP"},
			{EOpticalLinkStatusRX.PCS_Idle, "Idle"},
			{EOpticalLinkStatusRX.PCS_RX_Video, "Receiving Video only"},
			{EOpticalLinkStatusRX.PCS_RX_Data, "Receiving Data only"},
			{EOpticalLinkStatusRX.PCS_RX_Both, "Receiving Video and Data"},
		};
		private Dictionary<EOpticalLinkStatusRX, EFlashPattern> StatusRxToFlashPatternDict =
			new Dictionary<EOpticalLinkStatusRX, EFlashPattern>()
		{
			{EOpticalLinkStatusRX.PCS_Idle, EFlashPattern.SlowFlash},
			{EOpticalLinkStatusRX.PCS_RX_Both, EFlashPattern.OnBlink},
			{EOpticalLinkStatusRX.PCS_RX_Data,  EFlashPattern.OffBlink},
			{EOpticalLinkStatusRX.PCS_RX_Video, EFlashPattern.On},
			{EOpticalLinkStatusRX.SFP_NoSignalDetected, EFlashPattern.FastFlash},
			{EOpticalLinkStatusRX.SFP_NotDetected, EFlashPattern.Off},
		};

		/// <summary>
		/// These getters look up the port's status on every read and cache nothing.
		/// </summary>
		public string StatusTX { get { return StatusTxDict[Port.StatusTx]; } }

		public EFlashPattern OpStatusTx { get { return StatusTxToFlashPatternDict[Port.StatusTx]; } }

		public string StatusRX { get { return StatusRxDict[Port.StatusRx]; } }

		public EFlashPattern OpStatusRx { get { return StatusRxToFlashPatternDict[Port.StatusRx]; } }

		public VlcpOpticalPortViewModel(VlcpDeviceViewModel deviceVM, CoreModule device, VlcpOpticalPort port)
		{
			DeviceVM = deviceVM;
			Device = device;
			Port = port;
		}

		/// <summary>
		/// OpStatusTx and OpStatusRx raise their change events here along with the status text,
		/// so a view bound to them is told of changes by this method.
		/// </summary>
		public void RefreshProperties()
		{
			NotifyPropertyChanged("StatusTX");
			NotifyPropertyChanged("OpStatusTx");
			NotifyPropertyChanged("StatusRX");
			NotifyPropertyChanged("OpStatusRx");
			// CanActivatePort is included because it depends on StatusRx.
			NotifyPropertyChanged("CanActivatePort");
		}

		private bool _CanActivatePort { get; set; }

		public bool CanActivatePort
		{
			get
			{
				// A device outside the Ruby family never allows activation, whatever the port
				// status.
				if (!Device.IsRubyFamily)
				{
					return false;
				}
				// Activation needs video in the received signal. For example, PCS_RX_Data gives
				// false, while PCS_RX_Both and PCS_RX_Video give true.
				if ((Port.StatusRx == EOpticalLinkStatusRX.PCS_RX_Both) ||
						(Port.StatusRx == EOpticalLinkStatusRX.PCS_RX_Video))
				{
					return true;
				}

				return false;
			}
		}

		#region Command ActivatePort

		private RelayCommand _ActivatePort;
		public ICommand ActivatePort
		{
			get
			{
				// The command is created on first access and then reused.
				if (_ActivatePort == null)
				{
					_ActivatePort = new RelayCommand(
						param =>
						{
							// IsBusy is set on the calling thread before the worker starts. The
							// completed handler clears it on both the success and the error path.
							Vvm.IsBusy = true;
							// WorkerReportsProgress must be true because a ProgressChanged handler
							// is attached. Otherwise ReportProgress on this worker throws
							// InvalidOperationException.
							BackgroundWorker bw = new BackgroundWorker()
							{
								WorkerReportsProgress = true
							};
							Vvm.DisplayAndLog(LogEntryStatus.Ok, "Activating port...");
							bw.DoWork += (s, arg) =>
							{
								// Every device call runs between VlcpBegin and VlcpEnd; if one
								// throws, VlcpEnd still runs and the error reaches the completed
								// handler.
								Device.Vlcp.VlcpBegin(bw);
								try
								{
									Port.Activate(bw);
									// Waits 100 ms after activation before reading state back from
									// the device.
									System.Threading.Thread.Sleep(100);
									// Reads back ports, LEDs, system status and video so the
									// refresh in the completed handler shows the result of the
									// activation.
									Device.UpdateOpticalPorts(bw);
									Device.UpdateLedStatus(bw);
									Device.UpdateSystemStatus(bw);
									Device.UpdateVideo(bw);
								}
								finally
								{
									Device.Vlcp.VlcpEnd(bw);
								}
							};
							// Both handlers are attached before RunWorkerAsync so no event is
							// missed.
							bw.ProgressChanged += Mvm.DefaultProgressChanged;
							bw.RunWorkerCompleted += (s, arg) =>
							{
								// arg.Error holds any exception thrown in DoWork, including one
								// that passed through the finally block.
								Mvm.DefaultRunWorkerCompleted(s, arg);
								DeviceVM.CoreModuleVM.RefreshProperties();
								if (arg.Error == null)
								{
									Vvm.DisplayAndLog(LogEntryStatus.Ok, "Optical port enabled");
								}
								else
								{
									Vvm.DisplayAndLog(LogEntryStatus.Ok, "Unable to enable optical port");
								}
								Vvm.IsBusy = false;
							};
							bw.RunWorkerAsync();
						},
						param =>
						{
							// The command can always execute; CanActivatePort is exposed as a
							// separate property.
							return true;
						});
				}
				return _ActivatePort;
			}
		}
		#endregion Command ActivatePort
	}
}
