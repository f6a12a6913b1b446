/*
 * Keeps a query session up to date by listening to domain-manager and routing-server events and
 * feeding them through two batchers. Each event handler queues either the raw event args or a
 * wrapper refresh or route event. Each batcher later calls ProcessBatch. ProcessBatch splits the
 * batch into runs of consecutive items with the same runtime type and gives each run to the first
 * processor that accepts that type. Once a processor returns true, processors flagged
 * IsSkippedAfterHandled are skipped for the rest of that batch. Dispose stops the batchers,
 * detaches from the events and clears the handlers.
 */
namespace RoutingEngine.ClientServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.UtilsLib;

internal sealed class QuerySessionMaintainer : DisposableObject
{
    private Batcher<object> domainUpdatesBatcher;
    private Batcher<object> routeUpdatesBatcher;
    private readonly IEnumerable<UpdatesProcessor> domainProcessors;
    private readonly IEnumerable<UpdatesProcessor> routeProcessors;
    public QuerySessionMaintainer(
      IHandlesRoutingServerUpdates routingServerUpdatesHandler,
      IHandlesDomainManagerUpdates domainManagerUpdatesHandler,
      ISessionContext sessionContext)
    {
      RoutingServerUpdatesHandler = routingServerUpdatesHandler;
      DomainManagerUpdatesHandler = domainManagerUpdatesHandler;
      SessionContext = sessionContext;
      // Each processor accepts one distinct exact item type, so at most one processor in a list
      // matches a given run.
      domainProcessors = new List<DomainManagerUpdatesProcessor>()
      {
        new DomainNameChangedProcessor(),
        new DomainStatusChangedProcessor(),
        new DomainRefreshProcessor()
      };
      routeProcessors = new List<RoutingServerUpdatesProcessor>()
      {
        new RouteMadeProcessor(),
        new RouteUnmadeProcessor()
      };
      // Domain and route events use separate batchers. Each batch therefore holds one family of
      // events and goes to the matching processor list and handler.
      domainUpdatesBatcher = new Batcher<object>("QuerySessionMaintainer.Domains", (TraceSource) null, ProcessDomainUpdates, 1000);
      routeUpdatesBatcher = new Batcher<object>("QuerySessionMaintainer.Routes", (TraceSource) null, ProcessRouteUpdates, 50);
      // Subscribing last means any event raised from here on finds both batchers already created.
      Subscribe();
    }

    public IHandlesRoutingServerUpdates RoutingServerUpdatesHandler
    {
      get;
      private set;
    }

    public IHandlesDomainManagerUpdates DomainManagerUpdatesHandler
    {
      get;
      private set;
    }

    public ISessionContext SessionContext
    {
      get;
      private set;
    }

    private void Subscribe()
    {
      // Nothing is subscribed without a session context and a routing context, and Unsubscribe
      // makes the same check. Domain events come from the shared NetManager instance, and route
      // events come from the router's server.
      Router router = this.SessionContext?.RoutingContext;
      if (router == null)
        return;
      DomainsManager domains = NetManager.Instance.Domains;
      domains.DomainRegistered += OnDomainRegistered;
      domains.DomainUnregistered += OnDomainUnregistered;
      domains.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
      domains.DomainNameChanged += OnDomainNameChanged;
      domains.DomainLayersChanged += OnDomainLayersChanged;
      domains.DomainGroupChanged += OnDomainGroupChanged;
      RoutingServer routingServer = router.RoutingServer;
      routingServer.RouteMade += OnRouteMade;
      routingServer.RouteUnmade += OnRouteUnmade;
    }

    private void Unsubscribe()
    {
      Router router = this.SessionContext?.RoutingContext;
      if (router == null)
        return;
      DomainsManager domains = NetManager.Instance.Domains;
      domains.DomainRegistered -= OnDomainRegistered;
      domains.DomainUnregistered -= OnDomainUnregistered;
      domains.DomainNetworkStatusChanged -= OnDomainNetworkStatusChanged;
      domains.DomainNameChanged -= OnDomainNameChanged;
      domains.DomainLayersChanged -= OnDomainLayersChanged;
      domains.DomainGroupChanged -= OnDomainGroupChanged;
      RoutingServer routingServer = router.RoutingServer;
      routingServer.RouteMade -= OnRouteMade;
      routingServer.RouteUnmade -= OnRouteUnmade;
    }

    private void OnDomainRegistered(
      object sender,
      RegistrationEventArgs<Address> e)
    {
      // Only the kind is queued here, because the refresh processor reads args only for
      // unregistrations. The ?. drops events that arrive after Dispose has nulled the batcher.
      this.domainUpdatesBatcher?.AddData(
        new DomainRefreshProcessor.DomainRefreshEvent(DomainRefreshProcessor.DomainRefreshKind.Registered, null));
    }

    private void OnDomainUnregistered(
      object sender,
      RegistrationEventArgs<Address> e)
    {
      // Unregistration keeps its args, because DomainRefreshProcessor reads the domain item from
      // them.
      this.domainUpdatesBatcher?.AddData(new DomainRefreshProcessor.DomainRefreshEvent(DomainRefreshProcessor.DomainRefreshKind.Unregistered, e));
    }

    private void OnDomainNetworkStatusChanged(
      object sender,
      NetworkStatusEventArgs<Address> e)
    {
      // Status changes are queued as their own event args, and their runtime type selects
      // DomainStatusChangedProcessor.
      this.domainUpdatesBatcher?.AddData(e);
    }

    private void OnDomainNameChanged(
      object sender,
      NameChangedEventArgs<Address> e)
    {
      this.domainUpdatesBatcher?.AddData(e);
    }

    private void OnDomainLayersChanged(
      object sender,
      LayersEventArgs<Address> e)
    {
      this.domainUpdatesBatcher?.AddData(
        new DomainRefreshProcessor.DomainRefreshEvent(DomainRefreshProcessor.DomainRefreshKind.LayersChanged, null));
    }

    private void OnDomainGroupChanged(
      object sender,
      DomainGroupingEventArgs e)
    {
      this.domainUpdatesBatcher?.AddData(
        new DomainRefreshProcessor.DomainRefreshEvent(DomainRefreshProcessor.DomainRefreshKind.GroupChanged, null));
    }

    private void OnRouteMade(
      object sender,
      RouteEventArgs e)
    {
      // Made and unmade routes get different wrapper types, so they form separate runs and reach
      // different processors.
      this.routeUpdatesBatcher?.AddData(
        new RouteMadeProcessor.RouteMadeEvent(e.Route));
    }

    private void OnRouteUnmade(object sender, RouteEventArgs e)
    {
      this.routeUpdatesBatcher?.
        AddData(new RouteUnmadeProcessor.RouteUnmadeEvent(e.Route));
    }

    private void ProcessBatch(
      object[] items,
      IEnumerable<UpdatesProcessor> processors,
      IHandlesUpdates updatesHandler)
    {
      List<UpdatesProcessor> processorList = processors.ToList<UpdatesProcessor>();
      // If the handler is null (it is cleared by Dispose) or reports no valid processing data, the
      // whole batch is dropped.
      if (updatesHandler == null || !updatesHandler.HasValidProcessingData)
        return;
      int start = 0;
      bool handled = false;
      int end;
      // Example: for the items [Name, Name, Refresh, Name], the runs are [0,2), [2,3) and [3,4).
      // If the Refresh run returns true, the final Name run is skipped, because domain processors
      // are skipped after handled.
      for (; start < items.Length; start = end)
      {
        Type itemType = items[start].GetType();
        end = start + 1;
        while (end < items.Length && items[end].GetType() == itemType)
          ++end;
        // A run whose type no processor accepts is ignored.
        UpdatesProcessor processor = processorList.Find(p => p.CanProcess(itemType));
        // Route processors have IsSkippedAfterHandled false, so they are never skipped.
        if (processor != null && (!handled || !processor.IsSkippedAfterHandled))
          handled |= processor.Process(new ArraySegment<object>(items, start, end - start), updatesHandler);
      }
    }

    protected override void Dispose(bool canDisposeManagedResources)
    {
      try
      {
        if (canDisposeManagedResources)
        {
          // Batchers are disposed and nulled only on the managed path. After that, the ?. in the
          // event handlers ignores late events.
          if (this.domainUpdatesBatcher != null)
          {
            this.domainUpdatesBatcher.Dispose();
            this.domainUpdatesBatcher = null;
          }
          if (this.routeUpdatesBatcher != null)
          {
            this.routeUpdatesBatcher.Dispose();
            this.routeUpdatesBatcher = null;
          }
        }
        // Unsubscribing runs on both dispose paths and still needs SessionContext, so it comes
        // before SessionContext is cleared.
        this.Unsubscribe();
        RoutingServerUpdatesHandler = null;
        DomainManagerUpdatesHandler = null;
        SessionContext = null;
      }
      finally
      {
        // Runs in finally so the base disposal happens even if unsubscribing throws.
        base.Dispose(canDisposeManagedResources);
      }
    }

    private void ProcessDomainUpdates(object[] items)
    {
      this.ProcessBatch(items, this.domainProcessors, DomainManagerUpdatesHandler);
    }

    private void ProcessRouteUpdates(object[] items)
    {
      this.ProcessBatch(items, routeProcessors, RoutingServerUpdatesHandler);
    }
}
