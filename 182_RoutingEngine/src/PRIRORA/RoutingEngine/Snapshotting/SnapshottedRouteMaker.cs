/*
 * Remakes a single route from a snapshot. It first translates the route's source, destination and
 * client id against the snapshotted hosts, then asks the router's routing server to make the
 * resulting routes. Any result that is not OK makes it call the caller's failure callback for the
 * route. Each attempt is also passed to a status message generator, so that messages about offline
 * hosts can be collected and sent later. As a shared MEF part, it reuses one generator across all
 * routes it makes.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.Snapshotting;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.Snapshotting
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class SnapshottedRouteMaker
    {
        [ImportingConstructor]
        private SnapshottedRouteMaker(SnapshottingContext snapshottingContext)
        {
            _snapshottingContext = snapshottingContext;
        }

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("RoutingEngine.Snapshotting.SnapshottedRouteMaker", SourceLevels.Information);

        private readonly SnapshottingContext _snapshottingContext;

        /// <summary>
        /// The generator outlives each call, so status records gather across routes until
        /// SendStatusMessages is called on it.
        /// </summary>
        internal StatusMessageGenerator StatusMessageGenerator { get; } = new StatusMessageGenerator();

        public void MakeRoute(Route route, SnapshottedHost[] snapshottedHosts, Action<Route> reportFailureAction, RoutingBehaviour behaviour)
        {
            PriroraAssert.Assert(route != null);
            PriroraAssert.Assert(snapshottedHosts != null);

            try
            {
                // Recording must happen inside this block because disposing the making information
                // sets its specifier to null.
                using (var makingInformation = CreateMakingInformation(route, snapshottedHosts, behaviour))
                {
                    if (_snapshottingContext.Router.RoutingServer.MakeRoutes(makingInformation.AddressedRoutesSpecifier).WhereNotOk().ToArray().Length > 0)
                    {
                        reportFailureAction.Invoke(route);
                    }

                    StatusMessageGenerator.RecordRouteStatus(route, makingInformation);
                }
            }
            catch (InvalidOperationException e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "{0}: encountered exception making {1}: {2}", nameof(SnapshottedRouteMaker) + "." + nameof(MakeRoute), route, e.Message);
            }
        }

        private ConnectionLayoutMakingInformation CreateMakingInformation(Route route, SnapshottedHost[] snapshottedHosts, RoutingBehaviour routingBehaviour)
        {
            PriroraAssert.Assert(route != null);
            PriroraAssert.Assert(snapshottedHosts != null);
            var hostsResolver = _snapshottingContext.HostsResolver;
            // The route's source, destination and client id are each passed through the hosts
            // resolver together with the snapshotted hosts. The specifier is built from the
            // returned values rather than the route's own.
            var sourceAddress = hostsResolver.GetRegisteredAddress(snapshottedHosts, route.Source.Address);
            var destinationAddress = hostsResolver.GetRegisteredAddress(snapshottedHosts, route.Destination.Address);
            var clientId = hostsResolver.GetRegisteredHostId(snapshottedHosts, route.ClientID);

            AddressedRoutesSpecifier routesSpecifier = new AddressedRoutesSpecifier(sourceAddress, destinationAddress)
            {
                ClientId = clientId,
                Behaviour = routingBehaviour
            };

            return new ConnectionLayoutMakingInformation(_snapshottingContext, routesSpecifier);
        }

    }

}
