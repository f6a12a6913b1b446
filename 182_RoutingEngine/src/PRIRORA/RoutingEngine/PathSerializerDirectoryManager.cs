/*
 * Builds routes for one AddressedRoutesSpecifier. The constructor validates the specifier's
 * sources and destinations against the router for the client. SearchReferenceAndReplaceDomain
 * pairs the validated sources and destinations lazily and runs BuildRoute on each pair. BuildRoute
 * checks for an existing route of the same client, asks the signal builder for signals, and
 * creates the route, reporting Ok, a duplicate, a replacement or a failure. Disposing stops any
 * enumeration still in progress before the next pair and releases the signal builder and
 * references.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    #region MultipleRouteHandler
    /// <summary>
    /// Handles part of router's job: routes processing logic
    /// </summary>
    /// <remarks>Build this handler for each call of Router.BuildRoute and discard after route(s) are built</remarks>
    class PathSerializerDirectoryManager : DisposableObject
    {
        private readonly AddressedRoutesSpecifier specifier;
        private readonly StubLayoutDirectoryManager signalBuilder;
        /// <summary>
        /// Set by Dispose and read before the sequence starts and again before each pair, so
        /// disposal mid-enumeration stops further BuildRoute calls.
        /// </summary>
        private bool disposed;
        private Router router;
        private ProjectQueueDirectoryManager validatedSources;
        private MenuItemTokenDirectoryManager validatedDestinations;

        public PathSerializerDirectoryManager(Router router, AddressedRoutesSpecifier specifier) : base() {
            PriroraAssert.Assert(router != null);
            PriroraAssert.Assert(specifier != null);

            Router = router;
            this.specifier = specifier;
            signalBuilder = new StubLayoutDirectoryManager(Router);

            var clientId = this.specifier.ClientId;
            // The source and destination helpers are needed only while validating, so each is
            // disposed as soon as its validated list is built.
            using (var sources = new DomainTreeDirectoryManager(router, clientId))
                ValidatedSources = new ProjectQueueDirectoryManager(sources, specifier.Sources);

            using (var destinations = new NodeInfoDirectoryManager(router, clientId))
                ValidatedDestinations = new MenuItemTokenDirectoryManager(destinations, specifier.Destinations);
        }

        public PRIRORA.RoutingEngine.Router Router {
            get => router;
            private set => router = value;
        }
        
        public ProjectQueueDirectoryManager ValidatedSources {
            get => validatedSources;
            private set => validatedSources = value;
        }
        
        public MenuItemTokenDirectoryManager ValidatedDestinations {
            get => validatedDestinations;
            private set => validatedDestinations = value;
        }
        
        /// <summary>
        /// Pairs the validated sources with the validated destinations and builds a route for each pair.
        /// </summary>
        /// <return>A tuple with result and route set (in case if route was built)</return>
        public IEnumerable<Tuple<Result, Route>> SearchReferenceAndReplaceDomain => 
            disposed ? Enumerable.Empty<Tuple<Result, Route>>() 
                     : TeltanexOptionsDirectoryManager.SortToolboxAndReplaceDomain(ValidatedSources, ValidatedDestinations).TakeWhile(p => !disposed).Select(BuildRoute);

        /// <summary>
        /// Result order: an invalid pair gives InvalidRoute; a route that already exists for the
        /// same client gives DuplicateRoute with that route; a failed signal build returns its
        /// result; otherwise the new route comes back with Ok, RouteReplace or DuplicateRoute.
        /// </summary>
        private Tuple<Result, Route> BuildRoute(TeltanexOptionsDirectoryManager pair)
        {
            PriroraAssert.Assert(pair != null);
            Router.Trace.TraceEvent(TraceEventType.Start, 0, $"BuildRoute({pair})");
            // The Stop trace in finally pairs with the Start trace on every return and on
            // exceptions.
            try
            {
                // no valid addresses - don't build route
                if (!pair.SaveLineAndReplaceDomain)
                    return Tuple.Create(Result.InvalidRoute, (Route)null);

                // check if route already exists
                var source = pair.Source.Address;
                var destination = pair.Dest.Address;
                var route = RouteDatabase.Instance.GetRoute(source, destination);
                if (route != null)
                {
                    var routeClientID = route.ClientID;
                    // An existing route owned by another client is not a duplicate here; building
                    // continues and may report RouteReplace or DuplicateRoute further down.
                    if (routeClientID == specifier.ClientId)
                    {
                        Router.Trace.TraceEvent(TraceEventType.Warning, 0, $"BuildRoute: route from {source} to {destination} (client: {routeClientID}) already exists.");
                        return Tuple.Create(Result.DuplicateRoute, route);
                    }
                }

                // Signals come from the builder; any result other than Ok returns with no route,
                // before a Route is created.
                var result = signalBuilder.ShowToolboxAndReplaceDomain(pair, out Signals signal);
                if (result != Result.Ok)
                    return Tuple.Create(result, (Route)null);

                var route_ = Route.RemoveRegistryAndReplaceDomain(specifier.ClientId, source, destination, signal, specifier.Layer, this.Router);
                if (pair.DeletePartitionAndReplaceDomain)
                {
                    // With no Behaviour the comparison is null == true, which is false, so the
                    // result is DuplicateRoute.
                    var res = specifier.Behaviour?.ShouldReplace(route_) == true ? Result.RouteReplace : Result.DuplicateRoute;
                    Router.Trace.TraceEvent(TraceEventType.Verbose, 0, $"BuildRoute route: {route_}, replace: {specifier.Behaviour?.ReplaceMode}, result: {res}");
                    return Tuple.Create(res, route_);
                }

                var res2 = Result.Ok;
                Router.Trace.TraceEvent(TraceEventType.Verbose, 0, $"BuildRoute route: {route_}, replace: {specifier.Behaviour?.ReplaceMode}, result: {res2}");
                return Tuple.Create(res2, route_);
            }
            finally
            {
                Router.Trace.TraceEvent(TraceEventType.Stop, 0, $"BuildRoute({pair})");
            }
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Set first and even when only unmanaged cleanup runs, so a running enumeration
                // stops before reaching BuildRoute with a cleared Router.
                disposed = true;
                if (canDisposeManagedResources)
                {
                    signalBuilder.Dispose();
                    Router = null;
                    ValidatedSources = null;
                    ValidatedDestinations = null;
                }
            }
            finally
            {
                // Runs in finally so base cleanup happens even if disposing the signal builder
                // throws.
                base.Dispose(canDisposeManagedResources);
            }
        }

    }
    #endregion
}
