/*
 * Applies a routing range to a provider's audio channel drivers, and separately clears routing.
 * OrderResource selects channels from the range and pairs them with the provider's routing-mapped
 * drivers. It unmaps and disconnects the drivers left out, maps and connects those whose channel
 * changed, and refreshes names. It then settles each affected Io's connected state from its
 * subdomains. AddCommand only clears routing channels, and the connection flags are tidied by a
 * later OrderResource.
 */
using System.Collections.Generic;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    internal static class RoutingChannelMappingExtensions
    {
        public static List<DanteDeviceIO> OrderResource<TRoutingChannel>(this IProvidesAudioChannelDrivers audioChannelDriversProvider,
            DeviceChannels<TRoutingChannel> routingChannels, RangeSpecifier danteChannelRangeSpecifier) where TRoutingChannel : Channel
        {
            PriroraAssert.Assert(danteChannelRangeSpecifier != null, "danteChannelRangeSpecifier != null");
            PriroraAssert.Assert(routingChannels != null, "routingChannels != null");
            PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");

            // Zip pairs the selected channels with the routing-mapped drivers in order and stops
            // at the shorter list. With 4 selected channels and 2 mapped drivers, channels 3 and 4
            // stay unassigned. ToDictionary throws if one driver appears twice.
            TRoutingChannel[] selectedChannels = danteChannelRangeSpecifier.SelectRange(routingChannels.AllChannels).ToArray();
            Dictionary<DanteDeviceIO, TRoutingChannel> channelMap =
                selectedChannels.Zip(audioChannelDriversProvider.RoutingMappedChannels,
                        (routingChannel, channelDriver) => new MenuEventArgsMethodTree<TRoutingChannel, DanteDeviceIO>(routingChannel, channelDriver))
                    .ToDictionary(pair => pair.channelDriver, pair => pair.routingChannel);

            var changedDrivers = new List<DanteDeviceIO>();
            // Drivers with no pair in the map lose their routing. One already unmapped and
            // disconnected is skipped, so it is not reported as changed; one that AddCommand
            // unmapped is still connected, so it is disconnected here.
            foreach (DanteDeviceIO unmappedDriver in audioChannelDriversProvider.AllChannels.Where(driver => !channelMap.ContainsKey(driver)
                && (driver.RoutingChannel != null || driver.NetComponents.FirstOrDefault()?.IsConnected == true)))
            {
                unmappedDriver.RoutingChannel = null;

                Component unmappedComponent = unmappedDriver.NetComponents.FirstOrDefault();
                if (unmappedComponent != null)
                {
                    unmappedComponent.IsConnected = false;
                }

                (unmappedDriver as INamed)?.UnregisterForNameChanges();
                changedDrivers.Add(unmappedDriver);
            }

            // The reference comparison skips drivers already on their channel, so those drivers
            // are neither reconnected, re-registered nor returned.
            foreach (
                KeyValuePair<DanteDeviceIO, TRoutingChannel> mapping in
                    channelMap.Where(entry => !ReferenceEquals(entry.Key.RoutingChannel, entry.Value)))
            {
                DanteDeviceIO mappedDriver = mapping.Key;
                mappedDriver.RoutingChannel = mapping.Value;

                Component mappedComponent = mappedDriver.NetComponents.FirstOrDefault();
                if (mappedComponent != null)
                {
                    mappedComponent.IsConnected = true;
                }

                (mappedDriver as INamed)?.RegisterForNameChanges();
                changedDrivers.Add(mappedDriver);
            }

            // Names are refreshed for every named driver, not only the changed ones, and only
            // after both passes have finished.
            foreach (INamed named in audioChannelDriversProvider.AllChannels.OfType<INamed>())
            {
                named.RefreshDefaultName();
                named.RefreshName();
            }

            // Each Io is checked once per Address, however many of its drivers changed.
            foreach (
                Io io in
                    changedDrivers.Select(driver => driver.NetIO)
                        .GroupBy(netIo => netIo.Address)
                        .Select(group => group.First()))
            {
                // An Io with no subdomains counts as all connected, since All is true on an empty
                // sequence. When its subdomains are mixed, IsConnected keeps its previous value.
                // If distinct Io objects share an Address, only the first one met is updated.
                if (io.SubDomains.All(domain => domain.IsConnected))
                {
                    io.IsConnected = true;
                }
                else if (io.SubDomains.All(domain => !domain.IsConnected))
                {
                    io.IsConnected = false;
                }
            }

            return changedDrivers;
        }

        /// <summary>
        /// Clears the routing channel of every routed driver and returns those drivers, or an empty
        /// list when none is routed. Connection flags, names and Io state are not touched here.
        /// </summary>
        public static List<DanteDeviceIO> AddCommand(this IProvidesAudioChannelDrivers audioChannelDriversProvider)
        {
            PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");

            var routedDrivers = audioChannelDriversProvider.AllChannels.Where(driver => driver.RoutingChannel != null).ToList();

            foreach (DanteDeviceIO routedDriver in routedDrivers)
            {
                routedDriver.RoutingChannel = null;
            }

            return routedDrivers;
        }
    }
}
