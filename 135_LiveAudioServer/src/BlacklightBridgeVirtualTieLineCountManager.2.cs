/*
 * Creates, at composition time, one VTL count function for each Blacklight port and each of the
 * output and input signal flows, and looks them up by port number and signal flow. Each function
 * is wired to that port and flow's max-permitted-VTLs reporter and highest-routed-VTL reporter,
 * both taken from the two imported reporter managers. A pair whose reporters are not available is
 * logged as an error and gets no function.
 */
namespace LiveAudioServer
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.Bridge;
    using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
    using PRIRORA.DanteBulkIO;
    using PRIRORA.DanteBulkIO.Reporting;
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.Severity;

    /// <summary>
    /// One shared instance is exported under its provider interface.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesBlacklightBridgeVirtualTieLineCountManager))]
    public class BlacklightBridgeVirtualTieLineCountManager : IProvidesBlacklightBridgeVirtualTieLineCountManager
    {
        private readonly BlacklightBridgeMaxPermittedVtlsReporterManager maxPermittedVtlsReporterManager;
        private readonly HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedVtlNumberReporterManager;

        /// <summary>
        /// Keyed by port number and signal flow; it holds only the functions whose reporters were
        /// both found.
        /// </summary>
        private readonly LookupByIndexAndSignalFlows<BlacklightBridgeVirtualTieLineCountFunction> tieLineCountFunctions;

        [ImportingConstructor]
        public BlacklightBridgeVirtualTieLineCountManager(
            BlacklightBridgeMaxPermittedVtlsReporterManager maxPermittedVtlsReporterManager,
            HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedVtlNumberReporterManager)
        {
            this.maxPermittedVtlsReporterManager = maxPermittedVtlsReporterManager;
            this.highestRoutedVtlNumberReporterManager = highestRoutedVtlNumberReporterManager;
            tieLineCountFunctions = new LookupByIndexAndSignalFlows<BlacklightBridgeVirtualTieLineCountFunction>();

            // Each port gets its output function before its input function, and a missing reporter
            // for one flow does not stop the other.
            foreach (int portNumber in AssignerRegularityHelper.AllRegulars(BlacklightPortDriver.BlacklightPortRegularity))
            {
                CreateTieLineCountFunction(portNumber, SignalFlows.Output);
                CreateTieLineCountFunction(portNumber, SignalFlows.Input);
            }
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("LiveAudioServer.StoreManagerDirectoryManager");

        /// <summary>
        /// Returns the lookup's TryGetItem result; a pair skipped in CreateTieLineCountFunction has
        /// no entry here.
        /// </summary>
        public IProvidesBlacklightBridgeVirtualTieLineCount GetTieLineCountProvider(int portNumber, SignalFlows signalFlows)
        {
            return tieLineCountFunctions.TryGetItem(portNumber, signalFlows);
        }

        /// <summary>
        /// Both reporters must be present because the function's constructor reads MaximumVtls and
        /// subscribes to both reporters' events.
        /// </summary>
        private void CreateTieLineCountFunction(int portNumber, SignalFlows signalFlows)
        {
            BlacklightBridgeMaxPermittedVtlsReporter maxPermittedVtlsReporter =
                maxPermittedVtlsReporterManager.GetReporter(portNumber, signalFlows);
            if (maxPermittedVtlsReporter == null)
            {
                Tracer.TraceEvent(
                    TraceEventType.Error,
                    0,
                    $"Unable to get BlacklightBridgeMaxPermittedVtlsReporter for blacklight port {portNumber}, SignalFlows {signalFlows}");
                return;
            }

            HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedBlacklightBridgeVtlNumberReporter = highestRoutedVtlNumberReporterManager.GetReporter(
                portNumber,
                signalFlows);
            if (highestRoutedBlacklightBridgeVtlNumberReporter == null)
            {
                Tracer.TraceEvent(
                    TraceEventType.Error,
                    0,
                    $"Unable to get HighestRoutedBlacklightBridgeVtlNumberReporter for blacklight port {portNumber}, SignalFlows {signalFlows}");
                return;
            }

            // The function subscribes to both reporters in its constructor, so the reporters hold
            // references to it as well as the lookup.
            tieLineCountFunctions.Add(new BlacklightBridgeVirtualTieLineCountFunction(portNumber, signalFlows, maxPermittedVtlsReporter, highestRoutedBlacklightBridgeVtlNumberReporter), portNumber, signalFlows);
        }
    }
}
