/*
 * Builds a lookup of virtual tie line count providers keyed by blacklight port number and signal
 * flow, and hands them out on request from a single shared instance. The constructor walks every
 * F8 regular port and tries to add an input provider and an output provider. Each provider pairs
 * that port's max-permitted-VTLs reporter with its highest-routed-VTL-number reporter, both taken
 * from the two injected reporter managers. The lookup is filled only in the constructor, so
 * GetTieLineCountProvider reads a table that does not change afterwards.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight.Bridge;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace LiveAudioServer
{
    /// <summary>
    /// A singleton that makes <see cref="IProvidesBlacklightBridgeVirtualTieLineCount"/> instances available to anyone.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesBlacklightBridgeVirtualTieLineCountManager))]
    public class BlacklightBridgeVirtualTieLineCountManager : IProvidesBlacklightBridgeVirtualTieLineCountManager
    {
        [ImportingConstructor]
        public BlacklightBridgeVirtualTieLineCountManager(
            BlacklightBridgeMaxPermittedVtlsReporterManager blacklightBridgeMaxPermittedVtlsReporterManager,
            HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedBlacklightBridgeVtlNumberReporterManager)
        {
            m_blacklightBridgeMaxPermittedVtlsReporterManager = blacklightBridgeMaxPermittedVtlsReporterManager;
            m_highestRoutedBlacklightBridgeVtlNumberReporterManager = highestRoutedBlacklightBridgeVtlNumberReporterManager;

            // Both flows are added for each port, so a fully populated lookup holds two entries
            // per F8 regular port; a pair whose reporters cannot be found is left out.
            m_tieLineCountProviders = new LookupByIndexAndSignalFlows<BlacklightBridgeVirtualTieLineCount>();
            foreach (var blacklightPortNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.F8))
            {
                AddTieLineCountProvider(blacklightPortNumber, SignalFlows.Input);
                AddTieLineCountProvider(blacklightPortNumber, SignalFlows.Output);
            }
        }

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource(
            "LiveAudioServer.BlacklightBridgeVirtualTieLineCountManager");

        public IProvidesBlacklightBridgeVirtualTieLineCount GetTieLineCountProvider(int portNumber,
            SignalFlows signalFlows)
        {
            // Looks up by port number and flow directly. Pairs skipped during construction have no
            // entry, so the caller gets whatever TryGetItem yields for a missing item.
            return m_tieLineCountProviders.TryGetItem(portNumber, signalFlows);
        }

        #region Implementation

        /// <summary>
        /// Both reporters must exist before a provider is built. The first missing one is logged as
        /// an error and the method returns without adding anything, and construction carries on
        /// with the next port and flow.
        /// </summary>
        private void AddTieLineCountProvider(int blacklightPortNumber, SignalFlows signalFlows)
        {
            var maxPermittedVTLs =
                m_blacklightBridgeMaxPermittedVtlsReporterManager.GetReporter(blacklightPortNumber, signalFlows);
            if (maxPermittedVTLs == null)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    $"Unable to get {nameof(BlacklightBridgeMaxPermittedVtlsReporter)} for blacklight port" +
                    $" {blacklightPortNumber}, {nameof(SignalFlows)} {signalFlows}");
                return;
            }

            var activeBridgeVtlCount =
                m_highestRoutedBlacklightBridgeVtlNumberReporterManager.GetReporter(blacklightPortNumber, signalFlows);
            if (activeBridgeVtlCount == null)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    $"Unable to get {nameof(HighestRoutedBlacklightBridgeVtlNumberReporter)} for blacklight port" +
                    $" {blacklightPortNumber}, {nameof(SignalFlows)} {signalFlows}");
                return;
            }

            m_tieLineCountProviders.Add(
                new BlacklightBridgeVirtualTieLineCount(blacklightPortNumber, signalFlows, maxPermittedVTLs,
                    activeBridgeVtlCount), blacklightPortNumber, signalFlows);
        }

        private readonly LookupByIndexAndSignalFlows<BlacklightBridgeVirtualTieLineCount> m_tieLineCountProviders;
        private readonly BlacklightBridgeMaxPermittedVtlsReporterManager m_blacklightBridgeMaxPermittedVtlsReporterManager;
        private readonly HighestRoutedBlacklightBridgeVtlNumberReporterManager
            m_highestRoutedBlacklightBridgeVtlNumberReporterManager;

        #endregion // Implementation
    }
}
