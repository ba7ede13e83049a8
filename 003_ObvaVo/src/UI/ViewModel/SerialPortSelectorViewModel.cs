/*
 * Shows the serial ports known to a SerialPortHelper as a bindable list of SerialPortViewModel
 * wrappers, with a current selection and a detected flag, and passes received data on to
 * subscribers. The constructor builds the list once. The RefreshComPorts command asks the helper
 * to rescan and then rebuilds the list from the helper's SerialPortList. The option dictionaries
 * come from static members of the helper type.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows.Input;
using ObvaVo.SydaLix.ViewModel;

namespace ObvaVo.UI.ViewModel
{
	public class SerialPortSelectorViewModel : BasicViewModel
	{
		#region Constructors
		public SerialPortSelectorViewModel(ValvalinViewModel mvm, SerialPortHelper serialPortHelper)
		{
			this.Mvm = mvm;
			this.SerialPortHelper = serialPortHelper;

			// Ports must exist before RefreshPortList runs, since that method clears and refills
			// it.
			this.Ports = new AsyncObservableCollection<SerialPortViewModel>();

			RefreshPortList();
		}
		#endregion

		#region Properties
		private SerialPortHelper SerialPortHelper { get; set; }

		/// <summary>
		/// The full namespace makes this read the helper type's static table rather than the
		/// instance property of the same name.
		/// </summary>
		public Dictionary<EBaudRate, string> BaudRates { get { return ObvaVo.SerialPortHelper.BaudRates; } }
		public Dictionary<EDataBits, string> DataBitsList { get { return ObvaVo.SerialPortHelper.DataBitsList; } }
		public Dictionary<StopBits, string> StopBitsList { get { return ObvaVo.SerialPortHelper.StopBitsList; } }
		public Dictionary<Parity, string> ParityList { get { return ObvaVo.SerialPortHelper.ParityList; } }
		private ValvalinViewModel Mvm { get; set; }

		/// <summary>
		/// Collection of connected serial port devices
		/// </summary>
		public AsyncObservableCollection<SerialPortViewModel> Ports { get; set; }

		private SerialPortViewModel _SelectedSerialPort { get; set; }
		/// <summary>
		/// The currently selected serial port
		/// </summary>
		public SerialPortViewModel SelectedSerialPort
		{
			get { return _SelectedSerialPort; }
			set
			{
				_SelectedSerialPort = value;
				this.NotifyPropertyChanged("SelectedSerialPort");
			}
		}

		private bool _IsSerialPortDetected { get; set; }
		public bool IsSerialPortDetected
		{
			get { return _IsSerialPortDetected; }
			set
			{
				_IsSerialPortDetected = value;
				this.NotifyPropertyChanged("IsSerialPortDetected");
			}
		}
		#endregion

		#region PortControl
		
		public delegate void DataReceivedDelegate(SerialPortViewModel port, string data);
		public event DataReceivedDelegate DataReceivedEvent;
		public void NotifyDataReceived(SerialPortViewModel port, string data)
		{
			// With no subscribers, the data is dropped.
			if (DataReceivedEvent != null)
				DataReceivedEvent(port, data);
		}
		#endregion

		#region Methods
		private void RefreshPortList()
		{
			// New wrappers are built on every call, so the list never keeps instances from an
			// earlier scan.
			this.Ports.Clear();

			foreach (SerialPort port in SerialPortHelper.SerialPortList)
				this.Ports.Add(new SerialPortViewModel(Mvm, port));

			// For example, a first call with three ports selects Ports[0], and a later refresh
			// that finds none sets the selection to null and IsSerialPortDetected to false.
			if (this.SelectedSerialPort == null && this.Ports.Count() > 0) //if the user never selected a com port *and* there are com ports available
				this.SelectedSerialPort = this.Ports[0];
			else if (this.SelectedSerialPort != null && this.Ports.Count() == 0) //if there are no com port and the user has selected/maintained a com port
				this.SelectedSerialPort = null;

			this.IsSerialPortDetected = this.Ports.Count() > 0;
			// The whole Ports property is raised after the rebuild, for bindings that watch the
			// property itself.
			this.NotifyPropertyChanged("Ports");
		}
		#endregion

		#region Commands
		private RelayCommand _RefreshComPorts;
		/// <summary>
		/// Refresh the available COM port list
		/// </summary>
		public System.Windows.Input.ICommand RefreshComPorts
		{
			get
			{
				// The command is created on first read and cached, and it can always execute.
				if (_RefreshComPorts == null)
					_RefreshComPorts = new RelayCommand(param =>
					{
						List<SerialPort> ports;
						// The rescan must run before RefreshPortList, which reads the helper's
						// SerialPortList; the out list is not used here.
						SerialPortHelper.RefreshComPorts(out ports, true);
						RefreshPortList();
					}, 
					param => true);
				return _RefreshComPorts;
			}
		}
		#endregion
	}
}
