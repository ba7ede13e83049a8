/*
 * Installs firmware onto a connected product from a background worker, picking the path by file
 * extension: VGA module files, scaler files (.scaler packages are unpacked first, .jam/.jbc are
 * used as is), .mfp multi-file packages, and everything else by product family and firmware
 * version. Update must run first, because it stores the worker, its event arguments and the quiet
 * flag that every helper reads for progress, cancellation and results. An .mfp is extracted next
 * to itself, and each file listed by the view model's FirmwarePackage is routed back through the
 * same per-type installers, with the product redetected after each one. A one-shot timer armed
 * with an expected duration posts a warning if an install runs long, and Update disarms it on
 * exit. FirmwarePackage parses a package's ReadMe into its file list and minimum program version.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Ionic.Zip;
using ObvaVo.Actions;
using ObvaVo.SydaLix.ViewModel;
using ObvaVo.Properties;
using ObvaVo.Switch;
using ObvaVo.UI;
using System.Linq;

namespace ObvaVo
{
	public class FirmwareUpdater
	{
		#region Fields

		/// <summary>
		/// IsIoCardInstalled treats a card as present only when the word it reads back from the
		/// card equals this value.
		/// </summary>
		private const uint IoCardFootPrint = 0x80AA5501;
		/// <summary>
		/// Created disarmed in the constructor. InstallFirmware arms it for one shot with ETA
		/// milliseconds, and the finally block in Update disarms it again.
		/// </summary>
		private Timer durationTimer;
		#endregion Fields 

		#region Constructors

		public FirmwareUpdater(ValvalinViewModel mvm)
		{
			Mvm = mvm;
			durationTimer = new Timer(TimeOutCallback, this, Timeout.Infinite, Timeout.Infinite);
		}

		#endregion Constructors 

		#region Properties

		private ValvalinViewModel Mvm { get; set; }

		/// <summary>
		/// Worker, Args and Quiet are set only by Update and are read by every install helper and
		/// by Cancel, so none of these may run before Update.
		/// </summary>
		private BackgroundWorker Worker { get; set; }

		private DoWorkEventArgs Args { get; set; }

		private bool Quiet { get; set; }

		/// <summary>
		/// Expected duration in milliseconds of the install in progress; -1 means no estimate, and
		/// TimeOutCallback then stays silent.
		/// </summary>
		private int ETA = -1;
		#endregion Properties 

		#region Methods

		/// <summary>
		/// Forwards the scaler view model's Percentage to the worker as progress while
		/// InstallScalerFirmware has this handler attached.
		/// </summary>
		private void ListenToScaler(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == "Percentage")
			{
				Worker.ReportProgress(Mvm.CurrentProduct.ScalerViewModel.Percentage);
			}
		}

		/// <summary>
		/// Unpacks a .scaler archive through FirmwareFile and copies the extracted firmware into
		/// Resources\Firmware\Install under the application path, replacing any earlier copy, so
		/// the scaler install reads from that folder.
		/// </summary>
		private string GetSafeScalerFirmwareFromScalerZip(string scalerZip)
		{
			var fw = new FirmwareFile(scalerZip);
			var folder = Constants.ApplicationPath + "Resources\\Firmware\\Install\\";
			if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
			var filePath = folder + FileEx.GetFileName(fw.ExtractedScalerFirmwarePath);

			File.Copy(fw.ExtractedScalerFirmwarePath, filePath, overwrite:true);
			return filePath;
		}


		/// <summary>
		/// Runs on the worker thread. The .mfp and generic paths store their outcome in
		/// Args.Result; the VGA and scaler branches leave it untouched.
		/// </summary>
		public void Update(LandeNex product, EDestination destination, string fileName, int selectedIoCard, bool quiet, BackgroundWorker worker, DoWorkEventArgs args)
		{
			Worker = worker;
			Args = args;
			Quiet = quiet;
			
			// A cancellation raised by a script action, or an OperationCanceledException, is
			// absorbed and marked on Args.Cancel. Any other exception gets a failure text in
			// Args.Result and is rethrown to the worker.
			try
			{
				if (fileName.EndsWith(Settings.Default.CreateBin_VgaExtension, StringComparison.InvariantCultureIgnoreCase))
				{
					InstallVgaFirmware(product, fileName, worker);
				}
				else if (fileName.EndsWith(".scaler", StringComparison.InvariantCultureIgnoreCase))
				{
					// Returns at once; the finally block still disarms the timer.
					InstallScalerFirmware(GetSafeScalerFirmwareFromScalerZip(fileName));
					return;
				}
				else if (fileName.EndsWith(".jam", StringComparison.InvariantCultureIgnoreCase) ||
					fileName.EndsWith(".jbc", StringComparison.InvariantCultureIgnoreCase))
				{
					InstallScalerFirmware(fileName);
				}
				else if (fileName.EndsWith(".mfp", StringComparison.InvariantCultureIgnoreCase))
				{
					Args.Result = InstallMfp(product, destination, fileName, selectedIoCard);
				}
				else
				{
					Args.Result = InstallFirmware(product, destination, fileName, selectedIoCard);
				}
			}
			catch (ScriptActionException ex)
			{
				Args.Cancel = ex.OperationCancelled;
				if (!Args.Cancel)
				{
					Args.Result = string.Format("Firmware update failed:{0}{1}{0}See Log file for more details.", Environment.NewLine, ex.Message);
					throw;
				}
			}
			catch (OperationCanceledException ex)
			{
				Args.Cancel = true;
				Args.Result = string.Format("Firmware update failed:{0}{1}{0}See Log file for more details.", Environment.NewLine, ex.Message);
			}
			catch (Exception ex)
			{
				Args.Result = string.Format("Firmware update failed:{0}{1}{0}See Log file for more details.", Environment.NewLine, ex.Message);
				throw;
			}
			finally
			{
				// Runs on every exit path, including the early return and rethrows, so a finished
				// or failed install never triggers the long-duration warning later.
				durationTimer.Change(Timeout.Infinite, Timeout.Infinite);
			}
		}

		/// <summary>
		/// Starts the scaler update through the view model's command and polls IsIdle every 100 ms
		/// until it finishes. Returns true when the user cancelled.
		/// </summary>
		private bool InstallScalerFirmware(string fileName)
		{
			Mvm.CurrentProduct.ScalerViewModel.PropertyChanged += ListenToScaler;

			Worker.ReportProgress(0, "Updating Scaler Video Module...");
			Mvm.CurrentProduct.ScalerViewModel.UpdateScalerFirmware.Execute(fileName);

			bool isCancelled = false;
			while (!Mvm.CurrentProduct.ScalerViewModel.IsIdle)
			{
				Thread.Sleep(100);
				// While a cancellation is pending, the cancel command is issued again on every
				// poll until the scaler reports idle.
				if (Worker.CancellationPending)
				{
					Mvm.CurrentProduct.ScalerViewModel.CancelScalerFirmware.Execute(null);
					isCancelled = true;
				}
			}

			if (isCancelled)
			{
				Worker.ReportProgress(0, "Scaler update cancelled.");
			}
			else
			{
				Worker.ReportProgress(0, "Updating Scaler Video Done.");
			}

			// Detaches the progress forwarder, so a later scaler install does not report through a
			// stale subscription.
			Mvm.CurrentProduct.ScalerViewModel.PropertyChanged -= ListenToScaler;

			return isCancelled;
		}


		/// <summary>
		/// Resets the FPGA, then hands the VGA module the file, its version and the driver and
		/// flash paths that FirmwareFile extracted. Returns false if the file is missing or any
		/// step throws, and true otherwise, including after a cancellation.
		/// </summary>
		private bool InstallVgaFirmware(LandeNex product, string fileName, BackgroundWorker worker)
		{
			Actor actor;
			ActionCommandResetFPGA reset;

			if (!File.Exists(fileName))
			{
				return false;
			}

			try
			{
				actor = new Actor(product);
				reset = new ActionCommandResetFPGA(Mvm, actor, EDestination.Local, 0, worker, false);
				reset.Run();
				// Carries on with the product object the reset action ends up holding, not the one
				// passed in.
				product = actor.Product;

				Extensions.ReportLog(worker, "FirmwareUpdate", LogEntryStatus.Ok, "Updating VGA module...");
				product.VgaModule.SelectedVMFFile = fileName;

				var fw = new FirmwareFile(fileName);
				product.VgaModule.SelectedVmfFileVersion = fw.FirmwareVersion.ToString();
				product.VgaModule.DriverPath = fw.ExtractedVgaDriverPath;
				product.VgaModule.FlashFilePath = fw.ExtractedVgaFirmwarePath;

				product.VgaModule.UpdateFirmware(worker);
				if (worker.CancellationPending)
				{
					worker.ReportProgress(100, "VGA module firmware update cancelled");
				}
			}
			catch (Exception ex)
			{
				Mvm.Logger.Log = new LogEntry("FirmwareUpdate", LogEntryStatus.Error, ex.Message);
				return false;
			}

			finally
			{
				// Runs after both success and the caught failure, but not after the missing-file
				// return, which comes before the try block.
				var log = "";
				product.VgaModule.SetUsbWait(100, out log);
				if (Mvm.Logger.ShowAdvancedLogging)
					worker.ReportProgress(100, log);
			}

			return true;
		}

		/// <summary>
		/// Only requests cancellation; each install loop checks CancellationPending and stops at
		/// its next check.
		/// </summary>
		public void Cancel()
		{
			Worker.CancelAsync();
		}

		/// <summary>
		/// Timer callback, fired once ETA milliseconds after arming. For example, ETA 900000 gives
		/// 900000 / 60000 = 15 in the warning text.
		/// </summary>
		private void TimeOutCallback(object data)
		{
			if (ETA != -1)
				Worker.ReportProgress(0, Environment.NewLine + "Warning, this firmware update should take less than " + (((FirmwareUpdater)data).ETA / 60000) + " minutes. Please check your setup." + Environment.NewLine);
		}

		/// <summary>
		/// Returns null without installing when the view model holds no package or the package
		/// needs a newer program. The file list comes from that view-model package, not from the
		/// ReadMe inside the zip.
		/// </summary>
		private object InstallMfp(LandeNex product, EDestination destination, string fileName, int selectedIoCard)
		{
			if (product.Mvm.FirmwarePackage == null)
				return null;
			if (!Mvm.FirmwarePackage.IsCompatibleWithMagUI(Mvm.SydaLixVersion))
			{
				if (Quiet)
				{
					Worker.ReportProgress(0, string.Format("This MFP must be used with MagUI version '{0}' (current version is {1})", product.Mvm.FirmwarePackage.MagUIVersion, Mvm.SydaLixVersion));
				}
				else
				{
					MessageBox.Show(string.Format("This MFP must be used with MagUI version '{0}' (current version is {1})", product.Mvm.FirmwarePackage.MagUIVersion, Mvm.SydaLixVersion), "MagUI");
				}
				return null;
			}

			string mfpBasePath;
			using (var zip = new ZipFile(fileName))
			{
				// The extraction folder is the lower-cased path with ".mfp" replaced by a
				// separator, e.g. C:\Pkg\Fw.MFP becomes c:\pkg\fw\.
				mfpBasePath = fileName.ToLower().Replace(".mfp", "\\");
				var extractRoot = Path.GetFullPath(mfpBasePath);
				if (!extractRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
					extractRoot += Path.DirectorySeparatorChar;
				// Every entry is checked before any is extracted. An entry whose resolved path
				// falls outside the extraction folder, for example one going up through "..",
				// aborts the whole package with nothing written.
				foreach (var entry in zip.Entries)
				{
					var entryPath = Path.GetFullPath(Path.Combine(extractRoot, entry.FileName));
					if (!entryPath.StartsWith(extractRoot, StringComparison.OrdinalIgnoreCase))
						throw new InvalidDataException(string.Format("Invalid entry '{0}' in firmware package.", entry.FileName));
				}
				foreach (var entry in zip.Entries)
				{
					entry.Extract(mfpBasePath, ExtractExistingFileAction.OverwriteSilently);
				}
				// A deferred query: Count and the foreach below each evaluate it again, and
				// because it captures product, items reached after a redetection are filtered
				// against the refreshed product.
				var firmwareFilesToInstall = product.Mvm.FirmwarePackage.Files.Where(item => item.IsCompatibleWith(product, EDestination.Local));

				// Le numéro de version Firmware qui va être installé sur le backplane s'il est présent dans le MFP
				var backPlaneVersion = (Version)null;
				// Le numéro de version Firmware qui va être installé sur le micro-controller s'il est présent dans le MFP
				var microVersion = (Version)null;
				// Le numéro de version Firmware qui va être installé sur les cards IoCard s'il est présent dans le MFP
				var ioCardsVersion = (Version)null;
				// Collects the backplane, micro and I/O versions the package brings, for the
				// ordering checks and messages in the install loop. A later file of the same type
				// overwrites an earlier one.
				if (product.IsSwitchMain)
				{
					foreach (var firmwareFile in firmwareFilesToInstall)
					{
						switch (firmwareFile.FirmwareType)
						{
							case EFirmwareType.VGMATRIX:
								backPlaneVersion = firmwareFile.FirmwareVersion;
								break;
							case EFirmwareType.VGMATRIX_MICRO:
								microVersion = firmwareFile.FirmwareVersion;
								break;
							case EFirmwareType.VGMATRIXIO:
								ioCardsVersion = firmwareFile.FirmwareVersion;
								break;
							case EFirmwareType.VGMATRIXGOL:
								break;
						}
					}
				}

				// Le numéro de version de Firmware Core Module qui va être installé s'il est présent dans le MFP
				var mfpCoreModuleVersion = (Version)null;
				// Le numéro de version de Firmware VGA Module qui va être installé s'il est présent dans le MFP
				var mfpVgaModuleVersion = (Version)null;
				// For a Titan with a VGA TX video module, records the core and VGA module versions
				// the package brings, so VGA module firmware can be held back until the matching
				// core version is present.
				if (product.IsTitanFamily && product.IsVideoModuleVgaTx)
				{
					foreach (var firmwareFile in firmwareFilesToInstall)
					{
						switch (firmwareFile.FirmwareType)
						{
							case EFirmwareType.VGA:
								mfpVgaModuleVersion = firmwareFile.FirmwareVersion;
								break;
							case EFirmwareType.VGTX:
							case EFirmwareType.VGTX4X:
								mfpCoreModuleVersion = firmwareFile.FirmwareVersion;
								break;
						}
					}
				}

				#region Doing the install...
				// Progress is the 1-based file index over the total; for example, the 2nd of 3
				// files reports 2 * 100 / 3 = 66.
				var progress = 0;
				var total = firmwareFilesToInstall.Count();
				var listOfInstallResult = new List<object>();
				foreach (var firmwareFile in firmwareFilesToInstall)
				{
					progress++;
					if (!firmwareFile.InstallFile)
					{
						Worker.ReportProgress(progress * 100 / total, string.Format("{0}/{1} Skipping '{2}'", progress, total, firmwareFile.FileName));
						continue;
					}
					if (!firmwareFile.IsCompatibleWith(product, product.CurrentDestination))
					{
						Worker.ReportProgress(progress * 100 / total, string.Format("{0}/{1} Skipping (incompatible destination) '{2}'", progress, total, firmwareFile.FileName));
						continue;
					}
					// Any refusal below aborts the whole package and returns null, discarding the
					// results gathered so far.
					var allow = true;
					if (product.IsSwitchMain)
					{
						if (product.CurrentDestination == EDestination.AllFiber ||
							product.CurrentDestination == EDestination.AllFiberRuby ||
							product.CurrentDestination == EDestination.AllFiberTitan)
						{
							allow = false;
							Worker.ReportProgress(progress * 100 / total, "Switch firmwares can't be installed remotely.");
						}
						else
						{
							switch (firmwareFile.FirmwareType)
							{
								case EFirmwareType.VGMATRIXIO:
									// I/O card firmware goes through the same backplane check as
									// the micro-controller: the product must already run the
									// package's backplane major.minor.build.
									if (!(allow = CanInstallMicro(product, backPlaneVersion)))
									{
										Worker.ReportProgress(progress * 100 / total, string.Format("Micro version {0} must be installed before installing I/O cards version {1}.",
											microVersion,
											ioCardsVersion));
									}
									break;
								case EFirmwareType.VGMATRIX_MICRO:
									if (!(allow = CanInstallMicro(product, backPlaneVersion)))
									{
										Worker.ReportProgress(progress * 100 / total, string.Format("Backplane version {0} must be installed before installing micro-controller version {1}.",
											backPlaneVersion,
											microVersion));
									}
									break;
							}
						}
					}
					else if (product.IsTitanFamily && product.IsVideoModuleVgaTx)
					{
						switch (firmwareFile.FirmwareType)
						{
							case EFirmwareType.VGA:
								if (!(allow = CanInstallVgaModule(product, mfpCoreModuleVersion)))
								{
									Worker.ReportProgress(progress * 100 / total, string.Format("VG-TX core module firmware version {0} must be installed before installing VGA module firmware version {1}.",
										mfpCoreModuleVersion,
										mfpVgaModuleVersion));
								}
								break;
						}
					}
					if (!allow)
					{
						Worker.ReportProgress(progress * 100 / total, "Installation aborted");
						return null;
					}
					Worker.ReportProgress(progress * 100 / total, string.Format("{0}/{1} Installing '{2}'", progress, total, firmwareFile.FileName));
					// Scaler, VGA and .jam/.jbc files can only be installed locally; for the fiber
					// destinations they are reported and skipped.
					if (firmwareFile.FileName.EndsWith(".scaler", StringComparison.InvariantCultureIgnoreCase))
					{
						if (product.CurrentDestination == EDestination.AllFiber || product.CurrentDestination == EDestination.AllFiberRuby || product.CurrentDestination == EDestination.AllFiberTitan)
						{
							Worker.ReportProgress(progress * 100 / total, "Scaler firmware can't be installed remotely.");
						}
						else
						{
							listOfInstallResult.Add(InstallScalerFirmware(GetSafeScalerFirmwareFromScalerZip(mfpBasePath + firmwareFile.FileName)));
						}
					}
					else if (firmwareFile.FileName.EndsWith(Settings.Default.CreateBin_VgaExtension, StringComparison.InvariantCultureIgnoreCase))
					{
						if (product.CurrentDestination == EDestination.AllFiber || product.CurrentDestination == EDestination.AllFiberRuby || product.CurrentDestination == EDestination.AllFiberTitan)
						{
							Worker.ReportProgress(progress * 100 / total, "VGA firmware can't be installed remotely.");
						}
						else
						{
							listOfInstallResult.Add(InstallVgaFirmware(product, mfpBasePath + firmwareFile.FileName, Worker));
						}
					}
					else if (firmwareFile.FileName.EndsWith(".jbc", StringComparison.InvariantCultureIgnoreCase) ||
						firmwareFile.FileName.EndsWith(".jam", StringComparison.InvariantCultureIgnoreCase))
					{
						if (product.CurrentDestination == EDestination.AllFiber || product.CurrentDestination == EDestination.AllFiberRuby || product.CurrentDestination == EDestination.AllFiberTitan)
						{
							Worker.ReportProgress(progress * 100 / total, "Scaler firmware can't be installed remotely.");
						}
						else
						{
							listOfInstallResult.Add(InstallScalerFirmware(mfpBasePath + firmwareFile.FileName));
						}
					}
					else
					{
						listOfInstallResult.Add(InstallFirmware(product, destination, mfpBasePath + firmwareFile.FileName, selectedIoCard));
					}
					Worker.ReportProgress(progress * 100 / total, "Firmware update successful.");
					// Waits two seconds, then polls every two seconds with a product refresh until
					// a product with the same UniqueID reappears. In quiet mode the first miss
					// ends the wait, since result stays Cancel.
					System.Threading.Thread.Sleep(2000);
					var found = false;
					while (!found)
					{
						System.Threading.Thread.Sleep(2000);
						Mvm.RefreshProducts(Worker, product);
						var products = Mvm.Products;
						var foundProduct = products.FirstOrDefault(p => product.UniqueID == p.UniqueID);
						if (foundProduct == null)
						{
							var result = MessageBoxResult.Cancel;
							if (!Quiet)
							{
								result = MessageBox.Show(
									string.Format(
										"Product is not found. Check usb cable. Sometimes MS Windows needs up to 1 minute to install USB devices. Press OK to restart detection or CANCEL to abort installation"),
									"MagUI", MessageBoxButton.OKCancel);
							}
							if (result == MessageBoxResult.Cancel)
							{
								break;
							}
							System.Threading.Thread.Sleep(2000);
						}
						else
						{
							// Later files are installed against the redetected product object.
							product = foundProduct;
							found = true;
						}
					}
					// A product that did not come back stops the remaining files, but the switch
					// reset and result assignment below still run.
					if (!found)
					{
						Worker.ReportProgress(progress*100/total, $"Unable to find product after installation. Aborting remaining firmware updates (if any).");
						break;
					}
				}
				#endregion

				#region Install backplane version (includes IOCards)...
				// A switch main gets one FPGA reset after all its files, and the product is
				// replaced by the reset action's object.
				if (product.IsSwitchMain)
				{
					Worker.ReportProgress(100, "Resetting switch...");
					var resetFPGAAction = new ActionCommandResetFPGA(Mvm, new Actor(product), EDestination.Local, 0, Worker, false);
					resetFPGAAction.Run();
					product = resetFPGAAction.Actor.Product;
					Worker.ReportProgress(100, "Switch reset");
				}
				Args.Result = listOfInstallResult;
				#endregion
			}
			// Holds the list of per-file results, each of which is a bool or an install result
			// object depending on the installer used.
			return Args.Result;
		}

		private bool CanInstallMicro(LandeNex product, Version mfpBackPlaneVersion)
		{
			if (mfpBackPlaneVersion == null)
				return true;
			return product.FirmwareVersion.Major == mfpBackPlaneVersion.Major &&
				product.FirmwareVersion.Minor == mfpBackPlaneVersion.Minor &&
				product.FirmwareVersion.Build == mfpBackPlaneVersion.Build;
		}

		/// <summary>
		/// Same rule as CanInstallMicro, applied to the core module version the package brings.
		/// </summary>
		private bool CanInstallVgaModule(LandeNex product, Version mfpCoreModuleVersion)
		{
			if (mfpCoreModuleVersion == null)
				return true;
			return product.FirmwareVersion.Major == mfpCoreModuleVersion.Major &&
				product.FirmwareVersion.Minor == mfpCoreModuleVersion.Minor &&
				product.FirmwareVersion.Build == mfpCoreModuleVersion.Build;
		}


		/// <summary>
		/// Arms the duration timer before long installs and returns the installer's result. Returns
		/// null when nothing is done, such as a skipped micro or a switch .spi/.gol whose major
		/// version is neither 3 nor 4.
		/// </summary>
		private object InstallFirmware(LandeNex product, EDestination destination, string fileName, int selectedIoCard)
		{
			var firmware = new FirmwareFile(fileName);

			if (product.IsSwitchFamily)
			{
				if (fileName.Contains(".mcf", StringComparison.InvariantCultureIgnoreCase))
				{
					var needFlashing = true;
					try
					{
						var readMicroController = new SwitchMicroControllerVersionCommand(product);
						readMicroController.Compile();
						readMicroController.Execute();
						// Flashes only when the file's version differs from what the
						// micro-controller reports. A failed read counts as no flashing needed.
						needFlashing = firmware.FirmwareVersion != readMicroController.MicroVersion;
					}
					catch (Exception)
					{ needFlashing = false; }
					if (needFlashing)
					{
						ETA = 900000;
						durationTimer.Change(ETA, Timeout.Infinite);
						InstallSwitchMicroController(product, fileName);
					}
					else
						Worker.ReportProgress(0, "Micro-Controller already installed (skipping)");
				}
				else if (fileName.Contains(".spi", StringComparison.InvariantCultureIgnoreCase) ||
					fileName.Contains(".gol", StringComparison.InvariantCultureIgnoreCase))
				{
					// Major version 4 means I/O card firmware and major 3 means switch main
					// firmware. The I/O card path runs with no duration warning.
					if (firmware.FirmwareVersion.Major == 4)
					{
						durationTimer.Change(Timeout.Infinite, Timeout.Infinite);
						return InstallIoCardsFirmware(product, destination, fileName, selectedIoCard);
					}
					else if (firmware.FirmwareVersion.Major == 3)
					{
						ETA = 600000;
						durationTimer.Change(ETA, Timeout.Infinite);
						return InstallSwitchMainFirmware(product, destination, fileName);
					}
				}
			}
			else
			{
				ETA = 600000;
				durationTimer.Change(ETA, Timeout.Infinite);
				return InstallVoyagerFirmware(product, destination, fileName);
			}
			return null;
		}

		private object InstallVoyagerFirmware(LandeNex product, EDestination destination, string fileName)
		{
			// Voyager install over the given destination. Its arguments differ from the switch
			// main call only in the sixth, which is true here.
			var programFpga = new ActionInstallFirmware(product, fileName, destination, -1, -1, true, true, true, true, true, Worker);
			Worker.ReportProgress(0, "Installing VGTX/VGRX firmware");
			programFpga.Run();
			return programFpga;
		}

		private object InstallSwitchMainFirmware(LandeNex product, EDestination destination, string fileName)
		{
			var log = "";
			// The switch FPGA is set back to zero before programming, and the log from that step
			// is reported first.
			SwitchFpga.ResetToZero(product, ref log);
			Extensions.ReportLog(Worker, "FirmwareUpdate", LogEntryStatus.Ok, log);
			var programFpga = new ActionInstallFirmware(product, fileName, destination, -1, -1, true, false, true, true, true, Worker);
			Worker.ReportProgress(0, "Installing normal switch firmware");
			programFpga.Run();
			return programFpga;
		}


		/// <summary>
		/// Card id 0 installs on every card slot of the detected model, and any other id on that
		/// one card. A model not listed leaves nbCard at 0, so the all-cards path returns an empty
		/// list.
		/// </summary>
		private object InstallIoCardsFirmware(LandeNex product, EDestination destination, string fileName, int selectedIoCard)
		{
			var copyEeprom = false;
			// The unplug warning appears only for product firmware builds up to 8, and never in
			// quiet mode.
			if (product.FirmwareVersion.Build <= 8 && !Quiet)
			{
				MessageBox.Show("Before beginning the installation of I/O cards, make sure that all optical fibers and RS-232 cables are unplugged from the switch.", "MagUI");
			}

			var cardNumberCmd = new SwitchModelCommand(product, ECommandMode.Read, EDeviceType.Voyager160Matrix160);
			cardNumberCmd.Compile();
			cardNumberCmd.Execute();
			var nbCard = 0;
			switch (cardNumberCmd.Model)
			{
				case EDeviceType.Voyager160Matrix16:
					nbCard = 2;
					break;
				case EDeviceType.Voyager160Matrix32:
					nbCard = 4;
					break;
				case EDeviceType.Voyager48Matrix48:
					nbCard = 6;
					break;
				case EDeviceType.Voyager160Matrix80:
					nbCard = 10;
					break;
				case EDeviceType.Voyager160Matrix160:
					nbCard = 20;
					break;
			}

			var cardId = selectedIoCard;

			if (cardId == 0)
			{
				Worker.ReportProgress(0, "Installing firmware on all IoCard");
				var logs = new List<ActionInstallFirmware>();
				for (var i = 1; i <= nbCard; i++)
				{
					// Progress grows by 5 per card: card 4 reports 4 * 10 / 2 = 20, and card 20 of
					// a 160 model reports 100.
					var percent = i * 10 / 2;
					var result = InstallIoCard(product, destination, fileName, -1, -1, copyEeprom, false, i, percent);
					// Absent or failed cards give null and are left out of the list.
					if (result != null) logs.Add(result);
					if (Worker.CancellationPending)
						break;
				}
				return logs;
			}

			// A single card returns its install result directly, not a list.
			var log = InstallIoCard(product, destination, fileName, -1, -1, copyEeprom, false, cardId, 100);
			return log;
		}

		/// <summary>
		/// Skips cards that do not answer the presence check. Each attempt selects the card on the
		/// switch FPGA, resets it with PrepareIoCard, programs it, then selects 0 and resets again
		/// even if programming threw.
		/// </summary>
		private ActionInstallFirmware InstallIoCard(LandeNex product, EDestination destination, string fileName, int from, int to, bool copyEeprom, bool reset, int cardId, int percent)
		{
			var log = "";
			ActionInstallFirmware programFpga = null;
			Worker.ReportProgress(percent, string.Format("Installing firmware on IoCard #{0}...", cardId));
			if (IsIoCardInstalled(product, cardId))
			{
				var success = false;
				while (!success)
				{
					try
					{
						SwitchFpga.Set(product, cardId, ref log);
						Extensions.ReportLog(Worker, "FirmwareUpdate", LogEntryStatus.Ok, log);
						new ActionCommandResetFPGA(Mvm, new Actor(product), destination, cardId, Worker, false)
						{
							PrepareIoCard = true
						}.Run();

						programFpga = new ActionInstallFirmware(product, fileName, destination, from, to, true, copyEeprom, true, reset, true, Worker);
						programFpga.Run();
					}
					catch (Exception ex)
					{
						Extensions.ReportLog(Worker, "FirmwareUpdate", LogEntryStatus.Error, ex.Message);
					}
					finally
					{
						SwitchFpga.Set(product, 0, ref log);
						Extensions.ReportLog(Worker, "FirmwareUpdate", LogEntryStatus.Ok, log);
						var resetFPGAAction = new ActionCommandResetFPGA(Mvm, new Actor(product), destination, cardId, Worker, false);
						resetFPGAAction.Run();
					}
					// An attempt counts only when the install action exists and reports Success;
					// exceptions are logged and treated as failure.
					success = programFpga != null && programFpga.Success;
					if (Worker.CancellationPending)
						break;
					// Without quiet mode a failed card is retried after the user acknowledges,
					// with no retry limit. Quiet mode makes one attempt, and cancellation stops
					// the retries.
					if (!success && !Quiet)
						MessageBox.Show(string.Format("The I/O card #{0} hasn't been installed correctly. Press OK to restart the installation. Do not unplug or reset the Matrix.", cardId), "MagUI");
					if (Quiet)
						break;
				}

				Worker.ReportProgress(percent, string.Format("{0}.", success ? "Firmware installation successful." : "Firmware installation failed."));
				// Passes the install action itself as the progress user state so listeners can
				// read its outcome.
				Worker.ReportProgress(percent, programFpga);
			}
			else
				Worker.ReportProgress(percent, "Not present, skipping.");
			return programFpga;
		}

		/// <summary>
		/// Reads one 32-bit value from the card at the given address, allowing 10 seconds. A
		/// nonzero error code, a different value or any exception means not installed.
		/// </summary>
		private bool IsIoCardInstalled(LandeNex product, int cardId)
		{
			var cmd = new ActionUsbReadInt32FromIoCard(product, 0x00004001, 1, cardId)
			{
				WaitOverride = 10000
			};

			cmd.Compile();
			var isInstalled = false;
			try
			{
				cmd.Execute();
				Extensions.ReportLog(Worker, "FirmwareUpdate", LogEntryStatus.Ok, cmd.TxtLog);
				isInstalled = cmd.ErrorCode == 0 && cmd.ValueInt[0] == IoCardFootPrint;
				if (!isInstalled)
					Worker.ReportProgress(0, string.Format("I/O card #{0} is not detected", cardId));
			}
			catch (Exception ex)
			{
				Extensions.ReportLog(Worker, "FirmwareUpdate", LogEntryStatus.Warning, ex.Message);
				isInstalled = false;
			}
			return isInstalled;
		}

		/// <summary>
		/// Writes the micro-controller firmware, then refreshes the product list so the switch is
		/// detected again.
		/// </summary>
		private void InstallSwitchMicroController(LandeNex product, string fileName)
		{
			var getAdrAction = new ActionWriteUcFirmware(new Actor(product), fileName, Worker);
			getAdrAction.Run();


			Worker.ReportProgress(0, "Redetecting switch...");
			Mvm.RefreshProducts(Worker, product);
		}




		#endregion Methods 


	}
}

namespace ObvaVo
{
	/// <summary>
	/// A firmware package (.mfp) as its ReadMe.txt lists it, in the form MultiFilePackageViewModel
	/// writes: "Package", "Version" and "MagUI" lines, then after "Files:" one "TYPE (file name)"
	/// line a file, each followed by its "Firmware Version:" (and "Eeprom Version:") line.
	/// </summary>
	public class FirmwarePackage
	{
		/// <summary>
		/// One file line of the ReadMe. Its version is 0.0.0 until a Firmware Version line follows.
		/// </summary>
		public class PackageFile
		{
			public string FileName { get; set; }
			public EFirmwareType FirmwareType { get; set; }
			public Version FirmwareVersion { get; set; }
			/// <summary>
			/// The ReadMe parser never sets this, so it starts false; InstallMfp installs only
			/// files where it has been set to true.
			/// </summary>
			public bool InstallFile { get; set; }

			/// <summary>
			/// A switch firmware fits a switch and a Voyager firmware a Voyager; over the fibers
			/// (remote destinations) only RX/TX firmware of the product's generation (2 or 4) goes.
			/// </summary>
			public bool IsCompatibleWith(LandeNex product, EDestination destination)
			{
				// Compatibility comes only from the file's version, through the LandeNex static
				// helpers, compared against the product's family or RX/TX generation. Any
				// destination not listed is incompatible.
				switch (destination)
				{
					case EDestination.Local:
						return LandeNex._IsSwitchFamily(FirmwareVersion) == product.IsSwitchFamily;
					case EDestination.AllFiberRuby:
						return LandeNex._IsRubyFamily(FirmwareVersion) && LandeNex._IsRxTx4(FirmwareVersion) == product.IsRxTx4;
					case EDestination.AllFiberTitan:
						return LandeNex._IsTitanFamily(FirmwareVersion) && LandeNex._IsRxTx4(FirmwareVersion) == product.IsRxTx4;
					case EDestination.External:
					case EDestination.AllFiber:
						return LandeNex._IsRxTx(FirmwareVersion) && LandeNex._IsRxTx4(FirmwareVersion) == product.IsRxTx4;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// The version of the program that made the package; null when the ReadMe gives none.
		/// </summary>
		public Version MagUIVersion { get; private set; }

		public List<PackageFile> Files { get; private set; }

		/// <summary>
		/// Each line is trimmed and empty lines are dropped. The MagUI line counts only before
		/// "Files:", and a Firmware Version line applies to the most recent file line. Eeprom lines
		/// match no branch and are ignored.
		/// </summary>
		public FirmwarePackage(ValvalinViewModel mvm, string readme)
		{
			Files = new List<PackageFile>();
			PackageFile file = null;
			bool fileList = false;
			foreach (string line in readme.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string text = line.Trim();
				Version version;
				if (text == "Files:")
					fileList = true;
				else if (!fileList && text.StartsWith("MagUI "))
					MagUIVersion = Version.TryParse(text.Substring(6), out version) ? version : null;
				else if (file != null && text.StartsWith("Firmware Version:"))
					file.FirmwareVersion = Version.Parse(text.Substring(17));
				else if (fileList && text.EndsWith(")") && text.Contains(" ("))
				{
					EFirmwareType type;
					int open = text.IndexOf(" (");
					file = new PackageFile()
					{
						FirmwareType = Enum.TryParse(text.Substring(0, open), out type) ? type : EFirmwareType.Unknown,
						FileName = text.Substring(open + 2, text.Length - open - 3),
						FirmwareVersion = new Version(0, 0, 0),
					};
					Files.Add(file);
				}
			}
		}

		/// <summary>
		/// A package fits the program that made it and any later version.
		/// </summary>
		public bool IsCompatibleWithMagUI(Version version)
		{
			// A null MagUIVersion always passes; otherwise a package made by 2.5 is refused when
			// running 2.4.
			return MagUIVersion == null || version >= MagUIVersion;
		}
	}
}
