/*
 * Maps native devices handles to their managed Devices objects, so code holding only a handle can
 * find the owning object. Register and Deregister lock the dictionary. All copies the values into
 * a new array under the same lock, so callers can iterate that snapshot while others change the
 * registry.
 */
using System;
using System.Collections.Generic;
using SolteRen.Routing;

namespace SolteRen
{
    class DeviceRegistry
    {
        public int Count
        {
            get { return m_instances.Count; }
        }

        public Devices[] All
        {
            get
            {
                // The copy is taken under the lock so the array matches one consistent state of
                // the dictionary.
                lock (m_instances)
                {
                    Dictionary<IntPtr, Devices>.ValueCollection values = m_instances.Values;
                    Devices[] results = new Devices[values.Count];

                    {
                        int resultIndex = 0;
                        foreach (var value in values)
                        {
                            results[resultIndex] = value;
                            resultIndex++;
                        }
                    }

                    return results;
                }
            }
        }

        public Dictionary<IntPtr, Devices>.ValueCollection ValueCollection
        {
            get { return m_instances.Values; }
        }

        public DeviceRegistry(System.Collections.Generic.IEqualityComparer<System.IntPtr> equalityComparer)
        {
            m_instances = new Dictionary<IntPtr, Devices>(equalityComparer);
        }

        /// <summary>
        /// A key already present stays mapped to its first object and false is returned; nothing is
        /// replaced.
        /// </summary>
        public bool Register(IntPtr key, Devices value)
        {
            lock (m_instances)
            {
                if (m_instances.ContainsKey(key))
                    return false;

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

        private Dictionary<IntPtr, Devices> m_instances;
    }
}
