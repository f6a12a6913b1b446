/*
 * Compares strings so that runs of digits sort by numeric value, giving "file2" before "file10".
 * Each string is split into alternating text and digit parts, and the result is cached per
 * instance. Parts are compared pairwise until one pair differs in order; after that the part count
 * decides, and then plain ordinal order. The direction flag negates every non-zero result, so one
 * code path serves both orders.
 */
namespace PRIRORA.UtilsLib {

    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    public class NaturalStringComparer : IComparer<string> {

        #region Static Fields

        /// <summary>
        /// These static instances are public, non-readonly fields; each keeps its own cache,
        /// guarded by the lock in Split.
        /// </summary>
        public static NaturalStringComparer Ascending = new NaturalStringComparer();

        public static NaturalStringComparer Descending = new NaturalStringComparer(false);

        #endregion

        #region Constructors

        public NaturalStringComparer(bool ascending = true) {
            this.ascending = ascending;
        }

        #endregion

        #region Methods

        private string[] Split(string text) {
            string[] r;
            // The cache is never pruned, so every distinct string compared stays in memory for the
            // life of the comparer.
            lock (this.cache) {
                if (!this.cache.TryGetValue(text, out r)) {
                    // The capturing group keeps the digit runs in the output, so "a10b" splits
                    // into "a", "10", "b"; a leading or trailing digit run adds an empty part, as
                    // "10a" gives "", "10", "a".
                    r = Regex.Split(text, "([0-9]+)");
                    this.cache.Add(text, r);
                }
            }
            return r;
        }

        int IComparer<string>.Compare(string first, string second) {
            // String equality returns 0 at once and also covers two nulls; a single null goes on
            // to Split, where the dictionary lookup throws ArgumentNullException.
            if (first == second) return 0;

            string[] x = this.Split(first), y = this.Split(second);

            int result;
            for (int index = 0; index < x.Length && index < y.Length; index++)
                if (x[index] != y[index]) {
                    // Parts that differ as text but compare equal, such as "01" and "1", are
                    // skipped so that later parts can decide.
                    result = ComparePart(x[index], y[index]);
                    if (result == 0) continue;
                    return this.ascending ? result : -result;
                }

            // When all shared parts match, the string with fewer parts sorts first in ascending
            // order, so "abc" sorts before "abc123".
            if (y.Length > x.Length) {
                result = -1;
            }
            else if (x.Length > y.Length) {
                result = 1;
            }
            else {
                // This fallback keeps distinct strings from comparing equal: "a01" and "a1" tie on
                // every part, and ordinal order puts "a01" first because '0' comes before '1'.
                result = string.CompareOrdinal(first, second);
            }

            return this.ascending ? result : -result;
        }

        private static int ComparePart(string first, string second) {
            int x, y;
            // A part that is not a number uses culture-sensitive CompareTo, and so does a digit
            // run too long for int; numeric order applies only when both parts parse.
            if (!int.TryParse(first, out x))
                return first.CompareTo(second);

            if (!int.TryParse(second, out y))
                return first.CompareTo(second);

            return x.CompareTo(y);
        }
        #endregion
        #region Fields
        private readonly bool ascending;
        private readonly Dictionary<string, string[]> cache = new Dictionary<string, string[]>();
        #endregion
    }
}
