/*
 * Wraps a sequence as a read-only collection of distinct items. The constructor copies the input
 * into an array once and rejects duplicates. Enumeration, Contains, CopyTo and Count all read that
 * array, and the mutating ICollection members throw NotSupportedException, so the contents stay
 * fixed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    // read-only collection of distinct values
    public sealed class DatabaseEditor<T> : ICollection<T>
    {
        private readonly T[] _isArrayForegroundX;


        public DatabaseEditor(IEnumerable<T> value)
        {
            // ToArray takes a snapshot, so later changes to the source sequence do not show here.
            _isArrayForegroundX = value.ToArray();
            // Distinct uses the default equality comparer: for {1, 2, 2} it yields 2 items against
            // a length of 3, so construction throws.
            if (_isArrayForegroundX.Distinct().Count() != _isArrayForegroundX.Length)
                throw new ArgumentException("Values must be distinct.");
        }

        #region Implementation of IEnumerable

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>) _isArrayForegroundX).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion Implementation of IEnumerable

        #region Implementation of ICollection<T>

        public bool Contains(T item)
        {
            return ((ICollection<T>) _isArrayForegroundX).Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            ((ICollection<T>) _isArrayForegroundX).CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _isArrayForegroundX.Length; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        void ICollection<T>.Add(T item)
        {
            throw new NotSupportedException();
        }

        void ICollection<T>.Clear()
        {
            throw new NotSupportedException();
        }

        bool ICollection<T>.Remove(T item)
        {
            throw new NotSupportedException();
        }

        #endregion Implementation of ICollection<T>
    }
}
