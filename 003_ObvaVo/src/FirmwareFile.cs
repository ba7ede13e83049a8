/*
 * Finds the firmware file for a product type and, when an instance is built, reads that file's
 * version, type, size and checksums. The static lookup first tries a fixed name under the
 * production firmware folder. If that file is absent, it searches the .mfp packages there for a
 * matching entry and extracts it beside them. The type-based constructor passes the resulting path
 * to the string constructor, which chooses a parser by the file name. Scaler and VGA packages are
 * unpacked to a temp folder; .mfp, .mcf, .jam and .jbc files follow fixed rules; any other file is
 * parsed from a trailer at its end. The boolean properties are computed from FirmwareVersion each
 * time they are read.
 */
using System;
using System.IO;
using Ionic.Zip;
using System.Diagnostics;
using System.Linq;

namespace ObvaVo
{
	/// <summary>
	/// The constructor fills only what each file kind allows and leaves the rest at their defaults,
	/// so a caller cannot expect every property to be set for every kind of file.
	/// </summary>
	public class FirmwareFile
	{
		#region static methods
		
		/// <summary>
		/// Returns the full path of the firmware file for a type, or an empty string when neither
		/// the fixed name nor any package entry is found. Names are joined to
		/// Production_FirmwareLocation by plain concatenation, with no separator added, so that
		/// setting must end with a directory separator for the paths to resolve.
		/// </summary>
		public static string GetFirmwareFullPathAndFileName(EFirmwareType type)
		{
			// VGMATRIX_MICRO and VGRX_PROG have no fixed name, so path stays null; File.Exists
			// returns false for null, and these two go straight to the package search. Every other
			// type calls GetFirmwareFileName, which throws for types it does not list, so those
			// fail before any search.
			string path = (type == EFirmwareType.VGMATRIX_MICRO || type == EFirmwareType.VGRX_PROG) ? null : ObvaVo.Properties.Settings.Default.Production_FirmwareLocation + GetFirmwareFileName(type);

			if (File.Exists(path))
			{
 				return path;
			}
			else
			{
				//Lets try to find the best possible file match.
				string fname = null;
				// Every .mfp file below the firmware folder, in any subfolder, is opened as a zip
				// archive. The first matching entry in the first package that contains one is
				// taken, because the breaks below leave both loops. The code does not sort the
				// packages, so the order the file system returns decides which package wins.
				foreach (string filename in Directory.EnumerateFiles(ObvaVo.Properties.Settings.Default.Production_FirmwareLocation, "*.mfp", SearchOption.AllDirectories))
				{
					using (ZipFile zippedMfpFile = new ZipFile(filename))
					{
						foreach (ZipEntry entry in zippedMfpFile.Entries)
						{
							// Matching uses the lowercased entry name: a product substring plus an
							// exact extension. For example, VGRX_1.2.3.SPI becomes vgrx_1.2.3.spi
							// and matches VGRX and VGRX_PROG. vgrx4_1.spi does not match VGRX,
							// because the underscore must follow vgrx directly. The original-case
							// entry name is what gets stored.
							string file = entry.FileName.ToLower();
							switch (type)
							{
								case EFirmwareType.VGRX:
									if (file.Contains("vgrx_") && file.EndsWith(".spi"))
										fname = entry.FileName;
									break;

                                case EFirmwareType.VGRX4X:
                                    if (file.Contains("vgrx4_") && file.EndsWith(".spi"))
                                        fname = entry.FileName;
                                    break;

								case EFirmwareType.VGTX:
									if (file.Contains("vgtx_") && file.EndsWith(".spi"))
										fname = entry.FileName;
									break;

                                case EFirmwareType.VGTX4X:
                                    if (file.Contains("vgtx4_") && file.EndsWith(".spi"))
                                        fname = entry.FileName;
                                    break;

								case EFirmwareType.VGRXGOL:
									if (file.Contains("vgrx_") && file.EndsWith(".gol"))
										fname = entry.FileName;
									break;

                                case EFirmwareType.VGRX4XGOL:
                                    if (file.Contains("vgrx4_") && file.EndsWith(".gol"))
                                        fname = entry.FileName;
                                    break;

								case EFirmwareType.VGTXGOL:
									if (file.Contains("vgtx_") && file.EndsWith(".gol"))
										fname = entry.FileName;
									break;

                                case EFirmwareType.VGTX4XGOL:
                                    if (file.Contains("vgtx4_") && file.EndsWith(".gol"))
                                        fname = entry.FileName;
                                    break;

								case EFirmwareType.VGMATRIX:
									if (file.Contains("vgm_") && file.EndsWith(".spi"))
										fname = entry.FileName;
									break;

								case EFirmwareType.VGMATRIXGOL:
									if (file.Contains("vgm_") && file.EndsWith(".gol"))
										fname = entry.FileName;
									break;

                                case EFirmwareType.VGMATRIXIO:
                                    if (file.Contains("vgm-io_") && file.EndsWith(".spi"))
                                        fname = entry.FileName;
                                    break;

                                case EFirmwareType.VGMATRIXIOGOL:
                                    if (file.Contains("vgm-io_") && file.EndsWith(".gol"))
                                        fname = entry.FileName;
                                    break;

                                // Uses the same pattern as VGRX, so both types pick the same
                                // package entry.
                                case EFirmwareType.VGRX_PROG:
									if (file.Contains("vgrx_") && file.EndsWith(".spi"))
										fname = entry.FileName;
									break;

                                case EFirmwareType.VGMATRIX_MICRO:
                                    if (file.Contains("vgmatrixmicro_") && file.EndsWith(".mcf"))
                                        fname = entry.FileName;
                                    break;

                                // The router types share the vgrx4_ patterns with VGRX4X and
                                // VGRX4XGOL, so all of them resolve to the same entries.
                                case EFirmwareType.VGRX4X_ROUTER:
                                    if (file.Contains("vgrx4_") && file.EndsWith(".spi"))
                                        fname = entry.FileName;
                                    break;

                                case EFirmwareType.VGRX4X_ROUTERGOL:
                                    if (file.Contains("vgrx4_") && file.EndsWith(".gol"))
                                        fname = entry.FileName;
                                    break;

								case EFirmwareType.VGSCALER:
									if (file.Contains("rxplus_") && file.EndsWith(".scaler"))
										fname = entry.FileName;
									break;

                                case EFirmwareType.VGA:
                                    if (file.Contains("vga-tx") && file.EndsWith(".vmf"))
                                        fname = entry.FileName;
                                    break;

                                case EFirmwareType.VGTX_WP:
                                    if (file.Contains("vgtxwpd") && file.EndsWith(".spi"))
                                        fname = entry.FileName;
                                    break;
                                case EFirmwareType.VGTX_WP_GOL:
                                    if (file.Contains("vgtxwpd") && file.EndsWith(".gol"))
                                        fname = entry.FileName;
                                    break;
							}

							// An entry whose name resolves outside the firmware folder, such as
							// one with ..\ segments or a rooted path, is discarded. The scan then
							// moves on to the next entry, so such an entry is neither extracted
							// nor returned.
							if (fname != null && !IsInsideFolder(ObvaVo.Properties.Settings.Default.Production_FirmwareLocation, fname))
								fname = null;

							if (fname != null)
							{
								// The entry is extracted only when no file of that name exists
								// yet; otherwise the existing file is reused as it is. Extraction
								// keeps the entry's relative path, which is why the returned path
								// is the folder plus the entry name.
								if(!File.Exists(ObvaVo.Properties.Settings.Default.Production_FirmwareLocation + fname))
								    entry.Extract(ObvaVo.Properties.Settings.Default.Production_FirmwareLocation, ExtractExistingFileAction.OverwriteSilently);
								break;
							}
						}
					}
					// Stops scanning further packages once an entry has been taken.
					if (fname != null)
						break;
				}

				if(fname != null)
					return ObvaVo.Properties.Settings.Default.Production_FirmwareLocation + fname;

				// Returns an empty string rather than null when nothing matches, so callers have
				// to test for it themselves.
				return "";
			}




		}

		/// <summary>
		/// Resolves the entry against the base folder and reports whether the result still lies
		/// under it. The appended separator stops a sibling such as C:\fw2 from passing for C:\fw.
		/// GetFullPath collapses .. segments first: with root C:\fw\, the entry ..\x.spi becomes
		/// C:\x.spi and fails. A null or empty baseDir means the current directory, and the prefix
		/// test ignores case.
		/// </summary>
		private static bool IsInsideFolder(string baseDir, string entryName)
		{
			string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
				root += Path.DirectorySeparatorChar;
			string target = Path.GetFullPath(Path.Combine(root, entryName));
			return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Gets the name of the firmware file (NOT including file path)
		/// </summary>
		/// <param name="type">The firmware type product.</param>
		/// <returns>Get firmware file name (excluding path to file)</returns>
		public static string GetFirmwareFileName(EFirmwareType type)
		{
			// Types with no case here, including VGMATRIX_MICRO and VGRX_PROG, fall to the default
			// branch and throw. GetFirmwareFullPathAndFileName does not call this for those two
			// types and goes straight to the package search.
			string file = "";
			// Base names and extensions come from settings, so a settings change can map the same
			// type to a different file. Golden variants differ from normal ones only by
			// CreateBin_GoldenExtension. The router types reuse the Ruby4 names, so they resolve
			// to the same files as VGRX4X and VGRX4XGOL. VGSCALER is the only case whose whole
			// name is a literal, and VGA uses its own extension setting.
			switch (type)
			{
				case EFirmwareType.VGRX:
					file = ObvaVo.Properties.Settings.Default.CreateBin_RubyOutputFile + ObvaVo.Properties.Settings.Default.CreateBin_OutputFileExtension;
					break;

				case EFirmwareType.VGTX:
					file = ObvaVo.Properties.Settings.Default.CreateBin_TitanOutputFile + ObvaVo.Properties.Settings.Default.CreateBin_OutputFileExtension;
					break;

				case EFirmwareType.VGRXGOL:
					file = ObvaVo.Properties.Settings.Default.CreateBin_RubyOutputFile + ObvaVo.Properties.Settings.Default.CreateBin_GoldenExtension;
					break;

				case EFirmwareType.VGTXGOL:
					file = ObvaVo.Properties.Settings.Default.CreateBin_TitanOutputFile + ObvaVo.Properties.Settings.Default.CreateBin_GoldenExtension;
					break;

                case EFirmwareType.VGRX4X:
                    file = ObvaVo.Properties.Settings.Default.CreateBin_Ruby4OutputFile + ObvaVo.Properties.Settings.Default.CreateBin_OutputFileExtension;
                    break;

                case EFirmwareType.VGTX4X:
                    file = ObvaVo.Properties.Settings.Default.CreateBin_Titan4OutputFile + ObvaVo.Properties.Settings.Default.CreateBin_OutputFileExtension;
                    break;

                case EFirmwareType.VGRX4XGOL:
                    file = ObvaVo.Properties.Settings.Default.CreateBin_Ruby4OutputFile + ObvaVo.Properties.Settings.Default.CreateBin_GoldenExtension;
                    break;

                case EFirmwareType.VGTX4XGOL:
                    file = ObvaVo.Properties.Settings.Default.CreateBin_Titan4OutputFile + ObvaVo.Properties.Settings.Default.CreateBin_GoldenExtension;
                    break;

				case EFirmwareType.VGMATRIX:
					file = "vgm" + ObvaVo.Properties.Settings.Default.CreateBin_OutputFileExtension;
					break;

				case EFirmwareType.VGMATRIXGOL:
					file = "vgm" + ObvaVo.Properties.Settings.Default.CreateBin_GoldenExtension;
					break;

                case EFirmwareType.VGMATRIXIO:
                    file = "vgm-io" + ObvaVo.Properties.Settings.Default.CreateBin_OutputFileExtension;
                    break;

                case EFirmwareType.VGMATRIXIOGOL:
                    file = "vgm-io" + ObvaVo.Properties.Settings.Default.CreateBin_GoldenExtension;
                    break;

                case EFirmwareType.VGRX4X_ROUTER:
                    file = ObvaVo.Properties.Settings.Default.CreateBin_Ruby4OutputFile + ObvaVo.Properties.Settings.Default.CreateBin_OutputFileExtension;
                    break;

                case EFirmwareType.VGRX4X_ROUTERGOL:
                    file = ObvaVo.Properties.Settings.Default.CreateBin_Ruby4OutputFile + ObvaVo.Properties.Settings.Default.CreateBin_GoldenExtension;
                    break;

				case EFirmwareType.VGSCALER:
                    file = "rxplus.scaler";
					break;

                case EFirmwareType.VGA:
                    file = "vga-tx" + ObvaVo.Properties.Settings.Default.CreateBin_VgaExtension;
					break;

                case EFirmwareType.VGTX_WP:
                    file = ObvaVo.Properties.Settings.Default.CreateBin_Titan4WPOutputFile + ObvaVo.Properties.Settings.Default.CreateBin_OutputFileExtension;
                    break;
                case EFirmwareType.VGTX_WP_GOL:
                    file = ObvaVo.Properties.Settings.Default.CreateBin_Titan4WPOutputFile + ObvaVo.Properties.Settings.Default.CreateBin_GoldenExtension;
                    break;
				default:
					throw new Exception(string.Format("Unknown Firmware Product: {0}", type.ToString()));
			}
			return (file);
		}

		/// <summary>
		/// Gets the name of the firmware product.
		/// </summary>
		/// <param name="type">The firmware type product.</param>
		/// <returns>Name of the firmware product User Friendly</returns>
		public static string GetFirmwareUserFriendlyName(EFirmwareType type)
		{
			// Maps a type to a display name and, unlike GetFirmwareFileName, never throws. Any
			// value without a case, VGRX_PROG among them, gets the fallback string. VGMATRIX_MICRO
			// has a name here even though it has no fixed file name.
			switch (type)
			{
				case EFirmwareType.VGRX:
					return "Voyager RX2";

				case EFirmwareType.VGTX:
					return "Voyager TX2";

				case EFirmwareType.VGRXGOL:
					return "Voyager RX2 Golden";

				case EFirmwareType.VGTXGOL:
					return "Voyager TX2 Golden";

                case EFirmwareType.VGRX4X:
                    return "Voyager RX4";


                case EFirmwareType.VGTX4X:
                    return "Voyager TX4";


                case EFirmwareType.VGRX4XGOL:
                    return "Voyager RX4 Golden";


                case EFirmwareType.VGTX4XGOL:
                    return "Voyager TX4 Golden";


                case EFirmwareType.VGMATRIX:
					return "Voyager Switch Backplane";


				case EFirmwareType.VGMATRIXGOL:
					return "Voyager Switch Golden";


                case EFirmwareType.VGMATRIXIO:
                    return "Voyager Switch I/O Card";


                case EFirmwareType.VGMATRIXIOGOL:
                    return "Voyager Switch I/O Card Golden";


                case EFirmwareType.VGRX4X_ROUTER:
                    return "Voyager RX4 (Router)";

                case EFirmwareType.VGRX4X_ROUTERGOL:
                    return "Voyager RX4 (Router) Golden";

                case EFirmwareType.VGMATRIX_MICRO:
                    return "Voyager Switch Micro-Controller";

                case EFirmwareType.VGSCALER:
                    return "VGRX Scaler";

                case EFirmwareType.VGA:
                    return "Voyager VGA-TX";

                case EFirmwareType.VGTX_WP:
                    return "Voyager Titan WallPlate Digital";

                case EFirmwareType.VGTX_WP_GOL:
                    return "Voyage Titan WallPlate Digital Golden";

				default:
					return ("Unknown Product Firmware");
			}
		}

		#endregion

		#region properties

		/// <summary>
		/// Gets or sets the name of the file
		/// </summary>
		/// <value>The name of the file.</value>
		public string FileName { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is golden firmware.
		/// </summary>
		/// <value><c>true</c> if this instance is golden; otherwise, <c>false</c>.</value>
		public bool IsGolden{ get; set; }

		/// <summary>
		/// Gets or sets the file checksum.
		/// </summary>
		/// <value>The checksum.</value>
		public byte FileChecksum { get; set; }

		/// <summary>
		/// Gets or sets the eeprom checksum.
		/// </summary>
		/// <value>The eeprom checksum.</value>
		public byte EepromChecksum { get; set; }

		/// <summary>
		/// Gets or sets the firmware file size.
		/// </summary>
		/// <value>The file size.</value>
		public long Size { get; set; }

		/// <summary>
		/// Gets or sets the padded size.
		/// </summary>
		/// <value>The size of the padded file.</value>
		public long PaddedSize { get; set; }

		/// <summary>
		/// Gets or sets the firmware version.
		/// </summary>
		/// <value>The version of the firmware.</value>
		public Version FirmwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the eeprom version.
        /// </summary>
        /// <value>The version of the eeprom.</value>
        public Version EepromVersion { get; set; }


        /// <summary>
        /// Set by the constructor, either from the file name or from the major version number. The
        /// .mfp branch and major numbers without a case leave it at the default enum value.
        /// </summary>
        public EFirmwareType FirmwareType { get; set; }


        /// <summary>
        /// This property and the Is... properties below it pass the current FirmwareVersion to
        /// LandeNex on every read. They have no backing field, so they reflect any later assignment
        /// to FirmwareVersion.
        /// </summary>
        public bool IsProgrammerBoard
        {
            get
            {
                return LandeNex._IsProgrammerBoard(FirmwareVersion);
            }
        }
        public bool IsTx2
        {
            get
            {
                return LandeNex._IsTx2(FirmwareVersion);
            }

        }
        public bool IsRx2
        {
            get
            {
                return LandeNex._IsRx2(FirmwareVersion);
            }

        }
        public bool IsSwitchMain
        {
            get
            {
                return LandeNex._IsSwitchMain(FirmwareVersion);
            }

        }
        public bool IsSwitchIoCard
        {
            get
            {
                return LandeNex._IsSwitchIoCard(FirmwareVersion);
            }

        }
        public bool IsSwitchMicro
        {
            get
            {
                return LandeNex._IsSwitchMicro(FirmwareVersion);
            }

        }
        public bool IsTx4
        {
            get
            {
                return LandeNex._IsTx4(FirmwareVersion);
            }

        }
        public bool IsRx4
        {
            get
            {
                return LandeNex._IsRx4(FirmwareVersion);
            }

        }
        public bool IsRuby4xRouter
        {
            get
            {
                return LandeNex._IsRuby4xRouter(FirmwareVersion);
            }

        }
        public bool IsRxTx2
        {
            get
            {
                return LandeNex._IsRxTx2(FirmwareVersion);
            }

        }

        public bool IsRxTx4
        {
            get
            {
                return LandeNex._IsRxTx4(FirmwareVersion);
            }
        }
        public bool IsTitanFamily
        {
            get
            {
                return LandeNex._IsTitanFamily(FirmwareVersion);
            }
        }
        public bool IsRubyFamily
        {
            get
            {
                return LandeNex._IsRubyFamily(FirmwareVersion);
            }
        }


        public bool IsRxTx
        {
            get
            {
                return LandeNex._IsRxTx(FirmwareVersion);
            }

        }

        public bool IsSwitchFamily
        {
            get
            {
                return LandeNex._IsSwitchFamily(FirmwareVersion);
            }
        }

        public bool IsScaler
        {
            get
            {
                return LandeNex._IsScaler(FirmwareVersion);
            }
        }

        public bool IsVgaTx
        {
            get
            {
                return LandeNex._IsVgaTx(FirmwareVersion);
            }

        }
        public bool IsWallPlate
        {
            get
            {
                return LandeNex._IsWallPlate(FirmwareVersion);
            }
        }

        
        /// <summary>
        /// If .JBC firmware file, full path and filename to extracted firmware (needed for device)
        /// </summary>
        public string ExtractedScalerFirmwarePath{get;set;}

        /// <summary>
        /// Set by the VGA branch of the constructor. The driver path comes from an entry that
        /// starts with isp and ends in .hex. The firmware path comes from any other .hex entry.
        /// Both point into the temp folder and stay null when the package has no such entry.
        /// </summary>
        public string ExtractedVgaDriverPath { get; set; }
        public string ExtractedVgaFirmwarePath { get; set; }
		#endregion

        /// <summary>
        /// Every line of Version.txt from a VGA package, exactly as read; stays null for all other
        /// kinds of file.
        /// </summary>
        public string[] VersionFileRaw;

		#region constructors
	    	
        /// <summary>
        /// Resolves the path for the type first; when the lookup finds nothing, the string
        /// constructor receives an empty string.
        /// </summary>
        public FirmwareFile(EFirmwareType type) : this(GetFirmwareFullPathAndFileName(type))
        {
        }

		public FirmwareFile(string fileName)
		{
            // Both versions start at 255.255.255.255. The scaler, VGA and .mfp branches keep this
            // value when they find no usable version text.
            FirmwareVersion = new Version(255, 255, 255, 255);
            EepromVersion = new Version(255, 255, 255, 255);
            FileName = fileName;
            // A file counts as golden when .gol appears anywhere in its name, compared without
            // case, not only at the end.
            IsGolden = FileName.Contains(".gol" , StringComparison.InvariantCultureIgnoreCase);

            string workingDir;

            // Scaler packages are zip archives unpacked into a temp folder under the application
            // path. VGA packages share this folder, and files left there from earlier runs under
            // the same names are overwritten.
            if (fileName.EndsWith(".scaler", StringComparison.InvariantCultureIgnoreCase))
            {
                workingDir = Constants.ApplicationPath + "\\Resources\\Firmware\\Temp\\";
                if (!Directory.Exists(workingDir)) { Directory.CreateDirectory(workingDir); }
                //The extraced scaler file could be a PAL or CPLD file
                using (ZipFile RxPlus = new ZipFile(fileName))
                {
                    foreach (string zippedFilename in RxPlus.EntryFileNames)
                    {
                        // All entry names are checked before anything is written. If a single
                        // entry resolves outside the temp folder, the whole package fails with an
                        // IOException and nothing is extracted.
                        if (!IsInsideFolder(workingDir, zippedFilename))
                            throw new IOException(string.Format("Archive entry outside extraction folder: {0}", zippedFilename));
                    }

                    RxPlus.ExtractAll(workingDir, ExtractExistingFileAction.OverwriteSilently);

                    foreach (string zippedFilename in RxPlus.EntryFileNames)
                    {
                        // Plain concatenation works here because workingDir ends with a backslash;
                        // entry names that contain subfolders keep them.
                        string uzippedFullPathToFile = workingDir + zippedFilename;
                        if (zippedFilename.Equals("Revision.txt", StringComparison.InvariantCultureIgnoreCase)) //For New Updater
                        {
                            string revisionString = File.ReadAllText(uzippedFullPathToFile);
                            string[] elements = revisionString.Split(new string[] { " ", "Version:", ".", Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries);
                            if (elements.Count() == 4) //We found version string
                            {
                                FirmwareVersion = new Version(int.Parse(elements[0]), int.Parse(elements[1]), int.Parse(elements[2]), int.Parse(elements[3]));
                            }

                            // A Revision.txt entry by itself marks the type as scaler, even when
                            // the package has no .jbc or .jam entry.
                            FirmwareType = EFirmwareType.VGSCALER;
                        }
                        else if (zippedFilename.EndsWith(".jbc", StringComparison.InvariantCultureIgnoreCase))
                        {
                            FirmwareType = EFirmwareType.VGSCALER;
                            // When a package holds several .jbc or .jam entries, the last one in
                            // entry order is the path kept.
                            ExtractedScalerFirmwarePath = uzippedFullPathToFile;
                        }
                        else if (zippedFilename.EndsWith(".jam", StringComparison.InvariantCultureIgnoreCase))
                        {
                            FirmwareType = EFirmwareType.VGSCALER;
                            ExtractedScalerFirmwarePath = uzippedFullPathToFile;
                        }
                    }
                }
            }
            else if (fileName.EndsWith(ObvaVo.Properties.Settings.Default.CreateBin_VgaExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                // FirmwareType is set before the archive is read, so it is VGA even when no entry
                // yields a version.
                workingDir = Constants.ApplicationPath + "\\Resources\\Firmware\\Temp\\";
                if (!Directory.Exists(workingDir)) { Directory.CreateDirectory(workingDir); }

                FirmwareType = EFirmwareType.VGA;

                using (ZipFile vgaFirmware = new ZipFile(fileName))
                {
                    foreach (string zippedFilename in vgaFirmware.EntryFileNames)
                    {
                        // Same all-or-nothing entry check as for scaler packages: nothing is
                        // extracted if any entry would land outside the temp folder.
                        if (!IsInsideFolder(workingDir, zippedFilename))
                            throw new IOException(string.Format("Archive entry outside extraction folder: {0}", zippedFilename));
                    }
                    vgaFirmware.ExtractAll(workingDir, ExtractExistingFileAction.OverwriteSilently);
                    foreach (string zippedFilename in vgaFirmware.EntryFileNames)
                    {
                        string uzippedFullPathToFile = workingDir + zippedFilename;
                        if (zippedFilename.Equals("Version.txt", StringComparison.InvariantCultureIgnoreCase))
                        {
                            VersionFileRaw = File.ReadAllLines(uzippedFullPathToFile);
                            // Only the first line containing Version: is used, and without one
                            // FirmwareVersion keeps its default. Line breaks are not separators
                            // here because ReadAllLines has already split the lines.
                            var VersionString = VersionFileRaw.FirstOrDefault(item => item.Contains("Version:"));

                            if(null != VersionString)
                            {
                                string[] elements = VersionString.Split(new string[] { " ", "Version:", "."}, System.StringSplitOptions.RemoveEmptyEntries);
                                if (elements.Count() == 4) //We found version string
                                {
                                    FirmwareVersion = new Version(int.Parse(elements[0]), int.Parse(elements[1]), int.Parse(elements[2]), int.Parse(elements[3]));
                                }
                            }

                        }
                        else if (zippedFilename.StartsWith("isp", StringComparison.InvariantCultureIgnoreCase) && zippedFilename.EndsWith(".hex", StringComparison.InvariantCultureIgnoreCase)) //Driver Hex
                        {
                            ExtractedVgaDriverPath = uzippedFullPathToFile;
                        }
                        else if (zippedFilename.EndsWith(".hex", StringComparison.InvariantCultureIgnoreCase)) //Firmware Hex
                        {
                            // Reached only for .hex entries that do not start with isp, because
                            // the driver test above runs first. When there are several such
                            // entries, the last one wins.
                            ExtractedVgaFirmwarePath = uzippedFullPathToFile;
                        }
                    }
                }
            }
            else
            {
                #region Parse out data from firmware file
                // .mfp packages are read only for their version, and the constructor returns right
                // after. FirmwareType, Size, PaddedSize and both checksums therefore stay unset.
                if (fileName.EndsWith(".mfp", StringComparison.InvariantCultureIgnoreCase))
                {
                    using (ZipFile valvalinFirmwarePackage = ZipFile.Read(this.FileName))
                    {
                        using (MemoryStream stream = new MemoryStream())
                        {
                            // ReadMe.txt is extracted into memory rather than to disk. Its text is
                            // split on the platform newline, and the first line beginning with
                            // Version is parsed.
                            ZipEntry e = valvalinFirmwarePackage["ReadMe.txt"];
                            e.Extract(stream);
                            byte[] buffer = stream.GetBuffer();
                            string magReadme = ConversionHelper.BytesArrayToStringAscii(buffer);
                            string[] array = magReadme.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries);
                            foreach (string s in array)
                            {
                                if (s.StartsWith("Version"))
                                {
                                    // The word Version, dots and commas are separators; spaces are
                                    // not, but int.Parse accepts blanks around digits. For
                                    // example, Version 3.12 gives the tokens " 3" and "12", hence
                                    // version 3.12. One token gives N.0 and three give N.N.N,
                                    // while four or more keep the default version.
                                    string[] elements = s.Split(new string[] { "Version", ".", "," }, System.StringSplitOptions.RemoveEmptyEntries);
                                    if (elements.Count() == 1)
                                        FirmwareVersion = new Version(int.Parse(elements[0]), 0);
                                    else if (elements.Count() == 2)
                                        FirmwareVersion = new Version(int.Parse(elements[0]), int.Parse(elements[1]));
                                    else if (elements.Count() == 3)
                                        FirmwareVersion = new Version(int.Parse(elements[0]), int.Parse(elements[1]), int.Parse(elements[2]));

                                    // Stops at the first Version line, even when its token count
                                    // was not accepted.
                                    break;
                                }
                            }
                        }
                    }
                    return;
                }
                else if (fileName.Contains(".mcf", StringComparison.InvariantCultureIgnoreCase))
                {
                    // This branch is chosen by Contains rather than EndsWith, so .mcf anywhere in
                    // the name selects it. The preset FirmwareVersion is always replaced by the
                    // value built after the read loop.
                    FirmwareType = EFirmwareType.VGMATRIX_MICRO;
                    FirmwareVersion = new Version(255, 255, 255, 0);
                    EepromVersion = new Version(255, 255, 255, 255);
                    using (StreamReader sr = File.OpenText(fileName))
                    {
                        // Size is the byte length of the file; no checksum is computed for this
                        // kind of file.
                        Size = sr.BaseStream.Length;

                        bool versionFlag = false;
                        bool majorFlag = false;
                        bool minorFlag = false;
                        bool buildFlag = false;

                        // Each field starts at 0xff, or -1 for the build, and is replaced when its
                        // line is found. The flags end the read loop once all four fields have
                        // been seen.
                        byte tempProduct = 0xff;
                        byte tempMajor = 0xff;
                        byte tempMinor = 0xff;
                        short tempBuild = -1;

                        string s = null;
                        // A line must split on spaces into exactly a key and one hex value. For
                        // example, V.MAJOR 0A sets tempMajor to 10, while a line with extra words
                        // gives more tokens and is ignored.
                        while ((s = sr.ReadLine()) != null && (!versionFlag || !majorFlag || !minorFlag || !buildFlag))
                        {
                            if (s == null)
                                break;

                            if (s.Contains("PRODUCT"))
                            {
                                string[] elements = s.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                                if (elements.Count() == 2)
                                {
                                    tempProduct = byte.Parse(elements[1], System.Globalization.NumberStyles.HexNumber);
                                    versionFlag = true;
                                }
                            }
                            else if (s.Contains("V.MAJOR"))
                            {
                                string[] elements = s.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                                if (elements.Count() == 2)
                                {
                                    tempMajor = byte.Parse(elements[1], System.Globalization.NumberStyles.HexNumber);
                                    majorFlag = true;
                                }
                            }
                            else if (s.Contains("V.MINOR"))
                            {
                                string[] elements = s.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                                if (elements.Count() == 2)
                                {
                                    tempMinor = byte.Parse(elements[1], System.Globalization.NumberStyles.HexNumber);
                                    minorFlag = true;
                                }
                            }
                            else if (s.Contains("V.BUILD"))
                            {
                                string[] elements = s.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
                                if (elements.Count() == 2)
                                {
                                    // Every field is written in hex (S19Helper). Values above
                                    // 0x7FFF overflow the short.
                                    tempBuild = short.Parse(elements[1], System.Globalization.NumberStyles.HexNumber);
                                    buildFlag = true;
                                }
                            }
                        }
                        // The product byte becomes the Major part of the version. Missing byte
                        // fields come through as 255. A missing V.BUILD line leaves tempBuild at
                        // -1, and the Version constructor rejects that with an
                        // ArgumentOutOfRangeException.
                        FirmwareVersion = new Version(tempProduct, tempMajor, tempMinor, tempBuild);
                    }
                    return;

                }
                else if (fileName.EndsWith(".jam", StringComparison.InvariantCultureIgnoreCase))
                {
                    // .jam and .jbc files get fixed versions without being opened. The constructor
                    // returns before any size or checksum is set.
                    FirmwareVersion = new Version(9, 0, 0, 0);
                    EepromVersion = new Version(0, 0, 0, 0);
                    FirmwareType = EFirmwareType.VGSCALER;
                    return;
                }
                else if (fileName.EndsWith(".jbc", StringComparison.InvariantCultureIgnoreCase))
                {
                    FirmwareVersion = new Version(9, 0, 0, 0);
                    EepromVersion = new Version(0, 0, 0, 0);
                    FirmwareType = EFirmwareType.VGSCALER;
                    return;
                }
                #endregion

                //Other filenames require some hard work to extract the version info as follows...
                //Calculate a checksum for the file
                FileChecksum = Checksum.CalculateFileChecksum(fileName, null, out long paddedSize);
                // PaddedSize comes from the same checksum call that produces FileChecksum, before
                // the trailer is read.
                PaddedSize = paddedSize;


                //Get Firmware Version Number   
                //At the end of each firmware file, there will be a block of data at the end of the firmware
                //This block contains FWVersion, EEPROM version, etc.
                //Offset 0x00:   Firmware Version
                //Offset 0x03:   EEPROM version
                //Offset 0x06:   Firmare Version
                FirmwareVersion = new Version(0, 0, 0);
                using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    Size = file.Length;
                    //The low byte of the file size selects one of 3 possible trailer sizes, where the pertinent data is kept.
                    //Regardless of BIN or SPI files.
                    switch ((int)Size & 0x000000ff)
                    {
                        // The trailer length equals the low byte of the file length. For example,
                        // a file of 0x0016000A bytes has low byte 0x0A and is read through its
                        // last 10 bytes. Any other low byte matches no case, leaving
                        // FirmwareVersion at 0.0.0, which the switch further down turns into
                        // VGRX_PROG.
                        case 0x06://Old Method there are only 6 bytes at the end of the file binary file
                            // Six-byte trailer: three firmware bytes, then three EEPROM bytes,
                            // giving three-part versions with no build number.
                            file.Seek(-6, SeekOrigin.End);
                            byte[] fileversion2 = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
                            fileversion2[0] = (byte)file.ReadByte();
                            fileversion2[1] = (byte)file.ReadByte();
                            fileversion2[2] = (byte)file.ReadByte();
                            FirmwareVersion = new Version(fileversion2[0], fileversion2[1], fileversion2[2]);
                            byte[] eepromversion2 = new byte[] { 0xFF, 0xFF, 0xFF };
                            eepromversion2[0] = (byte)file.ReadByte();
                            eepromversion2[1] = (byte)file.ReadByte();
                            eepromversion2[2] = (byte)file.ReadByte();
                            EepromVersion = new Version(eepromversion2[0], eepromversion2[1], eepromversion2[2]);
                            break;

                        case 0x07://New Method, firmware version is kept in a separate place in the file and is 7 bytes
                            // Seven-byte trailer: three firmware bytes come first. Bytes 5 and 6
                            // are combined by ConversionHelper into the build number, and the
                            // EEPROM version is set to 255.255.255.
                            file.Seek(-7, SeekOrigin.End);
                            byte[] fversion = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
                            fversion[0] = (byte)file.ReadByte();
                            fversion[1] = (byte)file.ReadByte();
                            fversion[2] = (byte)file.ReadByte();
                            fversion[3] = (byte)file.ReadByte();
                            fversion[4] = (byte)file.ReadByte();
                            fversion[5] = (byte)file.ReadByte();
                            fversion[6] = (byte)file.ReadByte();
                            byte[] buildbytes = new byte[] { fversion[5], fversion[6] };
                            int build = ConversionHelper.ByteArrayToInt16(buildbytes);
                            FirmwareVersion = new Version(fversion[0], fversion[1], fversion[2], build);
                            EepromVersion = new Version(0xFF, 0xFF, 0xFF);
                            break;

                        case 0x0A://New Method 10 bytes
                            // Ten-byte trailer: three firmware bytes, then three EEPROM bytes,
                            // then four bytes whose last two form the build number.
                            file.Seek(-10, SeekOrigin.End);
                            byte[] fversion1 = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
                            fversion1[0] = (byte)file.ReadByte();
                            fversion1[1] = (byte)file.ReadByte();
                            fversion1[2] = (byte)file.ReadByte();
                            byte[] eversion = new byte[] { 0xFF, 0xFF, 0xFF };
                            eversion[0] = (byte)file.ReadByte();
                            eversion[1] = (byte)file.ReadByte();
                            eversion[2] = (byte)file.ReadByte();
                            EepromVersion = new Version(eversion[0], eversion[1], eversion[2]);
                            fversion1[3] = (byte)file.ReadByte();
                            fversion1[4] = (byte)file.ReadByte();
                            fversion1[5] = (byte)file.ReadByte();
                            fversion1[6] = (byte)file.ReadByte();
                            byte[] buildbytes1 = new byte[] { fversion1[5], fversion1[6] };
                            int build1 = ConversionHelper.ByteArrayToInt16(buildbytes1);
                            FirmwareVersion = new Version(fversion1[0], fversion1[1], fversion1[2], build1);
                            break;
                    }
                }

                //Calculate the checksum for the eeprom data (the 2K block of this file in the same position as the eeprom)
                int eepromChecksumLength = 0;
                // The EEPROM checksum covers 2048 bytes. The value passed with it is 256 higher
                // for golden images: 1484800 versus 1484544 for majors 1 and 2, and 3336960 versus
                // 3336704 for majors 6, 7, 8 and 11. For any other major, EepromChecksum stays 0.
                if (FirmwareVersion.Major == 1 || FirmwareVersion.Major == 2)
                {
                    if (fileName.ToLower().Contains(".gol"))
                        eepromChecksumLength = 1484800;
                    else
                        eepromChecksumLength = 1484544;
                    EepromChecksum = Checksum.CalculateFileChecksum(fileName, null , eepromChecksumLength , 2048 , out long paddedSizeEeprom);
                }
                else if (FirmwareVersion.Major == 6 || FirmwareVersion.Major == 7 || FirmwareVersion.Major == 8 || FirmwareVersion.Major == 11)
                {
                    if (fileName.ToLower().Contains(".gol"))
                        eepromChecksumLength = 3336960;
                    else
                        eepromChecksumLength = 3336704;
                    EepromChecksum = Checksum.CalculateFileChecksum(fileName, null, eepromChecksumLength , 2048, out long paddedSizeEeprom);
                }

                // The major number fixes the product family, and IsGolden picks the golden
                // variant. For example, major 7 with .gol in the name gives VGRX4XGOL. Majors 0
                // and 5 ignore IsGolden, and majors 9, 10 and any above 11 leave FirmwareType
                // unchanged.
                switch (FirmwareVersion.Major)
                {
                    case 0:
                        FirmwareType = EFirmwareType.VGRX_PROG;
                        break;
                    case 1:
                        FirmwareType = IsGolden ? EFirmwareType.VGTXGOL : EFirmwareType.VGTX;
                        break;
                    case 2:
                        FirmwareType = IsGolden ? EFirmwareType.VGRXGOL : EFirmwareType.VGRX;
                        break;
                    case 3:
                        FirmwareType = IsGolden ? EFirmwareType.VGMATRIXGOL : EFirmwareType.VGMATRIX;
                        break;
                    case 4:
                        FirmwareType = IsGolden ? EFirmwareType.VGMATRIXIOGOL : EFirmwareType.VGMATRIXIO;
                        break;
                    case 5:
                        FirmwareType = EFirmwareType.VGMATRIX_MICRO; //Programmer aka sync microcontroller
                        break;
                    case 6:
                        FirmwareType = IsGolden ? EFirmwareType.VGTX4XGOL : EFirmwareType.VGTX4X;
                        break;
                    case 7:
                        FirmwareType = IsGolden ? EFirmwareType.VGRX4XGOL : EFirmwareType.VGRX4X;
                        break;
                    case 8:
                        FirmwareType = IsGolden ? EFirmwareType.VGRX4X_ROUTERGOL : EFirmwareType.VGRX4X_ROUTER;
                        break;
                    case 11:
                        FirmwareType = IsGolden ? EFirmwareType.VGTX_WP_GOL : EFirmwareType.VGTX_WP;
                        break;
                    default:
                        break;
                }
			}
		}

		#endregion


    }
    
}
