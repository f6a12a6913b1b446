/*
 * Holds a fixed snapshot of distinct values as a read-only ICollection. The constructor copies the
 * source into an array and rejects duplicates, lookups and enumeration go straight to that array,
 * and Add, Clear and Remove throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public sealed class TemplateQueue<T0> : ICollection<T0>, IEnumerable<T0>, IEnumerable
    {
        private readonly T0[] sessionPosition;

        public TemplateQueue(IEnumerable<T0> sessionPosition)
        {
            // Copying means later changes to the source sequence do not show here.
            this.sessionPosition = sessionPosition.ToArray();
            // Duplicates are judged by the default equality comparer, so two nulls or two equal
            // strings both fail here; an empty source is accepted.
            if (this.sessionPosition.Distinct().Count() != this.sessionPosition.Length)
            {
                throw new ArgumentException("Values must be distinct.");
            }
        }

        public IEnumerator<T0> GetEnumerator()
        {
            return ((IEnumerable<T0>)sessionPosition).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Contains(T0 item)
        {
            return ((ICollection<T0>)sessionPosition).Contains(item);
        }

        public void CopyTo(T0[] array, int arrayIndex)
        {
            ((ICollection<T0>)sessionPosition).CopyTo(array, arrayIndex);
        }

        public int Count => sessionPosition.Length;

        public bool IsReadOnly => true;

        void ICollection<T0>.Add(T0 sessionPosition)
        {
            throw new NotSupportedException();
        }

        void ICollection<T0>.Clear()
        {
            throw new NotSupportedException();
        }

        bool ICollection<T0>.Remove(T0 sessionPosition)
        {
            throw new NotSupportedException();
        }
    }
}
