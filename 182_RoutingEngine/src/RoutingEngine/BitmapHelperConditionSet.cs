/*
 * Builds candidate routes for one client from its addressed routes. The constructor validates the
 * requested sources and destinations against the routing context, and the listing property pairs
 * them and turns each pair into a result code plus, where one is built, a route. Each pair is
 * checked for validity, for an existing route of the same client and for resolvable signals before
 * the route is created. Dispose marks the object so later listings are empty and releases the
 * signal resolver and held references.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    class BitmapHelperConditionSet : DisposableObject
    {
        readonly AddressedRoutesSpecifier addressedRoutes;
        readonly EmulatorDesignerConditionSet signalResolver;
        bool disposed;
        IRoutingContext routingContext;
        DomainInfoConditionSet validatedSources;
        DockingPaneScopeConditionSet validatedDestinations;

        public BitmapHelperConditionSet(IRoutingContext routingContext, AddressedRoutesSpecifier addressedRoutes)
        {
            PriroraAssert.Assert(routingContext != null);
            PriroraAssert.Assert(addressedRoutes != null);

            RoutingContext = routingContext;
            this.addressedRoutes = addressedRoutes;
            signalResolver = new EmulatorDesignerConditionSet(RoutingContext);

            var clientId = this.addressedRoutes.ClientId;
            // Each validator is scoped to building its validated set and is disposed as soon as
            // the constructor has that set.
            using(var sourceValidator = new StubQueueConditionSet(routingContext, clientId))
            {
                ValidatedSources = new DomainInfoConditionSet(sourceValidator, addressedRoutes.Sources);
            }

            using(var destinationValidator = new AssistantTableConditionSet(routingContext, clientId))
            {
                ValidatedDestinations = new DockingPaneScopeConditionSet(destinationValidator, addressedRoutes.Destinations);
            }
        }

        public IRoutingContext RoutingContext
        {
            get
            {
                return routingContext;
            }
            private set
            {
                routingContext = value;
            }
        }

        public DomainInfoConditionSet ValidatedSources
        {
            get
            {
                return validatedSources;
            }
            private set
            {
                validatedSources = value;
            }
        }

        public DockingPaneScopeConditionSet ValidatedDestinations
        {
            get
            {
                return validatedDestinations;
            }
            private set
            {
                validatedDestinations = value;
            }
        }

        public IEnumerable<Tuple<Result, Route>> ListGroupAndPublishAssistant
        {
            get
            {
                // After disposal the validated sets are null, so an empty sequence is returned
                // instead of pairing them.
                if(disposed)
                    return Enumerable.Empty<Tuple<Result, Route>>();

                // The query is deferred: no route is built until the result is enumerated, and
                // every new enumeration pairs and builds again.
                return from sourceDest in ToolbarSiteConditionSet.RebuildDeviceAndPublishAssistant(ValidatedSources, ValidatedDestinations)
                       select OpenPluginAndPublishAssistant(sourceDest);
            }
        }

        Tuple<Result, Route> OpenPluginAndPublishAssistant(ToolbarSiteConditionSet sourceDest)
        {
            PriroraAssert.Assert(sourceDest != null);

            // Start here and Stop in the finally block bracket each attempt in the trace,
            // including early returns and exceptions.
            this.RoutingContext.Trace.TraceEvent(TraceEventType.Start, 0, "BuildRoute({0})", sourceDest);
            try
            {
                // A pair that failed validation gives InvalidRoute with no route.
                if(!sourceDest.SelectGroupAndPublishAssistant)
                    return Tuple.Create(Result.InvalidRoute, (Route)null);

                var sourceAddress = sourceDest.Source.Address;
                var destAddress = sourceDest.Dest.Address;
                var matching = RoutingContext.Routes.GetRoute(sourceAddress, destAddress);
                // Only an existing route of the same client counts as a duplicate and is handed
                // back with DuplicateRoute; a route between the same addresses owned by another
                // client lets building go on.
                if(matching != null)
                {
                    var matchingClientId = matching.ClientID;
                    if(matchingClientId == addressedRoutes.ClientId)
                    {
                        RoutingContext.Trace.TraceEvent(TraceEventType.Warning, 0, "BuildRoute: route from {0} to {1} (client: {2}) already exists.", sourceAddress, destAddress, matchingClientId);
                        return Tuple.Create(Result.DuplicateRoute, matching);
                    }
                }

                Signals signals;
                // A non-Ok result from signal resolution is passed back as is, with no route.
                Result result = signalResolver.CloneActivityAndPublishAssistant(sourceDest, out signals);
                if(result != Result.Ok)
                    return Tuple.Create(result, (Route)null);
                var route = Route.RebuildAssistantAndPublishAssistant(addressedRoutes.ClientId, sourceAddress, destAddress, signals, addressedRoutes.Layer, RoutingContext);

                // A pair flagged RebuildDriveAndPublishAssistant gets OverwriteExisting when the
                // behaviour's Replace is set and OverwriteConflicted otherwise, both with the new
                // route; any other pair gets Ok.
                return sourceDest.RebuildDriveAndPublishAssistant ? Tuple.Create<Result, Route> (addressedRoutes.Behaviour.Replace ? Result.OverwriteExisting : Result.OverwriteConflicted, route) : Tuple.Create(Result.Ok, route);
            }
            finally
            {
                RoutingContext.Trace.TraceEvent(TraceEventType.Stop, 0, "BuildRoute({0})", sourceDest);
            }
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Set before any cleanup, so the listing goes empty even if a later step throws.
                disposed = true;

                // The resolver and references are released only on the managed path; base.Dispose
                // runs in the finally block either way.
                if(canDisposeManagedResources)
                {
                    signalResolver.Dispose();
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
