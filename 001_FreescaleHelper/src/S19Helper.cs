/*
 * Wraps S19Image in two static file-level operations. Generation reads the S19 text, loads it into
 * a 64 KiB image and copies the interrupt vectors into the bootloader table. It then rejects
 * images with data outside the memory range, renders the MCF script and optionally saves it.
 * Validation finds the CHECKSUM line and compares its hex value with a checksum recomputed over
 * the file text.
 */
using System;
using System.IO;

namespace FreescaleHelper
{
    /// <summary>
    /// Class to generate Mcf files
    /// </summary>
    public class S19Helper
    {

        #region New method

        /// <summary>
        /// Default constructor
        /// </summary>
        public S19Helper()
        {
        }

        /// <summary>
        /// Generate MCF file from S19
        /// </summary>
        /// <param name="strS19FilePath">S19 file path</param>
        /// <param name="strMcfFilePath">MCF file path</param>
        /// <param name="byteProduct">Product</param>
        /// <param name="byteMajor">Major version</param>
        /// <param name="byteMinor">Minor version</param>
        /// <param name="uintBuildNumber">Build number</param>
        /// <returns>MCF content</returns>
        public static string GenerateMcfFileFromS19File(string strS19FilePath, string strMcfFilePath, byte byteProduct, byte byteMajor, byte byteMinor, ushort uintBuildNumber)
        {
            try
            {
                string strS19 = My.MyProject.Computer.FileSystem.ReadAllText(strS19FilePath);
                var Image = new S19Image();
                Image.LoadFromS19String(strS19);
                // Must follow loading, since Data and Flag are empty until then. It must also
                // precede CheckImage: clearing the flags of the interrupt table at 0xFFC0–0xFFFF
                // keeps the vector at 0xFFFF from failing the range check, and the copied table is
                // flagged 2, which CheckImage ignores.
                Image.SetupVectorTable();
                if (Image.CheckImage() == false)
                    throw new Exception("CheckImage failed.");
                else
                {
                    var strMcf = Image.GenerateMcfString(byteProduct, byteMajor, byteMinor, uintBuildNumber);
                    // A null or empty path skips writing but still returns the script; an existing
                    // file is overwritten.
                    if (!string.IsNullOrEmpty(strMcfFilePath))
                        My.MyProject.Computer.FileSystem.WriteAllText(strMcfFilePath, strMcf, false);
                    return strMcf;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("ProcessS19File Error : " + ex.Message);
            }
        }

        /// <summary>
        /// Validate mcf file
        /// </summary>
        /// <param name="strMcfFilePath">Path</param>
        /// <returns>True if success</returns>
        public static bool ValidateMcfFile(string strMcfFilePath)
        {
            try
            {
                string strMcf = My.MyProject.Computer.FileSystem.ReadAllText(strMcfFilePath);
                // Only CRLF ends a line here and in ComputeCheckSum, so a file saved with bare LF
                // endings reads as one line and is reported corrupted.
                foreach (string strLine in strMcf.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (strLine.Trim().ToUpper().StartsWith("CHECKSUM "))
                    {
                        // The first CHECKSUM line wins; "CHECKSUM 1A2B" compares against 0x1A2B,
                        // and a missing value throws, rewrapped below.
                        return S19Image.ValidateCheckSum(strMcf, ushort.Parse(strLine.Trim().Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries)[1], System.Globalization.NumberStyles.HexNumber));
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("ValidateMcfFile Error : " + ex.Message);
            }
        }

        #endregion

    }
}
