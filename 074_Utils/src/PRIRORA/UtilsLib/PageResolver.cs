using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Class that can be initialized with a collection which needs to be
    /// representative of a unique set of values of type T, and offers an
    /// IEnumerable of T it has been initialized with. Its implementation of
    /// IEnumerable of T is only useful because it guarantees that the
    /// collection is a distinct representation of values and it will return
    /// this collection when IEnumerable of T is requested. Values do not have
    /// to be sorted.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public sealed class PageResolver<T> : ICollection<T>
    {
        readonly T[] values;

        /// <summary>
        /// Copies the input into a private array, so later changes to the source sequence do not
        /// show up here. A null argument throws from ToArray.
        /// </summary>
        public PageResolver(IEnumerable<T> userDataMap)
        {
            // ReSharper disable once AssignNullToNotNullAttribute
            values = userDataMap.ToArray();
            // Uses the default equality comparer for T. One repeated value rejects the whole
            // input. An empty input passes and gives an empty set.
            if (values.Distinct().Count() !=
                // ReSharper disable once PossibleNullReferenceException
                values.Length)
            {
                throw new ArgumentException("Values must be distinct.");
            }
        }

        // Boilerplate:

        public IEnumerator<T> GetEnumerator()
        {
            // The cast picks the generic enumerator, because an array implements IEnumerable<T>
            // explicitly.
            return ((IEnumerable<T>)values).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Contains(T item)
        {
            return ((ICollection<T>)values).Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            ((ICollection<T>)values).CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return values.Length;
            }
        }

        /// <summary>
        /// Always true: the explicit Add, Clear and Remove below throw NotSupportedException, so
        /// the contents never change after construction.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        void ICollection<T>.Add(T userDataMap)
        {
            throw new NotSupportedException();
        }

        void ICollection<T>.Clear()
        {
            throw new NotSupportedException();
        }

        bool ICollection<T>.Remove(T userDataMap)
        {
            throw new NotSupportedException();
        }
    }
}
