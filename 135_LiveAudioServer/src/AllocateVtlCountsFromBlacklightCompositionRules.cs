/*
 * For each Blacklight port and each of input and output, pairs a max-permitted-VTLs reporter with
 * a highest-routed-VTL-number reporter into a ProvidesVtlCounts and stores it in a lookup keyed by
 * port number and signal flow. The lookup is filled once in the constructor and only read
 * afterwards through GetTieLineCountProvider. A port and flow whose reporters cannot both be found
 * gets no entry, so the lookup can have gaps.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesBlacklightBridgeVirtualTieLineCountManager))]
    public class AllocateVtlCountsFromBlacklightCompositionRules : IProvidesBlacklightBridgeVirtualTieLineCountManager
    {
        // Constructor marked for import by MEF.
        [ImportingConstructor]
        public AllocateVtlCountsFromBlacklightCompositionRules(
            BlacklightBridgeMaxPermittedVtlsReporterManager maxVtlsReporterProvider,
            HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedVtlReporterProvider
            )
        {
            m_maxVtlsReporterProvider = maxVtlsReporterProvider;
            m_highestRoutedVtlReporterProvider = highestRoutedVtlReporterProvider;
            // The lookup must exist before the loop below, because AddProvidersToDictionary adds
            // into it.
            m_providers = new LookupByIndexAndSignalFlows<ProvidesVtlCounts>();

            // Every regular Blacklight port gets two attempts, one per signal flow, so a lookup
            // with no gaps holds twice the number of ports.
            foreach (int blacklightPortNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.BlacklightPort))
            {
                AddProvidersToDictionary(blacklightPortNumber, SignalFlows.Input);
                AddProvidersToDictionary(blacklightPortNumber, SignalFlows.Output);
            }
        }

        private static readonly SeverityTraceSource s_logger = new SeverityTraceSource(
            "LiveAudioServer.AllocateVtlCountsFromBlacklightCompositionRules");

        /// <summary>
        /// The port number here is the same regular number the constructor used as the key, not an
        /// array index.
        /// </summary>
        public IProvidesBlacklightBridgeVirtualTieLineCount GetTieLineCountProvider(int portNumber, SignalFlows signalFlows)
        {
            return m_providers.TryGetItem(portNumber, signalFlows);
        }

        private void AddProvidersToDictionary(int blacklightPortNumber, SignalFlows signalFlows)
        {
            BlacklightBridgeMaxPermittedVtlsReporter maxVtlsReporter =
                m_maxVtlsReporterProvider.GetReporter(blacklightPortNumber, signalFlows);
            // When a reporter is missing, the error is logged and this port and flow are skipped
            // without an exception, so construction still finishes for the other ports.
            if (maxVtlsReporter == null)
            {
                s_logger.TraceEvent(TraceEventType.Error, 0,
                    $"Unable to get BlacklightBridgeMaxPermittedVtlsReporter for blacklight port {blacklightPortNumber}, SignalFlows {signalFlows}"
                    );
                return;
            }

            HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedVtlReporter =
                m_highestRoutedVtlReporterProvider.GetReporter(blacklightPortNumber, signalFlows);

            // Both reporters are required; finding only the first one still leaves no entry.
            if (highestRoutedVtlReporter == null)
            {
                s_logger.TraceEvent(TraceEventType.Error, 0,
                    $"Unable to get HighestRoutedBlacklightBridgeVtlNumberReporter for blacklight port {blacklightPortNumber}, SignalFlows {signalFlows}"
                    );
                return;
            }

            m_providers.Add(
                new ProvidesVtlCounts(blacklightPortNumber, signalFlows, maxVtlsReporter, highestRoutedVtlReporter),
                blacklightPortNumber,
                signalFlows);
        }

        private readonly BlacklightBridgeMaxPermittedVtlsReporterManager m_maxVtlsReporterProvider;
        private readonly HighestRoutedBlacklightBridgeVtlNumberReporterManager m_highestRoutedVtlReporterProvider;
        private readonly LookupByIndexAndSignalFlows<ProvidesVtlCounts> m_providers;
    }
}
