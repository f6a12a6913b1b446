namespace PRIRORA.DualDomainRouting
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DualDomainRouting;
    using DualDomainRouting.Reporting;
    using PRIRORA.UtilsLib;
    using PRIRORA.TempestDante;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;

    /// <summary>
    /// General extensions used by Dante Dual Domain routing.
    /// </summary>
    public static class DualDomainRoutingExtensions
    {
        /// <summary>
        /// Determines if the specified route is a dual domain route and if the local switch is directly involved.
        /// </summary>
        /// <param name="route">The route.</param>
        /// <param name="localHostId">The local switch identifier.</param>
        /// <returns><see langword="true" /> if the route is dual domain and the local switch is directly involved; otherwise, <see langword="false" />.</returns>
        public static bool IsDualDomain(this Route route, HostID localHostId)
        {
            // Only audio routes can be dual domain. Routes carrying any other signal always return
            // false.
            if (route.RoutedSignal != Signals.Audio)
            {
                return false;
            }

            // The XOR is true only when exactly one end is on the local host. A route with both
            // ends local, or neither end local, is false.
            return localHostId.Equals(route.Source.Address.HostID) ^ localHostId.Equals(route.Destination.Address.HostID);
        }

        /// <summary>
        /// Gets the signal flow of a route.
        /// </summary>
        /// <param name="route">The route.</param>
        /// <param name="hostId">The device identifier.</param>
        /// <returns>The signal flow.</returns>
        public static SignalFlows GetSignalFlowWithRespectToHost(this Route route, HostID hostId)
        {
            // The source is checked first, so a route that starts and ends on the same host counts
            // as Tx.
            if (hostId.Equals(route.Source.Address.HostID))
            {
                return SignalFlows.Tx;
            }

            if (hostId.Equals(route.Destination.Address.HostID))
            {
                return SignalFlows.Rx;
            }

            return SignalFlows.None;
        }

        /// <summary>
        /// Determines if a specified route is dual domain across a device.
        /// </summary>
        /// <param name="route">The route.</param>
        /// <param name="deviceHostId">The endpoint.</param>
        /// <returns>
        ///     <see langword="true" /> if the route is dual domain across the specified endpoint; otherwise, <see langword="false" />.
        /// </returns>
        public static bool IsDualDomainAcrossDevice(this Route route, HostID deviceHostId)
        {
            PriroraAssert.Assert(route != null);

            var deviceAddress = new Address(deviceHostId);
            // Nests is tested in both directions, so a route whose endpoint is on the device, or
            // under it, does not count as passing across it.
            if (deviceAddress.Nests(route.Source.Address) || deviceAddress.Nests(route.Destination.Address))
            {
                return false;
            }

            return route.UsesAddress(deviceAddress);
        }

        /// <summary>
        /// Gets the set of routes visiting the specified Dante AoIP device that neither start nor end at it.
        /// </summary>
        /// <param name="routeDatabase">The routes.</param>
        /// <param name="deviceHostId">The select AoIP device end point.</param>
        /// <returns>The set of dual domain routes connected to the specified Dante AoIP device</returns>
        public static HashSet<Route> GetDualDomainRoutesAcrossDevice(this RouteDatabase routeDatabase, HostID deviceHostId)
        {
            PriroraAssert.Assert(routeDatabase != null);

            // The routes visiting the node are kept only when neither end is the device itself.
            // The HashSet removes duplicate routes.
            var selectedDanteDeviceDualDomainRoutes =
                from route in routeDatabase.GetRoutesVisitingNode(deviceHostId)

                where
                    !deviceHostId.Equals(route.Source.Address.HostID)

                where
                    !deviceHostId.Equals(route.Destination.Address.HostID)

                select route;

            return new HashSet<Route>(selectedDanteDeviceDualDomainRoutes);
        }

        /// <summary>
        /// Gets the bandwidth usage for a set of through streams.
        /// </summary>
        /// <param name="throughStreams">The through streams.</param>
        /// <returns>The bandwidth usage.</returns>
        internal static BandwidthUsage GetBandwidthUsage(this HashSet<ThroughStream> throughStreams)
        {
            // A stream counts as in use when its UsageCount is non-zero. The maximum is the number
            // of streams. For example, 5 streams with 2 in use give 2 of 5.
            var channelsInUse = (uint)throughStreams.Count(stream => stream.UsageCount != 0);
            var maximumBandwidth = (uint)throughStreams.Count;
            var bandwidthUsage = new BandwidthUsage(channelsInUse, maximumBandwidth);
            return bandwidthUsage;
        }

        /// <summary>
        /// Gets the bandwidth usage for a streaming node.
        /// </summary>
        /// <param name="streamingNode">The streaming node.</param>
        /// <param name="networkProtocol">The network protocol.</param>
        /// <returns>The bandwidth usage.</returns>
        internal static Dictionary<SignalFlows, BandwidthUsage> GetBandwidthUsages(
            this StreamingNode streamingNode,
            DanteCommunicationsProtocol networkProtocol)
        {
            PriroraAssert.Assert(streamingNode != null);

            var throughStreams = streamingNode.ThroughStreams.ToArray();
            var rxThroughStreams = new HashSet<ThroughStream>();
            var txThroughStreams = new HashSet<ThroughStream>();
            foreach (var throughStream in throughStreams)
            {
                // Rx is tested first, so a stream using the protocol on both sides is counted only
                // as Rx. A stream using it on neither side is left out of both totals.
                if (networkProtocol.Equals(throughStream.Rx.Protocol))
                {
                    rxThroughStreams.Add(throughStream);
                }
                else if (networkProtocol.Equals(throughStream.Tx.Protocol))
                {
                    txThroughStreams.Add(throughStream);
                }
            }

            return new Dictionary<SignalFlows, BandwidthUsage>
                       {
                           { SignalFlows.Rx, rxThroughStreams.GetBandwidthUsage() },
                           { SignalFlows.Tx, txThroughStreams.GetBandwidthUsage() },
                       };
        }

        /// <summary>
        /// Gets the total bandwidth usage for a specified sequence of bandwidth usages.
        /// </summary>
        /// <param name="bandwidthUsageSequence">The bandwidth usage sequence.</param>
        /// <returns>The total bandwidth usage.</returns>
        internal static BandwidthUsage GetTotalBandwidthUsage(this IEnumerable<BandwidthUsage> bandwidthUsageSequence)
        {
            PriroraAssert.Assert(bandwidthUsageSequence != null);

            // Both totals are summed as uint and wrap on overflow. An empty sequence gives 0 of 0.
            var channelsInUse = 0u;
            var maximumBandwidth = 0u;
            foreach (var bandwidthUsage in bandwidthUsageSequence)
            {
                channelsInUse += bandwidthUsage.ChannelsInUse;
                maximumBandwidth += bandwidthUsage.MaximumBandwidth;
            }

            var totalBandwidthUsage = new BandwidthUsage(channelsInUse, maximumBandwidth);
            return totalBandwidthUsage;
        }
    }
}
