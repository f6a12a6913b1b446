/*
 * Builds and hands out one virtual tie line count function per port and signal direction. On
 * construction it walks every regular of AssignerRegularity.MADI_SYSTEMLET and registers an Output
 * entry and then an Input entry. Each registration fetches the max-permitted reporter and the
 * highest-routed reporter for that port and direction, wraps both in an EditorQueueDatabaseEditor
 * and stores it by port and direction. If either reporter is missing, the pair is logged as an
 * error and left out. GetTieLineCountProvider looks up the stored entries, and the part is shared,
 * so every importer sees the same table.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight.Bridge;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.IO;

namespace LiveAudioServer
{
    [Export(typeof(IProvidesBlacklightBridgeVirtualTieLineCountManager))][PartCreationPolicy(CreationPolicy.Shared)]
    public class AddinInvokerDatabaseEditor : IProvidesBlacklightBridgeVirtualTieLineCountManager
    {
        readonly BlacklightBridgeMaxPermittedVtlsReporterManager    maxPermittedVtlsReporterManager;
        readonly HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedBlacklightBridgeVtlNumberReporter;
        /// <summary>
        /// Keyed by port number and signal direction; filled only in the constructor, so later
        /// lookups never add entries.
        /// </summary>
        readonly LookupByIndexAndSignalFlows<EditorQueueDatabaseEditor>       tieLineCountProviders = new LookupByIndexAndSignalFlows<EditorQueueDatabaseEditor>();
        
        const string logPrefix = "LiveAudioServer." + nameof(AddinInvokerDatabaseEditor);
        static readonly SeverityTraceSource trace = new SeverityTraceSource(logPrefix);

        [ImportingConstructor]
        public AddinInvokerDatabaseEditor(BlacklightBridgeMaxPermittedVtlsReporterManager blacklightBridgeMaxPermittedVtlsReporterManager, HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedBlacklightBridgeVtlNumberReporter)
        {
            this.maxPermittedVtlsReporterManager = blacklightBridgeMaxPermittedVtlsReporterManager;
            this.highestRoutedBlacklightBridgeVtlNumberReporter = highestRoutedBlacklightBridgeVtlNumberReporter;

            foreach(int blacklightPortNumber in AssignerRegularity.MADI_SYSTEMLET.AllRegulars())
            {
                this.RegisterTieLineCountProvider(blacklightPortNumber, SignalFlows.Output);
                this.RegisterTieLineCountProvider(blacklightPortNumber, SignalFlows.Input);
            }
        }

        /// <summary>
        /// Any pair skipped during registration has no entry, so the caller gets whatever
        /// TryGetItem yields for a missing key.
        /// </summary>
        public IProvidesBlacklightBridgeVirtualTieLineCount GetTieLineCountProvider(int portNumber, SignalFlows signalFlows)
        {
            return this.tieLineCountProviders.TryGetItem(portNumber, signalFlows);
        }

        void RegisterTieLineCountProvider(int blacklightPortNumber, SignalFlows signalFlows)
        {
            BlacklightBridgeMaxPermittedVtlsReporter maxPermittedVtlsReporter = this.maxPermittedVtlsReporterManager.GetReporter(blacklightPortNumber, signalFlows);
            // Both reporters are needed to build the function, so a missing one drops this port
            // and direction and leaves the other direction's registration unaffected.
            if (maxPermittedVtlsReporter == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"Unable to get {nameof(BlacklightBridgeMaxPermittedVtlsReporter)} for blacklight port {blacklightPortNumber}, {nameof(SignalFlows)} {signalFlows}");
                return;
            }

            HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedBlacklightBridgeVtlReporter = this.highestRoutedBlacklightBridgeVtlNumberReporter.GetReporter(blacklightPortNumber, signalFlows);
            if (highestRoutedBlacklightBridgeVtlReporter == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"Unable to get {nameof(HighestRoutedBlacklightBridgeVtlNumberReporter)} for blacklight port {blacklightPortNumber}, {nameof(SignalFlows)} {signalFlows}");
                return;
            }

            // The function subscribes to both reporters' change events in its own constructor, so
            // its range tracks them from here on.
            EditorQueueDatabaseEditor function = new EditorQueueDatabaseEditor(blacklightPortNumber, signalFlows, maxPermittedVtlsReporter, highestRoutedBlacklightBridgeVtlReporter);
            tieLineCountProviders.Add(function, blacklightPortNumber, signalFlows);
        }
    }
}
