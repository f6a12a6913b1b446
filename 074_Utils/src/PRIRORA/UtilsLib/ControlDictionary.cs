namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Enumerated collection.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public sealed class ControlDictionary<T> : ICollection<T>
    {
        /// <summary>
        /// A snapshot taken at construction. Later changes to the source sequence are not seen.
        /// </summary>
        private readonly T[] values;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlDictionary{T}"/> class.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <exception cref="ArgumentException">Values must be distinct.</exception>
        public ControlDictionary(IEnumerable<T> values)
        {
            // The source is enumerated exactly once. A null argument throws ArgumentNullException
            // from ToArray.
            this.values = values.ToArray();

            // Uses the default equality comparer, and two nulls count as duplicates. An empty
            // sequence is accepted and gives Count 0.
            if (this.values.Distinct().Count() != this.values.Length)
                throw new ArgumentException("Values must be distinct.");
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.IEnumerator"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            // The cast is needed because an array's public GetEnumerator is non-generic.
            return ((IEnumerable<T>)values).GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1"/> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
        /// <returns>
        /// true if <paramref name="item"/> is found in the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false.
        /// </returns>
        public bool Contains(T item)
        {
            // Linear search using the default equality comparer. Cost grows with Count.
            return ((ICollection<T>)values).Contains(item);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            ((ICollection<T>)values).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        /// <returns>
        /// The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </returns>
        public int Count
        {
            get { return values.Length; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
        /// </summary>
        /// <value></value>
        /// <returns>true if the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only; otherwise, false.</returns>
        public bool IsReadOnly
        {
            // Matches the explicit Add, Clear and Remove, which always throw
            // NotSupportedException.
            get { return true; }
        }

        /// <summary>
        /// This collection is read only.
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        void ICollection<T>.Add(T item)
        {
            // Implemented explicitly, so the mutators are reachable only through an ICollection<T>
            // reference.
            throw new NotSupportedException();
        }

        /// <summary>
        /// This collection is read only.
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        void ICollection<T>.Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This collection is read only.
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        bool ICollection<T>.Remove(T item)
        {
            throw new NotSupportedException();
        }
    }
}
