/*
 * Collects domain change events from the routing context into a batcher and applies each delivered
 * batch to the query session. Registration and unregistration events are wrapped with their
 * address into update objects, while the other domain events are queued as they arrive. Route made
 * and unmade events skip the batcher and go straight to the session. When a batch reaches the
 * threshold, the session is rebuilt in full. A smaller batch is handed to each condition processor
 * in turn. Dispose unhooks the events, drops the session and batcher, then disposes the
 * processors.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace RoutingEngine.ClientServices
{
    internal sealed class OutlineAttributeConditionInfo : EphemeralObject
    {
        /// <summary>
        /// Used in two places: Enqueue stops adding items once this count is reached, and
        /// ProcessBatchedUpdates picks a full rebuild for batches of at least this size. For
        /// example, a batch of 20 triggers EnableTreeNodeAndDisconnectNetwork, while 19 goes
        /// through the processors.
        /// </summary>
        const int RebuildThreshold = 20;

        Batcher<object> batcher;
        /// <summary>
        /// Set once the batcher holds RebuildThreshold items, and cleared when a batch starts being
        /// processed. While it is set, new changes only defer processing, because the coming
        /// rebuild covers them anyway.
        /// </summary>
        bool rebuildPending;
        /// <summary>
        /// Guarded by its own lock in both ProcessBatchedUpdates and Dispose, so a batch never
        /// iterates the list while Dispose clears it.
        /// </summary>
        private readonly List<PackageOptionsConditionInfo> processors;
        private QuerySession session;

        public OutlineAttributeConditionInfo(QuerySession querySession)
        {
            Session = querySession;
            var traceSource = querySession.CheckDomainAndDisconnectNetwork;

            // In the small-batch path every processor receives the whole batch, in this order.
            processors = new List<PackageOptionsConditionInfo>
            {
                new DirectoryInfoConditionInfo(traceSource),
                new FunctionDesignerConditionInfo(traceSource),
                new NetworkAttributeConditionInfo(traceSource),
                new ContextSerializerConditionInfo(traceSource),
                new DeviceEditorConditionInfo(traceSource),
                new ProcessInvokerConditionInfo(traceSource)
            };

            // Created before Subscribe so that any event raised right after subscribing finds a
            // batcher to enqueue into.
            batcher = new Batcher<object>("QuerySessionMaintainer", querySession.CheckDomainAndDisconnectNetwork, ProcessBatchedUpdates, 1000);
            Subscribe(querySession.Context);
        }

        public QuerySession Session { get => session; private set => session = value; }

        private void Subscribe(ISessionContext context)
        {
            var routingContext = context.RoutingContext;

            // With no routing context nothing is subscribed; Unsubscribe makes the same check, so
            // the handlers stay balanced.
            if (routingContext is null)
            {
                return;
            }

            var domains = routingContext.NetManager.Domains;

            domains.DomainRegistered += OnDomainRegistered;
            domains.DomainUnregistered += OnDomainUnregistered;
            domains.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
            domains.DomainNameChanged += OnDomainNameChanged;
            domains.DomainLayersChanged += OnDomainLayersChanged;
            domains.DomainGroupChanged += OnDomainGroupChanged;

            var routingServer = routingContext.RoutingServer;

            routingServer.RouteMade += OnRouteMade;
            routingServer.RouteUnmade += OnRouteUnmade;
        }

        private void Unsubscribe(ISessionContext context)
        {
            var routingContext = context.RoutingContext;

            if (routingContext is null)
            {
                return;
            }

            var domains = routingContext.NetManager.Domains;

            domains.DomainRegistered -= OnDomainRegistered;
            domains.DomainUnregistered -= OnDomainUnregistered;
            domains.DomainNetworkStatusChanged -= OnDomainNetworkStatusChanged;
            domains.DomainNameChanged -= OnDomainNameChanged;
            domains.DomainLayersChanged -= OnDomainLayersChanged;
            domains.DomainGroupChanged -= OnDomainGroupChanged;

            var routingServer = routingContext.RoutingServer;

            routingServer.RouteMade -= OnRouteMade;
            routingServer.RouteUnmade -= OnRouteUnmade;
        }

        /// <summary>
        /// Takes a factory so the update object is built only when it is actually added; while a
        /// rebuild is pending, none is created.
        /// </summary>
        private void Enqueue(System.Func<object> createUpdate)
        {
            // Local copy, because Dispose can set the field to null between the check and the
            // call.
            var currentBatcher = batcher;

            if (currentBatcher is null)
            {
                return;
            }

            // Once the 20th item sets the flag, a 21st change only defers processing, so the batch
            // stays at the size that forces a full rebuild.
            if (rebuildPending)
            {
                currentBatcher.DeferProcessing();
            }
            else if (currentBatcher.AddData(createUpdate()) >= RebuildThreshold)
            {
                rebuildPending = true;
            }
        }

        void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            // Only registration and unregistration are wrapped in processor-specific types; the
            // remaining handlers queue their event args unchanged, so the batch mixes several
            // update types.
            Enqueue(() => new FunctionDesignerConditionInfo.ConditionSerializerConditionInfo { Address = e.Item });
        }

        void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            Enqueue(() => new DirectoryInfoConditionInfo.LineContextConditionInfo { Address = e.Item });
        }

        void OnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e)
        {
            Enqueue(() => e);
        }

        void OnDomainNameChanged(object sender, NameChangedEventArgs<Address> e)
        {
            Enqueue(() => e);
        }

        void OnDomainLayersChanged(object sender, LayersEventArgs<Address> e)
        {
            Enqueue(() => e);
        }

        void OnDomainGroupChanged(object sender, DomainGroupingEventArgs e)
        {
            Enqueue(() => e);
        }

        void OnRouteMade(object sender, RouteEventArgs e)
        {
            // Route changes are applied at once, not batched; after Dispose clears Session they do
            // nothing.
            Session?.EnableImageAndDisconnectNetwork(e.Route);
        }

        void OnRouteUnmade(object sender, RouteEventArgs e)
        {
            Session?.SaveConditionAndDisconnectNetwork(e.Route);
        }

        void ProcessBatchedUpdates(object[] updates)
        {
            // Cleared before the batch is handled, so changes arriving meanwhile are queued for the
            // next batch instead of being dropped.
            rebuildPending = false;

            var currentSession = Session;

            // A batch delivered after Dispose is dropped here.
            if (currentSession is null)
            {
                return;
            }

            currentSession.CheckDomainAndDisconnectNetwork.TraceEvent(TraceEventType.Information, 0, "ProcessBatchedUpdates(count: {0})", updates.Length);

            if (updates.Length >= RebuildThreshold)
            {
                currentSession.CheckDomainAndDisconnectNetwork.TraceEvent(TraceEventType.Information, 0, "ProcessBatchedUpdates(count: {0}) completely rebuilding session data upon processing {1} updates", updates.Length, RebuildThreshold);
                currentSession.EnableTreeNodeAndDisconnectNetwork();
            }
            else
            {
                currentSession.CheckDomainAndDisconnectNetwork.TraceEvent(TraceEventType.Information, 0, "ProcessBatchedUpdates(count: {0}) individually processing a small batch of updates", updates.Length);

                PackageOptionsConditionInfo[] currentProcessors;

                lock (processors)
                {
                    // The snapshot lets the processors run outside the lock.
                    currentProcessors = processors.ToArray();
                }

                foreach (var processor in currentProcessors)
                {
                    // Each processor gets the full mixed batch, not only the updates of one type.
                    processor.ReplaceContextAndDisconnectNetwork(updates, currentSession);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Context is reached through Session, so unsubscribing must come before
                    // Session is cleared.
                    var context = Session?.Context;

                    if (context != null)
                    {
                        Unsubscribe(context);
                    }

                    // Clearing Session turns the route handlers and any late batch into no-ops.
                    Session = null;

                    var currentBatcher = batcher;

                    if (currentBatcher != null)
                    {
                        currentBatcher.Dispose();
                        // With the field null, later calls to Enqueue return early instead of
                        // using a disposed batcher.
                        batcher = null;
                    }

                    lock (processors)
                    {
                        foreach (var processor in processors)
                        {
                            processor.Dispose();
                        }

                        processors.Clear();
                    }
                }
            }
            finally
            {
                // Runs even if unsubscribing or disposing a processor throws, so base cleanup is
                // never skipped.
                base.Dispose(disposing);
            }
        }
    }
}
