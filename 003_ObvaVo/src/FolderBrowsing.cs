/*
 * Provides two static helpers for the UI. One lets the user pick a folder, starting from basePath
 * when it exists and from the application path otherwise, and returns null on cancel. The other
 * reads an image's pixel size and, when either side exceeds 512, points the caller at a
 * 128-pixel-wide PNG copy saved next to the original.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Windows.Media.Imaging;

namespace ObvaVo
{
    public static class UiHelper
    {
        /// <summary>
        /// Background colours offered for switch zones (names that ColorConverter reads).
        /// </summary>
        public static readonly string[] ColorsList = new string[]
        {
            "LightBlue", "LightGreen", "LightPink", "LightSalmon", "LightSkyBlue", "LightYellow",
            "Khaki", "Lavender", "PaleGreen", "PaleTurquoise", "Plum", "Wheat",
        };

        /// <summary>
        /// Show a folder browser dialog based on description
        /// returns the path or null on cancel
        /// </summary>
        /// <param name="description"></param>
        /// <param name="basePath">MUST END WITH \\</param>
        /// <returns></returns>
        public static string BrowseForFile(string description, string basePath)
        {
            var fbd = new FolderBrowserDialog();

            fbd.ShowNewFolderButton = true;
            fbd.Description = description;
            if (Directory.Exists(basePath))
                fbd.SelectedPath = basePath;
            else
                fbd.SelectedPath = Constants.ApplicationPath;

            var result = fbd.ShowDialog();
            if (result == DialogResult.OK)
            {
                // SelectedPath has no trailing separator, so one is appended to match the basePath
                // convention and let callers concatenate file names directly.
                return fbd.SelectedPath + @"\";
            }

            return null;

        }
    }

    public static class ImageHelper
    {
        public static string ResizeFile(string fileName)
        {
            string ret = fileName;
            var attr = new BitmapImage();
            attr.BeginInit();
            attr.UriSource = new Uri(fileName);
            attr.CreateOptions = BitmapCreateOptions.None;
            attr.CacheOption = BitmapCacheOption.Default;
            attr.EndInit();
            if (attr.PixelWidth > 512 || attr.PixelHeight > 512)
            {

                // The copy is named after the full original name, so photo.jpg becomes
                // photo.jpg.resized.png. An existing file of that name is returned as is, without
                // being regenerated.
                ret = fileName + ".resized.png";
                //Create the new resized image
                if (!File.Exists(ret))
                {
                    var bi = new BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri(fileName);
                    bi.CreateOptions = BitmapCreateOptions.None;
                    bi.CacheOption = BitmapCacheOption.Default;
                    bi.DecodePixelWidth = 128;
                    // The height keeps the aspect ratio for the fixed width of 128. A 1024x768
                    // source gives 128*768/1024 = 96, so a 128x96 PNG is written.
                    bi.DecodePixelHeight = (int)(128d * attr.PixelHeight / attr.PixelWidth);
                    bi.EndInit();

                    using (var fileStream = new FileStream(ret, FileMode.Create))
                    {
                        BitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bi));
                        encoder.Save(fileStream);
                    }
                }
            }
            else
            { ret = fileName; }

            return ret;
        }
    }
}
