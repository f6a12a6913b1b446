/*
 * Carries out route lifecycle steps against a TeltanexFactoryRegistryTree and keeps its database
 * and the client informed of each one. QuoteOptions turns the names in a specifier into addresses,
 * and DisconnectDialog builds one specifier per layer for the routes that touch a port.
 * NavigateSolution tears a route down, LoadWindow builds and adds one, and QuoteSymbol activates
 * one. SplitStore tears a route down and builds its copy in its place. The lifecycle methods share
 * the same private helpers: RebuildImage, AddRouteToDatabase, DeactivateRouteAndRemoveFromDatabase
 * and the two client notifiers.
 */
namespace PRIRORA.RoutingEngine
{
    using Utils;
    using PRIRORA.NetworkTypes;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.SolraLor;
    using System.Diagnostics;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;

    /// <summary>
    /// Paired additions to the ControlLayer tree and the StreamRegistry.
    /// </summary>
    public static class ControlLayoutRegistryTree
    {
        /// <summary>
        /// Resolve the client, source and destination names of a route
        /// specifier into addresses.
        /// </summary>
        public static Result QuoteOptions(
            this TeltanexFactoryRegistryTree urlList,
            EmulatorCollectionRegistryTree cancelInitialized,
            out PathEditorRegistryTree parentVersion)
        {
            // Cleared first so that every early failure return below leaves the caller with null
            // rather than a half-built specifier.
            parentVersion = null;

            // The same netManager resolves the client, every source and every destination, so all
            // names are looked up in one domain set.
            var netManager = urlList.NavigateSolution;
            DomainName[] sourceNames = cancelInitialized.Sources.ToArray();
            DomainName[] destinationNames = cancelInitialized.Destinations.ToArray();

            HostID clientId;
            DomainName clientName = cancelInitialized.ClientName;

            // With no client name the local host becomes the client; only a named client can fail
            // resolution.
            if (clientName == null)
            {
                clientId = netManager.LocalID;

                urlList.urlList.TraceEvent(TraceEventType.Verbose, 0,
                    "ResolveToAddressedRoutesSpecifier: implicitly using local host {0} as routing client", clientId);
            }
            else
            {
                try
                {
                    // Resolve can fail in two ways: by throwing FormatException for a malformed
                    // name, or by returning a HostID whose IsSet is false. Both lead to
                    // UnknownClient.
                    clientId = netManager.Domains.Resolve(clientName, NetworkTypes.RoutingAssignerArgs.IoStyle.CreationOnly).HostID;
                }
                catch (FormatException)
                {
                    urlList.urlList.TraceEvent(TraceEventType.Error, 0,
                        "ResolveToAddressedRoutesSpecifier: badly formatted client {0}", clientName);
                    return Result.UnknownClient;
                }
                if (!clientId.IsSet)
                {
                    urlList.urlList.TraceEvent(TraceEventType.Error, 0,
                        "ResolveToAddressedRoutesSpecifier: unknown client {0}", clientName);
                    return Result.UnknownClient;
                }
            }

            // Sources and destinations are gathered into separate lists that may differ in length;
            // an empty name list gives an empty list and does not fail.
            var sources = new List<Address>();

            // The first bad source aborts the whole call with UnknownSource, so no partial list is
            // ever returned.
            foreach (DomainName sourceName in sourceNames)
            {
                try
                {
                    Address source = netManager.Domains.Resolve(sourceName, NetworkTypes.RoutingAssignerArgs.IoStyle.Source);
                    // A name that resolves but is qualified below NetworkNesting.ComponentIndex is
                    // rejected the same way as one that cannot be parsed.
                    if (source.QualifiedTo < NetworkNesting.ComponentIndex)
                    {
                        urlList.urlList.TraceEvent(TraceEventType.Error, 0,
                            "ResolveToAddressedRoutesSpecifier: unknown source domain '{0}'", sourceName);
                        return Result.UnknownSource;
                    }
                    urlList.urlList.TraceEvent(TraceEventType.Verbose, 0,
                        "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}", source, sourceName);
                    sources.Add(source);
                }
                catch (FormatException)
                {
                    urlList.urlList.TraceEvent(TraceEventType.Error, 0,
                        "ResolveToAddressedRoutesSpecifier: badly formatted source domain '{0}'", sourceName);
                    return Result.UnknownSource;
                }
            }

            var destinations = new List<Address>();

            // Destinations are handled in the same way as sources, but with the Destination
            // IoStyle and the UnknownDestination result.
            foreach (DomainName destinationName in destinationNames)
            {
                try
                {
                    Address destination = netManager.Domains.Resolve(destinationName, NetworkTypes.RoutingAssignerArgs.IoStyle.Destination);
                    if (destination.QualifiedTo < NetworkNesting.ComponentIndex)
                    {
                        urlList.urlList.TraceEvent(TraceEventType.Error, 0,
                            "ResolveToAddressedRoutesSpecifier: unknown destination domain '{0}'", destinationName);
                        return Result.UnknownDestination;
                    }
                    urlList.urlList.TraceEvent(TraceEventType.Verbose, 0,
                        "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}", destination, destinationName);
                    destinations.Add(destination);
                }
                catch (FormatException)
                {
                    urlList.urlList.TraceEvent(TraceEventType.Error, 0,
                        "ResolveToAddressedRoutesSpecifier: badly formatted destination domain '{0}'", destinationName);
                    return Result.UnknownDestination;
                }
            }

            // The specifier is only built once the client and every source and destination have
            // resolved. Layer is copied from the request, and Behaviour comes from the request's
            // Replace flag under the VectorCollectionRegistryTree.urlList policy.
            parentVersion = new PathEditorRegistryTree(sources, destinations);
            parentVersion.ClientId = clientId;
            parentVersion.Layer = cancelInitialized.Layer;
            parentVersion.Behaviour = new ToolbarRegistryTree(VectorCollectionRegistryTree.urlList, cancelInitialized.Replace);

            return Result.Ok;
        }

        /// <summary>
        /// Deactivate a route, remove it from the database and notify its client.
        /// </summary>
        internal static Result NavigateSolution(this TeltanexFactoryRegistryTree registry, Route route)
        {
            // The using block disposes the SolutionRegistryTree after the finally block below has
            // logged Stop.
            using (var solution = new SolutionRegistryTree(route, registry))
            {
                registry.urlList.TraceEvent(TraceEventType.Start, 0, "UnmakeRoute {0}", solution);
                // The try/finally makes sure the Stop trace pairs with Start on every return path,
                // including the early failure return.
                try
                {
                    SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information,
                        0, "Unmaking route {0}.", solution);

                    // The client is only told through LoadWindow once the route is out of the
                    // database; a failed removal returns before any notification.
                    Result result = DeactivateRouteAndRemoveFromDatabase(registry, solution);
                    if (result != Result.Ok)
                    {
                        return result;
                    }

                    return registry.NotifyClient(solution, streams => streams.LoadWindow);
                }
                finally
                {
                    registry.urlList.TraceEvent(TraceEventType.Stop, 0, "UnmakeRoute {0}", solution);
                }
            }
        }

        /// <summary>
        /// Replace a route with a freshly built copy of itself, unless the copy
        /// is identical to the original.
        /// </summary>
        internal static Result SplitStore(this TeltanexFactoryRegistryTree registry, Route route)
        {
            // The original route's SolutionRegistryTree stays open while a second one is opened
            // for the copy further down.
            using (var solution = new SolutionRegistryTree(route, registry))
            {
                registry.urlList.TraceEvent(TraceEventType.Start, 0, "RemakeRoute {0}", solution);
                try
                {
                    // On failure GetCopy has already logged the warning and set copy to null, so
                    // the caller just returns its result.
                    Result copyResult = GetCopy(registry, route, out Route copy);
                    if (copyResult != Result.Ok)
                    {
                        return copyResult;
                    }

                    // An identical copy means rebuilding would change nothing, so the original is
                    // left active and in the database, and Ok is returned.
                    if (copy.Equals(route))
                    {
                        registry.urlList.TraceEvent(TraceEventType.Verbose, 0,
                            "RemakeRoute {0}: rebuilt route is identical to original", solution);
                        return Result.Ok;
                    }

                    // The original is torn down before the copy is built and added, so the two are
                    // never in the database together.
                    Result teardownResult = DeactivateRouteAndRemoveFromDatabase(registry, solution);
                    if (teardownResult != Result.Ok)
                    {
                        registry.urlList.TraceEvent(TraceEventType.Error, 0,
                            "RemakeRoute {0}: failed to tear-down original route: {1}",
                            route, teardownResult);
                        return teardownResult;
                    }

                    using (var newRouteConfig = new SolutionRegistryTree(copy, registry))
                    {
                        // The copy is rebuilt under the VectorCollectionRegistryTree.urlList
                        // policy, which RebuildImage treats as abort-on-failure, so a copy that
                        // fails to rebuild is not added.
                        if (!RebuildImage(registry, newRouteConfig,
                            VectorCollectionRegistryTree.urlList, out Result rebuildResult))
                        {
                            return rebuildResult;
                        }

                        Result addResult = AddRouteToDatabase(registry, newRouteConfig);
                        if (addResult != Result.Ok)
                        {
                            return addResult;
                        }

                        // The client hears of the replacement through RebuildImage only after the
                        // copy is in the database.
                        return registry.NotifyClient(newRouteConfig, streams => streams.RebuildImage);
                    }
                }
                finally
                {
                    registry.urlList.TraceEvent(TraceEventType.Stop, 0, "RemakeRoute {0}", solution);
                }
            }
        }

        /// <summary>
        /// Build, for each layer, specifiers for the routes that touch the
        /// given port, addressed to the given client.
        /// </summary>
        public static PathEditorRegistryTree[] DisconnectDialog(
            this TeltanexFactoryRegistryTree urlList,
            HostID cancelInitialized, Address parentVersion, Address childUrl,
            ToolbarRegistryTree userDataID = null, HostID? categoryID = null)
        {
            // Takes the routes that DeleteStubAndTestStream returns for the port. When categoryID
            // is given they are first passed through InsertPane with it; otherwise they are used
            // as they are.
            Route[] routes = urlList.SortForm.DeleteStubAndTestStream(parentVersion,
                NetworkTypes.RoutingAssignerArgs.IoStyle.CreationOnly);
            if (categoryID.HasValue)
            {
                routes = AspectHelperRegistryTree.InsertPane(routes, categoryID.Value);
            }
            // One specifier per distinct layer among the routes; with no routes the result is an
            // empty array. Every group shares a single builder, whose MakeSpecifier method group
            // holds the host, port, replacement and behaviour.
            return routes.GroupBy(route => route.Layer).Select(
                new DisconnectSpecifierBuilder()
                {
                    hostId = cancelInitialized,
                    port = parentVersion,
                    replacement = childUrl,
                    behaviour = userDataID
                }.MakeSpecifier).ToArray();
        }

        /// <summary>
        /// Asks Route.DisableDialogAndTestStream to build a fresh route from the original's client
        /// ID, source and destination addresses and layer.
        /// </summary>
        private static Result GetCopy(this TeltanexFactoryRegistryTree registry,
            Route route, out Route copy)
        {
            Tuple<Result, Route> copyAttempt = Route.DisableDialogAndTestStream(route.ClientID,
                route.Source.Address, route.Destination.Address,
                route.Layer, registry);
            Result result = copyAttempt.Item1;

            // Item2 is only read when Item1 is Ok; on any other result copy is null, so callers
            // must check the returned Result first.
            if (result != Result.Ok)
            {
                registry.urlList.TraceEvent(TraceEventType.Warning, 0,
                    "GetCopy {0}: failed to create copy: {1}", route, result);
                copy = null;
            }
            else
            {
                copy = copyAttempt.Item2;
            }

            return result;
        }

        /// <summary>
        /// Build a new route's image, add it to the database and notify its client.
        /// </summary>
        internal static Result LoadWindow(this TeltanexFactoryRegistryTree registry,
            Route route, VectorCollectionRegistryTree failurePolicy)
        {
            // The steps run in a fixed order: rebuild, add to the database, then notify. A failure
            // at any step returns before the later ones run.
            using (var solution = new SolutionRegistryTree(route, registry))
            {
                registry.urlList.TraceEvent(TraceEventType.Start, 0, "ConfigureNewRoute {0}", solution);
                try
                {
                    // Under the cancelInitialized policy a failed rebuild still returns true, so
                    // the route goes on to be added and announced.
                    if (!RebuildImage(registry, solution, failurePolicy, out Result rebuildResult))
                    {
                        return rebuildResult;
                    }

                    Result addResult = AddRouteToDatabase(registry, solution);
                    if (addResult != Result.Ok)
                    {
                        return addResult;
                    }

                    // The value returned to the caller is this SortForm notification's result; the
                    // second notification below only logs a warning.
                    Result result = registry.NotifyClient(solution, streams => streams.SortForm);
                    // A route that is already past Unactivated also gets the QuoteSymbol
                    // notification, so the client learns both that it exists and that it is
                    // initialised.
                    if (route.ActivityStatus != Route.Activity.Unactivated)
                    {
                        Result initialisedResult = registry.NotifyClient(solution, streams => streams.QuoteSymbol);
                        if (initialisedResult != Result.Ok)
                        {
                            registry.urlList.TraceEvent(TraceEventType.Warning, 0,
                                "ConfigureNewRoute {0}: client returned {1} upon notification of the route already being initialised.",
                                solution, initialisedResult);
                        }
                    }
                    return result;
                }
                finally
                {
                    registry.urlList.TraceEvent(TraceEventType.Stop, 0, "ConfigureNewRoute {0}", solution);
                }
            }
        }

        /// <summary>
        /// Activate a route that has not yet been activated and notify its client.
        /// </summary>
        internal static Result QuoteSymbol(this TeltanexFactoryRegistryTree registry, Route route)
        {
            using (var solution = new SolutionRegistryTree(route, registry))
            {
                registry.urlList.TraceEvent(TraceEventType.Start, 0, "TryInitialiseRoute {0}", solution);
                try
                {
                    // Only an Unactivated route can be initialised; any other status gives
                    // InvalidRoute without touching the route or telling the client.
                    if (route.ActivityStatus != Route.Activity.Unactivated)
                    {
                        return Result.InvalidRoute;
                    }

                    // The same DisposeGroupAndTestStream call that RebuildImage uses; a failure is
                    // returned before the client is notified.
                    Result result = route.DisposeGroupAndTestStream(registry);
                    if (result != Result.Ok)
                    {
                        registry.urlList.TraceEvent(TraceEventType.Warning, 0,
                            "TryInitialiseRoute {0} got {1} activating and adding to database",
                            solution, result);

                        return result;
                    }

                    return registry.NotifyClient(solution, streams => streams.QuoteSymbol);
                }
                finally
                {
                    registry.urlList.TraceEvent(TraceEventType.Stop, 0, "TryInitialiseRoute {0}", solution);
                }
            }
        }

        /// <summary>
        /// Rebuild the image of a route and, if this fails, apply the failure policy.
        /// </summary>
        /// <param name="registry">
        /// The bearer of the routing layer.
        /// </param>
        /// <param name="solution">
        /// The route to be rebuilt.
        /// </param>
        /// <param name="failurePolicy">
        /// What to do in the event of failure.
        /// </param>
        /// <param name="rebuildResult">
        /// The result of the rebuild.
        /// </param>
        /// <returns>
        /// Whether the route may go on.
        /// </returns>
        private static bool RebuildImage(this TeltanexFactoryRegistryTree registry,
            SolutionRegistryTree solution, VectorCollectionRegistryTree failurePolicy, out Result rebuildResult)
        {
            // On success the failure policy is never consulted and true is returned with
            // rebuildResult Ok.
            rebuildResult = solution.Route.DisposeGroupAndTestStream(registry);
            if (rebuildResult == Result.Ok)
            {
                return true;
            }

            // In both known cases rebuildResult keeps the failure code. Only the boolean differs:
            // urlList stops the route and cancelInitialized lets it go on.
            switch (failurePolicy)
            {
            case VectorCollectionRegistryTree.urlList:
                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Error, 0,
                    "Failed initialising {0}: {1}; aborting route.", solution, PackageSiteStubLoader.ConnectWindow(rebuildResult));
                return false;

            case VectorCollectionRegistryTree.cancelInitialized:
                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0,
                    "Failed initialising {0}: {1}; allowing route to persist.", solution, PackageSiteStubLoader.ConnectWindow(rebuildResult));
                return true;

            default:
                // Any other policy value is a caller error and throws rather than guessing whether
                // the route may go on.
                throw new ArgumentOutOfRangeException(nameof(failurePolicy));
            }
        }

        private static Result AddRouteToDatabase(this TeltanexFactoryRegistryTree registry, SolutionRegistryTree solution)
        {
            // On failure the client is told through ResolveDockingPane along with the failure
            // code. The database result is still what is returned, whatever that notification
            // gives back.
            Result result = registry.SortForm.RemoveDatabaseAndTestStream(solution.Route, registry.NavigateSolution);
            if (result != Result.Ok)
            {
                registry.urlList.TraceEvent(TraceEventType.Error, 0,
                    "AddRouteToDatabase {0}: failed to add to database: {1}", solution, result);

                registry.NotifyClientOfFailure(solution, result, streams => streams.ResolveDockingPane);
            }
            return result;
        }

        private static Result DeactivateRouteAndRemoveFromDatabase(this TeltanexFactoryRegistryTree registry, SolutionRegistryTree solution)
        {
            // A failed deactivation is only logged, and removal from the database is still
            // attempted, so the route never stays in the database just because deactivation
            // failed.
            Result result = solution.Route.UnregisterAspectAndTestStream(registry);
            if (result != Result.Ok)
            {
                registry.urlList.TraceEvent(TraceEventType.Warning, 0,
                    "DeactivateRouteAndRemoveFromDatabase {0}: deactivate returned: {1}", solution, result);
            }

            // Only a failed removal is passed back; if deactivation failed but removal worked, Ok
            // is returned.
            Result removeResult = registry.SortForm.AttachIconAndTestStream(solution.Route, registry.NavigateSolution);
            if (removeResult != Result.Ok)
            {
                registry.urlList.TraceEvent(TraceEventType.Error, 0,
                    "DeactivateRouteAndRemoveFromDatabase {0}: failed to remove from database: {1}",
                    solution, removeResult);
                return removeResult;
            }

            return Result.Ok;
        }

        private static Result NotifyClient(this TeltanexFactoryRegistryTree registry,
            SolutionRegistryTree solution, Func<StreamRegistryTree, Func<Route, Result>> notification)
        {
            // notification picks one handler from registry.DisconnectDialog, which is then called
            // with the route. For example, streams => streams.LoadWindow calls the LoadWindow
            // handler.
            Result result = notification(registry.DisconnectDialog)(solution.Route);
            switch (result)
            {
            // UnknownClient marks the route Orphaned but is still returned, so callers see the
            // failure as well.
            case Result.UnknownClient:
                registry.urlList.TraceEvent(TraceEventType.Warning, 0,
                    "NotifyClient {0}: client could not be notified; orphaning route", solution);

                solution.Route.OwnershipStatus = Route.Ownership.Orphaned;
                break;

            case Result.Ok:
                break;

            default:
                registry.urlList.TraceEvent(TraceEventType.Warning, 0,
                    "NotifyClient {0}: client returned \"{1}\"", solution, result);
                break;
            }

            return result;
        }

        private static void NotifyClientOfFailure(this TeltanexFactoryRegistryTree registry,
            SolutionRegistryTree solution, Result failure, Func<StreamRegistryTree,
            Func<Route, Result, Result>> notification)
        {
            // Like NotifyClient but passes the failure code too. Its outcome is only traced,
            // nothing is returned, and an unreachable client does not orphan the route.
            Result result = notification(registry.DisconnectDialog)(solution.Route, failure);
            switch (result)
            {
            case Result.UnknownClient:
                registry.urlList.TraceEvent(TraceEventType.Warning, 0,
                    "NotifyClientOfFailure {0}: client could not be notified.", solution);
                break;

            case Result.Ok:
                break;

            default:
                registry.urlList.TraceEvent(TraceEventType.Warning, 0,
                    "NotifyClientOfFailure {0}: client returned \"{1}\".", solution, result);
                break;
            }
        }

        /// <summary>
        /// Holds the fixed inputs of DisconnectDialog in fields so its MakeSpecifier method can be
        /// passed to Select as a one-argument method group.
        /// </summary>
        private sealed class DisconnectSpecifierBuilder
        {
            public HostID hostId;
            public Address port;
            public Address replacement;
            /// <summary>
            /// May be null; MakeSpecifier then falls back to ToolbarRegistryTree.urlList.
            /// </summary>
            public ToolbarRegistryTree behaviour;

            /// <summary>
            /// Build the specifier for the routes of one layer, superimposing
            /// the replacement address on whichever endpoint lies at the port.
            /// </summary>
            /// <param name="layerRoutes">
            /// The routes of one layer.
            /// </param>
            public PathEditorRegistryTree MakeSpecifier(IGrouping<Layers, Route> layerRoutes)
            {
                // The list capacities set from count are an upper bound, because routes that touch
                // the port at neither end add nothing.
                Route[] routes = layerRoutes.ToArray();
                int count = routes.Length;

                var sources = new List<Address>(count);
                var destinations = new List<Address>(count);

                // Each route adds to both lists or to neither, so sources and destinations stay
                // index-aligned. Suppose route A starts at the port and ends at d1, route B starts
                // at s2 and ends inside the port, and route C touches neither. The sources are
                // then [replacement over A's source, s2], the destinations [d1, replacement over
                // B's destination], and C is dropped.
                foreach (Route route in routes)
                {
                    // The source is tested first, so a route that lies at the port at both ends
                    // has only its source replaced.
                    if (port.EqualsOrNests(route.Source.Address))
                    {
                        sources.Add(replacement.SuperimposeOn(route.Source.Address));
                        destinations.Add(route.Destination.Address);
                    }
                    else if (port.EqualsOrNests(route.Destination.Address))
                    {
                        sources.Add(route.Source.Address);
                        destinations.Add(replacement.SuperimposeOn(route.Destination.Address));
                    }
                }

                // Layer is the group key, so every specifier covers exactly one layer.
                return new PathEditorRegistryTree(sources, destinations)
                {
                    ClientId = hostId,
                    Layer = layerRoutes.Key,
                    Behaviour = behaviour ?? ToolbarRegistryTree.urlList
                };
            }
        }
    }
}
