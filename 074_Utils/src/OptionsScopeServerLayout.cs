/*
 * Orders version-like strings by splitting each into alternating text and digit runs and comparing
 * run by run, digits by numeric value. Split results are cached per string under a lock. The two
 * static instances give ascending and descending order; descending negates every result.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     Compares which version numbers are the highest.
    /// </summary>
    public class OptionsScopeServerLayout : IComparer<string>
    {
        private readonly bool ascending;

        /// <summary>
        /// Entries are added and never removed, so the cache holds every distinct string compared.
        /// </summary>
        private readonly Dictionary<string, string[]> splitCache = new Dictionary<string, string[]>();

        public OptionsScopeServerLayout(bool ascendingorder = true)
        {
            ascending = ascendingorder;
        }

        public static OptionsScopeServerLayout nextPropStore = new OptionsScopeServerLayout();

        public static OptionsScopeServerLayout syncObjectCache = new OptionsScopeServerLayout(false);


        private string[] SplitParts(string version)
        {
            string[] value;

            lock (splitCache)
            {
                if (!splitCache.TryGetValue(version, out value))
                {
                    // The capture group keeps the digit runs in the output, e.g. "1.10b" splits
                    // into "", "1", ".", "10", "b".
                    value = Regex.Split(version, "([0-9]+)");
                    splitCache.Add(version, value);
                }
            }

            return value;
        }

        /// <summary>
        /// Numeric only when both runs parse as int, so "10" follows "9"; otherwise, including
        /// digit runs too large for int, a culture-aware string comparison decides.
        /// </summary>
        private static int CompareParts(string part, string otherPart)
        {
            if (!int.TryParse(part, out var item1))
            {
                return part.CompareTo(otherPart);
            }

            if (!int.TryParse(otherPart, out var item2))
            {
                return part.CompareTo(otherPart);
            }

            return item1.CompareTo(item2);
        }

        int IComparer<string>.Compare(string x, string y)
        {
            // Two nulls compare equal; a single null throws, since the cache dictionary rejects a
            // null key.
            if (x == y)
            {
                return 0;
            }

            var parts = SplitParts(x);
            var toParts = SplitParts(y);

            int result;

            var length = System.Math.Min(parts.Length, toParts.Length);

            for (var i = 0; i < length; i++)
            {
                if (parts[i] == toParts[i])
                {
                    continue;
                }

                result = CompareParts(parts[i], toParts[i]);

                if (result == 0)
                {
                    continue;
                }

                if (!ascending)
                {
                    return -result;
                }

                return result;
            }

            // When all common runs match, the string with more runs sorts first.
            if (toParts.Length > parts.Length)
            {
                result = 1;
            }
            else if (parts.Length > toParts.Length)
            {
                result = -1;
            }
            else
            {
                // Same run count and no run decided, e.g. "01" against "1" where 1 equals 1:
                // ordinal comparison puts "01" first.
                result = string.CompareOrdinal(x, y);
            }

            if (!ascending)
            {
                return -result;
            }

            return result;
        }
    }
}
