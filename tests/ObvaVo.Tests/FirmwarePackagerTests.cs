using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Ionic.Zip;
using ObvaVo.Properties;
using Xunit;

namespace ObvaVo.Tests
{
    /// <summary>
    /// The packager builds a package zip from the shipped template and folders made here.
    /// </summary>
    [Collection("Settings")]
    public class FirmwarePackagerTests : IDisposable
    {
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "fwpack_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The script is placed in the application's own Scripts folder so that a template taking
        /// "All" scripts picks it up.
        /// </summary>
        private readonly string _Script = Constants.ApplicationPath + "Resources\\Scripts\\packager_test.xml";

        public FirmwarePackagerTests()
        {
            Directory.CreateDirectory(_Folder);
            Directory.CreateDirectory(Constants.ApplicationPath + "Resources\\Scripts");
            // The smallest script file the packager is given here.
            File.WriteAllText(_Script, "<Script />");
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
            File.Delete(_Script);
            // The package is written under the application's Packages folder, outside the test
            // folder, so it is deleted on its own.
            File.Delete(Constants.ApplicationPath + "Packages\\PackagerTest.zip");
        }

        [Fact]
        public void ThePackageHoldsTheProgramAndWhatTheTemplateSelects()
        {
            File.WriteAllText(Path.Combine(_Folder, "rack_1.2.mfp"), "package");
            File.WriteAllText(Path.Combine(_Folder, "notes.txt"), "notes");
            // The trailing "/" lets the setting be joined directly with a file name.
            Settings.Default.PackagingMFPPath = _Folder + "/";
            Settings.Default.PackagingMagUiDocPath = Path.Combine(_Folder, "doc");
            var options = new PackagingOptions();
            string log = "";
            // Each log event is formatted and appended. The "Zip file" message is checked at the
            // end.
            options.LogEvent += (data, tokens) => log += string.Format(data, tokens);
            options.InitPackagingOptions();

            // As the packager page applies a template: its menu, its options and its scripts.
            PackagingTemplate template = options.Templates.Single(item => item.Name == "Standard");
            options.SelectedMenu = template.MenuLayout.Name;
            foreach (var option in options.AvailableOptions)
                option.Value = template.Misc.Any(item => item.Show && option.Key.Contains(item.Name));
            foreach (var script in options.AvailableScripts)
                script.Value = template.AttScripts == "All";
            // The last step opens the Packages folder with the shell, which this machine has not.
            Assert.Throws<Win32Exception>(() => options.CreatePackage("PackagerTest", false));

            using (ZipFile zip = ZipFile.Read(Constants.ApplicationPath + "Packages\\PackagerTest.zip"))
            {
                Assert.Contains("SydaLix.exe", zip.EntryFileNames);
                Assert.Contains("Resources/Firmware/rack_1.2.mfp", zip.EntryFileNames);
                // Only the .mfp from the folder goes into Firmware; the .txt beside it is left
                // out.
                Assert.DoesNotContain("Resources/Firmware/notes.txt", zip.EntryFileNames);
                Assert.Contains("Resources/Scripts/packager_test.xml", zip.EntryFileNames);
                Assert.Contains("Resources/Settings/Settings.xml", zip.EntryFileNames);
            }
            Assert.Contains("Zip file", log);
        }
    }
}
