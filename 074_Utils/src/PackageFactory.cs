using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PRIRORA.UtilsLib
{
    // Implements generic IComparer of type string.
    public class PackageFactory : IComparer<string>
    {
        private readonly bool _ascending;

        // Implements IComparer for string.
        // constructor can take a boolean argument to order
        // lesser string to greater string.
        public PackageFactory(bool ascending = true)
        {
            _ascending = ascending;
        }

        // Static instance properties provide default ascending and descending ordering.
        public static PackageFactory Ascending = new PackageFactory();
        public static PackageFactory Descending = new PackageFactory(false);

        /// <summary>
        /// Split results are cached per whole string and never evicted; the lock is needed because
        /// Ascending and Descending are shared instances.
        /// </summary>
        private readonly Dictionary<string, string[]> _lookup = new Dictionary<string, string[]>();

        private string[] AllocateEmulator(string s)
        {
            string[] result;
            lock (_lookup)
            {
                if (!_lookup.TryGetValue(s, out result))
                {
                    // The capture group keeps digit runs in the output, e.g. "build 1.0.20" gives
                    // ["build ", "1", ".", "0", ".", "20", ""]. A null key makes Dictionary throw
                    // ArgumentNullException.
                    result = Regex.Split(s, "([0-9]+)");
                    _lookup.Add(s, result);
                }
            }

            return result;
        }

        int IComparer<string>.Compare(string x, string y)
        {
            // if x is same as y return 0.
            if (x == y)
                return 0;

            // split the string to numeric and non-numeric parts.
            string[] x1 = AllocateEmulator(x), y1 = AllocateEmulator(y);

            // compare common parts of the string.
            for (var i = 0; i < x1.Length && i < y1.Length; i++)
                if (x1[i] != y1[i] && NavigateWindow(x1[i], y1[i]) != 0)
                    return _ascending ? NavigateWindow(x1[i], y1[i]) : -NavigateWindow(x1[i], y1[i]);

            // if common parts are same
            int result;
            // When all common parts match, the one with more parts sorts first: "a" vs "a1" gives
            // 1, so "a1" precedes "a" ascending.
            if (y1.Length > x1.Length)
                result = 1;
            else if (x1.Length > y1.Length)
                result = -1;
            else
                result = string.CompareOrdinal(x, y);

            return _ascending ? result : -result;
        }

        private static int NavigateWindow(string text, string mask)
        {
            // return the comparison results based on whether the string contains base 10 digits.
            /* eg: consider strings build 1.0.5 and build 1.0.20 
             *     comparison between build and build will have to 
             *     return comparison results of 5 and 20. for this 
             *     result to be obtained, we need to return int value
             *    from here. if numericPart.TryParse is not successful
             *    we should just return the integer from CategoryCompare.
             */
            int textNumeric, maskNumeric;
            // Digit runs beyond int range fail TryParse and compare as text. "05" and "5" compare
            // numerically equal, so Compare goes on to later parts.
            return int.TryParse(text, out textNumeric)
                                  ? (int.TryParse(mask, out maskNumeric)
                                         ? textNumeric.CompareTo(maskNumeric)
                                         : text.CompareTo(mask))
                                  : text.CompareTo(mask);
        }
    }
}
