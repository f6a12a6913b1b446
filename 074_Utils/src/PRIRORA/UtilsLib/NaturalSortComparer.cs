using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Orders strings as people read them: runs of digits compare by their number, so "Amp2"
    /// comes before "Amp10"; the other characters compare as text, ignoring case unless the
    /// comparer is a case-sensitive one. Null sorts before any string.
    /// </summary>
    public sealed class NaturalSortComparer : IComparer<string>
    {
        public static readonly NaturalSortComparer Ascending = new NaturalSortComparer(false, false);
        public static readonly NaturalSortComparer AscendingCaseSensitive = new NaturalSortComparer(false, true);
        public static readonly NaturalSortComparer Descending = new NaturalSortComparer(true, false);
        public static readonly NaturalSortComparer DescendingCaseSensitive = new NaturalSortComparer(true, true);

        private readonly bool descending;
        private readonly StringComparison textComparison;

        private NaturalSortComparer(bool descending, bool caseSensitive)
        {
            this.descending = descending;
            textComparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        }

        public int Compare(string x, string y)
        {
            int result = CompareAscending(x, y);
            return descending ? -result : result;
        }

        private int CompareAscending(string x, string y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            int ix = 0, iy = 0;
            while (ix < x.Length && iy < y.Length)
            {
                int endX = ChunkEnd(x, ix);
                int endY = ChunkEnd(y, iy);
                int result = char.IsDigit(x[ix]) && char.IsDigit(y[iy])
                    ? CompareNumbers(x, ix, endX, y, iy, endY)
                    : string.Compare(x.Substring(ix, endX - ix), y.Substring(iy, endY - iy), textComparison);
                if (result != 0) return result;
                ix = endX;
                iy = endY;
            }

            return (x.Length - ix).CompareTo(y.Length - iy);
        }

        /// <summary>
        /// The end of the run of digits, or of other characters, that starts at the index.
        /// </summary>
        private static int ChunkEnd(string s, int start)
        {
            bool digits = char.IsDigit(s[start]);
            int end = start + 1;
            while (end < s.Length && char.IsDigit(s[end]) == digits) end++;
            return end;
        }

        /// <summary>
        /// Compares two digit runs by value (leading zeros ignored), then the shorter run first.
        /// </summary>
        private static int CompareNumbers(string x, int startX, int endX, string y, int startY, int endY)
        {
            int sx = startX, sy = startY;
            while (sx < endX - 1 && x[sx] == '0') sx++;
            while (sy < endY - 1 && y[sy] == '0') sy++;
            int lengths = (endX - sx).CompareTo(endY - sy);
            if (lengths != 0) return lengths;
            int digits = string.CompareOrdinal(x, sx, y, sy, endX - sx);
            if (digits != 0) return digits;
            return (endX - startX).CompareTo(endY - startY);
        }
    }
}
