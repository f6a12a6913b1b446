/*
 * Keeps one virtual tie-line count provider per Blacklight port and returns it by port number.
 * Each LineScopeConditionInfo receives that port's max-permitted-VTLs reporter and
 * highest-routed-VTL-number reporter from the two reporter managers. A missing reporter is logged
 * as an error, but the provider is still created with a null reporter, so every port in the range
 * gets an entry.
 */
namespace LiveAudioServer
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.Blacklight.Bridge;
    using PRIRORA.BlacklightIIBridge.DualDomain;
    using PRIRORA.DanteBulkIO.Reporting;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    [Export(typeof(IProvidesBlacklightBridgeVirtualTieLineCountManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PartitionQueueConditionInfo : IProvidesBlacklightBridgeVirtualTieLineCountManager
    {
        readonly Dictionary<int, LineScopeConditionInfo> _blacklightBridgeVirtualTieLineCountProviders;

        [ImportingConstructor]
        public PartitionQueueConditionInfo(BlacklightBridgeMaxPermittedVtlsReporterManager blacklightBridgeMaxPermittedVtlsReporterManager, HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedBlacklightBridgeVtlNumberReporterManager)
        {
            _blacklightBridgeVirtualTieLineCountProviders = new Dictionary<int, LineScopeConditionInfo>();
            foreach (var bppd in AssignerRegularityHelper.AllRegulars(AssignerRegularity.BlacklightPorts))
            {
                var maxVtlsReporter = blacklightBridgeMaxPermittedVtlsReporterManager.GetReporter(bppd);
                if (maxVtlsReporter == null) TraceSource.TraceEvent(TraceEventType.Error, 0, $"Unable to get BlacklightBridgeMaxPermittedVtlsReporter for blacklight port {bppd}");


                var highestReporter = highestRoutedBlacklightBridgeVtlNumberReporterManager.GetReporter(bppd);
                if (highestReporter == null) TraceSource.TraceEvent(TraceEventType.Error, 0, $"Unable to get HighestRoutedBlacklightBridgeVtlNumberReporter for blacklight port {bppd}");

                // Add throws if AllRegulars yields the same port twice, unlike an indexer
                // assignment, which would overwrite.
                _blacklightBridgeVirtualTieLineCountProviders.Add(bppd, new LineScopeConditionInfo(bppd, maxVtlsReporter, highestReporter));
            }
        }

        static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("LiveAudioServer.PartitionQueueConditionInfo");

        public IProvidesBlacklightBridgeVirtualTieLineCount GetTieLineCountProvider(int portNumber)
        {
            LineScopeConditionInfo result;
            // A port with no entry returns null instead of throwing.
            return _blacklightBridgeVirtualTieLineCountProviders.TryGetValue(portNumber, out result) ? result : null;
        }
    }
}
