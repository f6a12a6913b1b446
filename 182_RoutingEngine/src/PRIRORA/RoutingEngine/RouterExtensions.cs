/*
 * Implements the router's route lifecycle operations (make, remake, unmake and initialise) as
 * extension methods composed from a few shared steps: ordering the route's builder, adding it to
 * or removing it from RouteDatabase, and notifying the owning client through
 * RoutingClientRegistry. Each operation runs its steps in order and returns the first result that
 * is not Ok, so later steps are skipped once one fails. Every client notification passes through
 * InvokeRoutingClient, which marks the route Orphaned when no client is registered for its
 * ClientID.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    public static class RouterExtensions
    {
        /// <summary>
        /// The client is told only after removal succeeds; the trace wording separates routes whose
        /// ClientID is the local id from shadow routes of other hosts.
        /// </summary>
        internal static Result UnmakeRoute(this Router owner, Route route, string message)
        {
            PriroraAssert.Assert(route != null);
            var clauseMessage =
                (route.ClientID == NetManager.Instance.LocalId ? "Unmaking route {0}" : "Unregistering shadow route {0}") +
                " due to " + message;
            owner.Trace.TraceEvent (ProcessUtil.IsInDevelopmentMode ? System.Diagnostics.TraceEventType.Verbose : System.Diagnostics.TraceEventType.Information, 0, clauseMessage, new object[]{ route.ToDecoratedString(DecoratedStringFlags.Default) });
            {
                var result = DeactivateRouteAndRemoveFromDatabase(owner, route);
                if (result != Result.Ok) return result;
            }

            return InvokeRoutingClient(owner, route, RoutingClientRegistry.NotifyRouteUnmade);
        }

        internal static Result RemakeRoute(this Router owner, Route route)
        {
            PriroraAssert.Assert(route != null);

            // Rebuilds the route from its own client, addresses, signal and layer; when both
            // endpoints come out equal to the old ones, nothing is removed, added or notified.
            var modifiedRoute = Route.CopyAspectAndAddCommand(route.ClientID,
                route.Source.Address, route.Destination.Address, route.RoutedSignal, route.Layer, owner);

            if (modifiedRoute.Source.Equals(route.Source) && modifiedRoute.Destination.Equals(route.Destination))
            {
                owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "RemakeRoute {0}: rebuilt route is identical to original",
                    new object[] { route.ToDecoratedString(DecoratedStringFlags.Default) });
                return Result.Ok;
            }

            {
                // The old route is removed before the rebuilt one is ordered under Abort, so a
                // failed order leaves neither route in the database.
                var result = DeactivateRouteAndRemoveFromDatabase(owner, route);
                if (result != Result.Ok)
                    return result;
            }

            {
                Result orderResult;
                if (!TryActivateRoute(owner, modifiedRoute, FailurePolicy.Abort, out orderResult)) 
                    return orderResult; 
            }
            {
                var result = AddRouteToDatabase(owner, modifiedRoute);
                if (result != Result.Ok) return result;
            }

            return InvokeRoutingClient(owner, route, RoutingClientRegistry.NotifyRouteAdjusted); 
        }

        /// <summary>
        /// Under FailurePolicy.PersistData a failed builder order does not stop the route: it is
        /// still added and the client is still told it was made.
        /// </summary>
        internal static Result MakeRoute(this Router owner, Route route, FailurePolicy failurePolicy)
        {
            PriroraAssert.Assert(route != null);

            {
                Result orderResult;
                if (!TryActivateRoute(owner, route, failurePolicy, out orderResult))
                    return orderResult;

                var result = AddRouteToDatabase(owner, route);
                if (result != Result.Ok) return result;
            }

            {
                var result = InvokeRoutingClient(owner, route, RoutingClientRegistry.NotifyRouteMade);
                // The initialised notice is sent only once the status has left Uninitialised, and
                // only the NotifyRouteMade result is returned.
                if(route.ActivityStatus != Route.Activity.Uninitialised)
                    InvokeRoutingClient(owner, route, RoutingClientRegistry.NotifyRouteInitialised); 
                return result;
            }
        }

        /// <summary>
        /// Leaves RouteDatabase untouched; it only orders the builder and then tells the client.
        /// </summary>
        internal static Result InitialiseRoute(this Router owner, Route route)
        {
            PriroraAssert.Assert(route != null);

            {
                var result = route.OrderBuilderAndAddCommand(owner);
                if (result != Result.Ok) return result;
            }

            return InvokeRoutingClient(owner, route, RoutingClientRegistry.NotifyRouteInitialised);
        }

        /// <summary>
        /// Returns true when the caller should continue: always after a successful order, and after
        /// a failure only under PersistData, where orderResult still holds the failure code.
        /// </summary>
        private static bool TryActivateRoute(this Router owner, Route route, FailurePolicy failurePolicy, out Result orderResult)
        {
            orderResult = route.OrderBuilderAndAddCommand(owner);
            if (orderResult == Result.Ok)
                return true;

            switch (failurePolicy)
            {
            case FailurePolicy.Abort:
                owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Aborting route.");
                return false;

            case FailurePolicy.PersistData:
                owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Persisting uninitialised route.");
                return true;

            default:
                // Any policy other than the two above is rejected by exception rather than treated
                // as either one.
                throw new ArgumentOutOfRangeException("failurePolicy");
            }
        }

        private static Result AddRouteToDatabase(this Router owner, Route route)
        {
            var result = RouteDatabase.Instance.OpenMenuItemAndAddCommand(route, NetManager.Instance);
            if (result != Result.Ok)
            {
                owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AddRouteToDatabase {0}: failed to add to database: {1}",
                    new object[] { route.ToDecoratedString(DecoratedStringFlags.Default), result.ToDescription() });
                // The client is told of the failure here, so callers only pass the result on.
                RoutingClientRegistry.NotifyMakeRouteFailed(route, result);
            }
            return result;
        }

        private static Result DeactivateRouteAndRemoveFromDatabase(this Router owner, Route route)
        {
            route.AddSymbolAndAddCommand(owner);

            var result = RouteDatabase.Instance.RegisterProjectAndAddCommand(route, NetManager.Instance);
            if (result != Result.Ok)
            {
                owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DeactivateRouteAndRemoveFromDatabase {0}: failed to remove from database: {1}",
                    new object[] { route.ToDecoratedString(DecoratedStringFlags.Default), result.ToDescription() });
                return result;
            }

            return Result.Ok;
        }

        /// <summary>
        /// An unknown client changes the route's ownership to Orphaned, yet UnknownClient is still
        /// returned to the caller.
        /// </summary>
        private static Result InvokeRoutingClient(this Router owner, Route route, Func<Route, Result> invokeRoutingClient)
        {
            var result = invokeRoutingClient(route);
            if (result == Result.UnknownClient)
            {
                var ownershipStatus = Route.Ownership.Orphaned;
                owner.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Route belongs to an unknown client; changing route ownership status to " + ownershipStatus + ".");
                route.OwnershipStatus = ownershipStatus;
            }

            return result;
        }
    }
}
