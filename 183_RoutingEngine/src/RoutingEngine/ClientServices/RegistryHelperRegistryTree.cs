namespace RoutingEngine.ClientServices
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Groups;

    using Utils;

    /// <summary>
    /// Session-oriented cache maintenance routine.
    /// </summary>
    internal sealed class RegistryHelperRegistryTree : OutlineContextStubLoader
    {
        /// <summary>
        /// Maximum number of batched updates that are processed individually
        /// before the whole session data is rebuilt instead.
        /// </summary>
        private const int MaxIndividualUpdates = 20;

        /// <summary>
        /// Queue that batches pending updates for processing.
        /// </summary>
        private Utils.DockingPaneHelperStubLoader<object> updateQueue;

        /// <summary>
        /// Set once the queue holds MaxIndividualUpdates or more items; later events then only
        /// signal the queue until a batch starts being processed.
        /// </summary>
        private bool rebuildPending;

        private readonly List<ToolbarSettingsRegistryTree> processors;

        private AssistantHelperRegistryTree session;

        /// <summary>
        /// Constructs new query session maintainer.
        /// </summary>
        /// <param name="session">
        /// Session tied to the maintainer.
        /// </param>
        public RegistryHelperRegistryTree(AssistantHelperRegistryTree session)
        {
            this.Session = session;

            var traceSource = session.OpenConditionAndTestStream;
            // Every processor receives each small batch in this order; each one picks out the
            // update type it handles.
            this.processors = new List<ToolbarSettingsRegistryTree>
                               {
                                   new RegistryContextRegistryTree(traceSource),
                                   new VectorAttributeRegistryTree(traceSource), new PaneListRegistryTree(traceSource),
                                   new DomainOptionsRegistryTree(traceSource),
                                   new ProcessOptionsRegistryTree(traceSource),
                                   new EditorStackRegistryTree(traceSource)
                               };

            // The queue calls ProcessBatchedUpdates with the collected batch; the last argument
            // sets the batching interval or limit.
            updateQueue = new DockingPaneHelperStubLoader<object>(
                "QuerySessionMaintainer", session.OpenConditionAndTestStream, this.ProcessBatchedUpdates, 1000);

            // Subscribes last, so no event can reach the queue before the queue and the processors
            // exist.
            this.AttachToEvents(session.Context);
        }

        /// <summary>
        ///     Represents an instance of the query session the query cache maintainer
        ///     is attached to.
        /// </summary>
        public AssistantHelperRegistryTree Session
        {
            get
            {
                return session;
            }

            private set
            {
                session = value;
            }
        }

        /// <summary>
        /// Attaches the instance of <see cref="T:RoutingEngine.ClientServices.RegistryHelperRegistryTree" /> to appropriate events.
        /// </summary>
        /// <param name="context">
        /// Session context data.
        /// </param>
        private void AttachToEvents(DirectoryEventArgsRegistryTree context)
        {
            // A context without a network source has no events to subscribe to; DetachFromEvents
            // makes the same check.
            if (context.ExtractPlugin == null)
            {
                return;
            }

            var network = context.ExtractPlugin.NavigateSolution;
            var domains = network.Domains;
            domains.DomainRegistered += this.OnDomainRegistered;
            domains.DomainUnregistered += this.OnDomainUnregistered;
            domains.DomainNetworkStatusChanged += this.OnDomainNetworkStatusChanged;
            domains.DomainNameChanged += this.OnDomainNameChanged;
            domains.DomainLayersChanged += this.OnDomainLayersChanged;
            domains.DomainGroupChanged += this.OnDomainGroupChanged;

            var options = context.ExtractPlugin.QuoteOptions;
            options.categoryID += this.OnCategoryId;
            options.keywordsCount += this.OnKeywordsCount;
        }

        /// <summary>
        /// Detaches the instance of <see cref="T:RoutingEngine.ClientServices.RegistryHelperRegistryTree" /> from the events.
        /// </summary>
        /// <param name="context">
        /// Session context data.
        /// </param>
        private void DetachFromEvents(DirectoryEventArgsRegistryTree context)
        {
            if (context.ExtractPlugin == null)
            {
                return;
            }

            var network = context.ExtractPlugin.NavigateSolution;
            var domains = network.Domains;
            domains.DomainRegistered -= this.OnDomainRegistered;
            domains.DomainUnregistered -= this.OnDomainUnregistered;
            domains.DomainNetworkStatusChanged -= this.OnDomainNetworkStatusChanged;
            domains.DomainNameChanged -= this.OnDomainNameChanged;
            domains.DomainLayersChanged -= this.OnDomainLayersChanged;
            domains.DomainGroupChanged -= this.OnDomainGroupChanged;

            var options = context.ExtractPlugin.QuoteOptions;
            options.categoryID -= this.OnCategoryId;
            options.keywordsCount -= this.OnKeywordsCount;
        }

        /// <summary>
        /// Queues a pending update, or only signals the queue once
        /// a complete rebuild is already due.
        /// </summary>
        private void EnqueueUpdate(Func<object> createUpdate)
        {
            var queue = this.updateQueue;
            if (queue != null)
            {
                // A rebuild discards individual updates anyway, so the update object is not even
                // created; the queue is only signalled so a batch still runs.
                if (this.rebuildPending)
                {
                    queue.QuoteSymbol();
                }
                else
                {
                    // Example: when the 20th update is added, count reaches 20, so the following
                    // events skip creating updates until the batch is processed.
                    var count = queue.LoadWindow(createUpdate());
                    // This uses the same threshold as ProcessBatchedUpdates, so a queue flagged
                    // here is handled as a full rebuild when its batch holds that many items.
                    if (count >= RegistryHelperRegistryTree.MaxIndividualUpdates)
                    {
                        this.rebuildPending = true;
                    }
                }
            }
        }

        /// <summary>
        /// Responds to notifications from the domain network.
        /// </summary>
        /// <param name="sender">
        /// Event sender.
        /// </param>
        /// <param name="e">
        /// Event data.
        /// </param>
        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            var update = new RegistryHelperRegistryTree.DomainRegisteredUpdate();
            update.Args = e;
            this.EnqueueUpdate(update.Create);
        }

        /// <summary>
        /// Responds to notifications from the domain network.
        /// </summary>
        /// <param name="sender">
        /// Event sender.
        /// </param>
        /// <param name="e">
        /// Event data.
        /// </param>
        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            var update = new RegistryHelperRegistryTree.DomainUnregisteredUpdate();
            update.Args = e;
            this.EnqueueUpdate(update.Create);
        }

        /// <summary>
        /// Responds to notifications from the domain network.
        /// </summary>
        /// <param name="sender">
        /// Event sender.
        /// </param>
        /// <param name="e">
        /// Event data.
        /// </param>
        private void OnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e)
        {
            var update = new RegistryHelperRegistryTree.NetworkStatusUpdate();
            update.Args = e;
            this.EnqueueUpdate(update.Create);
        }

        /// <summary>
        /// Responds to notifications from the domain network.
        /// </summary>
        /// <param name="sender">
        /// Event sender.
        /// </param>
        /// <param name="e">
        /// Event data.
        /// </param>
        private void OnDomainNameChanged(object sender, NameChangedEventArgs<Address> e)
        {
            var update = new RegistryHelperRegistryTree.NameChangedUpdate();
            update.Args = e;
            this.EnqueueUpdate(update.Create);
        }

        /// <summary>
        /// Responds to notifications from the domain network.
        /// </summary>
        /// <param name="sender">
        /// Event sender.
        /// </param>
        /// <param name="e">
        /// Event data.
        /// </param>
        private void OnDomainLayersChanged(object sender, LayersEventArgs<Address> e)
        {
            var update = new RegistryHelperRegistryTree.LayersChangedUpdate();
            update.Args = e;
            this.EnqueueUpdate(update.Create);
        }

        /// <summary>
        /// Responds to notifications from the domain network.
        /// </summary>
        /// <param name="sender">
        /// Event sender.
        /// </param>
        /// <param name="e">
        /// Event data.
        /// </param>
        private void OnDomainGroupChanged(object sender, DomainGroupingEventArgs e)
        {
            var update = new RegistryHelperRegistryTree.GroupChangedUpdate();
            update.Args = e;
            this.EnqueueUpdate(update.Create);
        }

        /// <summary>
        /// Forwards the notification to the attached session.
        /// </summary>
        private void OnCategoryId(object sender, PartitionRegistryTree e)
        {
            // The session is read once into a local, because Dispose can set it to null at any
            // time.
            var session = this.Session;
            if (session != null)
            {
                session.TestMethodAndTestStream(e.TestStream);
            }
        }

        /// <summary>
        /// Forwards the notification to the attached session.
        /// </summary>
        private void OnKeywordsCount(object sender, PartitionRegistryTree e)
        {
            var session = this.Session;
            if (session != null)
            {
                session.QuotePackageAndTestStream(e.TestStream);
            }
        }

        /// <summary>
        /// Batch processing routine registered in the update queue.
        /// </summary>
        private void ProcessBatchedUpdates(object[] updates)
        {
            // Cleared before the batch is handled, so updates arriving meanwhile are queued for the
            // next batch instead of being dropped.
            this.rebuildPending = false;

            // After Dispose the session is null, and any batch that is still delivered is ignored.
            var session = this.Session;
            if (session == null)
            {
                return;
            }

            var trace = session.OpenConditionAndTestStream;
            trace.TraceEvent(TraceEventType.Information, 0, "ProcessBatchedUpdates(count: {0})", updates.Length);
            // At 20 or more updates, a full rebuild replaces running every processor over the
            // whole batch.
            if (updates.Length >= RegistryHelperRegistryTree.MaxIndividualUpdates)
            {
                trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "ProcessBatchedUpdates(count: {0}) completely rebuilding session data upon processing {1} updates",
                    updates.Length,
                    RegistryHelperRegistryTree.MaxIndividualUpdates);
                session.SaveRegistryAndTestStream();
            }
            else
            {
                trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "ProcessBatchedUpdates(count: {0}) individually processing a small batch of updates",
                    updates.Length);

                bool lockTaken = false;
                ToolbarSettingsRegistryTree[] snapshot;
                try
                {
                    // Copies the list under the lock and calls the processors outside it, so
                    // Dispose cannot change the list during the loop and the lock is not held
                    // during slow processing.
                    Monitor.Enter(this.processors, ref lockTaken);
                    snapshot = this.processors.ToArray();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this.processors);
                    }
                }

                foreach (var processor in snapshot)
                {
                    processor.AllocateNodeAndTestStream(updates, session);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Events are detached before the session is cleared, because the context is
                    // reached through the session.
                    var context = (this.Session != null) ? this.Session.Context : null;
                    if (context != null)
                    {
                        this.DetachFromEvents(context);
                    }

                    // Clearing the session first makes any handler or batch that is still running
                    // return early instead of using a disposed session.
                    this.Session = null;

                    // The queue field is set to null, so EnqueueUpdate ignores events that arrive
                    // during or after disposal.
                    var queue = this.updateQueue;
                    if (queue != null)
                    {
                        queue.Dispose();
                        this.updateQueue = null;
                    }

                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(this.processors, ref lockTaken);
                        foreach (var processor in this.processors)
                        {
                            processor.Dispose();
                        }

                        this.processors.Clear();
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(this.processors);
                        }
                    }
                }
            }
            finally
            {
                // Base disposal runs even if disposing a processor throws.
                base.Dispose(disposing);
            }
        }

        private sealed class DomainRegisteredUpdate
        {
            public RegistrationEventArgs<Address> Args;

            public object Create()
            {
                // Registration and unregistration are wrapped in distinct token types, so each
                // processor can pick out its own updates by type.
                return new VectorAttributeRegistryTree.PaneInvokerRegistryTree { Address = Args.Item };
            }
        }

        private sealed class DomainUnregisteredUpdate
        {
            public RegistrationEventArgs<Address> Args;

            public object Create()
            {
                return new RegistryContextRegistryTree.PartitionTokenRegistryTree { Address = Args.Item };
            }
        }

        private sealed class NetworkStatusUpdate
        {
            public NetworkStatusEventArgs<Address> Args;

            public object Create()
            {
                // The other updates are queued as their raw event arguments.
                return Args;
            }
        }

        private sealed class NameChangedUpdate
        {
            public NameChangedEventArgs<Address> Args;

            public object Create()
            {
                return Args;
            }
        }

        private sealed class LayersChangedUpdate
        {
            public LayersEventArgs<Address> Args;

            public object Create()
            {
                return Args;
            }
        }

        private sealed class GroupChangedUpdate
        {
            public DomainGroupingEventArgs Args;

            public object Create()
            {
                return Args;
            }
        }
    }
}
