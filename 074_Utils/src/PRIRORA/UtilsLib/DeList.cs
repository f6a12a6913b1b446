namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// A double-ended list: items are added at the back and taken from the front in constant
    /// time, and any item can be read or a run of items removed by its index from the front. Not
    /// thread-safe; callers lock around it.
    /// </summary>
    public class DeList<T> : IEnumerable<T>
    {
        private T[] items;
        private int front;
        private int count;

        /// <summary>
        /// Starts with room for the given number of items; the list grows as needed.
        /// </summary>
        public DeList(int capacity)
        {
            if (capacity < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity));
            }

            items = new T[Math.Max(capacity, 4)];
        }

        public int Count => count;

        public bool IsEmpty => count == 0;

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                return items[(front + index) % items.Length];
            }
        }

        public void AddBack(T item)
        {
            if (count == items.Length)
            {
                var grown = new T[items.Length * 2];
                for (int i = 0; i < count; i++)
                {
                    grown[i] = items[(front + i) % items.Length];
                }

                items = grown;
                front = 0;
            }

            items[(front + count) % items.Length] = item;
            count++;
        }

        public bool TryPeekAt(int index, out T item)
        {
            if (index < 0 || index >= count)
            {
                item = default(T);
                return false;
            }

            item = items[(front + index) % items.Length];
            return true;
        }

        public bool TryPeekFront(out T item)
        {
            return TryPeekAt(0, out item);
        }

        public bool TryRemoveFront(out T item)
        {
            if (count == 0)
            {
                item = default(T);
                return false;
            }

            item = items[front];
            items[front] = default(T);
            front = (front + 1) % items.Length;
            count--;
            return true;
        }

        /// <summary>
        /// Removes length items starting at index; the items after them close up, keeping their
        /// order.
        /// </summary>
        public void RemoveRange(int index, int length)
        {
            if (index < 0 || length < 0 || index + length > count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            for (int i = index; i + length < count; i++)
            {
                items[(front + i) % items.Length] = items[(front + i + length) % items.Length];
            }

            for (int i = count - length; i < count; i++)
            {
                items[(front + i) % items.Length] = default(T);
            }

            count -= length;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < count; i++)
            {
                yield return items[(front + i) % items.Length];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
