/*
 * Orders strings so that runs of digits compare by numeric value, so "file9" sorts before
 * "file10". Each string is split into alternating text and digit parts, cached per comparer
 * instance, and the parts are compared pairwise until one differs. Ties fall back to the part
 * count and then to ordinal comparison, and the descending comparer negates every result.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PRIRORA.UtilsLib
{
    public class NaturalStringComparer : IComparer<string>
    {
        private readonly bool orderAscending;
        /// <summary>
        /// Gains one entry per distinct string compared and is never trimmed; each of the two
        /// static instances shares one cache across all its callers, hence the lock.
        /// </summary>
        private readonly Dictionary<string, string[]> formatCache = new Dictionary<string, string[]>();

        public NaturalStringComparer(bool orderAscending = true)
        {
            this.orderAscending = orderAscending;
        }

        public static NaturalStringComparer Ascending = new NaturalStringComparer(true);
        public static NaturalStringComparer Descending = new NaturalStringComparer(false);

        private string[] SplitParts(string value)
        {
            string[] result;

            lock (formatCache)
            {
                if (!formatCache.TryGetValue(value, out result))
                {
                    // The capturing group keeps digit runs in the result, so "a10" splits to "a",
                    // "10" and a trailing empty string.
                    result = Regex.Split(value, "([0-9]+)");
                    formatCache.Add(value, result);
                }
            }
            return result;
        }

        int IComparer<string>.Compare(string x, string y)
        {
            if (x == y) return 0;
            string[] xParts = SplitParts(x);
            string[] yParts = SplitParts(y);
            int count;
            for (int i = 0; i < xParts.Length && i < yParts.Length; i++)
            {
                if (xParts[i] != yParts[i])
                {
                    count = ComparePart(xParts[i], yParts[i]);
                    // Parts that differ as text but not in value, such as "01" and "1", do not
                    // decide the order here.
                    if (count == 0)
                        continue;
                    if (!orderAscending)
                        return -count;
                    return count;
                }
            }
            // When one string is a prefix of the other in parts, the one with fewer parts sorts
            // before, matching ordinal order.
            if (yParts.Length > xParts.Length)
            {
                count = -1;
            }
            else if (xParts.Length > yParts.Length)
            {
                count = 1;
            }
            else
            {
                // Equal part counts and no deciding part: "x01" and "x1" end up here and compare
                // ordinally, so "x01" comes first.
                count = string.CompareOrdinal(x, y);
            }
            if (!orderAscending)
                return -count;
            return count;

        }

        private static int ComparePart(string x, string y)
        {
            int result;
            // A part that is not a digit run, or is a digit run too large for int, is compared as
            // culture-sensitive text.
            if (!int.TryParse(x, out result))
                return x.CompareTo(y);
            int i;
            if (!int.TryParse(y, out i))
                return x.CompareTo(y);
            return result.CompareTo(i);
        }
    }
}
