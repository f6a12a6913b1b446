/*
 * Compares strings in natural order, so runs of digits compare by numeric value: "file9" sorts
 * before "file10". Each string is split into text and digit parts, the parts are compared pair by
 * pair, and when all shared parts tie the part count and then an ordinal comparison decide. The
 * ascending flag negates every result, and split results are cached per instance under a lock, so
 * one instance can be shared across threads.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PRIRORA.UtilsLib
{
    public class ToolboxSettings : IComparer<string>
    {
        private readonly bool ascending;
        /// <summary>
        /// Avoids running the regex again for strings seen before; entries are kept for the life of
        /// the instance.
        /// </summary>
        private readonly Dictionary<string, string[]> splitCache = new Dictionary<string, string[]>();
        public ToolboxSettings(bool ascending = true)
        {
            this.ascending = ascending;
        }
        public static ToolboxSettings currentFilter = new ToolboxSettings(true);
        public static ToolboxSettings wrapperList = new ToolboxSettings(false);
        private string[] Split(string text)
        {
            string[] result;
            lock (splitCache)
            {
                if (!splitCache.TryGetValue(text, out result))
                {
                    // The capture group keeps the digit runs in the result, so "file10" splits
                    // into "file", "10" and "".
                    result = Regex.Split(text, "([0-9]+)");
                    splitCache.Add(text, result);
                }
            }
            return result;
        }
        int IComparer<string>.Compare(string x, string y)
        {
            // Also lets two null strings compare equal before Split, whose dictionary lookup does
            // not accept a null key.
            if (x == y)
            {
                return 0;
            }
            string[] subsA = Split(x);
            string[] subsB = Split(y);
            int length = Math.Min(subsA.Length, subsB.Length);
            for (int i = 0; i < length; i++)
            {
                if (subsA[i] != subsB[i])
                {
                    int result = CompareParts(subsA[i], subsB[i]);
                    // Different parts can still tie, as "01" and "1" both parse to 1, so the
                    // comparison moves on to the next part.
                    if (result == 0)
                    {
                        continue;
                    }
                    if (ascending)
                    {
                        return result;
                    }
                    return -result;
                }
            }
            int result2;
            // When the shared parts tie, the string with more parts sorts first: "a" against "a1"
            // (parts "a", "1", "") returns 1.
            if (subsB.Length > subsA.Length)
            {
                result2 = 1;
            }
            else
            {
                if (subsA.Length > subsB.Length)
                {
                    result2 = -1;
                }
                else
                {
                    // Same part count with tied parts, such as "a01" and "a1", falls back to
                    // ordinal order, where '0' is below '1', so "a01" comes first.
                    result2 = string.CompareOrdinal(x, y);
                }
            }
            if (ascending)
            {
                return result2;
            }
            return -result2;
        }
        private static int CompareParts(string left, string right)
        {
            int val2;
            // A digit run too long for int fails to parse and is compared as text instead.
            if (!int.TryParse(left, out val2))
            {
                // CompareTo is culture-sensitive, unlike the ordinal fallback in Compare.
                return left.CompareTo(right);
            }
            int val3;
            if (!int.TryParse(right, out val3))
            {
                return left.CompareTo(right);
            }
            return val2.CompareTo(val3);
        }
    }
}
