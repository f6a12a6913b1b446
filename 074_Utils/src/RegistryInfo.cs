/*
 * Formats a byte count as a short text using 1024-based units from B up to EB, with at most three
 * decimals.
 */
namespace PRIRORA.UtilsLib
{
    public static class RegistryInfo
    {
        private const long KB = 1024;
        private const long MB = KB * 1024;
        private const long GB = MB * 1024;
        private const long TB = GB * 1024;
        private const long PB = TB * 1024;
        private const long EB = PB * 1024;

        /// <summary>
        /// Negative input is scaled by its magnitude, with the sign put in front.
        /// </summary>
        public static string ReplaceCondition(long bytes)
        {
            var neg = bytes < 0 ? "-" : string.Empty;
            // Math.Abs throws on long.MinValue because it has no positive counterpart, so that
            // value is mapped to long.MaxValue instead.
            var size = bytes == long.MinValue ? long.MaxValue : System.Math.Abs(bytes);

            double number;
            string suffix;
            // Each branch shifts the size into the next smaller unit, and the shared division by
            // 1024 then gives the chosen unit. For example, 1536 bytes takes the KB branch and
            // 1536 / 1024 gives "1.5KB".
            if (size >= EB)
            {
                suffix = "EB";
                number = size >> 50;
            }
            else if (size >= PB)
            {
                suffix = "PB";
                number = size >> 40;
            }
            else if (size >= TB)
            {
                suffix = "TB";
                number = size >> 30;
            }
            else if (size >= GB)
            {
                suffix = "GB";
                number = size >> 20;
            }
            else if (size >= MB)
            {
                suffix = "MB";
                number = size >> 10;
            }
            else if (size >= KB)
            {
                suffix = "KB";
                number = size;
            }
            else
            {
                // Sign and " B" are literals in the custom format, so -500 gives "-500 B". Larger
                // units get no space before the suffix.
                return size.ToString(neg + "0 B");
            }

            number /= KB;

            return neg + number.ToString("0.###") + suffix;
        }
    }
}
