using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.PriroraRugOsc.Core;

namespace PRIRORA.OscControl
{
    /// <summary>
    /// Stores OscAddresses and references to our methods that we have described within the OscContainer using
    /// the Attribute classes. These are the targets of callbacks when OSC messages are received.
    /// </summary>
    internal class OscCallbackRegistry
    {
        private readonly ParameterLinkRegistry m_parameterLinkRegistry;
        /// <summary>
        /// Keyed first by parameter ID, then by full address. The same address can sit under
        /// several IDs, each with its own wrapper.
        /// </summary>
        private readonly Dictionary<DeviceParameterId, Dictionary<string, OscAddressCallback>> m_callBacksByParameterIds =
            new Dictionary<DeviceParameterId, Dictionary<string, OscAddressCallback>>();
        private readonly object m_lock = new object();

        public OscCallbackRegistry(ParameterLinkRegistry parameterLinkRegistry)
        {
            m_parameterLinkRegistry = parameterLinkRegistry;
        }

        /// <summary>
        /// A deep copy with new wrappers and new callback sets, so later changes to either registry
        /// do not reach the other. The delegates and the link registry are shared.
        /// </summary>
        public OscCallbackRegistry(OscCallbackRegistry copyFrom)
        {
            lock (copyFrom.m_lock)
            {
                m_parameterLinkRegistry = copyFrom.m_parameterLinkRegistry;
                m_callBacksByParameterIds = new Dictionary<DeviceParameterId, Dictionary<string, OscAddressCallback>>();

                foreach (var copyFromAddress in copyFrom.m_callBacksByParameterIds)
                {
                    var id = copyFromAddress.Key;
                    m_callBacksByParameterIds[id] = new Dictionary<string, OscAddressCallback>();

                    foreach (var copyFromCallback in copyFromAddress.Value)
                    {
                        var callback = new OscAddressCallback(copyFromCallback.Key, id, m_parameterLinkRegistry);
                        m_callBacksByParameterIds[id].Add(copyFromCallback.Key, callback);

                        foreach (var c in copyFromCallback.Value.CallbacksCopy)
                        {
                            callback.AddCallback(c);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Adds the input to the main dictionary for linking to the OscListener for this object once attached.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fullAddress">May include a parameter ID suffix.</param>
        /// <param name="callback"></param>
        /// <param name="callbackWrapper"></param>
        /// <returns>True if the provided address was previously unkonwn and has been added.  False if not.</returns>
        public bool Add(DeviceParameterId id, string fullAddress, OscAddressCallback.Callback callback, out OscAddressCallback callbackWrapper)
        {
            // The returned flag tells whether a new address wrapper was created, not whether the
            // callback was new. A duplicate delegate on an existing wrapper is ignored by its set.
            lock (m_lock)
            {
                if (!m_callBacksByParameterIds.ContainsKey(id))
                {
                    m_callBacksByParameterIds[id] = new Dictionary<string, OscAddressCallback>();
                }

                bool added;
                OscAddressCallback wrapper;
                
                //do we already have this OSC address (with or without a parameter ID suffix?)
                if (m_callBacksByParameterIds[id].TryGetValue(fullAddress, out wrapper))
                {
                    added = false;
                }
                else
                {
                    wrapper = new OscAddressCallback(fullAddress, id, m_parameterLinkRegistry);
                    m_callBacksByParameterIds[id].Add(fullAddress, wrapper);

                    added = true;
                }
                
                wrapper.AddCallback(callback);
                callbackWrapper = wrapper;

                return added;
            }
        }

        /// <summary>
        /// Empties the complete dictionary.
        /// </summary>
        public void Clear()
        {
            lock (m_lock)
            {
                m_callBacksByParameterIds.Clear();
            }
        }

        /// <summary>
        /// Remove an entire device parameter ID entry (all of its OSC addresses and callbacks) from the registry.
        /// Typically use Remove if you need to alter the callbacks associated with a device parameter ID, and
        /// later restore them to an earlier state.
        /// </summary>
        internal bool TryRemove(DeviceParameterId id)
        {
            lock (m_lock)
            {
                return m_callBacksByParameterIds.Remove(id);
            }
        }

        /// <summary>
        /// Removes the address wrapper, and the whole ID entry when that was its last address, so
        /// empty inner dictionaries are never left behind. The nested lock is re-entrant on the
        /// same thread.
        /// </summary>
        private void TryRemove(DeviceParameterId id, string oscAddress)
        {
            lock (m_lock)
            {
                if (m_callBacksByParameterIds.ContainsKey(id))
                {
                    if (m_callBacksByParameterIds[id].Remove(oscAddress))
                    {
                        if (m_callBacksByParameterIds[id].Count == 0)
                        {
                            //there are no more addresses for this device id in the dictionary so we
                            //can remove that entry from the top dictionary.
                            TryRemove(id);
                        }
                    }
                }
            }
        }

        public bool TryRemove(DeviceParameterId id, string oscAddress, OscAddressCallback.Callback callback)
        {
            lock (m_lock)
            {
                if (!m_callBacksByParameterIds.TryGetValue(id, out var specificParameterCallbacks))
                    return false;

                if (!specificParameterCallbacks.TryGetValue(oscAddress, out var specificAddressCallbacks))
                    return false;

                var didRemove = specificAddressCallbacks.RemoveCallback(callback);

                // An empty wrapper is removed even when the given callback was not found in it.
                if (specificAddressCallbacks.CallbacksCopy.Count == 0)
                {
                    TryRemove(id, oscAddress);
                }

                return didRemove;
            }
        }

        public bool TryGetCallbacks(DeviceParameterId id, out Dictionary<string, OscAddressCallback> callbacks)
        {
            lock (m_lock)
            {
                callbacks = null;
                if (!m_callBacksByParameterIds.ContainsKey(id))
                {
                    return false;
                }
                // Only the dictionary is copied. The wrappers are live, so callbacks added through
                // them change this registry.
                callbacks = m_callBacksByParameterIds[id].ToDictionary(n => n.Key, n => n.Value);
                return true;
            }
        }

        public OscCallbackRegistry GetCopy()
        {
            return new OscCallbackRegistry(this);
        }

        /// <summary>
        /// Gets all addresses that have been linked with callback methods via DeviceParameterIds.
        /// </summary>
        public HashSet<string> GetAllRegisteredAddresses()
        {
            lock (m_lock)
            {
                var set = new HashSet<string>();

                foreach (var parameterCallback in m_callBacksByParameterIds.Values)
                {
                    foreach (var address in parameterCallback.Keys)
                    {
                        set.Add(address);
                    }
                }

                return set;
            }
        }
    }
}
