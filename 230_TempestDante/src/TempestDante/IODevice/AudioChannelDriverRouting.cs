/*
 * Links a provider's audio channel drivers to routing channels and reports which drivers changed.
 * MapRoutingChannels pairs a selected range of routing channels with the provider's routing-mapped
 * drivers by position. It then clears every driver left out, assigns new channels where they
 * differ, refreshes names and labels of all named drivers, and settles the connection flag of each
 * affected NetIO once. UnmapRoutingChannels only clears the routing channel of the drivers that
 * currently have one and returns them.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System.Collections.Generic;
    using System.Linq;
    using SolteRen.Routing;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Maps audio channel drivers onto routing channels.
    /// </summary>
    internal static class AudioChannelDriverRouting
    {
        #region Public Methods and Operators

        /// <summary>
        /// Maps the channel drivers of <paramref name="audioChannelDriversProvider"/> onto the routing channels selected by
        /// <paramref name="danteChannelRangeSpecifier"/> and returns the channel drivers whose mapping changed.
        /// </summary>
        public static List<DanteDeviceIO> MapRoutingChannels<TRoutingChannel>(
            this IProvidesAudioChannelDrivers audioChannelDriversProvider,
            DeviceChannels<TRoutingChannel> routingChannels,
            RangeSpecifier danteChannelRangeSpecifier)
            where TRoutingChannel : Channel
        {
            PriroraAssert.Assert(danteChannelRangeSpecifier != null, "danteChannelRangeSpecifier != null");
            PriroraAssert.Assert(routingChannels != null, "routingChannels != null");
            PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");

            // ToArray evaluates the range once, so the Zip below pairs against a fixed set of
            // routing channels.
            var selectedChannels =
                danteChannelRangeSpecifier.SelectRange(routingChannels.AllChannels).ToArray();

            // Zip pairs by position and stops at the shorter sequence: with 4 selected channels
            // and 2 routing-mapped drivers, only the first 2 channels get a driver and the other 2
            // stay unused. ToDictionary throws if the same driver occurs twice.
            var mappings =
                selectedChannels.Zip(audioChannelDriversProvider.RoutingMappedChannels, (routingChannel, channelDriver) => new MenuEventArgsMethodTree<TRoutingChannel, DanteDeviceIO>(routingChannel, channelDriver))
                    .ToDictionary(
                        mapping => mapping.channelDriver,
                        mapping => mapping.routingChannel);

            var changedChannelDrivers = new List<DanteDeviceIO>();
            // Every driver absent from the mappings is disconnected and reported as changed,
            // including one whose routing channel was already null.
            foreach (var channelDriver in
                audioChannelDriversProvider.AllChannels.Where(driver => !mappings.ContainsKey(driver)))
            {
                channelDriver.RoutingChannel = null;
                channelDriver.NetComponents.First().IsConnected = false;
                (channelDriver as INamed)?.UnregisterForLabelChanges();

                changedChannelDrivers.Add(channelDriver);
            }

            // Only drivers whose current routing channel differs from the new one are touched, so
            // a repeat call with the same range reports none of the mapped drivers again.
            foreach (
                var mapping in mappings.Where(pair => pair.Key.RoutingChannel != pair.Value))
            {
                var channelDriver = mapping.Key;

                channelDriver.RoutingChannel = mapping.Value;
                channelDriver.NetComponents.First().IsConnected = true;
                (channelDriver as INamed)?.RegisterForLabelChanges();

                changedChannelDrivers.Add(channelDriver);
            }

            // Names and labels are refreshed for every named driver, whether it changed or not.
            foreach (var named in audioChannelDriversProvider.AllChannels.OfType<INamed>())
            {
                named.RefreshName();
                named.RefreshLabel();
            }

            // Several changed drivers can share one NetIO; grouping by NetID keeps the first of
            // each, so each network object is evaluated once.
            foreach (var netIO in changedChannelDrivers.Select(
                    driver => driver.NetIO).GroupBy(
                        io => io.NetID).Select(
                            grouping => grouping.First()))
            {
                // A NetIO is marked connected only when all its subdomains are, and disconnected
                // only when none are; a mix leaves its flag as it was. With no subdomains the
                // first test holds, so it becomes connected.
                if (netIO.SubDomains.All(domain => domain.IsConnected))
                {
                    netIO.IsConnected = true;
                }
                else if (netIO.SubDomains.All(domain => !domain.IsConnected))
                {
                    netIO.IsConnected = false;
                }
            }

            return changedChannelDrivers;
        }

        /// <summary>
        /// Clears the routing channel of every mapped channel driver and returns those channel drivers.
        /// </summary>
        public static List<DanteDeviceIO> UnmapRoutingChannels(this IProvidesAudioChannelDrivers audioChannelDriversProvider)
        {
            PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");

            // ToList fixes the set before the loop clears RoutingChannel, so the returned list
            // still holds exactly the drivers that were mapped. Unlike MapRoutingChannels, no
            // connection or label state is changed here.
            var
                mappedChannelDrivers =
                    audioChannelDriversProvider.AllChannels.Where(
                        driver => driver.RoutingChannel != null).ToList();
            foreach (var channelDriver in mappedChannelDrivers)
            {
                channelDriver.RoutingChannel = null;
            }

            return mappedChannelDrivers;
        }

        #endregion
    }
}
