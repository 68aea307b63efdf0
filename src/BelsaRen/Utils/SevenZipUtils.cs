using System.IO;
using System.IO.Compression;

namespace BelsaRen.Utils
{
    public static class SevenZipUtils
    {
        /// <summary>
        /// Zips the folder's files into zipFile. An existing zipFile is replaced only when overwrite is
        /// true; otherwise this throws an IOException.
        /// </summary>
        public static void Zip(string folder, string zipFile, bool overwrite)
        {
            if (overwrite && File.Exists(zipFile))
            {
                File.Delete(zipFile);
            }
            ZipFile.CreateFromDirectory(folder, zipFile);
        }
    }
}
