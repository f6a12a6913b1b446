/*
 * Keeps a dictionary from native pointer keys to values, compared with the comparer passed to the
 * constructor. Register adds a key only once, Deregister removes it, Get looks one up and All
 * snapshots every value. Each of these four locks the dictionary object itself around its access.
 * Count and ValueCollection read the dictionary directly.
 */
using System;
using System.Collections.Generic;


namespace SolteRen
{
    class StaticAssociations<TValueType>
    {
        public StaticAssociations(IEqualityComparer<IntPtr> equalityComparer)
        {
            m_instances = new Dictionary<IntPtr, TValueType>(equalityComparer);
        }


        public TValueType Get(IntPtr key)
        {
            lock (m_instances)
            {
                TValueType value = default(TValueType);
                if (m_instances.TryGetValue(key, out value))
                {
                    return value;
                }
            }

            // A missing key yields default(TValueType), which is null when the value type is a
            // class.
            return default(TValueType);
        }


        /// <summary>
        /// The number of valid device instances that must be "owned" by the Device Facade.
        /// </summary>
        public int Count
        {
            get
            {
                return m_instances.Count;
            }
        }


        /// <summary>
        /// Returns all validated Device instances.
        /// </summary>
        public TValueType[] All
        {
            get
            {
                lock (m_instances)
                {
                    var keys = m_instances.Values;
                    // Copying into a new array inside the lock gives callers a snapshot they can
                    // iterate while other threads register or deregister; the order follows
                    // dictionary enumeration.
                    var values = new TValueType[keys.Count];
                    int valueIndex = 0;
                    foreach (TValueType device in keys)
                    {
                        values[valueIndex] = device;
                        ++valueIndex;
                    }
                    return values;
                }
            }
        }


        public Dictionary<IntPtr, TValueType>.ValueCollection ValueCollection
        {
            get
            {
                // This is the live collection, so it changes as keys are added or removed.
                return m_instances.Values;
            }
        }


        // PAL should ensure unique dapiResourceId pointers.
        public bool Register(IntPtr key, TValueType value)
        {
            lock (m_instances)
            {
                // A duplicate key returns false and keeps the first value, instead of the
                // exception Dictionary.Add would throw.
                if (m_instances.ContainsKey(key))
                {
                    return false;
                }
                m_instances.Add(key, value);

                return true;
            }
        }


        public bool Deregister(IntPtr key)
        {
            lock (m_instances)
            {
                return m_instances.Remove(key);
            }
        }


        private Dictionary<IntPtr, TValueType> m_instances;

        private object m_lock;
    }
}
