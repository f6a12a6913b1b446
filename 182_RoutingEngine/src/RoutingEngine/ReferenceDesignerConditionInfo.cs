/*
 * Adjusts the status of routes as hosts and domains change. ListBuilder updates route ownership
 * from a client's reachability. ClosePage and ToggleContext initialise or refresh local routes,
 * and OrderWindow deinitialises those within a domain. One shared instance serialises its updates
 * on syncRoot. Each batch of updates increments refreshId, which is used as the trace event ID so
 * the trace lines of one batch can be grouped.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Composition;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using static System.Diagnostics.TraceEventType;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ReferenceDesignerConditionInfo
    {
        private readonly PRIRORA.RoutingEngine.IRoutingContext context;
        /// <summary>
        /// Only changed while syncRoot is held, and used as the event ID for traces. A value is
        /// shared by all lines traced during one batch.
        /// </summary>
        private int refreshId;
        /// <summary>
        /// Taken once at construction, so "local" routes always means routes whose client was the
        /// local ID at that time.
        /// </summary>
        private readonly PRIRORA.SolraLor.HostID localId;
        private readonly DomainsManager domains;
        private readonly object syncRoot = new object();

        [ImportingConstructor]
        private ReferenceDesignerConditionInfo(PRIRORA.RoutingEngine.IRoutingContext routingContext)
        {
            context = routingContext;
            localId = context.NetManager.LocalID;
            domains = context.NetManager.Domains;
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("RoutingEngine.AutoAdjustment.RoutesRefresher", SourceLevels.Information);

        private string Describe(INetDecoratable item)
        {
            // Callers must pass a non-null item. The decorated string masks IP addresses for
            // tracing.
            PriroraAssert.Assert(item != null);
            return item.ToDecoratedString(context.NetManager, DecoratedStringFlags.MaskedIp);
        }

        /// <summary>
        /// Calls only take effect when DEBUG is defined. The message is built lazily, only when the
        /// switch allows the event type.
        /// </summary>
        [Conditional("DEBUG")]
        private void TraceDebug(Func<string> message, TraceEventType eventType = Verbose)
        {
            if (Tracer.Switch.ShouldTrace(eventType))
            {
                Tracer.TraceEvent(eventType, refreshId, message());
            }
        }

        private Host GetHost(HostID hostId)
        {
            // Returns null when the address does not resolve to a domain or the domain is not a
            // Host. Callers treat null as "nothing to do".
            return domains.GetDomain(new Address(hostId)) as Host;
        }

        private Domain GetDomain(Address address)
        {
            return domains.GetDomain(address);
        }

        private IEnumerable<PRIRORA.RoutingEngine.Route> GetLocalRoutesWithinDomain(Address address)
        {
            return GetRoutesOfClient(localId).WithinDomain(address, IoStyle.Any);
        }

        private PRIRORA.RoutingEngine.Route[] GetRoutesOfClient(HostID clientId)
        {
            return context.Routes.GetRoutesOfClient(clientId);
        }

        public void ListBuilder(HostID clientId)
        {
            Host host = GetHost(clientId);
            if (host == null)
            {
                return;
            }
            NetworkStatus status = host.NetStatus;
            // A reachable client owns its routes (By); any other status means NotBy. Only routes
            // whose status differs are changed. For example, if a client becomes unreachable with
            // 3 of its routes marked By, those 3 are set to NotBy and one trace line reports the
            // count.
            PRIRORA.RoutingEngine.Route.Ownership ownership = (status == NetworkStatus.Reachable) ? PRIRORA.RoutingEngine.Route.Ownership.By : PRIRORA.RoutingEngine.Route.Ownership.NotBy;
            // Routes are selected before the lock is taken, and only the ownership change happens
            // under the lock.
            PRIRORA.RoutingEngine.Route[] routes = GetRoutesOfClient(clientId).Where(route => route.OwnershipStatus != ownership).ToArray();
            int count = routes.Length;
            if (count == 0)
            {
                return;
            }
            lock (syncRoot)
            {
                refreshId++;
                Tracer.TraceEvent(Information, refreshId, string.Format("Updating ownership status of {0} routes to {1} because client \"{2}\" is {3}.", count, ownership, host.Name, status));
                foreach (PRIRORA.RoutingEngine.Route route in routes)
                {
                    route.OwnershipStatus = ownership;
                }
            }
        }

        public void ClosePage(Address address)
        {
            Domain domain = GetDomain(address);
            if (domain == null)
            {
                return;
            }
            bool isHost = address.IsHostID;
            NetworkStatus status = domain.NetStatus;
            // The first filter keeps routes that use the address. For a host address it also keeps
            // any uninitialised local route. The second keeps only routes whose activity disagrees
            // with the domain's status. A reachable domain keeps routes that are not Active, and
            // any other status keeps only Active ones. So for an unreachable host, uninitialised
            // routes are dropped again.
            PRIRORA.RoutingEngine.Route[] routes = GetRoutesOfClient(localId)
                .Where(route => (isHost && route.ActivityStatus == PRIRORA.RoutingEngine.Route.Activity.Uninitialised) || route.UsesAddress(address))
                .Where(route => status == NetworkStatus.Reachable
                    ? route.ActivityStatus != PRIRORA.RoutingEngine.Route.Activity.Active
                    : route.ActivityStatus == PRIRORA.RoutingEngine.Route.Activity.Active)
                .ToArray();
            if (routes.Length == 0)
            {
                return;
            }
            lock (syncRoot)
            {
                refreshId++;
                foreach (PRIRORA.RoutingEngine.Route route in routes)
                {
                    RefreshRoute(route);
                }
            }
        }

        private void RefreshRoute(PRIRORA.RoutingEngine.Route route)
        {
            PriroraAssert.Assert(route != null);
            PRIRORA.RoutingEngine.Route.Activity previous = route.ActivityStatus;
            // An uninitialised route is loaded instead of refreshed, and a trace is written only
            // if loading moved it out of Uninitialised.
            if (previous == PRIRORA.RoutingEngine.Route.Activity.Uninitialised)
            {
                context.LoadCondition(route);
                PRIRORA.RoutingEngine.Route.Activity current = route.ActivityStatus;
                if (current != PRIRORA.RoutingEngine.Route.Activity.Uninitialised)
                {
                    TraceActivityChange(route);
                }
                return;
            }
            // Routes in any activity state other than these three are left unchanged.
            if (previous == PRIRORA.RoutingEngine.Route.Activity.Active || previous == PRIRORA.RoutingEngine.Route.Activity.Inactive)
            {
                if (route.CloneGroupAndDisconnectNetwork(context) != previous)
                {
                    TraceActivityChange(route);
                }
            }
        }

        private void TraceActivityChange(PRIRORA.RoutingEngine.Route route)
        {
            PriroraAssert.Assert(route != null);
            if (Tracer.Switch.ShouldTrace(Information))
            {
                Tracer.TraceEvent(Information, refreshId, string.Format("Route {0} is now {1}.", Describe(route), route.ActivityStatus));
            }
        }

        internal void ToggleContext()
        {
            lock (syncRoot)
            {
                // Unlike ClosePage, the selection happens inside the lock, so the set cannot
                // change between choosing and loading. Only loads that return Ok are traced.
                PRIRORA.RoutingEngine.Route[] routes = GetRoutesOfClient(localId).Where(route => route.ActivityStatus == PRIRORA.RoutingEngine.Route.Activity.Uninitialised).ToArray();
                if (routes.Length == 0)
                {
                    return;
                }
                refreshId++;
                foreach (PRIRORA.RoutingEngine.Route route in routes)
                {
                    if (context.LoadCondition(route) == PRIRORA.RoutingEngine.Result.Ok)
                    {
                        Tracer.TraceEvent(Information, refreshId, string.Format("Initialised route [{0}].", Describe(route)));
                    }
                }
            }
        }

        internal void OrderWindow(Address address)
        {
            // Callers must pass a specific domain, since a fully masked address would select every
            // local route.
            PriroraAssert.Assert(address != PRIRORA.SolraLor.Address.FullyMasked);
            lock (syncRoot)
            {
                PRIRORA.RoutingEngine.Route[] routes = GetLocalRoutesWithinDomain(address).Where(route => route.ActivityStatus != PRIRORA.RoutingEngine.Route.Activity.Uninitialised).ToArray();
                if (routes.Length == 0)
                {
                    return;
                }
                refreshId++;
                foreach (PRIRORA.RoutingEngine.Route route in routes)
                {
                    // Traced as an attempt because the result of ChangeToolbarAndDisconnectNetwork
                    // is not checked.
                    Tracer.TraceEvent(Information, refreshId, string.Format("Attempting to deinitialise route [{0}].", Describe(route)));
                    route.ChangeToolbarAndDisconnectNetwork(context);
                }
            }
        }
    }
}
