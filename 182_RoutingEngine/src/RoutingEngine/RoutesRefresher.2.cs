/*
 * Keeps routes in step with network state. It is one shared MEF part that several handlers can
 * call. When a remote client host changes state, its routes switch between local and remote
 * ownership. When a local address changes, local-client routes whose activity disagrees with the
 * domain's status are made or reinitialised. At startup, uninitialised local routes are made. When
 * an address goes away, started routes within its domain are deinitialised. Each batch bumps
 * `traceEventId` under `routeUpdateLock`, so all trace lines from one batch share one event id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RoutesRefresher
    {
        private static readonly SeverityTraceSource tracer = new SeverityTraceSource("RoutingEngine.AutoAdjustment.RoutesRefresher", SourceLevels.Information);
        private readonly IRoutingContext _context;
        private readonly HostID localHostId;
        private readonly DomainsManager domains;
        private readonly object routeUpdateLock = new object();
        /// <summary>
        /// Shared batch counter; it is only incremented inside `routeUpdateLock`, and the trace
        /// calls of that batch reuse the value.
        /// </summary>
        private int traceEventId;

        [ImportingConstructor]
        private RoutesRefresher(IRoutingContext context)
        {
            _context = context;
            localHostId = _context.NetManager.LocalId;
            domains = _context.NetManager.Domains;
        }

        /// <summary>
        /// The `Conditional` attribute removes calls in non-DEBUG builds, and the `Func` delays
        /// building the string until the level check passes.
        /// </summary>
        [Conditional("DEBUG")]
        private void TraceIfVerbose(Func<string> message, TraceEventType type = TraceEventType.Verbose)
        {
            if (tracer.Switch.ShouldTrace(type))
                tracer.TraceEvent(type, traceEventId, message());
        }

        private Host getHostFromHostID(HostID hostId)
        {
            // The `as` cast yields null when the domain found for the host's address is not a
            // `Host`, and the callers then stop.
            return domains.GetDomain(new Address(hostId)) as Host;
        }

        private Domain getDomainFromAddress(Address address)
        {
            return domains.GetDomain(address);
        }

        private IEnumerable<Route> getRoutesFromAddress(Address address)
        {
            // Takes routes whose client is the local host and keeps those within the address's
            // domain in either direction (`IoStyle.BOTH`).
            return GetRoutesFromHostID(localHostId).WithinDomain(address, IoStyle.BOTH);
        }

        private Route[] GetRoutesFromHostID(HostID hostId)
        {
            return _context.Routes.GetRoutesOfClient(hostId);
        }

        public void RefreshRoutesForRemoteHost(HostID remoteHostId)
        {
            var host = getHostFromHostID(remoteHostId);
            if (host == null)
                return;

            // An UP host gets `Local` ownership and any other status gets `Remote`. Only routes
            // that differ are passed on, so a repeated call with an unchanged status changes
            // nothing.
            var newOwnershipStatus = host.NetStatus == NetworkStatus.UP ? Route.Ownership.Local : Route.Ownership.Remote;
            var routesUpdated = GetRoutesFromHostID(remoteHostId)
                .Where(route => route.OwnershipStatus != newOwnershipStatus)
                .ToArray();
            AssignRouteOwnerships(routesUpdated, host, newOwnershipStatus);
        }

        private void AssignRouteOwnerships(Route[] routesUpdated, Host host, Route.Ownership newOwnershipStatus)
        {
            var count = routesUpdated.Length;
            // An empty batch returns before the id is bumped, so no event id is spent and no trace
            // is written.
            if (count == 0)
                return;

            lock (routeUpdateLock)
            {
                traceEventId++;
                tracer.TraceEvent(TraceEventType.Information, traceEventId, string.Format("Updating ownership status of {0} routes to {1} because client \"{2}\" is {3}.", count, newOwnershipStatus, host.Name, host.NetStatus));
                foreach (var route in routesUpdated)
                    route.OwnershipStatus = newOwnershipStatus;
            }
        }

        public void RefreshRoutesForLocalAddress(Address address)
        {
            var domain = getDomainFromAddress(address);
            if (domain == null)
                return;

            var isHostId = address.IsHostID;
            var netStatus = domain.NetStatus;
            var routesUpdated = GetRoutesFromHostID(localHostId)
                .Where(route => isHostId && route.ActivityStatus == Route.Activity.Uninitialised || route.UsesAddress(address))
                .Where(route => netStatus != NetworkStatus.UP
                    ? route.ActivityStatus == Route.Activity.Active
                    : route.ActivityStatus != Route.Activity.Active)
                .ToArray();
            if (routesUpdated.Length == 0)
                return;

            lock (routeUpdateLock)
            {
                traceEventId++;
                foreach (var route in routesUpdated)
                    routesOfLocalAddressAccessor(route);
            }
        }

        /// <summary>
        /// Uninitialised routes are made, and traced only if `MakeRoute` moved them out of
        /// Uninitialised. Active or Down routes are reinitialised, and traced only when the
        /// returned status differs from the one held before. Any other status is left untouched.
        /// </summary>
        private void routesOfLocalAddressAccessor(Route route)
        {
            // Route must be handled differently depending on its current activity status.
            PriroraAssert.Assert(route != null);
            var activityStatus = route.ActivityStatus;
            if (activityStatus == Route.Activity.Uninitialised)
            {
                _context.MakeRoute(route);
                if (route.ActivityStatus != Route.Activity.Uninitialised)
                    TraceActivityMessage(route);
            }
            else if ((activityStatus == Route.Activity.Active || activityStatus == Route.Activity.Down)
                && route.Reinitialise(_context) != activityStatus)
            {
                TraceActivityMessage(route);
            }
        }

        private void TraceActivityMessage(Route route)
        {
            PriroraAssert.Assert(route != null);
            // The check skips formatting `ToDecoratedString` when Information tracing is off.
            if (tracer.Switch.ShouldTrace(TraceEventType.Information))
                tracer.TraceEvent(TraceEventType.Information, traceEventId, string.Format("Route {0} is now {1}.", route.ToDecoratedString(), route.ActivityStatus));
        }

        internal void InitialiseRoutes()
        {
            // Both the query and the making run under the lock, so the batch cannot interleave
            // with other refresher batches.
            lock (routeUpdateLock)
            {
                var initialisableRoutes = GetRoutesFromHostID(localHostId)
                    .Where(route => route.ActivityStatus == Route.Activity.Uninitialised)
                    .ToArray();
                if (initialisableRoutes.Length == 0)
                    return;

                traceEventId++;
                foreach (var initialisableRoute in initialisableRoutes)
                    initialiseRoute(initialisableRoute);
            }
        }

        private void initialiseRoute(Route route)
        {
            // Only a successful make is traced; other results are silent.
            if (_context.MakeRoute(route) == Result.Ok)
                tracer.TraceEvent(TraceEventType.Information, traceEventId, string.Format("Initialised route {0}.", route.ToDecoratedString()));
        }

        internal void UnmakeRoutesVisitingAddress(Address address)
        {
            // Precondition: the address must not be `Address.FullyMasked`.
            PriroraAssert.Assert(address != Address.FullyMasked);
            lock (routeUpdateLock)
            {
                // Routes still Uninitialised are skipped. Each remaining route is traced before
                // `Deinitialise` runs, so the trace line appears even if that call fails.
                var routesAlignedWithAddress = getRoutesFromAddress(address)
                    .Where(route => route.ActivityStatus != Route.Activity.Uninitialised)
                    .ToArray();
                if (routesAlignedWithAddress.Length == 0)
                    return;

                traceEventId++;
                foreach (var route in routesAlignedWithAddress)
                {
                    tracer.TraceEvent(TraceEventType.Information, traceEventId, string.Format("Attempting to deinitialise route {0}.", route.ToDecoratedString()));
                    route.Deinitialise(_context);
                }
            }
        }
    }
}
