/*
 * Read-only collection over a fixed set of distinct values. The values are copied to an array at
 * construction and served through ICollection<T0>. Members that would change the collection are
 * implemented explicitly and throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public sealed class EmulatorInfo<T0> : ICollection<T0>
    {
        private readonly T0[] values;

        public EmulatorInfo(IEnumerable<T0> values)
        {
            // ToArray takes a snapshot, so later changes to the source sequence are not seen.
            this.values = values.ToArray();

            // Duplicates are found with default equality: { 1, 2, 2 } has 2 distinct values out of
            // 3, so it throws.
            if (this.values.Distinct().Count() != this.values.Length)
                throw new ArgumentException("Values must be distinct.");
        }
        
        public IEnumerator<T0> GetEnumerator()
        {
            return ((IEnumerable<T0>)values).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Contains(T0 item)
        {
            return ((ICollection<T0>)values).Contains(item);
        }

        public void CopyTo(T0[] array, int arrayIndex)
        {
            ((ICollection<T0>)values).CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return values.Length; }
        }

        /// <summary>
        /// True because the array never changes after construction.
        /// </summary>
        public bool IsReadOnly
        {
            get { return true; }
        }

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
    }
}
