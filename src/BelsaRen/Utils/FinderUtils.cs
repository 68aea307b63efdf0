using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using log4net;
using BelsaRen.Common;

namespace BelsaRen.Utils
{
    /// <summary>
    /// Install telemetry: each event is posted as a form to Config.InstallEventUrl.
    /// </summary>
    public static class FinderUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FinderUtils));
        private static readonly string UserUniqueIdFile = Path.Combine(Config.DataDir, "user_unique_id");

        public static string UserUniqueId { get; private set; }

        /// <summary>
        /// Reads the id kept from an earlier run, else keeps a new one. Never throws: when the file
        /// can't be read or written the new id serves this run only.
        /// </summary>
        public static void InitUserUniqueId()
        {
            UserUniqueId = Guid.NewGuid().ToString();
            try
            {
                if (File.Exists(UserUniqueIdFile))
                {
                    UserUniqueId = File.ReadAllText(UserUniqueIdFile).Trim();
                    return;
                }
                Directory.CreateDirectory(Config.DataDir);
                File.WriteAllText(UserUniqueIdFile, UserUniqueId);
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to keep the user unique id", ex);
            }
        }

        public static Task SendInstallStartEventAsync()
        {
            return SendEventAsync("install_start", new NameValueCollection());
        }

        public static Task SendInstallSuccessEventAsync(double downloadSeconds, double installSeconds)
        {
            return SendEventAsync("install_success", Times(downloadSeconds, installSeconds));
        }

        public static Task SendInstallFailEventAsync(double downloadSeconds, double installSeconds, string message)
        {
            var form = Times(downloadSeconds, installSeconds);
            form["message"] = message;
            return SendEventAsync("install_fail", form);
        }

        public static Task SendInstallCancelEventAsync(double downloadSeconds, double installSeconds)
        {
            return SendEventAsync("install_cancel", Times(downloadSeconds, installSeconds));
        }

        private static NameValueCollection Times(double downloadSeconds, double installSeconds)
        {
            return new NameValueCollection
            {
                ["download_time"] = downloadSeconds.ToString(CultureInfo.InvariantCulture),
                ["install_time"] = installSeconds.ToString(CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// A failed post is logged and never thrown, since callers don't wait for it.
        /// </summary>
        private static async Task SendEventAsync(string eventName, NameValueCollection form)
        {
            form["event"] = eventName;
            form["user_unique_id"] = UserUniqueId;
            form["channel"] = Config.Channel;
            form["demo"] = Config.IsRunInDemo ? "true" : "false";
            try
            {
                using (var client = new InstallerWebClient())
                {
                    await client.UploadValuesTaskAsync(Config.InstallEventUrl, form).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.Warn($"Failed to send the {eventName} event", ex);
            }
        }
    }
}
