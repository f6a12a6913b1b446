/*
 * Turns a signed byte count into text in 1024-based units up to EB, keeping the sign in front and
 * at most three decimals.
 */
namespace PRIRORA.UtilsLib
{
    public static class FileSize
    {
        private const long _1KB = 1L << 10;
        private const long _1MB = 1L << 20;
        private const long _1GB = 1L << 30;
        private const long _1TB = 1L << 40;
        private const long _1PB = 1L << 50;
        private const long _1EB = 1L << 60;

        public static string ToReadableString(long bytes)
        {
            string sign = bytes < 0 ? "-" : "";
            long absolute = bytes < 0 ? -bytes : bytes;
            double readable;
            string suffix;

            if (absolute >= _1EB)
            { 
                suffix = "EB"; readable = absolute >> 50; 
            }
            else if (absolute >= _1PB)
            {
                suffix = "PB"; readable = absolute >> 40;
            }
            else if (absolute >= _1TB)
            {
                suffix = "TB"; readable = absolute >> 30;
            }
            else if (absolute >= _1GB)
            {
                suffix = "GB"; readable = absolute >> 20;
            }
            else if (absolute >= _1MB)
            { 
                suffix = "MB"; readable = absolute >> 10;
            }
            else if (absolute >= _1KB)
            {
                suffix = "KB"; readable = absolute;
            }
            else
            {
                // Under 1 KB the count prints whole, with the sign and " B" as literal format
                // text, so 512 gives "512 B".
                return absolute.ToString(sign + "0 B");
            }

            // Shifting ten bits short of the unit and then dividing as a double keeps a fraction:
            // 1,572,864 bytes shifts to 1536, then becomes 1.5, giving "1.5MB".
            readable /= 1024;

            return sign + readable.ToString("0.###") + suffix;
        }
    }
}
