/*
 * Keeps routes in step with host and domain status. OrderActivity sets the ownership of a client's
 * routes from its host's network status, while ClosePage, IncreaseConnection and DetachWindow
 * initialise, refresh or toggle the local host's routes. Each entry point selects routes and
 * returns early when none match. OrderActivity and ClosePage select outside m_lock and change
 * routes inside it, whereas IncreaseConnection and DetachWindow also select inside it. The lock
 * guards m_traceEventId, which is incremented once per batch so the trace lines of one batch share
 * an event id.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Handles changes to client registration by switching routes on or off for those
    /// clients when they become "active".
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class SymbolLoaderConditionSet
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("RoutingEngine.AutoAdjustment.RoutesRefresher", SourceLevels.Information);
        private readonly IRoutingContext m_context;

        private readonly object m_lock = new object();

        /// <summary>
        /// Event id shared by all trace lines of one batch; it is only incremented under m_lock.
        /// </summary>
        private int m_traceEventId;
        [ImportingConstructor]
        private SymbolLoaderConditionSet(IRoutingContext context)
        {
            m_context = context;
            m_localHostID = m_context.NetManager.LocalId;
            m_domains = m_context.NetManager.Domains;
        }

        /// <summary>
        /// Calls to this method are dropped from non-DEBUG builds, and the Func defers building the
        /// message until the switch allows the level.
        /// </summary>
        [Conditional("DEBUG")]
        private void TraceDebug(Func<string> message, TraceEventType eventType = TraceEventType.Verbose)
        {
            if (s_trace.Switch.ShouldTrace(eventType))
            {
                s_trace.TraceEvent(eventType, m_traceEventId, message.Invoke());
            }
        }

        private Host GetHost(HostID hostID)
        {
            // The as cast gives null when the domain is not a Host, and OrderActivity then does
            // nothing.
            return m_domains.GetDomain(new Address(hostID)) as Host;
        }

        private Domain GetDomain(Address address)
        {
            return m_domains.GetDomain(address);
        }

        private IEnumerable<Route> GetLocalRoutesWithinDomain(Address address)
        {
            return GetRoutesOfClient(m_localHostID).WithinDomain(address);
        }

        private Route[] GetRoutesOfClient(HostID hostID)
        {
            return m_context.Routes.GetRoutesOfClient(hostID);
        }

        public void OrderActivity(HostID hostID)
        {
            var host = GetHost(hostID);
            if (host == null)
                return;
            var networkStatus = host.NetStatus;

            // Any status other than Removed gives the routes to Maya; a Removed host hands them
            // back to Client.
            var takeOwnership = networkStatus != NetworkStatus.Removed;

            var filter = new OwnershipFilter { TargetOwnership = takeOwnership ? Route.Ownership.Maya : Route.Ownership.Client };

            // Only routes whose ownership differs from the target are selected, so a repeated
            // event with the same status yields an empty array and returns without tracing.
            var routesToReset = GetRoutesOfClient(hostID).Where(filter.NeedsUpdate).ToArray();

            var resetCount = routesToReset.Length;
            if (resetCount == 0)
                return;
            

            lock (m_lock)
            {
                ++m_traceEventId;

                s_trace.TraceEvent(
                    TraceEventType.Information, m_traceEventId,
                    "Updating ownership status of {0} routes to {1} because client \"{2}\" is {3}.",
                    resetCount, filter.TargetOwnership, host.Name, networkStatus);

                foreach (var route in routesToReset)
                {
                    route.OwnershipStatus = filter.TargetOwnership;
                }
            }
        }

        public void ClosePage(Address address)
        {
            // The filter is filled in two steps: the address first to find the domain, then the
            // host flag and status once the domain is known to exist.
            var filteredAddress = new AddressFilter { TargetAddress = address };

            var domain = GetDomain(filteredAddress.TargetAddress);
            if (domain == null)
                return;

            filteredAddress.IsHost = filteredAddress.TargetAddress.IsHostID;
            filteredAddress.DomainStatus = domain.NetStatus;

            // Example: for a host address with status Removed, an Uninitialised route is relevant
            // even if it does not use the address, and it needs a refresh because it is not
            // Active; with any other status only Active routes pass.
            var routesToReset = GetRoutesOfClient(m_localHostID).Where(filteredAddress.IsRelevant).Where(filteredAddress.NeedsRefresh).ToArray();
            if (routesToReset.Length == 0)
                return;

            lock (m_lock)
            {
                ++m_traceEventId;

                foreach (var route in routesToReset)
                {
                    RefreshRoute(route);
                }
            }
        }

        private void RefreshRoute(Route route)
        {
            PriroraAssert.Assert(route != null);

            // Active routes aren't automatically toggled off; they need to be toggled off
            // manually.

            var activity = route.ActivityStatus;
            // Only Uninitialised, Offline and Error routes are handled; any other activity, Active
            // included, falls through the switch unchanged.
            switch (activity)
            {
                case Route.Activity.Uninitialised:
                    m_context.AttachDialog(route);

                    // Traces only when AttachDialog actually moved the route out of Uninitialised.
                    if (route.ActivityStatus != Route.Activity.Uninitialised)
                    {
                        TraceActivityChange(route);
                    }

                    break;

                case Route.Activity.Offline:
                case Route.Activity.Error:
                    // The returned activity is compared with the old one, so only a real change is
                    // traced.
                    if (route.DisableComponentAndPublishAssistant(m_context) != activity)
                    {
                        TraceActivityChange(route);
                    }

                    break;
            }
        }

        private void TraceActivityChange(Route route)
        {
            PriroraAssert.Assert(route != null);

            // Checking the switch first means the interpolated string is built only when
            // Information tracing is on.
            if (s_trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                s_trace.TraceEvent(TraceEventType.Information, m_traceEventId, $"Route {route.ToDecoratedString()} is now {route.ActivityStatus}.");
            }
        }

        internal void IncreaseConnection()
        {
            lock (m_lock)
            {
                // Only routes that were never initialised are tried; when AttachDialog does not
                // return Ok, no trace line is written, but the batch id has already been used.
                var routesToInitialise = GetRoutesOfClient(m_localHostID).Where(route => route.ActivityStatus == Route.Activity.Uninitialised).ToArray();

                if (routesToInitialise.Length == 0)
                    return;

                ++m_traceEventId;

                foreach (var route in routesToInitialise)
                {
                    if (m_context.AttachDialog(route) == Result.Ok)
                    {
                        s_trace.TraceEvent(TraceEventType.Information, m_traceEventId, "Initialised route " + route.ToDecoratedString() + ".");
                    }
                }
            }
        }

        internal void DetachWindow(Address address)
        {
            // FullyMasked is rejected by assertion before any route lookup.
            PriroraAssert.Assert(address != Address.FullyMasked);

            lock (m_lock)
            {
                // Uninitialised routes are left out; each remaining local route within the domain
                // is logged and then toggled.
                var routesDependingOnDevice = GetLocalRoutesWithinDomain(address).Where(route => route.ActivityStatus != Route.Activity.Uninitialised).ToArray();

                if (routesDependingOnDevice.Length == 0)
                    return;

                ++m_traceEventId;

                foreach (var route in routesDependingOnDevice)
                {
                    s_trace.TraceEvent(TraceEventType.Information, m_traceEventId, "Attempting to deinitialise route " + route.ToDecoratedString() + ".");

                    route.ToggleDeviceAndPublishAssistant(m_context);
                }
            }
        }

        private readonly HostID m_localHostID;
        private readonly DomainsManager m_domains;

        private sealed class OwnershipFilter
        {
            public bool NeedsUpdate(Route route)
            {
                return route.OwnershipStatus != this.TargetOwnership;
            }

            public Route.Ownership TargetOwnership;
        }
        private sealed class AddressFilter
        {
            /// <summary>
            /// A host address also pulls in every Uninitialised route, not only the routes that use
            /// the address.
            /// </summary>
            public bool IsRelevant(Route route)
            {
                return (this.IsHost && route.ActivityStatus == Route.Activity.Uninitialised) || route.UsesAddress(TargetAddress);
            }

            public bool NeedsRefresh(Route route)
            {
                // Removed selects every route that is not Active; any other status selects only
                // Active routes.
                return DomainStatus == NetworkStatus.Removed
                        ? route.ActivityStatus != Route.Activity.Active
                        : route.ActivityStatus == Route.Activity.Active;

            }

            public bool IsHost;
            public Address TargetAddress;
            public NetworkStatus DomainStatus;
        }
    }
}
