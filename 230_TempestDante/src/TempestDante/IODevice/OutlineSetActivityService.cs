/*
 * Extension methods that reassign routing channels to a device's audio channel drivers and keep
 * connection flags in step. BuildMemory pairs the selected routing channels with
 * RoutingMappedChannels by position, unlinks every other driver, links the paired ones and returns
 * each driver it touched; ClonePane unlinks every linked driver. Both then recompute each affected
 * NetIO's IsConnected from its sub-domains.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using SolteRen.Routing;
using PRIRORA.IODevice;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    internal static class OutlineSetActivityService
    {
        public static List<DanteDeviceIO> BuildMemory<TRoutingChannel>(this IProvidesAudioChannelDrivers channelDrivers,
            DeviceChannels<TRoutingChannel> routingChannels, RangeSpecifier rangeSpecifier) where TRoutingChannel : Channel
        {
            TRoutingChannel[] selectedChannels = rangeSpecifier.SelectRange(routingChannels.AllChannels).ToArray();
            // Zip stops at the shorter sequence: 4 selected channels against 6 mapped drivers
            // links only the first 4 drivers, and the other 2 are unlinked below. ToDictionary
            // throws if a driver appears twice.
            var channelMapping =
                selectedChannels.Zip(channelDrivers.RoutingMappedChannels,
                        (routingChannel, channelDriver) => new {routingChannel, channelDriver})
                    .ToDictionary(dict => dict.channelDriver, dict => dict.routingChannel);

            var changedChannels = new List<DanteDeviceIO>();
            // Every unmapped driver is reset and reported, even one that had no routing channel
            // before.
            foreach (var channel in channelDrivers.AllChannels.Where(channelDriver => !channelMapping.ContainsKey(channelDriver)))
            {
                channel.RoutingChannel = null;
                channel.NetComponents.First().IsConnected = false;
                changedChannels.Add(channel);
            }

            // Drivers already holding the same routing instance are skipped, so they are not
            // reported as changed.
            foreach (var pair in channelMapping.Where(dict => !ReferenceEquals(dict.Key.RoutingChannel, dict.Value)))
            {
                var channelDriver = pair.Key;
                channelDriver.RoutingChannel = pair.Value;
                channelDriver.NetComponents.First().IsConnected = true;
                changedChannels.Add(channelDriver);
            }

            // Each NetIO is visited once per NetID; it is marked connected only when all
            // sub-domains are, disconnected only when none are, and left as it is for a mix.
            foreach (var io in changedChannels.Select(channelDriver => channelDriver.NetIO).GroupBy(netIo => netIo.NetID)
                .Select(grouping => grouping.First()))
            {
                if (io.SubDomains.All(x => x.IsConnected))
                {
                    io.IsConnected = true;
                }
                else if (io.SubDomains.All(x => !x.IsConnected))
                {
                    io.IsConnected = false;
                }
            }

            return changedChannels;
        }

        public static List<DanteDeviceIO> ClonePane(this IProvidesAudioChannelDrivers channelDrivers)
        {
            var freedChannels = channelDrivers.AllChannels.Where(channel => channel.RoutingChannel != null).ToList();
            foreach (var channel in freedChannels)
            {
                channel.RoutingChannel = null;
                channel.NetComponents.First().IsConnected = false;
            }

            foreach (var io in freedChannels.Select(channelDriver => channelDriver.NetIO).GroupBy(netIo => netIo.NetID)
                .Select(grouping => grouping.First()))
            {
                // Only the disconnect case is checked here, since freeing channels sets
                // sub-domains to disconnected only.
                if (io.SubDomains.All(x => !x.IsConnected))
                {
                    io.IsConnected = false;
                }
            }

            return freedChannels;
        }
    }
}
