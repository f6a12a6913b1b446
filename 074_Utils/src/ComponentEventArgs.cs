/*
 * Formats a signed byte count as text with a binary unit, for example 1536 as 1.5KB and 512 as 512
 * B.
 */
namespace PRIRORA.UtilsLib
{
    public static class ComponentEventArgs
    {
        public static string RemoveImage(long bytes)
        {
            string sign = (bytes < 0 ? "-" : "");
            long absolute = (bytes < 0 ? -bytes : bytes);
            double readable;
            string suffix;
            // The thresholds are powers of two, from 2^60 down to 2^10; each branch shifts by ten
            // bits less than its unit, and the division by 1024 below keeps a fraction.
            if (absolute >= 0x1000000000000000) {
                suffix = "EB";
                readable = absolute >> 50;
            }
            else if (absolute >= 0x4000000000000) {
                suffix = "PB";
                readable = absolute >> 40;
            }
            else if (absolute >= 0x10000000000) {
                suffix = "TB";
                readable = absolute >> 30;
            }
            else if (absolute >= 0x40000000) {
                suffix = "GB";
                readable = absolute >> 20;
            }
            else if (absolute >= 0x100000) {
                suffix = "MB";
                readable = absolute >> 10;
            }
            else if (absolute >= 0x400) {
                suffix = "KB";
                readable = absolute;
            }
            else {
                return absolute.ToString(sign + "0 B");
            }

            // For 3,000,000 bytes the MB branch shifts to 2929, and 2929 / 1024 prints as 2.86MB.
            readable /= 1024;
            return sign + readable.ToString("0.###") + suffix;
        }
    }
}
