/*
 * Wraps a private array snapshot of items as a read-only ICollection that refuses duplicates when
 * it is built. Reads go straight to the array, and Add, Clear and Remove throw
 * NotSupportedException.
 */
namespace PRIRORA.UtilsLib {

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class DistinctCollection<T> : ICollection<T> {

        #region Fields

        private readonly T[] values;

        #endregion

        #region Constructors

        public DistinctCollection(IEnumerable<T> values) {
            // ToArray makes a new array, so later changes to the source sequence do not show here;
            // a null sequence throws ArgumentNullException.
            this.values = values.ToArray();
            // Distinct uses the default equality comparer, so duplicates are judged by Equals and
            // GetHashCode: { 1, 2, 2 } yields two distinct items against a length of three, and
            // the constructor throws.
            if (this.values.Distinct().Count() != this.values.Length) {
                throw new ArgumentException("Values must be distinct.");
            }
        }

        #endregion

        #region Methods

        public IEnumerator<T> GetEnumerator() {
            return ((IEnumerable<T>)this.values).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }

        public bool Contains(T item) {
            return ((ICollection<T>)this.values).Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex) {
            ((ICollection<T>)this.values).CopyTo(array, arrayIndex);
        }

        public int Count {
            get {
                return this.values.Length;
            }
        }

        public bool IsReadOnly {
            get {
                return true;
            }
        }

        /// <summary>
        /// Add, Clear and Remove are explicit implementations, so they can be called only through
        /// an ICollection&lt;T&gt; reference, and IsReadOnly reports true to match.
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

        #endregion
    }
}
