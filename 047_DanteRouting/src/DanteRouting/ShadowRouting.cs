using System;
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using static PRIRORA.RoutingEngine.Result;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Operations to make shadow routes in the routing engine for Dante subscriptions.
    /// </summary>
    internal static class ShadowRouting
    {
        private const Boolean NotifyClient = true;

        /// <summary>
        /// Shared by every shadow route request; the second argument asks the engine to notify the
        /// client when the route is made.
        /// </summary>
        private static readonly ToolbarRegistryTree ShadowRouteBehaviour =
            new ToolbarRegistryTree(default(VectorCollectionRegistryTree), NotifyClient);

        /// <summary>
        /// Determines whether a shadow route can be made between two <see cref="Address"/>.
        /// </summary>
        /// <param name="engine">Routing engine.</param>
        /// <param name="source">Source <see cref="Address"/>.</param>
        /// <param name="destination">Destination <see cref="Address"/>.</param>
        /// <returns>True if a shadow route can be made, false if not.</returns>
        public static Boolean CanMakeShadowRoute(this TeltanexFactoryRegistryTree engine, Address source, Address destination)
        {
            if (!IsDanteAddress(engine, source))
            {
                return false;
            }

            if (!IsDanteAddress(engine, destination))
            {
                return false;
            }

            // A pair that passes this test is refused even when both ends are on the network
            // layer.
            if (OutlineOptions.TestStream(engine, source, destination))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the domain of an <see cref="Address"/> is on the network layer.
        /// </summary>
        /// <param name="engine">Routing engine.</param>
        /// <param name="address">Address to check.</param>
        /// <returns>True if the address belongs to a domain on the network layer, false if not.</returns>
        public static Boolean IsDanteAddress(this TeltanexFactoryRegistryTree engine, Address address)
        {
            Domain domain = engine.NavigateSolution.Domains.GetDomain(address);
            // An address with no domain counts as not on the network layer, so no shadow route is
            // offered for it.
            if (domain == null)
            {
                return false;
            }

            return domain.Layers.HasBitFlag(Layers.Network);
        }

        /// <summary>
        ///     Obtain the <see cref="HostID"></see> for the network host that is managing this subscription.
        /// </summary>
        /// <param name="address">Address of the channel.</param>
        /// <returns>Host ID of the address.</returns>
        public static HostID GetManagingHost(Address address)
        {
            // The managing host is read from the address alone, so it is always the host of the
            // channel passed in.
            return address.HostID;
        }

        /// <summary>
        /// Requests a shadow route owned by the host of the destination and traces the outcome by
        /// severity. Only OK, AlreadyRouted and RouteCreatedButNotSendable are traced below Error,
        /// and the result is returned unchanged in every case.
        /// </summary>
        public static Result MakeShadowRoute(this TeltanexFactoryRegistryTree engine, Address source, Address destination, out Route route)
        {
            SeverityTraceSource trace = DanteRoutingTraceSource.Trace;
            // The destination's host becomes the client of the route, so the receiving side owns
            // the shadow route.
            HostID clientId = GetManagingHost(destination);
            PathEditorRegistryTree request = new PathEditorRegistryTree(source, destination)
            {
                ClientId = clientId,
                Behaviour = ShadowRouteBehaviour
            };

            Result result = engine.QuoteOptions.SortForm(request, out route);

            switch (result)
            {
                case AlreadyRouted:
                    trace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "{0} Router already has route from {1} to {2}.",
                        "DanteRouting.NetworkTracking.MakeShadowRoute:",
                        source,
                        destination);
                    break;

                case RouteCreatedButNotSendable:
                    trace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "{0} made equivalent Route {1} to {2} but Client could not be notified.",
                        "DanteRouting.NetworkTracking.MakeShadowRoute:",
                        source,
                        destination);
                    break;

                case OK:
                    trace.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "{0} routed {1} to {2} OK.",
                        "DanteRouting.NetworkTracking.MakeShadowRoute:",
                        source,
                        destination);
                    break;

                default:
                    trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "{0} failed routing {1} to {2}: {3}.",
                        "DanteRouting.NetworkTracking.MakeShadowRoute:",
                        source,
                        destination,
                        result);
                    break;
            }

            return result;
        }
    }
}
