/*
 * Keeps a lock-guarded table of detected network adapters, keyed by unique identifier, for
 * subclasses that implement the detection itself. A subclass passes WMI adapter objects to
 * CreateAdapters, which reserves a null entry and starts an AdapterMonitor for each new
 * identifier. CheckAndRestoreAdapter then builds the AdapterConfig, fills the entry and runs the
 * availability check and settings restore. The subclass may then pick one stored adapter with
 * SetLicenceAdapter, and calls OnAllAdaptersDetectionFinishedChanged when detection ends.
 * Subscribers to the completion event are called at once if detection has already finished, so
 * they cannot miss it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.NetworkUtils.Platform
{
    public abstract class AdapterHardware
    {
        /// <summary>
        /// Guards m_adapters and m_licenceAdapter; it is a Monitor lock and so re-entrant, which
        /// lets SetLicenceAdapter call GetAdapterConfig while already holding it.
        /// </summary>
        protected readonly object m_lock = new object();
        /// <summary>
        /// An entry holds null between its reservation in CreateAdapters and its fill in
        /// CheckAndRestoreAdapter, and stays null if building its config throws, so callers must
        /// handle null values.
        /// </summary>
        protected readonly Dictionary<string, AdapterConfig> m_adapters = new Dictionary<string, AdapterConfig>();
        /// <summary>
        /// One monitor per identifier, added together with the reserved entry; nothing in this
        /// class removes them.
        /// </summary>
        private readonly Dictionary<string, AdapterMonitor> m_adapterMonitors = new Dictionary<string, AdapterMonitor>();
        /// <summary>
        /// Handed to every AdapterConfig.AvailabilityCheckAndSettingRestore call.
        /// </summary>
        private readonly bool m_shouldTryFixBadStatusAndRestoreSettings;
        private readonly AdapterUtils m_adapterUtils;
        private AdapterConfig m_licenceAdapter;
        public DetectionScope AdapterDetectionScope { get; protected set; }
        protected static PRIRORA.Severity.SeverityTraceSource Trace { get; } = new PRIRORA.Severity.SeverityTraceSource("AdapterHardware", SourceLevels.Information);
        public event EventHandler AdapterDetectionIsSlowWarning;
        public abstract bool AllAdaptersDetectionCompleted { get; }

        /// <summary>
        /// A handler added after detection has completed is invoked immediately, on the subscribing
        /// thread and inside the lock, instead of being stored, so it still runs. Removal throws
        /// InvalidOperationException, so a handler can never be unsubscribed.
        /// </summary>
        public event EventHandler AllAdaptersDetectionFinishedChanged
        {
            add
            {
                lock (m_lock)
                {
                    if (AllAdaptersDetectionCompleted)
                    {
                        value.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        m_allAdaptersDetectionFinishedChanged += value;
                    }
                }
            }
            remove
            {
                throw new InvalidOperationException();
            }
        }
        public event EventHandler LicenceAdapterAssigned;
        /// <summary>
        /// Backing delegate for AllAdaptersDetectionFinishedChanged; only handlers added before
        /// completion are stored here.
        /// </summary>
        private event EventHandler m_allAdaptersDetectionFinishedChanged;

        protected AdapterUtils AdapterUtils
        {
            get
            {
                return m_adapterUtils;
            }
        }

        protected AdapterHardware(AdapterUtils adapterUtils, bool fixBadStatusRestoreSettings = false)
        {
            m_shouldTryFixBadStatusAndRestoreSettings = fixBadStatusRestoreSettings;
            m_adapterUtils = adapterUtils;
        }

        public AdapterConfig GetAdapterConfig(string adapterUniqueIdentifier)
        {
            lock (m_lock)
            {
                // Returns null both for an unknown identifier and for a reserved entry that has
                // not been filled yet.
                return m_adapters.ContainsKey(adapterUniqueIdentifier) ? m_adapters[adapterUniqueIdentifier] : null;
            }
        }

        public AdapterConfig GetLicenceAdapterConfig()
        {
            lock (m_lock)
            {
                return m_licenceAdapter;
            }
        }

        public abstract void DetectAdapters(DetectionScope scope);

        /// <summary>
        /// The first successful assignment is permanent: once m_licenceAdapter is set, any later
        /// call, whatever its identifier, returns true without changing it or raising
        /// LicenceAdapterAssigned again. A failed lookup leaves the field null, so a later call can
        /// retry. The event is raised while the lock is held.
        /// </summary>
        protected bool SetLicenceAdapter(string adapterUniqueId)
        {
            lock(m_lock)
            {
                if (m_licenceAdapter == null)
                {
                    if (string.IsNullOrEmpty(adapterUniqueId))
                    {
                        Trace.TraceEvent(TraceEventType.Warning, 0, "SetLicenceAdapter invoked with invalid adapter identifier parameter.");
                        return false;
                    }


                    // Also yields null for an entry that is reserved but not yet filled, which
                    // counts as a failure.
                    m_licenceAdapter = GetAdapterConfig(adapterUniqueId);
                    if (m_licenceAdapter != null)
                    {
                        Trace.TraceEvent(TraceEventType.Information, 0, "SetLicenceAdapter: operation completed successfully with ID " + adapterUniqueId);
                        LicenceAdapterAssigned?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "SetLicenceAdapter: failed to get a valid adapter for ID " + adapterUniqueId);
                    }
                }

                return m_licenceAdapter != null;
            }
        }

        /// <summary>
        /// Each object is cloned and only the clone is used afterwards. A duplicate identifier or a
        /// blank GUID skips the object entirely, but an empty identifier still goes on to
        /// CheckAndRestoreAdapter, which then runs the availability check without storing anything.
        /// </summary>
        protected void CreateAdapters(List<ManagementObject> managementObjects)
        {
            foreach (ManagementObject managementObject in managementObjects)
            {
                if (managementObject != null)
                {
                    ManagementObject cloned = managementObject.Clone() as ManagementObject;
                    string connectionName = AdapterWmiUtils.GetNetConnectionIDName(cloned);
                    string guidStr = AdapterWmiUtils.GetGuidStr(cloned);
                    string adapterUniqueIdentifier = AdapterWmiUtils.GetAdapterUniqueIdentifier(cloned, 31);

                    if(!string.IsNullOrEmpty(adapterUniqueIdentifier))
                    {
                        if (m_adapters.ContainsKey(adapterUniqueIdentifier))
                        {
                            continue;
                        }
                        if (string.IsNullOrWhiteSpace(guidStr))
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0, "Adapter {0} did not have valid GUID.", connectionName);
                            continue;
                        }
                        Trace.TraceEvent(TraceEventType.Information, 0, "CreateAdapters: creating adapter instance {0} for {1}", adapterUniqueIdentifier, connectionName);
                        // Reserves the key with null because CheckAndRestoreAdapter only replaces
                        // keys that already exist; duplicates are filtered above, so neither Add
                        // meets an existing key here.
                        m_adapters.Add(adapterUniqueIdentifier, null);
                        m_adapterMonitors.Add(adapterUniqueIdentifier, new AdapterMonitor(connectionName));
                    }
                    else
                    {
                        Trace.TraceEvent(TraceEventType.Warning, 0, "CreateAdapters: adapter unique identifier is null. Adapter not added to the dictionary." +
                            "CheckAndRestoreAdapter code will attempt an adapter recovery.");
                    }
                    CheckAndRestoreAdapter(cloned, adapterUniqueIdentifier, guidStr, connectionName);
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "Adapter detection not possible, null WMI info!");
                }
            }
        }

        /// <summary>
        /// Any exception, from building the config or from the check, is traced and swallowed, so
        /// one faulty adapter does not stop CreateAdapters from handling the rest.
        /// </summary>
        private void CheckAndRestoreAdapter(ManagementObject clonedManagementObject, string adapterUniqueIdentifier, string guidStr, string connectionName)
        {
            try
            {
                AdapterConfig config = new AdapterConfig(adapterUniqueIdentifier, connectionName);
                config.InitialiseFromDetectedGuid(guidStr, clonedManagementObject);
                if (!string.IsNullOrEmpty(adapterUniqueIdentifier))
                {
                    lock (m_lock)
                    {
                        // StoreAvailableAdapter is called even when the key turns out to be
                        // missing from the table.
                        m_adapterUtils.StoreAvailableAdapter(adapterUniqueIdentifier, connectionName);
                        if (m_adapters.ContainsKey(adapterUniqueIdentifier))
                        {
                            m_adapters[adapterUniqueIdentifier] = config;
                        }
                        else
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0, "CreateAndRestoreAdapter: {0}({1}) not contained in adapter list", adapterUniqueIdentifier, connectionName);
                        }
                    }
                }

                // Runs for every config that was built, including those with an empty identifier
                // that were not stored.
                config.AvailabilityCheckAndSettingRestore(m_shouldTryFixBadStatusAndRestoreSettings, m_adapterUtils);
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "CreateAndRestoreAdapter: trying to initialise a new adapter configuration threw {0}", exception);
            }
        }

        /// <summary>
        /// A handler that throws stops the handlers after it in the invocation list; the exception
        /// is only traced, not rethrown.
        /// </summary>
        protected void OnAllAdaptersDetectionFinishedChanged()
        {
            try
            {
                m_allAdaptersDetectionFinishedChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, string.Format("OnAllAdaptersDetectionFinishedChanged threw: {0}", exception));
            }
        }

        /// <summary>
        /// Passes sender and arguments through unchanged, so subscribers see the original source of
        /// the warning; handler exceptions are traced, not rethrown.
        /// </summary>
        protected void OnAdapterDetectionIsSlowWarning(object sender, EventArgs eventArgs)
        {
            try
            {
                AdapterDetectionIsSlowWarning?.Invoke(sender, eventArgs);
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, string.Format("OnAdapterDetectionIsSlowWarning threw: {0}", exception));
            }
        }
    }
}
