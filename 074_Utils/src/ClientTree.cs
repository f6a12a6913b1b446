using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Since Enum shouldn't support basic operations, I made a custom enum class
    /// it restricts all methods for instantiating your class to only the values
    /// in the "enum". "Enums" must be distinct values, and will throw an
    /// exception if not
    /// </summary>
    public sealed class ClientTree<Treval> : ICollection<Treval>, IEnumerable<Treval>, IEnumerable
    {
        readonly Treval[] _values;

        /// <summary>
        /// The values are copied once, so later changes to the source do not affect this set.
        /// </summary>
        public ClientTree(IEnumerable<Treval> values)
        {
            _values = values.ToArray();

            // Uses the default equality comparer; any repeat, e.g. {1,2,2}, throws.
            if (_values.Distinct().Count() != _values.Length)
            {
                throw new ArgumentException("Values must be distinct.");
            }
        }

        #region IEnumerable<Treval> Members

        public IEnumerator<Treval> GetEnumerator()
        {
            return ((IEnumerable<Treval>)_values).GetEnumerator();
        }

        #endregion IEnumerable<Treval> Members

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable Members

        #region ICollection<Treval> Members

        public bool Contains(Treval item)
        {
            return _values.Contains(item);
        }

        public void CopyTo(Treval[] array, int arrayIndex)
        {
            _values.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _values.Length; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// The set is fixed after construction, so every ICollection change throws.
        /// </summary>
        void ICollection<Treval>.Add(Treval item)
        {
            throw new NotSupportedException();
        }

        void ICollection<Treval>.Clear()
        {
            throw new NotSupportedException();
        }

        bool ICollection<Treval>.Remove(Treval item)
        {
            throw new NotSupportedException();
        }

        #endregion ICollection<Treval> Members

    }


}
