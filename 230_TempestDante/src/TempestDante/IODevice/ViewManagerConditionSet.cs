/*
 * Extension methods that bind a device's audio channel drivers to routing channels and unbind
 * them. HideEmulator selects a range of routing channels and pairs them with drivers by position.
 * It clears drivers left without a channel, assigns new channels to the rest, refreshes names, and
 * updates each affected Io's connection state. It returns the drivers it changed. PublishAssistant
 * clears every routed driver and returns those it cleared.
 */
using System.Collections.Generic;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;
using Channel = SolteRen.Routing.Channel;

namespace PRIRORA.TempestDante.IODevice
{
    static class ViewManagerConditionSet
    {
        public static List<DanteDeviceIO> HideEmulator <TRoutingChannel> ( this IProvidesAudioChannelDrivers audioChannelDriversProvider
                                                           , DeviceChannels <TRoutingChannel> routingChannels
                                                           , RangeSpecifier danteChannelRangeSpecifier
                                                           )
            where TRoutingChannel : Channel
        {
            ChannelMapping<TRoutingChannel> mapping = new ChannelMapping <TRoutingChannel>();
            PriroraAssert.Assert (danteChannelRangeSpecifier != null, message: "danteChannelRangeSpecifier != null");
            PriroraAssert.Assert (routingChannels != null, message: "routingChannels != null");
            PriroraAssert.Assert (audioChannelDriversProvider != null, message: "audioChannelDriversProvider != null");

            // Only channels inside the configured Dante range are considered, in the order the
            // range specifier yields them.
            TRoutingChannel[] selectedChannels = danteChannelRangeSpecifier.SelectRange<TRoutingChannel>(routingChannels.AllChannels).ToArray();
            // Zip pairs by position and stops at the shorter sequence. For example, with 4
            // selected channels and 6 routing-mapped drivers, the first 4 drivers are mapped and
            // the other 2 count as unmapped. ToDictionary throws if the same driver appears twice.
            mapping.routingChannelsByDriver = selectedChannels.Zip(audioChannelDriversProvider.RoutingMappedChannels, (routingChannel, channelDriver) => new WindowSerializerConditionSet<TRoutingChannel, DanteDeviceIO>(routingChannel, channelDriver))
                                  .ToDictionary(pair => pair.channelDriver, pair => pair.routingChannel);

            List<DanteDeviceIO> changedDrivers = new List<DanteDeviceIO>();

            // Every driver missing from the mapping loses its channel and connection and stops
            // label tracking, even if it had no channel before, so it is always reported as
            // changed.
            foreach (DanteDeviceIO unmappedDriver in audioChannelDriversProvider.AllChannels.Where(mapping.IsUnmapped))
            {
                unmappedDriver.RoutingChannel           = null;
                unmappedDriver.NetComponents.First().IsConnected = false;
                (unmappedDriver as INamed)?.UnregisterForLabelChanges();
                changedDrivers.Add(unmappedDriver);
            }

            // Reference comparison skips drivers already holding the same channel object, so
            // unchanged drivers are neither touched nor reported.
            foreach (KeyValuePair <DanteDeviceIO, TRoutingChannel> entry in mapping.routingChannelsByDriver.Where(predicate: pair => !ReferenceEquals(pair.Key.RoutingChannel, pair.Value)))
            {
                var mappedDriver = entry.Key;

                mappedDriver.RoutingChannel           = entry.Value;
                mappedDriver.NetComponents.First().IsConnected = true;
                (mappedDriver as INamed)?.RegisterForLabelChanges();
                changedDrivers.Add(mappedDriver);
            }

            // Names and labels are refreshed on all named drivers, not only the changed ones.
            foreach (INamed named in audioChannelDriversProvider.AllChannels.OfType <INamed>()) {
                named.RefreshName();
                named.RefreshLabel();
            }

            // Changed drivers are reduced to one Io per NetID. An Io is marked connected when all
            // its sub-domains are connected and disconnected when none are. With a mix, its state
            // is left as it was.
            foreach (Io io in changedDrivers.Select(selector: driver => driver.NetIO).GroupBy(keySelector: netIo => netIo.NetID).Select(selector: group => group.First()))
            {
                if (io.SubDomains.All(predicate: domain => domain.IsConnected))
                    io.IsConnected = true;
                else if (io.SubDomains.All (predicate:
                                           domain => !domain.IsConnected))
                {
                    io.IsConnected = false;
                }
            }

            return changedDrivers;
        }

        /// <summary>
        /// Returns exactly the drivers that had a routing channel before the call, each now with
        /// none. Connection flags and label registration are not changed here.
        /// </summary>
        public static List <DanteDeviceIO> PublishAssistant ( this IProvidesAudioChannelDrivers audioChannelDriversProvider)
        {
            PriroraAssert.Assert (audioChannelDriversProvider != null, message: "audioChannelDriversProvider != null");

            List <DanteDeviceIO> routedDrivers = audioChannelDriversProvider.AllChannels.Where(predicate: driver => driver.RoutingChannel != null).ToList();

            foreach (DanteDeviceIO driver in routedDrivers)
            {
                driver.RoutingChannel = null;
            }

            return routedDrivers;
        }

        class ChannelMapping <TRoutingChannel> where TRoutingChannel: Channel
        {
            public Dictionary <DanteDeviceIO, TRoutingChannel> routingChannelsByDriver;

            /// <summary>
            /// A driver counts as unmapped when HideEmulator's positional pairing gave it no
            /// routing channel.
            /// </summary>
            public bool IsUnmapped ( DanteDeviceIO driver) => !routingChannelsByDriver.ContainsKey (key: driver);
        }
    }
}
