/*
 * Maps nint keys to Routing.Device objects in a dictionary whose key equality comes from the
 * caller. Register, Deregister, Get and All lock on the dictionary itself, and All copies the
 * values into a new array that callers can walk after the lock is released.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolteRen
{
    class DeviceRegistry2
    {
        Dictionary<nint, Routing.Device> m_instances;

        public DeviceRegistry2(IEqualityComparer<nint> equalityComparer)
        {
            m_instances = new Dictionary<nint, Routing.Device>(equalityComparer);
        }

        /// <summary>
        /// MarshalAs U1 makes native callers receive the result as a one-byte boolean.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Register(nint key, Routing.Device value)
        {
            lock (m_instances)
            {
                // A duplicate key leaves the existing device in place and returns false; Add is
                // reached only for a new key, so it never throws for a duplicate.
                if (m_instances.ContainsKey(key))
                    return false;

                m_instances.Add(key, value);
                return true;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Deregister(nint key)
        {
            lock (m_instances)
            {
                return m_instances.Remove(key);
            }
        }
        
        public Routing.Device Get(nint key)
        {
            lock (m_instances)
            {
                Routing.Device instance = null;
                // An unknown key gives null rather than throwing.
                return m_instances.TryGetValue(key, out instance) ? instance : null;
            }
        }

        public int Count
        {
            get
            {
                return m_instances.Count;
            }
        }

        public Routing.Device[] All
        {
            get
            {
                lock (m_instances)
                {
                    var instances = m_instances.Values;
                    // The array is sized from the count read under the same lock, so the loop
                    // fills exactly every slot.
                    var array = new Routing.Device[instances.Count];
                    int i = 0;
                    foreach (var item in instances)
                        array[i++] = item;
                    return array;
                }
            }
        }

        public Dictionary<nint, Routing.Device>.ValueCollection ValueCollection
        {
            get { return m_instances.Values; }
        }
    }
}
