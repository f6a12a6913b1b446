/*
 * A shared composed manager creates one VTL count function for every blacklight port regular in
 * both the Output and Input signal flows, and hands them out by port number and signal flow. Each
 * function needs that pair's maximum permitted VTL reporter and highest routed VTL reporter. When
 * either is missing, an error is traced and the pair gets no function. All work happens in the
 * constructor, so the lookup is complete once composition has built this instance.
 */
namespace LiveAudioServer.IO.BlacklightBridge
{
    using PRIRORA.Blacklight.Bridge;
    using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
    using PRIRORA.DanteBulkIO.Reporting;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using AssignerRegularity = PRIRORA.NetworkTypes.AssignerRegularity;

    [Export(typeof(IProvidesBlacklightBridgeVirtualTieLineCountManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BlacklightBridgeVirtualTieLineCountManager : IProvidesBlacklightBridgeVirtualTieLineCountManager
    {
        private readonly BlacklightBridgeMaxPermittedVtlsReporterManager blacklightBridgeMaxPermittedVtlsReporterManager;

        private readonly HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedBlacklightBridgeVtlNumberReporterManager;

        private readonly LookupByIndexAndSignalFlows<BlacklightBridgeVirtualTieLineCountIntGenericFunction> tieLineCountGenericFunctions;

        /// <summary>
        /// Both reporter managers must already be composed, because every port's functions are
        /// created inside this constructor.
        /// </summary>
        [ImportingConstructor]
        public BlacklightBridgeVirtualTieLineCountManager(
            BlacklightBridgeMaxPermittedVtlsReporterManager blacklightBridgeMaxPermittedVtlsReporterManager,
            HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedBlacklightBridgeVtlNumberReporterManager)
        {
            this.blacklightBridgeMaxPermittedVtlsReporterManager = blacklightBridgeMaxPermittedVtlsReporterManager;
            this.highestRoutedBlacklightBridgeVtlNumberReporterManager = highestRoutedBlacklightBridgeVtlNumberReporterManager;
            this.tieLineCountGenericFunctions = new LookupByIndexAndSignalFlows<BlacklightBridgeVirtualTieLineCountIntGenericFunction>();

            // Create a function for each blacklight port | signal flows combination
            foreach (int blacklightPortNumber in AssignerRegularity.BlacklightPort.AllRegulars())
            {
                // Output is created before Input for each port, and both use the same per-port
                // lookup of reporters.
                this.CreateBlacklightBridgeVtlCountGenericFunction(blacklightPortNumber, SignalFlows.Output);
                this.CreateBlacklightBridgeVtlCountGenericFunction(blacklightPortNumber, SignalFlows.Input);
            }
        }

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("LiveAudioServer.IO.BlacklightBridge.BlacklightBridgeVirtualTieLineCountManager");

        /// <summary>
        /// Only port and signal flow pairs whose functions were created can be found; pairs skipped
        /// because a reporter was missing are never added to the lookup.
        /// </summary>
        public IProvidesBlacklightBridgeVirtualTieLineCount GetTieLineCountProvider(int portNumber, SignalFlows signalFlows)
        {
            return this.tieLineCountGenericFunctions.TryGetItem(portNumber, signalFlows);
        }

        private void CreateBlacklightBridgeVtlCountGenericFunction(int blacklightPortNumber, SignalFlows signalFlows)
        {
            // The maximum reporter is checked first, so when it is missing the highest routed
            // reporter is never requested for that pair.
            BlacklightBridgeMaxPermittedVtlsReporter maxPermittedVtlsReporter = this.blacklightBridgeMaxPermittedVtlsReporterManager.GetReporter(blacklightPortNumber, signalFlows);
            if (maxPermittedVtlsReporter == null)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, $"Unable to get {nameof(BlacklightBridgeMaxPermittedVtlsReporter)} for blacklight port {blacklightPortNumber}, SignalFlows {signalFlows}");
                return;
            }

            HighestRoutedBlacklightBridgeVtlNumberReporter routedVtlNumberReporter = this.highestRoutedBlacklightBridgeVtlNumberReporterManager.GetReporter(blacklightPortNumber, signalFlows);
            if (routedVtlNumberReporter == null)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, $"Unable to get {nameof(HighestRoutedBlacklightBridgeVtlNumberReporter)} for blacklight port {blacklightPortNumber}, SignalFlows {signalFlows}");
                return;
            }

            // The new function subscribes to both reporters in its own constructor, so the lookup
            // holds live instances that are already tracking their ranges.
            this.tieLineCountGenericFunctions.Add(new BlacklightBridgeVirtualTieLineCountIntGenericFunction(blacklightPortNumber, signalFlows, maxPermittedVtlsReporter, routedVtlNumberReporter), blacklightPortNumber, signalFlows);
        }
    }
}
