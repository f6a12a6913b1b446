/*
 * Collects domain and route change events for one query session and delivers them to the session's
 * handlers in batches. Handlers subscribed in AttachEvents wrap or forward each event into one of
 * two Batcher instances. Each batcher later calls ProcessDomainUpdates or ProcessRouteUpdates with
 * an object array. ProcessUpdates splits that array into runs of consecutive same-type updates and
 * gives each run to the first processor in the matching list whose CanProcess accepts the type.
 * Events are subscribed on the shared NetManager.Instance.Domains and the session's RoutingServer,
 * so Dispose must detach them before it clears the session context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Queues (or processes immediately as appropriate) updates that must be provided to maintaining query sessions
    /// </summary>
    internal sealed class ControlProviderActivityQueue : DisposableObject
    {
        /// <summary>
        /// Not readonly because Dispose disposes and nulls both batchers; the event handlers use
        /// ?., so an event arriving after that is dropped.
        /// </summary>
        private Batcher<object> domainUpdatesBatcher;
        private Batcher<object> routeUpdatesBatcher;

        /// <summary>
        /// Order matters: ProcessUpdates uses List.Find, so the first processor whose CanProcess
        /// accepts an update type handles it.
        /// </summary>
        private readonly IEnumerable<UpdatesProcessor> domainProcessors;
        private readonly IEnumerable<UpdatesProcessor> routeProcessors;
        private IHandlesRoutingServerUpdates routingServerUpdatesHandler;
        private IHandlesDomainManagerUpdates domainManagerUpdatesHandler;
        private ISessionContext sessionContext;

        /// <summary>Initializes the instance.</summary>
        /// <param name="routingHandler">Object to receive <see cref="RoutingServer" /> updates</param>
        /// <param name="domainHandler">Object to receive <see cref="DomainManager" /> updates</param>
        /// <param name="context"><see cref="QuerySession"/></param>
        public ControlProviderActivityQueue(IHandlesRoutingServerUpdates routingHandler, IHandlesDomainManagerUpdates domainHandler, ISessionContext context)
        {
            RoutingServerUpdatesHandler = routingHandler;
            DomainManagerUpdatesHandler = domainHandler;
            SessionContext = context;
            domainProcessors = new List<DomainManagerUpdatesProcessor>()
                                        {
                                            new DomainNameUpdatesProcessor(),
                                            new DomainStatusUpdatesProcessor(),
                                            new DomainRegistrationUpdatesProcessor(),
                                        };
            routeProcessors = new List<RoutingServerUpdatesProcessor>()
                                                       {
                                                           new DialogSettingsActivityQueue(),
                                                           new ServerScopeActivityQueue(),
                                                       };

            // The batchers are created before AttachEvents so that events raised right after
            // subscription are queued rather than dropped by the ?. in the handlers; the two
            // differ only in name, callback and final argument.
            domainUpdatesBatcher = new Batcher<object>("QuerySessionMaintainer.Domains", SessionContext?.Trace, ProcessDomainUpdates, 1000);
            routeUpdatesBatcher = new Batcher<object>("QuerySessionMaintainer.Routes", SessionContext?.Trace, ProcessRouteUpdates, 50);

            AttachEvents();
        }

        /// <summary>
        /// The object that receives <see cref="RoutingServer" /> updates.
        /// </summary>
        public IHandlesRoutingServerUpdates RoutingServerUpdatesHandler
        {
            get { return routingServerUpdatesHandler; }
            private set { routingServerUpdatesHandler = value; }
        }

        /// <summary>
        /// The object that receives <see cref="DomainManager" /> updates.
        /// </summary>
        public IHandlesDomainManagerUpdates DomainManagerUpdatesHandler
        {
            get { return domainManagerUpdatesHandler; }
            private set { domainManagerUpdatesHandler = value; }
        }

        /// <summary>
        /// <see cref="QuerySession" />
        /// </summary>
        public ISessionContext SessionContext
        {
            get { return sessionContext; }
            private set { sessionContext = value; }
        }

        // setup the events attachment
        private void AttachEvents()
        {
            // Without a routing context nothing is subscribed, not even the domain events, and
            // DetachEvents returns early on the same test.
            var router = SessionContext?.RoutingContext;
            if (router == null)
            {
                return;
            }

            // NetManager.Instance.Domains is shared by every instance, so each subscription here
            // holds a reference to this object until DetachEvents removes it.
            var domains = NetManager.Instance.Domains;
            domains.DomainRegistered += OnDomainRegistered;
            domains.DomainUnregistered += OnDomainUnregistered;
            domains.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
            domains.DomainNameChanged += OnDomainNameChanged;
            domains.DomainLayersChanged += OnDomainLayersChanged;
            domains.DomainGroupChanged += OnDomainGroupChanged;
            var routingServer = router.RoutingServer;
            routingServer.RouteMade += OnRouteMade;
            routingServer.RouteUnmade += OnRouteUnmade;
        }

        // disconnect the events
        private void DetachEvents()
        {
            // Depends on SessionContext still being set; Dispose calls this before clearing it,
            // otherwise the handlers would stay attached to the shared domain manager.
            var router = SessionContext?.RoutingContext;
            if (router == null)
            {
                return;
            }

            var domains = NetManager.Instance.Domains;
            domains.DomainRegistered -= OnDomainRegistered;
            domains.DomainUnregistered -= OnDomainUnregistered;
            domains.DomainNetworkStatusChanged -= OnDomainNetworkStatusChanged;
            domains.DomainNameChanged -= OnDomainNameChanged;
            domains.DomainLayersChanged -= OnDomainLayersChanged;
            domains.DomainGroupChanged -= OnDomainGroupChanged;
            var routingServer = router.RoutingServer;
            routingServer.RouteMade -= OnRouteMade;
            routingServer.RouteUnmade -= OnRouteUnmade;
        }

        // handlers for the various events
        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            // Registered, unregistered, layers-changed and group-changed events all become
            // DomainManagerUpdate objects. Consecutive ones therefore share one runtime type and
            // reach DomainRegistrationUpdatesProcessor as a single run; only the update type is
            // kept here.
            domainUpdatesBatcher?.Add(new DomainRegistrationUpdatesProcessor.DomainManagerUpdate(DomainRegistrationUpdatesProcessor.UpdateType.DomainRegistered, null));
        }

        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            // Unregistration is the only wrapped event that keeps its args, because
            // DomainRegistrationUpdatesProcessor needs the address.
            domainUpdatesBatcher?.Add(new DomainRegistrationUpdatesProcessor.DomainManagerUpdate(DomainRegistrationUpdatesProcessor.UpdateType.DomainUnregistered, e));
        }

        // Batch these 1 sec also - just delay uptake
        private void OnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e)
        {
            // Status and name changes are queued as their raw event args, whose exact types
            // DomainStatusUpdatesProcessor and DomainNameUpdatesProcessor match.
            domainUpdatesBatcher?.Add(e);
        }

        private void OnDomainNameChanged(object sender, NameChangedEventArgs<Address> e)
        {
            domainUpdatesBatcher?.Add(e);
        }

        private void OnDomainLayersChanged(object sender, LayersEventArgs<Address> e)
        {
            domainUpdatesBatcher?.Add(new DomainRegistrationUpdatesProcessor.DomainManagerUpdate(DomainRegistrationUpdatesProcessor.UpdateType.DomainLayersChanged, null));
        }

        private void OnDomainGroupChanged(object sender, DomainGroupingEventArgs e)
        {
            domainUpdatesBatcher?.Add(new DomainRegistrationUpdatesProcessor.DomainManagerUpdate(DomainRegistrationUpdatesProcessor.UpdateType.DomainGroupChanged, null));
        }

        // Batch these 50 msec also
        private void OnRouteMade(object sender, RouteEventArgs e)
        {
            // Made and unmade routes use different wrapper types, so an alternating sequence such
            // as made, unmade, made becomes three runs handled in arrival order.
            routeUpdatesBatcher?.Add(new DialogSettingsActivityQueue.RouteMadeUpdate(e.Route));
        }

        private void OnRouteUnmade(object sender, RouteEventArgs e)
        {
            routeUpdatesBatcher?.Add(new ServerScopeActivityQueue.RouteUnmadeUpdate(e.Route));
        }

        /// <summary>
        /// Walks the batch once, grouping adjacent updates of identical runtime type and passing
        /// each group as an ArraySegment view over the same array, so processors see updates in the
        /// order they were queued.
        /// </summary>
        private void ProcessUpdates(object[] updates, IEnumerable<UpdatesProcessor> processors, IHandlesUpdates handler)
        {
            var processorList = processors.ToList();
            // Here the batch is not kept anywhere, so its updates are lost rather than retried.
            if (handler == null || !handler.HasValidProcessingData)
            {
                return;
            }

            var start = 0;
            var claimed = false; // <- set once a processor returns true; from then on, processors that skip claimed updates are not called
            // Example with domain processors: [name, name, DomainManagerUpdate, status] gives runs
            // 0-1, 2 and 3. The name processor returns false. DomainRegistrationUpdatesProcessor
            // returns true unless HandleDomainUnregistered returned true, which sets claimed. The
            // status processor is then skipped because domain processors report
            // SkipsClaimedUpdates.
            while (start < updates.Length)
            {
                // A new matcher per run carries the type into Matches, which serves as the
                // List.Find predicate; a null element would throw here at GetType.
                var matcher = new TypeMatcher {type = updates[start].GetType()};

                // Consecutive updates of the same type are handed to a processor together
                int end;
                for (end = start + 1; end < updates.Length && updates[end].GetType() == matcher.type; end++) {}

                // If no processors will process this update, we won't throw
                var processor = processorList.Find(matcher.Matches);
                // Route processors report SkipsClaimedUpdates as false, so this test never skips a
                // route batch.
                if (processor != null && (!claimed || !processor.SkipsClaimedUpdates))
                {
                    // The |= keeps claimed true for the rest of this batch once any processor
                    // returns true; it starts false again on the next call.
                    claimed |= processor.Process(new ArraySegment<object>(updates, start, end - start), handler);
                }

                start = end;
            }
        }

        /// <summary>
        /// <see cref="DisposableObject.Dispose(bool)" />
        /// </summary>
        /// <param name="canDisposeManagedResources"><see cref="DisposableObject.Dispose(bool)" /></param>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Detaching comes first and outside the managed-resources test, so subscriptions
                // are removed whichever value canDisposeManagedResources has.
                DetachEvents();

                if (canDisposeManagedResources)
                {
                    // Nulling the batchers makes later event handlers, through ?., do nothing.
                    if (domainUpdatesBatcher != null)
                    {
                        domainUpdatesBatcher.Dispose();
                        domainUpdatesBatcher = null;
                    }

                    if (routeUpdatesBatcher != null)
                    {
                        routeUpdatesBatcher.Dispose();
                        routeUpdatesBatcher = null;
                    }
                }

                RoutingServerUpdatesHandler = null;
                DomainManagerUpdatesHandler = null;
                SessionContext = null;
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        private void ProcessDomainUpdates(object[] updates)
        {
            // Callback given to the domain batcher in the constructor; the handler is read at call
            // time, so after Dispose it is null and ProcessUpdates returns early.
            ProcessUpdates(updates, domainProcessors, DomainManagerUpdatesHandler);
        }

        private void ProcessRouteUpdates(object[] updates)
        {
            ProcessUpdates(updates, routeProcessors, RoutingServerUpdatesHandler);
        }

        /// <summary>
        /// Holds the current run's type so an instance method can serve as the Predicate for
        /// List.Find.
        /// </summary>
        private sealed class TypeMatcher
        {
            public Type type;
            internal bool Matches(UpdatesProcessor processor)
            {
                return processor.CanProcess(type);
            }
        }
    }
}
