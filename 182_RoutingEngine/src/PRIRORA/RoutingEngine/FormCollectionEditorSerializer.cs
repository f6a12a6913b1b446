/*
 * Builds candidate routes for every pairing of the sources and destinations held by an
 * AddressedRoutesSpecifier. The constructor validates the specifier's sources and destinations
 * once, each with a validator tied to the router and the specifier's client ID, and keeps the
 * validated sets. UpdateContextAndReplaceBuilder pairs those sets and runs BuildRoute on each
 * pair. BuildRoute checks the pair, looks for a duplicate in RouteDatabase, validates signals and
 * creates the route, returning a Result alongside it. Disposal makes the result property return an
 * empty sequence and drops the router and the validated sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// 指定されたソースとデスティネーションから経路を生成する
    /// </summary>
    internal class FormCollectionEditorSerializer : DisposableObject
    {
        private readonly AddressedRoutesSpecifier _specifier;
        /// <summary>
        /// Signal validator used by BuildRoute for every pair; this object owns it and disposes it
        /// in Dispose.
        /// </summary>
        private readonly PaneSettingsEditorSerializer _validator;
        /// <summary>
        /// Set first in Dispose so that the result property stops building routes.
        /// </summary>
        private bool _disposed;

        public FormCollectionEditorSerializer(Router router, AddressedRoutesSpecifier specifier)
        {
            PriroraAssert.Assert(router != null);
            PriroraAssert.Assert(specifier != null);
            Router = router;
            _specifier = specifier;
            _validator = new PaneSettingsEditorSerializer(Router);

            var clientId = _specifier.ClientId;
            // Each validator is disposed as soon as its set has been built, so it is used only
            // while the constructor runs.
            using (var sourceValidator = new ActivatorConverterEditorSerializer(router, clientId))
            {
                ValidatedSources = new SolutionSetEditorSerializer(sourceValidator, specifier.Sources);
            }
            using (var destinationValidator = new PackageInvokerEditorSerializer(router, clientId))
            {
                ValidatedDestinations = new ConditionEventArgsEditorSerializer(destinationValidator, specifier.Destinations);
            }
        }

        public Router Router { get; private set; }

        public SolutionSetEditorSerializer ValidatedSources { get; private set; }

        public ConditionEventArgsEditorSerializer ValidatedDestinations { get; private set; }

        /// <summary>
        /// ソースとデスティネーションの組ごとの経路生成結果
        /// </summary>
        public IEnumerable<Tuple<Result, Route>> UpdateContextAndReplaceBuilder
        {
            get
            {
                // The disposed check runs when the property is read, not when the returned
                // sequence is later enumerated.
                if (_disposed)
                {
                    return Enumerable.Empty<Tuple<Result, Route>>();
                }
                // Deferred LINQ: routes are built only as the caller enumerates, and each new
                // enumeration calls BuildRoute again for every pair.
                return AssistantListEditorSerializer
                    .SaveEmulatorAndReplaceBuilder(ValidatedSources, ValidatedDestinations)
                    .Select(BuildRoute);
            }
        }

        /// <summary>
        /// Decides the outcome for one pair in a fixed order. An invalid pair gives InvalidRoute,
        /// and a same-client route already in the database gives DuplicateRoute with that existing
        /// route. Failed signal validation gives its own Result. Otherwise a new route gets Ok, or
        /// ReplaceRequired or RouteInUse when the pair's ReduceDockingPaneAndReplaceBuilder flag is
        /// set. The route in the tuple is null for InvalidRoute and for validation failures.
        /// </summary>
        private Tuple<Result, Route> BuildRoute(AssistantListEditorSerializer pair)
        {
            PriroraAssert.Assert(pair != null);
            Router.Trace.TraceEvent(TraceEventType.Start, 0, string.Format("BuildRoute({0})", pair));
            try
            {
                if (!pair.OrderIconAndReplaceBuilder)
                {
                    return Tuple.Create(Result.InvalidRoute, (Route)null);
                }

                var source = pair.Source.Address;
                var destination = pair.Dest.Address;

                // 既存の経路情報と重複している場合
                var existing = RouteDatabase.Instance.GetRoute(source, destination);
                if (existing != null)
                {
                    var clientId = existing.ClientID;
                    // A route between the same addresses that belongs to another client does not
                    // stop the build; the pair falls through to signal validation.
                    if (clientId == _specifier.ClientId)
                    {
                        Router.Trace.TraceEvent(TraceEventType.Warning, 0, string.Format(
                            "BuildRoute: route from {0} to {1} (client: {2}) already exists.",
                            source, destination, clientId));
                        return Tuple.Create(Result.DuplicateRoute, existing);
                    }
                }

                Signals signals;
                // signals is only used further on when validation is Ok.
                var validation = _validator.HideStubAndReplaceBuilder(pair, out signals);
                if (validation != Result.Ok)
                {
                    return Tuple.Create(validation, (Route)null);
                }

                var route = Route.PrintAssistantAndReplaceBuilder(_specifier.ClientId, source, destination, signals, _specifier.Layer, Router);

                Result result;
                if (pair.ReduceDockingPaneAndReplaceBuilder)
                {
                    // The specifier's Behaviour decides whether the new route should replace the
                    // one in use: ReplaceRequired if so, RouteInUse otherwise.
                    result = _specifier.Behaviour.ShouldReplace(route) ? Result.ReplaceRequired : Result.RouteInUse;
                }
                else
                {
                    result = Result.Ok;
                }

                Router.Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format(
                    "BuildRoute route: {0}, replace: {1}, result: {2}",
                    route, _specifier.Behaviour?.ReplaceMode, result));
                return Tuple.Create(result, route);
            }
            finally
            {
                // In finally so every Start trace gets a matching Stop, even on an early return or
                // an exception.
                Router.Trace.TraceEvent(TraceEventType.Stop, 0, string.Format("BuildRoute({0})", pair));
            }
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                _disposed = true;
                if (canDisposeManagedResources)
                {
                    _validator.Dispose();
                    Router = null;
                    ValidatedSources = null;
                    ValidatedDestinations = null;
                }
            }
            finally
            {
                // Base disposal still runs if disposing the validator throws.
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
