/*
 * Read-only IDictionary view over a Dictionary supplied by the caller, keyed by a value type and
 * holding DeploymentManager values. Count, lookups, enumeration, Contains and CopyTo all go
 * straight to the wrapped dictionary. Changes the caller makes through its own reference therefore
 * show through this view. Every mutating member, including the indexer setter, throws
 * NotSupportedException, and IsReadOnly reports true to match.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice
{
    public sealed class DomainSettings<TKey> : IDictionary<TKey, DeploymentManager> where TKey : struct
    {
        /// <summary>
        /// This is the instance the constructor received, not a copy.
        /// </summary>
        private readonly Dictionary<TKey, DeploymentManager> dictionary;

        /// <summary>
        /// A null dictionary is not rejected here; the first member that uses it throws
        /// NullReferenceException.
        /// </summary>
        public DomainSettings(Dictionary<TKey, DeploymentManager> dictionary)
        {
            this.dictionary = dictionary;
        }

        public int Count { get { return this.dictionary.Count; } }

        public DeploymentManager this[TKey key]
        {
            // A missing key throws KeyNotFoundException from the wrapped dictionary, so callers
            // that only want to probe should use TryGetValue.
            get
            {
                try
                {
                    return this.dictionary[key];
                }
                catch (KeyNotFoundException)
                {
                    throw;
                }
            }
            // Writes through the indexer are refused like every other mutation, whatever the key.
            set { throw new System.NotSupportedException(); }
        }

        /// <summary>
        /// Keys and Values are the wrapped dictionary's own live collections, so they reflect later
        /// changes made to it.
        /// </summary>
        public System.Collections.Generic.ICollection<TKey> Keys { get { return dictionary.Keys; } }
        public System.Collections.Generic.ICollection<DeploymentManager> Values { get { return this.dictionary.Values; } }

       public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<TKey, DeploymentManager>> GetEnumerator()
        {
            return this.dictionary.GetEnumerator();
        }

        /// <summary>
        /// Reports true, in line with Add, Remove and Clear, which always throw.
        /// </summary>
        bool System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey, DeploymentManager>>.IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Matches only when the key is present and its value equals item.Value under the default
        /// equality comparer.
        /// </summary>
        bool System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey, DeploymentManager>>.Contains(System.Collections.Generic.KeyValuePair<TKey, DeploymentManager> item)
        {
            return this.dictionary.Contains(item);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        bool System.Collections.Generic.IDictionary<TKey, DeploymentManager>.ContainsKey(TKey key)
        {
            return this.dictionary.ContainsKey(key);
        }

        bool System.Collections.Generic.IDictionary<TKey, DeploymentManager>.TryGetValue(TKey key, out DeploymentManager value)
        {
            return this.dictionary.TryGetValue(key, out value);
        }

        /// <summary>
        /// Both Add overloads, both Remove overloads and Clear throw NotSupportedException before
        /// looking at their arguments.
        /// </summary>
        void System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey, DeploymentManager>>.Add(System.Collections.Generic.KeyValuePair<TKey, DeploymentManager> item)
        {
            throw new System.NotSupportedException();
        }

        bool System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey, DeploymentManager>>.Remove(System.Collections.Generic.KeyValuePair<TKey, DeploymentManager> item)
        {
            throw new System.NotSupportedException();
        }

        void System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey, DeploymentManager>>.Clear()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// CopyTo copies the wrapped entries, so APIs that copy through ICollection, like List
        /// constructors, work on this type.
        /// </summary>
        void System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey, DeploymentManager>>.CopyTo(System.Collections.Generic.KeyValuePair<TKey, DeploymentManager>[] array, int arrayIndex)
        {
            ((System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey, DeploymentManager>>)this.dictionary).CopyTo(array, arrayIndex);
        }

        void System.Collections.Generic.IDictionary<TKey, DeploymentManager>.Add(TKey key, DeploymentManager value)
        {
            throw new System.NotSupportedException();
        }

        bool System.Collections.Generic.IDictionary<TKey, DeploymentManager>.Remove(TKey key)
        {
            throw new System.NotSupportedException();
        }
    }
}
