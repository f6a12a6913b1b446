using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

using Lock = System.Threading.Monitor;

namespace SolteRen
{
    /// <summary>
    /// Provides a process-wide registry of all instantiated Dante node SDP descriptors.
    /// <see cref="SolteRen.Browsing.Sdp"/>
    /// </summary>
    internal class SdpRegistry
    {
        /// <summary>
        /// Dictionary of SDP descriptor instances.
        /// </summary>
        private Dictionary<nint, SolteRen.Browsing.Sdp> m_instances;

        /// <summary>
        /// Creates a new SDP descriptor registry.
        /// </summary>
        public SdpRegistry(IEqualityComparer<nint> equalityComparer)
        {
            // Keys are native descriptor handles compared with the given comparer.
            m_instances = new Dictionary<nint, SolteRen.Browsing.Sdp>(equalityComparer);
        }

        public SolteRen.Browsing.Sdp Get(nint key)
        {
            SolteRen.Browsing.Sdp sdp = null;

            lock (m_instances)
            {
                sdp = null;
                // Returns null when no descriptor is registered for the handle.
                if (m_instances.TryGetValue(key, out sdp))
                {
                    return sdp;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the number of Dante node SDP descriptors in the registry.
        /// </summary>
        public int Count { get { return m_instances.Count; } }

        /// <summary>
        /// Gets an array of all Dante node SDP descriptors in the registry.
        /// </summary>
        /// <remarks>
        /// The instances that are returned are a copy of the actual values in the registry.
        /// </remarks>
        public SolteRen.Browsing.Sdp[] All
        {
            get
            {
                //
                // Build an array of all SDP instances in the registry
                //

                lock (m_instances)
                {
                    // Copying under the lock gives callers a stable array even while descriptors
                    // register or deregister.
                    int count = 0;

                    var values = m_instances.Values;

                    SolteRen.Browsing.Sdp[] all = new SolteRen.Browsing.Sdp[values.Count];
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

        /// <summary>
        /// Gets all SDP instances as a collection of values.
        /// </summary>
        public Dictionary<nint, SolteRen.Browsing.Sdp>.ValueCollection ValueCollection
        {
            get
            {
                // This returns the live values with no lock, so concurrent changes can break
                // enumeration.
                return m_instances.Values;
            }
        }

        /// <summary>
        /// Registers a new Dante node SDP descriptor.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Register(nint key, SolteRen.Browsing.Sdp value)
        {
            lock (m_instances)
            {
                // A duplicate handle is rejected and the existing descriptor is kept; the caller
                // sees false.
                if (m_instances.ContainsKey(key))
                {
                    return false;
                }

                m_instances.Add(key, value);
            }

            return true;
        }

        /// <summary>
        /// Deregisters a Dante node SDP descriptor.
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
    }
}
