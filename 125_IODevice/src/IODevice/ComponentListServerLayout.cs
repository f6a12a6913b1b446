/*
 * Read-only dictionary view over a Dictionary of GroupEventArgsServerLayout values keyed by a
 * struct type. Lookups, enumeration, Keys, Values, Count and CopyTo pass straight to the wrapped
 * dictionary, while every mutating member throws NotSupportedException and IsReadOnly reports
 * true. The constructor stores the caller's dictionary reference, so any later changes the caller
 * makes to it show through this view.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice
{
    public sealed class ComponentListServerLayout<T0> : IDictionary<T0, GroupEventArgsServerLayout> where T0 : struct
    {
        readonly Dictionary<T0, GroupEventArgsServerLayout> m_items;

        /// <summary>
        /// The argument is not checked; if it is null, the first member access fails with
        /// NullReferenceException.
        /// </summary>
        public ComponentListServerLayout(Dictionary<T0, GroupEventArgsServerLayout> items)
        {
            m_items = items;
        }

        #region ICollection

        public int Count
        {
            get
            {
                return m_items.Count;
            }
        }

        /// <summary>
        /// Explicit implementation, so IsReadOnly is visible only through the ICollection
        /// interface.
        /// </summary>
        bool ICollection<KeyValuePair<T0, GroupEventArgsServerLayout>>.IsReadOnly
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Resolves to the LINQ Contains extension, which defers to the dictionary's own collection
        /// Contains: the result is true only when the key exists and its stored value equals
        /// item.Value.
        /// </summary>
        bool ICollection<KeyValuePair<T0, GroupEventArgsServerLayout>>.Contains(KeyValuePair<T0, GroupEventArgsServerLayout> item)
        {
            return m_items.Contains(item);
        }
        #endregion
        #region IDictionary<T0,Command>
#pragma warning disable RECS0146 // Member hides static member from outer class
        public GroupEventArgsServerLayout this[T0 key]
#pragma warning restore RECS0146
        {
            get
            {
                try
                {
                    // A missing key reaches the caller as KeyNotFoundException.
                    return m_items[key];
                }
                catch (KeyNotFoundException)
                {
                    throw;
                }
            }
            set
            {
                // The setter exists only to satisfy IDictionary, and any assignment throws.
                throw new System.NotSupportedException();
            }
        }

        public ICollection<T0> Keys
        {
            get
            {
                // Returns the wrapped dictionary's live key collection; that collection's own Add
                // and Remove throw, because Dictionary's KeyCollection is read-only.
                return m_items.Keys;
            }
        }

        public ICollection<GroupEventArgsServerLayout> Values
        {
            get
            {
                return m_items.Values;
            }
        }
        #endregion
        #region IEnumerable<Command>

        /// <summary>
        /// Non-generic enumeration reuses the generic enumerator.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<KeyValuePair<T0, GroupEventArgsServerLayout>> GetEnumerator()
        {
            // If the wrapped dictionary changes during enumeration, the Dictionary enumerator
            // throws InvalidOperationException.
            return m_items.GetEnumerator();
        }
        #endregion
        #region IDictionary<T0,Command>

        /// <summary>
        /// Explicit implementation, so ContainsKey and TryGetValue are reachable only through the
        /// IDictionary interface.
        /// </summary>
        bool IDictionary<T0, GroupEventArgsServerLayout>.ContainsKey(T0 key)
        {
            return m_items.ContainsKey(key);
        }

        bool IDictionary<T0, GroupEventArgsServerLayout>.TryGetValue(T0 key, out GroupEventArgsServerLayout value)
        {
            return m_items.TryGetValue(key, out value);
        }

        /// <summary>
        /// Every mutator throws whatever its argument, which keeps the view read-only.
        /// </summary>
        void ICollection<KeyValuePair<T0, GroupEventArgsServerLayout>>.Add(KeyValuePair<T0, GroupEventArgsServerLayout> item)
        {
            throw new System.NotSupportedException();
        }

        bool ICollection<KeyValuePair<T0, GroupEventArgsServerLayout>>.Remove(KeyValuePair<T0, GroupEventArgsServerLayout> item)
        {
            throw new System.NotSupportedException();
        }

        void ICollection<KeyValuePair<T0, GroupEventArgsServerLayout>>.Clear()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Goes through the wrapped dictionary's collection interface, which throws on a null
        /// array, on a negative index, or when there is not enough room after arrayIndex.
        /// </summary>
        void ICollection<KeyValuePair<T0, GroupEventArgsServerLayout>>.CopyTo(KeyValuePair<T0, GroupEventArgsServerLayout>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<T0, GroupEventArgsServerLayout>>)m_items).CopyTo(array, arrayIndex);
        }

        void IDictionary<T0, GroupEventArgsServerLayout>.Add(T0 key, GroupEventArgsServerLayout value)
        {
            throw new System.NotSupportedException();
        }

        bool IDictionary<T0, GroupEventArgsServerLayout>.Remove(T0 key)
        {
            throw new System.NotSupportedException();
        }
        #endregion
    }
}
