namespace BelsaRen.Utils
{
    public static class FormatUtils
    {
        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB" };

        /// <summary>
        /// Bytes as a short text in steps of 1024, such as "1.5 MB".
        /// </summary>
        public static string ToShortFormatSize(this double bytes)
        {
            var unit = 0;
            while (bytes >= 1024 && unit < SizeUnits.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }
            return $"{bytes:0.#} {SizeUnits[unit]}";
        }
    }
}
