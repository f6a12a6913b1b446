/*
 * Builds one VTL count function for each regular Blacklight port and each direction, output first
 * and then input, all in the constructor. Each function is wired to the max-permitted reporter and
 * the highest-routed reporter for its port and direction. Callers then get those functions by port
 * number and signal flow. If either reporter for a pair cannot be found, the pair is logged as an
 * error and gets no entry.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight.Bridge;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

namespace LiveAudioServer
{
    /// <summary>
    /// With the shared creation policy, MEF gives every importer the same instance, so the
    /// functions are built only once per container.
    /// </summary>
    [Export(typeof(IProvidesBlacklightBridgeVirtualTieLineCountManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BlacklightBridgeVirtualTieLineCountManager : IProvidesBlacklightBridgeVirtualTieLineCountManager
    {
        /// <summary>
        /// All the work happens here, so the lookup is fully filled before any caller can reach
        /// GetTieLineCountProvider.
        /// </summary>
        [ImportingConstructor]
        public BlacklightBridgeVirtualTieLineCountManager(BlacklightBridgeMaxPermittedVtlsReporterManager blacklightBridgeMaxPermittedVtlsReporterManager,
                                        HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedBlacklightBridgeVtlNumberReporterManager)
        {
            this.maxPermittedVtlsReporterManager = blacklightBridgeMaxPermittedVtlsReporterManager;
            this.highestRoutedVtlNumberReporterManager = highestRoutedBlacklightBridgeVtlNumberReporterManager;

            this.tieLineCounts = new LookupByIndexAndSignalFlows<BlacklightBridgeVtlCountFunction>();

            // Each regular port is visited once and gets two entries, so N regular ports give at
            // most 2N functions.
            foreach (var portNum in PRIRORA.NetworkTypes.AssignerRegularityHelper.AllRegulars(AssignerRegularity.Blacklight))
            {
                AddTieLineCount(portNum, SignalFlows.Output);
                AddTieLineCount(portNum, SignalFlows.Input);
            }
        }
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("LiveAudioServer.WindowHelperGroupAttribute");

        /// <summary>
        /// Pairs skipped by AddTieLineCount have no entry, so what comes back for them is whatever
        /// TryGetItem yields for a missing key.
        /// </summary>
        public IProvidesBlacklightBridgeVirtualTieLineCount GetTieLineCountProvider(int portNumber, SignalFlows signalFlows)
        {
            return tieLineCounts.TryGetItem(portNumber, signalFlows);
        }

        private void AddTieLineCount(int portNumber, SignalFlows signalFlows)
        {
            var blacklightBridgeMaxPermittedVtlsReporter = this.maxPermittedVtlsReporterManager.GetReporter(portNumber, signalFlows);

            // The function's constructor reads MaximumVtls from this reporter and subscribes to
            // both reporters' events. The pair is therefore dropped rather than built half-wired.
            if (blacklightBridgeMaxPermittedVtlsReporter == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    string.Format("Unable to get BlacklightBridgeMaxPermittedVtlsReporter for blacklight port {0}, SignalFlows {1}",
                                  portNumber, signalFlows));

                return;
            }

            var highestRoutedBlacklightBridgeVtlNumberReporter = highestRoutedVtlNumberReporterManager.GetReporter(portNumber, signalFlows);

            if (highestRoutedBlacklightBridgeVtlNumberReporter == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    string.Format("Unable to get HighestRoutedBlacklightBridgeVtlNumberReporter for blacklight port {0}, SignalFlows {1}",
                                  portNumber, signalFlows));

                return;
            }

            // Add takes the item first and its two keys after it; the same keys are used by
            // TryGetItem in GetTieLineCountProvider.
            tieLineCounts.Add(new BlacklightBridgeVtlCountFunction(portNumber, signalFlows,
                blacklightBridgeMaxPermittedVtlsReporter, highestRoutedBlacklightBridgeVtlNumberReporter),
                     portNumber, signalFlows);
        }

        private readonly BlacklightBridgeMaxPermittedVtlsReporterManager maxPermittedVtlsReporterManager;
        private readonly HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedVtlNumberReporterManager;
        private readonly LookupByIndexAndSignalFlows<BlacklightBridgeVtlCountFunction> tieLineCounts;

    }
}
