/*
 * Builds, at construction, one virtual tie line count function for each blacklight port and signal
 * flow, and hands them out by port and flow. For each port from AllRegulars, an Output entry and
 * then an Input entry are created. Each entry pairs that port and flow's max-permitted-VTL
 * reporter with its highest-routed-VTL reporter, both fetched from the imported managers. If
 * either reporter is missing, an error is traced and that port and flow get no entry.
 * GetTieLineCountProvider only reads the finished lookup.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Blacklight.Bridge;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesBlacklightBridgeVirtualTieLineCountManager))]
    public class PluginProviderDriveConverter : IProvidesBlacklightBridgeVirtualTieLineCountManager
    {
        private readonly BlacklightBridgeMaxPermittedVtlsReporterManager maxVtlsReporterManager;
        private readonly HighestRoutedBlacklightBridgeVtlNumberReporterManager highestVtlReporterManager;
        /// <summary>
        /// Keyed by port number and signal flow. It is filled only in the constructor and read only
        /// by GetTieLineCountProvider.
        /// </summary>
        private readonly LookupByIndexAndSignalFlows<ResourceStackDriveConverter> tieLineCountFunctions;

        [ImportingConstructor]
        public PluginProviderDriveConverter(BlacklightBridgeMaxPermittedVtlsReporterManager maxPermittedVtlsReporterManager, HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedVtlReporterManager)
        {
            maxVtlsReporterManager = maxPermittedVtlsReporterManager;
            highestVtlReporterManager = highestRoutedVtlReporterManager;
            tieLineCountFunctions = new LookupByIndexAndSignalFlows<ResourceStackDriveConverter>();
            // The port list is taken once, so the functions cover only the ports known when this
            // shared part is created.
            int[] array = AssignerRegularityHelper.AllRegulars(AssignerRegularity.BlacklightPort).ToArray();
            foreach (int portNumber in array)
            {
                CreateTieLineCountFunction(portNumber, SignalFlows.Output);
                CreateTieLineCountFunction(portNumber, SignalFlows.Input);
            }
        }

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("LiveAudioServer.IO.BlacklightBridge.BlacklightBridgeVirtualTieLineCountManager");

        public IProvidesBlacklightBridgeVirtualTieLineCount GetTieLineCountProvider(int portNumber, SignalFlows signalFlows)
        {
            // A port and flow whose reporters were missing at construction has no entry in this
            // lookup.
            return tieLineCountFunctions.TryGetItem(portNumber, signalFlows);
        }

        private void CreateTieLineCountFunction(int portNumber, SignalFlows signalFlows)
        {
            BlacklightBridgeMaxPermittedVtlsReporter reporter = maxVtlsReporterManager.GetReporter(portNumber, signalFlows);
            // A missing max reporter stops here, before the highest-routed manager is asked.
            if (reporter == null)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, $"Unable to get BlacklightBridgeMaxPermittedVtlsReporter for blacklight port {portNumber}, SignalFlows {signalFlows}");
                return;
            }
            HighestRoutedBlacklightBridgeVtlNumberReporter reporter2 = highestVtlReporterManager.GetReporter(portNumber, signalFlows);
            if (reporter2 == null)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, $"Unable to get HighestRoutedBlacklightBridgeVtlNumberReporter for blacklight port {portNumber}, SignalFlows {signalFlows}");
            }
            else
            {
                // The function is created only when both reporters exist. Its constructor
                // subscribes to both reporters, so the two are needed from the start.
                tieLineCountFunctions.Add(new ResourceStackDriveConverter(portNumber, signalFlows, reporter, reporter2), portNumber, signalFlows);
            }
        }
    }
}
