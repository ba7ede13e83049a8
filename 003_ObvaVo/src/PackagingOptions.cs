/*
 * Gathers what can go into a deployable package and builds it. InitPackagingOptions scans resource
 * folders into lists of templates, menus, scripts and automatisation scripts, and fills a fixed
 * option list with every flag off. The boolean Value flags and SelectedMenu are read back when the
 * package is built. CreatePackage calls CreateFilesList, copies every listed file into a staging
 * folder under Packages, adds Settings.xml from the selected menu, zips the folder and removes the
 * staging copy. Problems are mostly reported through LogEvent rather than thrown, so one missing
 * or locked file does not stop the build.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ObvaVo
{
    public class PackagingOptions
    {
        /// <summary>
        /// Callers pass a format string and its arguments separately; Log forwards both
        /// unformatted, so substituting the tokens is left to the subscriber.
        /// </summary>
        public delegate void LogDelegate(string data, params string[] tokens);

        public event LogDelegate LogEvent;

        public void Log(string log, params string[] tokens)
        {
            // With no subscriber the message is dropped silently; otherwise a newline is appended
            // before it is raised.
            if (LogEvent != null)
            {
                LogEvent(log + Environment.NewLine, tokens);
            }
        }

        /// <summary>
        /// Filled only by CreateTemplates; each entry is a PackagingTemplate loaded from one XML
        /// file.
        /// </summary>
        public List<PackagingTemplate> Templates { get; protected set; }

        public List<string> AvailableMenus { get; protected set; }
        /// <summary>
        /// A file name taken from AvailableMenus; CreateSettingsFile appends it to
        /// Constants.PackagingPath and copies that file into the package as Settings.xml.
        /// </summary>
        public string SelectedMenu { get; set; }

        /// <summary>
        /// Pairs a script file name with its selection flag; CreateFilesList copies only entries
        /// whose Value is true.
        /// </summary>
        public List<MyKeyValuePair<string, bool>> AvailableScripts { get; protected set; }

        public List<MyKeyValuePair<string, bool>> AvailableAutomatedScripts { get; protected set; }

        /// <summary>
        /// Each text is both the label shown in AvailableOptions and the key matched by the switch
        /// in CreateFilesList, so renaming one renames both.
        /// </summary>
        private const string OptionIncludeSPI = "Include SPI to package";
        private const string OptionIncludeGOL = "Include GOL package";
        private const string OptionIncludePOD = "Include POD to package";
        private const string OptionIncludeMFP = "Include MFP to package";
        private const string OptionIncludeVHD = "Include VHD definitions for Dumps files.";
        private const string OptionIncludeSwitchClient = "Include Valvalin Control software";
        private const string OptionIncludePackagingTemplates = "Include Packaging templates";
        private const string OptionIncludeUsbTabInValvalinControl = "Show Usb Tab in Valvalin Control";
        private const string OptionIncludeScriptDoc = "Include scripts documentation";

        public List<MyKeyValuePair<string, bool>> AvailableOptions { get; protected set; }
        
        /// <summary>
        /// Static, so all instances share one list. Entries are either a path relative to the
        /// application folder, used for both source and target, or "absoluteSource|relativeTarget".
        /// CreateFilesList rebuilds it, and CreatePackage reads it right after.
        /// </summary>
        private static List<string> FilesList = new List<string>();

        public PackagingOptions()
        {
            Templates = new List<PackagingTemplate>();
            AvailableMenus = new List<string>();
            AvailableScripts = new List<MyKeyValuePair<string, bool>>();
            AvailableAutomatedScripts = new List<MyKeyValuePair<string, bool>>();
            AvailableOptions = new List<MyKeyValuePair<string, bool>>();
        }

        /// <summary>
        /// Each call discards earlier scan results and resets every script and option flag to
        /// false.
        /// </summary>
        public void InitPackagingOptions()
        {
            CreateTemplates();
            CreateAvailableMenus();
            CreateAvailableScripts();
            CreateAvailableAutomatisationScripts();
            CreateAvailableOptions();
        }

        private void CreateTemplates()
        {
            Templates.Clear();

            var path = Constants.ApplicationPath + @"\Resources\Packaging\";

            if (Directory.Exists(path))
            {
                // EndsWith here is case-sensitive, so a file ending in ".XML" is skipped, unlike
                // the menu scan below.
                var files =
                    Directory.EnumerateFiles(path).Where(file => file.EndsWith(".xml")).Select(file => file.GetFileName());

                foreach (var file in files)
                {
                    // Of the XML files, only those whose name contains "Package" in any letter
                    // case are loaded as templates.
                    if (file.Contains("Package", StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            Templates.Add(PackagingTemplate.Load(path + file));
                        }
                        catch (Exception ex)
                        {
                            // A file that fails to load is logged with its inner error, if any,
                            // and left out; the scan goes on with the next file.
                            Log("XML Parsing error in file {0}: {1}", path+file, ex.Message);
                            if (ex.InnerException != null)
                            {
                                Log("Details: {0}", ex.InnerException.Message);
                            }

                        }
                    }
                }
            }
        }

        private void CreateAvailableMenus()
        {
            AvailableMenus.Clear();

            var path = Constants.PackagingPath;

            if (Directory.Exists(path))
            {
                // Lowercasing first makes the suffix test case-insensitive, e.g. "ProdMenu.xml"
                // and "prodMENU.XML" both match.
                var files =
                    Directory.EnumerateFiles(path).Where(file => file.ToLower().EndsWith("menu.xml")).Select(file => file.GetFileName());

                foreach (var file in files)
                {
                    AvailableMenus.Add(file);
                }
            }
        }

        public void CreateAvailableScripts()
        {
            AvailableScripts.Clear();

            var path = Constants.ApplicationPath + @"\Resources\Scripts\";

            if (Directory.Exists(path))
            {
                var files =
                    Directory.EnumerateFiles(path).Where(file => file.EndsWith(".xml")).Select(file => file.GetFileName());

                foreach (var file in files)
                {
                    AvailableScripts.Add(new MyKeyValuePair<string, bool>(file, false));
                }
            }
        }

        public void CreateAvailableAutomatisationScripts()
        {
            AvailableAutomatedScripts.Clear();

            var path = Constants.ApplicationPath + @"\Resources\AutomatisationScripts\";

            if (Directory.Exists(path))
            {
                var files =
                    Directory.EnumerateFiles(path).Where(file => file.EndsWith(".xml")).Select(file => file.GetFileName());

                foreach (var file in files)
                {
                    AvailableAutomatedScripts.Add(new MyKeyValuePair<string, bool>(file, false));
                }
            }
        }

        public void CreateAvailableOptions()
        {
            // Clearing first makes a second call reset all choices; the insertion order is the
            // order in which CreateFilesList handles enabled options.
            AvailableOptions.Clear();

            AvailableOptions.Add(new MyKeyValuePair<string, bool>(OptionIncludeMFP, false));
            AvailableOptions.Add(new MyKeyValuePair<string, bool>(OptionIncludeSPI, false));
            AvailableOptions.Add(new MyKeyValuePair<string, bool>(OptionIncludeGOL, false));
            AvailableOptions.Add(new MyKeyValuePair<string, bool>(OptionIncludePOD, false));
            
            AvailableOptions.Add(new MyKeyValuePair<string, bool>(OptionIncludeVHD, false));
            AvailableOptions.Add(new MyKeyValuePair<string, bool>(OptionIncludeSwitchClient, false));
            AvailableOptions.Add(new MyKeyValuePair<string, bool>(OptionIncludePackagingTemplates, false));
            AvailableOptions.Add(new MyKeyValuePair<string, bool>(OptionIncludeUsbTabInValvalinControl, false));
            AvailableOptions.Add(new MyKeyValuePair<string, bool>(OptionIncludeScriptDoc, false));
        }

        /// <summary>
        /// Rebuilds FilesList from fixed program files, whole folders that are always copied, the
        /// selected scripts and the files each enabled option brings in. Folders that do not exist
        /// are skipped, with a warning for most options.
        /// </summary>
        public void CreateFilesList()
        {
            FilesList.Clear();

            var baseSC = Constants.ApplicationPath;
            // Targets start with a backslash and are relative to the package root, e.g.
            // "\SydaLix.exe" is read from Constants.ApplicationPath + "\SydaLix.exe" and written
            // to the staging folder + "\SydaLix.exe".
            string baseDST = @"\";

            // These names are listed whether or not they exist; CreatePackage logs and skips any
            // that are missing.
            FilesList.Add(baseDST + @"DotNetZip.dll");
            FilesList.Add(baseDST + @"SydaLix.exe");
            FilesList.Add(baseDST + @"SydaLix.exe.config");
            FilesList.Add(baseDST + @"ObvaVo.dll");
            FilesList.Add(baseDST + @"ObvaVo.dll.config");
            FilesList.Add(baseDST + @"MagCtrlLib.dll");
            FilesList.Add(baseDST + @"FreescaleHelper.exe");
            FilesList.Add(baseDST + @"JbcPlayer.exe");
            FilesList.Add(baseDST + @"JamPlayer.exe");

            var langFolderDST = baseDST + @"fr\";

            var folder = baseSC + langFolderDST;

            if (Directory.Exists(folder))
            {
                var scripts = Directory.EnumerateFiles(folder);

                // Every file of the fr folder is added with a relative path, e.g. "\fr\name.dll",
                // so it is copied from and to the same place.
                FilesList.AddRange(from @script in scripts select langFolderDST + @script.GetFileName());

            }

            var resourcesDST = baseDST + @"Resources\";

            #region Help

            var helpDST = resourcesDST + @"Help\";

            // This source comes from settings and may lie outside the application folder, so its
            // entries use the "source|target" form.
            var magUIHelpSC = ObvaVo.Properties.Settings.Default.PackagingMagUiDocPath + @"\";

            if (Directory.Exists(magUIHelpSC))
            {
                var scripts = Directory.EnumerateFiles(magUIHelpSC);

                // A file a.pdf in that folder becomes "<folder>\a.pdf|\Resources\Help\a.pdf".
                FilesList.AddRange(from @script in scripts select magUIHelpSC + @script.GetFileName() + "|" + helpDST + @script.GetFileName());
            }

            #endregion

            #region Images

            var imagesDST = resourcesDST + @"Images\";

            // Images and XML resources are copied in full from the application's own Resources
            // folder, with no selection.
            folder = baseSC + imagesDST;

            if (Directory.Exists(folder))
            {
                var images = Directory.EnumerateFiles(folder);

                FilesList.AddRange(from image in images select imagesDST + image.GetFileName());
            }

            #endregion

            #region XML

            var xmlDST = resourcesDST + @"XML\";

            folder = baseSC + xmlDST;

            if (Directory.Exists(folder))
            {
                var xmls = Directory.EnumerateFiles(folder);

                FilesList.AddRange(from xml in xmls select xmlDST + xml.GetFileName());
            }

            #endregion

            #region Scripts

            var scriptsDST = resourcesDST + @"Scripts\";

            // Only scripts ticked in AvailableScripts are listed; they are read from
            // Resources\Scripts under the application folder.
            foreach (var script in AvailableScripts)
            {
                if (script.Value)
                {
                    FilesList.Add(scriptsDST + script.Key);
                }
            }

            #endregion

            #region Auto Scripts

            var autoScriptsDST = resourcesDST + @"AutomatisationScripts\";

            foreach (var script in AvailableAutomatedScripts)
            {
                if (script.Value)
                {
                    FilesList.Add(autoScriptsDST + script.Key);
                }
            }

            #endregion

            #region Options

            // Each enabled option adds its own files; an option key with no matching case adds
            // nothing.
            foreach (var option in AvailableOptions)
            {
                if (option.Value)
                {
                    switch (option.Key)
                    {
                        #region Packaging folder

                        case OptionIncludePackagingTemplates:
                            {
                                // Copies every file in Resources\Packaging, not only the templates
                                // that loaded.
                                var packagingDST = resourcesDST + "Packaging" + @"\";

                                if (Directory.Exists(baseSC + packagingDST))
                                {
                                    var elements = Directory.EnumerateFiles(baseSC + packagingDST);

                                    FilesList.AddRange(from element in elements select packagingDST + element.GetFileName());

                                }

                            }
                            break;

                        #endregion

                        #region SwitchClient folder

                        case OptionIncludeSwitchClient:
                            {
                                // The executable is listed even when the help folder is missing;
                                // only the help files depend on that folder.
                                FilesList.Add(baseDST + @"ValvalinControl.exe");

                                var switchHelpSC = ObvaVo.Properties.Settings.Default.PackagingSwitchDocPath;

                                if (Directory.Exists(switchHelpSC))
                                {
                                    var elements = Directory.EnumerateFiles(switchHelpSC);

                                    // EnumerateFiles returns full paths, so each element is
                                    // already a usable source.
                                    FilesList.AddRange(from element in elements select element + "|" + resourcesDST + @"Help\" + element.GetFileName());
                                }
                                else
                                {
                                    Log("WARNING: Switch help path folder not found ({0})", ObvaVo.Properties.Settings.Default.PackagingSwitchDocPath);
                                }


                            }
                            break;

                        #endregion

                        #region VHD

                        case OptionIncludeVHD:
                            {
                                var originalPath = ObvaVo.Properties.Settings.Default.PackagingVHDPath;
                                var targetPath = resourcesDST + @"Def\";

                                if (Directory.Exists(originalPath))
                                {
                                    // Both file names are listed without checking that they exist.
                                    // Nothing is inserted between the setting {0} and the name
                                    // {1}, so the configured path needs its trailing separator.
                                    FilesList.Add(string.Format("{0}{1}|{2}{1}", 
                                    originalPath, 
                                    "PCpuRegistersRX.vhd",
                                    targetPath));

                                    FilesList.Add(string.Format("{0}{1}|{2}{1}",
                                    originalPath,
                                    "PCpuRegistersTX.vhd",
                                    targetPath));
                                }
                                else
                                {
                                    Log("WARNING: VHD source folder not found ({0})", originalPath);
                                }
                            }
                            break;

                        #endregion

                        #region POD

                        case OptionIncludePOD:
                            {
                                var originalPath = ObvaVo.Properties.Settings.Default.PackagingPODPath;
                                var targetPath = resourcesDST + @"Firmware\";

                                if (Directory.Exists(originalPath))
                                {
                                    var pods = Directory.EnumerateFiles(originalPath);

                                    foreach (var pod in pods)
                                    {
                                        var podFileName = pod.GetFileName();

                                        // The test is on the whole lowercased path, so a file is
                                        // taken when "vg.pod" appears anywhere in it, in any
                                        // letter case.
                                        if (pod.ToLower().Contains("vg.pod"))
                                        {
                                            // Source and target share the file name; every
                                            // firmware option targets Resources\Firmware in the
                                            // package.
                                            FilesList.Add(string.Format("{0}{1}|{2}{1}", 
                                            originalPath, 
                                            podFileName,
                                            targetPath));
                                        }
                                        
                                    }

                                }
                                else
                                {
                                    Log("WARNING: Programmer board's firmware (POD) folder not found ({0}).", originalPath);
                                }
                            }
                            break;

                        #endregion

                        #region GOL

                        case OptionIncludeGOL:
                            {
                                var originalPath = ObvaVo.Properties.Settings.Default.PackagingGOLPath;
                                var targetPath = resourcesDST + @"Firmware\";

                                if (Directory.Exists(originalPath))
                                {
                                    var golEntries = Directory.EnumerateFiles(originalPath);

                                    foreach (var golEntry in golEntries)
                                    {
                                        var golFileName = golEntry.GetFileName();

                                        // Like the POD filter, this checks the full path, so the
                                        // folder part of the setting takes part in the match.
                                        if (golEntry.ToLower().Contains("gol"))
                                        {
                                            FilesList.Add(string.Format("{0}{1}|{2}{1}",
                                            originalPath,
                                            golFileName,
                                            targetPath));
                                        }
                                    }

                                }
                                else
                                {
                                    Log("WARNING: Golden firmware's folder not found ({0})", originalPath);
                                }
                            }
                            break;

                        #endregion

                        #region SPI

                        case OptionIncludeSPI:
                            {
                                var originalPath = ObvaVo.Properties.Settings.Default.PackagingSPIPath;
                                var targetPath = resourcesDST + @"Firmware\";

                                if (Directory.Exists(originalPath))
                                {
                                    var spiEntries = Directory.EnumerateFiles(originalPath);

                                    foreach (var spiEntry in spiEntries)
                                    {
                                        var spiFilename = spiEntry.GetFileName();

                                        if (spiEntry.ToLower().Contains("spi"))
                                        {
                                            FilesList.Add(string.Format("{0}{1}|{2}{1}",
                                            originalPath,
                                            spiFilename,
                                            targetPath));
                                        }
                                    }

                                }
                                else
                                {
                                    Log("WARNING: SPI folder not found ({0})", originalPath);
                                }
                            }
                            break;

                        #endregion

                        #region MFP

                        case OptionIncludeMFP:
                            {
                                var originalPath = ObvaVo.Properties.Settings.Default.PackagingMFPPath;
                                var targetPath = resourcesDST + @"Firmware\";

                                if (Directory.Exists(originalPath))
                                {
                                    var mfpEntries = Directory.EnumerateFiles(originalPath);

                                    foreach (var mfpEntry in mfpEntries)
                                    {
                                        var mfpFilename = mfpEntry.GetFileName();

                                        if (mfpEntry.ToLower().Contains("mfp"))
                                        {
                                            FilesList.Add(string.Format("{0}{1}|{2}{1}",
                                            originalPath,
                                            mfpFilename,
                                            targetPath));
                                        }
                                    }

                                }
                                else
                                {
                                    Log("WARNING: MFP folder not found ({0})", originalPath);
                                }
                            }
                            break;

                        #endregion

                        #region UsbSettings

                        case OptionIncludeUsbTabInValvalinControl:
                            {
                                var resourcesSettingsDST = resourcesDST + @"Switch\";
                                var prodSwitchSettingsSC = resourcesSettingsDST + @"SwitchSettingsProdMode.xml";

                                if (File.Exists(Constants.ApplicationPath + prodSwitchSettingsSC))
                                {
                                    // Copies the production settings file and renames it in the
                                    // package:
                                    // "<app>\Resources\Switch\SwitchSettingsProdMode.xml|\Resources\Switch\SwitchSettings.xml".
                                    FilesList.Add(string.Format("{3}{0}{1}|{0}{2}", 
                                                                resourcesSettingsDST, 
                                                                "SwitchSettingsProdMode.xml",
                                                                "SwitchSettings.xml", 
                                                                Constants.ApplicationPath));
                                }
                                else
                                {
                                    Log("WARNING: Switch settings file not found ({0})", prodSwitchSettingsSC);
                                }

                            }
                            break;

                        #endregion

                        #region ScriptDoc

                        case OptionIncludeScriptDoc:
                            {
                                var scriptHelpSC = ObvaVo.Properties.Settings.Default.PackagingScriptDocPath + @"\";
                                var scriptsResourcesDST = resourcesDST + @"Help\";

                                // Unlike the other options, a missing documentation folder adds
                                // nothing and logs nothing.
                                if (Directory.Exists(scriptHelpSC))
                                {
                                    var entries = Directory.EnumerateFiles(scriptHelpSC);

                                    FilesList.AddRange(from entry in entries select entry + "|" + scriptsResourcesDST + entry.GetFileName());

                                }

                            }
                            break;

                        #endregion
                    }

                }
            }

            #endregion 
            
        }
        
        /// <summary>
        /// Builds the package named packageName: stages files under Packages\&lt;packageName&gt;,
        /// writes the settings file, zips, removes the staging folder and hands the Packages folder
        /// to Process.Start. selfExtract is passed straight to ZipUtil.ZipFolder.
        /// </summary>
        public void CreatePackage(string packageName, bool selfExtract)
        {

            // The file list is rebuilt on every call so it reflects the current flags.
            CreateFilesList();

            var baseSC = Constants.ApplicationPath;

            var baseDST = Constants.ApplicationPath + @"Packages\" + packageName + @"\";

            // An existing staging folder is deleted so files from an earlier build don't end up in
            // the new zip; if the delete fails, the build stops with a hint in the log.
            if (Directory.Exists(baseDST))
            {
                try
                {
                    Directory.Delete(baseDST, true);
                    // When the folder did not exist, nothing is created here; the per-file
                    // CreateDirectory below and CreateSettingsFile make folders as needed.
                    Directory.CreateDirectory(baseDST);
                    Directory.CreateDirectory(baseDST + @"\Resources");
                    Directory.CreateDirectory(baseDST + @"\Resources\Firmware");
                }
                catch (Exception ex)
                {
                    Log(ex.Message);
                    Log("Normally this happens when you have a Windows Explorer opened at the unzipped folder ({0}) of the package you want to re-create. Just close this folder and try again.", baseDST);
                    return;
                }
            }

            foreach (var file in FilesList)
            {
                string src;
                string dst;
                // An entry with one "|" and text on both sides gives two parts, e.g.
                // "<src>\a.vhd|\Resources\Def\a.vhd": the source is used as given and the target
                // goes under the staging folder. Any other entry is treated as relative to both
                // the application and staging folders.
                var parts = file.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Count() == 2)
                {
                    src = parts[0];
                    dst = baseDST + parts[1];
                }
                else
                {
                    src = baseSC + file;
                    dst = baseDST + file;
                }

                // Creating the target folder first lets File.Copy succeed for nested targets such
                // as Resources\Help.
                var folderPath = dst.GetFolder();

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                // Missing sources and copy errors are logged per file and the loop goes on, so the
                // zip can be built with files absent.
                if (File.Exists(src))
                {
                    try
                    {
                        File.Copy(src, dst, true);
                        Log("File: {0} copied", dst);
                    }
                    catch (Exception ex)
                    {
                        Log(ex.Message);
                    }
                }
                else
                {
                    Log("File: {0} not found (skipped)", src);
                }
            }

            // Runs after the copy loop, so the selected menu ends up as
            // Resources\Settings\Settings.xml inside the zip.
            CreateSettingsFile(packageName);

            Log("Settings File created");

            var zipFilePath = Constants.ApplicationPath + @"\Packages\" + packageName;

            // Zips the staging folder; the output path is built from packageName under Packages,
            // and any extension or self-extract handling is left to ZipUtil.
            ZipUtil.ZipFolder(baseDST, zipFilePath, selfExtract);

            Log("Zip file {0} created!", zipFilePath);

            try
            {
                // Removing the staging copy leaves only the zip; a failure here is only logged.
                Directory.Delete(baseDST, true);
            }
            catch (Exception ex)
            {
                Log(ex.Message);                
            }
            

            Process.Start(Constants.ApplicationPath + @"\Packages");
        }

        private void CreateSettingsFile(string packageName)
        {
            var destinationPath = Constants.ApplicationPath + @"Packages\" + packageName + @"\Resources\Settings\";

            // CreateDirectory does nothing for an existing folder, so this works whether or not
            // CreatePackage already made Resources.
            Directory.CreateDirectory(destinationPath);

            try
            {
                // If SelectedMenu is null or names a missing file, the copy throws and the error
                // is only logged, so the package is built without Settings.xml.
                File.Copy(Constants.PackagingPath + SelectedMenu,
                    destinationPath + @"Settings.xml", true);
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
        }
    }
}
