/*
 * Keeps a query session current by turning domain and routing-server events into queued actions
 * and applying them to the session in batches. The constructor subscribes handlers to the shared
 * domains manager and to the router's routing server. Each handler only enqueues an object on one
 * of two batchers, one for domain changes and one for route changes. When a batcher delivers a
 * batch, ConsumeActions splits it into runs of same-typed actions and hands each run to the first
 * consumer whose CanConsume accepts that type. Dispose stops the batchers, unsubscribes and drops
 * the session.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;

namespace RoutingEngine.ClientServices
{
    internal sealed class QuerySessionMaintainer : PRIRORA.UtilsLib.DisposableObject
    {
        /// <summary>
        /// Set to null by Dispose; the handlers use ?. so an event arriving after disposal is
        /// dropped.
        /// </summary>
        private PRIRORA.UtilsLib.Batcher<object> domainBatcher;
        private PRIRORA.UtilsLib.Batcher<object> routeBatcher;
        private readonly List<QueryStateActionConsumer> domainConsumers;
        private readonly List<QueryStateActionConsumer> routeConsumers;
        private ComponentResolverDirectoryManager session;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="QuerySessionMaintainer"/> class when given an <see cref="ComponentResolverDirectoryManager"/> over which it will operate
        /// </summary>
        /// <param name="session">The <see cref="ComponentResolverDirectoryManager"/> that this <see cref="QuerySessionMaintainer"/> refreshes</param>
        public QuerySessionMaintainer(ComponentResolverDirectoryManager session)
        {
            Session = session;

            // Order matters: ConsumeActions uses List.Find, so the first consumer in this list
            // that accepts a type wins.
            domainConsumers = new List<QueryStateActionConsumer>()
            {
                new DomainNameChangedConsumer(),
                new DomainNetworkStatusConsumer(),
                new RefreshEventConsumer()
            };

            routeConsumers = new List<QueryStateActionConsumer>()
            {
                new RouteMadeConsumer(),
                new RouteUnmadeConsumer()
            };

            // Each batcher calls back with the gathered actions as an object array; domain batches
            // go to domainConsumers and route batches to routeConsumers.
            domainBatcher = new PRIRORA.UtilsLib.Batcher<object>(nameof(QuerySessionMaintainer) + ".Domains", null, ConsumeDomainActions, 1000);
            routeBatcher = new PRIRORA.UtilsLib.Batcher<object>(nameof(QuerySessionMaintainer) + ".Routes", null, ConsumeRouteActions, 50);

            // When the session, its context or the context's router is null, no handlers are
            // attached and no batch is ever produced.
            AddEventHandlers(Session?.Context);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the <see cref="ComponentResolverDirectoryManager"/> this <see cref="QuerySessionMaintainer"/> refreshes.
        /// </summary>
        /// <value>A <see cref="ComponentResolverDirectoryManager"/>, or null if no query session exists.</value>
        public ComponentResolverDirectoryManager Session { get => session; private set => session = value; }

        #endregion

        #region Private Helpers
        /// <summary>
        /// Domain events come from the process-wide NetManager.Instance.Domains and route events
        /// from the router's RoutingServer; neither is attached without a router.
        /// </summary>
        private void AddEventHandlers(PRIRORA.RoutingEngine.ClientServices.ISessionContext context)
        {
            PRIRORA.RoutingEngine.Router router = context?.RoutingContext;

            if (router is null)
            {
                return;
            }


            PRIRORA.SolraLor.Domains.DomainsManager domains = NetManager.Instance.Domains;

            domains.DomainRegistered += new EventHandler<RegistrationEventArgs<Address>>(OnDomainRegistered);
            domains.DomainUnregistered += new EventHandler<RegistrationEventArgs<Address>>(OnDomainUnregistered);
            domains.DomainNetworkStatusChanged += new EventHandler<NetworkStatusEventArgs<Address>>(OnDomainNetworkStatusChanged);
            domains.DomainNameChanged += new EventHandler<NameChangedEventArgs<Address>>(OnDomainNameChanged);
            domains.DomainLayersChanged += new EventHandler<LayersEventArgs<Address>>(OnDomainLayersChanged);
            domains.DomainGroupChanged += new EventHandler<PRIRORA.SolraLor.Groups.DomainGroupingEventArgs>(OnDomainGroupChanged);

            PRIRORA.RoutingEngine.RoutingServer routingServer = router.RoutingServer;

            routingServer.RouteMade += new EventHandler<PRIRORA.RoutingEngine.RouteEventArgs>(OnRouteMade);
            routingServer.RouteUnmade += new EventHandler<PRIRORA.RoutingEngine.RouteEventArgs>(OnRouteUnmade);
        }

        /// <summary>
        /// The new delegates compare equal to the ones added because they wrap the same method on
        /// the same instance, so -= removes the earlier subscriptions.
        /// </summary>
        private void RemoveEventHandlers(PRIRORA.RoutingEngine.ClientServices.ISessionContext context)
        {
            PRIRORA.RoutingEngine.Router router = context?.RoutingContext;

            if (router is null)
            {
                return;
            }


            PRIRORA.SolraLor.Domains.DomainsManager domains = NetManager.Instance.Domains;

            domains.DomainRegistered -= new EventHandler<RegistrationEventArgs<Address>>(OnDomainRegistered);
            domains.DomainUnregistered -= new EventHandler<RegistrationEventArgs<Address>>(OnDomainUnregistered);
            domains.DomainNetworkStatusChanged -= new EventHandler<NetworkStatusEventArgs<Address>>(OnDomainNetworkStatusChanged);
            domains.DomainNameChanged -= new EventHandler<NameChangedEventArgs<Address>>(OnDomainNameChanged);
            domains.DomainLayersChanged -= new EventHandler<LayersEventArgs<Address>>(OnDomainLayersChanged);
            domains.DomainGroupChanged -= new EventHandler<PRIRORA.SolraLor.Groups.DomainGroupingEventArgs>(OnDomainGroupChanged);

            PRIRORA.RoutingEngine.RoutingServer routingServer = router.RoutingServer;

            routingServer.RouteMade -= new EventHandler<PRIRORA.RoutingEngine.RouteEventArgs>(OnRouteMade);
            routingServer.RouteUnmade -= new EventHandler<PRIRORA.RoutingEngine.RouteEventArgs>(OnRouteUnmade);
        }

        /// <summary>
        /// Registration, layer and group events keep no event data: each becomes a RefreshEventType
        /// value. Because they all share that enum type, adjacent ones fall into one run for
        /// RefreshEventConsumer.
        /// </summary>
        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            domainBatcher?.AddData(RefreshEventConsumer.RefreshEventType.DomainRegistered);
        }

        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            domainBatcher?.AddData(RefreshEventConsumer.RefreshEventType.DomainUnregistered);
        }

        /// <summary>
        /// Name and network status events are queued with their args, because their consumers pass
        /// the args on to the session.
        /// </summary>
        private void OnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e)
        {
            domainBatcher?.AddData(e);
        }

        private void OnDomainNameChanged(object sender, NameChangedEventArgs<Address> e)
        {
            domainBatcher?.AddData(e);
        }

        private void OnDomainLayersChanged(object sender, LayersEventArgs<Address> e)
        {
            domainBatcher?.AddData(RefreshEventConsumer.RefreshEventType.DomainLayersChanged);
        }

        private void OnDomainGroupChanged(object sender, PRIRORA.SolraLor.Groups.DomainGroupingEventArgs e)
        {
            domainBatcher?.AddData(RefreshEventConsumer.RefreshEventType.DomainGroupChanged);
        }

        /// <summary>
        /// Made and unmade routes are wrapped in distinct types so they land in separate runs.
        /// </summary>
        private void OnRouteMade(object sender, PRIRORA.RoutingEngine.RouteEventArgs e)
        {
            routeBatcher?.AddData(new RouteMadeConsumer.RouteMadeAction(e.Route));
        }

        private void OnRouteUnmade(object sender, PRIRORA.RoutingEngine.RouteEventArgs e)
        {
            routeBatcher?.AddData(new RouteUnmadeConsumer.RouteUnmadeAction(e.Route));
        }
        /// <summary>
        /// The whole batch is dropped when there is no session or its
        /// ReplaceComponentAndReplaceDomain flag is false.
        /// </summary>
        private void ConsumeActions(object[] actions, List<QueryStateActionConsumer> consumers)
        {
            ComponentResolverDirectoryManager comp = Session;


            if (comp is null || !(comp.ReplaceComponentAndReplaceDomain))
            {
                return;
            }

            int i = 0;
            bool hasRefreshed = false;

            // Example: NameChanged, NameChanged, RefreshEventType, NetworkStatus gives runs [0,2),
            // [2,3) and [3,4). The name run is consumed and returns false. The refresh run returns
            // true, setting hasRefreshed. The network status run is then skipped because its
            // consumer reports RefreshesSession. A run whose type has no consumer is skipped too.
            while (i < actions.Length)
            {
                //Determine the the Type of the QueryStateActions
                Type type = actions[i].GetType();

                //Determine the number of actions that follow this on of the same type
                int j = i + 1;

                // Only adjacent actions are grouped, so alternating types produce several runs and
                // several Consume calls.
                while (j < actions.Length && actions[j].GetType() == type)
                {
                    ++j;
                }

                //Find a QueryStateActionConsumer that can consume the this type of QueryStateAction from the start index to the one following the end index
                QueryStateActionConsumer consumer = consumers.Find(c => c.CanConsume(type));

                if (!(consumer is null) && !(hasRefreshed && consumer.RefreshesSession))
                {

                    // The ArraySegment passes the run without copying the array; |= keeps
                    // hasRefreshed true once any consumer reports a change.
                    hasRefreshed |= consumer.Consume(new ArraySegment<object>(actions, i, j - i), comp);
                }

                //Advance i up to the start of the next set or the end
                i = j;
            }
        }

        #endregion

        #region DisposableObject Overrides

        /// <summary>
        /// Batchers are disposed only on the managed path, but handlers are removed and Session
        /// cleared in both cases. RemoveEventHandlers must run before Session is nulled because it
        /// reads Session.Context. base.Dispose runs even if these steps throw.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // dispose of batching mechanism
                    if (!(domainBatcher is null))
                    {
                        domainBatcher.Dispose();
                        domainBatcher = null;
                    }

                    // dispose of batching mechanism
                    if (!(routeBatcher is null))
                    {
                        routeBatcher.Dispose();
                        routeBatcher = null;
                    }
                }

                // remove event handlers
                RemoveEventHandlers(Session?.Context);

                Session = null;
            }
            finally { base.Dispose(canDisposeManagedResources); }

        }

        #endregion

        private void ConsumeDomainActions(object[] actions)
        {
            ConsumeActions(actions, domainConsumers);
        }

        private void ConsumeRouteActions(object[] actions)
        {
            ConsumeActions(actions, routeConsumers);
        }

    }
}
