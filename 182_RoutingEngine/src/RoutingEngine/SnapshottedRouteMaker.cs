/*
 * Re-creates a route from a snapshot. The route's source, destination and client are mapped onto
 * the addresses and host ID registered for the snapshotted hosts, wrapped with a routing behaviour
 * into a specifier, and handed to the routing server. The shared loader supplies both the host
 * resolver and the routing context. A behaviour provider may be composed in; without one, a fixed
 * behaviour that persists data is used. Non-Ok results and InvalidOperationException are traced
 * rather than passed to the caller.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Snapshotting;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

#pragma warning disable 0618

namespace PRIRORA.RoutingEngine
{
    internal sealed class ConfigTreeConditionInfo : ISpecifiesSnapshotLoadBehaviour, ISpecifiesRoutingBehaviour
    {
        /// <summary>
        /// Returned for every source and destination pair, whatever their values.
        /// </summary>
        private static readonly RoutingBehaviour DefaultBehaviour = new RoutingBehaviour(
            FailurePolicy.PersistData, false, false);

        RoutingBehaviour ISpecifiesRoutingBehaviour.GetRoutingBehaviour(Address source, Address destination)
        {
            return DefaultBehaviour;
        }
    }

    /// <summary>
    /// Composed as a single shared instance; the loader is required and the load behaviour is
    /// optional.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DeploymentTokenConditionInfo
    {
        private static readonly SeverityTraceSource Tracer = RoutingTraceSource.Trace;

        private readonly WindowLoaderConditionInfo loader;

        private readonly ISpecifiesSnapshotLoadBehaviour loadBehaviour;

        [ImportingConstructor]
        private DeploymentTokenConditionInfo(
            WindowLoaderConditionInfo loader,
            [Import(AllowDefault = true)] ISpecifiesSnapshotLoadBehaviour loadBehaviour)
        {
            this.loader = loader;
            // Fallback for when no behaviour export is available, so loadBehaviour is never null
            // after construction.
            this.loadBehaviour = loadBehaviour ?? new ConfigTreeConditionInfo();
        }

        public void LoadCondition(Route route, SnapshottedHost[] hosts)
        {
            PriroraAssert.Assert(route != null);
            PriroraAssert.Assert(hosts != null);

            try
            {
                using (DirectoryConverterConditionInfo snapshottedRoute = CreateSnapshottedRoute(route, hosts))
                {
                    Tracer.TraceEventRetail(0, "Making snapshotted route for {0}: {1}.", route, snapshottedRoute);

                    // MakeRoutes may report several results; only the non-Ok ones are kept as
                    // failures.
                    Result[] failures = loader.CheckMenu.RoutingServer.MakeRoutes(snapshottedRoute.AddressedRoutesSpecifier).WhereNotOk().ToArray();

                    if (failures.Any())
                    {
                        string failureText = failures.AsString(false, false, ",");
                        Tracer.TraceEventAlways(TraceEventType.Warning, 0, "Failed to make snapshotted route {0} with {1}.", snapshottedRoute, failureText);
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                // Only InvalidOperationException is caught here; other exceptions reach the
                // caller.
                Tracer.TraceEvent(TraceEventType.Error, 0, "SnapshottedRouteMaker.MakeRoute: encountered exception making {0}: {1}", route, ex.Message);
            }
        }

        /// <summary>
        /// Both addresses and the client ID are translated through the resolver against the
        /// snapshot hosts before the behaviour is chosen, so the behaviour sees the resolved
        /// addresses.
        /// </summary>
        private DirectoryConverterConditionInfo CreateSnapshottedRoute(Route route, SnapshottedHost[] hosts)
        {
            PriroraAssert.Assert(route != null);
            PriroraAssert.Assert(hosts != null);

            HostsResolver resolver = loader.FormatLine;

            Address source = resolver.GetRegisteredAddress(hosts, route.Source.Address);
            Address destination = resolver.GetRegisteredAddress(hosts, route.Destination.Address);
            HostID clientId = resolver.GetRegisteredHostId(hosts, route.ClientID);

            var specifier = new AddressedRoutesSpecifier(source, destination)
            {
                ClientId = clientId,
                Behaviour = loadBehaviour.GetRoutingBehaviour(source, destination)
            };

            return new DirectoryConverterConditionInfo(loader, specifier);
        }
    }

    /// <summary>
    /// Disposable holder that pairs a specifier with the routing context used to format it.
    /// ToString dereferences both, so it must be called before disposal.
    /// </summary>
    internal class DirectoryConverterConditionInfo : EphemeralObject
    {
        private IRoutingContext routingContext;

        public DirectoryConverterConditionInfo(
            WindowLoaderConditionInfo loader,
            AddressedRoutesSpecifier specifier)
        {
            AddressedRoutesSpecifier = specifier;
            routingContext = loader.CheckMenu;
        }

        public AddressedRoutesSpecifier AddressedRoutesSpecifier { get; private set; }

        public override string ToString()
        {
            return AddressedRoutesSpecifier.ToDecoratedString(routingContext.NetManager);
        }

        /// <summary>
        /// References are cleared only on explicit disposal; base.Dispose runs in finally either
        /// way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    AddressedRoutesSpecifier = null;
                    routingContext = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
