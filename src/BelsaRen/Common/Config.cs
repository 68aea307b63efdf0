using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace BelsaRen.Common
{
    public static class Config
    {
        public static bool IsRunInDemo { get; set; }

        public static string Channel { get; set; } = string.Empty;

        public static BitmapImage OnlineBackground { get; set; }

        /// <summary>
        /// The program's data folder, named after its AssemblyTitle.
        /// </summary>
        public static readonly string DataDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NorleRioInstaller");

        public static readonly string LogsDir = Path.Combine(DataDir, "logs");

        public static readonly string InstallerLogFile = Path.Combine(LogsDir, "installer.log");

        /// <summary>
        /// The log sent when an install fails: this program's own log, the only one written.
        /// </summary>
        public static readonly string InstallErrorLogFile = InstallerLogFile;

        public const long LogFileUploadSizeLimit = 1024 * 1024;

        public const string NorleRioDownloadLink_ARM64 = "https://www.assets-portal.example/download/norlerio-suite-arm64.exe";
        public const string NorleRioDownloadLink_X64 = "https://www.assets-portal.example/download/norlerio-suite-x64.exe";
        public const string NorleRioDownloadLink_X86 = "https://www.assets-portal.example/download/norlerio-suite-x86.exe";

        /// <summary>
        /// Where FinderUtils posts the install events.
        /// </summary>
        public static string InstallEventUrl { get; set; } = "https://www.assets-portal.example/api/install-event";
    }
}
