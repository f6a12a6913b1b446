/*
 * Subscribes to domain manager events on NetManager.Instance.Domains and to route events on the
 * session's routing server. Each event is wrapped as a queue item and fed into one of two
 * batchers, one for domain events and one for route events. Each batcher calls back with an array
 * of queued items. ProcessUpdates cuts that array into runs of consecutive items of the same
 * runtime type and hands each run to the first processor in the matching list whose CanProcess
 * accepts that type. Subscription happens in the constructor and is undone in Dispose, which also
 * disposes the batchers and clears the handlers and session context.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Querying;

using PRIRORA.Routing.Remote.Querying;

using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;

using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Listens to domain manager and routing server events, batches them
    /// and passes them to the session's update handlers.
    /// </summary>
    internal sealed class DomainFactoryDriveConverter : DisposableObject
    {
        /// <summary>
        /// Nulled in Dispose, and the event handlers call it through the null-conditional operator,
        /// so events that still arrive afterwards are dropped instead of throwing.
        /// </summary>
        private Batcher<object> _domainManagerUpdatesProcessor;
        private Batcher<object> _routingServerUpdatesProcessor;

        /// <summary>
        /// Declared as IEnumerable&lt;UpdatesProcessor&gt; but filled with a List of a derived
        /// processor type; ProcessUpdates copies it into a List&lt;UpdatesProcessor&gt; so it can
        /// call Find. List order matters because Find returns the first processor that accepts a
        /// type.
        /// </summary>
        private readonly IEnumerable<UpdatesProcessor> _routingServerUpdatesProcessors;

        private readonly IEnumerable<UpdatesProcessor> _domainManagerUpdatesProcessors;

        private IHandlesRoutingServerUpdates _routingServerUpdatesHandler;

        public IHandlesRoutingServerUpdates RoutingServerUpdatesHandler
        {
            get { return _routingServerUpdatesHandler; }
            private set { _routingServerUpdatesHandler = value; }
        }

        private IHandlesDomainManagerUpdates _domainManagerUpdatesHandler;

        public IHandlesDomainManagerUpdates DomainManagerUpdatesHandler
        {
            get { return _domainManagerUpdatesHandler; }
            private set { _domainManagerUpdatesHandler = value; }
        }

        private ISessionContext _sessionContext;

        public ISessionContext SessionContext
        {
            get { return _sessionContext; }
            private set { _sessionContext = value; }
        }

        

        public DomainFactoryDriveConverter(
            IHandlesRoutingServerUpdates routingServerUpdatesHandler,
            IHandlesDomainManagerUpdates domainManagerUpdatesHandler,
            ISessionContext sessionContext)
        {
            RoutingServerUpdatesHandler = routingServerUpdatesHandler;

            DomainManagerUpdatesHandler = domainManagerUpdatesHandler;

            SessionContext = sessionContext;

            _domainManagerUpdatesProcessors = new List<DomainManagerUpdatesProcessor>
            {
                new DomainNameUpdatesProcessor(),
                new DomainStatusUpdatesProcessor(),
                new DomainRegistrationUpdatesProcessor()
            };

            _routingServerUpdatesProcessors = new List<RoutingServerUpdatesProcessor>
            {
                new RouteMadeUpdatesProcessor(),
                new RouteUnmadeUpdatesProcessor()
            };

            // Both batchers are created before ConnectUpdates runs, because an event raised as
            // soon as a handler is attached goes straight to AddData.
            _domainManagerUpdatesProcessor = new Batcher<object>(
                "QuerySessionMaintainer.Domains", null,
                HandleDomainManagerProcessors,
                maxBatchSize: 1000);
            _routingServerUpdatesProcessor = new Batcher<object>(
                "QuerySessionMaintainer.Routes", null,
                HandleRoutingManagerProcessors,
                maxBatchSize: 50);

            ConnectUpdates();
        }

        private void ConnectUpdates()
        {
            // With no session context or no routing context nothing is subscribed, not even the
            // domain manager events, which do not depend on it. DisconnectUpdates applies the same
            // test, so the two stay symmetric.
            var routingContext = SessionContext?.RoutingContext;
            if (routingContext == null)
                return;

            var domainsManager = NetManager.Instance.Domains;

            domainsManager.DomainRegistered += DomainRegistered;
            domainsManager.DomainUnregistered += DomainUnregistered;
            domainsManager.DomainNetworkStatusChanged += DomainStatusUpdated;
            domainsManager.DomainNameChanged += DomainNameChanged;
            domainsManager.DomainLayersChanged += DomainLayersChanged;
            domainsManager.DomainGroupChanged += DomainGroupChanged;

            var routingServer = routingContext.RoutingServer;
            routingServer.RouteMade += RoutingServer_RouteMade;
            routingServer.RouteUnmade += RoutingServer_RouteUnmade;
        }

        private void DisconnectUpdates()
        {
            var routingContext = SessionContext?.RoutingContext;
            if (routingContext == null)
                return;

            var domainsManager = NetManager.Instance.Domains;

            domainsManager.DomainRegistered -= DomainRegistered;
            domainsManager.DomainUnregistered -= DomainUnregistered;
            domainsManager.DomainNetworkStatusChanged -= DomainStatusUpdated;
            domainsManager.DomainNameChanged -= DomainNameChanged;
            domainsManager.DomainLayersChanged -= DomainLayersChanged;
            domainsManager.DomainGroupChanged -= DomainGroupChanged;

            var routingServer = routingContext.RoutingServer;
            routingServer.RouteMade -= RoutingServer_RouteMade;
            routingServer.RouteUnmade -= RoutingServer_RouteUnmade;
        }

        /// <summary>
        /// An Address has been added to the domain set.
        /// </summary>
        private void DomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            // Registered, Layers and Group events carry no event data, only their update type. All
            // three are still DomainManagerUpdateArgs, so they share runs with unregistrations and
            // go to DomainRegistrationUpdatesProcessor.
            _domainManagerUpdatesProcessor?.AddData(new DomainRegistrationUpdatesProcessor.DomainManagerUpdateArgs(
                DomainRegistrationUpdatesProcessor.DomainManagerUpdateType.Registered));
        }

        /// <summary>
        /// An Address has been removed from the domain set.
        /// </summary>
        private void DomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            // Only unregistrations keep the original event args, because
            // DomainRegistrationUpdatesProcessor reads the unregistered domain from
            // RegistrationEventArgs.Item.
            _domainManagerUpdatesProcessor?.AddData(new DomainRegistrationUpdatesProcessor.DomainManagerUpdateArgs(
                DomainRegistrationUpdatesProcessor.DomainManagerUpdateType.Unregistered, e));
        }

        /// <summary>
        /// An domain's network status have been updated
        /// </summary>
        private void DomainStatusUpdated(object sender, NetworkStatusEventArgs<Address> e)
        {
            // Status and name events are queued unchanged; their own runtime types select
            // DomainStatusUpdatesProcessor or DomainNameUpdatesProcessor.
            _domainManagerUpdatesProcessor?.AddData(e);
        }

        /// <summary>
        /// A domain's name have been updated
        /// </summary>
        private void DomainNameChanged(object sender, NameChangedEventArgs<Address> e)
        {
            _domainManagerUpdatesProcessor?.AddData(e);
        }

        /// <summary>
        /// A domain's layers have changed
        /// </summary>
        private void DomainLayersChanged(object sender, LayersEventArgs<Address> e)
        {
            _domainManagerUpdatesProcessor?.AddData(new DomainRegistrationUpdatesProcessor.DomainManagerUpdateArgs(
                DomainRegistrationUpdatesProcessor.DomainManagerUpdateType.Layers));
        }

        /// <summary>
        /// A domain's group have changed
        /// </summary>
        private void DomainGroupChanged(object sender, DomainGroupingEventArgs e)
        {
            _domainManagerUpdatesProcessor?.AddData(new DomainRegistrationUpdatesProcessor.DomainManagerUpdateArgs(
                DomainRegistrationUpdatesProcessor.DomainManagerUpdateType.Group));
        }


        /// <summary>
        /// New route made by the routing server
        /// </summary>
        private void RoutingServer_RouteMade(object sender, RouteEventArgs e)
        {
            // Only the route is kept; the wrapper type decides whether RouteMadeUpdatesProcessor
            // or RouteUnmadeUpdatesProcessor receives it.
            _routingServerUpdatesProcessor?.AddData(new RouteMadeUpdatesProcessor.RouteMadeEventArgs(e.Route));
        }

        /// <summary>
        /// Route unmade by the routing server
        /// </summary>
        private void RoutingServer_RouteUnmade(object sender, RouteEventArgs e)
        {
            _routingServerUpdatesProcessor?.AddData(new RouteUnmadeUpdatesProcessor.RouteUnmadeEventArgs(e.Route));
        }

        /// <summary>
        /// Process new routes and updates as a batch
        /// </summary>
        private void HandleRoutingManagerProcessors(object[] dataArray)
        {
            ProcessUpdates(dataArray, _routingServerUpdatesProcessors, RoutingServerUpdatesHandler);
        }

        /// <summary>
        /// Process domain updates as a batch
        /// </summary>
        private void HandleDomainManagerProcessors(object[] dataArray)
        {
            ProcessUpdates(dataArray, _domainManagerUpdatesProcessors, DomainManagerUpdatesHandler);
        }

        /// <summary>
        /// Processes one batch in queue order, and interleaved events are not merged. For example,
        /// [NameChanged, NameChanged, DomainManagerUpdateArgs, NetworkStatus] gives three runs:
        /// items 0 to 1, item 2 and item 3. A run that no processor accepts is dropped. Every
        /// element must be non-null because GetType is called on it.
        /// </summary>
        private void ProcessUpdates(
            object[] updateArgs,
            IEnumerable<UpdatesProcessor> processors,
            IHandlesUpdates handleUpdates)
        {
            var processorList = processors.ToList();
            // The handler is read when the callback fires. A batch delivered after Dispose cleared
            // it, or while it reports no valid processing data, is discarded whole.
            if (handleUpdates == null || !handleUpdates.HasValidProcessingData) return;

            // Becomes true once any processor returns true and stays true for the rest of the
            // batch.
            var handled = false;

            //handles each update based on its type
            for (int i = 0, n = updateArgs.Length; i < updateArgs.Length; i = n)
            {
                var typeMatcher = new TypeMatcher
                {
                    SourceType = updateArgs[i].GetType()
                };
                // i marks the first item of the current run. This loop moves n to one past the
                // run's last item, and the outer loop then continues from n, so the initial value
                // given to n is never used.
                for (n = i + 1; n < updateArgs.Length; n++)
                {
                    if (updateArgs[n].GetType() != typeMatcher.SourceType)
                    {
                        break;
                    }
                }

                var processor = processorList.Find(typeMatcher.Matches);

                // Once a run has been handled, processors whose CanBeSkipped is true are skipped
                // for the rest of the batch. In the example, if the registration run returns true,
                // the later NetworkStatus run never reaches DomainStatusUpdatesProcessor. Route
                // processors report false for CanBeSkipped, so they always run.
                if (processor != null && (!handled || !processor.CanBeSkipped))
                {
                    // Of the processors listed here, only DomainRegistrationUpdatesProcessor can
                    // return true. It does so after any run it does not cut short because
                    // HandleDomainUnregistered returned true, including a run holding only
                    // Registered, Layers or Group items.
                    handled |= processor.Process(
                        new ArraySegment<object>(updateArgs, i, n - i),
                        handleUpdates);
                }
            }
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Unsubscribing comes first, while SessionContext is still set; clearing it
                // earlier would make DisconnectUpdates return early and leave the event handlers
                // attached.
                DisconnectUpdates();

                if (canDisposeManagedResources)
                {
                    if (_domainManagerUpdatesProcessor != null)
                    {
                        _domainManagerUpdatesProcessor.Dispose();
                        _domainManagerUpdatesProcessor = null;
                    }

                    if (_routingServerUpdatesProcessor != null)
                    {
                        _routingServerUpdatesProcessor.Dispose();
                        _routingServerUpdatesProcessor = null;
                    }
                }

                RoutingServerUpdatesHandler = null;
                DomainManagerUpdatesHandler = null;
                SessionContext = null;

            }
            finally
            {
                // Runs even if unsubscribing throws.
                base.Dispose(canDisposeManagedResources);
            }
        }

        /// <summary>
        /// Carries the run's type so that List.Find can take Matches as its predicate.
        /// </summary>
        private sealed class TypeMatcher
        {
            public Type SourceType;

            internal bool Matches(UpdatesProcessor processor)
            {
                return processor.CanProcess(SourceType);
            }
        }
    }
}
