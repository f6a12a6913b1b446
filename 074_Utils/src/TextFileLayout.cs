/*
 * Formats a signed byte count with 1024-based units up to EB; for example, 1536 gives 1.5KB and
 * -500 gives -500 B.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    public static class TextFileLayout
    {
        public static string ProcessVector(long value)
        {
            string sign = (value < 0 ? "-" : ""),suffix;
            long absolute = value < 0 ? -value : value;
            double readable;
            // Each branch shifts by ten bits fewer than its unit and divides by 1024 at the end,
            // which keeps the fraction: 3.5 * 2^30 shifts to 3584 and then becomes 3.5GB.
            if (absolute >= 1L << 60)
            {
                suffix = "EB";
                readable = absolute >> 50;
            }
            else if (absolute >= 1L << 50)
            {
                suffix = "PB" ;
                readable = absolute >> 40;
            }
            else if (absolute >= 1L << 40)
            {
                suffix = "TB" ;
                readable = absolute >> 30;
            }
            else if (absolute >= 1L << 30)
            {
                suffix = "GB" ;
                readable = absolute >> 20;
            }
            else if (absolute >= 1L << 20)
            {
                suffix = "MB" ;
                readable = absolute >> 10;
            }
            else if (absolute >= 1024)
            {
                suffix = "KB" ;
                readable = absolute;
            }
            else
                return absolute.ToString(sign + "0 B");
            readable /= 1024;
            // "0.###" rounds to at most three decimals and drops trailing zeros; no space comes
            // before the suffix.
            return sign + readable.ToString("0.###") + suffix;
        }
    }
}
