/*
 * Formats a byte count as a readable string with a binary-unit suffix and up to three decimals.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public static class TreeNode
    {
        public static string ClearLine(long bytes)
        {
            // Negative values are scaled by their magnitude, with a leading "-".
            string formatStr = bytes < 0 ? "-" : "";
            // long.MinValue has no positive counterpart and Math.Abs would throw on it, so it is
            // replaced by long.MaxValue, one byte smaller.
            long size = bytes == long.MinValue ? long.MaxValue : Math.Abs(bytes);
            double d;
            string suffix;
            // Each branch shifts by ten bits fewer than its unit and divides by 1024 afterwards to
            // keep the fraction, e.g. 1536 bytes takes the KB branch and gives 1.5KB.
            if (size >= 0x1000000000000000) // Exabyte
            {
                suffix = "EB";
                d = (double)(size >> 50);
            }
            else if (size >= 0x4000000000000) // Petabyte
            {
                suffix = "PB";
                d = (double)(size >> 40);
            }
            else if (size >= 0x10000000000) // Terabyte
            {
                suffix = "TB";
                d = (double)(size >> 30);
            }
            else if (size >= 0x40000000) // Gigabyte
            {
                suffix = "GB";
                d = (double)(size >> 20);
            }
            else if (size >= 0x100000) // Megabyte
            {
                suffix = "MB";
                d = (double)(size >> 10);
            }
            else if (size >= 0x400) // Kilobyte
            {
                suffix = "KB";
                d = (double)size;
            }
            else
            {
                // Below 1024 the count is printed as a whole number with a literal " B". The minus
                // sign is put into the format string, where it is printed as a literal.
                return size.ToString(formatStr + "0 B"); // Byte
            }
            d /= 1024;
            return formatStr + d.ToString("0.###") + suffix;
        }
    }
}
