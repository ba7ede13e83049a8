using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ObvaVo.Tests
{
    /// <summary>
    /// Job 14's Subversion side: SvnConsole runs the svn client on a file:// repository made here.
    /// </summary>
    public class FirmwareSvnTests : IDisposable
    {
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "fwsvn_" + Guid.NewGuid().ToString("N"));

        public FirmwareSvnTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public void SvnConsoleReadsTheRevisionAndExportsAFile()
        {
            string repository = Path.Combine(_Folder, "repo");
            using (Process svnadmin = Process.Start(new ProcessStartInfo("svnadmin", "create \"" + repository + "\"") { UseShellExecute = false }))
            {
                svnadmin.WaitForExit();
            }
            string root = new Uri(repository).AbsoluteUri + "/";
            File.WriteAllText(Path.Combine(_Folder, "vgrx.spi"), "firmware");
            Assert.True(SvnConsole.IsSupported());
            Assert.True(SvnConsole.SendCommand("import -m init \"" + Path.Combine(_Folder, "vgrx.spi") + "\" \"" + root + "Trunk/vgrx.spi\"", null, null));

            // The calls of FirmwareFileInfo.SvnExport: "info" for the revision, then "export".
            var lines = new List<string>();
            Assert.True(SvnConsole.SendCommand("info \"" + root + "Trunk/vgrx.spi\"", lines.Add, null));
            Assert.Contains("Revision: 1", lines);
            Assert.True(SvnConsole.SendCommand(string.Format("export --force \"{0}{1}{2}\" \"{3}{4}\"", root, "Trunk/vgrx.spi", "@1", _Folder + "/", "vgrx_1.spi"), null, null));
            Assert.Equal("firmware", File.ReadAllText(Path.Combine(_Folder, "vgrx_1.spi")));

            var errors = new List<string>();
            Assert.False(SvnConsole.SendCommand("export \"" + root + "Trunk/missing.spi\" \"" + _Folder + "/missing.spi\"", lines.Add, errors.Add));
            Assert.NotEmpty(errors);
        }
    }
}
