namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;

    /// <summary>
    /// Manage routes.
    /// </summary>
    /// <remarks>
    /// Includes activation, deactivation, maintenance, registration and deregistration of routes.
    /// </remarks>
    internal static class TemplateProviderServerLayout
    {
        /// <summary>
        /// Convert a route list request into a routing engine route list store.
        /// </summary>
        /// <param name="routingEngine">
        /// Routing engine instance to use.
        /// </param>
        /// <param name="request">
        /// Request to convert.
        /// </param>
        /// <param name="specifier">
        /// Route specifier that has been created.
        /// </param>
        /// <returns>
        /// Result Ok if specifier created, otherwise an error code.
        /// </returns>
        public static Result DisconnectAspect(this TemplateListServerLayout routingEngine, 
            BuilderListServerLayout request, out LineLayoutServerLayout specifier)
        {
            // Set first so that every early error return leaves the caller with null.
            specifier = null;

            NetManager net = routingEngine.UncheckMethod;

            DomainName[] sourceNames = request.Sources.ToArray();
            DomainName[] destinationNames = request.Destinations.ToArray();

            HostID clientId;
            DomainName clientName = request.ClientName;
            // With no client name, the request is taken as coming from the local host.
            if (clientName == null)
            {
                clientId = net.LocalID;

                routingEngine.nextPropStore.TraceEvent(
                    TraceEventType.Verbose, 
                    0, 
                    "ResolveToAddressedRoutesSpecifier: implicitly using local host {0} as routing client", 
                    clientId);
            }
            else
            {
                // Convert client name to HostID
                try
                {
                    clientId = net.Domains.Resolve(clientName, NetworkTypes.RoutingAssignerArgs.IoStyle.HostName).HostID;
                }
                catch (FormatException)
                {
                    routingEngine.nextPropStore.TraceEvent(
                        TraceEventType.Error, 
                        0, 
                        "ResolveToAddressedRoutesSpecifier: badly formatted client {0}", 
                        clientName);
                    return Result.UnknownClient;
                }
                // A name that resolves to an unset host ID makes the whole request fail, with no
                // specifier built.
                if (!clientId.IsSet)
                {
                    routingEngine.nextPropStore.TraceEvent(
                        TraceEventType.Error, 
                        0, 
                        "ResolveToAddressedRoutesSpecifier: unknown client {0}", 
                        clientName);
                    return Result.UnknownClient;
                }
            }

            List<Address> sources = new List<Address>();
            foreach (DomainName name in sourceNames)
            {
                try
                {
                    // Convert source domain names to Addresses.
                    Address address = net.Domains.Resolve(name, NetworkTypes.RoutingAssignerArgs.IoStyle.Source);
                    // A source that resolves above node level counts as unknown. The first bad or
                    // badly formatted name ends the conversion, so the out value stays null and
                    // later names are never resolved.
                    if (address.QualifiedTo < Layers.Node)
                    {
                        routingEngine.nextPropStore.TraceEvent(
                            TraceEventType.Error, 
                            0, 
                            "ResolveToAddressedRoutesSpecifier: unknown source domain '{0}'", 
                            name);
                        return Result.UnknownSource;
                    }

                    routingEngine.nextPropStore.TraceEvent(
                        TraceEventType.Verbose, 
                        0, 
                        "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}", 
                        address, 
                        name);
                    sources.Add(address);
                }
                catch (FormatException)
                {
                    routingEngine.nextPropStore.TraceEvent(
                        TraceEventType.Error, 
                        0, 
                        "ResolveToAddressedRoutesSpecifier: badly formatted source domain '{0}'", 
                        name);
                    return Result.UnknownSource;
                }
            }

            List<Address> destinations = new List<Address>();
            foreach (DomainName name in destinationNames)
            {
                try
                {
                    // Convert destination domain names to Addresses.
                    Address address = net.Domains.Resolve(name, NetworkTypes.RoutingAssignerArgs.IoStyle.Destination);

                    // The same node-level rule as for sources applies, with its own error code.
                    if (address.QualifiedTo < Layers.Node)
                    {
                        routingEngine.nextPropStore.TraceEvent(
                            TraceEventType.Error, 
                            0, 
                            "ResolveToAddressedRoutesSpecifier: unknown destination domain '{0}'", 
                            name);
                        return Result.UnknownDestination;
                    }

                    routingEngine.nextPropStore.TraceEvent(
                        TraceEventType.Verbose, 
                        0, 
                        "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}", 
                        address,
                        name);
                    destinations.Add(address);
                }
                catch (FormatException)
                {
                    routingEngine.nextPropStore.TraceEvent(
                        TraceEventType.Error, 
                        0, 
                        "ResolveToAddressedRoutesSpecifier: badly formatted destination domain '{0}'", 
                        name);
                    return Result.UnknownDestination;
                }
            }

            // An empty source or destination list still produces a specifier. The request's
            // Replace and Layer values are passed through unchecked.
            LineLayoutServerLayout routesSpecifier = new LineLayoutServerLayout(sources, destinations);
            routesSpecifier.ClientId = clientId;
            routesSpecifier.Layer = request.Layer;
            routesSpecifier.Replace = request.Replace;

            specifier = routesSpecifier;
            return Result.Ok;
        }

        /// <summary>
        /// Make a route unmakeable, removing it from the database
        /// </summary>
        /// <param name="routingEngine">
        /// Routing engine instance to use.
        /// </param>
        /// <param name="route">
        /// Route to unmake.
        /// </param>
        public static Result QuoteReference(this TemplateListServerLayout routingEngine, Route route)
        {
            // The context is disposed on every exit path after the Stop trace in the finally
            // block, so each Start trace always has a matching Stop.
            using (DeviceContextServerLayout cookie = new DeviceContextServerLayout(route, routingEngine))
            {
                routingEngine.nextPropStore.TraceEvent(TraceEventType.Start, 0, "UnmakeRoute {0}", cookie);
                try
                {
                    Result result = routingEngine.DeactivateRouteAndRemoveFromDatabase(cookie);
                    if (result != Result.Ok)
                    {
                        return result;
                    }

                    // The client is notified only after the route has been deactivated and
                    // removed. A failed removal returns before any notification.
                    return routingEngine.NotifyClient(cookie, UnmadeNotifier);
                }
                finally
                {
                    routingEngine.nextPropStore.TraceEvent(TraceEventType.Stop, 0, "UnmakeRoute {0}", cookie);
                }
            }
        }

        /// <summary>
        /// Replace an active route (usually to change the source or destination addresses)
        /// </summary>
        /// <param name="routingEngine">
        /// Routing engine to use.
        /// </param>
        /// <param name="route">
        /// Route identifying the route to replace.
        /// </param>
        /// <returns>
        /// Result of the operation.
        /// </returns>
        public static Result UncheckMethod(this TemplateListServerLayout routingEngine, Route route)
        {
            using (DeviceContextServerLayout cookie = new DeviceContextServerLayout(route, routingEngine))
            {
                routingEngine.nextPropStore.TraceEvent(TraceEventType.Start, 0, "RemakeRoute {0}", cookie);
                try
                {
                    Route oldRoute;
                    // The replacement copy is built before anything is torn down, so a failure
                    // here leaves the existing route untouched.
                    Result result = routingEngine.GetCopy(route, out oldRoute);
                    if (result != Result.Ok)
                    {
                        return result;
                    }

                    // If the newly created route (which has an update source) is identical to the old one, don't 
                    // regenerate
                    if (oldRoute.Equals(route))
                    {
                        // Checked first so the route is not formatted for a trace level that is
                        // off.
                        if (routingEngine.nextPropStore.Switch.ShouldTrace(TraceEventType.Verbose))
                        {
                            routingEngine.nextPropStore.TraceEvent(
                                TraceEventType.Verbose, 
                                0, 
                                "RemakeRoute {0}: rebuilt route is identical to original", 
                                route);
                        }

                        return Result.Ok;
                    }

                    // The old route must be deactivated and removed before its rebuilt copy is
                    // initialised and added, so the database never holds both at once. If removal
                    // fails, the copy is never added and the client is not notified.
                    result = routingEngine.DeactivateRouteAndRemoveFromDatabase(cookie);
                    if (result != Result.Ok)
                    {
                        routingEngine.nextPropStore.TraceEvent(
                            TraceEventType.Error, 
                            0, 
                            "RemakeRoute {0}: failed to deactivate original route: {1}", 
                            route, 
                            result);
                        return result;
                    }

                    // The copy gets its own context and is the route whose initialisation and
                    // notification follow. Its failure policy is fixed to nextPropStore, so a
                    // failed activation aborts the remake without notifying the client.
                    using (DeviceContextServerLayout newCookie = new DeviceContextServerLayout(oldRoute, routingEngine))
                    {
                        result = routingEngine.InitialiseRouteAndAddToDatabase(newCookie, AssemblyInvokerServerLayout.nextPropStore);
                        if (result != Result.Ok)
                        {
                            return result;
                        }

                        return routingEngine.NotifyClient(newCookie, RemadeNotifier);
                    }
                }
                finally
                {
                    routingEngine.nextPropStore.TraceEvent(TraceEventType.Stop, 0, "RemakeRoute {0}", cookie);
                }
            }
        }

        /// <summary>
        /// Get a list of routes concerning host (ID = address, layer = node).
        /// </summary>
        /// <param name="routingEngine">
        /// Routing engine instance to use.
        /// </param>
        /// <param name="client">
        /// Client assigned to the returned route specifiers.
        /// </param>
        /// <param name="source">
        /// Address to look up concerning routes for.
        /// </param>
        /// <param name="destination">
        /// Address superimposed on the route addresses within source.
        /// </param>
        /// <returns>
        /// Sequence of routes, one per layer
        /// </returns>
        public static IEnumerable<LineLayoutServerLayout> GenerateDockingPane(
            this TemplateListServerLayout routingEngine, 
            HostID client, 
            Address source, 
            Address destination)
        {
            RouteGroupConverter converter = new RouteGroupConverter();
            converter.clientId = client;
            converter.source = source;
            converter.destination = destination;

            // Routes are looked up by the source address only; the destination is used later as
            // the address to superimpose.
            Route[] routes = routingEngine.ExitActivator.DetachSelection(converter.source, NetworkTypes.RoutingAssignerArgs.IoStyle.HostName);

            // Now group the routes by layer.
            return routes.GroupBy(GetLayer).Select(converter.CreateSpecifier);
        }

        /// <summary>
        /// Attempt to create a copy of a route.
        /// </summary>
        /// <param name="routingEngine">
        /// Routing engine to use.
        /// </param>
        /// <param name="route">
        /// Route to copy.
        /// </param>
        /// <param name="copy">
        /// Copy created, or null if none could be created.
        /// </param>
        /// <returns>
        /// Result other than Ok if no copy could be created.
        /// </returns>
        private static Result GetCopy(this TemplateListServerLayout routingEngine, Route route, out Route copy)
        {
            var sourceAndDestinationTree = Route.ResolveTreeNode(
                route.ClientID, 
                route.Source.Address, 
                route.Destination.Address, 
                route.Layer, 
                routingEngine);

            // The tuple carries the result first and the rebuilt route second. The route is used
            // only when the result is Ok; otherwise the copy is null.
            Result result = sourceAndDestinationTree.Item1;
            if (result != Result.Ok)
            {
                routingEngine.nextPropStore.TraceEvent(
                    TraceEventType.Warning, 
                    0, 
                    "GetCopy {0}: failed to create copy: {1}", 
                    route, 
                    result);
                copy = null;
            }
            else
            {
                copy = sourceAndDestinationTree.Item2;
            }
            
            return result;
        }

        /// <summary>
        /// Create a new active route from a route structure and add it to the database.
        /// </summary>
        /// <param name="routingEngine">
        /// Routing engine instance to use.
        /// </param>
        /// <param name="route">
        /// Newly created route (in constructed state).
        /// </param>
        /// <param name="failurePolicy">
        /// Policy to use when route cannot be successfully initialised.
        /// </param>
        /// <returns>
        /// Ok if route now exists, otherwise an error result.
        /// </returns>
        public static Result ExitActivator(
            this TemplateListServerLayout routingEngine, 
            Route route, 
            AssemblyInvokerServerLayout failurePolicy = AssemblyInvokerServerLayout.nextPropStore)
        {
            using (DeviceContextServerLayout cookie = new DeviceContextServerLayout(route, routingEngine))
            {
                routingEngine.nextPropStore.TraceEvent(TraceEventType.Start, 0, "ConfigureNewRoute {0}", cookie);
                try
                {
                    Result result = routingEngine.InitialiseRouteAndAddToDatabase(cookie, failurePolicy);
                    if (result != Result.Ok)
                    {
                        routingEngine.nextPropStore.TraceEvent(
                            TraceEventType.Warning, 
                            0, 
                            "ConfigureNewRoute {0} got {1} activating and adding to database", 
                            cookie, 
                            result);

                        // This runs only after a failure. Under syncObjectCache the client is
                        // notified of the route even though activation or adding failed, and the
                        // Ok or error of the notification is returned instead of the original
                        // error.
                        switch (failurePolicy)
                        {
                            case AssemblyInvokerServerLayout.nextPropStore:
                                return result;
                            case AssemblyInvokerServerLayout.syncObjectCache:
                                break;
                            default:
                                throw new ArgumentOutOfRangeException("failurePolicy");
                        }
                    }

                    return routingEngine.NotifyClient(cookie, ConfiguredNotifier);
                }
                finally
                {
                    routingEngine.nextPropStore.TraceEvent(TraceEventType.Stop, 0, "ConfigureNewRoute {0}", cookie);
                }
            }
        }

        /// <summary>
        /// Initialise a route and add it to the database.
        /// </summary>
        /// <param name="routingEngine">
        /// Routing engine instance to use.
        /// </param>
        /// <param name="route">
        /// Newly created route (in constructed state).
        /// </param>
        /// <returns>
        /// Ok if route now exists, otherwise an error result.
        /// </returns>
        public static Result SortReference(this TemplateListServerLayout routingEngine, Route route)
        {
            using (DeviceContextServerLayout cookie = new DeviceContextServerLayout(route, routingEngine))
            {
                routingEngine.nextPropStore.TraceEvent(TraceEventType.Start, 0, "TryInitialiseRoute {0}", cookie);
                try
                {
                    // Only a route still in the Constructed state can be initialised. Any other
                    // state returns InvalidRoute with no activation and no notification. This
                    // method never adds the route to the database.
                    if (route.ActivityStatus != Route.Status.Constructed)
                    {
                        return Result.InvalidRoute;
                    }

                    Result result = route.JoinPackage(routingEngine);
                    if (result != Result.Ok)
                    {
                        routingEngine.nextPropStore.TraceEvent(
                            TraceEventType.Warning, 
                            0, 
                            "TryInitialiseRoute {0} got {1} activating and adding to database", 
                            cookie, 
                            result);
                        return result;
                    }

                    return routingEngine.NotifyClient(cookie, InitialisedNotifier);
                }
                finally
                {
                    routingEngine.nextPropStore.TraceEvent(TraceEventType.Stop, 0, "TryInitialiseRoute {0}", cookie);
                }
            }
        }

        private static Result InitialiseRouteAndAddToDatabase(
            this TemplateListServerLayout routingEngine, 
            DeviceContextServerLayout cookie, 
            AssemblyInvokerServerLayout failurePolicy)
        {
            Result result = cookie.Route.JoinPackage(routingEngine);
            if (result != Result.Ok)
            {
                // Under nextPropStore a failed activation stops here and the route is not added to
                // the database. Under syncObjectCache it is logged as a warning only and the route
                // is still added, so it exists even though it is not active. Any other policy
                // value throws.
                switch (failurePolicy)
                {
                    case AssemblyInvokerServerLayout.nextPropStore:
                        routingEngine.nextPropStore.TraceEvent(
                            TraceEventType.Error, 
                            0, 
                            "InitialiseRouteAndAddToDatabase {0}: activate returned {1}", 
                            cookie, 
                            result);
                        return result;
                    case AssemblyInvokerServerLayout.syncObjectCache:
                        routingEngine.nextPropStore.TraceEvent(
                            TraceEventType.Warning, 
                            0, 
                            "InitialiseRouteAndAddToDatabase {0}: activate returned {1}", 
                            cookie, 
                            result);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("failurePolicy");
                }
            }

            // This adds the route to the database, despite the method's name. Its failure is
            // always returned, whatever the failure policy.
            result = routingEngine.ExitActivator.UnregisterClient(cookie.Route, routingEngine.UncheckMethod);
            if (result != Result.Ok)
            {
                routingEngine.nextPropStore.TraceEvent(
                    TraceEventType.Error, 
                    0, 
                    "InitialiseRouteAndAddToDatabase {0}: failed to add to database: {1}", 
                    cookie, 
                    result);
                return result;
            }

            return Result.Ok;
        }

        /// <summary>
        /// Deactivate an active route and remove it from the database.
        /// </summary>
        /// <param name="routingEngine">
        /// Routing engine instance to use.
        /// </param>
        /// <param name="cookie">
        /// Route to remove.
        /// </param>
        /// <returns>
        /// Ok of route removed, otherwise an error result.
        /// </returns>
        private static Result DeactivateRouteAndRemoveFromDatabase(this TemplateListServerLayout routingEngine, DeviceContextServerLayout cookie)
        {
            // A failed deactivation is only logged as a warning. Removal from the database is
            // still attempted, so a route that cannot be deactivated is still removed. Only a
            // failed removal is returned.
            Result result = cookie.Route.RemoveReference(routingEngine);
            if (result != Result.Ok)
            {
                routingEngine.nextPropStore.TraceEvent(
                    TraceEventType.Warning, 
                    0, 
                    "DeactivateRouteAndRemoveFromDatabase {0}: deactivate returned: {1}", 
                    cookie, 
                    result);
            }

            result = routingEngine.ExitActivator.SplitComponent(cookie.Route, routingEngine.UncheckMethod);
            if (result != Result.Ok)
            {
                routingEngine.nextPropStore.TraceEvent(
                    TraceEventType.Error, 
                    0, 
                    "DeactivateRouteAndRemoveFromDatabase {0}: failed to remove from database: {1}", 
                    cookie, 
                    result);
                return result;
            }

            return Result.Ok;
        }

        /// <summary>
        /// Notify the client of the route assignment update.
        /// </summary>
        /// <param name="routingEngine">
        /// Routing engine instance to use.
        /// </param>
        /// <param name="cookie">
        /// Route to notify client of.
        /// </param>
        /// <param name="selectNotification">
        /// Selects the client notification to send.
        /// </param>
        /// <returns>
        /// Ok if operation succeeded, otherwise an error.
        /// </returns>
        private static Result NotifyClient(
            this TemplateListServerLayout routingEngine, 
            DeviceContextServerLayout cookie, 
            Func<CommandConverterServerLayout, Func<Route, Result>> selectNotification)
        {
            // The selector chooses which member of the engine's notifier handles this change, so
            // each public operation needs to supply only a selector.
            Func<Route, Result> notify = selectNotification(routingEngine.DisableWindow);

            Result result = notify(cookie.Route);
            switch (result)
            {
                // An UnknownClient result marks the route as orphaned, but the result is still
                // returned to the caller, so callers see it as a failure even though the route
                // itself was changed.
                case Result.UnknownClient:
                    // The client has disappeared. Make the route orphean.
                    routingEngine.nextPropStore.TraceEvent(
                        TraceEventType.Warning, 
                        0, 
                        "NotifyClient {0}: client could not be notified; orphaning route", 
                        cookie);

                    cookie.Route.OwnershipStatus = Route.Ownership.Orphaned;
                    break;
                case Result.Ok:
                    break;
                // Any other result is logged and returned as is; the route's ownership stays
                // unchanged.
                default:
                    routingEngine.nextPropStore.TraceEvent(
                        TraceEventType.Warning, 
                        0, 
                        "NotifyClient {0}: client returned \"{1}\"", 
                        cookie, 
                        result);
                    break;
            }

            return result;
        }

        private static Func<Route, Result> UnmadeNotifier(CommandConverterServerLayout notifier)
        {
            return notifier.UncheckMethod;
        }

        private static Func<Route, Result> RemadeNotifier(CommandConverterServerLayout notifier)
        {
            return notifier.GenerateDockingPane;
        }

        private static Layers GetLayer(Route route)
        {
            return route.Layer;
        }

        private static Func<Route, Result> ConfiguredNotifier(CommandConverterServerLayout notifier)
        {
            return notifier.QuoteReference;
        }

        private static Func<Route, Result> InitialisedNotifier(CommandConverterServerLayout notifier)
        {
            return notifier.GenerateDockingPane;
        }

        private sealed class RouteGroupConverter
        {
            public HostID clientId;
            public Address source;
            public Address destination;

            public LineLayoutServerLayout CreateSpecifier(IGrouping<Layers, Route> group)
            {
                // Create a list of sources and destinations. 
                Route[] routes = group.ToArray();
                int length = routes.Length;

                // Both lists are sized for the worst case of one entry per route in the group.
                List<Address> sources = new List<Address>(length);
                List<Address> destinations = new List<Address>(length);

                foreach (Route route in routes)
                {
                    // The current host owns the specified source. Replace the source address in the route with the specified source.
                    if (this.source.EqualsOrNests(route.Source.Address))
                    {
                        // A route whose source lies at or under the looked-up source gets that
                        // source rewritten by superimposing the given destination address; its
                        // destination is kept as is. The two lists stay index-aligned, one pair
                        // per route.
                        sources.Add(this.destination.SuperimposeOn(route.Source.Address));
                        destinations.Add(route.Destination.Address);
                    }
                    else if (this.source.EqualsOrNests(route.Destination.Address))
                    {
                        sources.Add(route.Source.Address);
                        destinations.Add(this.destination.SuperimposeOn(route.Destination.Address));
                    }
                }

                // Each specifier covers exactly one layer, taken from the group key, and carries
                // the client given to GenerateDockingPane.
                LineLayoutServerLayout networkRoutes = new LineLayoutServerLayout(sources, destinations);
                networkRoutes.ClientId = this.clientId;
                networkRoutes.Layer = group.Key;

                return networkRoutes;
            }
        }
    }
}
