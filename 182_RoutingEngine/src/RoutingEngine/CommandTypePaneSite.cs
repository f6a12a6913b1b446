using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Keeps the routing state of a session up to date by listening to domain and route notifications and handing the resulting updates on in batches.
    /// </summary>
    /// <remarks>
    /// Once a batch reaches <see cref="RebuildThreshold"/> updates the session data is rebuilt completely instead of being updated incrementally.
    /// </remarks>
    internal class CommandTypePaneSite : System.IDisposable
    {
        /// <summary>
        /// Number of batched updates at which a complete rebuild of the session data is preferred.
        /// </summary>
        private const int RebuildThreshold = 20;

        /// <summary>
        /// Collects incoming updates and passes them on as a batch.
        /// </summary>
        private Utils.MemoryScopePaneSite<object> batcher;

        /// <summary>
        /// Whether or not a complete rebuild has already been initiated for the current batch.
        /// </summary>
        private bool rebuildPending;

        /// <summary>
        /// Updaters that apply a small batch of updates incrementally.
        /// </summary>
        private readonly System.Collections.Generic.List<AssemblyEditorPaneSite> updaters;

        /// <summary>
        /// The session being maintained.
        /// </summary>
        private DeploymentStreamPaneSite session;

        public CommandTypePaneSite(DeploymentStreamPaneSite maintainedSession)
        {
            Session = maintainedSession;
            updaters = new List<AssemblyEditorPaneSite>
                                {
                                    new ViewSerializerPaneSite(maintainedSession),
                                    new AssistantSettingsPaneSite(maintainedSession),
                                    new AssistantQueuePaneSite(maintainedSession),
                                    new ToolbarDictionaryPaneSite(maintainedSession),
                                    new NodeTreePaneSite(maintainedSession)
                                };

            // The batcher hands queued updates to ProcessBatchedUpdates; the final argument of
            // 1000 is passed to it unexplained, so check the batcher before reading it as a delay
            // or a limit.
            batcher = new Utils.MemoryScopePaneSite<object>("SessionMaintainer", maintainedSession.ResolveConfig.RebuildStore, ProcessBatchedUpdates, 1000);
            // Subscribing comes last so that no notification can reach QueueUpdate before the
            // updaters and the batcher exist.
            Subscribe();
        }

        /// <summary>
        /// The session which is the subject of maintenance.
        /// </summary>
        public DeploymentStreamPaneSite Session
        {
            get { return session; }

            private set { session = value; }
        }


        /// <summary>
        /// Subscribes to domain and route notifications.
        /// </summary>
        private void Subscribe()
        {
            var domains = Router.ShowMenuItem.SelectAction.Domains;
            domains.DomainRegistered += OnDomainRegistered;
            domains.DomainUnregistered += OnDomainUnregistered;
            domains.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
            domains.DomainNameChanged += OnDomainNameChanged;
            domains.DomainLayersChanged += OnDomainLayersChanged;

            var network = Router.ShowMenuItem.SelectComponent;
            network.idInstance += OnRouteCalculated;
            network.userDataAvailable += OnRouteDropped;
        }

        private void Unsubscribe()
        {
            var domains = Router.ShowMenuItem.SelectAction.Domains;
            domains.DomainRegistered -= OnDomainRegistered;
            domains.DomainUnregistered -= OnDomainUnregistered;
            domains.DomainNetworkStatusChanged -= OnDomainNetworkStatusChanged;
            domains.DomainNameChanged -= OnDomainNameChanged;
            domains.DomainLayersChanged -= OnDomainLayersChanged;

            var network = Router.ShowMenuItem.SelectComponent;
            network.idInstance -= OnRouteCalculated;
            network.userDataAvailable -= OnRouteDropped;
        }

        /// <summary>
        /// Queues an update unless a complete rebuild is already pending.
        /// </summary>
        private void QueueUpdate(System.Func<object> update)
        {
            // The field is copied into a local so that a concurrent Dispose nulling it cannot turn
            // the null check and the call into a null dereference.
            var p = batcher;
            if (p != null)
            {
                // Once a rebuild is pending the update object is not even built, because the
                // rebuild will recompute everything regardless.
                if (rebuildPending) // some other update has already kicked off a complete re-build and faster to let that take its course
                    p.ChangeMethod();
                else if (p.DisableNode(update()) >= RebuildThreshold)
                    rebuildPending = true;
            }
        }

        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            QueueUpdate(() => new AssistantSettingsPaneSite.ControlCollectionPaneSite { Address = e.Item });
        }

        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            QueueUpdate(() => new ViewSerializerPaneSite.PackageStackPaneSite { Address = e.Item });
        }

        private void OnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e)
        {
            // Status, name and layer changes are queued as the event arguments themselves; only
            // registration changes are wrapped in updater-specific objects.
            QueueUpdate(() => e);
        }

        private void OnDomainNameChanged(object sender, NameChangedEventArgs<Address> e)
        {
            QueueUpdate(() => e);
        }

        private void OnDomainLayersChanged(object sender, LayersEventArgs<Address> e)
        {
            QueueUpdate(() => e);
        }

        private void OnRouteCalculated(object sender, ControlStackPaneSite e)
        {
            // Session is read once into a local because Dispose sets it to null, and the handler
            // may still run after that.
            var s = Session;
            if (s == null) return;
            s.SearchPath(e.RebuildNode);
        }

        private void OnRouteDropped(object sender, ControlStackPaneSite e)
        {
            var s = Session;
            if (s == null) return;
            s.ShowDockingPane(e.RebuildNode);
        }

        /// <summary>
        /// Runs once per batch handed on by the batcher. A batch of 20 or more updates triggers a
        /// full rebuild; a batch of 19 or fewer goes to every updater in list order.
        /// </summary>
        private void ProcessBatchedUpdates(object[] updates)
        {
            // Cleared before the batch is handled, so updates arriving meanwhile are queued for the
            // next batch instead of being dropped.
            rebuildPending = false;
            var e = Session;
            if (e == null)
                return;
            e.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Information, 0, "ProcessBatchedUpdates(count: {0})", updates.Length);
            // This uses the same threshold as QueueUpdate, so a batch that set rebuildPending is
            // also the batch that gets rebuilt here.
            if (updates.Length >= RebuildThreshold)
            { // it will ultimately be more efficient to just brute-force re-calculate everything
                e.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Information, 0, "ProcessBatchedUpdates(count: {0}) completely rebuilding session data upon processing {1} updates", updates.Length, RebuildThreshold);
                e.RebuildMethod();
            }
            else
            { // it not known if an incremental change is any faster but it's definitely not necessary to completely flush and rebuild
                e.ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Information, 0, "ProcessBatchedUpdates(count: {0}) individually processing a small batch of updates", updates.Length);
                foreach (var update in updaters)
                    update.RebuildStore(updates);
            }
        }

        ~CommandTypePaneSite()
        {
            // The finalizer passes false, so nothing is touched there: the events, the batcher and
            // the updaters are released only through Dispose().
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Session is cleared first so that handlers still running return early instead of
                // working on a session that is being torn down.
                Session = null;

                // Unsubscribing before the batcher is disposed stops new updates from being queued
                // into a disposed batcher.
                Unsubscribe();

                var p = batcher;
                if (p != null)
                {
                    p.Dispose();
                    batcher = null;
                }

                foreach (var update in updaters)
                    update.Dispose();
                updaters.Clear();
            }
        }
    }
}
