/*
 * A shared, exported service that drops every route the aggregated dual-domain reporter currently
 * lists. It raises DroppingRoutes with the routes and a cause description before any route is
 * dropped. It then drops the routes one at a time and traces the start and finish of the batch.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.DualDomainRouting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class DualDomainRoutesDropper
    {
        private readonly RoutingServer routingServer;
        private readonly IReportsDualDomainRoutes routesReporter;

        [ImportingConstructor]
        private DualDomainRoutesDropper(RoutingServer routingServer, AggregatedDualDomainRoutesReporter routesReporter)
        {
            this.routingServer = routingServer;
            this.routesReporter = routesReporter;
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("DualDomainRoutesDropper", SourceLevels.All);

        public event EventHandler<DroppedRoutesEventArgs> DroppingRoutes;

        /// <summary>
        /// The caller parameter is filled by the compiler with the calling member's name and
        /// appears in both trace messages.
        /// </summary>
        public void DropAllDualDomainRoutes(string displayFriendlyCauseDescription, [CallerMemberName] string caller = null)
        {
            var routes = this.routesReporter.Routes;
            // A null or empty route list returns before the event is raised, so subscribers are
            // only notified when there is something to drop.
            if (routes == null || routes.Count == 0)
                return;

            this.OnDroppingRoutes(new DroppedRoutesEventArgs(routes, displayFriendlyCauseDescription));
            var friendlyRouteCountAndCaller = string.Format("{0} dual-domain routes ({1}).", routes.Count, caller);

            DualDomainRoutesDropper.Tracer.TraceEvent(TraceEventType.Start, 0, "Starting to drop " + friendlyRouteCountAndCaller);
            foreach (var route in routes)
                this.routingServer.DropRoutes(new[] { route }, "DropAllDualDomainRoutes");

            DualDomainRoutesDropper.Tracer.TraceEvent(TraceEventType.Stop, 0, "Finished dropping " + friendlyRouteCountAndCaller);
        }

        private void OnDroppingRoutes(DroppedRoutesEventArgs eventArgs)
        {
            // Copying the delegate to a local keeps the null check and the invocation on the same
            // subscriber list, even if another thread unsubscribes in between.
            var droppingRoutes = this.DroppingRoutes;
            if (droppingRoutes != null)
                droppingRoutes(this, eventArgs);
        }
    }
}
