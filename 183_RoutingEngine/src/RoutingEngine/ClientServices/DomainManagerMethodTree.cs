/*
 * Connects one query session to domain manager and routing server events, queuing them in two
 * batchers and replaying each batch through a list of handlers. Domain registration,
 * unregistration, layer and group changes are queued as RefreshEventType values, while name and
 * network status changes queue their event args and route events queue RouteMadeEvent or
 * RouteUnmadeEvent wrappers. ProcessBatch splits a batch into runs of the same runtime type and
 * gives each run to the first handler that accepts it, skipping refresh-covered handlers once a
 * refresh has run in that batch. Dispose stops the batchers, detaches every subscription and drops
 * the session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Обработчик событий и обёртка для методов сессии. </summary> 
    internal sealed class DomainManagerMethodTree : DisposableObject
    {
        public DomainManagerMethodTree(QuerySession session)
        {
            // Session may be null; then no events are subscribed, and ProcessBatch does nothing.
            Session = session;
            domainEventHandlers =
                new List<SessionEventsHandler>
                {
                    new NameChangedEventsHandler(),
                    new NetworkStatusEventsHandler(),
                    new RefreshEventsHandler()
                };
            routeEventHandlers =
                new List<SessionEventsHandler>
                {
                    new RouteMadeEventsHandler(), new RouteUnmadeEventsHandler()
                };
            domainEventsBatcher =
                new Batcher<object>("QuerySessionMaintainer.Domains",
                                    action: ProcessDomainEvents,
                                    maximumQueueCount: 1000);
            routeEventsBatcher =
                new Batcher<object>("QuerySessionMaintainer.Routes",
                                    maximumQueueCount: 50,
                                    action: ProcessRouteEvents);
            // Subscribed last so that both batchers already exist; an event raised earlier would
            // find a null batcher and be dropped.
            Subscribe(Session?.Context);
        }
        public QuerySession Session { get; private set; }

        private void Subscribe(ISessionContext context)
        {
            IRoutingContext routingContext = context?.RoutingContext;
            // Without a routing context nothing is attached, and Unsubscribe likewise skips
            // detaching.
            if (routingContext == null)
            {
                return;
            }
            DomainsManager domains =
                routingContext.NetManager.Domains;
            domains.DomainRegistered +=
                OnDomainRegistered;
            domains.DomainUnregistered +=
                OnDomainUnregistered;
            domains.DomainNetworkStatusChanged +=
                OnDomainNetworkStatusChanged;
            domains.DomainNameChanged +=
                OnDomainNameChanged;
            domains.DomainLayersChanged +=
                OnDomainLayersChanged;
            domains.DomainGroupChanged +=
                OnDomainGroupChanged;
            RoutingServer routingServer = routingContext.RoutingServer;
            routingServer.RouteMade +=
                OnRouteMade;
            routingServer.RouteUnmade +=
                OnRouteUnmade;
        }

        private void Unsubscribe(ISessionContext context)
        {
            IRoutingContext routingContext = context?.RoutingContext;
            if (routingContext == null)
            {
                return;
            }
            DomainsManager domains =
                routingContext.NetManager.Domains;
            domains.DomainRegistered -=
                OnDomainRegistered;
            domains.DomainUnregistered -=
                OnDomainUnregistered;
            domains.DomainNetworkStatusChanged -=
                OnDomainNetworkStatusChanged;
            domains.DomainNameChanged -=
                OnDomainNameChanged;
            domains.DomainLayersChanged -=
                OnDomainLayersChanged;
            domains.DomainGroupChanged -=
                OnDomainGroupChanged;
            RoutingServer routingServer = routingContext.RoutingServer;
            routingServer.RouteMade -=
                OnRouteMade;
            routingServer.RouteUnmade -=
                OnRouteUnmade;
        }

        private void OnDomainRegistered(
            object sender,
            RegistrationEventArgs<Address> e)
        {
            // Every RefreshEventType value has the same runtime type, so consecutive
            // registrations, unregistrations, layer and group changes fall into one run in
            // ProcessBatch and trigger a single refresh.
            domainEventsBatcher?.AddData(
                RefreshEventsHandler.RefreshEventType.
                                     DomainRegistered);
        }

        private void OnDomainUnregistered(
            object sender,
            RegistrationEventArgs<Address> e)
        {
            // The null-conditional call drops events that arrive after Dispose has cleared the
            // batcher.
            domainEventsBatcher?.AddData(
                RefreshEventsHandler.RefreshEventType.
                                     DomainUnregistered);
        }

        private void OnDomainNetworkStatusChanged(object sender,
                                                  NetworkStatusEventArgs<Address>
                                                      e)
        {
            // Network status args are queued as they are, so NetworkStatusEventsHandler receives
            // the whole run of them.
            domainEventsBatcher?.AddData(
                e);
        }

        private void OnDomainNameChanged(object sender,
                                         NameChangedEventArgs<Address>
                                             e)
        {
            domainEventsBatcher?.AddData(
                e);
        }

        private void OnDomainLayersChanged(object sender,
                                           LayersEventArgs<Address>
                                               e)
        {
            domainEventsBatcher?.AddData(
                RefreshEventsHandler.RefreshEventType.
                                     DomainLayersChanged);
        }

        private void OnDomainGroupChanged(
            object sender,
            DomainGroupingEventArgs e)
        {
            domainEventsBatcher?.AddData(
                RefreshEventsHandler.RefreshEventType.
                                     DomainGroupChanged);
        }

        private void OnRouteMade(object sender,
                                 RouteEventArgs e)
        {
            // Route events go to their own batcher, whose handlers are never covered by a refresh,
            // so once the session check passes each run of made or unmade routes is handled.
            routeEventsBatcher?.AddData(
                new RouteMadeEventsHandler.RouteMadeEvent(
                    e.Route));
        }

        private void OnRouteUnmade(object sender,
                                   RouteEventArgs e)
        {
            routeEventsBatcher?.AddData(
                new RouteUnmadeEventsHandler.RouteUnmadeEvent(
                    e.Route));
        }

        private void ProcessBatch(
            object[] events,
            List<SessionEventsHandler> handlers)
        {
            QuerySession session = Session;
            // A null session, or one whose CleanOptionsAndPublishLine is false, discards the whole
            // batch.
            if (session == null
             || !session.CleanOptionsAndPublishLine)
            {
                return;
            }
            // refreshed records whether a handler in this batch returned true; only
            // RefreshEventsHandler does.
            int groupStart = 0;
            bool refreshed = false;
            while (groupStart < events.Length)
            {
                Type eventType =
                    events[groupStart].GetType();
                int groupEnd =
                    groupStart + 1;
                // Extends the run while the next event has exactly the same runtime type;
                // subclasses count as different types.
                while (groupEnd
                    < events.Length
                    && events[groupEnd]
                                       .GetType()
                    == eventType)
                {
                    groupEnd++;
                }
                // The first handler whose CanHandle accepts the type wins; a run with no handler
                // is dropped.
                SessionEventsHandler handler =
                    handlers.Find(
                        candidate =>
                            candidate.CanHandle(
                                eventType));
                // Example: [DomainRegistered, name args, name args, network args] gives three
                // runs; the refresh run sets refreshed, so the name and network runs, both covered
                // by refresh, are skipped. In the reverse order the name and network runs come
                // first and are handled before the refresh.
                if (handler != null
                 && (!refreshed || !handler.IsCoveredByRefresh))
                {
                    // The segment covers events from groupStart to groupEnd - 1; with groupStart 2
                    // and groupEnd 5 it holds three events.
                    refreshed |= handler.Handle(
                        new ArraySegment<object>(
                            events,
                            groupStart,
                            groupEnd
                          - groupStart),
                        session);
                }
                groupStart = groupEnd;
            }
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Batchers are disposed and cleared only on explicit disposal; the subscriptions
                // are removed in either case.
                if (canDisposeManagedResources)
                {
                    if (domainEventsBatcher != null)
                    {
                        domainEventsBatcher.Dispose();
                        domainEventsBatcher = null;
                    }
                    if (routeEventsBatcher != null)
                    {
                        routeEventsBatcher.Dispose();
                        routeEventsBatcher = null;
                    }
                }
                // Unsubscribe reads Session before it is cleared; clearing it first would leave
                // every handler attached.
                Unsubscribe(Session?.Context);
                Session = null;
            }
            finally
            {
                // base.Dispose runs even if disposing a batcher or unsubscribing throws.
                base.Dispose(canDisposeManagedResources);
            }
        }

        #region Private members.

        private void
            ProcessDomainEvents(object[] events)
        {
            ProcessBatch(events,
                         domainEventHandlers);
        }

        private void ProcessRouteEvents(
            object[] events)
        {
            ProcessBatch(events,
                         routeEventHandlers);
        }


        /// <summary>
        /// Set to null by Dispose, which the event handlers check before queuing.
        /// </summary>
        private Batcher<object> domainEventsBatcher;
        private Batcher<object>
            routeEventsBatcher;

        /// <summary>
        /// Order matters here, since ProcessBatch uses the first handler that accepts a type.
        /// </summary>
        private readonly List<SessionEventsHandler>
            domainEventHandlers;
        private readonly List<SessionEventsHandler>
            routeEventHandlers;

        #endregion
    }
}
