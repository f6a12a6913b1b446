/*
 * Extension methods on IRoutingContext that turn named route endpoints into addresses and move a
 * route through its lifecycle: tearing it down, rebuilding it, configuring a new one and
 * activating an inactive one. Each lifecycle method wraps the route in a
 * StoreSerializerMethodTree, which serves as the trace label and is passed to the private helpers.
 * Each one also brackets its work with Start and Stop trace events in a try/finally. The helpers
 * run in a fixed order: initialise or deactivate the route, then add it to or remove it from
 * routingContext.Routes, then notify the client through ClientManager. The first Result that is
 * not Ok is returned.
 */
using System;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace
namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Provides helper methods for the <see cref="IRoutingContext"/> interface.
    /// </summary>
    public static partial class RoutingContextExtensions
    {
        /// <summary>
        /// Resolves a <see cref="NamedRoutesSpecifier"/> where all the endpoints are represented as <see cref="SolraLor.DomainName"/>
        /// objects into an <see cref="AddressedRoutesSpecifier"/> where all the endpoints are represented as <see cref="Address"/>
        /// objects.
        /// </summary>
        /// <param name="routingContext"></param>
        /// <param name="namedRoutesSpecifier"></param>
        /// <param name="addressedRoutesSpecifier"></param>
        /// <returns></returns>
        public static Result ResolveToAddressedRoutesSpecifier(
            this IRoutingContext routingContext,
            NamedRoutesSpecifier namedRoutesSpecifier,
            out AddressedRoutesSpecifier addressedRoutesSpecifier)
        {
            PriroraAssert.Assert(routingContext != null);
            PriroraAssert.Assert(namedRoutesSpecifier != null);

            // The out value is cleared first, so every early failure return leaves the caller with
            // null. It is assigned only at the end, once the client and all endpoints have
            // resolved.
            addressedRoutesSpecifier = null;

            NetManager netManager    = routingContext.NetManager;
            // Both endpoint lists are copied to arrays once, before resolution. An empty list of
            // either kind is not an error: its loop does nothing and the resulting specifier
            // simply has an empty address list.
            DomainName[]   sourceDomains = namedRoutesSpecifier.Sources.ToArray();
            DomainName[]   destDomains   = namedRoutesSpecifier.Destinations.ToArray();

            HostID routingHostID;
            DomainName clientName = namedRoutesSpecifier.ClientName;
            // A null ClientName means the routes are requested for this host, so the client id
            // falls back to NetManager.LocalId and is only traced at Verbose level.
            if (clientName == null)
            {
                // Default HostID is the same as this one:
                routingHostID = netManager.LocalId;
                routingContext.Trace.TraceEvent(
                                             TraceEventType.Verbose,
                                             0,
                                             "ResolveToAddressedRoutesSpecifier: implicitly using local host {0} as routing client",
                                             routingHostID);
            }
            else
            {
                // Only the HostID of the resolved client address is kept. A FormatException from
                // Resolve is mapped to UnknownClient, and any other exception propagates to the
                // caller.
                try
                {
                    Address domainHostAddress = netManager.Domains.Resolve(clientName, IoStyle.Generic);
                    routingHostID = domainHostAddress.HostID;
                }
                catch (FormatException)
                {
                    routingContext.Trace.TraceEvent(
                                                 TraceEventType.Error,
                                                 0,
                                                 "ResolveToAddressedRoutesSpecifier: badly formatted client {0}",
                                                 clientName);
                    return Result.UnknownClient;
                }

                // Resolve can return normally with an address whose HostID is not set, and that
                // also counts as an unknown client. A malformed name and an unresolvable name
                // therefore give the same Result, told apart only by the trace text.
                if (!routingHostID.IsSet)
                {
                    routingContext.Trace.TraceEvent(
                                                 TraceEventType.Error,
                                                 0,
                                                 "ResolveToAddressedRoutesSpecifier: unknown client {0}",
                                                 clientName);
                    return Result.UnknownClient;
                }
            }

            // Fully resolve source domains to addresses:
            var sourcePortAddresses = new System.Collections.Generic.List<Address>();
            // Sources are resolved in order, and the first one that is malformed or too weakly
            // qualified stops the whole method with UnknownSource. For example, with sources A, B
            // and C where B resolves below Device, A is resolved and traced, B returns
            // UnknownSource, and C is never looked up.
            foreach (DomainName sourceDomain in sourceDomains)
            {
                try
                {
                    Address address = netManager.Domains.Resolve(sourceDomain, IoStyle.Source);
                    // An address qualified to less than QualificationLevel.Device is rejected, so
                    // every accepted source identifies at least a device.
                    if (address.QualifiedTo < QualificationLevel.Device)
                    {
                        routingContext.Trace.TraceEvent(
                                                     TraceEventType.Error,
                                                     0,
                                                     "ResolveToAddressedRoutesSpecifier: unknown source domain '{0}'",
                                                     sourceDomain);
                        return Result.UnknownSource;
                    }

                    routingContext.Trace.TraceEvent(
                                                 TraceEventType.Verbose,
                                                 0,
                                                 "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}",
                                                 address,
                                                 sourceDomain);
                    // An address is added only after it has passed the qualification check, so the
                    // list never holds a rejected endpoint.
                    sourcePortAddresses.Add(address);
                }
                catch (FormatException)
                {
                    routingContext.Trace.TraceEvent(
                                                 TraceEventType.Error,
                                                 0,
                                                 "ResolveToAddressedRoutesSpecifier: badly formatted source domain '{0}'",
                                                 sourceDomain);
                    return Result.UnknownSource;
                }
            }

            // Fully resolve destination domains to addresses:
            var destinationPortAddresses = new System.Collections.Generic.List<Address>();
            // Destinations follow the same rules as sources, but use IoStyle.Destination and
            // return UnknownDestination. They are resolved only after every source has succeeded,
            // so a bad source is reported before any destination error.
            foreach (DomainName destDomain in destDomains)
            {
                try
                {
                    Address address = netManager.Domains.Resolve(destDomain, IoStyle.Destination);
                    if (address.QualifiedTo < QualificationLevel.Device)
                    {
                        routingContext.Trace.TraceEvent(
                                                     TraceEventType.Error,
                                                     0,
                                                     "ResolveToAddressedRoutesSpecifier: unknown destination domain '{0}'",
                                                     destDomain);
                        return Result.UnknownDestination;
                    }

                    routingContext.Trace.TraceEvent(
                                                 TraceEventType.Verbose,
                                                 0,
                                                 "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}",
                                                 address,
                                                 destDomain);
                    destinationPortAddresses.Add(address);
                }
                catch (FormatException)
                {
                    routingContext.Trace.TraceEvent(
                                                 TraceEventType.Error,
                                                 0,
                                                 "ResolveToAddressedRoutesSpecifier: badly formatted destination domain '{0}'",
                                                 destDomain);
                    return Result.UnknownDestination;
                }
            }

            // The specifier is built only after the client, every source and every destination
            // have resolved. Its behaviour always carries FailurePolicy.Abort and the request's
            // Replace flag, with the third argument fixed to false. Layer is copied unchanged from
            // the named specifier.
            addressedRoutesSpecifier = new AddressedRoutesSpecifier(sourcePortAddresses, destinationPortAddresses)
                                       {
                                           ClientId  = routingHostID,
                                           Layer     = namedRoutesSpecifier.Layer,
                                           Behaviour = new RoutingBehaviour(FailurePolicy.Abort, namedRoutesSpecifier.Replace, false)
                                       };

            return Result.Ok;
        }

        /// <summary>
        /// Tears down a route. It deactivates the route and removes it from the database, then,
        /// only if the removal succeeded, notifies the client through
        /// ClientManager.SelectDockingPane. The result is the removal failure or else the
        /// notification result.
        /// </summary>
        internal static Result PublishLine(this IRoutingContext routingContext, Route route)
        {
            PriroraAssert.Assert(routingContext != null);
            PriroraAssert.Assert(route != null);

            // The finally block traces Stop before the using block disposes the wrapper. That
            // order matters because the wrapper's ToString reads its context, and disposing clears
            // the context, after which formatting throws ObjectDisposedException.
            using (var concreteRoute = new global::PRIRORA.RoutingEngine.StoreSerializerMethodTree(route, routingContext))
            {
                routingContext.Trace.TraceEvent(TraceEventType.Start, 0, "UnmakeRoute {0}", concreteRoute);
                try
                {
                    // The message tells routes owned by this host apart from shadow routes held
                    // for another client, by comparing the route's ClientID with
                    // NetManager.Instance.LocalId.
                    string message = concreteRoute.Route.ClientID == NetManager.Instance.LocalId
                                         ? "Unmaking route {0}."
                                         : "Unmaking shadow route {0}.";

                    // This message is logged at Information level normally, but is lowered to
                    // Verbose in development mode.
                    routingContext.Trace.TraceEvent(ProcessUtil.IsInDevelopmentMode ? TraceEventType.Verbose : TraceEventType.Information, 0, message, concreteRoute);

                    // deactivate and remove from database
                    Result result = routingContext.DeactivateRouteAndRemoveFromDatabase(concreteRoute);
                    // Only a failed database removal returns here before the client is told. A
                    // failed deactivation never reaches this point, because the helper only warns
                    // about it and continues with the removal.
                    if(result != Result.Ok)
                    {
                        return result;
                    }

                    return routingContext.NotifyClient(concreteRoute, c => c.SelectDockingPane);
                }
                finally
                {
                    routingContext.Trace.TraceEvent(TraceEventType.Stop, 0, "UnmakeRoute {0}", concreteRoute);
                }
            }
        }

        /// <summary>
        /// Regenerates the route from its own client, source and destination addresses, routed
        /// signal and layer. If the regenerated endpoints equal the original ones, it returns Ok
        /// and changes nothing. Otherwise it tears down the original, initialises the new route
        /// with FailurePolicy.Abort, adds it to the database, and notifies the client through
        /// ClientManager.DisconnectBitmap.
        /// </summary>
        internal static Result RebuildServer(this IRoutingContext routingContext, Route route)
        {
            PriroraAssert.Assert(routingContext != null);
            PriroraAssert.Assert(route != null);

            using (var concreteRoute = new global::PRIRORA.RoutingEngine.StoreSerializerMethodTree(route, routingContext))
            {
                routingContext.Trace.TraceEvent(TraceEventType.Start, 0, "RemakeRoute {0}", concreteRoute);
                try
                {
                    // Only Source and Destination are compared, using Equals. A regenerated route
                    // that differs only in some other property is treated as identical and
                    // skipped.
                    var editedRoute = Route.GenerateOutlineAndPublishLine(route.ClientID, route.Source.Address,
                                                               route.Destination.Address, route.RoutedSignal, route.Layer, routingContext);

                    // If we are about to re-make a route that looks just like the old one, we'll skip the rest:
                    if (editedRoute.Source.Equals(route.Source)
                        && editedRoute.Destination.Equals(route.Destination))
                    {
                        routingContext.Trace.TraceEvent(TraceEventType.Verbose, 0,
                                                       "RemakeRoute {0}: rebuilt route is identical to original",
                                                       concreteRoute);
                        return Result.Ok;
                    }

                    // Break original:
                    Result result = routingContext.DeactivateRouteAndRemoveFromDatabase(concreteRoute);
                    // The original is removed before the new route is initialised. If initialising
                    // or adding the new route fails later, the original stays removed and the
                    // method returns that later failure.
                    if (result != Result.Ok)
                    {
                        routingContext.Trace.TraceEvent(TraceEventType.Error, 0,
                                                       // ReSharper disable once PossiblyMistakenUseOfParamsMethod
                                                       "RemakeRoute {0}: failed to tear-down original route: {1}",
                                                       route, result);
                        return result;
                    }

                    // Make the new one:
                    using (var concreteEdited = new global::PRIRORA.RoutingEngine.StoreSerializerMethodTree(editedRoute, routingContext))
                    {
                        // Under Abort, a failed SplitGroupAndPublishLine returns its Result
                        // without the edited route ever reaching the database.
                        if (!routingContext.InitialiseRoute(concreteEdited, FailurePolicy.Abort, out result))
                        {
                            return result;
                        }

                        result = routingContext.AddRouteToDatabase(concreteEdited);
                        if (result != Result.Ok)
                        {
                            return result;
                        }

                        // The client's answer to the notification becomes this method's result,
                        // including UnknownClient, which also marks the new route orphaned.
                        return routingContext.NotifyClient(concreteEdited, c => c.DisconnectBitmap);
                    }
                }
                finally
                {
                    routingContext.Trace.TraceEvent(TraceEventType.Stop, 0, "RemakeRoute {0}", concreteRoute);
                }
            }
        }

        /// <summary>
        /// Configures a new route in three steps: initialise it under the caller's failure policy,
        /// add it to the database, then notify the client through ClientManager.CheckDatabase. If
        /// the route is not Inactive, the client is also notified through AllocateBookmark, but a
        /// failure there is only traced as a warning.
        /// </summary>
        internal static Result CheckDatabase(this IRoutingContext routingContext, Route route, FailurePolicy failurePolicy)
        {
            PriroraAssert.Assert(routingContext != null);
            PriroraAssert.Assert(route != null);

            using (var concreteRoute = new global::PRIRORA.RoutingEngine.StoreSerializerMethodTree(route, routingContext))
            {
                routingContext.Trace.TraceEvent(TraceEventType.Start, 0, "ConfigureNewRoute {0}", concreteRoute);
                try
                {
                    Result result;

                    // Under PersistData, a failed initialisation still returns true, so the route
                    // is added to the database uninitialised. The initialisation Result is then
                    // overwritten by the database Result and is not returned.
                    if (!routingContext.InitialiseRoute(concreteRoute, failurePolicy, out result))
                    {
                        return result;
                    }

                    result = routingContext.AddRouteToDatabase(concreteRoute);
                    if (result != Result.Ok)
                    {
                        return result;
                    }

                    // The first notification's result is kept as the return value, so the later
                    // AllocateBookmark notification cannot change what the caller sees.
                    Result retVal = routingContext.NotifyClient(concreteRoute, c => c.CheckDatabase);

                    // ActivityStatus is read from the original route object only after
                    // initialisation and the database add have run.
                    if (route.ActivityStatus != Route.ActiveStatus.Inactive)
                    {
                        Result disableResult = routingContext.NotifyClient(concreteRoute, c => c.AllocateBookmark);
                        if (disableResult != Result.Ok)
                        {
                            routingContext.Trace.TraceEvent(TraceEventType.Warning, 0,
                                                           "ConfigureNewRoute {0}: client returned {1} upon notification of the route already being initialised.",
                                                           concreteRoute, disableResult);
                        }
                    }

                    return retVal;
                }
                finally
                {
                    routingContext.Trace.TraceEvent(TraceEventType.Stop, 0, "ConfigureNewRoute {0}", concreteRoute);
                }
            }
        }

        /// <summary>
        /// Activates a route that is currently Inactive, then notifies the client through
        /// ClientManager.AllocateBookmark. Unlike InitialiseRoute, it applies no failure policy, so
        /// any activation failure is returned directly and the client is not told.
        /// </summary>
        internal static Result SelectDockingPane(this IRoutingContext routingContext, Route route)
        {
            PriroraAssert.Assert(routingContext != null);
            PriroraAssert.Assert(route != null);

            using (var concreteRoute = new global::PRIRORA.RoutingEngine.StoreSerializerMethodTree(route, routingContext))
            {
                routingContext.Trace.TraceEvent(TraceEventType.Start, 0, "TryInitialiseRoute {0}", concreteRoute);
                try
                {
                    // The status check comes before any work. An active route gets InvalidRoute
                    // and is neither activated again nor reported to the client.
                    if (route.ActivityStatus != Route.ActiveStatus.Inactive)
                    {
                        return Result.InvalidRoute;
                    }

                    Result result = route.SplitGroupAndPublishLine(routingContext);
                    if (result != Result.Ok)
                    {
                        // cannot activate, bail out from the start...
                        routingContext.Trace.TraceEvent(TraceEventType.Warning, 0,
                                                       // ReSharper disable once PossiblyMistakenUseOfParamsMethod
                                                       "TryInitialiseRoute {0} got {1} activating and adding to database",
                                                       concreteRoute, result);
                        return result;
                    }

                    return routingContext.NotifyClient(concreteRoute, c => c.AllocateBookmark);
                }
                finally
                {
                    routingContext.Trace.TraceEvent(TraceEventType.Stop, 0, "TryInitialiseRoute {0}", concreteRoute);
                }
            }
        }

        /// <summary>
        /// Returns whether the caller should go on, and puts the activation Result in the out
        /// parameter. Ok gives true. Abort gives false after tracing an error. PersistData gives
        /// true while the out value still holds the failure. For example, PersistData with a
        /// failing SplitGroupAndPublishLine returns true with that failure in result, and the
        /// caller continues to the database add.
        /// </summary>
        private static bool InitialiseRoute(this IRoutingContext routingContext, global::PRIRORA.RoutingEngine.StoreSerializerMethodTree routeState, FailurePolicy failurePolicy, out Result result)
        {
            PriroraAssert.Assert(routingContext != null);
            PriroraAssert.Assert(routeState != null);

            result = routeState.Route.SplitGroupAndPublishLine(routingContext);
            if (result == Result.Ok)
            {
                return true;
            }

            switch (failurePolicy)
            {
                case FailurePolicy.Abort:
                    routingContext.Trace.TraceEvent(TraceEventType.Error, 0,
                                                   "Failed initialising {0}: {1}; aborting route.", routeState,
                                                   result.ToDescription());
                    return false;

                case FailurePolicy.PersistData:
                    routingContext.Trace.TraceEvent(TraceEventType.Warning, 0,
                                                   "Persisting uninitialised route {0} ({1}).", routeState,
                                                   result.ToDescription());
                    break;

                default:
                    // Any FailurePolicy value other than Abort or PersistData throws
                    // ArgumentOutOfRangeException naming the parameter, instead of silently
                    // choosing one behaviour.
                    throw new ArgumentOutOfRangeException("failurePolicy");
            }

            return true;
        }

        /// <summary>
        /// Adds the route to routingContext.Routes using the context's NetManager. On failure it
        /// traces an error and reports the failure to the client through
        /// ClientManager.OrderToolbar. The client's answer to that report is only traced; the
        /// database Result is always what is returned.
        /// </summary>
        private static Result AddRouteToDatabase(this IRoutingContext routingContext, global::PRIRORA.RoutingEngine.StoreSerializerMethodTree routeState)
        {
            PriroraAssert.Assert(routingContext != null);
            PriroraAssert.Assert(routeState != null);

            Result result = routingContext.Routes.BatchBuildConfigAndPublishLine(routeState.Route, routingContext.NetManager);

            if (result != Result.Ok)
            {
                routingContext.Trace.TraceEvent(TraceEventType.Error, 0,
                                               "AddRouteToDatabase {0}: failed to add to database: {1}",
                                               // ReSharper disable once PossiblyMistakenUseOfParamsMethod
                                               routeState, result);
                routingContext.NotifyClientOfFailure(routeState, result, c => c.OrderToolbar);
            }

            return result;
        }

        /// <summary>
        /// Deactivates the route and then removes it from routingContext.Routes. A failed
        /// deactivation is only traced as a warning, so the removal is always attempted. The
        /// removal alone decides the returned Result.
        /// </summary>
        private static Result DeactivateRouteAndRemoveFromDatabase(this IRoutingContext routingContext, global::PRIRORA.RoutingEngine.StoreSerializerMethodTree routeState)
        {
            PriroraAssert.Assert(routingContext != null);
            PriroraAssert.Assert(routeState != null);

            Route localRoute = routeState.Route;

            Result result = localRoute.DisposeConditionAndPublishLine(routingContext);
            if (result != Result.Ok)
            {
                routingContext.Trace.TraceEvent(TraceEventType.Warning, 0,
                                               // ReSharper disable once PossiblyMistakenUseOfParamsMethod
                                               "DeactivateRouteAndRemoveFromDatabase {0}: deactivate returned: {1}",
                                               routeState, result);
                // we'll ignore this result and move on, issuing a warning. It's not a critical failure:
                // we want to remove the route regardless.
            }

            // The deactivation Result is overwritten here. A failed deactivation followed by a
            // successful removal therefore yields Ok.
            result = routingContext.Routes.UpdateMenuAndPublishLine(routeState.Route, routingContext.NetManager);
            if (result != Result.Ok)
            {
                routingContext.Trace.TraceEvent(TraceEventType.Error, 0,
                                               "DeactivateRouteAndRemoveFromDatabase {0}: failed to remove from database: {1}",
                                               routeState, result);
                return result;
            }

            return Result.Ok;
        }

        /// <summary>
        /// The notification argument picks a ClientManager method, such as c =&gt; c.CheckDatabase,
        /// which is then invoked with the route. UnknownClient marks the route orphaned. Other
        /// failures are only traced. In every case, the client's Result is returned unchanged to
        /// the caller.
        /// </summary>
        private static Result NotifyClient(this IRoutingContext routingContext, global::PRIRORA.RoutingEngine.StoreSerializerMethodTree routeState, Func<ClientManager, Func<Route, Result>> notification)
        {
            PriroraAssert.Assert(routeState != null);
            PriroraAssert.Assert(notification != null);

            // ClientManager is read from the context at call time. The selected method is applied
            // to the wrapper's current Route, which is cleared once the wrapper is disposed.
            Result result = notification(routingContext.ClientManager)(routeState.Route);

            switch (result)
            {
                case Result.UnknownClient:
                    routingContext.Trace.TraceEvent(TraceEventType.Warning, 0,
                                                   // ReSharper disable once PossiblyMistakenUseOfParamsMethod
                                                   "NotifyClient {0}: client could not be notified; orphaning route",
                                                   routeState);
                    // The route is orphaned by setting its OwnershipStatus, but UnknownClient is
                    // still returned, so callers such as PublishLine report it as their own
                    // result.
                    routeState.Route.OwnershipStatus = Route.Ownership.Orphaned;
                    break;

                case Result.Ok:
                    break;

                default:
                    routingContext.Trace.TraceEvent(TraceEventType.Warning, 0,
                                                   // ReSharper disable once PossiblyMistakenUseOfParamsMethod
                                                   "NotifyClient {0}: client returned \"{1}\"", routeState, result);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reports a failure Result to the client through the selected ClientManager method, in the
        /// same two-step way as NotifyClient. It returns nothing, so the client's answer is only
        /// traced. Unlike NotifyClient, an UnknownClient answer leaves the route's ownership
        /// unchanged.
        /// </summary>
        private static void NotifyClientOfFailure(this IRoutingContext routingContext, global::PRIRORA.RoutingEngine.StoreSerializerMethodTree routeState, Result failure,
                                     Func<ClientManager, Func<Route, Result, Result>> notification)
        {
            PriroraAssert.Assert(routingContext != null);
            PriroraAssert.Assert(routeState != null);
            PriroraAssert.Assert(notification != null);

            Result result = notification(routingContext.ClientManager)(routeState.Route, failure);

            switch (result)
            {
                case Result.UnknownClient:
                    routingContext.Trace.TraceEvent(TraceEventType.Warning, 0,
                                                   // ReSharper disable once PossiblyMistakenUseOfParamsMethod
                                                   "NotifyClientOfFailure {0}: client could not be notified.",
                                                   routeState);
                    break;

                case Result.Ok:
                    break;

                default:
                    routingContext.Trace.TraceEvent(TraceEventType.Warning, 0,
                                                   // ReSharper disable once PossiblyMistakenUseOfParamsMethod
                                                   "NotifyClientOfFailure {0}: client returned \"{1}\".", routeState,
                                                   result);
                    break;
            }
        }
    }
}
