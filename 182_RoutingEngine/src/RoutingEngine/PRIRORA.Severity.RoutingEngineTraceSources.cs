/*
 * Keeps route state in line with the network status of clients and devices, tracing each change.
 * PrintStub sets the ownership of a client's routes to Owner when the client's domain is Attached
 * and to NotOwner otherwise. DisconnectAspect selects local routes that depend on a changed
 * address and whose activity may have to change, then refreshes each one through
 * RefreshRouteActivityStatus. Both methods look up the domain first and return quietly when it is
 * unknown, and they select routes before locking. They take syncRoot only when there is work, so
 * each batch of changes gets its own eventId, shared by all its trace lines. The MEF attributes
 * export one shared instance, built from the routing engine.
 */
namespace PRIRORA.RoutingEngine {
    [global::System.ComponentModel.Composition.PartCreationPolicy(global::System.ComponentModel.Composition.CreationPolicy.Shared)]
    [global::System.ComponentModel.Composition.Export]
    internal sealed class LineInvokerServerLayout {
        
        private readonly global::PRIRORA.RoutingEngine.TemplateListServerLayout engine;
        /// <summary>
        /// The counter is shared by both public methods and bumped under syncRoot at the start of
        /// each batch. RefreshRouteActivityStatus and ReportActivityChange reuse the current value,
        /// which is sound because they run only inside that lock.
        /// </summary>
        private int eventId;
        /// <summary>
        /// Serialises the update batches of both public methods, so their eventId values and the
        /// trace lines written inside the lock stay grouped.
        /// </summary>
        private readonly object syncRoot = new object();
        
        /// <summary>
        /// MEF uses this constructor through ImportingConstructor, and its private access keeps
        /// other code from calling new on the class.
        /// </summary>
        [global::System.ComponentModel.Composition.ImportingConstructor]
        private LineInvokerServerLayout(global::PRIRORA.RoutingEngine.TemplateListServerLayout routingEngine) {
            engine = routingEngine;
        }

        /// <summary>
        /// This is a second trace source beside SystemEventTrace. The two have separate switches,
        /// so a route line can go to either source, both or neither.
        /// </summary>
        private static readonly global::PRIRORA.Severity.SeverityTraceSource trace = global::PRIRORA.RoutingEngine.PackageStreamServerLayout.nextPropStore;

        /// Updates the "ownership status" of the routes belonging to the client.
        public void PrintStub(global::PRIRORA.SolraLor.HostID clientId) {
            global::PRIRORA.SolraLor.Domains.Domain domain;
            // The client ID is wrapped as an Address for the domain lookup; an unknown client
            // leaves its routes untouched.
            domain = engine.UncheckMethod.Domains.GetDomain(new global::PRIRORA.SolraLor.Address(clientId));
            if ((domain == null)) {
                return;
            }
            // Only Attached counts as connected; any other NetworkStatus gives NotOwner.
            bool attached = (((global::PRIRORA.SolraLor.NetEntity)domain).NetStatus == global::PRIRORA.SolraLor.NetworkStatus.Attached);
            global::PRIRORA.RoutingEngine.LineInvokerServerLayout.OwnershipFilter filter = new global::PRIRORA.RoutingEngine.LineInvokerServerLayout.OwnershipFilter();
            filter.status = (attached ? global::PRIRORA.RoutingEngine.Route.Ownership.Owner : global::PRIRORA.RoutingEngine.Route.Ownership.NotOwner);
            // Only the client's routes whose OwnershipStatus differs from the target are kept, and
            // ToArray fixes that set before the lock is taken. For example, when a client
            // attaches, routes that are already Owner are skipped.
            global::PRIRORA.RoutingEngine.Route[] routes = global::System.Linq.Enumerable.ToArray<global::PRIRORA.RoutingEngine.Route>(global::System.Linq.Enumerable.Where<global::PRIRORA.RoutingEngine.Route>(engine.ExitActivator.JoinTeltanex(clientId), new global::System.Func<global::PRIRORA.RoutingEngine.Route, bool>(filter.NeedsUpdate)));
            // With nothing to change, the method returns without tracing and without using up an
            // eventId.
            if ((routes.Length == 0)) {
                return;
            }
            bool lockTaken = false;
            object lockObject = null;
            try {
                // Monitor.Enter with lockTaken, and Exit in finally only when lockTaken is true,
                // releases syncRoot even if tracing or a status write throws.
                global::System.Threading.Monitor.Enter(lockObject = syncRoot, ref lockTaken);
                eventId = (eventId + 1);
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(global::System.Diagnostics.TraceEventType.Information, eventId, "Updating ownership status of {0} routes to {1} because client \"{2}\" is {3}.", routes.Length, filter.status, domain.Name, ((global::PRIRORA.SolraLor.NetEntity)domain).NetStatus);
                foreach (global::PRIRORA.RoutingEngine.Route route in routes) {
                    // Each Verbose check guards its own ToDecoratedString call, so the route text
                    // is built only for a source that will write it, at most twice per route.
                    if (PRIRORA.Severity.SeverityTraces.SystemEventTrace.Switch.ShouldTrace(global::System.Diagnostics.TraceEventType.Verbose)) {
                        string systemText = route.ToDecoratedString(engine.UncheckMethod);
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(global::System.Diagnostics.TraceEventType.Verbose, eventId, "Updating ownership status of {0} to {1}.", systemText, filter.status);
                    }
                    if (global::PRIRORA.RoutingEngine.LineInvokerServerLayout.trace.Switch.ShouldTrace(global::System.Diagnostics.TraceEventType.Verbose)) {
                        string traceText = route.ToDecoratedString(engine.UncheckMethod);
                        global::PRIRORA.RoutingEngine.LineInvokerServerLayout.trace.TraceEvent(global::System.Diagnostics.TraceEventType.Verbose, eventId, "RefreshOwnershipStatusOfRoutesOfClient: setting {0} status to {1}.", traceText, filter.status);
                    }
                    route.OwnershipStatus = filter.status;
                }
            }
            finally {
                if (lockTaken) {
                    global::System.Threading.Monitor.Exit(lockObject);
                }
            }
        }
        
        /// Updates the activity status of routes affected by the change of status of a client or device.
        public void DisconnectAspect(global::PRIRORA.SolraLor.Address address) {
            global::PRIRORA.SolraLor.Domains.DomainsManager domains = engine.UncheckMethod.Domains;
            global::PRIRORA.SolraLor.Domains.Domain domain = domains.GetDomain(address);
            if ((domain == null)) {
                return;
            }
            // The DomainName is used only in trace messages.
            global::PRIRORA.SolraLor.DomainName domainName = domains.Lookup(address);
            global::PRIRORA.RoutingEngine.LineInvokerServerLayout.RouteFilter filter = new global::PRIRORA.RoutingEngine.LineInvokerServerLayout.RouteFilter();
            filter.address = address;
            // RouteFilter carries the address, the local host ID and the network status, so its
            // three methods can be passed as Func predicates.
            filter.localId = engine.UncheckMethod.LocalID;
            filter.netStatus = ((global::PRIRORA.SolraLor.NetEntity)domain).NetStatus;
            // The three predicates apply in turn. The route's client must be the local host; the
            // route must be Uninitialised or have route.DetachDomain(address) true; and its
            // activity must be able to change. For example, a detaching device selects its local
            // Active routes, while an attaching one selects its local routes that are not Active,
            // plus every local Uninitialised route.
            global::PRIRORA.RoutingEngine.Route[] routes = global::System.Linq.Enumerable.ToArray<global::PRIRORA.RoutingEngine.Route>(global::System.Linq.Enumerable.Where<global::PRIRORA.RoutingEngine.Route>(global::System.Linq.Enumerable.Where<global::PRIRORA.RoutingEngine.Route>(global::System.Linq.Enumerable.Where<global::PRIRORA.RoutingEngine.Route>(engine.ExitActivator.SearchStub, new global::System.Func<global::PRIRORA.RoutingEngine.Route, bool>(filter.IsLocalClient)), new global::System.Func<global::PRIRORA.RoutingEngine.Route, bool>(filter.DependsOnAddress)), new global::System.Func<global::PRIRORA.RoutingEngine.Route, bool>(filter.NeedsRefresh)));
            int count = routes.Length;
            if ((count == 0)) {
                // The no-op case still traces at Verbose, with event ID 0, since no batch is
                // started.
                global::PRIRORA.RoutingEngine.LineInvokerServerLayout.trace.TraceEvent(global::System.Diagnostics.TraceEventType.Verbose, 0, "RefreshRoutesDependentOnAddress: no routes affected by change of {0} status to {1}.", domainName, filter.netStatus);
                return;
            }
            bool lockTaken = false;
            object lockObject = null;
            try {
                global::System.Threading.Monitor.Enter(lockObject = syncRoot, ref lockTaken);
                // Every trace line of this batch, including those from RefreshRouteActivityStatus
                // and ReportActivityChange, carries this new eventId.
                eventId = (eventId + 1);
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(global::System.Diagnostics.TraceEventType.Verbose, eventId, "Refreshing activity status of {0} routes because {1} is {2}.", count, domainName, filter.netStatus);
                global::PRIRORA.RoutingEngine.LineInvokerServerLayout.trace.TraceEvent(global::System.Diagnostics.TraceEventType.Information, eventId, "RefreshRoutesDependentOnAddress: {0} routes potentially affected by {1} status being {2}.", count, domainName, filter.netStatus);
                foreach (global::PRIRORA.RoutingEngine.Route route in routes) {
                    // Each route is refreshed while syncRoot is held, so the whole batch finishes
                    // before another batch from either public method starts.
                    RefreshRouteActivityStatus(route);
                }
            }
            finally {
                if (lockTaken) {
                    global::System.Threading.Monitor.Exit(lockObject);
                }
            }
        }
        
        /// <summary>
        /// Runs only inside DisconnectAspect's lock and reads the eventId set there. An Activity
        /// value other than the three handled cases matches no case and is left unchanged.
        /// </summary>
        private void RefreshRouteActivityStatus(global::PRIRORA.RoutingEngine.Route route) {
            if (global::PRIRORA.RoutingEngine.LineInvokerServerLayout.trace.Switch.ShouldTrace(global::System.Diagnostics.TraceEventType.Information)) {
                string routeText = route.ToDecoratedString(engine.UncheckMethod);
                global::PRIRORA.RoutingEngine.LineInvokerServerLayout.trace.TraceEvent(global::System.Diagnostics.TraceEventType.Information, eventId, "RefreshRouteActivityStatus: refreshing {0}.", routeText);
            }
            // The status is captured before any call so that a change can be detected afterwards.
            global::PRIRORA.RoutingEngine.Route.Activity previousStatus = route.ActivityStatus;
            switch (previousStatus) {
                case global::PRIRORA.RoutingEngine.Route.Activity.Active:
                case global::PRIRORA.RoutingEngine.Route.Activity.Suspended:
                    // Only the returned value is compared with the earlier one; if they are equal,
                    // nothing is reported, as when an Active route stays Active.
                    global::PRIRORA.RoutingEngine.Route.Activity newStatus = route.EditMethod(engine);
                    if ((newStatus != previousStatus)) {
                        ReportActivityChange(route);
                    }
                    break;
                case global::PRIRORA.RoutingEngine.Route.Activity.Uninitialised:
                    // SortReference returns nothing that is used here, so the outcome is read back
                    // from route.ActivityStatus.
                    global::PRIRORA.RoutingEngine.TemplateProviderServerLayout.SortReference(engine, route);
                    global::PRIRORA.RoutingEngine.Route.Activity currentStatus = route.ActivityStatus;
                    if ((currentStatus == global::PRIRORA.RoutingEngine.Route.Activity.Uninitialised)) {
                        if (PRIRORA.Severity.SeverityTraces.SystemEventTrace.Switch.ShouldTrace(global::System.Diagnostics.TraceEventType.Verbose)) {
                            string routeText = route.ToDecoratedString(engine.UncheckMethod);
                            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(global::System.Diagnostics.TraceEventType.Verbose, eventId, "Route {0} is still uninitialised.", routeText);
                        }
                    }
                    else {
                        ReportActivityChange(route);
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Only writes an Information line with the route's current ActivityStatus; no state
        /// changes here.
        /// </summary>
        private void ReportActivityChange(global::PRIRORA.RoutingEngine.Route route) {
            if (PRIRORA.Severity.SeverityTraces.SystemEventTrace.Switch.ShouldTrace(global::System.Diagnostics.TraceEventType.Information)) {
                string routeText = route.ToDecoratedString(engine.UncheckMethod);
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(global::System.Diagnostics.TraceEventType.Information, eventId, "Route {0} is now {1}.", routeText, route.ActivityStatus);
            }
        }

        /// <summary>
        /// Holds the target ownership so that NeedsUpdate can serve as the Where predicate in
        /// PrintStub.
        /// </summary>
        private sealed class OwnershipFilter {
            
            public global::PRIRORA.RoutingEngine.Route.Ownership status;
            
            public bool NeedsUpdate(global::PRIRORA.RoutingEngine.Route route) {
                return (route.OwnershipStatus != this.status);
            }
        }

        private sealed class RouteFilter {
            
            public global::PRIRORA.SolraLor.HostID localId;
            
            public global::PRIRORA.SolraLor.NetworkStatus netStatus;
            
            public global::PRIRORA.SolraLor.Address address;
            
            /// <summary>
            /// Restricts refreshes to routes whose ClientID is this engine's local host ID.
            /// </summary>
            public bool IsLocalClient(global::PRIRORA.RoutingEngine.Route route) {
                return (route.ClientID == this.localId);
            }
            
            /// <summary>
            /// Uninitialised routes pass whatever the address, so every local Uninitialised route
            /// is a candidate on each address change, subject to NeedsRefresh.
            /// </summary>
            public bool DependsOnAddress(global::PRIRORA.RoutingEngine.Route route) {
                return ((route.ActivityStatus == global::PRIRORA.RoutingEngine.Route.Activity.Uninitialised) 
                            || route.DetachDomain(address));
            }
            
            /// <summary>
            /// Any status other than Attached is treated as a loss, and then only Active routes
            /// need refreshing. On Attached, every route that is not Active is a candidate.
            /// </summary>
            public bool NeedsRefresh(global::PRIRORA.RoutingEngine.Route route) {
                if ((netStatus != global::PRIRORA.SolraLor.NetworkStatus.Attached)) {
                    return (route.ActivityStatus == global::PRIRORA.RoutingEngine.Route.Activity.Active);
                }
                return (route.ActivityStatus != global::PRIRORA.RoutingEngine.Route.Activity.Active);
            }
        }
    }
}
