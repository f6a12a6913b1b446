/*
 * Keeps routes-query sessions up to date as domains and the routing server change.
 * ConditionTokenOutlineAttribute subscribes to domain-manager and routing-server events, wraps
 * each event in a data object and queues it on one of two Batchers. Each delivered batch is split
 * into runs of same-typed events, and each run goes to the UpdatesProcessor subclass whose
 * HandlesEventType accepts that type. Processors narrow the handler to the domain or
 * routing-server interface and forward the collected events; their bool result says whether a new
 * server query is wanted. SelectionHelperOutlineAttribute is a session that sits in a static,
 * lock-guarded table between begin and end, and rebuilds its cached per-subject results from a set
 * of routes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Querying;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance
{
    /// <summary>
    /// Session type whose instances are listed in a shared static table from
    /// DeployMemoryAndReplacePage until UncheckAssemblyAndReplacePage. It recomputes its cached
    /// per-subject results from routes in a single pass, without a second run.
    /// </summary>
    internal sealed class SelectionHelperOutlineAttribute : BitmapStreamOutlineAttribute
    {
        /// <summary>
        /// Guards sessionsById; registration, removal and snapshotting all lock on this object, so
        /// they never interleave.
        /// </summary>
        private static readonly object sessionsMutex = new object();
        /// <summary>
        /// Shared by all instances and keyed by session Id. A second session with the same Id
        /// overwrites the first entry, and removal by Id drops whichever instance is stored.
        /// </summary>
        private static readonly Dictionary<int, SelectionHelperOutlineAttribute> sessionsById = new Dictionary<int, SelectionHelperOutlineAttribute>();

        internal SelectionHelperOutlineAttribute(ISessionContext context, int id, SubjectsToDomainsMapper subjectsToDomainsMapper)
            : base(context, id, subjectsToDomainsMapper)
        {
        }

        /// <summary>
        /// Builds a new dictionary under the lock that maps each registered session Id to that
        /// session's InputSubjects at call time. Callers can enumerate it without holding the lock;
        /// only the table is new, and the values are whatever InputSubjects returns.
        /// </summary>
        internal static Dictionary<int, SubjectCollection> SplitDriveAndReplacePage
        {
            get
            {
                var subjectCollections = new Dictionary<int, SubjectCollection>();

                lock (sessionsMutex)
                {
                    foreach (var instance in sessionsById)
                    {
                        subjectCollections[instance.Key] = instance.Value.InputSubjects;
                    }
                }

                return subjectCollections;
            }
        }

        /// <summary>
        /// The server query for this session is a RoutesQuery over the given subjects and the
        /// session's routing context.
        /// </summary>
        protected override Query FreePageAndReplacePage(QuerySubjects querySubjects)
        {
            return new RoutesQuery(querySubjects, Context.RoutingContext);
        }

        /// <summary>
        /// Updates cached results with events raised. secondRun is always null because all results
        /// come from the single pass in UpdateQueryResults.
        /// </summary>
        protected override List<SubjectAndQueryResults> BuildAndReplacePage(IEnumerable<Route> cachedRoutes, out List<SubjectAndQueryResults> secondRun)
        {
            secondRun = null;
            return UpdateQueryResults(cachedRoutes, true);
        }

        /// <summary>
        /// Same recomputation as BuildAndReplacePage, but passes false so cached results are
        /// replaced through DetachDirectory instead of EditTextFile.
        /// </summary>
        protected override List<SubjectAndQueryResults> RebuildDeploymentAndReplacePage(IEnumerable<Route> cachedRoutes, out List<SubjectAndQueryResults> secondRun)
        {
            secondRun = null;
            return UpdateQueryResults(cachedRoutes, false);
        }

        /// <summary>
        /// Recomputes results for every subject of the last query from the given routes. Returns
        /// null, touching no cached result, when there is no previous result or no
        /// subject-to-domain map. Otherwise it returns one entry per previously queried subject, in
        /// the order of LastQueryResults, even when no route matched that subject.
        /// </summary>
        private List<SubjectAndQueryResults> UpdateQueryResults(IEnumerable<Route> cachedRoutes, bool triggerEvent)
        {
            // The converted routes are walked again for each subject below, so every subject is
            // tested against the full route set.
            var routes = ComponentStreamOutlineAttribute.RegisterTreeNode<Route>(cachedRoutes);
            var lastResult = LastQueryResults;
            var domainsMap = SubjectDomainMap;

            if (lastResult == null || domainsMap == null)
            {
                return null;
            }

            // Cache redirector for efficiency.
            var newResults = new List<SubjectAndQueryResults>();
            var redirector = NetManager.Instance.Domains.Redirector;

            // Each pair maps a queried subject to its cached query result object. That object's Id
            // is reused for the new entry at the bottom of the loop.
            foreach (var pair in lastResult)
            {
                var results = new List<RoutingQueryResult>();

                var queriedSubject = pair.Key;
                var queryResult = pair.Value;
                // The subject's domain decides both which routes are relevant and which end of a
                // route counts as the far end.
                var domain = domainsMap.GetDomain(queriedSubject);
                var querySubjects = QuerySubjects.BuildFromDomain(domain);

                foreach (var addRoute in routes)
                {
                    // Only routes accepted by ReplacePage for this domain contribute. For an
                    // accepted route, if domain.Address.IsSource is true the route's Destination
                    // address is redirected, otherwise its Source. A subject with no accepted
                    // route gets an empty array, and its cached result is left unchanged.
                    if (TeltanexProviderOutlineAttribute.ReplacePage(addRoute, domain))
                    {
                        // The original domain of the other end of the route is used to match the external information.
                        var otherDomain = redirector.GetOriginalDomain(domain.Address.IsSource ? addRoute.Destination.Address : addRoute.Source.Address);

                        // Get new results based on the original domain.
                        var nextResults = new List<RoutingQueryResult>();
                        // Populates the fresh nextResults list for the far-end domain, filtered by
                        // the subject's query subjects. A new list per route keeps each route's
                        // results separate.
                        RoutesQuery.RegisterTreeNode(otherDomain, nextResults, querySubjects);

                        // Update (cached) query results.
                        if (triggerEvent)
                        {
                            // Runs once per accepted route, so with several accepted routes
                            // queryResult receives several successive updates, each holding only
                            // that route's results, while results gathers all of them.
                            queryResult.EditTextFile(nextResults);
                        }
                        else
                        {
                            queryResult.DetachDirectory(nextResults); // To avoid updating events.
                        }

                        // All results are compiled, regardless of whether queryResult was changed above.
                        results.AddRange(nextResults);
                    }
                }

                // ToArray snapshots the accumulated list, and the entry keeps the cached result's
                // Id so it refers to the same result object.
                newResults.Add(new SubjectAndQueryResults(queriedSubject, results.ToArray(), queryResult.Id));
            }

            return newResults;
        }

        /// <summary>
        /// Registers the session before delegating to the base, so it appears in
        /// SplitDriveAndReplacePage even if the base call returns false. The entry stays until
        /// UncheckAssemblyAndReplacePage removes it.
        /// </summary>
        public override bool DeployMemoryAndReplacePage(SubjectCollection newData)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "RoutesQuerySession.Begin");
            lock (sessionsMutex)
            {
                sessionsById[Id] = this;
            }

            return base.DeployMemoryAndReplacePage(newData);
        }

        /// <summary>
        /// Removes the session from the shared table before the base teardown. Dictionary.Remove on
        /// an absent Id simply returns false, so ending twice does not throw here.
        /// </summary>
        public override void UncheckAssemblyAndReplacePage()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "RoutesQuerySession.End");
            lock (sessionsMutex)
            {
                sessionsById.Remove(Id);
            }

            base.UncheckAssemblyAndReplacePage();
        }

        /// <summary>
        /// Constant true for every instance of this session type.
        /// </summary>
        protected override bool DetachGroupAndReplacePage
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Handles the maintenance entries queued by ConditionTokenOutlineAttribute. Only
    /// DomainUnregistered entries are acted on; registered, layers-changed and group-changed
    /// entries just let Process fall through to requesting a new query.
    /// </summary>
    internal sealed class DomainMaintenanceProcessor : DomainManagerUpdatesProcessor
    {
        public DomainMaintenanceProcessor()
        {
        }

        /// <summary>
        /// Exact type equality, so only RoutingMaintenanceProcessorEventArgs itself is accepted,
        /// not a derived type.
        /// </summary>
        public override bool HandlesEventType(Type eventHandlerType)
        {
            return eventHandlerType == typeof(RoutingMaintenanceProcessorEventArgs);
        }

        /// <summary>
        /// Walks the run in order. It returns false as soon as the handler reports an
        /// unregistration as handled, skipping the remaining entries and
        /// HandleDomainUnregistrationsFinished. Otherwise it calls
        /// HandleDomainUnregistrationsFinished once and returns true. Example: for the run
        /// [Registered, Unregistered(A)], where the handler returns false for A, the method ends
        /// with Finished and returns true.
        /// </summary>
        protected override bool Process(IEnumerable<object> eventData, IHandlesDomainManagerUpdates domainUpdatesHandler)
        {
            foreach (var data in eventData)
            {
                var eventArgs = data as RoutingMaintenanceProcessorEventArgs;

                // Compared with ==, so a combined flag value would not count as
                // DomainUnregistered; every entry created in this file carries a single value.
                if (eventArgs != null && eventArgs.RefreshEventType == RoutingMaintenanceEventType.DomainUnregistered)
                {
                    // Only unregistration entries carry the original RegistrationEventArgs. The
                    // other kinds are created with null ArgData, which is never read here.
                    var addressEventArgs = eventArgs.ArgData as RegistrationEventArgs<Address>;

                    if (addressEventArgs == null)
                    {
                        PriroraAssert.Fail("Invalid args.");
                        // break leaves the loop, not the method. A bad entry therefore skips the
                        // rest of the run but still leads to HandleDomainUnregistrationsFinished
                        // and a true result.
                        break;
                    }

                    if (domainUpdatesHandler.HandleDomainUnregistered(addressEventArgs.Item))
                    {
                        return false; // No new query should/need to be sent to the server.
                    }
                }
            }

            domainUpdatesHandler.HandleDomainUnregistrationsFinished();
            return true; // New query to be sent to the server.
        }

        /// <summary>
        /// Immutable pair of the kind of domain change and its optional payload, queued on the
        /// domain batcher.
        /// </summary>
        public class RoutingMaintenanceProcessorEventArgs
        {
            private readonly RoutingMaintenanceEventType refreshEventType;
            private readonly EventArgs eventArgs;

            public RoutingMaintenanceProcessorEventArgs(RoutingMaintenanceEventType refreshEventType, EventArgs eventArgs)
            {
                this.refreshEventType = refreshEventType;
                this.eventArgs = eventArgs;
            }

            public RoutingMaintenanceEventType RefreshEventType
            {
                get { return refreshEventType; }
            }

            public EventArgs ArgData
            {
                get { return eventArgs; }
            }
        }

        /// <summary>
        /// The values are distinct bits, but each entry created in this file carries exactly one of
        /// them.
        /// </summary>
        [Flags]
        public enum RoutingMaintenanceEventType
        {
            None = 0x0000,
            DomainRegistered = 0x0001,
            DomainUnregistered = 0x0002,
            DomainLayersChanged = 0x0004,
            DomainGroupChanged = 0x0008,
        }
    }

    /// <summary>
    /// Base for processors fed by the domain batcher. IsDomainProcessor being true lets
    /// DistributeRefreshEvents skip them once an earlier run has requested a new query.
    /// </summary>
    internal abstract class DomainManagerUpdatesProcessor : UpdatesProcessor
    {
        protected DomainManagerUpdatesProcessor()
        {
        }

        public override bool IsDomainProcessor
        {
            get { return true; }
        }

        /// <summary>
        /// Narrows the general handler to IHandlesDomainManagerUpdates. A handler of another type
        /// triggers an assertion and returns false, which does not stop later runs.
        /// </summary>
        public override bool Process(IEnumerable<object> eventData, IHandlesUpdates updatesHandler)
        {
            var domainUpdatesHandler = updatesHandler as IHandlesDomainManagerUpdates;

            if (domainUpdatesHandler != null)
            {
                return Process(eventData, domainUpdatesHandler);
            }

            PriroraAssert.Fail("updatesHandler should be of type IHandlesDomainManagerUpdates for DomainManagerUpdatesProcessor");
            return false;
        }

        protected abstract bool Process(IEnumerable<object> eventData, IHandlesDomainManagerUpdates domainUpdatesHandler);
    }

    /// <summary>
    /// Collects the routes of a run of route-made events, in arrival order, and passes them to the
    /// handler in one call.
    /// </summary>
    internal sealed class RouteMadeProcessor : RoutingServerUpdatesProcessor
    {
        public RouteMadeProcessor()
        {
        }

        public override bool HandlesEventType(Type eventHandlerType)
        {
            return eventHandlerType == typeof(RouteMadeEventData);
        }

        /// <summary>
        /// Returning false leaves stopProcessingFurtherEvents in DistributeRefreshEvents unchanged.
        /// </summary>
        protected override bool Process(IEnumerable<object> eventData, IHandlesRoutingServerUpdates updatesHandler)
        {
            var makeRoutes = new List<Route>();
            foreach (var data in eventData)
            {
                var eventArgs = data as RouteMadeEventData;

                if (eventArgs != null)
                {
                    makeRoutes.Add(eventArgs.Route);
                }
            }

            updatesHandler.HandleRoutesMade(makeRoutes);
            return false; // No new query should/need to be sent to the server.
        }

        /// <summary>
        /// Holds the route from a RouteMade event. A distinct wrapper type per event kind is what
        /// lets DistributeRefreshEvents pick the processor by runtime type.
        /// </summary>
        public class RouteMadeEventData
        {
            private readonly Route route;

            public RouteMadeEventData(Route route)
            {
                this.route = route;
            }

            public Route Route
            {
                get { return route; }
            }
        }
    }

    /// <summary>
    /// Counterpart of RouteMadeProcessor for route-unmade events, forwarding the collected routes
    /// to HandleRoutesUnmade.
    /// </summary>
    internal sealed class RouteUnmadeProcessor : RoutingServerUpdatesProcessor
    {
        public RouteUnmadeProcessor()
        {
        }

        public override bool HandlesEventType(Type eventHandlerType)
        {
            return eventHandlerType == typeof(RouteUnmadeEventData);
        }

        protected override bool Process(IEnumerable<object> eventData, IHandlesRoutingServerUpdates updatesHandler)
        {
            var unmakeRoutes = new List<Route>();
            foreach (var data in eventData)
            {
                var eventArgs = data as RouteUnmadeEventData;

                if (eventArgs != null)
                {
                    unmakeRoutes.Add(eventArgs.Route);
                }
            }

            updatesHandler.HandleRoutesUnmade(unmakeRoutes);
            return false; // No new query should/need to be sent to the server.
        }

        /// <summary>
        /// Kept as a separate type from RouteMadeEventData, so type-based run splitting keeps made
        /// and unmade routes apart while preserving their order within the batch.
        /// </summary>
        public class RouteUnmadeEventData
        {
            private readonly Route route;

            public RouteUnmadeEventData(Route route)
            {
                this.route = route;
            }

            public Route Route
            {
                get { return route; }
            }
        }
    }

    /// <summary>
    /// Base for processors fed by the route batcher. IsDomainProcessor being false means they still
    /// run after an earlier run asked for a new query.
    /// </summary>
    internal abstract class RoutingServerUpdatesProcessor : UpdatesProcessor
    {
        protected RoutingServerUpdatesProcessor()
        {
        }

        public override bool IsDomainProcessor
        {
            get { return false; }
        }

        /// <summary>
        /// Same narrowing as the domain base, but against IHandlesRoutingServerUpdates; a mismatch
        /// asserts and returns false.
        /// </summary>
        public override bool Process(IEnumerable<object> eventData, IHandlesUpdates updatesHandler)
        {
            var domainUpdatesHandler = updatesHandler as IHandlesRoutingServerUpdates;

            if (domainUpdatesHandler != null)
            {
                return Process(eventData, domainUpdatesHandler);
            }

            PriroraAssert.Fail("updatesHandler should be of type IHandlesRoutingServerUpdates for RoutingServerUpdatesProcessor");
            return false;
        }

        protected abstract bool Process(IEnumerable<object> eventData, IHandlesRoutingServerUpdates updatesHandler);
    }

    /// <summary>
    /// Forwards every name-change event of the run to the handler in one list, keeping arrival
    /// order.
    /// </summary>
    internal sealed class DomainNameChangedProcessor : DomainManagerUpdatesProcessor
    {
        public DomainNameChangedProcessor()
        {
        }

        public override bool HandlesEventType(Type eventHandlerType)
        {
            return eventHandlerType == typeof(NameChangedEventArgs<Address>);
        }

        protected override bool Process(IEnumerable<object> eventData, IHandlesDomainManagerUpdates domainUpdatesHandler)
        {
            var changedDomains = new List<NameChangedEventArgs<Address>>();
            foreach (var data in eventData)
            {
                var nameEventArgs = data as NameChangedEventArgs<Address>;

                if (nameEventArgs != null)
                {
                    changedDomains.Add(nameEventArgs);
                }
            }

            domainUpdatesHandler.HandleDomainNamesChanged(changedDomains);
            return false; // No new query should/need to be sent to the server.
        }
    }

    /// <summary>
    /// Forwards the run's network-status events to HandleDomainStatusChanged as one list, keeping
    /// arrival order.
    /// </summary>
    internal sealed class DomainStatusChangedProcessor : DomainManagerUpdatesProcessor
    {
        public DomainStatusChangedProcessor()
        {
        }

        public override bool HandlesEventType(Type eventHandlerType)
        {
            return eventHandlerType == typeof(NetworkStatusEventArgs<Address>);
        }

        protected override bool Process(IEnumerable<object> eventData, IHandlesDomainManagerUpdates domainUpdatesHandler)
        {
            var domainStatusList = new List<NetworkStatusEventArgs<Address>>();
            foreach (var data in eventData)
            {
                var statusEventArgs = data as NetworkStatusEventArgs<Address>;

                if (statusEventArgs != null)
                {
                    domainStatusList.Add(statusEventArgs);
                }
            }

            domainUpdatesHandler.HandleDomainStatusChanged(domainStatusList);
            return false; // No new query should/need to be sent to the server.
        }
    }

    /// <summary>
    /// Owns the event plumbing for one session. The constructor subscribes and Dispose
    /// unsubscribes; between them, each event is queued as data on one of two Batchers whose
    /// callbacks dispatch each batch to the matching processors.
    /// </summary>
    internal sealed class ConditionTokenOutlineAttribute : DisposableObject
    {
        /// <summary>
        /// Batcher for all domain-manager events. It is set to null on dispose, and because the
        /// handlers use ?., any later call drops its event.
        /// </summary>
        private Batcher<object> domainEventProcessor;
        /// <summary>
        /// Batches route-made and route-unmade events from the routing server; it is likewise
        /// nulled on dispose.
        /// </summary>
        private Batcher<object> subjectToDomainsProcessor;
        /// <summary>
        /// Fixed set of three processors searched in order by DistributeRefreshEvents; the first
        /// whose HandlesEventType accepts a run's type wins.
        /// </summary>
        private readonly IEnumerable<UpdatesProcessor> domainUpdatesProcessors;
        private readonly IEnumerable<UpdatesProcessor> routingServerUpdatesProcessors;
        private IHandlesRoutingServerUpdates private_updatesHandler;
        private IHandlesDomainManagerUpdates private_domainUpdatesHandler;
        private ISessionContext private_context;

        /// <summary>
        /// Fields are set before the processors and batchers are built, and subscription comes
        /// last, so no handler can fire before both batchers exist.
        /// </summary>
        public ConditionTokenOutlineAttribute(IHandlesRoutingServerUpdates updatesHandler, IHandlesDomainManagerUpdates domainUpdatesHandler, ISessionContext context)
        {
            RoutingServerUpdatesHandler = updatesHandler;
            DomainManagerUpdatesHandler = domainUpdatesHandler;
            SessionContext = context;

            domainUpdatesProcessors = new List<DomainManagerUpdatesProcessor>
                {
                    new DomainNameChangedProcessor(),   // Listens to domain name changes.
                    new DomainStatusChangedProcessor(), // Listens to domain status changes.
                    new DomainMaintenanceProcessor()    // Listens to domain unregistrations.
                };

            routingServerUpdatesProcessors = new List<RoutingServerUpdatesProcessor>
                {
                    new RouteMadeProcessor(),     // Listens to route make events.
                    new RouteUnmadeProcessor()    // Listens to route unmake events.
                };

            // Each batch is delivered as an object array to the given callback. The domain and
            // route batchers are configured with different final arguments.
            domainEventProcessor = new Batcher<object>("QuerySessionMaintainer.Domains", null, ProcessDomainEvents, 1000);
            subjectToDomainsProcessor = new Batcher<object>("QuerySessionMaintainer.Routes", null, ProcessRouteEvents, 50);

            SubscribeToUpdates();
        }

        public IHandlesRoutingServerUpdates RoutingServerUpdatesHandler
        {
            get
            {
                return private_updatesHandler;
            }

            private set
            {
                private_updatesHandler = value;
            }
        }

        public IHandlesDomainManagerUpdates DomainManagerUpdatesHandler
        {
            get
            {
                return private_domainUpdatesHandler;
            }

            private set
            {
                private_domainUpdatesHandler = value;
            }
        }

        public ISessionContext SessionContext
        {
            get
            {
                return private_context;
            }

            private set
            {
                private_context = value;
            }
        }

        /// <summary>
        /// Does nothing without a routing context. In that case no handler is attached, and
        /// UnsubscribeFromUpdates likewise returns early.
        /// </summary>
        private void SubscribeToUpdates()
        {
            var routingContext = SessionContext?.RoutingContext;
            if (routingContext == null)
            {
                return;
            }
            
            var domains = NetManager.Instance.Domains;
            // Domain updates.
            domains.DomainRegistered += DomainRegisteredHandler;
            domains.DomainUnregistered += DomainUnregisteredHandler;
            domains.DomainNetworkStatusChanged += DomainNetworkStatusChangedHandler;
            domains.DomainNameChanged += DomainNameChangedHandler;
            domains.DomainLayersChanged += DomainLayersChangedHandler;
            domains.DomainGroupChanged += DomainGroupingChangedHandler;

            // Routing server updates.
            var server = routingContext.RoutingServer;
            // Route events come from the routing context's server, so unsubscribing must read the
            // same context. This is why Dispose calls it before clearing SessionContext.
            server.RouteMade += RouteMadeHandler;
            server.RouteUnmade += RouteUnmadeHandler;
        }

        /// <summary>
        /// Removing a handler that was never added is a no-op for .NET events, so this can run even
        /// when SubscribeToUpdates returned early.
        /// </summary>
        private void UnsubscribeFromUpdates()
        {
            var routingContext = SessionContext?.RoutingContext;
            if (routingContext == null)
            {
                return;
            }
            
            NetManager netManager = NetManager.Instance;
            DomainsManager domains = netManager.Domains;

            // Domain updates.
            domains.DomainRegistered -= DomainRegisteredHandler;
            domains.DomainUnregistered -= DomainUnregisteredHandler;
            domains.DomainNetworkStatusChanged -= DomainNetworkStatusChangedHandler;
            domains.DomainNameChanged -= DomainNameChangedHandler;
            domains.DomainLayersChanged -= DomainLayersChangedHandler;
            domains.DomainGroupChanged -= DomainGroupingChangedHandler;

            // Routing server updates.
            RoutingServer server = routingContext.RoutingServer;
            server.RouteMade -= RouteMadeHandler;
            server.RouteUnmade -= RouteUnmadeHandler;
        }

        /// <summary>
        /// The registration payload is dropped. The maintenance processor only reads payloads of
        /// unregistrations and treats this entry as a reason to requery.
        /// </summary>
        private void DomainRegisteredHandler(object sender, RegistrationEventArgs<Address> eventArgs)
        {
            domainEventProcessor?.AddData(new DomainMaintenanceProcessor.RoutingMaintenanceProcessorEventArgs(
                DomainMaintenanceProcessor.RoutingMaintenanceEventType.DomainRegistered, null));  // Ignore eventArgs. 
        }

        /// <summary>
        /// Keeps the registration args so DomainMaintenanceProcessor can pass the unregistered
        /// address to HandleDomainUnregistered.
        /// </summary>
        private void DomainUnregisteredHandler(object sender, RegistrationEventArgs<Address> eventArgs)
        {
            domainEventProcessor?.AddData(new DomainMaintenanceProcessor.RoutingMaintenanceProcessorEventArgs(
                DomainMaintenanceProcessor.RoutingMaintenanceEventType.DomainUnregistered, eventArgs));  // Ignore sender.
        }

        /// <summary>
        /// Queued as is; its runtime type selects DomainStatusChangedProcessor.
        /// </summary>
        private void DomainNetworkStatusChangedHandler(object sender, NetworkStatusEventArgs<Address> eventArgs)
        {
            domainEventProcessor?.AddData(eventArgs);
        }

        /// <summary>
        /// Queued as is; its runtime type selects DomainNameChangedProcessor.
        /// </summary>
        private void DomainNameChangedHandler(object sender, NameChangedEventArgs<Address> eventArgs)
        {
            domainEventProcessor?.AddData(eventArgs);
        }

        /// <summary>
        /// Becomes a payload-free maintenance entry, which makes the maintenance processor request
        /// a new query.
        /// </summary>
        private void DomainLayersChangedHandler(object sender, LayersEventArgs<Address> eventArgs)
        {
            domainEventProcessor?.AddData(new DomainMaintenanceProcessor.RoutingMaintenanceProcessorEventArgs(
                DomainMaintenanceProcessor.RoutingMaintenanceEventType.DomainLayersChanged, null));  // Ignore eventArgs. 
        }

        private void DomainGroupingChangedHandler(object sender, DomainGroupingEventArgs eventArgs)
        {
            domainEventProcessor?.AddData(new DomainMaintenanceProcessor.RoutingMaintenanceProcessorEventArgs(
                DomainMaintenanceProcessor.RoutingMaintenanceEventType.DomainGroupChanged, null));  // Ignore eventArgs.
        }

        /// <summary>
        /// Wrapped in RouteMadeEventData on the route batcher, which is kept separate from domain
        /// events.
        /// </summary>
        private void RouteMadeHandler(object sender, RouteEventArgs eventArgs)
        {
            subjectToDomainsProcessor?.AddData(new RouteMadeProcessor.RouteMadeEventData(eventArgs.Route));
        }

        private void RouteUnmadeHandler(object sender, RouteEventArgs eventArgs)
        {
            subjectToDomainsProcessor?.AddData(new RouteUnmadeProcessor.RouteUnmadeEventData(eventArgs.Route));
        }

        /// <summary>
        /// Splits the batch into maximal runs of consecutive events with the same runtime type.
        /// Each run goes, as an ArraySegment over the original array, to the first processor
        /// accepting that type; runs no processor accepts are skipped. Example: [Name, Name,
        /// Maintenance, Status] becomes runs [0,2), [2,3) and [3,4). If the maintenance run returns
        /// true, the Status run is skipped because its processor is a domain processor.
        /// </summary>
        private void DistributeRefreshEvents(object[] refreshEvents, IEnumerable<UpdatesProcessor> updateSubProcessors, IHandlesUpdates updatesHandler)
        {
            // Materialized so List.Find can be used below.
            var updateSubProcessorsList = updateSubProcessors.ToList();  // For readability.

            // The whole batch is discarded when there is no handler, as after Dispose cleared it,
            // or when the handler reports no valid processing data.
            if (updatesHandler == null || !updatesHandler.HasValidProcessingData)
            {
                // No update processing needed.
                return;
            }

            // Iterate over all events. For each processor used, subset the events for it and let it process all events.
            int startOfNextProcessor = 0;
            var stopProcessingFurtherEvents = false;
            // An empty batch skips the loop. Interleaved types give several runs, so one processor
            // can be called more than once per batch.
            while (startOfNextProcessor < refreshEvents.Length)
            {
                // Select processor.
                var eventHandlerType = new ProcessorMatcher();
                eventHandlerType.searchValue = refreshEvents[startOfNextProcessor].GetType();

                int i = startOfNextProcessor + 1;
                // Compares exact runtime types, so a subclass of the run's type starts a new run.
                while (i < refreshEvents.Length && refreshEvents[i].GetType() == eventHandlerType.searchValue)
                {
                    i++;
                }

                UpdatesProcessor updateProcessor = updateSubProcessorsList.Find(eventHandlerType.Matches);
                // Once any run has returned true, later domain processors are skipped, while
                // routing-server processors still run.
                if (updateProcessor != null && (!stopProcessingFurtherEvents || !updateProcessor.IsDomainProcessor))
                {
                    // Let processor handle its sought event types.
                    stopProcessingFurtherEvents |= updateProcessor.Process(new ArraySegment<object>(refreshEvents, startOfNextProcessor, (i - startOfNextProcessor)), updatesHandler);
                }

                // i is the first index of a different type, or the array length, so the loop
                // always advances.
                startOfNextProcessor = i;
            }
        }

        /// <summary>
        /// Order matters. Batchers are disposed first, then handlers are detached while
        /// SessionContext still points at the routing context they were attached to, and only then
        /// are the handlers and context cleared. Unsubscribing and clearing also run when
        /// canDisposeManagedResources is false.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    if (domainEventProcessor != null)
                    {
                        domainEventProcessor.Dispose();
                        domainEventProcessor = null;
                    }

                    if (subjectToDomainsProcessor != null)
                    {
                        subjectToDomainsProcessor.Dispose();
                        subjectToDomainsProcessor = null;
                    }
                }

                UnsubscribeFromUpdates();

                RoutingServerUpdatesHandler = null;
                DomainManagerUpdatesHandler = null;
                SessionContext = null;
            }
            finally
            {
                // Runs even if disposing a batcher or unsubscribing throws.
                base.Dispose(canDisposeManagedResources);
            }
        }

        /// <summary>
        /// Callback for the domain batcher; it dispatches against the domain processors and the
        /// domain-manager handler read at call time.
        /// </summary>
        private void ProcessDomainEvents(object[] refreshEvents)
        {
            DistributeRefreshEvents(refreshEvents, domainUpdatesProcessors, DomainManagerUpdatesHandler);
        }

        /// <summary>
        /// Callback for the route batcher; it dispatches against the routing-server processors and
        /// handler read at call time.
        /// </summary>
        private void ProcessRouteEvents(object[] refreshEvents)
        {
            DistributeRefreshEvents(refreshEvents, routingServerUpdatesProcessors, RoutingServerUpdatesHandler);
        }

        /// <summary>
        /// Carries the sought type into the predicate given to List.Find; a new instance is made
        /// for each run.
        /// </summary>
        private sealed class ProcessorMatcher
        {
            public Type searchValue;

            public ProcessorMatcher()
            {
            }

            internal bool Matches(UpdatesProcessor eventProcessor)
            {
                return eventProcessor.HandlesEventType(searchValue);
            }
        }
    }

    /// <summary>
    /// Common contract for processors. HandlesEventType picks the processor for a run,
    /// IsDomainProcessor decides whether it is skipped after a requery request, and Process returns
    /// true when a new server query is needed.
    /// </summary>
    internal abstract class UpdatesProcessor
    {
        public abstract bool HandlesEventType(Type eventHandlerType);

        public abstract bool IsDomainProcessor
        {
            get;
        }

        public abstract bool Process(IEnumerable<object> eventData, IHandlesUpdates updatesHandler);

        protected UpdatesProcessor()
        {
        }
    }
}
