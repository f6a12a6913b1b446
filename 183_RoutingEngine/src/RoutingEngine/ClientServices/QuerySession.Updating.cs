/*
 * Keeps a QuerySession in step with domain and route events from the routing context of its
 * session context. Domain events are wrapped or passed as objects into a Batcher, whose callback
 * ProcessBatchedUpdates either asks the session for a full rebuild or hands the batch to six
 * handler services in list order. Route events skip the batcher and call the session directly.
 * After the threshold count is reached, a flag stops further additions and only defers processing
 * until the batch runs. Dispose unsubscribes, clears the session, then disposes the batcher and
 * the handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.UtilsLib;


namespace RoutingEngine.ClientServices
{
    internal sealed class ToolboxHelperActivityService : DisposableObject
    {
		/// <summary>
		/// Used twice: QueueUpdate sets rebuildPending once AddData returns 20 or more, and
		/// ProcessBatchedUpdates chooses a full rebuild for a batch of 20 or more. For example, 25
		/// updates trigger DetachAssemblyAndClonePane, while 19 go through each handler.
		/// </summary>
		const int RebuildThreshold = 20;
		
        /// <summary>
        /// Set to null by Dispose, so readers copy it into a local and check it before use.
        /// </summary>
        Batcher<object>            batcher;
        /// <summary>
        /// Set in QueueUpdate and cleared at the start of ProcessBatchedUpdates.
        /// </summary>
        bool                       rebuildPending;
        /// <summary>
        /// Guarded by a lock both when it is copied for a batch and when it is disposed and
        /// cleared.
        /// </summary>
        readonly List<DialogTreeActivityService> updaters;

		QuerySession session;


		public ToolboxHelperActivityService(QuerySession categoryHeader) 
        {
			PriroraAssert.Assert(categoryHeader != null, "session != null");
			
            Session = categoryHeader;
			
			var traceSource = categoryHeader.TraceSource;
			
			// The order of this list is the order in which each batch is offered to the handlers.
			updaters = new List<DialogTreeActivityService> {
					new DockingPaneResolverActivityService(traceSource),
					new BitmapDictionaryActivityService(traceSource),
					new AspectStreamActivityService(traceSource),
					new RegistryCollectionActivityService(traceSource),
					new BuilderSiteActivityService(traceSource),
					new ImageProviderActivityService(traceSource) };
			
			batcher = new Batcher<Object> ("QuerySessionMaintainer"
				              , (TraceSource)null
				              , ProcessBatchedUpdates
				              , 1000);
			
			// Subscribes only after the batcher and handlers exist, because the event handlers
			// queue into the batcher.
			Subscribe(categoryHeader.Context);
			
        }
        
		
			
		public QuerySession Session {
			get { return session; }
			private set { session = value; }
		}


		void Subscribe(ISessionContext sessionContext)
		{
			PriroraAssert.Assert(sessionContext != null, "sessionContext != null");

			var routingContext = sessionContext.RoutingContext;

			// Without a routing context nothing is attached, and Unsubscribe makes the same check.
			if (routingContext == null)
				return;

			var manager = routingContext.NetManager;
			var domainsManager = manager.Domains;
			domainsManager.DomainRegistered += OnDomainRegistered;
			domainsManager.DomainUnregistered += OnDomainUnregistered;
			domainsManager.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
			domainsManager.DomainNameChanged += OnDomainNameChanged;
			domainsManager.DomainLayersChanged += OnDomainLayersChanged;
			domainsManager.DomainGroupChanged += OnDomainGroupChanged;

			var routinServer = routingContext.RoutingServer;
			routinServer.RouteMade += OnRouteMade;
			routinServer.RouteUnmade += OnRouteUnmade;
		}
		
		/// <summary>
		/// Must detach exactly the handlers that Subscribe attached; otherwise the domain manager
		/// and routing server keep referencing this object.
		/// </summary>
		void Unsubscribe(ISessionContext sessionContext)
		{
            var routingContext = sessionContext.RoutingContext;

            if (routingContext == null)
                return;

			var manager = routingContext.NetManager;
			var domainsManager = manager.Domains;
			domainsManager.DomainRegistered -= OnDomainRegistered;
			domainsManager.DomainUnregistered -= OnDomainUnregistered;
			domainsManager.DomainNetworkStatusChanged -= OnDomainNetworkStatusChanged;
			domainsManager.DomainNameChanged -= OnDomainNameChanged;
			domainsManager.DomainLayersChanged -= OnDomainLayersChanged;
			domainsManager.DomainGroupChanged -= OnDomainGroupChanged;
			
			var routinServer = routingContext.RoutingServer;
			routinServer.RouteMade -= OnRouteMade;
			routinServer.RouteUnmade -= OnRouteUnmade;
		}


		/// <summary>
		/// getData runs only when an item is actually added, so nothing is built while a rebuild is
		/// pending. If AddData returns 20, the flag is set, and later events only call
		/// DeferProcessing until the batch is processed.
		/// </summary>
		void QueueUpdate(Func<Object> getData)
		{
			PriroraAssert.Assert(getData != null, "getData != null");
			
            var currentBatcher = batcher;
            if (currentBatcher != null)
            {
				if (rebuildPending)
				{
					currentBatcher.DeferProcessing();
				}
                else
				{
					var updateCount = currentBatcher.AddData(getData());
					if (updateCount >= ToolboxHelperActivityService.RebuildThreshold)
					{
						rebuildPending = true;
					}
				}
            }
		}

		void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
		{
			// Registrations and unregistrations are wrapped in nested types carrying the address,
			// so handlers can select them by type. The other domain events are queued as their
			// event args.
			QueueUpdate(() => new BitmapDictionaryActivityService.StreamStackActivityService { Address = e.Item });
		}
        void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
			QueueUpdate(() => new DockingPaneResolverActivityService.PageSetActivityService { Address = e.Item });
        }
        void OnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e)
        {
			QueueUpdate(() => e);
        }
		void OnDomainNameChanged(object sender, NameChangedEventArgs<Address> e)
		{
			QueueUpdate(() => e);
		}
		void OnDomainLayersChanged(object sender, LayersEventArgs<Address> e)
		{
			QueueUpdate(() => e);
		}
		void OnDomainGroupChanged(object sender, DomainGroupingEventArgs e)
		{
			QueueUpdate(() => e);
		}

		/// <summary>
		/// Route changes are not batched; the session is called synchronously on the thread that
		/// raised the event.
		/// </summary>
		void OnRouteMade(object sender, RouteEventArgs e)
		{
			var currentSession = Session;
			if (currentSession != null)
				currentSession.JoinComponentAndClonePane(e.Route);
		}
        void OnRouteUnmade(object sender, RouteEventArgs e)
		{
			var currentSession = Session;
			if (currentSession != null)
				currentSession.GenerateActionAndClonePane(e.Route);
		}

		
		void ProcessBatchedUpdates(object []updates)
		{
			// Cleared before the batch is handled, so changes arriving meanwhile are queued for the
			// next batch instead of being dropped.
			rebuildPending = false;

			// Read once so that the null check and the later calls use the same reference.
			var currentSession = Session;
			
			if (currentSession == null)
				return;
			 
			currentSession.TraceSource.TraceEvent(TraceEventType.Information, 0, "ProcessBatchedUpdates(count: {0})", updates.Length);
			
			// The trace message's second argument is the threshold, not the batch size.
			if (updates.Length >= ToolboxHelperActivityService.RebuildThreshold)
			{
				currentSession.TraceSource.TraceEvent(TraceEventType.Information, 0, 
				    "ProcessBatchedUpdates(count: {0}) completely rebuilding session data upon processing {1} updates", 
				    updates.Length, 
				    ToolboxHelperActivityService.RebuildThreshold);
				
				currentSession.DetachAssemblyAndClonePane();
			}
			else
			{
				currentSession.TraceSource.TraceEvent(TraceEventType.Information, 0, 
				    "ProcessBatchedUpdates(count: {0}) individually processing a small batch of updates",
				    updates.Length);

				
				// The list is copied under the lock so that Dispose clearing it cannot disturb the
				// loop, and the handlers run outside the lock.
				DialogTreeActivityService []categories;
				lock(updaters)
				{
					categories = updaters.ToArray();
				}
				
				foreach (var category in categories)
					category.ClearControlAndClonePane(updates, currentSession);
			}
		}


		protected override void Dispose(bool canDisposeManagedResources)
		{
			// Captured before Session is cleared, so the closing trace in finally can still write.
			var traceSource = Session?.TraceSource;

			traceSource?.TraceInformation($"QuerySessionMaintainer.Dispose({canDisposeManagedResources})");

			try
            {
				if (canDisposeManagedResources) {
          			var context = Session?.Context;
         			if (context != null)
          				Unsubscribe(context);

          			// Cleared before the batcher is disposed, so a late ProcessBatchedUpdates or
          			// route event finds no session and returns.
          			Session = null;
          			var currentBatcher = batcher;
          			if (currentBatcher != null) {
          				currentBatcher.Dispose();
          				batcher = null;
          			}

          			if (updaters != null) {
          				lock (updaters) {
          					foreach (var itemCategory in updaters)
          						itemCategory.Dispose();

          					updaters.Clear();
          				}
          			}
				}
            } 
			finally 
			{
				// Runs in finally, so base disposal happens even if unsubscribing or a handler's
				// Dispose throws.
				base.Dispose(canDisposeManagedResources);
				traceSource?.TraceInformation("~QuerySessionMaintainer.Dispose");
			}

		}
	}

}
