/*
 * Wraps a fixed array built from a sequence, rejecting duplicates, and exposes it through
 * ICollection<T>, with the mutating members throwing NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A read-only collection of distinct values, copied from the given sequence.
    /// </summary>
    public sealed class PluginSettings<T> : ICollection<T>
    {
        readonly T[] _list;
        public PluginSettings(IEnumerable<T> list)
        {
            _list = list.ToArray();
            // Distinct uses T's default equality comparer, so [1, 2, 1] has 2 distinct values
            // against length 3 and throws.
            if (_list.Distinct().Count() != _list.Length)
            {
                throw new ArgumentException("Values must be distinct.");
            }
        }

        #region IEnumerable methods

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_list).GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region ICollection methods

        void ICollection<T>.Add(T item) { throw new NotSupportedException(); }
        void ICollection<T>.Clear() { throw new NotSupportedException(); }
        /// <summary>
        /// Contains scans the array linearly with the default comparer.
        /// </summary>
        public bool Contains(T item) { return _list.Contains(item); }
        /// <summary>
        /// Throws if the destination lacks room from arrayIndex onward.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex) { _list.CopyTo(array, arrayIndex); }
        public int Count { get { return _list.Length; } }
        public bool IsReadOnly { get { return true; } }


        bool ICollection<T>.Remove(T item) { throw new NotSupportedException(); }

        #endregion
    }

}
