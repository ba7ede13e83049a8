namespace ObvaVo
{
    /// <summary>
    /// File name and folder of a path; both '\' and '/' separate the parts.
    /// </summary>
    public static class FileEx
    {
        public static string GetFileName(this string path)
        {
            return path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }

        /// <summary>
        /// The folder of the path, without the last separator ("" when the path has none).
        /// </summary>
        public static string GetFolder(this string path)
        {
            int index = path.LastIndexOfAny(new[] { '\\', '/' });
            return index < 0 ? "" : path.Substring(0, index);
        }
    }
}
