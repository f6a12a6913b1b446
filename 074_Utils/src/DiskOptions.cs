using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Represents a generic readonly collection which cannot be indexed.
    /// </summary>
    /// <typeparam name="T0">The type of elements contained in the collection.</typeparam>
    public sealed class DiskOptions<T0> : ICollection<T0>
    {
        private readonly T0[] values;

        /// <summary>
        /// Infers the type of the collection, takes the argument,
        /// and places it in a readonly field.
        /// </summary>
        /// <param name="values">The list to use in this collection.</param>
        public DiskOptions(IEnumerable<T0> values)
        {
            // Copied once, so later changes to the source sequence do not show in this collection.
            // A null source throws ArgumentNullException here.
            this.values = values.ToArray();
            // Duplicates are found with the default equality comparer of T0. One duplicate rejects
            // the whole input, while an empty input is accepted.
            if (this.values.Distinct().Count() != this.values.Length)
            {
                throw new ArgumentException("Values must be distinct.");
            }

        }

        #region Implementation of IEnumerable

        /// <summary>
        /// Returns an enumerator over the values of this collection.
        /// </summary>
        /// <returns>An enumerator over the values.</returns>
        public IEnumerator<T0> GetEnumerator()
        {
            // Arrays implement ICollection<T0>, so enumeration, Contains and CopyTo use the
            // array's own implementations.
            return ((ICollection<T0>) values).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Implementation of ICollection<T>

        /// <summary>
        /// Determines whether an item is in this collection.
        /// </summary>
        /// <param name="item">The item to search for.</param>
        /// <returns>True if the item can be found, otherwise false.</returns>
        public bool Contains(T0 item)
        {
            return ((ICollection<T0>) this.values).Contains(item);
        }

        /// <summary>
        /// Copies the elements of the collection to an array, starting at a
        /// particular array index.
        /// </summary>
        /// <param name="array">
        /// The destination array into which values are to be copied.
        /// The array must have enough space to hold all of the values
        /// from the start index. Existing values are overwritten.
        /// </param>
        /// <param name="arrayIndex">
        /// The zero-based offset at which copying is to begin.
        /// </param>
        public void CopyTo(T0[] array, int arrayIndex)
        {
            ((ICollection<T0>) this.values).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Returns the size of the collection.
        /// </summary>
        public int Count
        {
            get { return values.Length; }
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// The mutators throw NotSupportedException, in line with IsReadOnly. They are explicit, so
        /// they appear only through the interface.
        /// </summary>
        void ICollection<T0>.Add(T0 item)
        {
            throw new NotSupportedException();
        }

        void ICollection<T0>.Clear()
        {
            throw new NotSupportedException();
        }

        bool ICollection<T0>.Remove(T0 item)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
