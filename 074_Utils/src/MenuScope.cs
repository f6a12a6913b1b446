/*
 * Compares strings in natural order. Each string is split into alternating text and digit runs,
 * and the runs are compared pairwise, with digit runs compared as integers. A descending instance
 * negates the result, and each comparer caches the split of every string it sees.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    public class MenuScope : IComparer<string>
    {
        private readonly Dictionary<string, string[]> splitCache = new Dictionary<string, string[]>();
        private readonly bool ascending;
        public MenuScope(bool ascending = true)
        {
            this.ascending = ascending;
        }

        // Integer string comparer
        public static MenuScope userDataMap = new MenuScope();
        /// <summary>
        /// userDataMap sorts ascending and previousCategory descending, and both keep their split
        /// cache for the process lifetime.
        /// </summary>
        public static MenuScope previousCategory = new MenuScope(false);
        /// <summary>
        /// Obtain the value at a particular key
        /// </summary>
        /// <param name="key">The key</param>
        /// <returns>The value corresponding to the key</returns>
        private string[] GetParts(string key)
        {
            string[] parts;
            lock (splitCache)
            {
                if (!splitCache.TryGetValue(key, out parts))
                {
                    // The capture group keeps digit runs in the result, so "file10" splits into
                    // "file", "10" and "" and "file9" into "file", "9" and ""; comparing 10 with 9
                    // numerically puts file9 first.
                    parts = Regex.Split(key, "([0-9]+)");
                    splitCache.Add(key, parts);
                }
            }
            return parts;
        }

        /// <summary>
        /// Compare comparison
        /// </summary>
        /// <param name="x">First item in comparison</param>
        /// <param name="y">Second item in comparison</param>
        /// <returns>The comparison of the two</returns>
        int IComparer<string>.Compare(string x, string y)
        {
            // Two nulls return 0 here; a single null reaches the cache lookup, where Dictionary
            // rejects a null key with an exception.
            if (x == y)
            {
                return 0;
            }
            string[] xParts = GetParts(x);
            string[] yParts = GetParts(y);
            for (int i = 0; i < xParts.Length && i < yParts.Length; i++)
            {
                if (xParts[i] != yParts[i])
                {
                    int partResult = ComparePart(xParts[i], yParts[i]);
                    if (partResult == 0)
                    {
                        continue;
                    }
                    if (!ascending)
                    {
                        return -partResult;
                    }
                    return partResult;
                }
            }
            int result;
            // When all shared parts are equal, the string with fewer parts sorts first.
            if (yParts.Length > xParts.Length)
            {
                result = -1;
            }
            else if (xParts.Length > yParts.Length)
            {
                result = 1;
            }
            else
            {
                // Reached when both part lists have the same length and every part compared equal,
                // such as "007" and "7"; ordinal comparison then puts "007" first.
                result = string.CompareOrdinal(x, y);
            }
            if (!ascending)
            {
                return -result;
            }
            return result;
        }

        private static int ComparePart(string left, string right)
        {
            int number;
            // A run too long for int fails to parse and falls back to culture-sensitive string
            // comparison.
            if (!int.TryParse(left, out number))
            {
                return left.CompareTo(right);
            }
            int number2;
            if (!int.TryParse(right, out number2))
            {
                return left.CompareTo(right);
            }
            return number.CompareTo(number2);
        }
    }
}
