/*
 * Brings route state back in line with the network state of a domain. One path sets the ownership
 * of all of a client's routes to Own when that client's domain is live and to Disowned otherwise.
 * The other path finds routes of the local host that depend on a changed address and re-evaluates
 * the activity of each one. Both paths return early when the domain is unknown or nothing needs
 * changing. Otherwise they take a lock, bump a shared trace counter and log under that number, so
 * the messages of one refresh share an event ID.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RouteStatusRefresher
    {
        #region Private & Internal

        [ImportingConstructor]
        private RouteStatusRefresher(TeltanexFactoryRegistryTree routeTransitionFactory)
        {
            this.routeTransitionFactory = routeTransitionFactory;
        }

        private static readonly SeverityTraceSource trace =
            DriveLayoutRegistryTree.urlList;
        private readonly TeltanexFactoryRegistryTree routeTransitionFactory;
        /// <summary>
        /// Event ID of the current refresh. It is incremented under syncRoot and read by the
        /// private helpers, which run only inside that lock.
        /// </summary>
        private int traceId;
        private readonly object syncRoot = new object();

        #endregion

        #region Instance

        public void RefreshOwnershipStatusOfRoutesOfClient(HostID clientId)
        {
            // The client ID is wrapped in an Address to look up its domain; an unknown client
            // leaves every route untouched.
            var domain = this.routeTransitionFactory.NavigateSolution.Domains.GetDomain(new Address(clientId));

            if (domain == null)
            {
                return;
            }

            // For example, a Live domain gives Own, and any other NetStatus gives Disowned.
            var status =
                domain.NetStatus == NetworkStatus.Live
                ? Route.Ownership.Own
                : Route.Ownership.Disowned;

            // Only routes not already at the target status are taken. They are copied to an array
            // so the count is known and the loop walks a fixed set. If none differ, nothing is
            // logged.
            var ownedRoutes = this.routeTransitionFactory.SortForm.CloneDiskAndTestStream(clientId)
                .Where(route => route.OwnershipStatus != status)
                .ToArray();

            if (ownedRoutes.Length == 0)
            {
                return;
            }

            lock (this.syncRoot)
            {
                this.traceId++;

                SeverityTraces.SystemEventTrace.TraceEvent(
                    TraceEventType.Information,
                    this.traceId,
                    "Updating ownership status of {0} routes to {1} because client \"{2}\" is {3}.",
                    ownedRoutes.Length,
                    status,
                    domain.Name,
                    domain.NetStatus);

                foreach (var route in ownedRoutes)
                {
                    // The decorated name is built only when verbose tracing is on for that source,
                    // so it is not produced when it would not be written.
                    if (SeverityTraces.SystemEventTrace.Switch.ShouldTrace(
                        TraceEventType.Verbose))
                    {
                        var name = route.ToDecoratedString(
                            this.routeTransitionFactory.NavigateSolution,
                            DecoratedStringFlags.StandardDecorators);

                        SeverityTraces.SystemEventTrace.TraceEvent(
                            TraceEventType.Verbose,
                            this.traceId,
                            "Updating ownership status of {0} to {1}.",
                            name,
                            status);
                    }

                    if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        var name = route.ToDecoratedString(
                            this.routeTransitionFactory.NavigateSolution,
                            DecoratedStringFlags.StandardDecorators);

                        trace.TraceEvent(
                            TraceEventType.Verbose,
                            this.traceId,
                            "RefreshOwnershipStatusOfRoutesOfClient: setting {0} status to {1}.",
                            name,
                            status);
                    }

                    // The status is set under the lock, one route at a time, after that route's
                    // trace lines.
                    route.OwnershipStatus = status;
                }
            }
        }

        public void RefreshRoutesDependentOnAddress(Address address)
        {
            var domainsManager = this.routeTransitionFactory.NavigateSolution.Domains;
            var domain = domainsManager.GetDomain(address);
            if (domain == null)
            {
                return;
            }

            // Only routes whose ClientID is this host's LocalID are considered below.
            var hostId = this.routeTransitionFactory.NavigateSolution.LocalID;
            var isInRemoteDomain = address.IsHostID;
            var domainStatus = domain.NetStatus;

            // A route qualifies when it belongs to the local host, and when it is either
            // uninitialised while the address is a host ID, or accepted by
            // CleanTemplateAndTestStream for this address, and when its activity disagrees with
            // the domain: not Active while the domain is live, or Active while it is not. For
            // example, an Active route under a live domain is skipped.
            var affectedRoutes = this.routeTransitionFactory.SortForm.LoadMethodAndTestStream
                .Where(route => route.ClientID == hostId)
                .Where(route =>
                    isInRemoteDomain && route.ActivityStatus == Route.Activity.Uninitialised ||
                    route.CleanTemplateAndTestStream(address))
                .Where(route =>
                    domainStatus == NetworkStatus.Live
                    ? route.ActivityStatus != Route.Activity.Active
                    : route.ActivityStatus == Route.Activity.Active)
                .ToArray();

            var numRoutes = affectedRoutes.Length;

            if (numRoutes == 0)
            {
                // When there is nothing to refresh, only a verbose trace with event ID 0 is
                // written, and the shared counter is left unchanged.
                if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    var domainName = domainsManager.Lookup(address);

                    trace.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "RefreshRoutesDependentOnAddress: no routes affected by change of {0} status to {1}.",
                        domainName,
                        domainStatus);
                }
                return;
            }

            lock (this.syncRoot)
            {
                // One new event ID covers the summary lines and every per-route message written by
                // RefreshRouteActivityStatus.
                this.traceId++;

                var domainName = domainsManager.Lookup(address);

                SeverityTraces.SystemEventTrace.TraceEvent(
                    TraceEventType.Verbose,
                    this.traceId,
                    "Refreshing activity status of {0} routes because {1} is {2}.",
                    numRoutes,
                    domainName,
                    domainStatus);

                trace.TraceEvent(
                    TraceEventType.Information,
                    this.traceId,
                    "RefreshRoutesDependentOnAddress: {0} routes potentially affected by {1} status being {2}.",
                    numRoutes,
                    domainName,
                    domainStatus);

                foreach (var route in affectedRoutes)
                {
                    this.RefreshRouteActivityStatus(route);
                }
            }
        }

        /// <summary>
        /// Re-evaluates one route according to its current activity. Any value other than Active,
        /// Suspended or Uninitialised falls through the switch and does nothing.
        /// </summary>
        private void RefreshRouteActivityStatus(Route route)
        {
            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                var name = route.ToDecoratedString(
                    this.routeTransitionFactory.NavigateSolution,
                    DecoratedStringFlags.StandardDecorators);

                trace.TraceEvent(
                    TraceEventType.Information,
                    this.traceId,
                    "RefreshRouteActivityStatus: refreshing {0}.",
                    name);
            }

            var formerStatus = route.ActivityStatus;

            switch (formerStatus)
            {
                case Route.Activity.Active:
                case Route.Activity.Suspended:
                {
                    // The factory re-checks the route and the activity after that check is
                    // returned; a change from the former value, such as Active to Suspended, is
                    // reported.
                    var currentStatus = route.IncreaseEditorAndTestStream(this.routeTransitionFactory);

                    if (currentStatus != formerStatus)
                    {
                        this.ReportActivityStatus(route);
                    }

                    break;
                }

                case Route.Activity.Uninitialised:
                {
                    // QuoteSymbol gets the factory and the route, and the route's activity is read
                    // again afterwards to see whether it left Uninitialised.
                    ControlLayoutRegistryTree.QuoteSymbol(this.routeTransitionFactory, route);

                    if (route.ActivityStatus == Route.Activity.Uninitialised)
                    {
                        if (SeverityTraces.SystemEventTrace.Switch.ShouldTrace(
                            TraceEventType.Verbose))
                        {
                            var name = route.ToDecoratedString(
                                this.routeTransitionFactory.NavigateSolution,
                                DecoratedStringFlags.StandardDecorators);

                            SeverityTraces.SystemEventTrace.TraceEvent(
                                TraceEventType.Verbose,
                                this.traceId,
                                "Route {0} is still uninitialised.",
                                name);
                        }
                    }
                    else
                    {
                        this.ReportActivityStatus(route);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Logs the route's current activity at Information level, and builds the decorated name
        /// only when that level is enabled.
        /// </summary>
        private void ReportActivityStatus(Route route)
        {
            if (SeverityTraces.SystemEventTrace.Switch.ShouldTrace(TraceEventType.Information))
            {
                var name = route.ToDecoratedString(
                    this.routeTransitionFactory.NavigateSolution,
                    DecoratedStringFlags.StandardDecorators);

                SeverityTraces.SystemEventTrace.TraceEvent(
                    TraceEventType.Information,
                    this.traceId,
                    "Route {0} is now {1}.",
                    name,
                    route.ActivityStatus);
            }
        }

        #endregion
    }
}
