using System;
using System.Collections;
using System.Collections.Generic;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// A list that several threads may change and read at once. Reading goes over a copy taken
    /// when it starts, so a change made meanwhile is not seen and does not disturb it.
    /// </summary>
    public sealed class SynchronizedList<T> : IEnumerable<T>
    {
        private readonly List<T> m_items = new List<T>();

        public void Add(T item)
        {
            lock (m_items)
            {
                m_items.Add(item);
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            lock (m_items)
            {
                m_items.AddRange(items);
            }
        }

        /// <summary>
        /// Removes the first item equal to the one given; false if there is none.
        /// </summary>
        public bool Remove(T item)
        {
            lock (m_items)
            {
                return m_items.Remove(item);
            }
        }

        public void Clear()
        {
            lock (m_items)
            {
                m_items.Clear();
            }
        }

        /// <summary>
        /// Makes the items given the list's only ones, in one step.
        /// </summary>
        public void SetContents(IEnumerable<T> items)
        {
            var contents = new List<T>(items);
            lock (m_items)
            {
                m_items.Clear();
                m_items.AddRange(contents);
            }
        }

        /// <summary>
        /// Runs the action on each item of a copy of the list.
        /// </summary>
        public void ForEach(Action<T> action)
        {
            foreach (T item in Snapshot())
            {
                action(item);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)Snapshot()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private T[] Snapshot()
        {
            lock (m_items)
            {
                return m_items.ToArray();
            }
        }
    }
}
