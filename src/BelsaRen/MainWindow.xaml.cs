/*
 * Runs a one-shot install in several stages. The user picks a folder and starts. A chunked,
 * parallel download writes the installer to a temp path. A background worker checks the file's
 * embedded signature and signer common name, and a thread-pool thread then runs the installer
 * silently, extracts bundled 7z archives and launches the client. Work hops between the UI thread,
 * the downloader's callbacks, the worker and the pool, so every control change goes through the
 * Dispatcher. OnClosing reads the _isDownloading and _isInstalling flags to offer a cancel, and
 * the start times and timespans feed the FinderUtils telemetry events. The single action button
 * changes meaning through its Tag, switching among retry, launch and pack logs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Downloader;
using log4net;
using BelsaRen.Common;
using BelsaRen.Utils;
using SharpRaven;
using SharpRaven.Data;

namespace BelsaRen
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Both stay zero until measured, so an event sent before a stage ends reports 0 seconds
        /// for that stage.
        /// </summary>
        private TimeSpan _downloadTimespan = TimeSpan.Zero;
        private TimeSpan _installTimespan = TimeSpan.Zero;
        /// <summary>
        /// Replaced on every download attempt and disposed at the start of Install.
        /// </summary>
        private DownloadService _downloader;
        /// <summary>
        /// Set once in MainWindow_Loaded. The verifier checks it, Install runs it, and OnClosing
        /// deletes it.
        /// </summary>
        private string _targetFile;
        private BackgroundWorker _bgSigVerifier;
        private string _downloadUrl;
        private bool _isDownloading;
        private bool _isInstalling;
        /// <summary>
        /// Set only when the user confirms closing mid-run. Install's catch reads it to tell a kill
        /// from a real failure.
        /// </summary>
        private bool _isUserCanceled;

        /// <summary>
        /// Reset to default at each attempt, so the first progress event of that attempt becomes
        /// the speed baseline.
        /// </summary>
        private DateTime _startedAt;
        private Process _installProcess;
        private bool _isStarted;
        /// <summary>
        /// Taken from the text box on start. It is the /D target, the base for extraction and the
        /// preferred launch path.
        /// </summary>
        private string _customLocation;
        private bool _isCreateDesktopShortcut;
        
        /// <summary>
        /// Set only in btnStart_Click, so download durations for retries also count the earlier
        /// attempts and the time spent waiting.
        /// </summary>
        private DateTime _downloadStartTime;
        private DateTime _installStartTime;
        private static readonly ILog Log = LogManager.GetLogger(typeof(MainWindow));

        /// <summary>
        /// The setter touches controls, so it must run on the UI thread. Setting it to true hides
        /// the folder-choice grid and shows the progress grid.
        /// </summary>
        public bool IsStarted
        {
            get { return _isStarted; }
            set
            {
                _isStarted = value;
                gridInit.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                gridInstall.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public MainWindow()
        {
            // ReSharper disable once VirtualMemberCallInConstructor
            InitializeComponent();
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes this setup run only once even if Loaded fires again.
            Loaded -= MainWindow_Loaded;
            WindowsEx.SetCaption(this, titleGrid);

            Title = Localization.DialogTitleText;
            txtMessage.Text = Localization.PreparingToDownload;

            //Display Default Install Path
            tbInstallLocation.Text = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Programs", "norlerio-suite");

            onlineBackgroundImage.Source = Config.OnlineBackground;

            // GetTempFileName creates a zero-byte file. Its name plus a suffix gives a unique .exe
            // path, and the placeholder is then deleted.
            var tempFile = Path.GetTempFileName();
            _targetFile = tempFile + "_NsInstaller.exe";
            File.Delete(tempFile);

            _bgSigVerifier = new BackgroundWorker
            {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false
            };
            _bgSigVerifier.DoWork += OnVerifySignature;
            _bgSigVerifier.RunWorkerCompleted += OnVerifySignatureCompleted;

            var assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            Log.Info($"Current version is {assemblyVersion}");
            Log.Info($"Environment OSVersion is {Environment.OSVersion.Version}");
            Log.Info("Online installer started");

            // The URL is chosen once here and reused by every retry.
            _downloadUrl = GetDownloadUrl();
        }

        /// <summary>
        /// ARM64 is tested before the 64-bit check. If any exception is thrown during detection,
        /// the x64 link is used.
        /// </summary>
        private string GetDownloadUrl()
        {
            try
            {
                // Determine OS architecture and set appropriate download URL
                if (OSInfoUtils.IsArm64Platform())
                {
                    return Config.NorleRioDownloadLink_ARM64;
                }

                return OSInfoUtils.Is64BitOperatingSystem ? Config.NorleRioDownloadLink_X64 : Config.NorleRioDownloadLink_X86;
            }
            catch (Exception e)
            {
                Log.Error("Unable to check if windows version applicable", e);
                return Config.NorleRioDownloadLink_X64;
            }
        }

        /// <summary>
        /// Called on the start click and on retry. The UI reset is queued without waiting, so the
        /// download may begin before the progress bar is cleared.
        /// </summary>
        private void StartDownload(bool useHttps = true)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                btnAction.Visibility = Visibility.Hidden;
                progressBar.IsIndeterminate = false;
                progressBar.Value = progressBar.Minimum;
                progressBar.Foreground = System.Windows.Application.Current.Resources["Brushes.ThemeAccent"] as System.Windows.Media.Brush;
            }));

            var downloadUrl = useHttps ? _downloadUrl : _downloadUrl.Replace("https", "http");
            Log.Info("Download norlerio-suite url is : " + downloadUrl);
            DownloadDesktopClient(new Uri(downloadUrl), _targetFile);
        }

        private void DownloadDesktopClient(Uri url, string targetFilePath)
        {
            _isDownloading = true;
            _startedAt = default(DateTime);
            // Six chunks are fetched in parallel, each block read is limited to 3000 ms, up to
            // five retries are allowed, and disk space is reserved before any data arrives.
            var downloadConfig = new DownloadConfiguration
            {
                BufferBlockSize = 10240,
                ChunkCount = 6, // file parts to download
                MaxTryAgainOnFailover = 5, // the maximum number of times to fail
                ParallelDownload = true, // download parts of file as parallel or not
                ParallelCount = 6, // number of parallel downloads
                Timeout = 3000, // timeout (millisecond) per stream block reader
                RangeDownload = false, // set true if you want to download just a specific range of bytes of a large file
                MinimumSizeOfChunking =
                    4096, // minimum size of a chunk, value in byte
                ReserveStorageSpaceBeforeStartingDownload = true,
            };
            // A new service is built on each call, so the one from a failed attempt is disposed
            // first, and Install disposes the last one.
            _downloader?.Dispose();
            _downloader = new DownloadService(downloadConfig);
            _downloader.DownloadProgressChanged += Downloader_DownloadProgressChanged;
            _downloader.DownloadFileCompleted += DownloadInstallFileCompleted;
            // The returned task is not awaited. The outcome arrives only through
            // DownloadFileCompleted.
            _downloader.DownloadFileTaskAsync(url.AbsoluteUri, targetFilePath);

            Log.Info("Download norlerio-suite started");
        }

        private void CancelDownload()
        {
            _downloader?.CancelAsync();
        }

        /// <summary>
        /// Handles three outcomes. A cancel comes from OnClosing, so it only logs. An error offers
        /// a retry. Success hands the file to the signature worker.
        /// </summary>
        private void DownloadInstallFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            _isDownloading = false;
            _downloadTimespan = DateTime.Now - _downloadStartTime;
            if (e.Cancelled)
            {
                Log.Info("User canceled the download.");
                return;
            }
            else if (e.Error != null)
            {
                Log.Warn("Downloading installer package failed", e.Error);

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    DisplayErrorStatus(string.Format(Localization.DownloadFailed, Localization.NetWorkDisconnected));
                    // This runs after DisplayErrorStatus, so a pack-logs button it may have shown
                    // is turned into the retry button.
                    btnAction.Visibility = Visibility.Visible;
                    btnAction.Content = Localization.RetryButtonText;
                    btnAction.Tag = ActionType.RetryDownload;
                }));
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    DisplayNormalStatus(Localization.VerifyingDownloadedFileText);
                }));

                // RunWorkerAsync throws if the worker is still running, so a second completion
                // while busy is skipped.
                if (!_bgSigVerifier.IsBusy)
                    _bgSigVerifier.RunWorkerAsync(_targetFile);
            }
        }

        /// <summary>
        /// The speed is averaged over the whole time since the attempt's first progress event, and
        /// that first event only records the start and shows 0. For example, 5 MB received 10 s
        /// after the first event shows about 0.5 MB/s.
        /// </summary>
        private void Downloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double bps = 0;
            if (_startedAt == default(DateTime))
            {
                _startedAt = DateTime.Now;
            }
            else
            {
                var duration = DateTime.Now - _startedAt;
                if (duration.TotalSeconds > 0)
                {
                    // The value of the division should be greater than zero
                    bps = e.ReceivedBytesSize / duration.TotalSeconds;
                }
            }
            // ToShortFormatSize turns the bytes-per-second number into short text for the status
            // line.
            var downloadSpeed = bps.ToShortFormatSize();

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Rounded to two places, so 42.3456 shows as 42.35.
                var percentage = Math.Round(e.ProgressPercentage, 2);
                progressBar.Value = percentage;
                DisplayNormalStatus(string.Format(Localization.ProgressDownloadingText, percentage, downloadSpeed));
            }));
        }

        /// <summary>
        /// If OnVerifySignature throws, the error branch shows only the status (plus pack logs if a
        /// logs folder exists). A clean check that fails instead offers a retry.
        /// </summary>
        private void OnVerifySignatureCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                DisplayErrorStatus(Localization.UnableVerifySignature);
                Log.Warn("Unable to verify signature", e.Error);

                FinderUtils.SendInstallFailEventAsync(_downloadTimespan.TotalSeconds, 0, "Unable to verify signature.");
            }
            else
            {
                // Result is read only when Error is null, because BackgroundWorker rethrows the
                // worker's exception when Result is read after a failure.
                if ((bool)e.Result)
                {
                    Log.Info("Signature check passed.");
                    DisplayNormalStatus(Localization.InstallingText);
                    // Install blocks on the installer process, so it runs on a pool thread rather
                    // than on this callback's thread.
                    System.Threading.ThreadPool.QueueUserWorkItem(_ => Install(_targetFile));
                }
                else
                {
                    DisplayErrorStatus(Localization.SignatureNotValid);
                    Log.Warn("The downloaded file does not have a valid signature.");

                    FinderUtils.SendInstallFailEventAsync(_downloadTimespan.TotalSeconds, 0, "The downloaded file does not have a valid signature.");
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        btnAction.Visibility = Visibility.Visible;
                        btnAction.Content = Localization.RetryButtonText;
                        btnAction.Tag = ActionType.RetryDownload;
                    }));
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. Both the trust check and the common-name check must pass for
        /// a true result.
        /// </summary>
        private void OnVerifySignature(object sender, DoWorkEventArgs e)
        {
            // First, check and install the code CA.
            CertUtils.CheckAndInstallCodeSigningCA();

            var filePath = (string)e.Argument;
            // Then, verify that the file has a valid embedded signature and is signed by the expected publisher.
            bool winVerifyTrust = WinTrust.VerifyEmbeddedSignature(filePath);
            Log.Info("WinVerifyTrust = " + winVerifyTrust);
            // Loading a certificate from a file reads the Authenticode signer certificate. An
            // unsigned file throws here, and the exception surfaces as e.Error.
            var cert = new X509Certificate2(filePath);
            bool commonNameMatches = VerifyCertCommonName(cert.Subject);
            Log.Info("commonNameMatches = " + commonNameMatches);

            e.Result = winVerifyTrust && commonNameMatches;
        }

        /// <summary>
        /// Splits the subject on commas and takes the first field that starts with "CN=". The value
        /// is trimmed and compared case-sensitively. For example, "CN=Foo, O=Bar" yields "Foo".
        /// With no CN field, the result is false.
        /// </summary>
        private bool VerifyCertCommonName(string subject)
        {
            Log.Info("Cert.Subject = " + subject);
            var fields = subject.Split(new char[] { ',' });
            foreach (var field in fields)
            {
                if (field.Trim().StartsWith("CN="))
                {
                    return field.Substring(3).Trim().Equals("Example Software Co., Ltd.");
                }
            }
            return false;
        }

        /// <summary>
        /// Runs on a pool thread and blocks until the installer exits. A non-zero exit and any
        /// failure in UnZip both end in the catch, which sends telemetry and uploads the
        /// installer's error log.
        /// </summary>
        private void Install(string targetPath)
        {
            _downloader?.Dispose();
            Log.Info("Installing: " + targetPath);
            Dispatcher.BeginInvoke(new Action(() => progressBar.IsIndeterminate = true));
            try
            {
                _installStartTime = DateTime.Now;
                _isInstalling = true;
                FinderUtils.SendInstallStartEventAsync();

                var startInfo = new ProcessStartInfo
                {
                    Arguments = "/S /NCRC",
                    CreateNoWindow = true,
                    FileName = targetPath,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    ErrorDialog = false,
                    UseShellExecute = false,
                };
                if (!string.IsNullOrEmpty(Config.Channel))
                {
                    startInfo.Arguments += $" -from={Config.Channel}";
                }
                if (!_isCreateDesktopShortcut)
                {
                    startInfo.Arguments += " -createDesktopShortcut=false";
                }
                //增加安装日志的统计字段
                startInfo.Arguments += $" -guid=\"{FinderUtils.UserUniqueId}\"";
                if (Directory.Exists(_customLocation))
                {
                    startInfo.Arguments += $" /D=\"{_customLocation}\"";
                }
                // Example: with channel "abc" and no shortcut, the arguments are "/S /NCRC
                // -from=abc -createDesktopShortcut=false -guid=\"...\" /D=\"C:\\dir\"". /D is
                // added only when the folder exists.
                Log.Info($"Process start Info arguments {startInfo.Arguments}");
                _installProcess = Process.Start(startInfo);
                // If no process is started, the method leaves without a status update. The finally
                // block still clears _isInstalling.
                if (_installProcess == null)
                {
                    return;
                }
                _installProcess.WaitForExit();
                var result = _installProcess.ExitCode;
                Log.Info($"Install process exit with code: {result}");
                _installProcess.Dispose();
                // On success, the order is: store the channel, extract the archives, send
                // telemetry, update the UI, then launch the client.
                if (result == 0)
                {
                    RegistryUtils.SetInstallChannel(Config.Channel);
                    UnZip();
                    _installTimespan = DateTime.Now - _installStartTime;
                    FinderUtils.SendInstallSuccessEventAsync(_downloadTimespan.TotalSeconds, _installTimespan.TotalSeconds);

                    Dispatcher.BeginInvoke(new MethodInvoker(() =>
                    {
                        progressBar.IsIndeterminate = false;
                        progressBar.Value = progressBar.Maximum;
                        DisplayNormalStatus(Localization.InstallSuccess);
                        btnAction.Content = Localization.LaunchButtonText;
                        btnAction.Tag = ActionType.Launch;
                        btnAction.Visibility = Visibility.Visible;
                    }));

                    LaunchDesktopClient();

                }
                else
                {
                    MessageBoxEx.Alert(this, string.Format(Localization.InstallFailed, result), Localization.DialogTitleText, MessageBoxImage.Error);
                    // Throwing sends the non-zero exit through the same catch as other failures,
                    // so the log and upload happen in one place.
                    throw new Exception($"Install process terminated with non-success exit code: {result}");
                }
            }
            catch (Exception ex)
            {
                // A kill from TryCancelInstall surfaces here as an exception. When the user chose
                // to close, it is logged only as a warning.
                if (!_isUserCanceled)
                {

                    Log.Fatal("Unable to install", ex);
                    _downloadTimespan = DateTime.Now - _downloadStartTime;
                    _installTimespan = DateTime.Now - _installStartTime;
                    FinderUtils.SendInstallFailEventAsync(_downloadTimespan.TotalSeconds, _installTimespan.TotalSeconds, ex.Message);

                    Dispatcher.BeginInvoke(new MethodInvoker(() =>
                    {
                        DisplayErrorStatus(string.Format(Localization.InstallFailed, Localization.ContactService));

                    }));

                    UploadInstallErrorLog(Config.InstallErrorLogFile);
                }
                else
                {
                    Log.Warn("User has canceled install", ex);
                }
            }
            finally
            {
                // Clearing the flag stops OnClosing from prompting once the install is over.
                _isInstalling = false;
            }
        }

        /// <summary>
        /// 解压缩文件 7za.exe *.7z -o"[resources]\extraResources"
        /// </summary>
        private void UnZip()
        {
            // Returns silently if 7za.exe is absent. Otherwise it extracts every top-level .7z
            // file into the same folder with -aoa, which overwrites existing files. The archives
            // are sorted by path in descending order, so b.7z is listed before a.7z.
            // Parallel.ForEach wraps any exception in an AggregateException, and that reaches
            // Install's catch.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            Log.Info("UnZip start");
            //App_Path\resources\extraResources
            var resourcePath = Path.Combine(_customLocation, "resources", "extraResources");
            var sevenZipExe = Path.Combine(resourcePath, "7za.exe");
            if (!File.Exists(sevenZipExe))
            {
                return;
            }
            //根据后缀名排序(.7z.001,.7z.002等),保证静默安装下载数据损坏时重新安装和更新能正确解压
            var fileInfos = Directory.EnumerateFiles(resourcePath, "*.7z", SearchOption.TopDirectoryOnly)
                .OrderByDescending(filename => filename);
            // The query is lazy. It is enumerated once here to count and again by the loop.
            var fileCount = fileInfos.Count();
            var count = 0;
            UnZipDisplay($"0/{fileCount}");
            Parallel.ForEach(fileInfos, file =>
            {
                var arguments = $"x \"{file}\" -o\"{resourcePath}\" -aoa";
                var process = Process.Start(new ProcessStartInfo(sevenZipExe, arguments)
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                });
                process.WaitForExit();
                var exitCode = process.ExitCode;
                process.Dispose();
                if (exitCode != 0)
                {
                    throw new Exception($"UnZip {Path.GetFileName(file)} failed with exit code: {exitCode}");
                }
                Log.Info($"UnZip {Path.GetFileName(file)} succeed.");
                // Interlocked gives each finished archive a distinct value from 1 to n. The queued
                // display updates may still show out of order.
                UnZipDisplay($"{Interlocked.Increment(ref count)}/{fileCount}");
            });
            sw.Stop();
            Log.Info($"UnZip time is {sw.ElapsedMilliseconds}ms");
        }

        /// <summary>
        /// Keeps the bar indeterminate while extracting and puts the "done/total" text into the
        /// localized status message.
        /// </summary>
        private void UnZipDisplay(string info)
        {
            Dispatcher.BeginInvoke(new MethodInvoker(() =>
            {
                progressBar.IsIndeterminate = true;
                progressBar.Value = progressBar.Maximum;
                DisplayNormalStatus(string.Format(Localization.ExtractZipFileText, info));
            }));
        }

        /// <summary>
        /// Kill throws if the process has already exited, and that is only logged. After the kill,
        /// Install's wait ends, and whatever Install then throws is treated as a cancel because
        /// _isUserCanceled is already set.
        /// </summary>
        private void TryCancelInstall()
        {
            try
            {
                _installProcess?.Kill();
                _installProcess?.Dispose();
            }
            catch (Exception e)
            {
                Log.Error("TryCancelInstall failed.", e);
            }
        }

        /// <summary>
        /// 上传安装错误日志
        /// </summary>
        /// <param name="filepath"></param>
        private void UploadInstallErrorLog(string filepath)
        {
            // Uploads only a file that exists and is within Config.LogFileUploadSizeLimit. The
            // whole file is read as UTF-8 and sent as the message of a single Sentry event.
            var fileInfo = new FileInfo(filepath); //获取文件信息
            if (fileInfo.Exists && fileInfo.Length <= Config.LogFileUploadSizeLimit) //仅上传不超过大小限制的日志文件
            {
                var ravenClient = new RavenClient(@"https://YOUR_SENTRY_KEY@sentry.example/5");

                var fileContent = File.ReadAllText(filepath, System.Text.Encoding.UTF8);
                ravenClient.Capture(new SentryEvent(fileContent));
            }
        }

        /// <summary>
        /// Does nothing if there is no logs folder. The dialog suggests a name stamped like
        /// 20240101_120000, the folder is zipped to the chosen path and the result is selected in
        /// Explorer. Any exception is only logged.
        /// </summary>
        private static void PackLogs()
        {
            try
            {
                if (!Directory.Exists(Config.LogsDir))
                {
                    return;
                }
                var savefile = new SaveFileDialog
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    RestoreDirectory = true,
                    Filter = @"zip files (*.zip)|*.*",
                    FilterIndex = 1,
                    Title = Localization.PackLogsDialogTitle,
                    FileName = string.Format(Localization.PackLogsFileName,
                        DateTime.Now.ToString("yyyyMMdd_HHmmss"))
                };
                if (savefile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var targetPath = savefile.FileName;
                    SevenZipUtils.Zip(Config.LogsDir, targetPath, true);
                    OpenPathInExplorer(targetPath);
                }
            }
            catch (Exception ex)
            {
                Log.Error("An unexpected exception occurred when packing log files.", ex);
            }
        }

        public static void OpenPathInExplorer(string targetPath)
        {
            // "/select," makes Explorer open the containing folder with the file highlighted. The
            // quotes keep paths with spaces intact.
            var arguments = "/select, \"" + targetPath + "\"";
            Process.Start(new ProcessStartInfo
            {
                Arguments = arguments,
                FileName = "explorer.exe",
                UseShellExecute = false,
                ErrorDialog = true,
                WindowStyle = ProcessWindowStyle.Normal
            });
        }

        /// <summary>
        /// Called automatically after a successful install and from the Launch button. Any failure,
        /// including when no candidate exists, is only logged.
        /// </summary>
        private void LaunchDesktopClient()
        {
            try
            {
                var localappdataPath =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Programs", "norlerio-suite", $"{Localization.NorleRioName}.exe");
                var programfilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                    "norlerio-suite", $"{Localization.NorleRioName}.exe");
                var programfilesX86Path = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "norlerio-suite", $"{Localization.NorleRioName}.exe");
                var customLocation = Path.Combine(_customLocation, $"{Localization.NorleRioName}.exe");
                var binaryPath = string.Empty;
                // Each later match overwrites an earlier one, so the priority is custom folder,
                // then Program Files (x86), then Program Files, then LocalAppData.
                if (File.Exists(localappdataPath))
                {
                    binaryPath = localappdataPath;
                }
                if (File.Exists(programfilesPath))
                {
                    binaryPath = programfilesPath;
                }
                if (File.Exists(programfilesX86Path))
                {
                    binaryPath = programfilesX86Path;
                }
                if (File.Exists(customLocation))
                {
                    binaryPath = customLocation;
                }
                Process.Start(binaryPath);
            }
            catch (Exception e)
            {
                Log.Error("Failed to launch NorlerioClient", e);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so this can be called from any thread, and it blocks
        /// that thread until the UI is updated. The pack-logs button appears only when a logs
        /// folder exists.
        /// </summary>
        private void DisplayErrorStatus(string errorMsg)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                txtMessage.Foreground = System.Windows.Application.Current.Resources["Brushes.Error"] as System.Windows.Media.Brush;
                txtMessage.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                txtMessage.Text = errorMsg;
                progressBar.IsIndeterminate = false;
                progressBar.Value = progressBar.Maximum;
                progressBar.Foreground = System.Windows.Application.Current.Resources["Brushes.Error"] as System.Windows.Media.Brush;
                if (Directory.Exists(Config.LogsDir))
                {
                    btnAction.Visibility = Visibility.Visible;
                    btnAction.Content = Localization.PackLogsButtonText;
                    btnAction.Tag = ActionType.PackLogs;
                }
            }));
        }

        /// <summary>
        /// Also synchronous through Invoke. It changes only the message text and color and leaves
        /// the progress bar alone.
        /// </summary>
        private void DisplayNormalStatus(string message)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                txtMessage.Foreground = System.Windows.Application.Current.Resources["Brushes.ThemeForeground"] as System.Windows.Media.Brush;
                txtMessage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                txtMessage.Text = message;
            }));
        }

        /// <summary>
        /// Prompts only while a download or install is running. Declining cancels the close and
        /// keeps the temp file. Accepting stops the active stage and sends a cancel event.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (_isDownloading || _isInstalling)
            {
                if (MessageBoxEx.Confirm(this, Localization.UninstallClientTipContent, Localization.UninstallClientTipTitle,
                    System.Windows.MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
                else
                {
                    _isUserCanceled = true;

                    // The two flags are checked in order, so only one stage is stopped and
                    // reported.
                    if (_isDownloading)
                    {
                        _downloadTimespan = DateTime.Now - _downloadStartTime;
                        CancelDownload();
                        FinderUtils.SendInstallCancelEventAsync(_downloadTimespan.TotalSeconds, _installTimespan.TotalSeconds);
                    }
                    else if (_isInstalling)
                    {
                        _installTimespan = DateTime.Now - _installStartTime;
                        TryCancelInstall();
                        FinderUtils.SendInstallCancelEventAsync(_downloadTimespan.TotalSeconds, _installTimespan.TotalSeconds);
                    }
                }
            }
            // The temp installer is removed on every completed close. Failures, such as the file
            // still being in use, are ignored.
            try
            {
                if (File.Exists(_targetFile))
                    File.Delete(_targetFile);
            }
            catch
            {
                // ignored
            }
        }


        /// <summary>
        /// The Tag decides the action. A Tag that is not an ActionType, such as null before any
        /// status set one, does nothing.
        /// </summary>
        private void action_btn_Click(object sender, EventArgs e)
        {
            var tag = btnAction.Tag;
            if (!(tag is ActionType))
            {
                return;
            }

            switch ((ActionType)tag)
            {
                case ActionType.Launch:
                    LaunchDesktopClient();
                    break;
                case ActionType.RetryDownload:
                    // A retry always uses the URL as chosen, without the http rewrite.
                    StartDownload(useHttps: true);
                    break;
                case ActionType.PackLogs:
                    PackLogs();
                    break;
            }
        }

        /// <summary>
        /// If the folder cannot be created, an alert is shown and the window stays on the
        /// folder-choice screen. Otherwise the shortcut choice and start time are captured before
        /// the download begins.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            _customLocation = tbInstallLocation.Text;
            if (!Directory.Exists(_customLocation))
            {
                try
                {
                    Directory.CreateDirectory(_customLocation);
                }
                catch (Exception ex)
                {
                    Log.Warn("Create directory [" + _customLocation + "] failed.", ex);
                    MessageBoxEx.Alert(this, string.Format(Localization.CreateDirectoryFailed, _customLocation), Localization.DialogTitleText, System.Windows.MessageBoxImage.Error);
                    return;
                }
            }
            // IsChecked is a nullable bool. Comparing with true treats an indeterminate (null)
            // state as unchecked.
            _isCreateDesktopShortcut = cbDesktop.IsChecked == true;
            IsStarted = true;
            _downloadStartTime = DateTime.Now;
            StartDownload();
        }

        private void btnBroswer_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens at the current text. Cancelling leaves the text unchanged.
            var fb = new FolderBrowserDialog();
            fb.RootFolder = Environment.SpecialFolder.MyComputer;
            fb.SelectedPath = tbInstallLocation.Text;

            if (fb.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            // The suite folder is appended to the chosen parent, so picking D:\Apps gives
            // D:\Apps\norlerio-suite.
            tbInstallLocation.Text = Path.Combine(fb.SelectedPath, "norlerio-suite");
        }
    }

}
