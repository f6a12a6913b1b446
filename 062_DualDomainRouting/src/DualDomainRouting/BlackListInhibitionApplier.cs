/*
 * Blocks local dual-domain routes when the Dante bandwidth headroom for the route's direction is
 * used up, and reports the result on the status bar. The class expects HandlePrepare to clear
 * per-batch state first, then IsRouteInhibited for each route, then HandleInhibitedRoute for each
 * blocked one, and HandleCleanup last to sum up the batch. IsRouteInhibited records one flag for
 * each route that reaches the headroom decision. HandleCleanup reads those flags, together with
 * the last signal flow seen, to send no message, a message that some routes failed, or a message
 * that all of them failed.
 */
namespace DualDomainRouting
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using PRIRORA.DualDomainRouting;
    using PRIRORA.DualDomainRouting.RouteInhibition;
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine;
    using PRIRORA.StatusBarLib;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Route inhibitor which blocks routes when there is insufficient Dante headroom to route the route.
    /// </summary>
    [Export(typeof(IInhibitsRouting))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BlackListInhibitionApplier : IInhibitsRouting
    {
        private readonly AggregatedDualDomainRoutesReporter routesReporter;

        private readonly IReportsDualDomainResourcesUsage resourcesUsageReporter;

        /// <summary>
        /// One entry per route in the current batch that reached the routed-source or headroom
        /// check, true when that route was blocked. Routes rejected earlier are not recorded, so
        /// they never affect the cleanup summary.
        /// </summary>
        private readonly List<bool> inhibitions = new List<bool>();

        private readonly HostID localHostId;

        /// <summary>
        /// Holds the direction of the most recent recorded route only, and the cleanup message uses
        /// it for the whole batch.
        /// </summary>
        private SignalFlows signalFlow;


        /// <summary>
        /// Initializes a new instance of the <c>BlackListInhibitionApplier</c> class.
        /// </summary>
        /// <param name="routeReporter">The <see cref="AggregatedDualDomainRoutesReporter"/>.</param>
        /// <param name="resourceReporter">
        /// The <see cref="AggregatedProjectedResourcesUsageReporter"/>.
        /// </param>
        [ImportingConstructor]
        private BlackListInhibitionApplier(
            AggregatedDualDomainRoutesReporter routeReporter,
            AggregatedProjectedResourcesUsageReporter resourceReporter)
        {
            this.routesReporter = routeReporter;
            resourcesUsageReporter = resourceReporter;

            // Resolved once at construction, so every later check compares routes against the host
            // known at that time.
            localHostId = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID;
        }

        public void HandlePrepare()
        {
            // Without this clear, flags from an earlier batch would carry into the next cleanup
            // summary.
            inhibitions.Clear();
        }


        public bool IsRouteInhibited(
            Route route)
        {
            // Routes requested by other hosts, and routes that are not dual-domain for this host,
            // pass through without being recorded.
            if (!route.ClientID.Equals(localHostId))
            {
                return false;
            }

            if (route.IsDualDomain(localHostId) == false)
            {
                return false;
            }

            ResourcesUsage resourcesUsage = resourcesUsageReporter.Usage;
            SignalFlows signalFlowWithRespectToHost = route.GetSignalFlowWithRespectToHost(localHostId);
            if (signalFlowWithRespectToHost == SignalFlows.None) 
            {
                return false;
            }

            signalFlow = signalFlowWithRespectToHost;

            // If the source is already routed, keep the route
            if (routesReporter.SourceIsAlreadyRouted(route.Source.Address))
            {
                inhibitions.Add(false);
                return false;
            }

            // The usage snapshot read above is indexed by this route's Dante direction, so input
            // and output headroom are judged separately. Only a headroom of exactly zero blocks
            // the route.
            var bandwidthUsage = resourcesUsage.BandwidthUsageByDanteDirection[signalFlowWithRespectToHost];

            // If we are out of headroom, block the route.
            bool isInhibited = bandwidthUsage.Headroom == 0;
            inhibitions.Add(isInhibited);

            return isInhibited;
        }

        public void HandleInhibitedRoute(
            Route route)
        {
            // Throw a pop-up message
            string sourceString = StatusBarFormatter.Format(
                route.Source.Address.ToDecoratedString(),
                GetFormatFlags());

            string destinationString = StatusBarFormatter.Format(
                route.Destination.Address.ToDecoratedString(),
                GetFormatFlags());

            StatusBar.SendMessage(
                new WarningMsgEventArgs(
                    "Route not made: " + sourceString + " to " + destinationString + ".",
                    MsgAssignerArgs.StatusMessageDuration.Long));
        }

        public void HandleCleanup()
        {
            // Example: flags [false, true, true] pass both early returns and produce the 'Some
            // routes' message, [true, true] produces the 'No routes' message, and [false, false]
            // sends nothing.
            if (inhibitions.Any() == false)
            {
                return;
            }

            // Inhibited no routes? Nothing to report.
            if (inhibitions.All(_ => !_)) return;

            // Inhibited all routes? No routes made..
            if (inhibitions.All(_ => _))
            {
                StatusBar.SendMessage(
                    new WarningMsgEventArgs(
                        "No routes have been made: Insufficient Dante dual-domain " +
                        signalFlow.DirectionAsString() + ".",
                        MsgAssignerArgs.StatusMessageDuration.Permanent));

                return;
            }

            StatusBar.SendMessage(
                new WarningMsgEventArgs(
                    "Some routes have not been made: Insufficient Dante dual-domain " +
                    signalFlow.DirectionAsString() + ".",
                    MsgAssignerArgs.StatusMessageDuration.Permanent));
        }

        private static StatusBarFormatFlags GetFormatFlags()
        {
            return StatusBarFormatFlags.SpaceSeparated |
                   StatusBarFormatFlags.AbbreviateCompensated |
                   StatusBarFormatFlags.RemoveMonoLabel;
        }
    }
}
