/*
 * Extension methods that bind routing channels to a provider's audio channel drivers.
 * AssignRoutingChannels pairs the selected routing channels with the routing-mapped drivers by
 * position. It then disconnects drivers left without a pair and connects drivers whose channel
 * changed. After that it refreshes names and labels on every driver and finally settles the
 * connection state of each net domain touched. Both methods return the drivers whose assignment
 * they altered or cleared.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    internal static class ChannelDriverAssignment
    {
        public static List<DanteDeviceIO> AssignRoutingChannels<TRoutingChannel>(
            this IProvidesAudioChannelDrivers audioChannelDriversProvider,
            DeviceChannels<TRoutingChannel> routingChannels,
            RangeSpecifier danteChannelRangeSpecifier)
            where TRoutingChannel : SolteRen.Routing.Channel
        {
            PriroraAssert.Assert(danteChannelRangeSpecifier != null, "danteChannelRangeSpecifier != null");
            PriroraAssert.Assert(routingChannels != null, "routingChannels != null");
            PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");
            // The selection is materialized so Zip and later steps work on one fixed sequence.
            var usedRoutingChannels = danteChannelRangeSpecifier.SelectRange(routingChannels.AllChannels).ToArray();

            // Zip stops at the shorter sequence. For example, 8 selected channels and 4 mapped
            // drivers give 4 pairs, and the extra channels stay unassigned. ToDictionary keys by
            // driver and throws if the same driver appears twice in RoutingMappedChannels.
            var assignments =
                usedRoutingChannels
                    .Zip(
                        audioChannelDriversProvider.RoutingMappedChannels,
                        (key, value) =>
                            new EmulatorTokenEditorSerializer<TRoutingChannel, DanteDeviceIO>(key, value))
                    .ToDictionary(current => current.channelDriver, current => current.routingChannel);

            var addedIODevices = new List<DanteDeviceIO>();
            // Every unpaired driver is cleared, disconnected through its first net component and
            // returned, even if it already had no routing channel.
            foreach (var deviceIO in audioChannelDriversProvider.AllChannels.Where(current => !assignments.ContainsKey(current)))
            {
                deviceIO.RoutingChannel = null;
                deviceIO.NetComponents.First().IsConnected = false;
                (deviceIO as INamed)?.UnregisterForLabelChanges();
                addedIODevices.Add(deviceIO);
            }

            // Drivers already holding the paired channel are skipped, so they are not registered
            // for label changes again or reported as changed.
            foreach (var keyValuePair in assignments.Where(current => current.Key.RoutingChannel != current.Value))
            {
                var channeldriver = keyValuePair.Key;
                channeldriver.RoutingChannel = keyValuePair.Value;
                channeldriver.NetComponents.First().IsConnected = true;
                (channeldriver as INamed)?.RegisterForLabelChanges();
                addedIODevices.Add(channeldriver);
            }

            // Names and labels are refreshed on all drivers, not only the changed ones.
            foreach (var instance in audioChannelDriversProvider.AllChannels.OfType<INamed>())
            {
                instance.RefreshName();
                instance.RefreshLabel();
            }

            // establish domain connections
            foreach (var domain in addedIODevices.Select(current => current.NetIO).GroupBy(current => current.NetID).Select(current => current.First()))
            {
                if (domain.SubDomains.All(current => current.IsConnected))
                {
                    domain.IsConnected = true;
                }
                else if (domain.SubDomains.All(current => current.IsConnected == false))
                {
                    domain.IsConnected = false;
                }
            }

            return addedIODevices;
        }

        public static List<DanteDeviceIO> ClearRoutingChannels(this IProvidesAudioChannelDrivers audioChannelDriversProvider)
        {
            PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");
            // The ToList snapshot is needed because clearing RoutingChannel would make a lazy
            // filter return nothing, leaving the caller an empty result.
            var usedIODevices = audioChannelDriversProvider.AllChannels.Where(current => current.RoutingChannel != null).ToList();
            foreach (var deviceIO in usedIODevices)
            {
                deviceIO.RoutingChannel = null;
            }
            return usedIODevices;
        }
    }
}
