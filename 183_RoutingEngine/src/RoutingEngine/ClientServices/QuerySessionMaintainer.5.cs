/*
 * Keeps a query session in step with local network changes by subscribing, in the constructor, to
 * the domain events and route events of the session's routing context. Domain events become update
 * objects queued in a batcher, which later hands the collected array to ProcessBatchedUpdates;
 * route events call the session directly. A batch below the threshold goes to each registered
 * updater in list order, while a larger batch triggers one full rebuild of the session. Dispose
 * unsubscribes, clears the session, disposes the batcher and then each updater.
 */
namespace RoutingEngine.ClientServices
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Groups;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Encapsulates logic that monitors local network state changes and updates the specified <see cref="QuerySession"/>
    /// to keep it in sync with those changes.
    /// </summary>
    internal sealed class QuerySessionMaintainer : DisposableObject
    {
        /// <summary>
        /// Batch size at which individual updating gives way to a full rebuild; EnqueueUpdate
        /// compares against the same value, so once AddData reports 20 or more, later events are no
        /// longer added.
        /// </summary>
        private const int RebuildThreshold = 20;
        /// <summary>
        /// Set to null during disposal; EnqueueUpdate reads it into a local and skips queuing when
        /// it is null, so events raised during or after Dispose are ignored.
        /// </summary>
        private Batcher<object> batcher;
        /// <summary>
        /// Set once the batch reaches the threshold; while set, further events are dropped, since
        /// the coming rebuild covers them. Cleared when a batch starts being processed.
        /// </summary>
        private bool rebuildPending;
        /// <summary>
        /// Updaters run in this order on each small batch; access is locked because processing
        /// copies the list while Dispose clears it.
        /// </summary>
        private readonly List<QuerySessionUpdater> updaters;
        private QuerySession session;

        /// <summary>
        /// Creates a new instance of <see cref="QuerySessionMaintainer" />.
        /// </summary>
        /// <param name="session">
        /// The <see cref="QuerySession"/> to be maintained in sync by this instance monitoring network events.
        /// </param>
        public QuerySessionMaintainer(QuerySession session)
        {
            // Subscribe dereferences the session's Context right after this, so a null session
            // cannot be maintained.
            PriroraAssert.Assert(session != null, "session != null");
            this.Session = session;
            var traceSource = session.TraceSource;
            this.updaters = new List<QuerySessionUpdater>
            {
                new ClientManagerMemoryResolver(traceSource),
                new BookmarkMemoryResolver(traceSource),
                new SymbolConverterMemoryResolver(traceSource),
                new StoreCollectionMemoryResolver(traceSource),
                new MethodDictionaryMemoryResolver(traceSource),
                new ProcessLayoutMemoryResolver(traceSource),
            };

            // Created before subscribing so that the first event already has a batcher to queue
            // into; ProcessBatchedUpdates is the callback that receives each batch.
            this.batcher = new Batcher<object>(
                $"{nameof(QuerySessionMaintainer)}",
                null,
                this.ProcessBatchedUpdates,
                1000);

            // Subscribing comes last, so handlers only fire once the updaters and the batcher
            // exist.
            this.Subscribe(session.Context);
        }

        public QuerySession Session
        {
            get => this.session;
            private set => this.session = value;
        }

        private void Subscribe(ISessionContext sessionContext)
        {
            PriroraAssert.Assert(sessionContext != null, "sessionContext != null");

            var routingContext = sessionContext.RoutingContext;
            // Without a routing context there is nothing to watch and the maintainer stays inert;
            // Unsubscribe returns the same way.
            if (routingContext == null)
            {
                return;
            }

            var domains = routingContext.NetManager.Domains;
            domains.DomainRegistered += this.OnDomainRegistered;
            domains.DomainUnregistered += this.OnDomainUnregistered;
            domains.DomainNetworkStatusChanged += this.OnDomainNetworkStatusChanged;
            domains.DomainNameChanged += this.OnDomainNameChanged;
            domains.DomainLayersChanged += this.OnDomainLayersChanged;
            domains.DomainGroupChanged += this.OnDomainGroupChanged;

            var routingServer = routingContext.RoutingServer;
            routingServer.RouteMade += this.OnRouteMade;
            routingServer.RouteUnmade += this.OnRouteUnmade;
        }

        private void Unsubscribe(ISessionContext sessionContext)
        {
            var routingContext = sessionContext.RoutingContext;
            if (routingContext == null)
            {
                return;
            }

            // These removals must mirror Subscribe exactly; a handler left attached keeps this
            // instance reachable from the domains collection and keeps it queuing updates.
            var domains = routingContext.NetManager.Domains;
            domains.DomainRegistered -= this.OnDomainRegistered;
            domains.DomainUnregistered -= this.OnDomainUnregistered;
            domains.DomainNetworkStatusChanged -= this.OnDomainNetworkStatusChanged;
            domains.DomainNameChanged -= this.OnDomainNameChanged;
            domains.DomainLayersChanged -= this.OnDomainLayersChanged;
            domains.DomainGroupChanged -= this.OnDomainGroupChanged;

            var routingServer = routingContext.RoutingServer;
            routingServer.RouteMade -= this.OnRouteMade;
            routingServer.RouteUnmade -= this.OnRouteUnmade;
        }

        /// <summary>
        /// getData is a factory, invoked only when the item will actually be queued, so no update
        /// object is built while a rebuild is pending.
        /// </summary>
        private void EnqueueUpdate(Func<object> getData)
        {
            PriroraAssert.Assert(getData != null, "getData != null");

            var currentBatcher = this.batcher;
            if (currentBatcher != null)
            {
                // While a rebuild is pending the event itself is dropped, since the rebuild covers
                // it; only DeferProcessing is signalled to the batcher.
                if (this.rebuildPending)
                {
                    currentBatcher.DeferProcessing();
                    return;
                }

                // For example, if AddData returns 20 after this event, the flag is set and every
                // later event takes the branch above until the batch is processed.
                if (currentBatcher.AddData(getData()) >= RebuildThreshold)
                {
                    this.rebuildPending = true;
                }
            }
        }

        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            // Registration is queued as a nested BookmarkMemoryResolver type carrying the address;
            // updaters that filter by type, as EventQuerySessionUpdater does with OfType, see only
            // items of their own event type.
            this.EnqueueUpdate(
                () =>
                {
                    return new BookmarkMemoryResolver.TreeNodeCollectionMemoryResolver
                    {
                        Address = e.Item,
                    };
                });
        }

        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            // Unregistration is queued as a nested ClientManagerMemoryResolver type carrying the
            // removed address.
            this.EnqueueUpdate(
                () =>
                {
                    return new ClientManagerMemoryResolver.ConditionDictionaryMemoryResolver
                    {
                        Address = e.Item,
                    };
                });
        }

        private void OnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e)
        {
            // Status, name, layer and group changes queue their event arguments unchanged as the
            // update item.
            this.EnqueueUpdate(
                () => e);
        }

        private void OnDomainNameChanged(object sender, NameChangedEventArgs<Address> e)
        {
            this.EnqueueUpdate(() => e);
        }

        private void OnDomainLayersChanged(object sender, LayersEventArgs<Address> e)
        {
            this.EnqueueUpdate(() => e);
        }

        private void OnDomainGroupChanged(object sender, DomainGroupingEventArgs e)
        {
            this.EnqueueUpdate(
                () =>
                {
                    return e;
                });
        }

        private void OnRouteMade(object sender, RouteEventArgs e)
        {
            // Route events bypass the batcher and update the session at once on the raising
            // thread; the null-conditional call skips them after Dispose has cleared Session.
            this.Session?.AllocatePaneAndJoinDirectory(e.Route);
        }

        private void OnRouteUnmade(object sender, RouteEventArgs e)
        {
            this.Session?.IncreaseAssemblyAndJoinDirectory(e.Route);
        }

        /// <summary>
        /// Called by the batcher with the items queued since the previous batch.
        /// </summary>
        private void ProcessBatchedUpdates(object[] updates)
        {
            // Reset before the batch is handled, so events arriving meanwhile are queued for the
            // next batch instead of being dropped.
            this.rebuildPending = false;

            var currentSession = this.Session;
            // After Dispose has cleared Session, a batch still delivered is discarded.
            if (currentSession == null)
            {
                return;
            }

            currentSession.TraceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "ProcessBatchedUpdates(count: {0})",
                updates.Length);

            // A batch of 20 or more, as produced once rebuildPending was set, skips the updaters
            // and rebuilds everything; a batch of 19 goes through the updaters item by item.
            if (updates.Length >= RebuildThreshold)
            {
                currentSession.TraceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "ProcessBatchedUpdates(count: {0}) completely rebuilding session data upon processing {1} updates",
                    updates.Length,
                    RebuildThreshold);
                currentSession.PrintGroupAndJoinDirectory();
            }
            else
            {
                currentSession.TraceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "ProcessBatchedUpdates(count: {0}) individually processing a small batch of updates",
                    updates.Length);
                QuerySessionUpdater[] currentUpdaters;
                // The list is copied under the lock so that updaters run outside it and a
                // concurrent Dispose clearing the list cannot disturb the loop.
                lock (this.updaters)
                {
                    currentUpdaters = this.updaters.ToArray();
                }

                foreach (var updater in currentUpdaters)
                {
                    // Each updater receives the whole mixed batch and picks out what it handles.
                    updater.ProcessUpdates(updates, currentSession);
                }
            }
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            // The trace source is captured before Session is cleared, so the closing trace in the
            // finally block can still log.
            var traceSource = this.Session?.TraceSource;
            traceSource?.TraceInformation($"{nameof(QuerySessionMaintainer)}.{nameof(this.Dispose)}({canDisposeManagedResources})");

            try
            {
                if (canDisposeManagedResources)
                {
                    // Unsubscribing happens before Session is cleared, because the context is
                    // reached only through the session.
                    var context = this.Session?.Context;
                    if (context != null)
                    {
                        this.Unsubscribe(context);
                    }

                    // With Session null, late route events and batches become no-ops.
                    this.Session = null;

                    var currentBatcher = this.batcher;
                    if (currentBatcher != null)
                    {
                        currentBatcher.Dispose();
                        this.batcher = null;
                    }

                    // This is the same lock the processing snapshot takes, so clearing cannot
                    // interleave with copying.
                    lock (this.updaters)
                    {
                        foreach (var updater in this.updaters)
                        {
                            updater.Dispose();
                        }

                        this.updaters.Clear();
                    }
                }
            }
            finally
            {
                // Runs in finally so base disposal happens even if an updater's Dispose throws.
                base.Dispose(canDisposeManagedResources);
                traceSource?.TraceInformation($"~{nameof(QuerySessionMaintainer)}.{nameof(this.Dispose)}");
            }
        }
    }
}
