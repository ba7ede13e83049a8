/*
 * Lets the user check and tune a VLCP link over Ethernet. The address and quiet-time/token
 * settings come from one of four sources: a USB-attached product, two built-in presets, values
 * typed into the parameter list, or a pasted key string. Each Test path starts a BackgroundWorker
 * that feeds its chosen values into TestWithSpecificParams, which opens a TCP port, sends I0 and
 * I2, and returns the replies. TestCompleted then checks the replies, hands them to ConnectionVM
 * and rebuilds the key. SetHighSpeed and SetDefault rewrite S1/S4 on the device, but only after a
 * test has succeeded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ObvaVo.SydaLix.ViewModel;
using ObvaVo.Switch;
using ObvaVo.UI;
using System.Windows;
using ObvaVo.Scripts;

namespace ObvaVo.VLCP
{
	/// <summary>
	/// View model behind the Ethernet connection panel. The shared Vlcp object is reused by every
	/// test and by SetSpeed, so each worker must release its comm before another one starts.
	/// </summary>
	public class VlcpConnectionEthernetViewModel : BasicViewModel
	{
		RelayCommand _Test;
		RelayCommand _SetHighSpeed;
		RelayCommand _SetDefault;
		/// <summary>
		/// Written by the SetSpeed worker thread and read by its completion handler, so it is reset
		/// to false before each run.
		/// </summary>
		bool ChangeSpeedSuccess;

		public ValvalinViewModel Mvm { get; set; }
		public ConnectionVM ConnectionVm { get; protected set; }
		public VlcpViewModel Vvm { get; protected set; }
		private Vlcp Vlcp { get; set; }

		private bool _TestSuccess { get; set; }
		public bool TestSuccess
		{
			get { return _TestSuccess; }
			set { _TestSuccess = value; NotifyPropertyChanged("TestSuccess"); }
		}
		private string _TestResult { get; set; }
		public string TestResult
		{
			get { return _TestResult; }
			set { _TestResult = value; NotifyPropertyChanged("TestResult"); }
		}
		private string _ConnectionEthernetKey { get; set; }
		public string ConnectionEthernetKey
		{
			get { return _ConnectionEthernetKey; }
			set { _ConnectionEthernetKey = value; NotifyPropertyChanged("ConnectionEthernetKey"); }
		}

		private EthernetAddressViewModel _SelectedEthernetAddress { get; set; }
		public EthernetAddressViewModel SelectedEthernetAddress
		{
			get { return _SelectedEthernetAddress; }
			set { _SelectedEthernetAddress = value; NotifyPropertyChanged("SelectedEthernetAddress"); }
		}
		private string _EthernetKey { get; set; }
		public string EthernetKey
		{
			get { return _EthernetKey; }
			set { _EthernetKey = value; NotifyPropertyChanged("EthernetKey"); }
		}

		/// <summary>
		/// Single source of truth for the selected fetch mode; all the IsFetchFrom* properties
		/// below are derived from it.
		/// </summary>
		private EEthernetDataFetchType _EthernetDataFetchType { get; set; }
		public EEthernetDataFetchType EthernetDataFetchType
		{
			get { return _EthernetDataFetchType; }
			// Raises change notifications for the eight derived Selected/Border properties as
			// well, because they have no backing state of their own and would otherwise show stale
			// values.
			set
			{
				_EthernetDataFetchType = value;
				NotifyPropertyChanged("EthernetDataFetchType");
				NotifyPropertyChanged("IsFetchFromUsbSelected");
				NotifyPropertyChanged("IsFetchFromDefaultSelected");
				NotifyPropertyChanged("IsFetchFromManualSelected");
				NotifyPropertyChanged("IsFetchFromEthernetKeySelected");

				NotifyPropertyChanged("IsFetchFromUsbBorder");
				NotifyPropertyChanged("IsFetchFromDefaultBorder");
				NotifyPropertyChanged("IsFetchFromManualBorder");
				NotifyPropertyChanged("IsFetchFromEthernetKeyBorder");
			}
		}

		public bool IsFetchFromUsbSelected
		{
			get { return EthernetDataFetchType == EEthernetDataFetchType.USB; }
			// Only a true value switches the mode; false is ignored, so a radio button being
			// unchecked when another is checked cannot undo the new choice.
			set { if (value) { EthernetDataFetchType = EEthernetDataFetchType.USB; } }
		}
		public string IsFetchFromUsbBorder
		{
			// Returns a color name for binding, which highlights the selected option and leaves
			// the others transparent.
			get { return (IsFetchFromUsbSelected ? "Cornsilk" : "Transparent"); }
		}
		public bool IsFetchFromDefaultSelected
		{
			get { return EthernetDataFetchType == EEthernetDataFetchType.Default; }
			set { if (value) { EthernetDataFetchType = EEthernetDataFetchType.Default; } }
		}
		public string IsFetchFromDefaultBorder
		{
			get { return (IsFetchFromDefaultSelected ? "Cornsilk" : "Transparent"); }
		}
		public bool IsFetchFromManualSelected
		{
			get { return EthernetDataFetchType == EEthernetDataFetchType.Custom; }
			set { if (value) { EthernetDataFetchType = EEthernetDataFetchType.Custom; } }
		}
		public string IsFetchFromManualBorder
		{
			get { return (IsFetchFromManualSelected ? "Cornsilk" : "Transparent"); }
		}
		private bool _IsFetchFromEthernetKeySelected { get; set; }
		public bool IsFetchFromEthernetKeySelected
		{
			get { return EthernetDataFetchType == EEthernetDataFetchType.Key; }
			set { if (value) { EthernetDataFetchType = EEthernetDataFetchType.Key; } }
		}
		public string IsFetchFromEthernetKeyBorder
		{
			get { return (IsFetchFromEthernetKeySelected ? "Cornsilk" : "Transparent"); }
		}

		/// <summary>
		/// Keyed by S1, S2, S4 and S5, holding the same objects shown in ConnectionParameters, so
		/// writes through the dictionary update the bound list.
		/// </summary>
		private Dictionary<string, ConnectionParameterVM> ConnectionParamsDict = new Dictionary<string, ConnectionParameterVM>();
		public AsyncObservableCollection<ConnectionParameterVM> ConnectionParameters { get; set; }

		/// <summary>
		/// Copies the shared view models and Vlcp from the connection, then restores the address,
		/// fetch mode, key and S-parameters from application settings.
		/// </summary>
		public VlcpConnectionEthernetViewModel(ConnectionVM connectionVm)
		{
			this.ConnectionVm = connectionVm;
			this.Mvm = ConnectionVm.Mvm;
			this.Vvm = ConnectionVm.Vvm;
			this.Vlcp = ConnectionVm.Vlcp;

			this.SelectedEthernetAddress = new EthernetAddressViewModel(ObvaVo.Properties.Settings.Default.Vlcp_Ethernet);

			EEthernetDataFetchType efetch;
			// A missing or unparsable saved mode falls back to USB.
			if (Enum.TryParse(Properties.Settings.Default.Vlcp_CurrentEthernetFetchType, out efetch)) EthernetDataFetchType = efetch;
			else EthernetDataFetchType = EEthernetDataFetchType.USB;

			string s1 = ObvaVo.Properties.Settings.Default.Vlcp_SavedS1;
			string s2 = ObvaVo.Properties.Settings.Default.Vlcp_SavedS2;
			string s4 = ObvaVo.Properties.Settings.Default.Vlcp_SavedS4;
			string s5 = ObvaVo.Properties.Settings.Default.Vlcp_SavedS5;

			this.EthernetKey = ObvaVo.Properties.Settings.Default.VlcpSavedEthernetKey;

			ConnectionParamsDict["S1"] = new ConnectionParameterVM("S1", "Address Quiet Time", s1, "ms", "2000");
			ConnectionParamsDict["S2"] = new ConnectionParameterVM("S2", "Address Token", s2, "", "@");
			ConnectionParamsDict["S4"] = new ConnectionParameterVM("S4", "Command Quiet Time", s4, "ms", "2000");
			ConnectionParamsDict["S5"] = new ConnectionParameterVM("S5", "Command Token", s5, "", "+++");
			// The list is filled in S1, S2, S4, S5 order from the dictionary entries, so both
			// structures share the same instances.
			ConnectionParameters = new AsyncObservableCollection<ConnectionParameterVM>();
			ConnectionParameters.Add(ConnectionParamsDict["S1"]);
			ConnectionParameters.Add(ConnectionParamsDict["S2"]);
			ConnectionParameters.Add(ConnectionParamsDict["S4"]);
			ConnectionParameters.Add(ConnectionParamsDict["S5"]);

			// Reacts only to CurrentProduct changes on the main view model; other property changes
			// are ignored.
			Mvm.PropertyChanged += (s, arg) => {
				if (arg.PropertyName == "CurrentProduct")
				{
					CurrentProductChanged();
				}
			};
		}

		/// <summary>
		/// When no product is current, USB mode has nothing to read from, so it switches to Custom;
		/// all other modes are left as they are.
		/// </summary>
		public void CurrentProductChanged()
		{
			if (ConnectionVm.Mvm == null) return;
			if (ConnectionVm.Mvm.CurrentProduct == null)
			{
				if (EthernetDataFetchType == EEthernetDataFetchType.USB) this.EthernetDataFetchType = EEthernetDataFetchType.Custom;
			}
		}

		/// <summary>
		/// Created on first access and cached. Its can-execute always returns true, so it never
		/// disables the button.
		/// </summary>
		public System.Windows.Input.ICommand Test
		{
			get
			{
				if (_Test == null) _Test = new RelayCommand((param) =>
				{
					// Clears the previous outcome and the connection selection before dispatching,
					// so a failed run cannot leave an earlier success on screen.
					TestSuccess = false;
					ConnectionEthernetKey = "";
					this.ConnectionVm.ResetSelection();
					switch(EthernetDataFetchType)
					{
						case EEthernetDataFetchType.USB:
							TestUsingUSB();
							break;
						case EEthernetDataFetchType.Default:
							TestUsingDefault();
							break;
						case EEthernetDataFetchType.Custom:
							TestUsingCustom();
							break;
						case EEthernetDataFetchType.Key:
							TestUsingEthernetKey();
							break;
						default:
							break;
					}
				}, (param) => true);
				return _Test;
			}
		}

		/// <summary>
		/// Reads the network and VLCP settings from the USB product on a worker, then tests
		/// Ethernet with exactly those values.
		/// </summary>
		private void TestUsingUSB()
		{
			this.ConnectionVm.SelectedEternetValid = false;
			this.TestResult = "";

			// Stops before the worker starts if there is no product or it is not a switch main
			// unit; in both cases Vvm stays idle.
			if (ConnectionVm.Mvm.CurrentProduct == null)
			{
				Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Error, "No USB product selected/detected");
				return;
			}
			LandeNex product = ConnectionVm.Mvm.CurrentProduct;
			if (!product.IsSwitchMain)
			{
				TestResult = "Selected USB device is not a VG-MATRIX.";
				Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Error, "Selected USB device is not a VG-MATRIX.");
				return;
			}

			Vvm.IsIdle = false;
			TestResult = "Testing...";
			BackgroundWorker bw = new BackgroundWorker();
			bw.WorkerReportsProgress = true;
			bw.DoWork += (s, arg) =>
			{
				bw.ReportLog("VLCP", LogEntryStatus.Ok, "[%SC12/%SC13/%SC16] Ethernet Address (SC12 = DHCP on/off, %SC13 = static address, %SC16 = given DHCP address)");
				SwitchIpConfigCommand scmd = new SwitchIpConfigCommand(product, ECommandMode.Read);
				scmd.Compile();
				scmd.Execute();

				bool dhcp = scmd.IsDhcpEnabled;
				// With DHCP enabled, the address the device was given is used; otherwise its
				// static address is used.
				IpAddress ip = (dhcp ? scmd.DhcpIpAddress : scmd.IpAddress);
				bw.ReportLog("VLCP", LogEntryStatus.Ok, "\tDHCP Enabled: {0}", (dhcp ? "yes" : "no"));

				SelectedEthernetAddress.IpAddressA = ip.A;
				SelectedEthernetAddress.IpAddressB = ip.B;
				SelectedEthernetAddress.IpAddressC = ip.C;
				SelectedEthernetAddress.IpAddressD = ip.D;
				// Every Ethernet path forces port 4 before testing.
				SelectedEthernetAddress.Port = 4;

				VoyagerVlcpConfig config = new VoyagerVlcpConfig(product);
				int ato, cto, cid, aqt;
				string ads;
				int cqt;
				string cds;
				string idAddress;
				ato = config.AddressModeTimeOut;
				cto = config.CommandModeTimeOut;
				cid = config.CommandModeIdleDuration;
				aqt = config.AddressModeQuietTime;
				ads = config.AddressModeDelimiter;
				cqt = config.CommandModeQuietTime;
				cds = config.CommandModeDelimiter;
				idAddress = config.UserAddress;

				// A device reporting this address gets the product serial number written as its
				// user address, and the test runs with that serial number instead.
				if (idAddress == "0000000000000000")
				{
					MessageBox.Show(string.Format("FATAL ERROR: Device has highly dangerous address ({0}). Resetting to serial number ({1}).", idAddress, product.SerialNumber.SerialNumberString));
					config.UserAddress = product.SerialNumber.SerialNumberString;
					idAddress = config.UserAddress;
				}

				// Whatever dictionary comes back becomes the worker result that TestCompleted
				// inspects.
				arg.Result = TestWithSpecificParams(SelectedEthernetAddress, ato, cto, cid, aqt, ads, cqt, cds, idAddress, bw);
			};
			bw.ProgressChanged += new ProgressChangedEventHandler(Mvm.DefaultProgressChanged);
			bw.RunWorkerCompleted += TestCompleted;
			bw.RunWorkerAsync();

		}

		/// <summary>
		/// Logs the settings, stores the quiet times and tokens both in script variables and in the
		/// parameter list, then runs I0 and I2 over TCP. The returned dictionary is keyed by
		/// command. The endpoint comes from SelectedEthernetAddress itself, not from the
		/// ethernetAddress argument; every caller here passes that same object.
		/// </summary>
		private Dictionary<string, string> TestWithSpecificParams(EthernetAddressViewModel ethernetAddress, int addressTimeout, int commandTimeout,
			int commandIdle, int addressQuiet, string addressDelim, int commandQuiet, string commandDelim, string address, BackgroundWorker bw)
		{
			bw.ReportLog("VLCP", LogEntryStatus.Ok, "\tAddress: {0}", ethernetAddress.ToString());
			bw.ReportLog("VLCP", LogEntryStatus.Ok, "Vlcp Timeouts:");
			bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S3] Address Mode Timeout: {0}ms", addressTimeout);
			bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S6] Command Mode Timeout: {0}ms", commandTimeout);
			bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S7] Command Mode Idle duration: {0}seconds", commandIdle);
			bw.ReportLog("VLCP", LogEntryStatus.Ok, "Trying to communicate USB with the following settings:");
			bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S1] Address Mode Quiet Time: {0}ms", addressQuiet);
			bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S2] Address Mode Delimiter: {0}", addressDelim);
			bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S4] Command Mode Quiet Time: {0}ms", commandQuiet);
			bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S5] Command Mode Delimiter: {0}", commandDelim);
			bw.ReportLog("VLCP", LogEntryStatus.Ok, "\t[S8] Device Address: {0} ", address);

			string[] cmds = new string[] { "I0", "I2" };
			bw.ReportLog("VLCP", LogEntryStatus.Ok, "Sending Commands: {0}, {1}", cmds[0], cmds[1]);
			// These script variables are what UpdateKey later reads back, so the saved key
			// reflects the last values actually tried.
			Script.SetVariable("VLCP", "$CmdS1", addressQuiet);
			Script.SetVariable("VLCP", "$CmdS2", addressDelim);
			Script.SetVariable("VLCP", "$CmdS4", commandQuiet);
			Script.SetVariable("VLCP", "$CmdS5", commandDelim);
			// Updating the shared parameter objects shows the tried values in the UI, and in
			// Custom mode they are what TestCompleted later saves.
			ConnectionParamsDict["S1"].Value = addressQuiet.ToString();
			ConnectionParamsDict["S2"].Value = addressDelim;
			ConnectionParamsDict["S4"].Value = commandQuiet.ToString();
			ConnectionParamsDict["S5"].Value = commandDelim;

			ICommPort port = new TcpIpCommandsManager(SelectedEthernetAddress.ToEndPoint());
			Vlcp.SetComm(port, bw);
			Vlcp.SetAddress(address, bw);

			// Stays null if CallVlcpFunctions throws; in that case the exception propagates after
			// cleanup.
			Dictionary<string, string> output = null;
			try
			{
				Vlcp.VlcpBegin(bw);
				output = Vlcp.CallVlcpFunctions(cmds, false, bw, false);
			}
			finally
			{
				// Nested finally blocks make ReleaseComm run even when VlcpEnd throws, so the port
				// is not left attached to Vlcp.
				try
				{
					Vlcp.VlcpEnd(bw);
				}
				finally
				{
					Vlcp.ReleaseComm(bw);
				}
			}

			return output;
		}

		/// <summary>
		/// Tests with whatever S1/S2/S4/S5 the user entered; the timeouts (2000, 2000, 120) and the
		/// device address are fixed.
		/// </summary>
		private void TestUsingCustom()
		{
			this.ConnectionVm.SelectedEternetValid = false;
			this.TestResult = "";

			if (SelectedEthernetAddress == null)
			{
				Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Error, "No serial port selected/detected");
				return;
			}

			Vvm.IsIdle = false;
			TestResult = "Testing...";
			BackgroundWorker bw = new BackgroundWorker();
			bw.WorkerReportsProgress = true;
			bw.DoWork += (s, arg) =>
			{
				SelectedEthernetAddress.Port = 4;

				int ato = 2000;
				int cto = 2000;
				int cid = 120;
				// ValueInt32 is read on the worker thread, so a non-numeric entry fails there and
				// reaches TestCompleted as arg.Error.
				int aqt = ConnectionParamsDict["S1"].ValueInt32;
				string ads = ConnectionParamsDict["S2"].Value;
				int cqt = ConnectionParamsDict["S4"].ValueInt32;
				string cds = ConnectionParamsDict["S5"].Value;
				string idAddress = "0000000000000000";

				arg.Result = TestWithSpecificParams(SelectedEthernetAddress, ato, cto, cid, aqt, ads, cqt, cds, idAddress, bw);
			};
			bw.ProgressChanged += new ProgressChangedEventHandler(Mvm.DefaultProgressChanged);
			bw.RunWorkerCompleted += TestCompleted;
			bw.RunWorkerAsync();
		}

		/// <summary>
		/// Tries two presets in turn. The first has S1 and S4 at 0 ms; if that fails or throws, the
		/// second uses 2000 ms for both.
		/// </summary>
		private void TestUsingDefault()
		{
			this.ConnectionVm.SelectedEternetValid = false;
			Vvm.IsIdle = false;
			TestResult = "Testing default configs...";
			TestSuccess = false;
			SelectedEthernetAddress.Port = 4;

			BackgroundWorker bw = new BackgroundWorker();
			bw.WorkerReportsProgress = true;
			bw.DoWork += (s, arg) =>
			{
				try
				{
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Testing 'Fast' config...");

					// Any exception from this first attempt is caught below and only logged, so
					// the second preset still runs.
					Dictionary<string, string> output = TestWithSpecificParams(SelectedEthernetAddress, 2000, 2000, 120, 0, "@", 0, "+++", "0000000000000000", bw);

					// A reply containing "ER>" in either command counts as a failed attempt.
					if (output == null || output["I0"].Contains("ER>") || output["I2"].Contains("ER>"))
					{
						bw.ReportLog("VLCP", LogEntryStatus.Ok, "Fail (trying with default settings)");
					}
					else
					{
						TestSuccess = true;
						arg.Result = output;
					}
				}
				catch(Exception e)
				{
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Invalid Settings (default): {0}", e.Message);
				}

				// The second attempt is not wrapped in try/catch, so an exception from it ends the
				// worker and reaches TestCompleted as arg.Error.
				if (!TestSuccess)
				{
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Testing 'Default' config...");

					Dictionary<string, string> output2 = TestWithSpecificParams(SelectedEthernetAddress, 2000, 2000, 120, 2000, "@", 2000, "+++", "0000000000000000", bw);

					if (output2 == null || output2["I0"].Contains("ER>") || output2["I2"].Contains("ER>"))
					{
						bw.ReportLog("VLCP", LogEntryStatus.Ok, "Make sure you have the latest drivers installed or the connection settings are correct if they have been changed.");
					}
					else
					{
						TestSuccess = true;
					}

					// The second result is passed on even when it failed, and TestCompleted
					// repeats the "ER>" check to report it.
					arg.Result = output2;
				}
			};
			bw.ProgressChanged += new ProgressChangedEventHandler(Mvm.DefaultProgressChanged);
			bw.RunWorkerCompleted += TestCompleted;
			bw.RunWorkerAsync();
		}

		/// <summary>
		/// Parses a key produced by UpdateKey and tests with the address and parameters it
		/// contains.
		/// </summary>
		private void TestUsingEthernetKey()
		{
			this.ConnectionVm.SelectedEternetValid = false;
			TestResult = "";

			if (SelectedEthernetAddress == null)
			{
				Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Error, "No serial port selected/detected");
				return;
			}
			// An empty or null key stops the test before any worker starts.
			if (EthernetKey == null || EthernetKey.Count() == 0)
			{
				TestResult = "No key specified";
				Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Warning, "No key specified");
				return;
			}

			Vvm.IsIdle = false;
			TestResult = "Testing...";
			BackgroundWorker bw = new BackgroundWorker();
			bw.WorkerReportsProgress = true;
			bw.DoWork += (s, arg) =>
			{
				// Parts are split on dashes, spaces and line breaks, with empty entries dropped.
				// For example, "192-168-1-50-2000-@-2000-+++" gives eight parts: four address
				// bytes, S1, S2, S4 and S5.
				string[] keyparts = EthernetKey.Split(new string[] { "-", " ", Environment.NewLine, "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

				int ipA, ipB, ipC, ipD;
				// Too few parts or a non-numeric field throws inside the worker, which
				// TestCompleted reports as "Fail: Invalid or no data received".
				ipA = int.Parse(keyparts[0]);
				ipB = int.Parse(keyparts[1]);
				ipC = int.Parse(keyparts[2]);
				ipD = int.Parse(keyparts[3]);
				// In the default unchecked context the byte casts keep only the low eight bits of
				// each parsed number.
				SelectedEthernetAddress.IpAddressA = (byte)ipA;
				SelectedEthernetAddress.IpAddressB = (byte)ipB;
				SelectedEthernetAddress.IpAddressC = (byte)ipC;
				SelectedEthernetAddress.IpAddressD = (byte)ipD;
				SelectedEthernetAddress.Port = 4;

				int ato = 2000;
				int cto = 2000;
				int cid = 120;
				int aqt = int.Parse(keyparts[4]);
				string ads = keyparts[5];
				int cqt = int.Parse(keyparts[6]);
				string cds = keyparts[7];
				string idAddress = "0000000000000000";

				arg.Result = TestWithSpecificParams(SelectedEthernetAddress, ato, cto, cid, aqt, ads, cqt, cds, idAddress, bw);
			};
			bw.ProgressChanged += new ProgressChangedEventHandler(Mvm.DefaultProgressChanged);
			bw.RunWorkerCompleted += TestCompleted;
			bw.RunWorkerAsync();
		}

		/// <summary>
		/// Shared completion handler for all four test paths. It restores Vvm to idle first, then
		/// interprets the I0/I2 replies.
		/// </summary>
		private void TestCompleted(object sender, RunWorkerCompletedEventArgs arg)
		{
			Mvm.DefaultRunWorkerCompleted(sender, arg);
			Vvm.IsIdle = true;

			// A worker exception or cancellation skips all reply parsing and goes straight to the
			// generic failure message.
			if (arg.Error == null && !arg.Cancelled)
			{
				Dictionary<string, string> output = arg.Result as Dictionary<string, string>;
				Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "Command {0} result: {1}", "I0", output["I0"].ToString());
				Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "Command {0} result: {1}", "I2", output["I2"].ToString());

				if (output["I0"].Contains("ER>") || output["I2"].Contains("ER>"))
				{
					TestResult = "Fail (make sure you have the latest drivers installed)";
				}
				else
				{
					TestSuccess = true;
					try
					{
						// I2 is expected to hold at least two comma-separated fields. Fewer fields
						// throw IndexOutOfRangeException, which the catch below turns into "Fail:
						// Invalid data received".
						ConnectionVm.SetSelection(output["I0"], output["I2"].Split(',')[0], output["I2"].Split(',')[1]);
						TestResult = "Success!";

						// The key is rebuilt only after SetSelection succeeds, so a bad reply does
						// not overwrite the saved key.
						UpdateKey();

						// Only manually entered parameters are saved to settings; the other modes
						// take theirs from the device, a preset or the key.
						if (EthernetDataFetchType == EEthernetDataFetchType.Custom)
						{
							ObvaVo.Properties.Settings.Default.Vlcp_SavedS1 = ConnectionParamsDict["S1"].Value;
							ObvaVo.Properties.Settings.Default.Vlcp_SavedS2 = ConnectionParamsDict["S2"].Value;
							ObvaVo.Properties.Settings.Default.Vlcp_SavedS4 = ConnectionParamsDict["S4"].Value;
							ObvaVo.Properties.Settings.Default.Vlcp_SavedS5 = ConnectionParamsDict["S5"].Value;
							ObvaVo.Properties.Settings.Default.Save();
						}
					}
					catch (Exception e)
					{
						Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Error, e.Message);
						TestResult = "Fail: Invalid data received";
					}
				}
			}
			else
			{
				TestResult = "Fail: Invalid or no data received";
			}

			Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "Test Completed");
		}

		/// <summary>
		/// Cached command that sets both quiet times to 0 ms.
		/// </summary>
		public System.Windows.Input.ICommand SetHighSpeed
		{
			get
			{
				if (_SetHighSpeed == null) _SetHighSpeed = new RelayCommand((param) =>
				{
					SetSpeed(0, 0);
				}, (param) => true);
				return _SetHighSpeed;
			}
		}
		/// <summary>
		/// Cached command that sets both quiet times back to 2000 ms.
		/// </summary>
		public System.Windows.Input.ICommand SetDefault
		{
			get
			{
				if (_SetDefault == null) _SetDefault = new RelayCommand((param) =>
				{
					SetSpeed(2000, 2000);
				}, (param) => true);
				return _SetDefault;
			}
		}

		/// <summary>
		/// Writes new S1/S4 quiet times to the device, then reconnects with them and sends I0 to
		/// confirm the link still works.
		/// </summary>
		private void SetSpeed(int addressQuiet, int commandQuiet)
		{
			// A successful test is required first, because the command goes to the address and
			// settings that test confirmed.
			if (!TestSuccess)
			{
				Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, "Test must be successful first.");
				return;
			}

			MessageBoxResult mbr = MessageBox.Show(string.Format("This will set the VLCP Address Quiet (S1) to {0}ms and Command Quiet (S4) to {1}ms." + Environment.NewLine + "Please take notes of those changes if you reinstall MagUI. (If you have a USB cable this is not an issue)." + Environment.NewLine + "Press OK to proceed or CANCEL to abort.", addressQuiet, commandQuiet), "MagUI", MessageBoxButton.OKCancel);
			// Cancel leaves everything unchanged and starts no worker.
			if (mbr == MessageBoxResult.OK)
			{
				Vvm.IsIdle = false;
				BackgroundWorker bw = new BackgroundWorker();
				bw.WorkerReportsProgress = true;
				ChangeSpeedSuccess = false;
				TestResult = "Setting high speed...";
				ConnectionEthernetKey = "";

				// The port is created on the calling thread. The completion handler closes
				// whatever port this variable holds at the end, including a replacement opened
				// after a successful change, because lambdas capture the variable rather than its
				// value.
				ICommPort port = new TcpIpCommandsManager(SelectedEthernetAddress.ToEndPoint());

				bw.DoWork += (s, arg) =>
				{
					Vlcp.SetComm(port, bw);
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Changing S1 (Address quiet) to {0}ms and S4 (Command quiet) to {1}ms", addressQuiet, commandQuiet);
					// Values are sent in units of 100 ms: 2000 becomes "S1,20" and 0 becomes
					// "S1,0".
					string cmd1 = "S1," + (addressQuiet / 100).ToString();
					string cmd2 = "S4," + (commandQuiet / 100).ToString();

					Dictionary<string, string> output;
					try
					{
						Vlcp.VlcpBegin(bw);
						output = Vlcp.CallVlcpFunctions(new string[] { cmd1, cmd2 }, false, bw);
					}
					finally
					{
						Vlcp.VlcpEnd(bw);
					}

					// An empty reply means the device accepted the setting; any text is treated as
					// a refusal.
					if (output[cmd1] != "")
					{
						bw.ReportLog("VLCP", LogEntryStatus.Ok, "Unable to change S1 (Address quiet) to {0}...", addressQuiet);
					}
					if (output[cmd2] != "")
					{
						bw.ReportLog("VLCP", LogEntryStatus.Ok, "Unable to change S4 (Command quiet) to {0}...", commandQuiet);
					}

					if (output[cmd1] == "" && output[cmd2] == "")
					{
						// The old connection is dropped and a new port opened, because the device
						// now uses the new quiet times and the script variables must match them
						// before the check.
						Vlcp.ReleaseComm(bw);
						Script.SetVariable("VLCP", "$CmdS1", addressQuiet.ToString());
						Script.SetVariable("VLCP", "$CmdS4", commandQuiet.ToString());

						port = new TcpIpCommandsManager(SelectedEthernetAddress.ToEndPoint());
						Vlcp.SetComm(port, bw);

						string cmd3 = "I0";
						bw.ReportLog("VLCP", LogEntryStatus.Ok, "Sending Command: {0}", cmd3);
						string result;
						try
						{
							Vlcp.VlcpBegin(bw);
							result = Vlcp.CallVlcpFunction(cmd3, false, bw);
						}
						finally
						{
							Vlcp.VlcpEnd(bw);
						}

						// Success requires a non-empty I0 reply that is not exactly "ER>".
						if (result != null && result.Count() > 0 && result != "ER>")
						{
							bw.ReportLog("VLCP", LogEntryStatus.Ok, result);
							ChangeSpeedSuccess = true;
						}
					}
					else
					{
						bw.ReportLog("VLCP", LogEntryStatus.Error, "Unable to communicate with device. Use USB to connect with current settings or reset device and connect with default settings.");
					}
				};
				bw.ProgressChanged += new ProgressChangedEventHandler(Mvm.DefaultProgressChanged);
				// Runs on the thread that started the worker. It closes the port, restores idle
				// state, and on success copies the new S1/S4 into the parameter list and saves a
				// refreshed key.
				bw.RunWorkerCompleted += (s, arg) =>
				{
					Mvm.DefaultRunWorkerCompleted(s, arg);

					port.Close();

					Vvm.IsIdle = true;
					if (ChangeSpeedSuccess)
					{
						TestResult = "New parameters set!";
						ConnectionParamsDict["S1"].Value = addressQuiet.ToString();
						ConnectionParamsDict["S4"].Value = commandQuiet.ToString();
						UpdateKey();
						Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, TestResult);
					}
					else
					{
						TestResult = "An error occurred during parameter change.";
						Mvm.Logger.Log = new LogEntry("VLCP", LogEntryStatus.Ok, TestResult);
					}
				};
				bw.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Builds the key from the current address bytes and the four script variables as
		/// A-B-C-D-S1-S2-S4-S5, for example "10-0-0-7-0-@-0-+++". It stores the key in both key
		/// properties and saves it to settings. This is the format TestUsingEthernetKey parses
		/// back.
		/// </summary>
		private void UpdateKey()
		{
			string s1 = Script.GetVariable("VLCP", "$CmdS1").ToString();
			string s2 = Script.GetVariable("VLCP", "$CmdS2").ToString();
			string s4 = Script.GetVariable("VLCP", "$CmdS4").ToString();
			string s5 = Script.GetVariable("VLCP", "$CmdS5").ToString();
			ConnectionEthernetKey = SelectedEthernetAddress.IpAddressA.ToString() + "-" +
				SelectedEthernetAddress.IpAddressB.ToString() + "-" +
				SelectedEthernetAddress.IpAddressC.ToString() + "-" +
				SelectedEthernetAddress.IpAddressD.ToString() + "-" +
				s1 + "-" +
				s2 + "-" +
				s4 + "-" +
				s5;
			EthernetKey = ConnectionEthernetKey;
			ObvaVo.Properties.Settings.Default.VlcpSavedEthernetKey = EthernetKey;
			ObvaVo.Properties.Settings.Default.Save();
		}
	}
}
