/*
 * Startup for a single-instance WPF installer. It installs a last-chance exception handler and
 * exits early when a machine-wide named mutex shows another copy is running. It then configures
 * file logging, reads a demo flag, and fills shared Config values (user id, theme, online
 * background, install channel) before base startup runs. The optional steps log a warning on
 * failure instead of stopping startup. The mutex stays in a static field until OnExit closes it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using log4net;
using BelsaRen.Common;
using BelsaRen.Utils;
using SharpRaven;
using SharpRaven.Data;

namespace BelsaRen
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Application));
        /// <summary>
        /// The type's GUID gives a fixed mutex name, so every copy of this build contends for the
        /// same mutex.
        /// </summary>
        private static readonly string AppGuid = typeof(App).GUID.ToString();

        private static Mutex _mutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Registered first so that a failure in the duplicate check or logger setup is still
            // reported and ends the process.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            // A second instance shuts down here, before logging is configured.
            if (IsDuplicateInstance())
            {
                this.Shutdown();
                return;
            }

            SetupLogger();

            // Only the first argument is checked, and ToLower makes "-DEMO" match too.
            if (e.Args.Length >= 1 && e.Args[0].ToLower() == "-demo")
            {
                Config.IsRunInDemo = true;
            }

            FinderUtils.InitUserUniqueId();
            SwitchTheme();
            LoadOnlineBackground();
            UpdateInstallChannel();

            base.OnStartup(e);
        }

        private void SwitchTheme()
        {
            try
            {
                var lan = Localization.IsChinese ? "zh" : "en";
                var theme = OSInfoUtils.IsDarkMode() ? "Dark" : "Light";


                // For example, dark mode with a non-Chinese UI loads Theme_Dark_en.xaml from the
                // SolveRel assembly. If loading throws, the default resources stay in place.
                var themeUri = new Uri($"pack://application:,,,/SolveRel;component/Themes/Theme_{theme}_{lan}.xaml");
                ResourceDictionary themeDict = new ResourceDictionary();
                themeDict.Source = themeUri;
                this.Resources.MergedDictionaries.Add(themeDict);
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to switch theme", ex);
            }
        }

        private void LoadOnlineBackground()
        {
            try
            {
                var bgName = "norlerio_install";

                // The suffixes combine, so dark mode with a non-Chinese UI gives
                // "norlerio_install_dark_en".
                if (OSInfoUtils.IsDarkMode()) bgName += "_dark";
                if (!Localization.IsChinese) bgName += "_en";

                string url = $"https://www.assets-portal.example/home/{bgName}.png";

                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;  // 关键！强制加载到内存后释放文件句柄
                bitmap.UriSource = new Uri(url);
                bitmap.EndInit();

                // Set only on success, so a failure leaves Config.OnlineBackground at its previous
                // value.
                Config.OnlineBackground = bitmap;
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to load online background image.", ex);
            }
        }

        private void UpdateInstallChannel()
        {
            try
            {
                // 获取程序的 AssemblyProductAttribute 中的 Product 属性，并从中提取渠道id
                var assembly = Assembly.GetExecutingAssembly();
                var productAttribute = assembly.GetCustomAttribute<AssemblyProductAttribute>();
                var fullProductName = productAttribute?.Product;

                if (fullProductName != null && fullProductName.Contains("-"))
                {
                    // Everything after the first dash becomes the channel, so a product name
                    // "A-B-C" yields "B-C". A name with no dash leaves Config.Channel unchanged.
                    var chanelIndex = fullProductName.IndexOf("-");
                    var chanel = fullProductName.Substring(chanelIndex + 1).Trim();
                    Config.Channel = chanel;
                    Log.Info($"Install channel has been set to {chanel}");
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to retrieve install channel from assembly attributes", ex);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Null when the mutex constructor threw.
            _mutex?.Close();
            base.OnExit(e);
        }

        private static bool IsDuplicateInstance()
        {
            bool createdNew;

            // mutex 名字里可以有反斜杠但不能有别的分隔符
            try
            {
                // The "Global\" prefix puts the mutex in the namespace shared by all sessions, and
                // initiallyOwned true makes the first instance hold it.
                _mutex = new Mutex(true, @"Global\" + AppGuid, out createdNew);
            }
            catch (UnauthorizedAccessException)
            {
                return true; // The mutex already exists
            }
            catch (Exception)
            {
                return false; // Mutex failed for some other reasons, assume no other instances
            }

            // createdNew is false when the mutex already existed, meaning another instance is
            // running.
            return !createdNew;
        }

        private static void SetupLogger()
        {
            // The logs directory must exist before the file appender opens the installer log file.
            Directory.CreateDirectory(Config.LogsDir);
            Logger.ConfigureFileAppender(
                filePath: Config.InstallerLogFile,
                sentryDSN: "https://PUBLIC_KEY_PLACEHOLDER@sentry.example/0");
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Log.Error((Exception)e.ExceptionObject);
                var ravenClient = new RavenClient("https://PUBLIC_KEY_PLACEHOLDER@sentry.example/0");
                ravenClient.Capture(new SentryEvent((Exception)e.ExceptionObject));
            }
            finally
            {
                // Placed in finally so the process exits with -1 even if logging or the Sentry
                // report throws.
                Environment.Exit(-1);
            }
        }
    }
}
