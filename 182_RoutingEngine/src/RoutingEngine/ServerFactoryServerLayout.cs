namespace PRIRORA.RoutingEngine {
    using PRIRORA.NetworkTypes;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Permissions;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;

    /// <summary>
    /// The routing engine for the server layout.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class ServerFactoryServerLayout
    {
        /// <summary>
        /// An object with which to synchronize access to the routing database.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// The connection manager.
        /// </summary>
        private readonly NetManager netManager;

        /// <summary>
        /// The routing provider.
        /// </summary>
        private readonly VectorProviderServerLayout routingProvider;

        /// <summary>
        /// The object with which to trace calls to <see cref="QuoteReference(LineLayoutServerLayout)"/>.
        /// </summary>
        public static readonly SeverityTraceSource nextPropStore = PackageStreamServerLayout.nextPropStore;

        /// <summary>
        /// Initializes a new <see cref="ServerFactoryServerLayout"/>.
        /// </summary>
        /// <param name="manager">
        /// The connection manager.
        /// </param>
        /// <param name="provider">
        /// The routing provider.
        /// </param>
        [ImportingConstructor]
        private ServerFactoryServerLayout(NetManager manager, VectorProviderServerLayout provider)
        {
            this.netManager = manager;
            this.routingProvider = provider;
        }

        /// <summary>
        /// Gets or sets the context in which this <see cref="ServerFactoryServerLayout"/> is operating.
        /// </summary>
        internal TemplateListServerLayout RoutingContext
        {
            get {
                return this.routingContext;
            }

            set {
                this.routingContext = value;
            }
        }

        /// <summary>
        /// Adds the specified routes.
        /// </summary>
        /// <param name="layout">
        /// An object providing the specifications for the routes to be made.
        /// </param>
        /// <returns>
        /// An array of results, one for each route specified.
        /// </returns>
        public Result[] QuoteReference(LineLayoutServerLayout layout)
        {
            ServerFactoryServerLayout.nextPropStore.TraceEvent(TraceEventType.Start, 0, "MakeRoutes({0})", layout);

            try {
                // If the layout's action fails, one result is returned, not one per route, and
                // nothing is made.
                var result = layout.AddAction(this.RoutingContext);
                if (result != Result.Ok) {
                    return new[] { result };
                }

                return this.CommonMakeRoutes(layout);
            } finally {
                // The Stop event is traced even when making routes throws, so Start and Stop
                // always pair.
                ServerFactoryServerLayout.nextPropStore.TraceEvent(TraceEventType.Stop, 0, "MakeRoutes({0})", layout);
            }
        }

        /// <summary>
        /// Adds the specified routes.
        /// </summary>
        /// <param name="sources">
        /// The list of sources for which to add routes.
        /// </param>
        /// <param name="destinations">
        /// The list of destinations for which to add routes.
        /// </param>
        /// <returns>
        /// An array of results, one for each route specified.
        /// </returns>
        public Result[] QuoteReference(IEnumerable<Address> sources, IEnumerable<Address> destinations)
        {
            return this.QuoteReference(new LineLayoutServerLayout(sources, destinations));
        }

        /// <summary>
        /// Adds routes for a shadow destination.
        /// </summary>
        /// <param name="source">
        /// The address from which to make routes.
        /// </param>
        /// <param name="destination">
        /// The shadow address to which to make routes.
        /// </param>
        /// <param name="hostId">
        /// The ID of the host on whose behalf the routes are made, or an unset ID for the local host.
        /// </param>
        /// <returns>
        /// An array of results, one for each route.
        /// </returns>
        public Result[] UncheckMethod(Address source, Address destination, HostID hostId = default(HostID))
        {
            // A shadow destination must have the same QualifiedTo as its source; otherwise the
            // call throws before any host lookup.
            if (source.QualifiedTo != destination.QualifiedTo) {
                throw new ArgumentException("Original and target domain addresses are incompatible");
            }

            HostID clientId;
            // An unknown host returns a single UnknownClient result, and no route is attempted. An
            // unset ID means the local host.
            if (hostId.IsSet) {
                if (this.netManager.Domains.GetDomain(new Address(hostId)) == null) {
                    return new[] { Result.UnknownClient };
                }

                clientId = hostId;
            } else {
                clientId = this.netManager.LocalID;
            }

            // Each generated layout goes through the full make process, and all results are
            // flattened in the order the layouts are generated.
            return TemplateProviderServerLayout.GenerateDockingPane(this.RoutingContext, clientId, source, destination)
                                .SelectMany(this.CommonMakeRoutes)
                                .ToArray();
        }

        /// <summary>
        /// Makes a shadow route with the specified client ID, source, destination, and layer.
        /// If an existing route into the destination can be replaced, that route is unmade first.
        /// </summary>
        /// <param name="layout">
        /// An object providing the specification of the shadow route.
        /// </param>
        /// <param name="route">
        /// Receives the existing route that was unmade, or <see langword="null"/> if none was.
        /// </param>
        /// <returns>
        /// A value indicating the result of the operation.
        /// </returns>
        public Result GenerateDockingPane(LineLayoutServerLayout layout, out Route route)
        {
            Result result;
            Route shadowRoute;

            // The description is built only when Information tracing is on, because making it
            // walks the whole layout.
            if (ServerFactoryServerLayout.nextPropStore.Switch.ShouldTrace(TraceEventType.Information)) {
                ServerFactoryServerLayout.nextPropStore.TraceEvent(TraceEventType.Information, 0, "MakeShadowRoute({0})", layout.ToDecoratedString(this.RoutingContext.UncheckMethod, DecoratedStringFlags.StructurePretty));
            }
            // These defaults stand if no shadow route is built: nothing is reported as unmade and
            // the result is InvalidRoute.
            route = null;
            result = Result.InvalidRoute;

            // Only the first source and the first destination are used. The layout must hold at
            // least one of each.
            var source = layout.Sources[0];
            var destination = layout.Destinations[0];
            var domain = this.netManager.Domains.GetDomain(destination);
            var destinationHost = new Address(destination.HostID);
            var client = new Address(layout.ClientId);
            // If no permission covers this client for the destination host, a default one is used:
            // Administrator owner level, Normal priority, no control level.
            var permission = this.netManager.Permissions.Permissions.ApplyingTo(client).TargetingDomainsWithin(destinationHost).FirstOrDefault() ?? new Permission(client, destinationHost, OwnerLevel.Administrator, Priority.Normal, ControlLevel.None);

            // The lock spans the existing-route check, the unmake and the make, so no other caller
            // can change routes into this destination between those steps. The made event is
            // raised only after the lock is released.
            lock (this.syncRoot) {
                // Look for an existing route.
                var checkResult = TextFileQueueServerLayout.EnablePane(this.RoutingContext, domain, permission, (uint)this.RoutingContext.ExitActivator.ResolveImage(destination).Count());
                // Results other than the three listed are not handled here, and the shadow route
                // is still attempted below.
                switch (checkResult) {
                    case Result.InsufficientDestinationPermission:
                    case Result.ReplacesExistingRoute:
                        var existingRoute = this.RoutingContext.ExitActivator.DetachSelection(destination, NetworkTypes.RoutingAssignerArgs.IoStyle.Either).FirstOrDefault();

                        var unmakeResult = this.AttachNode(existingRoute);
                        switch (unmakeResult) {
                            // UnknownClient counts as a successful unmake here, just as Ok does,
                            // and this rule is the same in every unmake path of this class.
                            case Result.UnknownClient:
                            case Result.Ok:
                                route = existingRoute;
                                break;
                            default:
                                var domainName = this.RoutingContext.UncheckMethod.Domains.Lookup(destination);
                                ServerFactoryServerLayout.nextPropStore.TraceEvent(TraceEventType.Error, 0, "MakeShadowRoute: failed unmaking routes within domain {0}: {1}.", domainName, unmakeResult);
                                break;
                        }
                        break;
                    case Result.Ok:
                        break;
                }

                // The shadow route is built whether or not the unmake above succeeded. The result
                // comes back as a pair whose second item is the route, or null if none could be
                // built.
                var shadowResult = Route.ResolveTreeNode(layout.ClientId, source, destination, layout.Layer, this.RoutingContext);
                shadowRoute = shadowResult.Item2;
                if (shadowRoute != null) {
                    var description = shadowRoute.ToDecoratedString(this.RoutingContext.UncheckMethod, DecoratedStringFlags.StructurePretty);
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Made shadow route {0}.", description);
                    // The final result is the one from registering the shadow route, not the one
                    // from the check, so a failed registration still returns a built route.
                    result = this.RoutingContext.ExitActivator.UnregisterClient(shadowRoute, this.RoutingContext.UncheckMethod);
                }
            }

            // This is checked outside the lock so that the event below never runs while syncRoot
            // is held.
            if (shadowRoute == null) {
                return Result.InvalidRoute;
            }

            // Listeners get a deep clone, so changing it cannot alter the route the context holds.
            this.OnRouteMade(new NodeProviderServerLayout((Route)shadowRoute.DeepClone()));
            return result;
        }

        /// <summary>
        /// Makes the routes specified by a layout, under control of its failure policy.
        /// </summary>
        /// <param name="layout">
        /// The current status of the route making process.
        /// </param>
        /// <returns>
        /// An array of results.
        /// </returns>
        private Result[] CommonMakeRoutes(LineLayoutServerLayout layout)
        {
            // This is keyed by route, so a candidate route appearing twice makes Add throw. The
            // order of the returned values follows the dictionary's enumeration.
            var results = new Dictionary<Route, Result>();

            lock (this.syncRoot) {
                // The token is disposed before the lock is released, so whatever it holds open is
                // never seen outside the lock.
                using (var token = new ContextTokenServerLayout(this.RoutingContext, layout)) {
                    foreach (var candidate in token.BatchBuildPlugin) {
                        var candidateResult = candidate.Item1;
                        var route = candidate.Item2;
                        switch (candidateResult) {
                            case Result.ReplacesExistingRoute:

                                // Unmake the routes to the destination before making the new one.
                                var unmakeResult = this.CheckMenuItem(route.Destination.Address).FirstOrDefault();
                                if (unmakeResult == Result.UnknownClient || unmakeResult == Result.Ok) {
                                    break;
                                }

                                // If the unmake failed, the new route is recorded with
                                // ReplacesExistingRoute and is not made.
                                results.Add(route, Result.ReplacesExistingRoute);
                                continue;
                            case Result.Ok:
                                break;
                            default:
                                ServerFactoryServerLayout.nextPropStore.TraceEvent(TraceEventType.Error, 0, "CommonMakeRoutes: encountered error: {0}", candidateResult);
                                // Under syncObjectCache the route is made in spite of the error.
                                // Under nextPropStore the error is recorded and the route skipped.
                                // Any other policy throws, and routes already made in this batch
                                // stay made.
                                switch (layout.FailurePolicy) {
                                    case AssemblyInvokerServerLayout.syncObjectCache:
                                        break;
                                    case AssemblyInvokerServerLayout.nextPropStore:
                                        results.Add(route, candidateResult);
                                        continue;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                                break;
                        }

                        // Add the route.
                        var result = TemplateProviderServerLayout.ExitActivator(this.RoutingContext, route, layout.FailurePolicy);
                        // This event is raised inside the lock, so handlers run while syncRoot is
                        // held and must not block on this engine from another thread.
                        this.OnRouteMakeAttempted(route, result);
                        results.Add(route, result);
                    }
                }
            }

            return results.Values.ToArray();
        }

        /// <summary>
        /// Makes the specified routes.
        /// </summary>
        /// <param name="routes">
        /// The list of routes to make.
        /// </param>
        /// <returns>
        /// The result of trying to make each route.
        /// </returns>
        internal Result[] ExitActivator(List<Route> routes)
        {
            var results = new List<Result>();

            lock (this.syncRoot) {
                foreach (var route in routes) {
                    // This always uses the nextPropStore failure policy, whatever the caller's
                    // layouts use.
                    var result = TemplateProviderServerLayout.ExitActivator(this.RoutingContext, route, AssemblyInvokerServerLayout.nextPropStore);
                    this.OnRouteMakeAttempted(route, result);
                    results.Add(result);
                }
            }

            // Return the array of results.
            return results.ToArray();
        }

        /// <summary>
        /// Issues the <see cref="firstName"/> event if appropriate, given the route and the result.
        /// </summary>
        /// <param name="route">
        /// The route in question.
        /// </param>
        /// <param name="result">
        /// The result of trying to make the route.
        /// </param>
        private void OnRouteMakeAttempted(Route route, Result result)
        {
            // Only the listed results raise the made event. Every other result raises nothing.
            switch (result) {
                case Result.UnknownClient:
                case Result.UnknownSource:
                case Result.UnknownDestination:
                case Result.InsufficientSourceResources:
                case Result.InsufficientDestinationResources:

                    // Make a clone of the route to prevent accidental state changes.
                    this.OnRouteMade(new NodeProviderServerLayout((Route)route.DeepClone()));
                    break;
                case Result.NoPath:
                case Result.Ok:

                    // Make a clone of the route to prevent accidental state changes.
                    this.OnRouteMade(new NodeProviderServerLayout((Route)route.DeepClone()));
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Erases the specified routes.
        /// </summary>
        /// <param name="source">
        /// The address from which to erase routes.
        /// </param>
        /// <param name="destination">
        /// The address to which to erase routes.
        /// </param>
        /// <returns>
        /// The result of trying to erase each route.
        /// </returns>
        public Result[] CleanAddin(Address source, Address destination)
        {
            var sourceComponents = FormConverterServerLayout.PrintStub(this.netManager, source).ToArray();
            var destinationComponents = FormConverterServerLayout.PrintStub(this.netManager, destination).ToArray();

            // Each source component is paired with each destination component. For example, 2
            // source components and 3 destination components give 6 lookups.
            return this.UnmakeRoutes(() => {
                var routes = new List<Route>();

                // Every component must be a Domain, or the cast throws inside the lock and no
                // route is unmade.
                foreach (var sourceAddress in sourceComponents.Select(component => ((Domain)component).Address)) {
                    foreach (var destinationAddress in destinationComponents.Select(component => ((Domain)component).Address)) {
                        routes.AddRange(
                            ProjectResolverServerLayout.QuoteReference(this.routingProvider.DetachSelection(sourceAddress, NetworkTypes.RoutingAssignerArgs.IoStyle.Source), destinationAddress, NetworkTypes.RoutingAssignerArgs.IoStyle.Target));
                    }
                }

                return routes;
            }).Values.ToArray();
        }

        /// <summary>
        /// Unmakes the specified route.
        /// </summary>
        /// <param name="route">
        /// A description of the route to unmake.
        /// </param>
        /// <returns>
        /// A <see cref="Result"/> containing <see cref="PRIRORA.RoutingEngine.Result.Ok"/> if the route was unmade,
        /// or a reason why not otherwise.
        /// </returns>
        public Result AttachNode(Route route)
        {
            lock (this.syncRoot) {
                // A route the provider does not know returns UnknownRoute without touching the
                // context, and no event is raised.
                if (!this.routingProvider.EnableServer(route)) {
                    return Result.UnknownRoute;
                }

                var result = TemplateProviderServerLayout.QuoteReference(this.RoutingContext, route);
                switch (result) {
                    case Result.UnknownClient:
                    case Result.Ok:

                        // Make a clone of the route to prevent accidental state changes.
                        this.OnRouteUnmade(new NodeProviderServerLayout((Route)route.DeepClone()));
                        return result;
                    default:
                        return result;
                }
            }
        }

        /// <summary>
        /// Erases the routes associated with the specified host.
        /// </summary>
        /// <param name="hostId">
        /// The ID of the host whose routes are erased.
        /// </param>
        /// <returns>
        /// The result of trying to erase each route.
        /// </returns>
        public Result[] InsertSymbol(HostID hostId)
        {
            return this.UnmakeRoutes(() => this.routingProvider.JoinTeltanex(hostId)).Values.ToArray();
        }

        /// <summary>
        /// Erases the routes involving the specified address.
        /// </summary>
        /// <param name="address">
        /// The address whose routes are erased.
        /// </param>
        /// <returns>
        /// The result of trying to erase each route.
        /// </returns>
        public Result[] CheckMenuItem(Address address)
        {
            return this.UnmakeRoutes(() => this.routingProvider.DetachSelection(address, NetworkTypes.RoutingAssignerArgs.IoStyle.Either)).Values.ToArray();
        }

        /// <summary>
        /// Erases the routes involving the specified address.
        /// </summary>
        /// <param name="address">
        /// The address whose routes are erased.
        /// </param>
        /// <param name="clientId">
        /// The ID of the client.
        /// </param>
        /// <returns>
        /// A dictionary associating each route with its <see cref="Result"/>.
        /// </returns>
        public Dictionary<Route, Result> NavigateDialog(Address address, HostID clientId = default(HostID))
        {
            return this.UnmakeRoutes(() => this.routingProvider.DetachSelection(address, NetworkTypes.RoutingAssignerArgs.IoStyle.Either));
        }

        /// <summary>
        /// Unmakes the routes returned by the specified callback.
        /// </summary>
        /// <param name="getRoutes">
        /// A callback function that returns a sequence of routes to unmake.
        /// </param>
        /// <returns>
        /// A dictionary associating each route with its <see cref="Result"/>.
        /// </returns>
        private Dictionary<Route, Result> UnmakeRoutes(Func<IEnumerable<Route>> getRoutes)
        {
            var results = new Dictionary<Route, Result>();

            lock (this.syncRoot) {
                // The callback runs inside the lock, so the set of routes it returns cannot change
                // before they are unmade.
                foreach (var route in getRoutes()) {
                    // A null route throws partway through. Routes already unmade stay unmade, and
                    // their events have already been raised.
                    if (route == null) {
                        throw new ArgumentException("Got null route from callback", "getRoutes");
                    }

                    var result = TemplateProviderServerLayout.QuoteReference(this.RoutingContext, route);
                    if (result == Result.UnknownClient || result == Result.Ok) {
                        // Make a clone of the route to prevent accidental state changes.
                        this.OnRouteUnmade(new NodeProviderServerLayout((Route)route.DeepClone()));
                    }

                    // The indexer is used, so a route returned twice keeps only its last result
                    // and does not throw.
                    results[route] = result;
                }
            }

            return results;
        }

        /// <summary>
        /// Erases the specified route from the manager and all related clients.
        /// </summary>
        /// <param name="route">
        /// The route to unmake.
        /// </param>
        /// <returns>
        /// The result of trying to unmake the route.
        /// </returns>
        internal Result UpdateDisk(Route route)
        {
            lock (this.syncRoot) {
                // Unlike AttachNode, this raises no unmade event.
                return this.routingProvider.EnableServer(route) ? TemplateProviderServerLayout.UncheckMethod(this.RoutingContext, route) : Result.UnknownRoute;
            }
        }

        /// <summary>
        /// Makes the user-friendly description for the <see cref="ServerFactoryServerLayout"/>.
        /// </summary>
        /// <returns>
        /// A user-friendly string describing the <see cref="ServerFactoryServerLayout"/>.
        /// </returns>
        public override string ToString()
        {
            return "Routing server at " + this.RoutingContext;
        }

        /// <summary>
        /// Issued when a route is added.
        /// </summary>
        public event EventHandler<NodeProviderServerLayout> firstName;

        /// <summary>
        /// Raises the <see cref="firstName"/> event.
        /// </summary>
        /// <param name="args">
        /// A clone of the route just added.
        /// </param>
        private void OnRouteMade(NodeProviderServerLayout args)
        {
            // The handler is copied to a local first, so a listener unsubscribing between the null
            // check and the call cannot cause a null invocation.
            var handler = this.firstName;
            if (handler != null) {
                handler(this, args);
            }
        }

        /// <summary>
        /// Issued when a route is destroyed.
        /// </summary>
        public event EventHandler<NodeProviderServerLayout> filterInitialized;

        /// <summary>
        /// The context in which the <see cref="ServerFactoryServerLayout"/> obtains its information.
        /// </summary>
        private TemplateListServerLayout routingContext;

        /// <summary>
        /// Raises the <see cref="filterInitialized"/> event.
        /// </summary>
        /// <param name="args">
        /// A clone of the route just erased.
        /// </param>
        private void OnRouteUnmade(NodeProviderServerLayout args)
        {
            // The handler is copied to a local for the same reason as in OnRouteMade.
            var handler = this.filterInitialized;
            if (handler != null) {
                handler(this, args);
            }
        }
    }
}
