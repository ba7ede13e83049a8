using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using ObvaVo.Properties;
using Xunit;

namespace ObvaVo.Tests
{
    /// <summary>
    /// FirmwareFile reads each kind of firmware file the program makes, and
    /// FirmwarePackage reads the ReadMe.txt of an .mfp package.
    /// </summary>
    public class FirmwareFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test works in a folder of its own.
        /// Dispose deletes that folder with everything in it.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "fwfile_" + Guid.NewGuid().ToString("N"));

        public FirmwareFileTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        /// <summary>
        /// The entries come in pairs: an entry name, then its text. An odd count indexes past the
        /// end of the array.
        /// </summary>
        private string Zip(string name, params string[] entries)
        {
            string path = Path.Combine(_Folder, name);
            using (var zip = new ZipFile())
            {
                for (int i = 0; i < entries.Length; i += 2)
                    zip.AddEntry(entries[i], entries[i + 1]);
                zip.Save(path);
            }
            return path;
        }

        [Fact]
        public void ABinaryFileIsReadFromItsTrailer()
        {
            // As SpiFileCreatorControl.CreateFirmwareFile lays it out: the firmware padded to 256
            // bytes, then product, major, minor, (eeprom data and version,) build on four bytes.
            string spi = Path.Combine(_Folder, "vgrx.spi");
            // The four build bytes are read big-endian: 00 00 01 02 gives 0x0102. This trailer
            // carries no eeprom bytes, and the eeprom version then reads 255.255.255.
            File.WriteAllBytes(spi, new byte[256].Concat(new byte[] { 2, 1, 9, 0, 0, 0x01, 0x02 }).ToArray());
            var file = new FirmwareFile(spi);
            Assert.Equal(new Version(2, 1, 9, 0x0102), file.FirmwareVersion);
            Assert.Equal(new Version(255, 255, 255), file.EepromVersion);
            Assert.Equal(EFirmwareType.VGRX, file.FirmwareType);

            string gol = Path.Combine(_Folder, "vgrx4.gol");
            File.WriteAllBytes(gol, new byte[256 + 2048].Concat(new byte[] { 7, 3, 4, 1, 2, 3, 0, 0, 0, 5 }).ToArray());
            file = new FirmwareFile(gol);
            Assert.Equal(new Version(7, 3, 4, 5), file.FirmwareVersion);
            Assert.Equal(new Version(1, 2, 3), file.EepromVersion);
            Assert.Equal(EFirmwareType.VGRX4XGOL, file.FirmwareType);
        }

        [Fact]
        public void TheMajorNumberGivesTheTypeOfTheProductThatTheSpiFileCreatorMakesForIt()
        {
            // SpiFileCreatorControl.EBinProject: 1 Titan, 2 Ruby, 3 SwitchBackPlane, 4 SwitchIoCard,
            // 5 SwitchMicro, 6 Titan4, 7 Ruby4, 8 Ruby4Router, 11 WallPlate; a .gol is the golden build.
            var types = new[]
            {
                (1, EFirmwareType.VGTX, EFirmwareType.VGTXGOL),
                (2, EFirmwareType.VGRX, EFirmwareType.VGRXGOL),
                (3, EFirmwareType.VGMATRIX, EFirmwareType.VGMATRIXGOL),
                (4, EFirmwareType.VGMATRIXIO, EFirmwareType.VGMATRIXIOGOL),
                (5, EFirmwareType.VGMATRIX_MICRO, EFirmwareType.VGMATRIX_MICRO),
                (6, EFirmwareType.VGTX4X, EFirmwareType.VGTX4XGOL),
                (7, EFirmwareType.VGRX4X, EFirmwareType.VGRX4XGOL),
                (8, EFirmwareType.VGRX4X_ROUTER, EFirmwareType.VGRX4X_ROUTERGOL),
                (11, EFirmwareType.VGTX_WP, EFirmwareType.VGTX_WP_GOL),
            };
            foreach (var (major, normal, golden) in types)
            {
                foreach (string extension in new[] { ".spi", ".gol" })
                {
                    string path = Path.Combine(_Folder, "file" + major + extension);
                    // Only the first byte, the product, changes from case to case. Product 5 gives
                    // the same type for both extensions.
                    File.WriteAllBytes(path, new byte[256].Concat(new byte[] { (byte)major, 1, 0, 0, 0, 0, 1 }).ToArray());
                    Assert.Equal(extension == ".gol" ? golden : normal, new FirmwareFile(path).FirmwareType);
                }
            }
        }

        [Fact]
        public void AnMcfFileMadeFromAnS19IsReadWithItsVersion()
        {
            string s19 = Path.Combine(_Folder, "micro.s19");
            File.WriteAllText(s19, "S107800011223344CE\r\nS105FFFE80007D\r\nS90380007C\r\n");
            string mcf = Path.Combine(_Folder, "vgmatrixmicro.mcf");
            // The version arguments come back unchanged: product 5, major 1, minor 12, build
            // 0x123.
            FreescaleHelper.S19Helper.GenerateMcfFileFromS19File(s19, mcf, 5, 1, 12, 0x123);

            var file = new FirmwareFile(mcf);
            Assert.Equal(new Version(5, 1, 12, 0x123), file.FirmwareVersion);
            Assert.Equal(EFirmwareType.VGMATRIX_MICRO, file.FirmwareType);
        }

        [Fact]
        public void ScalerAndVgaZipsAreExtractedAndReadFromTheirVersionFile()
        {
            // The version is read from the Revision.txt line. The .jbc entry is extracted to a
            // file that the test reads back.
            var scaler = new FirmwareFile(Zip("rxplus.scaler", "rxplus.jbc", "jbc", "Revision.txt", "Version: 9.1.2.3"));
            Assert.Equal(new Version(9, 1, 2, 3), scaler.FirmwareVersion);
            Assert.Equal(EFirmwareType.VGSCALER, scaler.FirmwareType);
            Assert.Equal("jbc", File.ReadAllText(scaler.ExtractedScalerFirmwarePath));

            // Version.txt may hold a name line before its Version: line. The driver and the
            // firmware are extracted to two separate paths.
            var vga = new FirmwareFile(Zip("vga-tx.vmf", "isp_driver.hex", "driver", "vga-tx.hex", "firmware", "Version.txt", "VGA-TX\r\nVersion: 3.0.1.7"));
            Assert.Equal(new Version(3, 0, 1, 7), vga.FirmwareVersion);
            Assert.Equal(EFirmwareType.VGA, vga.FirmwareType);
            Assert.Equal("driver", File.ReadAllText(vga.ExtractedVgaDriverPath));
            Assert.Equal("firmware", File.ReadAllText(vga.ExtractedVgaFirmwarePath));
        }

        [Fact]
        public void TheMicroControllerFirmwareIsTakenFromAPackageOfTheFirmwareFolder()
        {
            // An automated script names the firmware by its type; the micro-controller's has no
            // file name of its own, so it comes out of an .mfp package.
            Zip("Rack_1.2.mfp", "vgmatrixmicro_5.1.mcf", "mcf");
            // Settings.Default is shared by the whole process, so the old location is put back at
            // the end.
            string location = Settings.Default.Production_FirmwareLocation;
            Settings.Default.Production_FirmwareLocation = _Folder + "/";
            // The expected path joins the setting and the entry name directly. The trailing "/"
            // added above is what separates them.
            Assert.Equal(_Folder + "/vgmatrixmicro_5.1.mcf", FirmwareFile.GetFirmwareFullPathAndFileName(EFirmwareType.VGMATRIX_MICRO));
            // The .mcf entry is extracted into the firmware folder itself, next to the package.
            Assert.Equal("mcf", File.ReadAllText(Path.Combine(_Folder, "vgmatrixmicro_5.1.mcf")));
            Settings.Default.Production_FirmwareLocation = location;
        }

        [Fact]
        public void AnMfpPackageGivesItsVersionAndItsReadMeTheTypesOfItsFiles()
        {
            // The ReadMe.txt of MultiFilePackageViewModel.CreateFirmwarePackage.
            string readme = "Package Rack\r\nVersion 1.2\r\nMagUI 2.5.0.0\r\nFiles:\r\n"
                + "VGRX4X (vgrx4.spi)\r\n\tFirmware Version: 7.3.4.5\r\n\tEeprom Version: 1.2.3\r\n"
                + "VGMATRIX_MICRO (vgmatrixmicro.mcf)\r\n\tFirmware Version: 5.1.12.291\r\n";
            // The package's version is taken from the "Version 1.2" line of its ReadMe.txt, not
            // from its file name.
            Assert.Equal(new Version(1, 2), new FirmwareFile(Zip("Rack_1.2.mfp", "ReadMe.txt", readme)).FirmwareVersion);

            // The ReadMe text is parsed directly here, with null for the first argument. The files
            // keep their listed order, each typed by the name before its parentheses.
            var package = new FirmwarePackage(null, readme);
            Assert.Equal(new[] { EFirmwareType.VGRX4X, EFirmwareType.VGMATRIX_MICRO }, package.Files.Select(item => item.FirmwareType).ToArray());
        }
    }
}
