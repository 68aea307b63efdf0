using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using log4net;

namespace BelsaRen.Utils
{
    public static class CertUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CertUtils));

        /// <summary>
        /// Adds the root of the installer's code-signing chain, shipped in this assembly, to the current
        /// user's Root store when it is missing. A failure is only logged: WinVerifyTrust decides.
        /// </summary>
        public static void CheckAndInstallCodeSigningCA()
        {
            try
            {
                X509Certificate2 ca;
                using (var stream = typeof(CertUtils).Assembly.GetManifestResourceStream("DigiCert_Trusted_Root_G4.crt"))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    ca = new X509Certificate2(memory.ToArray());
                }
                using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    if (store.Certificates.Find(X509FindType.FindByThumbprint, ca.Thumbprint, false).Count == 0)
                    {
                        store.Add(ca);
                        Log.Info("Code signing CA installed.");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to install the code signing CA", ex);
            }
        }
    }
}
