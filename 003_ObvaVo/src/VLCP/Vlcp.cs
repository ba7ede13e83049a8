/*
 * Drives a command protocol over a serial, USB or TCP/IP port by running named procedures of the
 * "VLCP" script and passing data through script variables such as $Command, $WaitTime and $Result.
 * SetComm must run first: it copies port settings from the script's $port and derives wait times
 * from $CmdS1 and $CmdS4. VlcpBegin and SetAddress take the shared VlcpPermission handle before
 * writing to the port, and VlcpEnd or a finally block gives it back. Command methods add a "!"
 * prefix for remote devices and go through VlcpCall, which waits for the script to finish and can
 * retry. CreateDeviceList and UpdateDevice fill DeviceList and LocalDevice from the I22, I0 and I2
 * answers.
 */
using ObvaVo.SydaLix.ViewModel;
using ObvaVo.Scripts;
using ObvaVo.Switch;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;

namespace ObvaVo.VLCP
{
	public class Vlcp : VlcpBase
	{
		#region Constants

		/// <summary>
		/// Sixteen characters, the same length CreateDeviceList demands of device ids;
		/// SetBroadCastAddress sends it through SetAddress.
		/// </summary>
		public const string BroadcastAddress = "0000000000000000";

		#endregion

		#region Public Fields

		/// <summary>
		/// Set by SetComm and nulled by ReleaseComm; the command methods use it without a null
		/// check.
		/// </summary>
		public ICommPort Comm;

		/// <summary>
		/// Read only when a caller passes checkForIgnore true. In that case the command goes
		/// through SendCommandNoAnswer and its result is "" or null.
		/// </summary>
		public bool IgnoreAnswer;
		/// <summary>
		/// When true, every command is sent as remote, with the "!" prefix, whatever the caller
		/// passed.
		/// </summary>
		public bool IsBroadcastEnabled;

		public VlcpDevice LocalDevice;

		//Device Discovery
		public List<VlcpDevice> DeviceList;
		/// <summary>
		/// Number of one-second waits WaitForPermission makes before giving up.
		/// </summary>
		public int PermissionTime = 60; //seconds

		public int S1_AddressWait;
		/// <summary>
		/// Seconds, derived in SetComm from S1_AddressWait.
		/// </summary>
		public int AddressWaitTime = 15;
		/// <summary>
		/// Number of attempts VlcpCall makes. At 1 there is no retry, and at 0 or below VlcpCall
		/// returns without running the script.
		/// </summary>
		public int maxTentatives = 1;
		public string S2_AddressToken;
		public int S4_CommandWait;
		/// <summary>
		/// Seconds; VlcpCall waits in this many one-second slices for a script procedure to
		/// complete.
		/// </summary>
		public int CommandWaitTime = 15;
		public string S5_CommandToken;

		#endregion

		#region Constructor

		public Vlcp(ValvalinViewModel mvm)
			: base(mvm, null)
		{
			// Points the base class's Vlcp reference at this instance, which SafeCallVlcpFunction
			// uses as this.Vlcp.
			Vlcp = this;

			DeviceList = new List<VlcpDevice>();

			// SetComm reads $port and $CmdS1 to $CmdS5 from this script, so it depends on this
			// load having succeeded.
			Script.Load(mvm, "VLCP");
		}

		#endregion

		#region Connection

		public void SetComm(ICommPort port, BackgroundWorker bw)
		{
			// The cast throws InvalidCastException if the script's $port is not an ICommPort.
			ICommPort vlcpInitialSettings = (ICommPort)Script.GetVariable("VLCP", "$port");

			port.OutputEndToken = vlcpInitialSettings.OutputEndToken;
			port.InputEndToken = vlcpInitialSettings.InputEndToken;
			port.WaitTime = vlcpInitialSettings.WaitTime;

			// TCP/IP ports are instead opened and closed around each session in VlcpBegin, VlcpEnd
			// and SetAddress.
			if (!(port is TcpIpCommandsManager))
			{
				if (!port.IsOpen)
					port.Open();

				port.Flush();
			}

			// Replaces the script's $port so the script procedures write to the port passed in.
			Script.SetVariable("VLCP", "$port", port);

			//Command 1 parameter, in milliseconds
			S1_AddressWait = int.Parse(Script.GetVariable("VLCP", "$CmdS1").ToString());
			// For example, S1 = 1000 ms gives (2000 + 1000) * 1.02 = 3060, plus 1000 = 4060, and
			// integer division by 1000 gives 4 seconds.
			AddressWaitTime = (int)((S1_AddressWait * 2 + 1000) * 1.02) + 1000;
			AddressWaitTime /= 1000;

			//Command 2 parameter, the Break token
			S2_AddressToken = Script.GetVariable("VLCP", "$CmdS2").ToString();

			//Command 4 parameter, in milliseconds
			S4_CommandWait = int.Parse(Script.GetVariable("VLCP", "$CmdS4").ToString());
			// For example, S4 = 1000 ms gives 11000 * 1.02 = 11220, plus 1000 = 12220, and
			// division gives 12 seconds. int.Parse throws if $CmdS4 is not an integer.
			CommandWaitTime = (int)((S4_CommandWait + 10000) * 1.02) + 1000;
			CommandWaitTime /= 1000;

			//Command 5 parameter, the CommandMode token
			S5_CommandToken = Script.GetVariable("VLCP", "$CmdS5").ToString();

			//This value is in seconds, and it never should be changed
			PermissionTime = 60;

			Comm = port;

			// bw may be null here. ReleaseComm, by contrast, uses bw whenever advanced logging is
			// on.
			if (bw != null)
				if (Mvm.Logger.ShowAdvancedLogging)
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Comm Open");
		}

		public void ReleaseComm(BackgroundWorker bw)
		{
			//Clear device list
			LocalDevice = null;
			// The device state is cleared even when no port is held.
			DeviceList.Clear();

			if (Comm == null) return;

			if (Comm.IsOpen)
				Comm.Close();

			Comm = null;

			if (Mvm.Logger.ShowAdvancedLogging)
				bw.ReportLog("VLCP", LogEntryStatus.Ok, "Comm Closed");
		}

		public void VlcpBegin(BackgroundWorker bw)
		{
			// Throws TimeoutException before the try if permission is not obtained, so nothing is
			// released in that case.
			WaitForPermission(bw);

			try
			{
				if (Comm is TcpIpCommandsManager)
				{
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Opening TCP/IP port");
					Comm.Open();
				}

				Comm.Flush();

				if (Mvm.Logger.ShowAdvancedLogging)
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Entering command mode...");

				bw.ReportLog("VLCP", LogEntryStatus.Ok, "Sending: '+++'");

				if (Comm is GenericUsbComm) Mvm.CustomUsbComm.AddVlcpAutoCR = false;
				// Stays quiet for S4_CommandWait plus 50 ms before the command-mode token is
				// written.
				Thread.Sleep(S4_CommandWait + 50);
				Comm.Write(S5_CommandToken);
			}
			catch (Exception e)
			{
				// On failure the permission taken above is handed back before rethrowing. A wait
				// that timed out took nothing, so it throws before this. On
				// success it stays held until VlcpEnd sets it, so every successful VlcpBegin must
				// be paired with VlcpEnd.
				VlcpPermission.Set();
				throw e;
			}
		}

		public void VlcpEnd(BackgroundWorker bw)
		{
			try
			{
				bw.ReportLog("VLCP", LogEntryStatus.Ok, "Sending: 'O'");
				// Runs the script's ExitCommandMode procedure. Its answer is read back from
				// $Result.
				VlcpCall(new[] { "ExitCommandMode" }, bw);
				ScriptArray answer = (ScriptArray)Script.GetVariable("VLCP", "$Result");
				bw.ReportLog("VLCP", LogEntryStatus.Ok, "Result from 'O': '{0}'", answer.ToStringWithOk());

				if (Mvm.Logger.ShowAdvancedLogging)
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Command mode exited.");

				if (Comm is TcpIpCommandsManager)
				{
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Closing TCP/IP port");
					Comm.Close();
				}
			}
			finally
			{
				// Releases the permission taken by VlcpBegin even when the exit call throws.
				VlcpPermission.Set();
			}
		}

		#endregion

		#region VLCP Methods

		public void SetBroadCastAddress(BackgroundWorker bw)
		{
			SetAddress(BroadcastAddress, bw);
		}

		/// <summary>
		/// Makes up to PermissionTime one-second waits on VlcpPermission. Cancellation also ends
		/// the loop, and since entryDone is then false it still throws TimeoutException. Progress
		/// is (i + 1) * 10, so after three failed waits it reports 30.
		/// </summary>
		public void WaitForPermission(BackgroundWorker bw, string moduleName = "vlcp")
		{
			int i;
			bool entryDone = false;

			//wait
			for (i = 0; i < PermissionTime; i++)
			{
				if (bw.CancellationPending)
					break;

				entryDone = VlcpPermission.WaitOne(1000);

				if (entryDone)
					break;

				bw.ReportLogProgress((i + 1) * 10, "VLCP", LogEntryStatus.Ok, "Waiting ({0} access)...", moduleName);
			}

			if (!entryDone)
				throw new System.TimeoutException("Vlcp is unavailable");
		}

		/// <summary>
		/// For callers that took permission with WaitForPermission directly instead of through
		/// VlcpBegin.
		/// </summary>
		public void ReleasePermission()
		{
			VlcpPermission.Set();
		}

		public void SetAddress(string address, BackgroundWorker bw)
		{
			bw.ReportLog("VLCP", LogEntryStatus.Ok, "Set device address to: {0}", address);

			// Permission is taken here and released in the finally, so the address write is a
			// whole session of its own.
			WaitForPermission(bw);

			try
			{
				if (Comm is TcpIpCommandsManager)
				{
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Opening TCP/IP port");
					Comm.Open();
				}

				Comm.Flush();

				if (Comm is GenericUsbComm) Mvm.CustomUsbComm.AddVlcpAutoCR = false;
				Thread.Sleep(S1_AddressWait + 50);
				// The address is framed by two copies of the break token: token T and address A
				// give "TAT".
				string command = S2_AddressToken + address + S2_AddressToken;
				bw.ReportLogProgress(0, "VLCP", LogEntryStatus.Ok, "Write: {0} ", command);
				Comm.Write(command);

				// A second guard delay follows the write, so the address is set off by
				// S1_AddressWait plus 50 ms on both sides.
				Thread.Sleep(S1_AddressWait + 50);

				bw.ReportLogProgress(0, "VLCP", LogEntryStatus.Ok, "Device {0} selected", address);

				if (Comm is TcpIpCommandsManager)
				{
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Closing TCP/IP port");
					Comm.Close();
				}
			}
			finally
			{
				VlcpPermission.Set();
			}
		}

		/// <summary>
		/// Call a VLCP Function
		/// </summary>
		/// <param name="function"></param>
		/// <param name="remote">Is this command for a remote device?</param>
		/// <param name="checkForIgnore">Check for the noResponses parameter of the featureList. If it is a noResponse feature and return value will be an empty string</param>
		/// <returns>string command result</returns>
		public string CallVlcpFunction(string function, bool remote, BackgroundWorker bw, bool checkForIgnore = false)
		{
			// Indexes the result dictionary by the one function name that was sent.
			return CallVlcpFunctions(new[] { function }, remote, bw, checkForIgnore)[function];
		}

		/// <summary>
		/// Writes straight to Comm, bypassing the script and VlcpCall, so there is no wait, no
		/// retry and no timeout.
		/// </summary>
		public void CallVlcpFunctionNoAnswer(string function, bool remote, BackgroundWorker bw)
		{
			//Flush before sending a new command
			Comm.Flush();

			if (this.IsBroadcastEnabled)
				remote = true;

			//Is the function remote?
			string cmd = remote
							? "!" + function
							: function;

			bw.ReportLog("VLCP", LogEntryStatus.Ok, "Sending {0} (not waiting for result)", cmd);

			//Send function
			this.Comm.Write(cmd);
		}

		/// <summary>
		/// The waitTime value, in milliseconds, reaches the script's SendCommandAndListen procedure
		/// through $WaitTime. The whole ScriptArray answer is returned.
		/// </summary>
		public ScriptArray CallVlcpFunctionAndListen(string function, bool remote, int waitTime, BackgroundWorker bw)
		{
			//Flush before sending a new command
			Comm.Flush();

			if (this.IsBroadcastEnabled)
				remote = true;

			//Is the function remote?
			string cmd = remote
							? "!" + function
							: function;

			bw.ReportLog("VLCP", LogEntryStatus.Ok, "Sending {0} (and waiting {1}ms)", cmd, waitTime);

			Script.SetVariable("VLCP", "$WaitTime", waitTime);
			Script.SetVariable("VLCP", "$Command", cmd);
			this.VlcpCall(new string[] { "SendCommandAndListen" }, bw);

			ScriptArray result = (ScriptArray)Script.GetVariable("VLCP", "$Result");

			bw.ReportLog("VLCP", LogEntryStatus.Ok, "Result from {0}: '{1}'", cmd, result.ToStringOutput(true));

			return result;
		}

		/// <summary>
		/// Call a list of VLCP Functions
		/// </summary>
		/// <param name="functions"></param>
		/// <param name="remote">Is these commands for a remote device?</param>
		/// <returns>string command result</returns>
		public Dictionary<string, string> CallVlcpFunctions(string[] functions, bool remote, BackgroundWorker bw, bool checkForIgnore = false, int delayBeforeExit = 0)
		{
			//Flush before sending a new command
			Comm.Flush();

			// Results are keyed by function name, so a name that repeats in the array is sent each
			// time but keeps only its last answer.
			Dictionary<string, string> results = new Dictionary<string, string>();

			foreach (string function in functions)
			{
				// Clears $Result before each command, so an answer left over from the previous
				// command is not read as this one's.
				Script.SetVariable("VLCP", "$Result", "");

				// Once broadcast sets remote, it stays set for the rest of the loop.
				if (this.IsBroadcastEnabled)
					remote = true;

				//Is the function remote?
				string cmd = remote
								? "!" + function
								: function;

				Script.SetVariable("VLCP", "$Command", cmd);

				if (checkForIgnore && IgnoreAnswer)
				{
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Sending {0} (not waiting for result)", cmd);
					VlcpCall(new[] { "SendCommandNoAnswer" }, bw);

					results[function] = "";
				}
				else
				{
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Sending {0}", cmd);
					VlcpCall(new[] { "SendCommand" }, bw);

					results[function] = ((ScriptArray)Script.GetVariable("VLCP", "$Result")).ToString();

					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Result from {0}: '{1}'", cmd, ((ScriptArray)Script.GetVariable("VLCP", "$Result")).ToStringWithOk());
				}
			}

			return results;
		}

		public ScriptArray CallVlcpFunctionWithArray(string function, bool remote, BackgroundWorker bw, bool checkForIgnore = false, int delayBeforeExit = 0)
		{
			return CallVlcpFunctionsWithArray(new[] { function }, remote, bw, checkForIgnore, delayBeforeExit)[function];
		}

		/// <summary>
		/// The same as CallVlcpFunctions, but it keeps the raw ScriptArray and stores null, not "",
		/// for ignored answers.
		/// </summary>
		public Dictionary<string, ScriptArray> CallVlcpFunctionsWithArray(string[] functions, bool remote, BackgroundWorker bw, bool checkForIgnore = false, int delayBeforeExit = 0)
		{
			//Flush before sending a new command
			Comm.Flush();

			Dictionary<string, ScriptArray> results = new Dictionary<string, ScriptArray>();

			foreach (string function in functions)
			{
				Script.SetVariable("VLCP", "$Result", "");

				if (this.IsBroadcastEnabled)
					remote = true;

				//Is the function remote?
				string cmd = remote
								? "!" + function
								: function;

				Script.SetVariable("VLCP", "$Command", cmd);

				if (checkForIgnore && IgnoreAnswer)
				{
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Sending {0} (not waiting for result)", cmd);
					VlcpCall(new[] { "SendCommandNoAnswer" }, bw);

					results[function] = null;
				}
				else
				{
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Sending {0}", cmd);
					VlcpCall(new[] { "SendCommand" }, bw);

					results[function] = (ScriptArray)Script.GetVariable("VLCP", "$Result");

					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Result from {0}: '{1}'", cmd, results[function].ToStringWithOk());
				}
			}

			return results;
		}

		/// <summary>
		/// Execute a script file
		/// </summary>
		/// <param name="command"></param>
		/// <param name="worker"></param>
		public void VlcpCall(string command, BackgroundWorker worker)
		{
			VlcpCall(new[] { command }, worker);
		}

		/// <summary>
		/// Execute a script file
		/// </summary>
		/// <param name="commands"></param>
		/// <param name="worker"></param>
		public void VlcpCall(string[] commands, BackgroundWorker worker)
		{
			// Each attempt makes a new AutoResetEvent that the script's completion callback sets,
			// then waits on it in one-second slices up to CommandWaitTime. A failed attempt is
			// retried after 500 ms, and the last failure is rethrown. If cancellation ends the
			// wait while attempts remain, the next loop pass sees CancellationPending and returns
			// without throwing.
			int tentatives = 0;
			while (tentatives < maxTentatives)
			{
				if (worker.CancellationPending)
					break;

				if (tentatives > 0)
				{
					Thread.Sleep(500);
				}

				tentatives++;

				AutoResetEvent ARE = new AutoResetEvent(false);

				try
				{
					bool timeOut = false;

					Script.Call("VLCP", commands, (s, sni) =>
					{
						//completed?
						EScriptStatus status = sni.Status;

						// The callback also fires for other statuses; only completion may release
						// the wait.
						if (status != EScriptStatus.ScriptCompleted)
							return;

						try
						{
							//is a serial read command?
							if (sni.CurrentObject is ScriptFunction)
							{
								// search for a function with a read Command in it
								ScriptFunction fct = sni.CurrentObject as ScriptFunction;
								// Only the first read command in the completed function is looked
								// at. Its TimeOut flag marks a read that ended without data.
								SerialReadCommand srCommand = (SerialReadCommand)fct.Commands.FirstOrDefault(item => item is SerialReadCommand);

								if (srCommand != null)
								{
									// The flag counts only when the command expected an input end
									// token.
									if (srCommand.InputEndToken != null && srCommand.InputEndToken.Count() > 0)
										timeOut = srCommand.TimeOut;
								}
								else
								{
									//search for function with regular communications
									SerialCommand scCommand = (SerialCommand)fct.Commands.FirstOrDefault(item => item is SerialCommand);

									if (scCommand != null)
									{
										if (scCommand.InputEndToken != null && scCommand.InputEndToken.Count() > 0)
											timeOut = scCommand.TimeOut;
									}
								}
							}
						}
						finally
						{
							// Set in finally, so the waiting loop is released even if inspecting
							// the function throws.
							ARE.Set();
						}
					});

					int i = 0;
					bool entryDone1 = false;
					// With CommandWaitTime = 12, this makes at most 12 waits of one second each.
					for (i = 0; i < CommandWaitTime; i++)
					{
						entryDone1 = ARE.WaitOne(1000);

						if (entryDone1)
							break;

						worker.ReportLogProgress((i + 1) * 10, "VLCP", LogEntryStatus.Ok, "Waiting (VLCP Command)...");

						//has been cancelled ?
						if (worker.CancellationPending)
							break;
					}

					// The flag written in the callback is checked only after the event has been
					// set, or the wait has ended without it.
					if (!entryDone1 || timeOut)
					{
						throw new TimeoutException("Timeout error: (no data returned)");
					}
				}
				catch (Exception ee)
				{
					//max attempts done?
					if (tentatives >= maxTentatives)
					{
						throw ee;
					}

					worker.ReportLog("VLCP", LogEntryStatus.Warning, "Retrying...");

					continue;
				}

				// Success ends the attempt loop.
				break;
			}
		}

		#endregion

		#region Helper Methods

		public void CreateDeviceList(BackgroundWorker bw)
		{
			// Always sent as remote ("!I22"), listening for 5000 ms. Each array element is taken
			// as one device id.
			ScriptArray listI22 = CallVlcpFunctionAndListen("I22", true, waitTime: 5000, bw: bw);

			foreach (string dev in listI22.ArrayElements)
			{
				//make sure the returned id is not corrupted
				if (dev.Count() != 16)
				{
					bw.ReportLog("VLCP", LogEntryStatus.Warning, "Skipping invalid serial: '{0}'", dev);
					continue;
				}

				VlcpDevice existing = DeviceList.Find(item => item.DeviceUserAddress == dev);

				if (existing == null)
				{
					VlcpDevice added = VlcpDevice.CreateLazyDevice(this, dev);
					DeviceList.Add(added);
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Device Added: {0}", added.DeviceUserAddress);
				}
				else
				{
					bw.ReportLog("VLCP", LogEntryStatus.Ok, "Device already present (skipping): {0}", existing.DeviceUserAddress);
				}
			}
		}

		/// <summary>
		/// Queries I0 and then I2 while holding the DeviceList lock, including while a message box
		/// waits for the user. If either reply cannot be parsed, answering No removes the entry and
		/// returns null, and Yes returns the old entry unchanged. On success a new device is built.
		/// A remote device replaces its entry in the list and a local one becomes LocalDevice.
		/// </summary>
		public VlcpDevice UpdateDevice(VlcpDevice device, BackgroundWorker bw)
		{
			VlcpDevice returndev = device;

			lock (DeviceList)
			{
				VlcpDevice retrieveFromList = device;
				if (device.Remote)
				{
					// A remote device is matched by DeviceUserAddress. Having no match throws
					// InvalidOperationException before any command is sent.
					retrieveFromList = DeviceList.FirstOrDefault(item => item.DeviceUserAddress == device.DeviceUserAddress);
				}

				if (retrieveFromList == null)
					throw new InvalidOperationException("Updating invalid device");

				ScriptArray resultI0 = CallVlcpFunctionWithArray("I0", device.Remote, bw: bw);
				string I0 = "";
				// ParseResult returns true on success, so the ternary inverts it into an error
				// flag. Any exception while reading element 0 counts as an error.
				bool Ioerror = ParseResult( bw, "I0", ()=>{ I0 = resultI0.GetArrayElement<string>(0, ""); } ) ? false : true;
				if (Ioerror)
				{
					MessageBoxResult result = MessageBox.Show(@"MagUI is unable to communicate with this device. Do you want to keep it on the list?", "MagUI", MessageBoxButton.YesNo);
					if (result == MessageBoxResult.No)
					{
						// For a local device the entry is the device passed in, which is not
						// normally in the list. This Remove then finds nothing, yet null is still
						// returned.
						DeviceList.Remove(retrieveFromList);
						return null;
					}
					else
						return retrieveFromList;
				}

				ScriptArray resultI2 = CallVlcpFunctionWithArray("I2", device.Remote, bw: bw);

				string I2_Phys = "";
				string I2_Id = "";
				// Element 0 of the I2 answer becomes the serial and element 1 becomes the alias.
				bool I2error = !ParseResult(bw, "I2", () => { I2_Phys = resultI2.GetArrayElement<string>(0, ""); I2_Id = resultI2.GetArrayElement<string>(1, ""); });
				if (I2error)
				{
					MessageBoxResult result = MessageBox.Show(@"MagUI is unable to communicate with this device. Do you want to keep it on the list?", "MagUI", MessageBoxButton.YesNo);
					if (result == MessageBoxResult.No)
					{
						DeviceList.Remove(retrieveFromList);
						return null;
					}
					else
						return retrieveFromList;
				}

				returndev = VlcpDevice.CreateDevice(this, device.Remote, I0, deviceSerial: I2_Phys, deviceAlias: I2_Id, bw: bw);

				if (device.Remote)
				{
					// Removing and then adding moves the updated device to the end of the list.
					DeviceList.Remove(retrieveFromList);
					DeviceList.Add(returndev);
				}
				else
				{
					LocalDevice = returndev;
				}
			}

			return returndev;
		}
		#endregion

		/// <summary>
		/// Sends the command once, and once more if the answer lacks OK or carries ER. A failure is
		/// only logged. Exceptions are caught and logged as well, so nothing is thrown or returned
		/// to the caller.
		/// </summary>
		public void SafeCallVlcpFunction(string featureName, string commands, bool remote, BackgroundWorker bw)
		{
			try
			{
				ScriptArray resultI0 = this.Vlcp.CallVlcpFunctionWithArray(commands, remote, bw: bw);
				if (!resultI0.HasOK || resultI0.HasER)
				{
					bw.ReportLog("VLCP", LogEntryStatus.Warning, "ER> received. Trying again feature '{0}'...", featureName);

					resultI0 = this.Vlcp.CallVlcpFunctionWithArray(commands, remote, bw: bw);

					if (resultI0.HasER)
					{
						bw.ReportLog("VLCP", LogEntryStatus.Warning, "Feature {0} not supported.", featureName);
						return;
					}
					else if (!resultI0.HasOK)
					{
						bw.ReportLog("VLCP", LogEntryStatus.Warning, "Feature {0} not supported or attempting to communicated with an invalid device ID.", featureName);
						return;
					}
				}
			}
			catch (Exception ex)
			{
				bw.ReportLog("VLCP", LogEntryStatus.Warning, "Feature {0} not supported or attempting to communicated with an invalid device ID.", featureName);

				if (Mvm.Logger.ShowAdvancedLogging)
				bw.ReportLog("VLCP", LogEntryStatus.Error, ex.Message);
			}
		}

		/// <summary>
		/// Returns true only if the parsing action runs without throwing. Any exception is logged
		/// and turned into false.
		/// </summary>
		public bool ParseResult(BackgroundWorker bw, string featureName, Action parsingTentative)
		{
			bool toRet = false;
			try
			{
				parsingTentative.Invoke();
				toRet = true;
			}
			catch (Exception ex)
			{
				bw.ReportLog("VLCP", LogEntryStatus.Warning, "Feature {0} not supported or attempting to communicated with an invalid device ID.", featureName);
				if (Mvm.Logger.ShowAdvancedLogging)
				bw.ReportLog("VLCP", LogEntryStatus.Error, ex.Message);
			}


			return toRet;
		}
	}
}
