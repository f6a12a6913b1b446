/*
 * Maps native handles to DomainHandler objects so code given only a handle can reach its handler.
 * Register, Deregister and Get take a lock on the dictionary, and All returns an array copied
 * under that lock. ValueCollection instead hands out the live values view.
 */
using System;
using System.Collections.Generic;
using SolteRen.Domains;

namespace SolteRen
{
    class DomainHandlerRegistry
    {
        public int Count
        {
            get { return m_instances.Count; }
        }

        public DomainHandler[] All
        {
            get
            {
                lock (m_instances)
                {
                    Dictionary<IntPtr, DomainHandler>.ValueCollection values =
                        m_instances.Values;

                    // The array is sized from the count read under the lock, so the loop fills
                    // every slot exactly.
                    var results = new DomainHandler[values.Count];

                    {
                        int resultIndex = 0;
                        foreach (DomainHandler value in values)
                        {
                            results[resultIndex] = value;
                            resultIndex++;
                        }
                    }

                    return results;
                }
            }
        }

        public Dictionary<IntPtr, DomainHandler>.ValueCollection ValueCollection
        {
            get { return m_instances.Values; }
        }

        public DomainHandlerRegistry(System.Collections.Generic.IEqualityComparer<System.IntPtr> equalityComparer)
        {
            m_instances = new Dictionary<IntPtr, DomainHandler>(equalityComparer);
        }

        public bool Register(System.IntPtr key, SolteRen.Domains.DomainHandler value)
        {
            lock (m_instances)
            {
                // A duplicate key keeps the existing handler and returns false.
                if (m_instances.ContainsKey(key))
                    return false;

                m_instances.Add(key, value);
                return true;
            }
        }

        public bool Deregister(System.IntPtr key)
        {
            lock (m_instances)
            {
                // Returns false when the key was not registered.
                return m_instances.Remove(key);
            }
        }

        /// <summary>
        /// Looks up under the lock and returns null for an unknown key instead of throwing, so
        /// callers must check for null.
        /// </summary>
        public DomainHandler Get(System.IntPtr key)
        {
            lock (m_instances)
            {
                DomainHandler value;
                if (m_instances.TryGetValue(key, out value))
                    return value;

                return null;
            }
        }

        private Dictionary<IntPtr, DomainHandler> m_instances;
    }
}
