/*
 * Turns one addressed route request into candidate routes. The constructor validates the request's
 * sources and destinations through short-lived resolver factories. MakeRoutes pairs them, and for
 * each pair BatchBuildDialogAndJoinDirectory checks for a duplicate, registers any stream and
 * builds the route, returning a result with the route or null. The builder owns a client stream
 * resolver that Dispose releases, and once disposed, MakeRoutes yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
   internal class RouteRequestBuilder : DisposableObject
   {
      public IRoutingContext RoutingContext { get; private set; }
      public PageMemoryResolver ValidatedSources { get; private set; }
      public ProcessResolverMemoryResolver ValidatedDestinations { get; private set; }

      private readonly AddressedRoutesSpecifier m_specifier;
      /// <summary>
      /// Owned by this builder and released in Dispose; it registers the stream for each pair as
      /// routes are built.
      /// </summary>
      private readonly ClientStreamMemoryResolver m_streamManager;
      private bool m_isDisposed;

      public RouteRequestBuilder(/*!*/ IRoutingContext /*!*/ routingContext, /*!*/ AddressedRoutesSpecifier /*!*/ specifier)
      {
         PriroraAssert.Assert(routingContext != null);
         PriroraAssert.Assert((object)specifier != null);

         RoutingContext = routingContext;
         m_specifier = specifier;
         m_streamManager = new ClientStreamMemoryResolver(RoutingContext);

         HostID hostID = m_specifier.ClientId;
         // Each factory is disposed as soon as the resolver's constructor returns, so a resolver
         // must finish using it during construction.
         using (var factory = new MemoryFactoryMemoryResolver(routingContext, hostID))
            // Validated sources and destinations.
            ValidatedSources = new PageMemoryResolver(factory, specifier.Sources);

         using (var factory = new DomainScopeMemoryResolver(routingContext, hostID))
            ValidatedDestinations = new ProcessResolverMemoryResolver(factory, specifier.Destinations);
      }

      // Tries to build routes (may be many).
      public IEnumerable<Tuple<Result, Route>> MakeRoutes
      {
         get
         {
            // The disposed check runs when the property is read, not when the returned sequence is
            // enumerated.
            if (m_isDisposed)
               return Enumerable.Empty<Tuple<Result, Route>>();

            // Select is deferred, so each pair is built only while the sequence is enumerated, and
            // enumerating it twice registers streams and builds routes twice.
            return QueueOptionsMemoryResolver.EditToolboxAndJoinDirectory(ValidatedSources, ValidatedDestinations)
                                         .Select(BatchBuildDialogAndJoinDirectory);
         }
      }

      // Tries to build a route from context and request.
      private Tuple<Result, Route> BatchBuildDialogAndJoinDirectory(QueueOptionsMemoryResolver queueOptions)
      {
         PriroraAssert.Assert(queueOptions != null);
         RoutingContext.Trace.TraceEvent(TraceEventType.Start, 0, string.Format("BuildRoute({0})", queueOptions));
         try
         {
            // A pair that fails this check gives InvalidRoute with no route.
            if (!queueOptions.BatchBuildAndJoinDirectory)
               return Tuple.Create(Result.InvalidRoute, (Route)null);

            Address /*!*/ sourceAddress = queueOptions.Source.Address;
            Address /*!*/ destinationAddress = queueOptions.Dest.Address;

            // Check for existing route (with the same client id).
            var existingRoute = RoutingContext.Routes.GetRoute(sourceAddress, destinationAddress);
            if (existingRoute != null)
            {
               HostID existingRouteClientID = existingRoute.ClientID;
               // Only a route owned by the same client counts as a duplicate; a route from another
               // client falls through, and a new route is built for the pair.
               if (existingRouteClientID == m_specifier.ClientId)
               {
                  RoutingContext.Trace.TraceEvent(TraceEventType.Warning, 0, string.Format("BuildRoute: route from {0} to {1} (client: {2}) already exists.", sourceAddress, destinationAddress, existingRouteClientID));
                  return Tuple.Create(Result.DuplicateRoute, existingRoute);
               }
            }

            // Register route stream (if any).
            Signals signals;
            Result streamResult = m_streamManager.RegisterConfigAndJoinDirectory(queueOptions, out signals);
            // A failed stream registration passes its own result back with a null route.
            if (streamResult != Result.Ok)
               return Tuple.Create(streamResult, (Route)null);

            // Build the actual route.
            Route route = Route.ResolveConditionAndJoinDirectory(m_specifier.ClientId, sourceAddress, destinationAddress, signals, m_specifier.Layer, RoutingContext);

            // So far, so good!
            // Is it a query route?
            if (queueOptions.QuoteDockingPaneAndJoinDirectory)
               return Tuple.Create(m_specifier.Behaviour.Replace ? Result.QueryReplace : Result.QueryKeep, route);
            else
               return Tuple.Create(Result.Ok, route);
         }
         finally
         {
            // This runs on every return path, so each Start trace is paired with a Stop.
            RoutingContext.Trace.TraceEvent(TraceEventType.Stop, 0, string.Format("BuildRoute({0})", queueOptions));
         }
      }

      // Disposes the client stream and releases the context and validated addresses.
      protected override /*!*/ void Dispose(Boolean canDisposeManagedResources)
      {
         try
         {
            // Set first so MakeRoutes returns an empty sequence even if a later step throws;
            // base.Dispose sits in finally for the same reason.
            m_isDisposed = true;
            if (canDisposeManagedResources)
            {
               m_streamManager.Dispose();
               RoutingContext = null;
               ValidatedSources = null;
               ValidatedDestinations = null;
            }
         }
         finally
         {
            base.Dispose(canDisposeManagedResources);
         }
      }
   }
}
