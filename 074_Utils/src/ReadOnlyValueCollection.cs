using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary> Represents safe read-only collection of enumeration values. </summary>
    /// <typeparam name="T"> Type of enum </typeparam>
    public sealed class ReadOnlyValueCollection<T> : ICollection<T>
    {
        private readonly T[] values;

        /// <summary> Immutable enum class. </summary>
        /// <param name="values"> This is IEnumerable so you can pass Enum.GetValues(typeof(T)) </param>
        public ReadOnlyValueCollection(IEnumerable<T> values)
        {
            this.values = values.ToArray();

            // Duplicates are rejected using the default equality comparer for T.
            if( this.values.Distinct().Count() != this.values.Length )
                throw new ArgumentException( "Values must be distinct." );
        }

        public IEnumerator<T> GetEnumerator() { return ( (IEnumerable<T>)values ).GetEnumerator( ); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public bool Contains(T item) { return ( (ICollection<T>)values ).Contains( item ); }

        public void CopyTo(T[] array, int arrayIndex) { ( (ICollection<T>)values ).CopyTo( array, arrayIndex ); }

        public int Count => values.Length;

        public bool IsReadOnly => true;

        /// <summary>
        /// Mutating members are explicit and always throw, matching IsReadOnly returning true.
        /// </summary>
        void ICollection<T>.Add(T item) { throw new NotSupportedException(); }

        void ICollection<T>.Clear() { throw new NotSupportedException(); }

        bool ICollection<T>.Remove(T item) { throw new NotSupportedException(); }
    }
}
