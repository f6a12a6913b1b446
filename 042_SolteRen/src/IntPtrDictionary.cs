using System;
using System.Collections;
using System.Collections.Generic;
using SolteRen.ConMon;


namespace SolteRen
{
    /// <summary>
    /// Represents a dictionary that stores key-managedObject pairs where keys of type IntPtr
    /// are associated with managed references.  The dictionary supports retrieval and removal
    /// based on the key.
    /// </summary>
    /// <remarks>
    /// The dictionary is based on an unmanaged identifier stored as IntPtr.  Operations that
    /// modify or read the entries are performed while holding a lock on the underlying dictionary.
    /// </remarks>
    internal class IntPtrDictionary
    {
        #region Public interfaces
        /// <summary>
        /// Creates a dictionary that compares keys using the specified comparer
        /// </summary>
        /// <param name="equalityComparer">
        /// Defines methods to support the comparison of objects for equality
        /// </param>
        public IntPtrDictionary(IEqualityComparer<IntPtr> equalityComparer)
        {
            m_instances = new Dictionary<IntPtr, ManagerClient>(equalityComparer);
        }

        /// <summary>
        /// Registers instance for retrieval using <paramref name="key"/>
        /// </summary>
        /// <param name="key">The key of the element to be added.</param>
        /// <param name="value">The value of the element to be added. The value can be null.</param>
        /// <returns>Whether the key-value pair is registered</returns>
        /// <remarks>
        /// A key can be associated with at most one value.  If <paramref name="key"/> is already
        /// associated with an instance then failure is returned.
        /// </remarks>
        public bool Register(IntPtr key, ManagerClient value)
        {
            // The dictionary itself is the lock target, so every member that takes this lock
            // serialises against the others on the same instance.
            using (var trace = new Lock(m_instances))
            {
                // Checked first because Dictionary.Add throws on a duplicate key; a second
                // registration for a handle is reported as false and leaves the first value in
                // place.
                if (m_instances.ContainsKey(key))
                {
                    return false;
                }
                // A null value is accepted, so Get returning null cannot tell a missing key from a
                // key registered with null.
                m_instances.Add(key, value);
            }

            return true;
        }

        /// <summary>
        /// Deregisters the instance associated with <paramref name="key"/>
        /// </summary>
        /// <param name="key">The key for which to remove the associated instance in the dictionary</param>
        /// <returns>Whether an instance is removed</returns>
        /// <remarks>
        /// If the given key is not found, the dictionary is left unchanged and false is returned.
        /// </remarks>
        public bool Deregister(IntPtr key)
        {
            using (new Lock(m_instances))
            {
                return m_instances.Remove(key);
            }
        }

        /// <summary>
        /// Obtains the instance associated with <paramref name="key"/>
        /// </summary>
        /// <param name="key">The key for which to retrieve the associated instance in the dictionary</param>
        /// <returns>Instance associated with the given key or null if no instance with given key is found</returns>
        public ManagerClient Get(IntPtr key)
        {
            ManagerClient result = null;
            using (new Lock(m_instances))
            {
                // TryGetValue sets result to default when the key is absent, so null is returned
                // either way for an unknown handle.
                return m_instances.TryGetValue(key, out result) ? result : null;
            }
        }

        /// <summary>
        /// Returns the number of instances registered in the dictionary
        /// </summary>
        public int Count
        {
            get
            {
                // Read without taking the lock, so the count can be stale relative to a concurrent
                // Register or Deregister.
                return m_instances.Count;
            }
        }

        /// <summary>
        /// Returns a snapshot of array of instances registered in the dictionary
        /// </summary>
        public ManagerClient[] All
        {
            get
            {
                // The copy is made under the lock so callers can iterate the returned array while
                // other threads add or remove entries.
                using (new Lock(m_instances))
                {
                    var all = m_instances.Values;
                    // Sized from the same values collection inside the lock, so the count and the
                    // copied elements agree; an empty dictionary yields a zero-length array, not
                    // null.
                    var result = new ManagerClient[all.Count];

                    int idx = 0;
                    foreach (var instance in all)
                    {
                        result[idx] = instance;
                        ++idx;
                    }

                    return result;
                }
            }
        }
   
        /// <summary>
        /// Returns the collection of instances registered in the dictionary
        /// </summary>
        public Dictionary<IntPtr, ManagerClient>.ValueCollection ValueCollection
        {
            get
            {
                // This is a live view of the dictionary returned without the lock; enumerating it
                // while another thread modifies the dictionary throws InvalidOperationException.
                return m_instances.Values;
            }
        }
        #endregion
        #region Data
        private Dictionary<IntPtr, ManagerClient> m_instances;
        private Object m_lock;
        #endregion
    }
}
