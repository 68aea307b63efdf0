using System.Globalization;

namespace BelsaRen
{
    /// <summary>
    /// The installer's texts, in Chinese when the UI language is Chinese and in English otherwise.
    /// </summary>
    public static class Localization
    {
        public static bool IsChinese => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh";

        private static string Text(string chinese, string english) => IsChinese ? chinese : english;

        public static string NorleRioName => "NorleRio";
        public static string DialogTitleText => Text("NorleRio 安装程序", "NorleRio Installer");
        public static string StartButtonText => Text("立即安装", "Install now");
        public static string CustomButtonText => Text("自定义安装", "Custom install");
        public static string BrowseButtonText => Text("浏览", "Browse");
        public static string DesktopShortcutText => Text("创建桌面快捷方式", "Create a desktop shortcut");
        public static string PreparingToDownload => Text("正在准备下载…", "Preparing to download…");
        public static string NetWorkDisconnected => Text("网络连接已断开", "the network is disconnected");
        public static string DownloadFailed => Text("下载失败：{0}", "Download failed: {0}");
        public static string RetryButtonText => Text("重试", "Retry");
        public static string VerifyingDownloadedFileText => Text("正在校验下载的文件…", "Verifying the downloaded file…");
        public static string ProgressDownloadingText => Text("正在下载 {0}%（{1}/s）", "Downloading {0}% ({1}/s)");
        public static string UnableVerifySignature => Text("无法校验安装包的签名", "Unable to verify the installer's signature");
        public static string InstallingText => Text("正在安装…", "Installing…");
        public static string SignatureNotValid => Text("安装包的签名无效", "The installer's signature is not valid");
        public static string InstallSuccess => Text("安装完成", "Installation complete");
        public static string LaunchButtonText => Text("立即启动", "Launch");
        public static string InstallFailed => Text("安装失败：{0}", "Installation failed: {0}");
        public static string ContactService => Text("请联系客服", "please contact customer service");
        public static string ExtractZipFileText => Text("正在解压资源 {0}", "Extracting resources {0}");
        public static string PackLogsDialogTitle => Text("保存日志", "Save logs");
        public static string PackLogsFileName => Text("NorleRio安装日志_{0}.zip", "NorleRioInstallLogs_{0}.zip");
        public static string PackLogsButtonText => Text("打包日志", "Pack logs");
        public static string UninstallClientTipContent => Text("安装尚未完成，确定要退出吗？", "Installation is not finished. Quit anyway?");
        public static string UninstallClientTipTitle => Text("退出安装", "Quit installation");
        public static string CreateDirectoryFailed => Text("无法创建文件夹 {0}", "Unable to create the folder {0}");
    }
}
