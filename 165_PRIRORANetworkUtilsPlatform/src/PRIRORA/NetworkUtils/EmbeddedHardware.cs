using PRIRORA.UtilsLib;
using PRIRORA.NetworkUtils.Platform;
using System.Linq;
using System.Management;
using System.Diagnostics;
using System.Collections.Generic;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Detection for windows embedded hardware
    /// </summary>
    public class EmbeddedHardware : AdapterHardware
    {
        #region private fields

        private bool m_detectionCompleted;
        private bool m_discoveryHasFinished;
        private Dictionary<NetAdapterId, bool> m_adapterAssigned;
        private bool m_isLicenceAdapterAssigned;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for windows embedded hardware
        /// </summary>
        /// <param name="embeddedAdapters">Embedded adapter utilities</param>
        /// <param name="fixBadStatusRestoreSettings">Fix bad status and restore settings</param>
        public EmbeddedHardware(EmbeddedAdapterUtils embeddedAdapters, bool fixBadStatusRestoreSettings)
            : base(embeddedAdapters, fixBadStatusRestoreSettings)
        {
        }

        #endregion

        #region Interface IHardware implementation

        /// <summary>
        /// Indicates if detection completed
        /// </summary>
        public override bool AllAdaptersDetectionCompleted { get { return m_detectionCompleted; } }

        /// <summary>
        /// Detect and wait for the required adapter to be detected
        /// </summary>
        public override void DetectAdapters(DetectionScope scope)
        {
            AdapterDetectionScope = scope;
            // Both flags are cleared so that a repeated call starts from scratch.
            // DoAdaptersFinalChecks reads them to decide whether to report.
            m_detectionCompleted = m_discoveryHasFinished = false;
            // Handlers are attached before the discovery thread starts, so adapters it reports
            // straight away are not missed.
            Singleton<EmbeddedDiscoveryManager>.Instance.DiscoveryHasFinished -= DiscoveryHasFinished;
            Singleton<EmbeddedDiscoveryManager>.Instance.ReachedWarningPollCount -= OnAdapterDetectionIsSlowWarning;
            Singleton<EmbeddedDiscoveryManager>.Instance.AdaptersHaveBeenDiscovered -= AdaptersHaveBeenDiscovered;
            Singleton<EmbeddedDiscoveryManager>.Instance.DiscoveryHasFinished += DiscoveryHasFinished;
            Singleton<EmbeddedDiscoveryManager>.Instance.ReachedWarningPollCount += OnAdapterDetectionIsSlowWarning;
            Singleton<EmbeddedDiscoveryManager>.Instance.AdaptersHaveBeenDiscovered += AdaptersHaveBeenDiscovered;

            // The discovery thread will signal to us when new adapters have been discovered
            Singleton<EmbeddedDiscoveryManager>.Instance.StartDiscoveryThread();
        }

        /// <summary>
        /// Raised from discovery, possibly several times, as adapters appear. Its work runs under
        /// m_lock.
        /// </summary>
        private void AdaptersHaveBeenDiscovered(object sender, List<ManagementObject> e)
        {
            lock(m_lock)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "AdaptersHaveBeenDiscovered: CreateAdapters and FindLatestSavedAdapters");

                // Adapters are created and the licence adapter is retried on every report, even
                // after detection has completed.
                CreateAdapters(e);
                AssignLicenceAdapter();

                // Once complete, this returns early, so the completion signal is not raised again
                // by later reports.
                if (m_detectionCompleted)
                { return; }

                // Complete detection of all required adapters if the ones we want are there
                m_adapterAssigned = ((EmbeddedAdapterUtils)AdapterUtils).FindAdapters(false);
                // An empty map counts as complete, because All returns true when there are no
                // entries.
                m_detectionCompleted = m_adapterAssigned.All(x => x.Value);

                // If adapters are still missing and discovery is still running, this does nothing
                // and waits for the next report.
                DoAdaptersFinalChecks();
            }
        }

        private void DiscoveryHasFinished(object sender, System.EventArgs eventArgs)
        {
            // Set first so DoAdaptersFinalChecks reports even when some adapters were never
            // assigned.
            m_discoveryHasFinished = true;

            AssignLicenceAdapter();

            if (m_detectionCompleted)
            { return; }

            // The final pass uses true, where the interim passes use false.
            m_adapterAssigned = ((EmbeddedAdapterUtils)AdapterUtils).FindAdapters(true);
            m_detectionCompleted = m_adapterAssigned.All(x => x.Value);

            // In ideal world we have all our adapters now.
            // But lets consider what happens if some (not all) adapter does not have valid IP allocated.
            // e.g. when detection timeout expires (and user/dev decides to continue)
            // and the adapter is not plugged in or is plugged in but not initialised by OS. In this situation we still
            // want to allow test/user to continue so they can initialise the adapter manually.

            DoAdaptersFinalChecks();
        }

        /// <summary>
        /// This reports when every adapter is assigned, or when discovery has ended without them.
        /// In the second case AllAdaptersDetectionCompleted stays false and SetDetectionHasFinished
        /// is not called.
        /// </summary>
        private void DoAdaptersFinalChecks()
        {
            if(!m_detectionCompleted && !m_discoveryHasFinished)
                return;

            if(m_detectionCompleted)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "EmbeddedHardware: all adapters have been identified");
                Singleton<EmbeddedDiscoveryManager>.Instance.SetDetectionHasFinished();
            }
            
            // If detection timed out we want to force the state of the watcher as it wont be in the right state otherwise.
            Singleton<SettingsChangeWatcher>.Instance.ForceCheckForSettingsChanges();

            OnAllAdaptersDetectionFinishedChanged();
        }

        private void AssignLicenceAdapter()
        {
            // This retries until SetLicenceAdapter succeeds once. It never reassigns after that.
            if(!m_isLicenceAdapterAssigned)
            {
                m_isLicenceAdapterAssigned = SetLicenceAdapter(((EmbeddedAdapterUtils)AdapterUtils).FindLicenceAdapter());
            }

        }
        #endregion
    }
}
