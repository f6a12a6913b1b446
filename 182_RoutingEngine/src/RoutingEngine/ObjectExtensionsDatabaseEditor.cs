/*
 * Builds candidate routes for one AddressedRoutesSpecifier and wraps a single route for display.
 * The constructor validates the specifier's sources and destinations once.
 * ReduceToolboxAndExtractControl then lazily pairs them and turns each pair into a Result and an
 * optional Route, checking the disposed flag before each pair so that disposal ends a running
 * enumeration. SolutionTokenDatabaseEditor formats its route through the context's NetManager and
 * throws ObjectDisposedException once disposed. TRACE is defined so that calls marked
 * Conditional("TRACE") in this file are compiled in.
 */
#define TRACE
using System;
using System.Linq;
using PRIRORA.RoutingEngine;
using System.Collections.Concurrent;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal class ConnectionSettingsDatabaseEditor : DisposableObject
    {
        private readonly AddressedRoutesSpecifier specifier;

        private readonly FunctionAttributeDatabaseEditor signalBuilder;

        private bool disposed;

        private IRoutingContext routingContext;

        private NodeDictionaryDatabaseEditor validatedSources;

        private MethodContextDatabaseEditor validatedDestinations;

        public ConnectionSettingsDatabaseEditor(IRoutingContext context, AddressedRoutesSpecifier specifier)
        {
            PriroraAssert.Assert(context != null);
            PriroraAssert.Assert(specifier != null);
            RoutingContext = context;
            this.specifier = specifier;
            // Owned by this instance and disposed in Dispose.
            this.signalBuilder = new FunctionAttributeDatabaseEditor(RoutingContext);

            var clientId = this.specifier.ClientId;
            // Each validator is disposed as soon as its validated set is built; only the resulting
            // sets are kept.
            using (var sourceValidator = new FileSetDatabaseEditor(context, clientId))
                ValidatedSources = new NodeDictionaryDatabaseEditor(sourceValidator, specifier.Sources);
            using (var destinationValidator = new TreeNodeProviderDatabaseEditor(context, clientId))
                ValidatedDestinations = new MethodContextDatabaseEditor(destinationValidator, specifier.Destinations);
        }

        public IRoutingContext RoutingContext
        {
            get { return routingContext; }
            private set { routingContext = value; }
        }

        public NodeDictionaryDatabaseEditor ValidatedSources
        {
            get { return validatedSources; }
            private set { validatedSources = value; }
        }

        public MethodContextDatabaseEditor ValidatedDestinations
        {
            get { return validatedDestinations; }
            private set { validatedDestinations = value; }
        }

        public IEnumerable<Tuple<Result, Route>> ReduceToolboxAndExtractControl
        {
            get
            {
                // Each enumeration starts a fresh pairing and rebuilds every route. TakeWhile
                // rechecks disposed before each pair, so a Dispose during iteration stops it at
                // the next pair.
                return disposed ? Enumerable.Empty<Tuple<Result, Route>>() : AddinSettingsDatabaseEditor.NavigateFunctionAndExtractControl(ValidatedSources, ValidatedDestinations).TakeWhile(p => !disposed).Select(LoadDialogAndExtractControl);
            }
        }

        /// <summary>
        /// Outcomes, in order: a pair that fails its check gives InvalidRoute with no route. An
        /// existing route for the same source and destination owned by this client gives
        /// DuplicateRoute with that route. A failed signal build returns its own result. Otherwise
        /// a new route is returned with Ok, or, when the pair sets DeletePackageAndExtractControl,
        /// with RoutePrepared if the behaviour replaces and Warning if it does not.
        /// </summary>
        private Tuple<Result, Route> LoadDialogAndExtractControl(AddinSettingsDatabaseEditor pair)
        {
            PriroraAssert.Assert(pair != null);
            // The Start event here and the Stop event in finally bracket every build, including
            // early returns and exceptions.
            RoutingContext.Trace.TraceEvent(System.Diagnostics.TraceEventType.Start, 0, "BuildRoute(" + pair + ")");
            try
            {
                if (!pair.SaveFormAndExtractControl)
                    return new Tuple<Result, Route>(Result.InvalidRoute, null);
                var source = pair.Source.Address;
                var dest = pair.Dest.Address;
                var existing = RoutingContext.Routes.GetRoute(source, dest);
                if (existing != null)
                {
                    var existingClientId = existing.ClientID;
                    // Only a match on client id counts as a duplicate. An existing route from
                    // client "B", while building for client "A", falls through and a new route is
                    // built for the same addresses.
                    if (existingClientId == this.specifier.ClientId)
                    {
                        RoutingContext.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "BuildRoute: route from " + source + " to " + dest + " (client: " + existingClientId + ") already exists.");
                        return new Tuple<Result, Route>(Result.DuplicateRoute, existing);
                    }
                }
                Signals signals;
                // signals is only used when the result is Ok.
                var result = signalBuilder.ExitFileAndExtractControl(pair, out signals);
                if (result != Result.Ok)
                    return new Tuple<Result, Route>(result, null);
                var route = Route.EnablePluginAndExtractControl(this.specifier.ClientId, source, dest, signals, this.specifier.Layer, RoutingContext);
                if (pair.DeletePackageAndExtractControl)
                    return new Tuple<Result, Route>(this.specifier.Behaviour.Replace ? Result.RoutePrepared : Result.Warning, route);
                else
                    return new Tuple<Result, Route>(Result.Ok, route);
            }
            finally
            {
                RoutingContext.Trace.TraceEvent(System.Diagnostics.TraceEventType.Stop, 0, "BuildRoute(" + pair + ")");
            }
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Set first so that a running enumeration stops even if the cleanup below throws;
                // base.Dispose runs in finally either way.
                disposed = true;
                if (canDisposeManagedResources)
                {
                    signalBuilder.Dispose();
                    RoutingContext = null;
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

    /// <summary>
    /// Holds a route and the context needed to format it; Dispose drops both references.
    /// </summary>
    internal sealed class SolutionTokenDatabaseEditor : IDisposable
    {
        private Route route;
        private IRoutingContext context;

        public SolutionTokenDatabaseEditor(Route route, IRoutingContext context)
        {
            Route = route;
            Context = context;
        }

        public Route Route
        {
            get { return route; }
            private set { route = value; }
        }

        public IRoutingContext Context
        {
            get { return context; }
            private set { context = value; }
        }

        private NetManager EnableQueue
        {
            get
            {
                IRoutingContext current = Context;
                // A null context is the disposed state, and only InsertXmlFile sets it.
                if (current == null)
                    throw new ObjectDisposedException("RouteStateChanger has been disposed");
                return current.NetManager;
            }
        }

        public override string ToString()
        {
            // The NetManager argument is read before the call is made, so after Dispose this
            // throws ObjectDisposedException rather than failing on the null route.
            return Route.ToDecoratedString(EnableQueue, DecoratedStringFlags.AnnotatedState);
        }

        public void Dispose()
        {
            InsertXmlFile(true);
        }

        /// <summary>
        /// This is only ever called with true, and repeated calls just clear the references again.
        /// </summary>
        private void InsertXmlFile(bool disposing)
        {
            if (disposing)
            {
                Context = null;
                Route = null;
            }
        }
    }
}
