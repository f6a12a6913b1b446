/*
 * Checks a client's route specification and turns it into candidate routes. The constructor builds
 * validated source and destination sets, each through a search object that is disposed as soon as
 * its set exists. CopyEmulatorAndClearCommand then lazily pairs those sets and passes each
 * candidate to BuildRoute, which returns a result code with an optional route. Disposing the
 * instance ends any enumeration in progress and makes later enumerations empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    internal class PathSettingsBuilderType : EphemeralObject
    {
        private readonly AddressedRoutesSpecifier specifier;
        private bool disposed;

        public PathSettingsBuilderType(IRoutingContext context,
            AddressedRoutesSpecifier routesSpecifier)
        {
            RoutingContext = context;
            specifier = routesSpecifier;

            HostID clientId = specifier.ClientId;
            using (var srcSearch = new PackageSetBuilderType(context, clientId))
            {
                ValidatedSources = new FunctionLayoutBuilderType(srcSearch, routesSpecifier.Sources);
            }
            using (var destSearch = new DomainSettingsBuilderType(context, clientId))
            {
                ValidatedDestinations = new DriveManagerBuilderType(destSearch, routesSpecifier.Destinations);
            }
        }

        public IRoutingContext RoutingContext
        {
            get;
            private set;
        }

        public FunctionLayoutBuilderType ValidatedSources
        {
            get;
            private set;
        }

        public DriveManagerBuilderType ValidatedDestinations
        {
            get;
            private set;
        }
        public IEnumerable<Tuple<Result, Route>> CopyEmulatorAndClearCommand
        {
            get
            {
                // The disposed check must come first because disposal nulls ValidatedSources and
                // ValidatedDestinations. The sequence is lazy, and TakeWhile rechecks disposed
                // before each candidate, so disposing mid-enumeration stops it at the next item.
                return disposed ? Enumerable.Empty<Tuple<Result, Route>>() : DirectoryResolverBuilderType.EnableAspect(ValidatedSources, ValidatedDestinations).TakeWhile(candidate => !disposed).Select(BuildRoute);
            }
        }
        private Tuple<Result, Route> BuildRoute(DirectoryResolverBuilderType candidate)
        {
            RoutingContext.Trace.TraceEvent(
                TraceEventType.Start, 0, "BuildRoute({0})", candidate);

            try
            {
                // A candidate that fails this check is rejected with InvalidRoute and a null
                // route, before any lookup or registration takes place.
                if (!candidate.RebuildOutline)
                {
                    return Tuple.Create(Result.InvalidRoute, default(Route));
                }
                // Look up any existing route between the two addresses.
                Address source = candidate.Source.Address, dest = candidate.Dest.Address;
                Route existingRoute = RoutingContext.Routes.GetRoute(source, dest);

                // If there is already an equal route leave off
                if (existingRoute != null)
                {
                    var routeClient = existingRoute.ClientID;
                    // An existing route only counts as a duplicate when the same client owns it,
                    // and then that route is returned with DuplicateRoute. A route held by another
                    // client does not stop registration below.
                    if (routeClient == specifier.ClientId)
                    {
                        RoutingContext.Trace.TraceEvent(
                            TraceEventType.Warning, 0,
                            "BuildRoute: route from {0} to {1} (client: {2}) already exists.",
                            source, dest, routeClient);
                        return Tuple.Create(Result.DuplicateRoute, existingRoute);
                    }
                }

                // Get a route object to reflect the information.
                Tuple<Result, Route> routeRes = Route.RegisterTextFileAndClearCommand(
                    specifier.ClientId, source, dest, specifier.Layer, RoutingContext);
                // A successful registration on a candidate with ReduceBuilder set is relabelled.
                // If Behaviour is present and Replace is true, the result becomes OkReplacedRoute.
                // If Behaviour is null or Replace is false, it becomes OkRemovedRoute. Failed
                // registrations pass through unchanged.
                if (routeRes.Item1 == Result.Ok && candidate.ReduceBuilder)
                {
                    var result = specifier.Behaviour?.Replace == true ?
                    Result.OkReplacedRoute : Result.OkRemovedRoute;
                    return Tuple.Create(result, routeRes.Item2);
                }

                return routeRes;
            }
            finally
            {
                // Putting the Stop event in finally pairs it with the Start event on every exit,
                // including early returns and exceptions.
                RoutingContext.Trace.TraceEvent(
                    TraceEventType.Stop, 0, "BuildRoute({0})", candidate);
            }
        }
        /// <summary>
        /// Releases all resources used by this instance of <see cref="PathSettingsBuilderType"/>.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The flag is set even on the finalizer path, so enumeration stops either way.
            // References are cleared only on explicit disposal.
            disposed = true;

            if (disposing)
            {
                RoutingContext = null;
                ValidatedSources = null;
                ValidatedDestinations = null;
            }
        }
    }
}
