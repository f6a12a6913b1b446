using System;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

using SolteRen.Browsing;
using Lock = System.Threading.Monitor;

namespace SolteRen
{
    /// <summary>
    /// Provides a process-wide registry of all open Dante node browsers.
    /// </summary>
    internal class BrowserRegistry
    {
        //
        // Holds instances of Browsers, which encapsulate private data
        //
        /// <summary>
        /// Dictionary of Dante node browser instances.
        /// </summary>
        private Dictionary<nint, Browser> m_instances;

        public BrowserRegistry(IEqualityComparer<nint> equalityComparer)
        {
            // Keys are native handles compared with the given comparer.
            m_instances = new Dictionary<nint, Browser>(equalityComparer);
        }

        /// <summary>
        /// Registers a Dante node resource browser.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Register(nint key, Browser value)
        {
            lock (m_instances)
            {
                // A handle that is already registered is rejected and the existing browser is
                // kept; the caller sees false.
                if (m_instances.ContainsKey(key))
                {
                    return false;
                }

                m_instances.Add(key, value);
            }

            return true;
        }

        /// <summary>
        /// Deregisters a Dante node resource browser.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Deregister(nint key)
        {
            lock (m_instances)
            {
                // Returns false when the handle was not registered.
                return m_instances.Remove(key);
            }
        }

        /// <summary>
        /// Gets the Dante node resource browser having the specified identifier.
        /// </summary>
        public Browser Get(nint key)
        {
            Browser browser = null;

            lock (m_instances)
            {
                browser = null;
                if (m_instances.TryGetValue(key, out browser))
                {
                    return browser;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the number of Dante node resource browsers in the registry.
        /// </summary>
        public int Count { get { return m_instances.Count; } }

        /// <summary>
        /// Gets an array of all Dante node resource browsers in the registry.
        /// </summary>
        /// <remarks>
        /// The instances that are returned are a copy of the actual values in the registry.
        /// </remarks>
        public Browser[] All
        {
            get
            {
                //
                // Build an array of all node resource browsers in the registry
                //

                lock (m_instances)
                {
                    // The copy is made under the lock, so callers can iterate it while other
                    // threads register or deregister browsers.
                    int count = 0;

                    var values = m_instances.Values;

                    Browser[] all = new Browser[values.Count];
                    count = 0;
                    foreach (var value in values)
                    {
                        all[count] = value;
                        ++count;
                    }

                    return all;
                }
            }
        }

        public Dictionary<nint, Browser>.ValueCollection ValueCollection
        {
            get
            {
                // This returns the live values with no lock, so enumerating them while the
                // registry changes can throw.
                return m_instances.Values;
            }
        }
    }
}
