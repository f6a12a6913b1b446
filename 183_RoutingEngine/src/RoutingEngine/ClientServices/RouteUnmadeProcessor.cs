/*
 * Collects the routes from a run of route-unmade events and passes them to the routing-server
 * handler in a single call. The nested event type keeps unmade routes in runs separate from made
 * ones.
 */
namespace RoutingEngine.ClientServices;
using System;
using System.Collections.Generic;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.UtilsLib;

internal sealed class RouteUnmadeProcessor : RoutingServerUpdatesProcessor
{
    public RouteUnmadeProcessor()
    {
    }

    public override bool CanProcess(Type itemType)
    {
      return itemType == typeof (RouteUnmadeProcessor.RouteUnmadeEvent);
    }

    protected override bool Process(
      IEnumerable<object> items,
      IHandlesRoutingServerUpdates updatesHandler)
    {
      List<Route> routes = [];
      foreach (object item in items)
      {
        if (item is RouteUnmadeProcessor.RouteUnmadeEvent)
        {
          RouteUnmadeProcessor.RouteUnmadeEvent routeEvent = (RouteUnmadeProcessor.RouteUnmadeEvent) item;
          routes.Add(routeEvent.Route);
        }
      }
      updatesHandler.HandleRoutesUnmade(routes);
      // Always returns false, so the batch's handled flag is never set by this processor.
      return false;
    }

    /// <summary>
    /// An immutable wrapper around the route reported by the routing server's RouteUnmade event,
    /// queued on the route batcher.
    /// </summary>
    public class RouteUnmadeEvent
    {
        private readonly Route route;
        public RouteUnmadeEvent(Route route)
        {
            this.route = route;
        }

        public Route Route => this.route;
    }
}
