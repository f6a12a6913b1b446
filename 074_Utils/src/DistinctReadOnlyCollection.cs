/*
 * Holds a fixed snapshot of distinct values as an ICollection<T> whose mutating members throw
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public sealed class DistinctReadOnlyCollection<T> : ICollection<T>
    {
        private readonly T[] values;

        public DistinctReadOnlyCollection(IEnumerable<T> values) {
            // The input is copied once, so later changes to the source sequence are not seen here;
            // a null source throws from ToArray.
            this.values = values.ToArray();

            // Distinctness uses T's default equality comparer; {1, 2, 2} yields 2 distinct of 3
            // values and is rejected.
            if (this.values.Distinct().Count() != this.values.Length) {
                throw new ArgumentException("Values must be distinct.");
            }
        }

        public IEnumerator<T> GetEnumerator() => values.AsEnumerable().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Contains(T item) => values.Contains(item);

        public void CopyTo(T[] array, int arrayIndex) => values.CopyTo(array, arrayIndex);

        public int Count => values.Length;

        public bool IsReadOnly => true;

        /// <summary>
        /// Implemented explicitly, so Add, Clear and Remove are only reachable through an
        /// ICollection&lt;T&gt; reference.
        /// </summary>
        void ICollection<T>.Add(T item) {
            throw new NotSupportedException();
        }

        void ICollection<T>.Clear() {
            throw new NotSupportedException();
        }

        bool ICollection<T>.Remove(T item) {
            throw new NotSupportedException();
        }
    }
}
