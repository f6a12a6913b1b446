/*
 * Builds one tie-line count manager for each MadiMadiPrimary regular and each signal direction,
 * and hands them out by port number and SignalFlows. For each regular, the constructor takes
 * Source and then Destination. For each one it fetches a max-permitted-VTLs reporter and a
 * highest-routed-VTL-number reporter from the two injected managers. A VirtualTieLineCountManager
 * is built from them and stored only when both reporters exist. Later lookups only read the table
 * filled at construction.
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
    [Export(typeof(IProvidesBlacklightBridgeVirtualTieLineCountManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BlacklightBridgeVirtualTieLineCountManagerProvider : IProvidesBlacklightBridgeVirtualTieLineCountManager
    {
        [ImportingConstructor]
        public BlacklightBridgeVirtualTieLineCountManagerProvider(
            BlacklightBridgeMaxPermittedVtlsReporterManager blacklightBridgeMaxPermittedVtlsReporterManager,
            HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedBlacklightBridgeVtlNumberReporterManager)
        {
            _blacklightBridgeMaxPermittedVtlsReporterManager = blacklightBridgeMaxPermittedVtlsReporterManager;
            _highestRoutedBlacklightBridgeVtlNumberReporterManager =
                highestRoutedBlacklightBridgeVtlNumberReporterManager;
            // The lookup must exist, and both reporter managers must be assigned, before the loop
            // below, because TryAddItem reads the managers and adds to the lookup.
            _tieLineCountManagers
                = new LookupByIndexAndSignalFlows<IProvidesBlacklightBridgeVirtualTieLineCount>();

            // Each regular yields two entries, so with regulars 1 and 2 the lookup holds up to
            // four managers: (1, Source), (1, Destination), (2, Source) and (2, Destination).
            foreach (int portNumber in AssignerRegularity.MadiMadiPrimary.AllRegulars())
            {
                TryAddItem(portNumber, SignalFlows.Source);
                TryAddItem(portNumber, SignalFlows.Destination);
            }
        }

        private static readonly SeverityTraceSource TraceSource
            = new SeverityTraceSource($"{nameof(LiveAudioServer)}.{nameof(BlacklightBridgeVirtualTieLineCountManagerProvider)}");

        private readonly LookupByIndexAndSignalFlows<IProvidesBlacklightBridgeVirtualTieLineCount> _tieLineCountManagers;
        private readonly BlacklightBridgeMaxPermittedVtlsReporterManager _blacklightBridgeMaxPermittedVtlsReporterManager;
        private readonly HighestRoutedBlacklightBridgeVtlNumberReporterManager _highestRoutedBlacklightBridgeVtlNumberReporterManager;

        /// <summary>
        /// Reads the table filled in the constructor. A port and direction whose reporters were
        /// missing at construction never got an entry, and nothing here adds one later.
        /// </summary>
        public IProvidesBlacklightBridgeVirtualTieLineCount GetTieLineCountProvider(int portNumber, SignalFlows signalFlows)
        {
            return _tieLineCountManagers.TryGetItem(portNumber, signalFlows);
        }
        
        private void TryAddItem(int portNumber, SignalFlows signalFlows)
        {
            BlacklightBridgeMaxPermittedVtlsReporter blacklightBridgeMaxPermittedVtlsReporter
                = _blacklightBridgeMaxPermittedVtlsReporterManager.GetReporter(portNumber, signalFlows);

            // A missing reporter is logged as an error and the pair is skipped, not thrown on, so
            // construction carries on for the remaining ports and directions.
            if (blacklightBridgeMaxPermittedVtlsReporter == null)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Error, 
                    0,
                    $"Unable to get BlacklightBridgeMaxPermittedVtlsReporter for blacklight port {portNumber}, SignalFlows {signalFlows}");

                return;
            }

            HighestRoutedBlacklightBridgeVtlNumberReporter highestVtlNumberReporter 
                = _highestRoutedBlacklightBridgeVtlNumberReporterManager.GetReporter(portNumber, signalFlows);

            if (highestVtlNumberReporter == null)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    $"Unable to get HighestRoutedBlacklightBridgeVtlNumberReporter for blacklight port {portNumber}, SignalFlows {signalFlows}");

                return;
            }

            _tieLineCountManagers.Add(
                new VirtualTieLineCountManager(
                    portNumber,
                    signalFlows,
                    blacklightBridgeMaxPermittedVtlsReporter,
                    highestVtlNumberReporter), 
                portNumber,
                signalFlows);
        }
    }
}
