/*
 * A base routing client where subclasses supply only ClientId. Each route notification returns
 * Result.Ok, and a failed make is ignored. These members are not virtual, so derived classes
 * cannot override them.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
   // Routing client that accepts every route notification.
   internal abstract class RoutingClientBase : IRoutingClient
   {
      public abstract HostID ClientId { get; }

      public Result HandleRouteMade(Route route)
      {
         return Result.Ok;
      }

      public Result HandleRouteUnmade(Route route)
      {
         return Result.Ok;
      }

      public Result HandleRouteInitialised(Route route)
      {
         return Result.Ok;
      }

      public Result HandleRouteAdjusted(Route route)
      {
         return Result.Ok;
      }

      public void HandleMakeRouteFailed(Route failedRoute, Result failureResult)
      {
      }
   }
}
