/*
 * Makes, shadows, loads and unloads routes, with one lock (syncRoot) serializing every step that
 * changes routes. SplitStore validates its input and hands it to CommonMakeRoutes, which walks the
 * candidate routes, lets user routers veto them, clears routes it would replace, loads the rest
 * and raises categoryID for loaded or recoverable results. Every unload goes through CheckMenuItem
 * or UnloadRoutes, which call ControlLayoutRegistryTree.NavigateSolution and raise keywordsCount
 * on success. RoutingContext is passed to nearly every helper and SortForm dereferences it
 * directly, so it has to be assigned before routes are handled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// MEF creates one shared instance per container through the private importing constructor, so
    /// callers get this object by import rather than by construction.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared), Export]
    public sealed class MethodSiteRegistryTree
    {
        private readonly NetManager netManager;
        /// <summary>
        /// Route store queried for existing routes; its UnregisterPathAndTestStream result decides
        /// whether an unload or an offline load goes ahead at all.
        /// </summary>
        private readonly PluginProviderRegistryTree routingPolicy;
        /// <summary>
        /// The first of these routers whose JoinAspect returns true vetoes a route in
        /// CommonMakeRoutes.
        /// </summary>
        private readonly WindowSerializerRegistryTree[] userRouters;
        internal TeltanexFactoryRegistryTree RoutingContext { get; set; }
        /// <summary>
        /// Monitor locks are reentrant, so CheckMenuItem inside SortForm and ExtractBuilder inside
        /// CommonMakeRoutes can take this lock again on the same thread without deadlocking.
        /// </summary>
        private readonly object syncRoot = new object();
        [ImportingConstructor]
        private MethodSiteRegistryTree(NetManager netMgr, PluginProviderRegistryTree routingPolicy,
            [ImportMany] IEnumerable<WindowSerializerRegistryTree> constraints)
        {
            this.netManager = netMgr;
            this.routingPolicy = routingPolicy;
            // ToArray enumerates the imported routers once, so later checks reuse this fixed
            // snapshot.
            this.userRouters = constraints.ToArray();
        }

        /// <summary>
        /// Construct all routes possible for this route editor.
        /// </summary>
        public Result[] SplitStore(PathEditorRegistryTree routingInput)
        {
            #region Implementation
            // The Start event here and the Stop event in the finally block always come as a pair,
            // even when validation or route making throws.
            urlList.TraceEvent(TraceEventType.Start, 0, "MakeRoutes({0})",
                routingInput);
            try
            {
                // Any result other than Ok stops the call and is returned as a one-element array,
                // so nothing is made.
                Result result = routingInput.DisposeAssemblyAndTestStream(this.RoutingContext);
                if (
                    result != Result.Ok)
                {
                    // Can't make routes
                    return new[] {result};
                }
                return CommonMakeRoutes(routingInput);
            }
            finally
            {
                urlList.TraceEvent(TraceEventType.Stop, 0, "MakeRoutes({0})",
                    routingInput);
            }
            #endregion
        }

        /// <summary>
        /// Shadow all routes that would end at a particular destination from a particular source (or create shadows for these routes).
        /// </summary>
        /// <param name="sourceAddress">Address of source to shadow.</param>
        /// <param name="destinationAddress">Address of destination to shadow.</param>
        /// <param name="hostId">Host to shadow routes for, or unset for local host.</param>
        public Result[] DisconnectDialog(Address sourceAddress, Address destinationAddress, HostID hostId = default(HostID))
        {
            // Shadow routes
            if (sourceAddress.QualifiedTo != destinationAddress.QualifiedTo)
                throw new
                    ArgumentException("Original and target domain addresses are incompatible");

            // An unset hostId means the local host; a set one has to resolve to a known domain
            // first.
            HostID systemHostId;
            if (hostId.IsSet)
            {
                Domain targetDomain = this.netManager.Domains.GetDomain(new Address(hostId));
                // For an unknown host the call returns a one-element array holding
                // default(Result), without making or shadowing anything.
                if (targetDomain == null) return new Result[1];
                systemHostId = hostId;
            }
            else
            {
                systemHostId = this.netManager.LocalID;
            }

            // Each routing input the helper yields is run through CommonMakeRoutes, and the
            // per-input result arrays are flattened into one array.
            return
                ControlLayoutRegistryTree.DisconnectDialog(this.RoutingContext, systemHostId, sourceAddress, destinationAddress)
                    .SelectMany(CommonMakeRoutes)
                    .ToArray();
        }

        /// <summary>
        /// Alias of the module-wide trace source, so this class and DriveLayoutRegistryTree write
        /// to the same source.
        /// </summary>
        public static readonly SeverityTraceSource urlList = DriveLayoutRegistryTree.urlList;

        /// <summary>
        /// Construct shadow version of an existing route.
        /// </summary>
        public Result SortForm(PathEditorRegistryTree routingInput, out Route replacedRoute)
        {
            #region Implementation
            // The guard skips building the decorated string when Information tracing is switched
            // off.
            if (urlList.Switch.ShouldTrace(TraceEventType.Information))
            {
                urlList.TraceEvent(TraceEventType.Information, 0,
                    "MakeShadowRoute({0})", routingInput.ToDecoratedString(this.RoutingContext.NavigateSolution));
            }

            replacedRoute = null;
            Result result = Result.InvalidRoute;
            // Only the first source and the first destination of the input are used for the
            // shadow.
            Address sourceAddress = routingInput.Sources[0];
            Address destinationAddress = routingInput.Destinations[0];
            Domain destinationDomain = this.netManager.Domains.GetDomain(destinationAddress);

            var clientToSource = new Address(destinationAddress.HostID);
            var clientToDestination = new Address(routingInput.ClientId);

            // Takes the first permission that applies to the client address and targets domains
            // within the destination host; with no match, a default-level permission allowing
            // route search is built.
            var permission = this.netManager.Permissions.Permissions.ApplyingTo(clientToDestination)
                .TargetingDomainsWithin(clientToSource)
                .FirstOrDefault() ?? new Permission(clientToDestination, clientToSource,
                    OwnerLevel.Default, Priority.Default, ControlLevel.EnableRouteSearch);

            Route shadow;
            lock (this.syncRoot)
            {
                // Checks the existing routes at the destination against the permission to find out
                // whether something stands in the way of the shadow.
                Result unmakeResult = DeploymentLoaderRegistryTree.ConnectWindow(this.RoutingContext, destinationDomain, permission,
                    this.RoutingContext.SortForm.PublishNodeAndTestStream(destinationAddress));
                // Only the two blocking results trigger a removal; any other result goes straight
                // on to building the shadow.
                switch (unmakeResult)
                {
                    case Result.InsufficientDestinationPermission:
                    case Result.ReplacesExistingRoute:
                        // We have a route with higher priority than us, remove it
                        Route oldRoute =
                            this.RoutingContext.SortForm.DeleteStubAndTestStream(destinationAddress, IoStyle.Equal).
                                FirstOrDefault();
                        // The first route found at exactly the destination address is unloaded;
                        // UnknownClient counts as removed, just like Ok.
                        Result removalResult = CheckMenuItem(oldRoute);
                        switch (removalResult)
                        {
                            case Result.UnknownClient:
                            case Result.Ok:
                                // Route removed successfully or doesn't exist; error is ignored
                                replacedRoute = oldRoute;
                                break;
                            // A failed removal is only traced; the method still goes on to build
                            // the shadow below.
                            default:
                                // Couldn't remove old route(s), that blocks us
                                DomainName oldDomain = this.RoutingContext.NavigateSolution.Domains.Lookup(destinationAddress);
                                urlList.TraceEvent(TraceEventType.Error, 0,
                                    "MakeShadowRoute: failed unmaking routes within domain {0}: {1}.", oldDomain, removalResult);
                                break;
                        }
                        break;
                    case Result.Ok:
                        // No route in the way, proceed
                        break;
                }

                // Only the route in the returned tuple is used; the tuple's result is not read.
                Tuple<Result, Route> shadowResult = Route.DisableDialogAndTestStream(routingInput.ClientId, sourceAddress, destinationAddress,
                    routingInput.Layer, this.RoutingContext);
                shadow = shadowResult.Item2;

                if (shadow != null)
                {
                    string shadowDescription =
                        shadow.ToDecoratedString(this.RoutingContext.NavigateSolution);
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                        "Made shadow route {0}.", shadowDescription);
                    // The method's result becomes whatever the store returns when the shadow is
                    // added.
                    result = this.RoutingContext.SortForm.RemoveDatabaseAndTestStream(shadow, this.RoutingContext.NavigateSolution);
                }
            }

            // No shadow object means InvalidRoute, whatever the earlier checks returned.
            if (shadow == null)
                return Result.InvalidRoute;

            // Raised outside the lock, so handlers run without holding syncRoot; they get a
            // DeepClone copy, and it is raised for every shadow object built, whatever result the
            // store gave.
            this.OnRouteMade(new PartitionRegistryTree((Route) shadow.DeepClone()));
            return result;
            #endregion
        }

        private Result[] CommonMakeRoutes(PathEditorRegistryTree routingInput)
        {
            #region Implementation
            // Inputs without their own behaviour fall back to ToolbarRegistryTree.urlList.
            var behaviour = routingInput.Behaviour ?? ToolbarRegistryTree.urlList;
            // Results are keyed by route, so Add throws if the enumerator yields the same route
            // twice; the returned array follows the dictionary's enumeration order.
            var results = new Dictionary<Route, Result>();
            lock (this.syncRoot)
            {
                // The using block disposes the enumerator even when a veto handler or the
                // behaviour switch throws.
                using (var enumerator = new PartitionServiceRegistryTree(this.RoutingContext, routingInput))
                {
                    var actionResults = enumerator.AttachQueueAndTestStream;

                    foreach (var actionResult in actionResults)
                    {
                        var result = actionResult.Item1;
                        var route = actionResult.Item2;

                        // Give user routers a chance to prevent the route
                        WindowSerializerRegistryTree negate =
                            this.userRouters.FirstOrDefault(
                                userRouter => userRouter.JoinAspect(route));
                        // A vetoed route is recorded as GeneralError, and the vetoing router's
                        // UnregisterEditor gets the route and context before the loop moves on.
                        if (negate != null)
                        {
                            urlList.TraceEvent(TraceEventType.Warning, 0,
                                "CommonMakeRoutes: route {0} inhibited by {1}", route, negate);
                            results.Add(route, Result.GeneralError);
                            negate.UnregisterEditor(route, this.RoutingContext);
                            continue;
                        }

                        switch (result)
                        {
                            // Every route from the destination address is unloaded through
                            // ExtractBuilder, and only the first unload result decides whether
                            // this route may still load.
                            case Result.ReplacesExistingRoute:
                                // Unload the existing routes from the destination
                                var sameClientResult = ExtractBuilder(route.Destination.Address).FirstOrDefault();
                                switch (sameClientResult)
                                {
                                    case Result.UnknownClient:
                                    case Result.Ok:
                                        // Existing route unloaded, proceed
                                        break;
                                    default:
                                        results.Add(route, Result.ReplacesExistingRoute);
                                        continue;
                                }
                                break;
                            // These results are final failures: each is recorded as it came and
                            // the route is never loaded.
                            case Result.UnknownSource:
                            case Result.UnknownDestination:
                            case Result.InsufficientSourcePermission:
                            case Result.InsufficientDestinationPermission:
                            case Result.IncompatibleSignals:
                            case Result.InsufficientSourceResources:
                            case Result.InsufficientDestinationResources:
                            case Result.DuplicateRoute:
                                // Failure
                                results.Add(route, result);
                                continue;
                            case Result.Ok:
                                // Success
                                break;
                            // For an unexpected result, the behaviour decides. cancelInitialized
                            // falls through and loads the route anyway, urlList records the result
                            // and skips the route, and any other value throws, which drops all
                            // results gathered so far.
                            default:
                                urlList.TraceEvent(TraceEventType.Error, 0,
                                    "CommonMakeRoutes: encountered error: {0}", result);

                                switch (behaviour.JoinAspect)
                                {
                                    case VectorCollectionRegistryTree.cancelInitialized:
                                        break;
                                    case VectorCollectionRegistryTree.urlList:
                                        results.Add(route, result);
                                        continue;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                                break;
                        }

                        // Load and event share the same behaviour setting, and the load result
                        // overrides any earlier result for this route.
                        Result loadResult = ControlLayoutRegistryTree.LoadWindow(this.RoutingContext, route, behaviour.JoinAspect);
                        RaiseIfRecoverable(route, loadResult);

                        results.Add(route, loadResult);
                    }
                }
            }

            return results.Values.ToArray();
            #endregion
        }

        /// <summary>
        /// Loads the given routes in order with the fixed urlList behaviour, without veto or
        /// replacement handling, and returns one result per route in input order.
        /// </summary>
        internal Result[] QuoteSymbol(List<Route> routingInputs)
        {
            List<Result> results = new List<Result>();
            lock (this.syncRoot)
            {
                foreach (Route routingInput in routingInputs)
                {
                    Result result = ControlLayoutRegistryTree.LoadWindow(this.RoutingContext, routingInput, VectorCollectionRegistryTree.urlList);
                    RaiseIfRecoverable(routingInput, result);
                    results.Add(result);
                }
            }
            return results.ToArray();
        }

        /// <summary>
        /// Raise the route made event for a route that was loaded or can be loaded later.
        /// </summary>
        private void RaiseIfRecoverable(Route routingInput, Result result)
        {
            // Ok and the offline-style failures, such as NoPath or an unknown source, still raise
            // categoryID because the route can be loaded later; DuplicateRoute or permission
            // failures, for example, raise nothing.
            switch (result)
            {
                case Result.UnknownClient:
                case Result.NoPath:
                case Result.UnknownSource:
                case Result.UnknownDestination:
                case Result.InsufficientSourceResources:
                case Result.InsufficientDestinationResources:
                case Result.Ok:
                    // Loaded, or offline but can be loaded later
                    OnRouteMade(new PartitionRegistryTree((Route) routingInput.DeepClone()));
                    break;
                default:
                    // No recovery possible
                    break;
            }
        }


        /// <summary>
        /// Unload all routes from and to the domains matching the given addresses.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
            Justification = "The enumerables are wrappers around this - we're returning the routes to the caller")]
        public Result[] ResolveDockingPane(Address sourceAddress, Address destinationAddress)
        {
            // Find the domains matching each address
            Component[] sourceDomains =
                ReferenceEventArgsRegistryTree.UnregisterEditor(this.netManager, sourceAddress).ToArray();
            // Domains are looked up before the lock is taken; each match is cast to Domain inside
            // the lambda, so a component of another type throws InvalidCastException there.
            Component[] destinationDomains =
                ReferenceEventArgsRegistryTree.UnregisterEditor(this.netManager, destinationAddress).ToArray();

            // For each pair of source and destination domains, all routes of the whole source
            // domain are filtered to those within the destination domain, so one route can be
            // gathered more than once and then unloaded again.
            return UnloadRoutes(() =>
            {
                List<Route> routes = new List<Route>();
                foreach (var source in sourceDomains.Select(sourceDomain => ((Domain) sourceDomain).Address))
                {
                    foreach (var destination in destinationDomains.Select(destinationDomain => ((Domain) destinationDomain).Address))
                    {
                        routes.AddRange(AspectHelperRegistryTree.UnregisterEditor(
                            this.routingPolicy.DeleteStubAndTestStream(source, IoStyle.WholeDomain),
                            destination, IoStyle.WithinDomain));
                    }
                }
                return routes;
            }).Values.ToArray();
        }

        /// <summary>
        /// Unload route
        /// </summary>
        public Result CheckMenuItem(Route routingInput)
        {
            lock (this.syncRoot)
            {
                // Only routes the policy accepts are unloaded; any other route returns
                // UnknownRoute without touching the network state.
                if (this.routingPolicy.UnregisterPathAndTestStream(routingInput))
                {
                    Result result = ControlLayoutRegistryTree.NavigateSolution(this.RoutingContext, routingInput);

                    switch (result)
                    {
                        case Result.UnknownClient:
                        case Result.Ok:
                            // UnknownClient counts as unloaded, so listeners hear about routes
                            // whose client has already gone.
                            OnRouteUnloaded(new PartitionRegistryTree((Route) routingInput.DeepClone()));
                            return result;
                        default:
                            return result;
                    }
                }
                return Result.UnknownRoute;
            }
        }

        /// <summary>
        /// Unload all routes of the given host.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
            Justification = "The enumerables are wrappers around this - we're returning the routes to the caller")]
        public Result[] HideMethod(HostID hostId)
        {
            // Every route the policy lists for the host is unloaded, with one result per distinct
            // route.
            return UnloadRoutes(() => this.routingPolicy.CloneDiskAndTestStream(hostId)).Values.ToArray();
        }

        /// <summary>
        /// Unload all routes from the given source address.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
            Justification = "The enumerables are wrappers around this - we're returning the routes to the caller")]
        public Result[] ExtractBuilder(Address sourceAddress)
        {
            // Matches routes whose source is exactly this address and returns just their results,
            // without the route keys.
            return UnloadRoutes(() => this.routingPolicy.DeleteStubAndTestStream(sourceAddress, IoStyle.Equal)).Values.ToArray();
        }

        /// <summary>
        /// Unload all routes from the given source address and report the result per route.
        /// </summary>
        public Dictionary<Route, Result> DisposeDirectory(Address sourceAddress, HostID hostId = default(HostID))
        {
            #region Implementation
            // Same unload as ExtractBuilder, but the route-to-result map is returned whole, so
            // callers can tell which route failed.
            return UnloadRoutes(() => this.routingPolicy.DeleteStubAndTestStream(sourceAddress, IoStyle.Equal));
            #endregion
        }


        /// <summary>
        /// getRoutes is enumerated inside the lock, so the query and the unloads run as one step
        /// with respect to other route operations.
        /// </summary>
        private Dictionary<Route, Result> UnloadRoutes(Func<IEnumerable<Route>> getRoutes)
        {
            #region Implementation

            var results = new Dictionary<Route, Result>();
            lock (this.syncRoot)
            {
                foreach (Route route in getRoutes())
                {
                    // A null route throws partway through; routes already unloaded stay unloaded
                    // and their results are lost.
                    if (route == null)
                        throw new ArgumentException("Got null route from callback", "getRoutes");

                    Result result = ControlLayoutRegistryTree.NavigateSolution(this.RoutingContext, route);
                    switch (result)
                    {
                        case Result.UnknownClient:
                        case Result.Ok:
                            OnRouteUnloaded(new PartitionRegistryTree((Route) route.DeepClone()));
                            break;
                        default:
                            break;
                    }

                    // The indexer is used rather than Add, so a repeated route keeps its last
                    // result instead of throwing.
                    results[route] = result;
                }
            }
            return results;

            #endregion
        }

        /// <summary>
        /// Load enabled offline route
        /// </summary>
        internal Result QuoteDisk(Route routeStub)
        {
            lock (this.syncRoot)
            {
                // Loads an offline stub only when the policy accepts it; otherwise the result is
                // UnknownRoute.
                return this.routingPolicy.UnregisterPathAndTestStream(routeStub)
                    ? ControlLayoutRegistryTree.SplitStore(this.RoutingContext, routeStub)
                    : Result.UnknownRoute;
            }
        }

        public override string ToString()
        {
            return "Routing server at " + RoutingContext;
        }

        /// <summary>
        /// Raised whenever a route is made or loaded.
        /// </summary>
        public event EventHandler<PartitionRegistryTree> categoryID;

        /// <summary>
        /// Raises the categoryID event
        /// </summary>
        private void OnRouteMade(PartitionRegistryTree arguments)
        {
            // Copying the delegate to a local keeps a handler that unsubscribes between the null
            // check and the call from causing a NullReferenceException.
            EventHandler<PartitionRegistryTree> e = this.categoryID;
            if (e != null) e(this, arguments);
        }

        /// <summary>
        /// Raised whenever an route is unloaded.
        /// </summary>
        public event EventHandler<PartitionRegistryTree> keywordsCount;

        /// <summary>
        /// Raises the keywordsCount event
        /// </summary>
        private void OnRouteUnloaded(PartitionRegistryTree arguments)
        {
            // Same local-copy pattern as OnRouteMade, for the unload event.
            EventHandler<PartitionRegistryTree> e = this.keywordsCount;
            if (e != null) e(this, arguments);
        }
    }
}
