/*
 * A base for types that implement IInhibitsUnrouting without supporting it: both explicit
 * interface members throw NotSupportedException, so any call through the interface fails.
 */
using System;

using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
   internal abstract class InhibitsUnroutingBase : IInhibitsUnrouting
   {
      bool IInhibitsUnrouting.InhibitsUnmakingExistingRoute(Route route)
      {
         throw new NotSupportedException();
      }

      void IInhibitsUnrouting.HandleInhibitedUnmakingExistingRoute(Route route, IRoutingContext routingContext)
      {
         throw new NotSupportedException();
      }
   }
}
