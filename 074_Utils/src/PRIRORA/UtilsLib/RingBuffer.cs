namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Keeps the last items written, up to a fixed capacity: once full, each write replaces the
    /// oldest item. Enumerates from the oldest to the newest. Not thread-safe; callers lock around it.
    /// </summary>
    public class RingBuffer<T> : IEnumerable<T>
    {
        private readonly T[] items;
        private int next;
        private int count;

        public RingBuffer(int capacity)
        {
            if (capacity <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity));
            }

            items = new T[capacity];
        }

        public int Count => count;

        public void Write(T item)
        {
            items[next] = item;
            next = (next + 1) % items.Length;
            if (count < items.Length)
            {
                count++;
            }
        }

        public void Clear()
        {
            Array.Clear(items, 0, items.Length);
            next = 0;
            count = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            int first = (next - count + items.Length) % items.Length;
            for (int i = 0; i < count; i++)
            {
                yield return items[(first + i) % items.Length];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
