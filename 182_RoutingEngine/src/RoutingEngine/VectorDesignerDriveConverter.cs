/*
 * Turns an AddressedRoutesSpecifier into candidate routes, yielding a result and, where one
 * exists, a Route for each candidate. The constructor validates the specifier's sources and
 * destinations for its client, using validators that live only as long as that step.
 * SortComponentAndAddCommand lazily pairs the validated sets through
 * QueueTreeDriveConverter.CheckBookmarkAndAddCommand and runs BuildRoute on each pair. Enumeration
 * stops once the object is disposed. BuildRoute rejects a candidate at its first failing check and
 * otherwise creates the route with resolved signals.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;

    using PRIRORA.UtilsLib;

    internal class VectorDesignerDriveConverter : DisposableObject
    {
        private readonly AddressedRoutesSpecifier _routesSpecifier;
        private readonly EmulatorLoaderDriveConverter _signalResolver;
        private bool _disposed;
        private PRIRORA.RoutingEngine.Router _router;
        private ToolbarInfoDriveConverter _validatedSources;
        private BookmarkInvokerDriveConverter _validatedDestinations;
        public VectorDesignerDriveConverter(PRIRORA.RoutingEngine.Router router, AddressedRoutesSpecifier routesSpecifier)
        {
            PriroraAssert.Assert(router != null, "router is null.");
            PriroraAssert.Assert(routesSpecifier != null, "routesSpecifier is null.");
            PriroraAssert.Assert(routesSpecifier.Behaviour != null, "routesSpecifier.Behaviour is null.");

            Router = router;
            _routesSpecifier = routesSpecifier;
            // The resolver belongs to this object and is disposed in Dispose.
            _signalResolver = new EmulatorLoaderDriveConverter(Router);
            HostID clientId = _routesSpecifier.ClientId;
            // Each validator is disposed as soon as its collection has been constructed, so it is
            // available only to that constructor.
            using (TextFileServiceDriveConverter sourceValidator = new TextFileServiceDriveConverter(router, clientId))
            {
                ValidatedSources = new ToolbarInfoDriveConverter(sourceValidator, routesSpecifier.Sources);
            }

            using (VectorStackDriveConverter destinationValidator = new VectorStackDriveConverter(router, clientId))
            {
                ValidatedDestinations = new BookmarkInvokerDriveConverter(destinationValidator, routesSpecifier.Destinations);
            }
        }

        public PRIRORA.RoutingEngine.Router Router
        {
            get { return _router; }
            private set
            {
                _router = value;
            }
        }

        public ToolbarInfoDriveConverter ValidatedSources
        {
            get { return _validatedSources; }
            private set
            {
                _validatedSources = value;
            }
        }

        public BookmarkInvokerDriveConverter ValidatedDestinations
        {
            get { return _validatedDestinations; }
            private set
            {
                _validatedDestinations = value;
            }
        }

        public IEnumerable<Tuple<Result, Route>> SortComponentAndAddCommand
        {
            get
            {
                // The flag is checked once here and again before each candidate by TakeWhile,
                // because the sequence is lazy: disposing during enumeration ends it at the next
                // candidate. Each new enumeration runs BuildRoute again for every candidate.
                if (_disposed)
                {
                    return Enumerable.Empty<Tuple<Result, Route>>();
                }

                return QueueTreeDriveConverter.CheckBookmarkAndAddCommand(ValidatedSources, ValidatedDestinations).TakeWhile(candidate => !_disposed).Select(BuildRoute);
            }
        }

        private Tuple<Result, Route> BuildRoute(QueueTreeDriveConverter candidate)
        {
            PriroraAssert.Assert(candidate != null);

            // The matching Stop event is written in the finally block, so every return path is
            // paired with it.
            Router.Trace.TraceEvent(TraceEventType.Start, 0, string.Format("BuildRoute({0})", candidate));

            try
            {
                // Checks run in a fixed order, and the first failure decides the result: invalid
                // candidate, restricted destination, same-client duplicate, then signal
                // resolution.
                if (!candidate.ShowEditorAndAddCommand)
                {
                    return Tuple.Create(Result.InvalidRoute, (Route)null);
                }

                Address source = candidate.Source.Address;
                Address destination = candidate.Dest.Address;

                // Restricted destinations are rejected only when the behaviour does not allow
                // routes to them.
                if (!_routesSpecifier.Behaviour.AllowRoutesToRestrictedDestinations && NetManager.Instance.AllowedDevicesDatabase.IsAddressRestricted(destination))
                {
                    return Tuple.Create(Result.RestrictedDestination, (Route)null);
                }

                Route existingRoute = RouteDatabase.Instance.GetRoute(source, destination);

                // A route for the same endpoints owned by another client does not stop the build.
                // Only a route owned by the same client leads to DuplicateRoute, and it is that
                // existing route that is returned, not a new one.
                if (existingRoute != null)
                {
                    HostID existingClientId = existingRoute.ClientID;
                    if (existingClientId == _routesSpecifier.ClientId)
                    {
                        Router.Trace.TraceEvent(TraceEventType.Warning, 0, string.Format("BuildRoute: route from {0} to {1} (client: {2}) already exists.", source, destination, existingClientId));
                        return Tuple.Create(Result.DuplicateRoute, existingRoute);
                    }
                }

                Signals signals;
                Result resolveResult = _signalResolver.IncreaseTeltanexAndAddCommand(candidate, out signals);

                if (resolveResult != Result.Ok)
                {
                    return Tuple.Create(resolveResult, (Route)null);
                }

                Route route = Route.CopyAspectAndAddCommand(_routesSpecifier.ClientId, source, destination, signals, _routesSpecifier.Layer, Router);
                // For these candidates the new route is returned either way; ShouldReplace only
                // decides whether it is reported as ReplacesExistingRoute or DuplicateRoute.
                if (candidate.ChangeResourceAndAddCommand)
                {
                    Result replaceResult = _routesSpecifier.Behaviour.ShouldReplace(route) ? Result.ReplacesExistingRoute : Result.DuplicateRoute;
                    Router.Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("BuildRoute route: {0}, replace: {1}, result: {2}", route, _routesSpecifier.Behaviour?.ReplaceMode, replaceResult));
                    return Tuple.Create(replaceResult, route);
                }

                Result okResult = Result.Ok;
                Router.Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("BuildRoute route: {0}, replace: {1}, result: {2}", route, _routesSpecifier.Behaviour?.ReplaceMode, okResult));
                return Tuple.Create(okResult, route);
            }
            finally
            {
                Router.Trace.TraceEvent(TraceEventType.Stop, 0, string.Format("BuildRoute({0})", candidate));
            }
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Set first, so a running enumeration stops at its next candidate even if
                // releasing resources throws.
                _disposed = true;
                if (canDisposeManagedResources)
                {
                    _signalResolver.Dispose();

                    // References are dropped only when managed resources are being disposed.
                    // base.Dispose runs in the finally block even if the resolver's Dispose
                    // throws.
                    Router = null;
                    ValidatedSources = null;
                    ValidatedDestinations = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
