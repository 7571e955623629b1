/*
 * Supplies fixed file names and paths derived from the running assembly. Version and
 * ReportBuilderExeFullPath read the executing assembly's version and folder, so ReportBuilder.exe
 * is looked for beside that assembly. AppZipFileName is rebuilt on each read from the current time
 * to the second, so two reads within the same second give the same name.
 */
using System;

namespace TrackerData
{
    using System.Reflection;
    using System.IO;

    public static class clsConfig
    {
        private const String C_URLsFileName = "url.xml";
        private const string C_ReportBuilderName = "ReportBuilder.exe";
        private const string C_ReportShortFileName = "info.xml";
        public const String C_AppZipFileName = "DebugInfos.zip";

        public static String Version { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }
        public static String AppZipFileName { get { return string.Format("{0}_{1}", DateTime.Now.ToString("yyMMdHHmmss"), C_AppZipFileName); } }
        public static String ReportBuilderExeFullPath { get { return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), C_ReportBuilderName); } }
        public static String ReportBuilderExeName { get { return C_ReportBuilderName; } }
        public static String ReportShortFileName { get { return C_ReportShortFileName; } }
        public static String URLsFileName { get { return C_URLsFileName; } }
    }
}
