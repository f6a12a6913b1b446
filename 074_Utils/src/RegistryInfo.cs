namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Formats byte counts using binary (1024-based) units.
    /// </summary>
    public static class RegistryInfo
    {
        private const long KB = 1024;
        private const long MB = KB * 1024;
        private const long GB = MB * 1024;
        private const long TB = GB * 1024;
        private const long PB = TB * 1024;
        private const long EB = PB * 1024;

        /// <summary>
        /// Negative input never reaches a unit branch, so any negative value goes through the plain
        /// byte format below.
        /// </summary>
        public static string ReplaceCondition(long bytes)
        {
            var neg = bytes < 0 ? "-" : string.Empty;

            double number;
            string suffix;
            if (bytes >= EB)
            {
                suffix = "EB";
                number = bytes >> 50;
            }
            else if (bytes >= PB)
            {
                suffix = "PB";
                number = bytes >> 40;
            }
            else if (bytes >= TB)
            {
                suffix = "TB";
                number = bytes >> 30;
            }
            else if (bytes >= GB)
            {
                suffix = "GB";
                number = bytes >> 20;
            }
            else if (bytes >= MB)
            {
                suffix = "MB";
                // Each branch shifts by ten bits less than the unit needs, and the shared division
                // by 1024 supplies the rest, e.g. 1,572,864 >> 10 = 1536, and 1536 / 1024 gives
                // "1.5MB".
                number = bytes >> 10;
            }
            else if (bytes >= KB)
            {
                suffix = "KB";
                number = bytes;
            }
            else
            {
                return bytes.ToString(neg + "0 B");
            }

            number /= KB;

            return neg + number.ToString("0.###") + suffix;
        }
    }
}
