/*
 * Creates, at construction time, one VTL count function for each bridge regular and each of the
 * Output and Input flows, and stores them under port and flow. Each function needs both its
 * permitted-maximum reporter and its highest-routed reporter from the injected managers. If either
 * reporter is unavailable, an error is logged and that port and flow pair gets no entry.
 * GetTieLineCountProvider then returns whatever the lookup's TryGetItem gives for that key, so
 * callers must handle a pair that was never added.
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
    [Export(typeof(IProvidesBlacklightBridgeVirtualTieLineCountManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DirectorySettingsEditorSerializer : IProvidesBlacklightBridgeVirtualTieLineCountManager
    {
        /// <summary>
        /// Keys are the bridge regular channel and the signal flow, which are the same values
        /// passed to Add below.
        /// </summary>
        private readonly LookupByIndexAndSignalFlows<ComponentInfoEditorSerializer> _tieLineCountProviders;
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("LiveAudioServer.DirectorySettingsEditorSerializer");
        private readonly BlacklightBridgeMaxPermittedVtlsReporterManager _maxPermittedVtlsReporterManager;
        private readonly HighestRoutedBlacklightBridgeVtlNumberReporterManager _highestRoutedVtlReporterManager;

        [ImportingConstructor]
        public DirectorySettingsEditorSerializer(BlacklightBridgeMaxPermittedVtlsReporterManager maxPermittedVtlsReporterManager, HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedVtlReporterManager)
        {
            _maxPermittedVtlsReporterManager = maxPermittedVtlsReporterManager;
            _highestRoutedVtlReporterManager = highestRoutedVtlReporterManager;
            _tieLineCountProviders = new LookupByIndexAndSignalFlows<ComponentInfoEditorSerializer>();
            foreach (int bridgeRegularChannel in AssignerRegularityHelper.AllRegulars(AssignerRegularity.BridgeIndex))
            {
                // Output and Input providers are created separately, so each port has independent
                // counts for the two directions.
                AddTieLineCountProvider(bridgeRegularChannel, SignalFlows.Output);
                AddTieLineCountProvider(bridgeRegularChannel, SignalFlows.Input);
            }
        }

        public IProvidesBlacklightBridgeVirtualTieLineCount GetTieLineCountProvider(int portNumber, SignalFlows signalFlows)
        {
            // portNumber must be the regular channel value used as the key when the entry was
            // added.
            return _tieLineCountProviders.TryGetItem(portNumber, signalFlows);
        }

        private void AddTieLineCountProvider(int blacklightRegularChannel, SignalFlows signalFlows)
        {
            BlacklightBridgeMaxPermittedVtlsReporter permittedBlVtlReporter = _maxPermittedVtlsReporterManager.GetReporter(blacklightRegularChannel, signalFlows);
            // Both checks must pass before construction, because the function's constructor reads
            // MaximumVtls and subscribes to events on both reporters.
            if (permittedBlVtlReporter == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, $"Unable to get {nameof(BlacklightBridgeMaxPermittedVtlsReporter)} for blacklight port {blacklightRegularChannel}, {nameof(SignalFlows)} {signalFlows}");
                return;
            }

            HighestRoutedBlacklightBridgeVtlNumberReporter routedVtlReporter = _highestRoutedVtlReporterManager.GetReporter(blacklightRegularChannel, signalFlows);
            if (routedVtlReporter == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, $"Unable to get {nameof(HighestRoutedBlacklightBridgeVtlNumberReporter)} for blacklight port {blacklightRegularChannel}, {nameof(SignalFlows)} {signalFlows}");
                return;
            }

            // Constructing the function subscribes it to reporter events and binds its port mode
            // control, so it starts tracking live values here.
            _tieLineCountProviders.Add(new ComponentInfoEditorSerializer(blacklightRegularChannel, signalFlows, permittedBlVtlReporter, routedVtlReporter), blacklightRegularChannel, signalFlows);
        }
    }
}
