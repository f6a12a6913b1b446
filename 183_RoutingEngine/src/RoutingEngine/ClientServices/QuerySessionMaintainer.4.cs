/*
 * Connects a query session to domain and routing events and feeds them through two Batcher
 * instances. Domain events reach one Batcher and route events reach the other, each as event args,
 * wrappers or RefreshEventType values. When a batch is delivered, Dispatch splits it into runs of
 * the same type and passes each run to the first matching handler from the list tied to that
 * Batcher. Subscription happens in the constructor, and Dispose has to run to remove the handlers
 * again.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.UtilsLib;


namespace RoutingEngine.ClientServices
{
	internal sealed class QuerySessionMaintainer : DisposableObject
	{
		#region operative

		public QuerySessionMaintainer(QuerySession session)
		{
			Session = session;

			// Handler order matters: Dispatch uses the first handler in the list whose
			// AttachConnection accepts a run's type.
			requestQueue = new List<SymbolSettingsGroupAttribute>()
			               	{
			               		new DomainNameChangedHandler(),
			               		new DomainStatusChangedHandler(),
			               		new ImageManagerGroupAttribute(),
			               	};

			resultsQueue = new List<SymbolSettingsGroupAttribute>()
			               	{
			               		new TreeNodeDesignerGroupAttribute(),
			               		new VectorAttributeGroupAttribute(),
			               	};

			// The DomainsQueue and RoutesQueue methods are the callbacks that receive each batch
			// as an object array.
			domainsQueue = new Batcher<object>("QuerySessionMaintainer.Domains", null, DomainsQueue,
			                                   1000);
			routesQueue = new Batcher<object>("QuerySessionMaintainer.Routes", null, RoutesQueue,
			                                  50);

			// With a null session or a session without a routing context, nothing is subscribed
			// and no events are ever queued.
			Attach(Session?.Context);
		}


		public QuerySession Session { get; private set; }

		#endregion


		#region attach

		private void Attach(ISessionContext context)
		{
			var routingContext = context?.RoutingContext;
			if (routingContext == null)
				return;

			//--- subscribe to network events
			var domainsManager = routingContext.NetManager.Domains;
			domainsManager.DomainRegistered += OnDomainRegistered;
			domainsManager.DomainUnregistered += OnDomainUnregistered;
			domainsManager.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
			domainsManager.DomainNameChanged += OnDomainNameChanged;
			domainsManager.DomainLayersChanged += OnDomainLayersChanged;
			domainsManager.DomainGroupChanged += OnDomainGroupChanged;
			//--- subscribe to routing events
			var routingServer = routingContext.RoutingServer;
			routingServer.RouteMade += OnRouteMade;
			routingServer.RouteUnmade += OnRouteUnmade;
		}

		/// <summary>
		/// Must get the same context that Attach received, otherwise the handlers stay subscribed
		/// to the old event sources.
		/// </summary>
		private void Detach(ISessionContext context)
		{
			var routingContext = context?.RoutingContext;
			if (routingContext == null)
				return;

			//--- unsubscribe from network events
			var domainsManager = routingContext.NetManager.Domains;
			domainsManager.DomainRegistered -= OnDomainRegistered;
			domainsManager.DomainUnregistered -= OnDomainUnregistered;
			domainsManager.DomainNetworkStatusChanged -= OnDomainNetworkStatusChanged;
			domainsManager.DomainNameChanged -= OnDomainNameChanged;
			domainsManager.DomainLayersChanged -= OnDomainLayersChanged;
			domainsManager.DomainGroupChanged -= OnDomainGroupChanged;
			//--- unsubscribe from routing events
			var routingServer = routingContext.RoutingServer;
			routingServer.RouteMade -= OnRouteMade;
			routingServer.RouteUnmade -= OnRouteUnmade;
		}

		private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
		{
			// Registration, layer and group events queue only a RefreshEventType value, not their
			// args, so handlers see only which kind of change happened. The null-conditional drops
			// events that arrive after Dispose has cleared the queue.
			domainsQueue?.AddData(ImageManagerGroupAttribute.RefreshEventType.DomainRegistered);
		}

		private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
		{
			domainsQueue?.AddData(ImageManagerGroupAttribute.RefreshEventType.DomainUnregistered);
		}

		private void OnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> e)
		{
			// Status and name events queue the args themselves, and the status and name handlers
			// select them by exact type.
			domainsQueue?.AddData(e);
		}

		private void OnDomainNameChanged(object sender, NameChangedEventArgs<Address> e)
		{
			domainsQueue?.AddData(e);
		}

		private void OnDomainLayersChanged(object sender, LayersEventArgs<Address> e)
		{
			domainsQueue?.AddData(ImageManagerGroupAttribute.RefreshEventType.DomainLayersChanged);
		}

		private void OnDomainGroupChanged(object sender, DomainGroupingEventArgs e)
		{
			domainsQueue?.AddData(ImageManagerGroupAttribute.RefreshEventType.DomainGroupChanged);
		}

		private void OnRouteMade(object sender, RouteEventArgs e)
		{
			// Made and unmade routes are wrapped in different types so that Dispatch can send them
			// to different handlers.
			routesQueue?.AddData(new TreeNodeDesignerGroupAttribute.PackageDictionaryGroupAttribute(e.Route));
		}

		private void OnRouteUnmade(object sender, RouteEventArgs e)
		{
			routesQueue?.AddData(new VectorAttributeGroupAttribute.ComponentTableGroupAttribute(e.Route));
		}

		private void Dispatch(object[] items, List<SymbolSettingsGroupAttribute> handlers)
		{
			var session = Session;
			// The whole batch is dropped when the session is gone or
			// CloneToolboxAndAttachConnection is false.
			if (session == null || !session.CloneToolboxAndAttachConnection)
				return;

			//--- find actual handlers and publish
			var scheduled = false;
			int last, next;
			for (next = 0; next < items.Length; next = last)
			{
				// The empty loop below moves last past every following item of the same type.
				// Example: [Name, Name, Status, Enum] gives the runs [0,2), [2,3) and [3,4).
				var type = items[next].GetType();

				//--- retrieve a sequence of objects with the same type
				for (last = next + 1; last < items.Length && items[last].GetType() == type; ++last)
				{
				}
				//--- find a handler capable of dealing with these objects
				var handler = handlers.Find(h => h.AttachConnection(type));
				// Once any handler in this batch returns true, later handlers whose ClearServer is
				// true are skipped, while handlers whose ClearServer is false still run. Runs
				// whose type has no handler are ignored.
				if (handler != null && (!scheduled || !handler.ClearServer))
				{
					//--- pass these objects to the handler
					scheduled |= handler.DeployControl(new ArraySegment<object>(items, next, last - next),
					                                   session);
				}
			}
		}

		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				// The Batchers are disposed and nulled before Detach, which stops further
				// callbacks. Detach and clearing Session run even when canDisposeManagedResources
				// is false, and base disposal runs even if these steps throw.
				if (canDisposeManagedResources)
				{
					//--- dispose managed objects
					if (domainsQueue != null)
					{
						domainsQueue.Dispose();
						domainsQueue = null;
					}
					if (routesQueue != null)
					{
						routesQueue.Dispose();
						routesQueue = null;
					}
				}

				Detach(Session?.Context);

				// With Session set to null, any later Dispatch call returns at once.
				Session = null;
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}

		#endregion


		#region event handling

		private void DomainsQueue(object[] items)
		{
			Dispatch(items, requestQueue);
		}

		private void RoutesQueue(object[] items)
		{
			Dispatch(items, resultsQueue);
		}

		#endregion


		#region private

		private Batcher<object> domainsQueue;
		private Batcher<object> routesQueue;
		/// <summary>
		/// These are handler lists, not queues: requestQueue serves domain batches and resultsQueue
		/// serves route batches.
		/// </summary>
		private readonly List<SymbolSettingsGroupAttribute> requestQueue;
		private readonly List<SymbolSettingsGroupAttribute> resultsQueue;

		#endregion
	}
}
