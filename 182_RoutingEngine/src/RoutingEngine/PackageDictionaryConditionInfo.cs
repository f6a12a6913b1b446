/*
 * Turns one routing request into candidate routes, each with a result code. The constructor
 * validates the request's sources and destinations through short-lived helpers tied to the
 * request's client id, and keeps the validated sets. Reading ShowMethodAndDisconnectNetwork pairs
 * those sets and maps each pairing through DisableServerAndDisconnectNetwork. That method checks
 * validity, existing routes and signals before it builds a Route. Dispose sets a flag that makes
 * later reads of that property return an empty sequence, and releases the context and the
 * validated sets.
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
    internal class PackageDictionaryConditionInfo : EphemeralObject
    {
        /// <summary>
        /// The request being served; its ClientId, Layer and Behaviour feed duplicate detection,
        /// route creation and the adjusted-duplicate result.
        /// </summary>
        private readonly AddressedRoutesSpecifier generatorTokenAndoutputDisposed;
        private readonly PackageServiceConditionInfo reasonAvailableAndoutputDisposed;
        /// <summary>
        /// Disposed flag, set first in Dispose; while it is true the route sequence property yields
        /// nothing.
        /// </summary>
        private bool sessionCountAndwrapperSet;
        private IRoutingContext uriPositionAndoutputDisposed;
        private PackageConverterConditionInfo lockInitializedAndoutputDisposed;
        private PathInvokerConditionInfo pathInstanceAndoutputDisposed;

        public PackageDictionaryConditionInfo(IRoutingContext activeManager, AddressedRoutesSpecifier wrapperSet)
        {
            RoutingContext = activeManager;
            generatorTokenAndoutputDisposed = wrapperSet;
            // Signal checker owned by this instance and disposed with it; the same one is reused
            // for every pairing.
            reasonAvailableAndoutputDisposed = new PackageServiceConditionInfo(RoutingContext);

            var am = generatorTokenAndoutputDisposed.ClientId;
            // The helpers exist only while the validated sets are built; only the sets outlive the
            // using blocks.
            using (var an = new ToolboxCollectionConditionInfo(activeManager, am))
            {
                ValidatedSources = new PackageConverterConditionInfo(an, wrapperSet.Sources);
            }
            using (var ao = new ControlDictionaryConditionInfo(activeManager, am))
            {
                ValidatedDestinations = new PathInvokerConditionInfo(ao, wrapperSet.Destinations);
            }
        }

        public IRoutingContext RoutingContext
        {
            get
            {
                return uriPositionAndoutputDisposed;
            }
            private set
            {
                uriPositionAndoutputDisposed = value;
            }
        }

        public PackageConverterConditionInfo ValidatedSources
        {
            get
            {
                return lockInitializedAndoutputDisposed;
            }
            private set
            {
                lockInitializedAndoutputDisposed = value;
            }
        }

        public PathInvokerConditionInfo ValidatedDestinations
        {
            get
            {
                return pathInstanceAndoutputDisposed;
            }
            private set
            {
                pathInstanceAndoutputDisposed = value;
            }
        }

        public IEnumerable<Tuple<Result, Route>> ShowMethodAndDisconnectNetwork
        {
            get
            {
                // The flag is checked when the property is read. Select then calls
                // DisableServerAndDisconnectNetwork per pairing only as the returned sequence is
                // enumerated, and again on every new enumeration.
                return sessionCountAndwrapperSet
                    ? Enumerable.Empty<Tuple<Result, Route>>()
                    : ConditionTreeConditionInfo.EditFunctionAndDisconnectNetwork(ValidatedSources, ValidatedDestinations).Select(DisableServerAndDisconnectNetwork);
            }
        }

        private Tuple<Result, Route> DisableServerAndDisconnectNetwork(ConditionTreeConditionInfo activeManager)
        {
            // The Start event here and the Stop event in finally bracket each pairing in the
            // trace, on every return path and on exceptions.
            RoutingContext.Trace.TraceEvent(TraceEventType.Start, 0, "BuildRoute({0})", activeManager);

            try
            {
                // A pairing that failed validation yields InvalidRoute with a null route and skips
                // all later checks.
                if (!activeManager.CleanGroupAndDisconnectNetwork)
                {
                    return Tuple.Create(Result.InvalidRoute, (Route)null);
                }

                var am = activeManager.Source.Address;
                var an = activeManager.Dest.Address;
                var ao = RoutingContext.Routes.GetRoute(am, an);
                if (ao != null)
                {
                    var at = ao.ClientID;

                    // Only an existing route owned by this request's client counts as a duplicate
                    // and is returned unchanged. A route between the same addresses owned by
                    // another client falls through, and a new route is built.
                    if (at == generatorTokenAndoutputDisposed.ClientId)
                    {
                        RoutingContext.Trace.TraceEvent(TraceEventType.Warning, 0, "BuildRoute: route from {0} to {1} (client: {2}) already exists.", am, an, at);
                        return Tuple.Create(Result.DuplicateRoute, ao);
                    }
                }
                Signals ap;
                // Signals for the pairing come from the checker; any result other than Ok is
                // returned with a null route.
                var aq = reasonAvailableAndoutputDisposed.SortEditorAndDisconnectNetwork(activeManager, out ap);
                if (aq != Result.Ok)
                {
                    return Tuple.Create(aq, (Route)null);
                }
                var ar = Route.FormatPageAndDisconnectNetwork(generatorTokenAndoutputDisposed.ClientId, am, an, ap, generatorTokenAndoutputDisposed.Layer, RoutingContext);
                // For a pairing flagged this way the new route is still returned, but the result
                // depends on Behaviour.Replace: true gives DuplicateRouteAlreadyAdjusted, false
                // gives DuplicateRouteAdjusted.
                if (activeManager.RemoveNetworkAndDisconnectNetwork)
                {
                    return Tuple.Create(generatorTokenAndoutputDisposed.Behaviour.Replace ? Result.DuplicateRouteAlreadyAdjusted : Result.DuplicateRouteAdjusted, ar);
                }
                return Tuple.Create(Result.Ok, ar);
            }
            finally
            {
                RoutingContext.Trace.TraceEvent(TraceEventType.Stop, 0, "BuildRoute({0})", activeManager);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Set before the disposing branch, so it also holds when disposing is false.
                sessionCountAndwrapperSet = true;
                if (disposing)
                {
                    reasonAvailableAndoutputDisposed.Dispose();
                    RoutingContext = null;
                    ValidatedSources = null;
                    ValidatedDestinations = null;
                }
            }
            finally
            {
                // In finally, so base cleanup runs even if disposing the checker throws.
                base.Dispose(disposing);
            }
        }
    }
}
