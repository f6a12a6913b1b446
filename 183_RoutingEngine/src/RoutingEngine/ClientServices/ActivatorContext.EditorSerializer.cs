/*
 * Turns domain and route events into batched updates of one query session. Event handlers only
 * queue items on one of two batchers. Each batcher later calls back with an array that Dispatch
 * splits into runs of consecutive items of one runtime type. Each run goes to the first handler in
 * the matching list that accepts that type. Once a handler reports a refresh, later runs whose
 * handler sets SkipAfterRefresh are dropped for the rest of that batch. The constructor subscribes
 * to the events and Dispose unsubscribes, which needs Session to still be set at that point.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
namespace RoutingEngine.ClientServices {
    internal sealed class QuerySessionMaintainer : DisposableObject {
        /// <summary>
        /// Nulled on disposal, so the ?. calls in the event handlers stop queueing once this object
        /// is disposed.
        /// </summary>
        Batcher<object> domainBatcher;
        Batcher<object> routeBatcher;
        readonly List<UpdateHandler> domainHandlers;
        readonly List<UpdateHandler> routeHandlers;
        VectorLayoutEditorSerializer session;
        public QuerySessionMaintainer(VectorLayoutEditorSerializer session) {
            Session = session;
            domainHandlers = new List<UpdateHandler>() {
                new DomainNameChangedHandler(),
                new DomainNetworkStatusHandler(),
                new DomainRefreshHandler()
            };
            routeHandlers = new List<UpdateHandler>() {
                new RouteMadeHandler(),
                new RouteUnmadeHandler()
            };
            domainBatcher = new Batcher<object>("QuerySessionMaintainer.Domains", null, ProcessDomainBatch, 1000);
            routeBatcher = new Batcher<object>("QuerySessionMaintainer.Routes", null, ProcessRouteBatch, 50);
            Subscribe(Session?.Context);
        }
        public VectorLayoutEditorSerializer Session {
            get => session;
            private set => session = value;
        }
        /// <summary>
        /// Without a routing context nothing is subscribed, and Unsubscribe makes the same check,
        /// so both stay paired for the same context.
        /// </summary>
        void Subscribe(ISessionContext context) {
            var router = context?.RoutingContext;
            if (router == null) {
                return;
            }
            var domains = NetManager.Instance.Domains;
            domains.DomainRegistered += OnDomainRegistered;
            domains.DomainUnregistered += OnDomainUnregistered;
            domains.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
            domains.DomainNameChanged += OnDomainNameChanged;
            domains.DomainLayersChanged += OnDomainLayersChanged;
            domains.DomainGroupChanged += OnDomainGroupChanged;
            var server = router.RoutingServer;
            server.RouteMade += OnRouteMade;
            server.RouteUnmade += OnRouteUnmade;
        }
        void Unsubscribe(ISessionContext context) {
            var router = context?.RoutingContext;
            if (router == null) {
                return;
            }
            var domains = NetManager.Instance.Domains;
            domains.DomainRegistered -= OnDomainRegistered;
            domains.DomainUnregistered -= OnDomainUnregistered;
            domains.DomainNetworkStatusChanged -= OnDomainNetworkStatusChanged;
            domains.DomainNameChanged -= OnDomainNameChanged;
            domains.DomainLayersChanged -= OnDomainLayersChanged;
            domains.DomainGroupChanged -= OnDomainGroupChanged;
            var server = router.RoutingServer;
            server.RouteMade -= OnRouteMade;
            server.RouteUnmade -= OnRouteUnmade;
        }
        /// <summary>
        /// The four structural domain events only queue a RefreshEventType value and drop their
        /// arguments, because DomainRefreshHandler ignores item contents.
        /// </summary>
        void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e) {
            domainBatcher?.AddData(DomainRefreshHandler.RefreshEventType.DomainRegistered);
        }
        void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e) {
            domainBatcher?.AddData(DomainRefreshHandler.RefreshEventType.DomainUnregistered);
        }
        /// <summary>
        /// Network status and name changes queue the arguments themselves, because their handlers
        /// pass each change on to the session.
        /// </summary>
        void OnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e) {
            domainBatcher?.AddData(e);
        }
        void OnDomainNameChanged(object sender, NameChangedEventArgs<Address> e) {
            domainBatcher?.AddData(e);
        }
        void OnDomainLayersChanged(object sender, LayersEventArgs<Address> e) {
            domainBatcher?.AddData(DomainRefreshHandler.RefreshEventType.DomainLayersChanged);
        }
        void OnDomainGroupChanged(object sender, DomainGroupingEventArgs e) {
            domainBatcher?.AddData(DomainRefreshHandler.RefreshEventType.DomainGroupChanged);
        }
        /// <summary>
        /// Route events are wrapped so each kind has its own runtime type and lands in its own run
        /// in Dispatch.
        /// </summary>
        void OnRouteMade(object sender, RouteEventArgs e) {
            routeBatcher?.AddData(new RouteMadeHandler.RouteMadeEvent(e.Route));
        }
        void OnRouteUnmade(object sender, RouteEventArgs e) {
            routeBatcher?.AddData(new RouteUnmadeHandler.RouteUnmadeEvent(e.Route));
        }
        void Dispatch(object[] items, List<UpdateHandler> handlers) {
            var current = Session;
            // Whole batches are discarded while there is no session or its
            // ClearRegistryAndReplaceBuilder flag is false.
            if (current == null || !current.ClearRegistryAndReplaceBuilder) {
                return;
            } 
            bool refreshed = false;
            for (int start = 0; start < items.Length;) {
                var matcher = new TypeMatcher();
                matcher.type = items[start].GetType();
                // Extends the run while the next item has exactly the same runtime type; e.g.
                // [Registered, Unregistered, name change, Registered] gives runs of lengths 2, 1
                // and 1, since both enum values share the type RefreshEventType.
                int end = start + 1; for (; end < items.Length && items[end].GetType() == matcher.type; end++) { }
                var handler = handlers.Find(matcher.Matches);
                // Runs with no accepting handler are skipped. In the example the refresh run
                // returns true, so the name change run and the last refresh run are ignored.
                if (handler != null && (!refreshed || !handler.SkipAfterRefresh)) {
                    refreshed |= handler.Handle(new ArraySegment<object>(items, start, end - start), current);
                }
                start = end;
            }
        }
        protected override void Dispose(bool canDisposeManagedResources) {
            try {
                if (canDisposeManagedResources) {
                    if (domainBatcher != null) {
                        domainBatcher.Dispose();
                        domainBatcher = null;
                    }
                    if (routeBatcher != null) {
                        routeBatcher.Dispose();
                        routeBatcher = null;
                    }
                }
                // Runs regardless of canDisposeManagedResources and before Session is cleared,
                // because the session's context is needed to find the events to detach.
                Unsubscribe(Session?.Context);
                Session = null;
            } finally {
                base.Dispose(canDisposeManagedResources);
            }
        }
        void ProcessDomainBatch(object[] items) {
            Dispatch(items, domainHandlers);
        }
        void ProcessRouteBatch(object[] items) {
            Dispatch(items, routeHandlers);
        }
        /// <summary>
        /// Carries the run's type into the predicate passed to List.Find.
        /// </summary>
        sealed class TypeMatcher {
            public Type type;
            public TypeMatcher() {}
            internal bool Matches(UpdateHandler handler) {
                return handler.CanHandle(this.type);
            }
        }
    }
    /// <summary>
    /// Handle returns true when it has refreshed the whole session, which lets Dispatch skip later
    /// runs whose handler sets SkipAfterRefresh.
    /// </summary>
    internal abstract class UpdateHandler {
        public abstract bool CanHandle(Type type);
        public abstract bool SkipAfterRefresh { get; }
        public abstract bool Handle(IEnumerable<object> items, VectorLayoutEditorSerializer session); 
    }
} 
