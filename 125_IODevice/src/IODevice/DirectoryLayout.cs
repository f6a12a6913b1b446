/*
 * Read-only dictionary view over a Dictionary keyed by a value type and holding ServerEditor
 * values. Lookups, counts, the key and value collections, enumeration and copying all pass
 * straight to the wrapped dictionary. Every member that would add, remove, clear or assign throws
 * NotSupportedException. The wrapped dictionary is kept by reference, so changes made to it
 * through other references show through this view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice
{
    public sealed class DirectoryLayout<T0>
        : IDictionary<T0, ServerEditor> where T0 : struct
    {
        readonly Dictionary<T0, ServerEditor> queryID;

        public DirectoryLayout(Dictionary<T0, ServerEditor> queryID)
        {
            // There is no null check, so a null argument only fails later, at the first member
            // that reads the inner dictionary.
            this.queryID = queryID;
        }

        public int Count
        {
            get { return queryID.Count; }
        }

        public ServerEditor this[T0 key]
        {
            get
            {
                // A missing key lets the inner dictionary's KeyNotFoundException reach the caller
                // with its original stack.
                try
                {
                    return queryID[key];
                }
                catch (KeyNotFoundException)
                {
                    throw;
                }
            }
            // Assignment through the indexer is rejected just like Add and Remove, so no member of
            // this view can change the contents.
            set { throw new NotSupportedException(); }
        }

        public ICollection<T0> Keys
        {
            // Returns the inner dictionary's live key collection, which itself refuses changes
            // through the collection interface.
            get { return queryID.Keys; }
        }

        public ICollection<ServerEditor> Values
        {
            get { return queryID.Values; }
        }

        #region Proxy members

        public IEnumerator<KeyValuePair<T0, ServerEditor>> GetEnumerator()
        {
            return queryID.GetEnumerator();
        }

        bool ICollection<KeyValuePair<T0, ServerEditor>>.IsReadOnly
        {
            // Reporting true tells callers of the generic collection interface ahead of time that
            // Add, Remove and Clear will throw.
            get { return true; }
        }

        bool ICollection<KeyValuePair<T0, ServerEditor>>.Contains(KeyValuePair<T0, ServerEditor> queryID)
        {
            // The dictionary implements this method explicitly, so the call resolves to LINQ's
            // Contains. LINQ defers to the dictionary's own check that the key exists and that its
            // value is equal.
            return this.queryID.Contains(queryID);
        }

        #endregion

        #region Explicit members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        bool IDictionary<T0, ServerEditor>.ContainsKey(T0 queryID)
        {
            return this.queryID.ContainsKey(queryID);
        }

        bool IDictionary<T0, ServerEditor>.TryGetValue(T0 queryID, out ServerEditor activeFont)
        {
            return this.queryID.TryGetValue(queryID, out activeFont);
        }

        void ICollection<KeyValuePair<T0, ServerEditor>>.CopyTo(KeyValuePair<T0, ServerEditor>[] queryID, int activeFont)
        {
            // Copying out changes nothing, so it is passed through to the inner dictionary.
            ((ICollection<KeyValuePair<T0, ServerEditor>>)this.queryID).CopyTo(queryID, activeFont);
        }

        #endregion

        #region Immutability

        /// <summary>
        /// Both Add overloads, both Remove overloads and Clear throw. Contents can only change
        /// through the dictionary that was passed to the constructor.
        /// </summary>
        void ICollection<KeyValuePair<T0, ServerEditor>>.Add(KeyValuePair<T0, ServerEditor> queryID)
        {
            throw new NotSupportedException();
        }

        void IDictionary<T0, ServerEditor>.Add(T0 queryID, ServerEditor activeFont)
        {
            throw new NotSupportedException();
        }

        bool IDictionary<T0, ServerEditor>.Remove(T0 queryID)
        {
            throw new NotSupportedException();
        }

        bool ICollection<KeyValuePair<T0, ServerEditor>>.Remove(KeyValuePair<T0, ServerEditor> queryID)
        {
            throw new NotSupportedException();
        }

        void ICollection<KeyValuePair<T0, ServerEditor>>.Clear()
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
