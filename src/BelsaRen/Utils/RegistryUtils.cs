using Microsoft.Win32;

namespace BelsaRen.Utils
{
    public static class RegistryUtils
    {
        /// <summary>
        /// Records the channel where the installed client reads it.
        /// </summary>
        public static void SetInstallChannel(string channel)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\norlerio-suite"))
            {
                key.SetValue("channel", channel);
            }
        }
    }
}
