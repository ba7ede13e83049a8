using System;

namespace ObvaVo
{
    /// <summary>
    /// Folders of the program. Every path ends with a backslash, so callers append file or folder
    /// names to it.
    /// </summary>
    public static class Constants
    {
        public static readonly string ApplicationPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + "\\";

        public static readonly string HelpPath = ApplicationPath + "Doc\\";

        public static readonly string PackagingPath = ApplicationPath + "Resources\\Packaging\\";

        public static readonly string ProductionPath = ApplicationPath + "Resources\\Production\\";

        public static readonly string ResourcesAutomatisationPath = ApplicationPath + "Resources\\AutomatisationScripts\\";

        public static readonly string ResourcesXmlPath = ApplicationPath + "Resources\\Xml\\";

        public static readonly string ScriptPath = ApplicationPath + "Resources\\Scripts\\";
    }
}
