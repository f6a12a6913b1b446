/*
 * Extension methods that rewire audio channel drivers to routing channels. TogglePlugin pairs the
 * routing channels picked by a range with the provider's routing-mapped drivers in order. It
 * disconnects every driver outside those pairs, connects each paired driver whose routing channel
 * changed, and refreshes the names and labels of all drivers. It then sets each affected net IO's
 * connected flag from its subdomains and returns the drivers it changed. SaveStream clears the
 * routing channel of every routed driver and returns those drivers.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    static class ComponentFactorySymbolSite
    {
        public static List<DanteDeviceIO> TogglePlugin<TRoutingChannel>(
            this IProvidesAudioChannelDrivers audioChannelDriversProvider,
            DeviceChannels<TRoutingChannel> routingChannels,
            RangeSpecifier danteChannelRangeSpecifier)
            where TRoutingChannel : SolteRen.Routing.Channel
        {
            PriroraAssert.Assert(danteChannelRangeSpecifier != null, "danteChannelRangeSpecifier != null");
            PriroraAssert.Assert(routingChannels != null, "routingChannels != null");
            PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");

            // Zip stops at the shorter sequence: with 8 channels in range and 6 mapped drivers,
            // only 6 pairs form. ToDictionary throws if the same driver appears twice.
            var channelsInRange = danteChannelRangeSpecifier.SelectRange(routingChannels.AllChannels).ToArray();

            // Create the sequence that paired DanteAudioChannelDriver objects with DanteChannel objects.
            var channelsAndDrivers = from channelAndDriver in channelsInRange.Zip(audioChannelDriversProvider.RoutingMappedChannels,
                    (routingChannel, channelDriver) => new XmlFileListSymbolSite<TRoutingChannel, DanteDeviceIO>(routingChannel, channelDriver))
                select channelAndDriver;

            // Create the dictionary that maps DanteAudioChannelDriver objects to DanteChannel objects.
            var routes = channelsAndDrivers.ToDictionary(pair => pair.channelDriver, pair => pair.routingChannel);

            // The disconnect loop takes drivers not in routes and the connect loop takes drivers
            // in routes, so no driver is added twice.
            var updatedDeviceIOs = new List<DanteDeviceIO>();

            // Use the dictionary to disconnect old routes.
            foreach (var updatedDeviceIo in from updatedDeviceIo in audioChannelDriversProvider.AllChannels
                where !routes.ContainsKey(updatedDeviceIo)
                select updatedDeviceIo)
            {
                // Every driver outside routes is cleared and returned, including one whose routing
                // channel was already null.
                updatedDeviceIo.RoutingChannel = null;
                // Only the first net component's connected flag is changed.
                var netComponent = updatedDeviceIo.NetComponents.FirstOrDefault();
                if (netComponent != null)
                {
                    netComponent.IsConnected = false;
                }

                (updatedDeviceIo as INamed)?.UnregisterForLabelChanges();

                updatedDeviceIOs.Add(updatedDeviceIo);
            }

            // Use the dictionary to keep exist and connect new routes.
            foreach (var updatedDeviceIoAndDeviceChannel in
                routes.Where(route => !ReferenceEquals(route.Key.RoutingChannel, route.Value)))
            {
                // Pairs whose driver already points at the same channel object are skipped, so
                // unchanged routes are neither touched nor returned.
                var updatedDeviceChannel = updatedDeviceIoAndDeviceChannel.Key;
                updatedDeviceChannel.RoutingChannel = updatedDeviceIoAndDeviceChannel.Value;
                var netComponent = updatedDeviceChannel.NetComponents.FirstOrDefault();
                if (netComponent != null)
                {
                    netComponent.IsConnected = true;
                }

                (updatedDeviceChannel as INamed)?.RegisterForLabelChanges();

                updatedDeviceIOs.Add(updatedDeviceChannel);
            }

            // Names and labels are refreshed on all drivers, not only on the changed ones.
            foreach (var named in audioChannelDriversProvider.AllChannels.OfType<INamed>())
            {
                named.RefreshName();
                named.RefreshLabel();
            }

            // Update SolraLor IO state based DanteDevice route state
            foreach (var io in from netIo in updatedDeviceIOs.Select(updatedDeviceIo => updatedDeviceIo.NetIO)
                group netIo by netIo.NetID
                into ioGrouping select ioGrouping.First())
            {
                // Only the first NetIO for each NetID is checked. Mixed subdomain states leave
                // IsConnected as it was, and an IO with no subdomains counts as connected.
                if (io.SubDomains.All(subDomain => subDomain.IsConnected))
                {
                    io.IsConnected = true;
                }
                else if (io.SubDomains.All(subDomain => !subDomain.IsConnected))
                {
                    io.IsConnected = false;
                }
            }
            return updatedDeviceIOs;
        }


        public static List<DanteDeviceIO> SaveStream(this IProvidesAudioChannelDrivers audioChannelDriversProvider)
        {
            PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");

            // ToList fixes the set of routed drivers before the loop nulls their channels. Only
            // RoutingChannel is reset; net components and label registration stay as they are.
            var updatedDeviceIOs = audioChannelDriversProvider.AllChannels
                .Where(updatedDeviceIo => updatedDeviceIo.RoutingChannel != null).ToList();

            foreach (var updatedDeviceIo in updatedDeviceIOs)
            {
                updatedDeviceIo.RoutingChannel = null;
            }
            return updatedDeviceIOs;
        }
    }
}
