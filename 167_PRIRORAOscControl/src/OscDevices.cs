/*
 * Keeps the process-wide table of OSC devices by integer index, reached through the lazily created
 * Instance. Initialise must run once, before any registration or deregistration, and it also sets
 * the static local send port that OscDevice.StartSender binds its senders to. Table access goes
 * through one lock, AllDevices hands out a copy, and the registration event is raised after the
 * lock is released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.OscControl.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl
{
    /// <summary>
    /// Collection of OSC devices.
    /// </summary>
    public class OscDevices
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("OscDevices");
        private readonly Dictionary<int, OscDevice> m_devicesByIndex;
        /// <summary>
        /// Backs the asserts for the run-once rule on Initialise and for the Initialise-first rule
        /// on registration and deregistration.
        /// </summary>
        private bool m_initialised;

        private readonly object m_lock = new object();
        
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the single instance once, even when the first
        /// accesses are concurrent.
        /// </summary>
        private static readonly Lazy<OscDevices> s_lazyInstance = new Lazy<OscDevices>(() => new OscDevices());
        public static OscDevices Instance => s_lazyInstance.Value;

        /// <summary>
        /// Zero until Initialise runs; OscDevice reads it when starting a sender.
        /// </summary>
        internal static ushort LocalSendPort { get; private set; }

        #region Device events

        /// <summary>
        /// The argument carries only the registerDeviceForMessageHandling flag, not the device or
        /// its index, and the sender is this collection.
        /// </summary>
        public event EventHandler<BoolValueEventArgs> OscDeviceRegistered;
        #endregion

        private OscDevices()
        {
            m_devicesByIndex = new Dictionary<int, OscDevice>();
        }

        public void Initialise(ushort localSendPortNumber)
        {
            lock (m_lock)
            {
                // A second Initialise call trips this assert.
                PriroraAssert.Assert(!m_initialised, "!m_initialised");

                OscControlDiagnostics.Initialise();

                LocalSendPort = localSendPortNumber;
                m_initialised = true;
            }
        }

        /// <param name="registerDeviceForMessageHandling">Setting this will enable listening on the set port.</param>
        /// <param name="index">If no index is provided, the index used is the next 'slot' after all those used currently, or 1 if none exist.</param>
        /// <returns>
        /// True if a device has been registered;
        /// False if one has not.
        /// </returns>
        public bool RegisterDevice(OscDevice device, bool registerDeviceForMessageHandling, int? index = null)
        {
            lock (m_lock)
            {
                PriroraAssert.Assert(m_initialised, "m_initialised");

                if (index == null)
                {
                    // Example: indices {1, 4} give 5 and an empty table gives 1, so gaps below the
                    // maximum are not refilled by automatic indexing.
                    index = m_devicesByIndex.Count == 0 ? 1 : m_devicesByIndex.Keys.Max() + 1;
                }

                // A taken index, whether passed in or computed, fails without replacing the device
                // and without raising the event.
                if (m_devicesByIndex.ContainsKey(index.Value))
                {
                    s_trace.TraceEvent(TraceEventType.Warning,
                        "There is already an OSC device registered against index {0}", index.ToString());
                    return false;
                }

                m_devicesByIndex[index.Value] = device;
            }

            // Raised outside the lock, so subscribers run without holding it.
            OscDeviceRegistered?.Invoke(this, BoolValueEventArgs.GetBoolValueEventArgs(registerDeviceForMessageHandling));

            return true;
        }

        public bool DeregisterDeviceAtIndex(int index)
        {
            lock (m_lock)
            {
                PriroraAssert.Assert(m_initialised, "m_initialised");

                // Only the table entry is removed; the device is not disabled, disconnected or
                // disposed here.
                var removed = m_devicesByIndex.Remove(index);
                if (!removed)
                {
                    s_trace.TraceEvent(TraceEventType.Information,
                        "The device at index {0} was not successfully found and removed.", index);
                }

                return removed;
            }
        }

        public bool TryGetOscDevice(int index, out OscDevice oscDevice)
        {
            lock (m_lock)
            {
                // Unlike registration, lookups do not assert that Initialise has run.
                return m_devicesByIndex.TryGetValue(index, out oscDevice);
            }
        }

        public Dictionary<int, OscDevice> AllDevices
        {
            get
            {
                lock (m_lock)
                {
                    // A snapshot: later registrations do not appear in it, and changing it does
                    // not affect the table.
                    return new Dictionary<int, OscDevice>(m_devicesByIndex);
                }
            }
        }
    }
}
