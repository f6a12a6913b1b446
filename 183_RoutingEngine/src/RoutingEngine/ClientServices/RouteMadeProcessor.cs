/*
 * Collects the routes from a run of route-made events and passes them to the routing-server
 * handler in a single call. The nested event type gives made routes their own runtime type in a
 * batch.
 */
namespace RoutingEngine.ClientServices;
using System;
using System.Collections.Generic;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.UtilsLib;

internal sealed class RouteMadeProcessor : RoutingServerUpdatesProcessor
{
    public RouteMadeProcessor()
    {
    }

    public override bool CanProcess(Type itemType)
    {
      return itemType == typeof (RouteMadeProcessor.RouteMadeEvent);
    }

    protected override bool Process(
      IEnumerable<object> items,
      IHandlesRoutingServerUpdates updatesHandler)
    {
      List<Route> routes = [];
      foreach (object item in items)
      {
        if (item is RouteMadeProcessor.RouteMadeEvent)
        {
          RouteMadeProcessor.RouteMadeEvent routeEvent = (RouteMadeProcessor.RouteMadeEvent) item;
          routes.Add(routeEvent.Route);
        }
      }
      updatesHandler.HandleRoutesMade(routes);
      // Always returns false, so route batches never mark themselves handled.
      return false;
    }

    /// <summary>
    /// An immutable wrapper around the route reported by the routing server's RouteMade event,
    /// queued on the route batcher.
    /// </summary>
    public class RouteMadeEvent
    {
        private readonly Route route;
        public RouteMadeEvent(Route route)
        {
            this.route = route;
        }

        public Route Route => this.route;
    }
}
