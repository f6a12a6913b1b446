/*
 * Subscribes to the domain and server-factory events of the session's context and turns each
 * domain event into an update object on a batching queue. Each batch is then handled either by one
 * full session rebuild or by passing it to five handlers. Server-factory events skip the queue and
 * go straight to the session. The rebuildPending flag, guarded by rebuildLock, is shared between
 * QueueUpdate on the event side and ProcessBatchedUpdates on the batch side. Disposal detaches
 * from the context before nulling the session and disposing the queue and handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    internal sealed class ResourceLayoutServerLayout : StubInfoServerLayout
    {
        /// <summary>
        /// One value with two uses. QueueUpdate sets rebuildPending when the queue count reaches
        /// it, and ProcessBatchedUpdates calls ReplaceNetwork instead of the handlers for a batch
        /// at least this large. For example, a batch of 20 or more updates rebuilds, while a batch
        /// of 19 goes to the handlers.
        /// </summary>
        private const int
            RebuildThreshold = 20;

        /// <summary>
        /// Becomes null during disposal. QueueUpdate reads it into a local first and does nothing
        /// once it is null.
        /// </summary>
        private CommandTypeServerLayout<object>
            updateQueue;

        /// <summary>
        /// Set once the queue reaches RebuildThreshold, and cleared when a batch starts being
        /// processed.
        /// </summary>
        private bool rebuildPending;

        private readonly object rebuildLock = new object();

        private readonly List<SolutionManagerServerLayout>
            handlers;

        private AddinTokenServerLayout
            session;

        public ResourceLayoutServerLayout(AddinTokenServerLayout session)
        {
            Session = session;

            // initialize handlers
            List<SolutionManagerServerLayout> list;
            list = new List<SolutionManagerServerLayout>();
            // Each handler gets the whole mixed batch of update objects through TestDevice, and
            // they are called in this list order.
            list.Add(new AssistantCollectionServerLayout(session));
            list.Add(new WindowListServerLayout(session));
            list.Add(new NetworkConverterServerLayout(session));
            list.Add(new PageAttributeServerLayout(session));
            list.Add(new PathServiceServerLayout(session));
            handlers = list;

            // The queue delivers its batches to ProcessBatchedUpdates and traces through the
            // session's CleanAssistant. It is created before Attach, so events raised after
            // subscription find a queue in place.
            updateQueue =
                new CommandTypeServerLayout<object>(
                    "SessionMaintainer",
                    session.CleanAssistant,
                    ProcessBatchedUpdates,
                    1000);

            // Subscription comes last, after Session, the handlers and the queue have been set.
            Attach(session.Context);
        }

        /// <summary>
        /// The session this session synchronizer is working for.
        /// </summary>
        public AddinTokenServerLayout Session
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
        /// Joins the synchronization on the context object
        /// </summary>
        private void Attach(
            PaneListServerLayout context)
        {
            TemplateListServerLayout template;
            // A context without AddPackage gets no subscriptions. Detach makes the same check, so
            // the two methods stay symmetric.
            if (ReferenceEquals(template = context.AddPackage, null))
                return;

            DomainsManager domains;
            domains = template.UncheckMethod.Domains;

            domains.DomainRegistered += OnDomainRegistered;
            domains.DomainUnregistered += OnDomainUnregistered;
            domains.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
            domains.DomainNameChanged += OnDomainNameChanged;
            domains.DomainLayersChanged += OnDomainLayersChanged;

            ServerFactoryServerLayout serverFactory;
            serverFactory = template.QuoteReference;

            serverFactory.firstName += OnServerFactoryFirstName;
            serverFactory.filterInitialized += OnServerFactoryFilterInitialized;
        }

        /// <summary>
        /// Removes the synchronization on the context object
        /// </summary>
        private void Detach(
            PaneListServerLayout context)
        {
            TemplateListServerLayout template;
            if (ReferenceEquals(
                template = context.AddPackage,
                null))
                return;

            DomainsManager domains;
            domains = template.UncheckMethod.Domains;

            // Each removal must match an addition in Attach. Otherwise the publishers keep
            // delegates that reference this instance after disposal.
            domains.DomainRegistered -= OnDomainRegistered;
            domains.DomainUnregistered -= OnDomainUnregistered;
            domains.DomainNetworkStatusChanged -= OnDomainNetworkStatusChanged;
            domains.DomainNameChanged -= OnDomainNameChanged;
            domains.DomainLayersChanged -= OnDomainLayersChanged;

            ServerFactoryServerLayout serverFactory;
            serverFactory = template.QuoteReference;

            serverFactory.firstName -= OnServerFactoryFirstName;
            serverFactory.filterInitialized -= OnServerFactoryFilterInitialized;
        }

        /// <summary>
        /// Queues an update for batched processing; once the batch is large
        /// enough for a complete rebuild, further updates are not queued
        /// </summary>
        private void QueueUpdate(
            Func<object> createUpdate)
        {
            CommandTypeServerLayout<object> queue;
            queue = updateQueue;
            if (ReferenceEquals(queue,
                null))
                return;

            // The flag check and the enqueue run under one lock, so ProcessBatchedUpdates cannot
            // clear the flag between them.
            lock (rebuildLock)
            {
                // Once the queued count has reached RebuildThreshold, no update object is built or
                // queued. The queue's SortReference is called instead.
                if (rebuildPending)
                {
                    queue.SortReference();
                }
                else
                {
                    Int32 count;
                    // The return value of ExitActivator is compared as the queue count. For
                    // example, when it returns 20, the flag is set and later updates are not
                    // enqueued.
                    count = queue.ExitActivator(createUpdate());
                    if (count >= RebuildThreshold)
                        rebuildPending = true;
                }
            }
        }

        private void OnDomainRegistered(
            Object sender,
            RegistrationEventArgs<Address> args)
        {
            // Registration and unregistration become the typed items that their batch handlers
            // expect. The other three domain events are queued as their unchanged event args
            // objects.
            QueueUpdate(
                delegate
                {
                    return new WindowListServerLayout.EditorDesignerServerLayout()
                        {
                            Address = args.Item
                        };
                });
        }

        private void OnDomainUnregistered(
            Object sender,
            RegistrationEventArgs<Address> args)
        {
            QueueUpdate(
                delegate
                {
                    return new AssistantCollectionServerLayout.DiskLayoutServerLayout()
                        {
                            Address = args.Item
                        };
                });
        }

        private void OnDomainNetworkStatusChanged(
            Object sender,
            NetworkStatusEventArgs<Address> args)
        {
            QueueUpdate(
                delegate
                {
                    return args;
                });
        }

        private void OnDomainNameChanged(
            Object sender,
            NameChangedEventArgs<Address> args)
        {
            QueueUpdate(
                delegate
                {
                    return args;
                });
        }

        private void OnDomainLayersChanged(
            Object sender,
            LayersEventArgs<Address> args)
        {
            QueueUpdate(
                delegate
                {
                    return args;
                });
        }

        /// <summary>
        /// Server-factory events are not batched. They reach the session at once and are dropped
        /// after disposal has set Session to null.
        /// </summary>
        private void OnServerFactoryFirstName(
            Object sender,
            NodeProviderServerLayout args)
        {
            AddinTokenServerLayout current;
            current = Session;
            if (current != null)
                current.DisableRegistry(args.LoadPage);
        }

        private void OnServerFactoryFilterInitialized(
            Object sender,
            NodeProviderServerLayout args)
        {
            AddinTokenServerLayout current;
            current = Session;
            if (current != null)
                current.CheckDialog(args.LoadPage);
        }

        private void ProcessBatchedUpdates(
            Object[] updates)
        {
            // Cleared before the batch is handled, so updates arriving meanwhile are queued for
            // the next batch.
            lock (rebuildLock)
            {
                rebuildPending = false;
            }

            AddinTokenServerLayout current;
            // Batches delivered after disposal has nulled Session are ignored, although the flag
            // has already been cleared.
            if (ReferenceEquals(current = Session, null))
                return;

            current.CleanAssistant.TraceEvent(
                TraceEventType.Information,
                0,
                "ProcessBatchedUpdates(count: {0})",
                updates.Length);

            // For example, 25 updates lead to a single ReplaceNetwork and no handler calls, while
            // 5 updates are passed to each of the five handlers.
            if (updates.Length >= RebuildThreshold)
            {
                current.CleanAssistant.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "ProcessBatchedUpdates(count: {0}) completely rebuilding session data upon processing {1} updates",
                    updates.Length, RebuildThreshold);
                current.ReplaceNetwork();
            }
            else
            {
                current.CleanAssistant.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "ProcessBatchedUpdates(count: {0}) individually processing a small batch of updates",
                    updates.Length);

                foreach (SolutionManagerServerLayout handler in
                    handlers)
                    handler.TestDevice(updates);
            }
        }

        protected override void ConnectProject(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    // Detach needs Session.Context, so it runs before Session is set to null.
                    // After that, event handlers and batches that are still running see a null
                    // Session and return.
                    PaneListServerLayout context;
                    context = ReferenceEquals(
                        Session,
                        null)
                                       ? null
                                       : Session.Context;
                    if (context != null)
                        Detach(context);

                    Session = null;

                    CommandTypeServerLayout<object> queue;
                    queue = updateQueue;
                    if (queue != null)
                    {
                        queue.Dispose();
                        updateQueue = null;
                    }

                    foreach (SolutionManagerServerLayout handler in
                        handlers)
                        handler.Dispose();

                    handlers.Clear();
                }
            }
            finally
            {
                // Runs in finally so that base cleanup happens even if detaching or disposing a
                // handler throws.
                base.ConnectProject(disposing);
            }
        }
    }
}
