/*
 * Read-only IDictionary view over a Dictionary that maps a struct key to a line site. Lookups,
 * enumeration, counts and key tests go straight to the wrapped dictionary, while every member that
 * would add, remove, clear, copy or set throws NotSupportedException. The interface-only members
 * are implemented explicitly, so they are reachable only through an IDictionary or ICollection
 * reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice
{
    public sealed class PathSerializerRegistryTree<TKey> : IDictionary<TKey, LineSiteRegistryTree> where TKey : struct
    {
        /// <summary>
        /// Keeps the given dictionary itself, not a copy, so later changes made through the
        /// caller's reference show through this view.
        /// </summary>
        public PathSerializerRegistryTree(Dictionary<TKey, LineSiteRegistryTree> dictionary)
        {
            m_dictionary = dictionary;
        }

        public int Count
        {
            get
            {
                return m_dictionary.Count;
            }
        }

        public LineSiteRegistryTree this[TKey key]
        {
            get
            {
                // A missing key still raises KeyNotFoundException from the wrapped dictionary.
                try
                {
                    return m_dictionary[key];
                }
                catch (KeyNotFoundException)
                {
                    throw;
                }
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public ICollection<TKey> Keys
        {
            get
            {
                // Returns the wrapped dictionary's own key collection, which follows later changes
                // to that dictionary.
                return m_dictionary.Keys;
            }
        }

        public ICollection<LineSiteRegistryTree> Values
        {
            get
            {
                return m_dictionary.Values;
            }
        }

        public IEnumerator<KeyValuePair<TKey, LineSiteRegistryTree>> GetEnumerator()
        {
            return m_dictionary.GetEnumerator();
        }

        /// <summary>
        /// Reports true so callers that use ICollection can see that the mutating members below
        /// will throw.
        /// </summary>
        bool ICollection<KeyValuePair<TKey, LineSiteRegistryTree>>.IsReadOnly
        {
            get
            {
                return true;
            }
        }

        bool ICollection<KeyValuePair<TKey, LineSiteRegistryTree>>.Contains(KeyValuePair<TKey, LineSiteRegistryTree> item)
        {
            // A pair matches only when both its key and its value equal an entry's.
            return m_dictionary.Contains(item);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        bool IDictionary<TKey, LineSiteRegistryTree>.ContainsKey(TKey key)
        {
            return m_dictionary.ContainsKey(key);
        }

        bool IDictionary<TKey, LineSiteRegistryTree>.TryGetValue(TKey key, out LineSiteRegistryTree value)
        {
            return m_dictionary.TryGetValue(key, out value);
        }



        void ICollection<KeyValuePair<TKey, LineSiteRegistryTree>>.Add(KeyValuePair<TKey, LineSiteRegistryTree> item)
        {
            throw new NotSupportedException();
        }

        bool ICollection<KeyValuePair<TKey, LineSiteRegistryTree>>.Remove(KeyValuePair<TKey, LineSiteRegistryTree> item)
        {
            throw new NotSupportedException();
        }

        void ICollection<KeyValuePair<TKey, LineSiteRegistryTree>>.Clear()
        {
            throw new NotSupportedException();
        }

        void ICollection<KeyValuePair<TKey, LineSiteRegistryTree>>.CopyTo(KeyValuePair<TKey, LineSiteRegistryTree>[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        void IDictionary<TKey, LineSiteRegistryTree>.Add(TKey key, LineSiteRegistryTree value)
        {
            throw new NotSupportedException();
        }

        bool IDictionary<TKey, LineSiteRegistryTree>.Remove(TKey key)
        {
            throw new NotSupportedException();
        }

        private readonly Dictionary<TKey, LineSiteRegistryTree> m_dictionary;
    }
}
