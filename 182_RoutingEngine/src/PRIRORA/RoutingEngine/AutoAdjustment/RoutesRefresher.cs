/*
 * Keeps routes in step with changes elsewhere in the network. The constructor subscribes to
 * streaming-node registration, domain network-status, domain deregistration and permission events,
 * and Dispose unsubscribes them. Each handler looks up the affected routes in RouteDatabase, then
 * drops or reconnects them, updates their ownership, or refreshes their activity. The public
 * refresh and initialise methods change routes under syncRoot and increment eventCounter, so trace
 * lines from one batch share an event id. Requests to initialise local routes go to a
 * NoArgumentsBatcher, whose action is InitialiseUninitialisedLocalRoutes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.AutoAdjustment {
    public sealed class RoutesRefresher: IDisposable {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RoutesRefresher", SourceLevels.Information);
        /// <summary>
        /// Incremented once per batch under syncRoot and passed as the trace event id.
        /// RefreshActivity and TryInitialiseLocalRoutes reuse the current value without
        /// incrementing it.
        /// </summary>
        private int eventCounter;
        /// <summary>
        /// Serialises the route-changing batches of the public methods and the batcher action. The
        /// handlers that drop or reconnect routes do not take it.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly NoArgumentsBatcher initialiseBatcher;

        internal RoutesRefresher() {
            // TryInitialiseLocalRoutes only requests work from this batcher. The pass over local
            // routes happens in InitialiseUninitialisedLocalRoutes when the batcher calls it.
            initialiseBatcher = new NoArgumentsBatcher("InitialiseLocalRoutes", traceSource, InitialiseUninitialisedLocalRoutes, 1000);

            // Each subscription here has a matching unsubscription in Dispose. Adding one without
            // the other leaves the event sources holding a reference to this object.
            Router.Instance.RouteStreamer.RegisteredStreamingNode += OnStreamingNodeRegistered;
            Router.Instance.RouteStreamer.DeregisteringStreamingNode += OnStreamingNodeDeregistering;
            NetManager.Instance.Domains.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
            NetManager.Instance.Domains.DomainToBeDeregistered += OnDomainToBeDeregistered;
            NetManager.Instance.Permissions.PermissionAdjusted += OnPermissionChanged;
            // Adjustment and pending deregistration of a permission are handled the same way:
            // every route governed by that permission is reconnected.
            NetManager.Instance.Permissions.PermissionToBeDeregistered += OnPermissionChanged;
        }

        private void OnStreamingNodeRegistered(object sender, RegistrationEventArgs<HostID> e) {
            HostID hostId = e.Item;
            Address address = new Address(hostId);
            // Local routes that use the new node's address are refreshed, with the address serving
            // as both the filter and the reason text.
            RefreshRoutesDependentOnAddress(address, $"registered streaming node [{address.ToDecoratedString()}]");
        }

        private void OnStreamingNodeDeregistering(object sender, RegistrationEventArgs<HostID> e) {
            HostID hostId = e.Item;
            Route[] routes = RouteDatabase.Instance.GetRoutesVisitingNode(hostId);
            // With no routes passing through the node there is nothing to drop and no trace
            // output.
            if (routes.Length == 0) {
                return;
            }

            string nodeAddress = hostId.ToDecoratedString(DecoratedStringFlags.OnlyPrintAddresses);
            traceSource.TraceInformation($"Starting to drop {routes.Length} routes due to streaming node at {nodeAddress} being unregistered.");
            Router.Instance.RoutingServer.DropRoutes(routes, "StreamManager_DeregisteringStreamingNode");
            traceSource.TraceInformation($"Finished dropping routes due to streaming node at {nodeAddress} being unregistered.");
        }

        private void OnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e) {
            Address address = e.Id;
            // The reason text is built in two parts, such as "domain [...] network status changed
            // to Online". The status part is left out when the domain lookup returns null.
            var reasonBuilder = new StringBuilder().AppendFormat("domain [{0}]", address.ToDecoratedString());
            Domain domain = NetManager.Instance.Domains.GetDomain(address);
            if (domain != null) {
                reasonBuilder.AppendFormat(" network status changed to {0}", domain.NetStatus);
            }

            string reason = reasonBuilder.ToString();
            // Ownership is tracked per client host. It is refreshed only when the address names a
            // host, and before the activity refresh.
            if (address.IsHostID) {
                RefreshOwnershipStatusOfRoutesOfClient(address.HostID, reason);
            }

            RefreshRoutesDependentOnAddress(address, reason);
        }

        private void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> e) {
            Address address = e.Item;
            Address redirectedAddress = NetManager.Instance.Domains.Redirector.GetRedirectedDomain(address).Address;
            // A domain that redirects elsewhere is skipped. Routes are dropped and the host
            // deregistered only when the domain resolves to itself.
            if (redirectedAddress != address) {
                return;
            }

            Router.Instance.RoutingServer.DropAllRoutesWithinDomain(redirectedAddress, "Domains_DomainToBeDeregistered");
            if (address.IsHostID) {
                // Once its routes are dropped, a host domain also loses its streaming-node and
                // routing-client registrations.
                DeregisterHost(address.HostID);
            }
        }

        private void DeregisterHost(HostID hostId) {
            // Each deregistration returns whether something was removed, and only then is a trace
            // written, so a call with nothing registered is silent.
            if (Router.Instance.RouteStreamer.DeregisterStreamingNode(hostId)) {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "Deregistered streaming node for {0}", hostId);
            }

            if (RoutingClientRegistry.Deregister(hostId)) {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "Deregistered routing client for {0}", hostId);
            }
        }

        private void OnPermissionChanged(object sender, RegistrationEventArgs<Permission> e) {
            foreach (Route route in RouteDatabase.Instance.GetRoutesGovernedByPermission(e.Item)) {
                Router.Instance.RoutingServer.ReconnectRoute(route);
            }
        }

        public void RefreshOwnershipStatusOfRoutesOfClient(HostID clientId, string reason) {
            // Nothing is done when the client has no domain entry or its domain is not a Host.
            if (!(NetManager.Instance.Domains.GetDomain(new Address(clientId)) is Host host)) {
                return;
            }

            // Online host means Owned, any other status Orphaned; routes already in that state
            // are left alone.
            Route.Ownership ownership = host.NetStatus == NetworkStatus.Online ? Route.Ownership.Owned : Route.Ownership.Orphaned;
            // Only routes whose ownership differs are kept, so a repeated call with the same host
            // status changes nothing and writes no trace.
            Route[] routes = RouteDatabase.Instance.GetRoutesOfClient(clientId).Where(route => route.OwnershipStatus != ownership).ToArray();
            int count = routes.Length;
            if (count == 0) {
                return;
            }

            lock (syncRoot) {
                ++eventCounter;
                traceSource.TraceEvent(TraceEventType.Verbose, eventCounter, $"Updating ownership status of {count} routes to {ownership} because {reason}.");
                foreach (Route route in routes) {
                    route.OwnershipStatus = ownership;
                }
            }
        }

        public void RefreshRoutesDependentOnAddress(Address address, string reason) {
            // An address with no domain entry has no status to compare against, so nothing is
            // refreshed.
            Domain domain = NetManager.Instance.Domains.GetDomain(address);
            if (domain == null) {
                return;
            }

            // Only local routes are considered. The first filter keeps routes that use the
            // address, plus any uninitialised route when the address is a host (&& binds tighter
            // than ||). The second keeps only routes whose state disagrees with the domain: when
            // the domain is Online, routes that are not Active; otherwise, Active routes. For
            // example, an uninitialised route and a host going Online passes both filters and is
            // initialised.
            Route[] routes = RouteDatabase.Instance.GetRoutesOfClient(NetManager.Instance.LocalId)
                .Where(route => address.IsHostID && route.ActivityStatus == Route.Activity.Uninitialised || route.UsesAddress(address))
                .Where(route => domain.NetStatus == NetworkStatus.Online ? route.ActivityStatus != Route.Activity.Active : route.ActivityStatus == Route.Activity.Active).ToArray();
            int count = routes.Length;
            if (count == 0) {
                return;
            }

            lock (syncRoot) {
                ++eventCounter;
                traceSource.TraceEvent(TraceEventType.Verbose, eventCounter, $"Refreshing activity status of {count} routes because {reason}.");
                foreach (Route route in routes) {
                    RefreshActivity(route);
                }
            }
        }

        private void RefreshActivity(Route route) {
            // The status is read first so that a change can be detected. The trace reuses the
            // eventCounter value that the caller has just incremented.
            Route.Activity previousStatus = route.ActivityStatus;
            // Uninitialised routes are initialised; active or suspended ones are re-evaluated.
            // Other states are left unchanged.
            switch (previousStatus) {
                case Route.Activity.Uninitialised:
                    Router.Instance.InitialiseRoute(route);
                    break;
                case Route.Activity.Active:
                case Route.Activity.Suspended: {
                    // The status returned is compared with the earlier one, and only a change is
                    // traced, at Information level rather than the Verbose level used for batches.
                    if (route.OrderActivatorAndAddCommand(Router.Instance) != previousStatus) {
                        traceSource.TraceEvent(TraceEventType.Information, eventCounter, $"Route {route.ToDecoratedString(DecoratedStringFlags.OnlyPrintAddresses)} is now {route.ActivityStatus}.");
                    }
                    break;
                }
            }
        }

        public void TryInitialiseLocalRoutes(string reason) {
            // The lock only guards the read of eventCounter for the trace id. The request itself
            // is made outside the lock.
            lock (syncRoot) {
                traceSource.TraceEvent(TraceEventType.Verbose, eventCounter, $"Requesting to initialise uninitialised local routes because {reason}.");
            }

            initialiseBatcher.RequestToCallAction();
        }

        /// <summary>
        /// Runs as the batcher's action. It queries for uninitialised local routes when it runs, so
        /// routes initialised since the request are not touched again.
        /// </summary>
        private void InitialiseUninitialisedLocalRoutes() {
            lock (syncRoot) {
                Route[] routes = RouteDatabase.Instance.GetRoutesOfClient(NetManager.Instance.LocalId).Where(route => route.ActivityStatus == Route.Activity.Uninitialised).ToArray();
                int count = routes.Length;
                if (count == 0) {
                    return;
                }

                ++eventCounter;
                traceSource.TraceEvent(TraceEventType.Verbose, eventCounter, $"Attempting to initialise {count} routes.");
                foreach (Route route in routes) {
                    Router.Instance.InitialiseRoute(route);
                }
            }
        }

        public void HandleLossOfResourceAtAddress(Address address) {
            PriroraAssert.Assert(address != Address.FullyMasked);
            lock (syncRoot) {
                // Selects every local route within the address's domain, leaving out routes that
                // are still uninitialised.
                Route[] routes = RouteDatabase.Instance.GetRoutesOfClient(NetManager.Instance.LocalId).WithinDomain(address)
                    .Where(route => route.ActivityStatus != Route.Activity.Uninitialised).ToArray();
                int count = routes.Length;
                if (count == 0) {
                    return;
                }

                ++eventCounter;
                traceSource.TraceEvent(TraceEventType.Verbose, eventCounter, $"Attempting to deinitialise {count} routes because of loss of resource at [{address.ToDecoratedString()}].");
                foreach (Route route in routes) {
                    // All selected routes go through CloneSolutionAndAddCommand under the lock, as
                    // one traced batch.
                    route.CloneSolutionAndAddCommand(Router.Instance);
                }
            }
        }

        /// <summary>
        /// Event handlers are unsubscribed and the batcher is released.
        /// </summary>
        public void Dispose() {
            // Detaches the handlers in the same order the constructor attached them, before the
            // batcher is disposed.
            Router.Instance.RouteStreamer.RegisteredStreamingNode -= OnStreamingNodeRegistered;
            Router.Instance.RouteStreamer.DeregisteringStreamingNode -= OnStreamingNodeDeregistering;
            NetManager.Instance.Domains.DomainNetworkStatusChanged -= OnDomainNetworkStatusChanged;
            NetManager.Instance.Domains.DomainToBeDeregistered -= OnDomainToBeDeregistered;
            NetManager.Instance.Permissions.PermissionAdjusted -= OnPermissionChanged;
            NetManager.Instance.Permissions.PermissionToBeDeregistered -= OnPermissionChanged;
            initialiseBatcher.Dispose();
        }
    }
}
