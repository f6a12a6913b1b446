/*
 * Two thread-shared helpers. BuilderStack pools T1 instances, handing out a pooled one or a new
 * one and taking them back after Reset. EditorQueue orders strings naturally by splitting them
 * into digit and non-digit runs and comparing digit runs as numbers. Both guard their shared
 * collection with a lock.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public class BuilderStack<T1>
        where T1 : ActionContext, new()
    {
        private readonly Stack<T1> _items = new Stack<T1>();
        private readonly object _sync = new object();

        /// <summary>
        /// Pops a pooled instance under the lock, or builds a new T1 when the pool is empty.
        /// </summary>
        public T1 SortClient()
        {
            lock (_sync)
            {
                return _items.Count == 0 ? new T1() : _items.Pop();
            }
        }

        /// <summary>
        /// Reset runs on the caller's thread outside the lock before the push; returning the same
        /// instance twice would let two callers receive it.
        /// </summary>
        public void QuoteControl(T1 item)
        {
            item.Reset();
            lock (_sync)
            {
                _items.Push(item);
            }
        }
    }

    public class EditorQueue : IComparer<string> 
    {
        private readonly bool _ascending;
        private readonly Dictionary<string, string[]> _parts = new Dictionary<string, string[]>();
        public EditorQueue(bool ascending = true)
        {
            _ascending = ascending;
        }
        public static EditorQueue previousCaption = new EditorQueue(true);
        public static EditorQueue url = new EditorQueue(false);
        private string[] SplitParts(string text)
        {
            string[] parts;
            lock (_parts)
            {
                if (!_parts.TryGetValue(text, out parts))
                {
                    // The capture group keeps digit runs in the result, so "file10.txt" becomes
                    // "file", "10", ".txt", and a leading digit gives an empty first part. Splits
                    // are cached per distinct string and never evicted.
                    parts = System.Text.RegularExpressions.Regex.Split(text, "([0-9]+)");
                    _parts.Add(text, parts);
                }
            }


            return parts;
        }
        int IComparer<string>.Compare(string x, string y)
        {
            if (x == y)
                return 0;

            var xParts = SplitParts(x);
            var yParts = SplitParts(y);
            for (var i = 0; i < xParts.Length && i < yParts.Length; i++)
            {
                if (xParts[i] == yParts[i]) continue;

                var result = CompareParts(xParts[i], yParts[i]);
                if (result == 0) continue;
                return _ascending ? result : -result;
            }

            int lengthResult;

            // When all shared parts match, the string with fewer parts sorts first in ascending
            // order.
            if (yParts.Length > xParts.Length)
                lengthResult = -1;

            else if (xParts.Length> yParts.Length)
                lengthResult = 1;

            else
                lengthResult = string.CompareOrdinal(x, y);

            
            // Equal part counts fall back to ordinal order, so "a01" and "a1", whose numbers
            // compare equal, still order with "a01" first; descending order negates this tie-break
            // too.
            return _ascending ? lengthResult : -lengthResult;
        }

        private static int CompareParts(string x, string y)
        {
            // Digit runs too long for int fail to parse and fall back to culture-sensitive string
            // comparison.
            if (!int.TryParse(x, out var xNumber))
                return x.CompareTo(y);

            if (!int.TryParse(y, out var yNumber))
                return x.CompareTo(y);

            return xNumber.CompareTo(yNumber);
        }
    }
}
