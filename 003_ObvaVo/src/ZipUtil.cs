using System;
using Ionic.Zip;

namespace ObvaVo
{
    public static class ZipUtil
    {
        /// <summary>
        /// With selfExtract, zipName serves both as the output .exe name and as the extract folder,
        /// and SydaLix.exe from that folder is launched after a quiet extraction. Otherwise ".zip" is
        /// appended to zipName.
        /// </summary>
        public static void ZipFolder(String FolderName, String zipName, bool selfExtract)
        {
            using (ZipFile zip = new ZipFile())
            {
                zip.AddDirectory(FolderName);
                if (selfExtract)
                {
                    SelfExtractorSaveOptions options = new SelfExtractorSaveOptions();
                    options.PostExtractCommandLine = "\"" + zipName + "\\SydaLix.exe\"";
                    options.Quiet = true;
                    options.DefaultExtractDirectory = zipName;
                    zip.SaveSelfExtractor(zipName + ".exe", options);
                }
                else
                {
                    zip.Save(zipName + ".zip");
                }
            }
        }

        public static void ExtractFile(String file, String folderName)
        {
            using (ZipFile zip = new ZipFile(file))
            {
                // Existing files in the target folder are overwritten without prompting.
                zip.ExtractAll(folderName, ExtractExistingFileAction.OverwriteSilently);
            }
        }
    }
}
