/*
 * Builds, once at construction, a lookup of tie line count providers keyed by Blacklight port and
 * signal flow, and serves them through GetTieLineCountProvider. For each port and for both inbound
 * and outbound flows, AddTieLineCountProvider fetches a max-permitted VTL reporter and a
 * highest-routed VTL number reporter and wraps the pair in a PathDesignerMethodTree. Nothing is
 * added after the constructor, so a reporter that is unavailable then is never picked up later.
 */
namespace LiveAudioServer
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    using PRIRORA.Blacklight.Bridge;

    using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;

    using PRIRORA.DanteBulkIO.Reporting;

    using PRIRORA.SolraLor;

    using PRIRORA.NetworkTypes;

    using PRIRORA.RoutingEngine.IO;

    using PRIRORA.Severity;

    /// <summary>
    ///     Provides virtual tie line counts per blacklight port and signal flow
    /// </summary>
    [Export(typeof(IProvidesBlacklightBridgeVirtualTieLineCountManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RegistryServiceMethodTree : IProvidesBlacklightBridgeVirtualTieLineCountManager
    {
        #region Static Fields/Precalculated Data

        /// <summary>
        /// No source level is passed here, unlike the Warning level given to the logger in
        /// FormSerializerMethodTree.
        /// </summary>
        private static readonly SeverityTraceSource Logger =
            new SeverityTraceSource("LiveAudioServer.RegistryServiceMethodTree");

        #endregion

        #region Precalculated Data

        private readonly BlacklightBridgeMaxPermittedVtlsReporterManager maxPermittedVtlManager;

        private readonly HighestRoutedBlacklightBridgeVtlNumberReporterManager
            highestRoutedVtlManager;

        /// <summary>
        /// Filled only in the constructor and read only by GetTieLineCountProvider.
        /// </summary>
        private readonly LookupByIndexAndSignalFlows<PathDesignerMethodTree>
            tieLineCountProviders;

        #endregion

        #region Interface

        [ImportingConstructor]
        public RegistryServiceMethodTree(
            BlacklightBridgeMaxPermittedVtlsReporterManager maxPermittedVtlManager,
            HighestRoutedBlacklightBridgeVtlNumberReporterManager
                highestRoutedVtlManager)
        {
            this.maxPermittedVtlManager
                = maxPermittedVtlManager;

            this.highestRoutedVtlManager
                = highestRoutedVtlManager;

            // Create once for all blacklight ports and signal flows
            this.tieLineCountProviders
                = new LookupByIndexAndSignalFlows<PathDesignerMethodTree>();
            // Each port gets one attempt per flow, and a missing reporter leaves out only that one
            // pair.
            foreach (int blacklightPort
                in AssignerRegularityHelper.AllRegulars(AssignerRegularity.BlacklightPort))
            {
                this.AddTieLineCountProvider(blacklightPort, SignalFlows.Inbound);
                this.AddTieLineCountProvider(blacklightPort, SignalFlows.Outbound);
            }
        }

        public IProvidesBlacklightBridgeVirtualTieLineCount GetTieLineCountProvider(
            int portNumber,
            SignalFlows signalFlows)
        {
            // Port numbers are the BlacklightPort regulars used at construction; a pair left out
            // because a reporter was missing has no entry here.
            return this.tieLineCountProviders.TryGetItem(
                portNumber,
                signalFlows);
        }

        #endregion

        #region Methods

        private void AddTieLineCountProvider(
            int blacklightPort,
            SignalFlows signalFlows)
        {
            BlacklightBridgeMaxPermittedVtlsReporter maxPermittedVtlsReporter =
                this.maxPermittedVtlManager.GetReporter(
                    blacklightPort,
                    signalFlows);
            // A missing reporter of either kind is logged as an error and the pair is skipped, so
            // construction carries on with the remaining pairs.
            if (maxPermittedVtlsReporter == null)
            {
                Logger.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format(
                        "Unable to get BlacklightBridgeMaxPermittedVtlsReporter for blacklight port {0}, SignalFlows {1}",
                        blacklightPort,
                        signalFlows));
                return;
            }

            HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedVtlReporter =
                this.highestRoutedVtlManager.GetReporter(
                    blacklightPort,
                    signalFlows);
            // Checked only after the max-permitted reporter was found, so at most one error is
            // logged per pair.
            if (highestRoutedVtlReporter == null)
            {
                Logger.TraceEvent(
                    TraceEventType.Error,
                    0,
                    string.Format(
                        "Unable to get HighestRoutedBlacklightBridgeVtlNumberReporter for blacklight port {0}, SignalFlows {1}",
                        blacklightPort,
                        signalFlows));
                return;
            }

            // Both reporters are handed to the provider, which is stored under the same port and
            // flow it was built for.
            this.tieLineCountProviders.Add(
                new PathDesignerMethodTree(
                    blacklightPort,
                    signalFlows,
                    maxPermittedVtlsReporter,
                    highestRoutedVtlReporter),
                blacklightPort,
                signalFlows);
        }

        #endregion
    }
}
