using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Reflection;
using Ionic.Zip;
using ObvaVo.Properties;
using ObvaVo.SydaLix.ViewModel;
using Xunit;

namespace ObvaVo.Tests
{
    /// <summary>
    /// Files ticked in a folder are injected into a package zip.
    /// </summary>
    [Collection("Settings")]
    public class FirmwareInjectorTests : IDisposable
    {
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "fwinject_" + Guid.NewGuid().ToString("N"));

        public FirmwareInjectorTests()
        {
            Directory.CreateDirectory(Path.Combine(_Folder, "files"));
            // The view model saves the settings, and Mono writes a setting not read yet as empty:
            // read them all first.
            foreach (SettingsProperty property in Settings.Default.Properties)
                GC.KeepAlive(Settings.Default[property.Name]);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
            // Back to the defaults, for the tests after this one.
            Settings.Default.Reset();
        }

        [Fact]
        public void TickedFilesGoIntoTheirFolderOfThePackage()
        {
            string package = Path.Combine(_Folder, "package.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("SydaLix.exe", "program");
                zip.AddEntry("Resources/Firmware/vgrx.spi", "old");
                zip.Save(package);
            }
            string files = Path.Combine(_Folder, "files");
            File.WriteAllText(Path.Combine(files, "vgrx.spi"), "new");
            File.WriteAllText(Path.Combine(files, "notes.txt"), "notes");
            File.WriteAllText(Path.Combine(files, "tool.dll"), "tool");
            File.WriteAllText(Path.Combine(files, "skipped.doc"), "skipped");

            var injector = new FirmwareInjectorViewModel(null, null) { ValvalinPackage = package, FirmwareFolder = files };
            foreach (var info in injector.FileList)
                info.Inject = !info.FileName.EndsWith("skipped.doc");
            // RelayCommand.Execute names WPF's Application: run the command's action itself. Its
            // last step opens the folder with the shell, which this machine has not.
            var inject = (Action<object>)typeof(RelayCommand).GetField("_execute", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(injector.Inject);
            Assert.Throws<Win32Exception>(() => inject(null));

            using (ZipFile zip = ZipFile.Read(package))
            {
                Assert.Equal(new[] { "SydaLix.exe", "Resources/Firmware/vgrx.spi", "Resources/Help/notes.txt", "Resources/Extra/tool.dll" }, zip.EntryFileNames);
                using (var stream = new MemoryStream())
                {
                    zip["Resources/Firmware/vgrx.spi"].Extract(stream);
                    Assert.Equal("new", System.Text.Encoding.ASCII.GetString(stream.ToArray()));
                }
            }
        }
    }
}
