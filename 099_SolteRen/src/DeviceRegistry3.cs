/*
 * Maps native device handles to Device objects, using the equality comparer the caller supplies,
 * for Device's static registry. Get, All, Register and Deregister each lock the dictionary itself
 * around their work.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Runtime.InteropServices;
using SolteRen.Browsing;

namespace SolteRen
{
    internal class DeviceRegistry3
    {
        private Dictionary<nint, Device> m_instances;

        public DeviceRegistry3(IEqualityComparer<nint> equalityComparer)
        {
            m_instances = new Dictionary<nint, Device>(equalityComparer);
        }

        public Device Get(nint key)
        {
            lock (m_instances)
            {
                Device value;
                if (m_instances.TryGetValue(key, out value))
                {
                    return value;
                }
            }
            return null;
        }

        public int Count => m_instances.Count;

        /// <summary>
        /// Copies the values into a new array under the lock, so callers can iterate it while other
        /// threads register or deregister.
        /// </summary>
        public Device[] All
        {
            get
            {
                Device[] result;
                lock (m_instances)
                {
                    var values = m_instances.Values;
                    result = new Device[values.Count];
                    int i = 0;
                    foreach (var value in values)
                    {
                        result[i] = value;
                        ++i;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the live collection rather than a copy, and reads it without the lock.
        /// </summary>
        public Dictionary<nint, Device>.ValueCollection ValueCollection => m_instances.Values;

        /// <summary>
        /// Refuses a key that is already present and returns false, leaving the existing device in
        /// place.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Register(nint key, Device value)
        {
            lock (m_instances)
            {
                if (m_instances.ContainsKey(key))
                {
                    return false;
                }
                m_instances.Add(key, value);
            }
            return true;
        }

        /// <summary>
        /// Returns false when the key was not registered.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Deregister(nint key)
        {
            lock (m_instances)
            {
                return m_instances.Remove(key);
            }
        }
    }
}
