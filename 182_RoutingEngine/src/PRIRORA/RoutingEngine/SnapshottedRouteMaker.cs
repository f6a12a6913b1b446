/*
 * Re-creates one route from a snapshot on the current network. The route's source, destination and
 * client are mapped through the snapshot's resolved hosts to registered values, combined with a
 * behaviour into a specifier, and held in a disposable scope while the specifier is registered and
 * the outcome is logged. The behaviour provider is optional; when none is exported, a default
 * provider supplies one fixed behaviour.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Snapshotting;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Makes snapshotted routes.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SnapshottedRouteMaker
    {
        #region Private
        [ImportingConstructor]
        private SnapshottedRouteMaker(
            DomainFactoryRegistryTree routeTransitionFactory,
            [Import(AllowDefault = true)] PageTypeRegistryTree behaviourProvider)
        {
            this.routeTransitionFactory = routeTransitionFactory;
            // AllowDefault lets composition pass null when no provider is exported, and the
            // fallback keeps behaviourProvider non-null for CreateScope.
            this.behaviourProvider = behaviourProvider ?? new DefaultRouteBehaviourProvider();
        }

        private readonly DomainFactoryRegistryTree routeTransitionFactory;
        private readonly PageTypeRegistryTree behaviourProvider;
        private static readonly TraceSource trace = DriveLayoutRegistryTree.urlList;
        #endregion

        /// <summary>
        /// Makes the given snapshotted route.
        /// </summary>
        /// <param name="route">The snapshotted route to make.</param>
        /// <param name="hosts">The hosts resolved from the snapshot.</param>
        public void MakeRoute(Route route, SnapshottedHost[] hosts)
        {
            try
            {
                // The scope is disposed when this block ends, including when an exception leaves
                // it.
                using (var scope = this.CreateScope(route, hosts))
                {
                    trace.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        nameof(SnapshottedRouteMaker) + "." + nameof(this.MakeRoute) + " for {0}: {1}.",
                        route,
                        scope);

                    SeverityTraces.SystemEventTrace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Making snapshotted route ({0}).",
                        scope);

                    // The specifier is split into registrations and these are turned into results;
                    // ToArray runs that once, so Any and the error text read the same items.
                    var specifierRegistrations = this.routeTransitionFactory.InsertPane.QuoteOptions.SplitStore(scope.AddressedRoutesSpecifier);
                    var results = ActionListRegistryTree.TestStream(specifierRegistrations).ToArray();

                    // Any result at all is treated as a failure here; an empty set means the route
                    // was made without complaint.
                    if (results.Any())
                    {
                        // DetachBookmark turns the results into the text logged by both warnings
                        // below.
                        var errorReasons = Utils.ProcessEventArgsStubLoader.DetachBookmark(results, false, false, ",");

                        trace.TraceEvent(
                            TraceEventType.Warning,
                            0,
                            nameof(SnapshottedRouteMaker) + "." + nameof(this.MakeRoute) + ": Server returned \"{0}\" making snapshotted route {1}.",
                            errorReasons,
                            scope);

                        SeverityTraces.SystemEventTrace.TraceEvent(
                            TraceEventType.Warning,
                            0,
                            "Failed to make snapshotted route for {0}: {1}.",
                            scope,
                            errorReasons);
                    }
                }
            }
            catch (System.InvalidOperationException ex)
            {
                // Only InvalidOperationException is caught, and it is logged with the route as it
                // came from the snapshot. Any other exception reaches the caller, and in
                // MakeRoutes that ends the loop over the remaining routes.
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    nameof(SnapshottedRouteMaker) + "." + nameof(this.MakeRoute) + ": encountered exception making {0}: {1}",
                    route,
                    ex.Message);
            }
        }

        /// <summary>
        /// Each end and the client ID are resolved separately against the same hosts. The behaviour
        /// is then asked for with the resolved addresses, not the snapshot ones.
        /// </summary>
        private RouteMakingScope CreateScope(Route route, SnapshottedHost[] hosts)
        {
            var hostsResolver = this.routeTransitionFactory.UnregisterEditor;
            var source = hostsResolver.GetRegisteredAddress(hosts, route.Source.Address);
            var destination = hostsResolver.GetRegisteredAddress(hosts, route.Destination.Address);
            var clientId = hostsResolver.GetRegisteredHostId(hosts, route.ClientID);

            var addressedRoutesSpecifier = new PathEditorRegistryTree(source, destination)
            {
                ClientId = clientId,
                Behaviour = this.behaviourProvider.TestStream(source, destination)
            };

            var context = new RouteMakingScope(this.routeTransitionFactory, addressedRoutesSpecifier);

            return context;
        }
    }
}
