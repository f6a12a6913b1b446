/*
 * Keeps a lock-guarded map from native client pointers to their managed Client objects, using the
 * equality comparer given to the constructor. Register, Deregister, Get and All each work on the
 * dictionary inside a Lock taken on it, while Count and ValueCollection read it directly.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using System.Runtime.ExceptionServices;

namespace SolteRen {
    internal class InstanceRegistry
    {
        /// <summary>
        /// Holds at most one Client for each pointer; later registrations of the same key are
        /// turned away.
        /// </summary>
        private Dictionary<IntPtr, global::SolteRen.ConMon.Client> m_instances;
        public InstanceRegistry(IEqualityComparer<IntPtr> equalityComparer)
        {
            m_instances = new Dictionary<IntPtr, global::SolteRen.ConMon.Client>(equalityComparer);
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool Register(IntPtr key, global::SolteRen.ConMon.Client value)
        {
            using (Lock obj = new Lock(m_instances))
            {
                if (m_instances.ContainsKey(key))
                {
                    // A duplicate key returns false and the entry already stored is kept, not
                    // replaced.
                    return false;
                }
                
                m_instances.Add(key, value);
                return true;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Deregister(IntPtr key)
        {
            Lock obj = new Lock(m_instances);
            try
            {
                // Returns false when the key was not registered.
                return m_instances.Remove(key);
            }
            finally
            {
                ((IDisposable)obj).Dispose();
            }
        }

        public global::SolteRen.ConMon.Client Get(IntPtr key)
        {
            Lock obj = new Lock(m_instances);
            try
            {
                global::SolteRen.ConMon.Client result = null;
                
                // An unknown key gives null.
                if (m_instances.TryGetValue(key, out result))
                {
                    return result;
                }
                
                return null;
            }
            finally
            {
                ((IDisposable)obj).Dispose();
            }
        }

        public int Count
        {
            get
            {
                // Read without the Lock, unlike the other members.
                return m_instances.Count;
            }
        }

        public global::SolteRen.ConMon.Client[] All
        {
            get
            {
                // Values are copied into a new array under the Lock, so later changes to the
                // registry do not change what the caller holds.
                using (Lock obj = new Lock(m_instances))
                {
                    Dictionary<IntPtr, global::SolteRen.ConMon.Client>.ValueCollection values = m_instances.Values;
                    global::SolteRen.ConMon.Client[] array = new global::SolteRen.ConMon.Client[values.Count];
                    int num = 0;
                    foreach (global::SolteRen.ConMon.Client value in values)
                    {
                        array[num] = value;
                        ++num;
                    }

                    return array;
                }
            }
        }

        public Dictionary<IntPtr, global::SolteRen.ConMon.Client>.ValueCollection ValueCollection
        {
            get
            {
                // This is the dictionary's live view, returned without the Lock, so it changes as
                // clients register and deregister.
                return this.m_instances.Values;
            }
        }
    }
}
