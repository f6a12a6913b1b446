/*
 * A base routing context where subclasses supply only Routes. The trace, routing server, net
 * manager, stream manager and client manager getters all throw NotSupportedException, so such a
 * context suits only code that reads routes.
 */
using System;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
   // Routing context that only provides its routes.
   internal abstract class RoutingContextBase : IRoutingContext
   {
      public abstract RouteDatabase Routes { get; }

      /// <summary>
      /// Code that traces through the context, such as RouteRequestBuilder, cannot run against this
      /// base.
      /// </summary>
      public SeverityTraceSource Trace
      {
         get { throw new NotSupportedException(); }
      }

      public RoutingServer RoutingServer
      {
         get { throw new NotSupportedException(); }
      }

      public NetManager NetManager
      {
         get { throw new NotSupportedException(); }
      }

      public RouteStreamer StreamManager
      {
         get { throw new NotSupportedException(); }
      }

      public ClientManager ClientManager
      {
         get { throw new NotSupportedException(); }
      }
   }
}
