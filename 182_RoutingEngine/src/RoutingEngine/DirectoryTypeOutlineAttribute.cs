/*
 * Turns a routes specifier into a lazy sequence of route-building results. The constructor
 * validates the specifier's sources and destinations once, using short-lived validators bound to
 * the router and the specifier's client, and keeps the validated sets. Enumerating
 * InsertConditionAndReplacePage pairs those sets into candidates and passes each one through
 * BuildRoute, which checks the route database for duplicates, runs the route validator and creates
 * the route. Disposal sets a flag that ends any enumeration in progress before its next candidate,
 * then releases the validator and the references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal class DirectoryTypeOutlineAttribute : DisposableObject
    {
        private readonly AddressedRoutesSpecifier specifier;
        private readonly ControlOptionsOutlineAttribute routeValidator;
        /// <summary>
        /// Set at the start of Dispose and read before each candidate by the enumeration, so a
        /// disposal part-way through enumeration stops it.
        /// </summary>
        private bool disposed;
        private Router currentRouter;
        private ActivityInfoOutlineAttribute validatedSources;
        private ImageDesignerOutlineAttribute validatedDestinations;

        public DirectoryTypeOutlineAttribute(Router router, AddressedRoutesSpecifier routesSpecifier)
        {
            PriroraAssert.Assert(router != null);
            PriroraAssert.Assert(routesSpecifier != null);
            this.Router = router;
            this.specifier = routesSpecifier;
            this.routeValidator = new ControlOptionsOutlineAttribute(this.Router);
            HostID clientId = this.specifier.ClientId;
            // The source and destination validators are only needed while the validated sets are
            // built, so each one is disposed as soon as its set exists; only routeValidator stays
            // alive with the object.
            using (ProjectInvokerOutlineAttribute sourceValidator = new ProjectInvokerOutlineAttribute(router, clientId))
            {
                this.ValidatedSources = new ActivityInfoOutlineAttribute(sourceValidator, routesSpecifier.Sources);
            }

            using (ToolboxTreeOutlineAttribute destinationValidator = new ToolboxTreeOutlineAttribute(router, clientId))
            {
                this.ValidatedDestinations = new ImageDesignerOutlineAttribute(destinationValidator, routesSpecifier.Destinations);
            }
        }

        public Router Router
        {
            get
            {
                return currentRouter;
            }

            private set
            {
                currentRouter = value;
            }
        }

        public ActivityInfoOutlineAttribute ValidatedSources
        {
            get
            {
                return validatedSources;
            }

            private set
            {
                validatedSources = value;
            }
        }

        public ImageDesignerOutlineAttribute ValidatedDestinations
        {
            get
            {
                return validatedDestinations;
            }

            private set
            {
                validatedDestinations = value;
            }
        }

        public IEnumerable<Tuple<Result, Route>> InsertConditionAndReplacePage
        {
            get
            {
                if (this.disposed)
                    return Enumerable.Empty<Tuple<Result, Route>>();
                // Lazy: nothing is built until the caller enumerates. TakeWhile reads the flag
                // again before each candidate, so disposing during enumeration ends the sequence
                // instead of building more routes.
                return DomainEditorOutlineAttribute.LoadAssistantAndReplacePage(ValidatedSources, ValidatedDestinations).TakeWhile(candidate => !this.disposed).Select(this.BuildRoute);
            }
        }

        /// <summary>
        /// Returns a result code with the route, or with null when no route was built. The checks
        /// run in order: the cheap candidate flag first, then the duplicate lookup, then full
        /// validation, which also yields the signals the new route needs.
        /// </summary>
        private Tuple<Result, Route> BuildRoute(DomainEditorOutlineAttribute candidate)
        {
            PriroraAssert.Assert(candidate != null);
            Router.Trace.TraceEvent(System.Diagnostics.TraceEventType.Start, 0, string.Format("BuildRoute({0})", candidate));
            try
            {
                if (!candidate.ChangeToolboxAndReplacePage)
                    return Tuple.Create(Result.InvalidRoute, (Route) null);
                Address source = candidate.Source.Address;
                Address destination = candidate.Dest.Address;
                Route existingRoute = RouteDatabase.Instance.GetRoute(source, destination);
                // A route between the same addresses that belongs to a different client is not
                // reported as a duplicate, and building goes on to validation.
                if (existingRoute != null)
                {
                    HostID clientId = existingRoute.ClientID;
                    if (clientId == this.specifier.ClientId)
                    {
                        Router.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, string.Format("BuildRoute: route from {0} to {1} (client: {2}) already exists.", source, destination, clientId));
                        return (Tuple.Create(Result.DuplicateRoute, existingRoute));
                    }
                }

                // The signals value is only used when validation returns Ok.
                Result validation = this.routeValidator.TestProjectAndReplacePage(candidate, out Signals signals);
                if (validation != Result.Ok)
                    return (Tuple.Create(validation, (Route) null));
                Route route = Route.DisconnectDriveAndReplacePage(this.specifier.ClientId, source, destination, signals, this.specifier.Layer, this.Router);
                // When the candidate would take the place of an existing route, the specifier's
                // behaviour decides: accepted gives ReplaceRoute with the route, refused (or no
                // behaviour) gives InvalidRoute, still with the route attached.
                if (candidate.OpenMemoryAndReplacePage)
                {
                    Result result = this.specifier.Behaviour?.ShouldReplace(route) == true ? Result.ReplaceRoute : Result.InvalidRoute;
                    Router.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, string.Format("BuildRoute route: {0}, replace: {1}, result: {2}", route, this.specifier.Behaviour?.ReplaceMode, result));
                    return (Tuple.Create(result, route));
                }
                else
                {
                    Result result = Result.Ok;
                    Router.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, string.Format("BuildRoute route: {0}, replace: {1}, result: {2}", route, this.specifier.Behaviour?.ReplaceMode, result));
                    return (Tuple.Create(result, route));
                }
            }
            finally
            {
                // Runs on every exit, including the early returns, so each Start trace event is
                // paired with a Stop.
                Router.Trace.TraceEvent(System.Diagnostics.TraceEventType.Stop, 0, string.Format("BuildRoute({0})", candidate));
            }
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Set before anything is released, so the next step of an open enumeration sees it
                // before it touches the cleared references.
                this.disposed = true;
                if (canDisposeManagedResources)
                {
                    this.routeValidator.Dispose();
                    this.Router = null;
                    this.ValidatedSources = null;
                    this.ValidatedDestinations = null;
                }
            }
            finally
            {
                // Placed in finally so the base disposal runs even if disposing the route
                // validator throws.
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
