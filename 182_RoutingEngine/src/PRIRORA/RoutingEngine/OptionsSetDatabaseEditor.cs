/*
 * Keeps route ownership and activity in step with the network status of hosts and domains.
 * DisconnectToolbox sets the ownership of a client's routes from its host's status.
 * UncheckConnection refreshes local routes tied to an address, GenerateStore initialises local
 * routes that are still uninitialised, and SaveTreeNode deinitialises local routes inside a
 * domain. Each batch that changes routes takes syncRoot and increments eventId, so the trace lines
 * of one batch share an ID and batches never overlap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Domains.Slots;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Responsible for auto making and unmaking routes.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class OptionsSetDatabaseEditor
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("RoutingEngine.AutoAdjustment.RoutesRefresher", SourceLevels.Information);

        private readonly IRoutingContext context;
        /// <summary>
        /// Batch counter used as the trace event ID; it is only incremented while syncRoot is held.
        /// </summary>
        private int eventId;
        private readonly HostID localId;
        private readonly DomainsManager domains;
        private readonly object syncRoot = new object();

        [ImportingConstructor]
        private OptionsSetDatabaseEditor(IRoutingContext context)
        {
            this.context = context;
            localId = this.context.NetManager.LocalId;
            domains = this.context.NetManager.Domains;
        }

        /// <summary>
        /// Calls are compiled out unless DEBUG is defined. The message delegate runs only when the
        /// switch would emit the event, so the text is not built otherwise.
        /// </summary>
        [Conditional("DEBUG")]
        private void TraceDebug(Func<string> message, TraceEventType eventType = TraceEventType.Verbose)
        {
            if (trace.Switch.ShouldTrace(eventType))
            {
                trace.TraceEvent(eventType, eventId, message());
            }
        }

        /// <summary>
        /// Returns null both when the lookup finds nothing and when it finds a domain that is not a
        /// Host.
        /// </summary>
        private Host GetHost(HostID hostId)
        {
            return domains.GetDomain(new Address(hostId)) as Host;
        }

        private Domain GetDomain(Address address)
        {
            return domains.GetDomain(address);
        }

        private IEnumerable<Route> GetLocalRoutesWithinDomain(Address address)
        {
            return GetRoutesOfClient(localId).WithinDomain(address);
        }

        private Route[] GetRoutesOfClient(HostID client)
        {
            return context.Routes.GetRoutesOfClient(client);
        }

        public void DisconnectToolbox(HostID client)
        {
            Host host = GetHost(client);

            if (host == null)
            {
                return;
            }

            NetworkStatus status = host.NetStatus;

            // An Active host gets Host ownership and any other status gets Missing. Routes already
            // at that ownership are filtered out next, so repeating the call with an unchanged
            // status finds none and returns without tracing.
            Route.Ownership ownership = status == NetworkStatus.Active ? Route.Ownership.Host : Route.Ownership.Missing;

            Route[] allocated =
                GetRoutesOfClient(client).Where(a => a.OwnershipStatus != ownership).ToArray();

            int routeCount = allocated.Length;

            if (routeCount == 0)
            {
                return;
            }

            // Routes are chosen before the lock is taken; only the trace line and the ownership
            // writes happen under it.
            lock (syncRoot)
            {
                eventId++;

                trace.TraceEvent(TraceEventType.Information, eventId,
                                 string.Format(
                                     "Updating ownership status of {0} routes to {1} because client \"{2}\" is {3}.",
                                     routeCount, ownership, host.Name, status));

                foreach (Route route in allocated)
                {
                    route.OwnershipStatus = ownership;
                }
            }
        }

        public void UncheckConnection(Address address)
        {
            // True when the address names a single host. In that case, local routes that are still
            // Uninitialised also become candidates, whatever address they use.
            bool inclusive = address.IsHostID;

            Domain domain = GetDomain(address);

            if (domain == null)
            {
                return;
            }

            NetworkStatus status = domain.NetStatus;

            // The first filter groups as (inclusive && Uninitialised) || UsesAddress. The second
            // keeps only routes whose activity disagrees with the domain: Active routes when the
            // domain is not Active, and non-Active routes when it is. Example: when a host becomes
            // Active, its Inactive routes and any Uninitialised local route are refreshed; when
            // the same host goes down, only its Active routes are.
            Route[] routes =
                GetRoutesOfClient(localId)
                    .Where(a => inclusive && a.ActivityStatus == Route.Activity.Uninitialised || a.UsesAddress(address))
                    .Where(a => status != NetworkStatus.Active
                                    ? a.ActivityStatus == Route.Activity.Active
                                    : a.ActivityStatus != Route.Activity.Active)
                    .ToArray();

            if (routes.Length == 0)
            {
                return;
            }

            lock (syncRoot)
            {
                eventId++;

                foreach (Route route in routes)
                {
                    RefreshRoute(route);
                }
            }
        }

        private void RefreshRoute(Route route)
        {
            PriroraAssert.Assert(route != null);

            Route.Activity previous = route.ActivityStatus;

            // Uninitialised routes get an initialisation attempt, while Active and Inactive ones
            // are re-evaluated and the returned status is compared with the old one. Any other
            // status is left alone. A trace line is written only when the status actually changed.
            switch (previous)
            {
                case Route.Activity.Uninitialised:
                    context.InsertXmlFile(route);

                    if (route.ActivityStatus != Route.Activity.Uninitialised)
                    {
                        TraceStatusChange(route);
                    }

                    break;

                case Route.Activity.Active:
                case Route.Activity.Inactive:
                    if (route.DisableWindowAndExtractControl(context) != previous)
                    {
                        TraceStatusChange(route);
                    }

                    break;
            }
        }

        private void TraceStatusChange(Route route)
        {
            PriroraAssert.Assert(route != null);

            // Checked first so the decorated route string is built only when the line will be
            // written.
            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                trace.TraceEvent(TraceEventType.Information, eventId,
                                 string.Format("Route {0} is now {1}.", route.ToDecoratedString(),
                                               route.ActivityStatus));
            }
        }

        internal void GenerateStore()
        {
            // Here the routes are selected inside the lock, not before it as in DisconnectToolbox
            // and UncheckConnection.
            lock (syncRoot)
            {
                Route[] allocated =
                    GetRoutesOfClient(localId).Where(a => a.ActivityStatus == Route.Activity.Uninitialised).
                        ToArray();

                if (allocated.Length == 0)
                {
                    return;
                }

                eventId++;

                foreach (Route route in allocated)
                {
                    // Only routes whose initialisation returns Result.Ok are traced; other results
                    // pass without a message.
                    if (context.InsertXmlFile(route) == Result.Ok)
                    {
                        trace.TraceEvent(TraceEventType.Information, eventId, "Initialised route " + route.ToDecoratedString() + ".");
                    }
                }
            }
        }

        internal void SaveTreeNode(Address address)
        {
            // A fully masked address is rejected, so callers must name a specific domain.
            PriroraAssert.Assert(address != Address.FullyMasked);

            lock (syncRoot)
            {
                Route[] allocated =
                    GetLocalRoutesWithinDomain(address).Where(a => a.ActivityStatus != Route.Activity.Uninitialised).ToArray();

                if (allocated.Length == 0)
                {
                    return;
                }

                eventId++;

                foreach (Route route in allocated)
                {
                    trace.TraceEvent(TraceEventType.Information, eventId,
                                     "Attempting to deinitialise route " + route.ToDecoratedString() +
                                     ".");

                    route.CloseQueueAndExtractControl(context);
                }
            }
        }
    }
}
