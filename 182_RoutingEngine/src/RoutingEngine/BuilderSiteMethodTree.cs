using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

using HostID = PRIRORA.SolraLor.HostID;
using Result = PRIRORA.RoutingEngine.Result;

// ReSharper disable once CheckNamespace
namespace PRIRORA.RoutingEngine
{
    /// <summary>
    ///     Builds routes between validated sources and destinations.
    /// </summary>
    /// <remarks>
    ///     Uses a combination of <see cref="EmulatorFactoryMethodTree" />, <see cref="RegistryContextMethodTree" />
    ///     and <see cref="DirectoryOptionsMethodTree" /> to build the route.
    /// </remarks>
    internal class BuilderSiteMethodTree : DisposableObject
    {
        private readonly AddressedRoutesSpecifier specifier;
        private readonly EmulatorFactoryMethodTree routerResolver;
        private bool                    isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="BuilderSiteMethodTree" /> class.
        /// </summary>
        /// <param name="routingContext">The routing context.</param>
        /// <param name="routesSpecifier">The routes specifier.</param>
        /// <remarks>
        /// Builds new <see cref="ValidatedSources"/> and <see cref="ValidatedDestinations"/> collections by resolving
        /// <paramref name="routesSpecifier"/> with respect to the ports known to the <paramref name="routingContext"/>.
        /// </remarks>
        public BuilderSiteMethodTree(IRoutingContext routingContext, AddressedRoutesSpecifier routesSpecifier)
        {
            PriroraAssert.Assert(routingContext != null);
            PriroraAssert.Assert(routesSpecifier != null);

            RoutingContext = routingContext;

            // save creation data
            specifier = routesSpecifier;

            // resolve router address
            routerResolver = new EmulatorFactoryMethodTree(RoutingContext);

            // extract local client identifier
            HostID localClientId = specifier.ClientId;

            // * resolve source addresses to ports.
            using (var concreteSources = new PartitionSettingsMethodTree(routingContext, localClientId))
            {
                // Sources are resolved against the ports known to the context for this client, so
                // an address the context does not know does not reach the build step.
                ValidatedSources = new RegistryContextMethodTree(concreteSources, routesSpecifier.Sources);
            }

            // * resolve destination addresses to ports.
            using (
                var concreteDestinations =
                    new DatabaseAttributeMethodTree(routingContext, localClientId))
            {
                ValidatedDestinations = new DirectoryOptionsMethodTree(concreteDestinations, routesSpecifier.Destinations);
            }
        }

        /// <summary>
        /// Gets the context used to resolve endpoints and build routes.
        /// </summary>
        public IRoutingContext RoutingContext { get; private set; }

        /// <summary>
        /// Gets the set of sources for which to build a route.
        /// </summary>
        /// <seealso cref="ValidatedDestinations"/>
        public RegistryContextMethodTree ValidatedSources { get; private set; }

        /// <summary>
        /// Gets the set of destinations for which to build a route.
        /// </summary>
        /// <remarks>
        /// The endpoint address must be fully resolved.
        /// </remarks>
        /// <seealso cref="ValidatedSources"/>
        public DirectoryOptionsMethodTree ValidatedDestinations { get; private set; }

        /// <summary>
        ///     Probes the client with a combination of sources and destinations. If both client, address and availability checks
        ///     pass for a given
        ///     source-destination combination it builds a route between the two endpoints.
        /// </summary>
        /// <returns>
        ///     A sequence of <see cref="Tuple{T1,T2}" /> objects, representing the outcome of <see cref="SolutionLoaderMethodTree" />
        ///     build attempts.
        /// </returns>
        /// <remarks>
        ///     The result is a sequence because more than one route can be built in "one-to-many" or "many-to-many" modes. Each
        ///     element
        ///     has a <see cref="Result"/> describing the outcome of the build attempt and the built <see cref="Route"/>
        ///     object if the attempt was successful.
        /// </remarks>
        public IEnumerable<Tuple<Result, Route>> CloneMemoryAndPublishLine {
            get {
                // Once disposed, the validated collections are null, so an empty sequence is
                // returned instead of enumerating them.
                if (isDisposed)
                {
                    return Enumerable.Empty<Tuple<Result, Route>>();
                }

                // The sequence is lazy: each pair is built only as the caller enumerates, so the
                // trace and database lookups in BuildRoute run at that point, not when this
                // property is read.
                return SolutionLoaderMethodTree.DeletePaneAndPublishLine(ValidatedSources, ValidatedDestinations)
                                      .Select(BuildRoute);
            }
        }

        /// <summary>
        /// Returns route object if possible.
        /// </summary>
        /// <param name="sourceAndDestination">The source and destination pair to build a route for.</param>
        /// <returns>The outcome of the build attempt and the built route, if any.</returns>
        private Tuple<Result, Route> BuildRoute(SolutionLoaderMethodTree sourceAndDestination)
        {
            PriroraAssert.Assert(sourceAndDestination != null);

            RoutingContext.Trace.TraceEvent(TraceEventType.Start, 0, string.Format("BuildRoute({0})", sourceAndDestination));
            try
            {
                // make sure we have a source and a destination
                if (!sourceAndDestination.RemoveAddinAndPublishLine)
                {
                    return Tuple.Create(Result.InvalidRoute, (Route) null);
                }

                // make sure the destination was not already connected
                Address sourceAddress = sourceAndDestination.Source.Address;
                Address destinationAddress = sourceAndDestination.Dest.Address;
                Route existingRoute = RoutingContext.Routes.GetRoute(sourceAddress, destinationAddress);

                // A route that already exists for this pair but belongs to another client is not
                // reported here; building continues and the pair's own replacement flag decides
                // the result further down.
                if (existingRoute != null)
                {
                    HostID clientID = existingRoute.ClientID;
                    // The same client asking again for an existing route gets that route back with
                    // DuplicateRoute, and the other pairs are still processed.
                    if (clientID == specifier.ClientId)
                    {
                        // report duplicate route but continue processing the rest:
                        RoutingContext.Trace.TraceEvent(TraceEventType.Warning, 0,
                                                        string.Format(
                                                                      "BuildRoute: route from {0} to {1} (client: {2}) already exists.",
                                                                      sourceAddress, destinationAddress, clientID));
                        return Tuple.Create(Result.DuplicateRoute, existingRoute);
                    }
                }

                // resolve the port address into a valid routed signal
                Result resolveRouterResult = routerResolver.PrintConfigAndPublishLine(sourceAndDestination, out var routedSignal);
                // A failure to resolve the routed signal is passed back unchanged, with no route.
                if (resolveRouterResult != Result.Ok)
                {
                    return Tuple.Create(resolveRouterResult, (Route) null);
                }

                // package up everything and send it back to the caller
                Route localRoute = Route.GenerateOutlineAndPublishLine(specifier.ClientId, sourceAddress,
                                                             destinationAddress, routedSignal, specifier.Layer, RoutingContext);

                // build the result pair:
                //   First item is success with replacement or failure - depends on the replacement flag.
                //   Second is the route or a null reference.
                if (sourceAndDestination.BuildToolboxAndPublishLine)
                {
                    var result = specifier.Behaviour?.Replace == true
                                     ? Result.ReplacedRoute
                                     : Result.DuplicateRoute;

                    // A null Behaviour counts as not replacing, as the null check in this trace
                    // expects.
                    RoutingContext.Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("BuildRoute route: {0}, replace: {1}, result: {2}", localRoute, specifier.Behaviour?.Replace, result));

                    return Tuple.Create(result, localRoute);
                }

                var localResult = Result.Ok;

                RoutingContext.Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("BuildRoute route: {0}, replace: {1}, result: {2}", localRoute, specifier.Behaviour?.Replace, localResult));

                return Tuple.Create(localResult, localRoute);
            }
            finally
            {
                // The Stop event is traced on every exit path, including the early returns, so
                // Start and Stop always pair up in the trace.
                RoutingContext.Trace.TraceEvent(TraceEventType.Stop, 0, string.Format("BuildRoute({0})", sourceAndDestination));
            }
        }
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // The flag is set first so the property above returns an empty sequence even if
                // disposal later throws.
                isDisposed = true;

                if (canDisposeManagedResources)
                {
                    // always dispose the router resolver:
                    routerResolver.Dispose();

                    // Dropping these references makes any later BuildRoute call fail with a null
                    // reference instead of using stale state.
                    RoutingContext = null;

                    ValidatedSources = null;
                    ValidatedDestinations = null;
                }
            }
            finally
            {
                // The base class runs its own disposal even if releasing the resolver throws.
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
