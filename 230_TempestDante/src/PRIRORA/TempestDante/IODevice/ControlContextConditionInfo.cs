using System.Collections.Generic;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.NetOps;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.IODevice
{
    internal static class ControlContextConditionInfo
    {
        /// <summary>
        /// Maps the selected routing channels onto the driver's routing mapped channels.
        /// </summary>
        /// <returns>The list of changed (connected/disconnected) driver I/O channels.</returns>
        public static List<DanteDeviceIO> ProcessPlugin<TRoutingChannel>(
            this IProvidesAudioChannelDrivers driver,
            DeviceChannels<TRoutingChannel> channels,
            RangeSpecifier map)
            where TRoutingChannel : Channel
        {
            // Channels are paired with driver channels by position through Zip, so the pairing is
            // as long as the shorter sequence. For example, 8 selected routing channels against 4
            // mapped driver channels map only the first 4, and the rest are ignored.
            TRoutingChannel[] routingChannels =
                    map.SelectRange(channels.AllChannels).ToArray();

            // ToDictionary throws if RoutingMappedChannels yields the same driver channel twice.
            var channelDriverMap =
                routingChannels
                .Zip(
                    driver.RoutingMappedChannels,
                    (deviceChannel, driverChannel) => new { routingChannel = deviceChannel, channelDriver = driverChannel })
                .ToDictionary(dm => dm.channelDriver, dm => dm.routingChannel);

            /*
             * Driver channels that uses to have mapped routing channels,
             * but no longer do need to be disconnected from the network.
             */
            List<DanteDeviceIO> changedChannels = new List<DanteDeviceIO>();
            // Any driver channel left out of the new mapping is cleared and marked disconnected,
            // even if it had no routing channel before, so it still shows up in the changed list.
            foreach (DanteDeviceIO driverDeviceIO in
                driver.AllChannels.Where(channelDriver => !channelDriverMap.ContainsKey(channelDriver)))
            {
                driverDeviceIO.RoutingChannel = null;
                // Only the first net component carries the connection state. First throws if a
                // channel has none.
                driverDeviceIO.NetComponents.First().IsConnected = false;
                changedChannels.Add(driverDeviceIO);
            }

            // only newly mapped/changed driver I/O channels will come up here
            foreach (KeyValuePair<DanteDeviceIO, TRoutingChannel> driverChannelPair in
                channelDriverMap.Where(driverId => driverId.Key.RoutingChannel != driverId.Value))
            {
                DanteDeviceIO driverIO =
                    driverChannelPair.Key;

                driverIO.RoutingChannel =
                    driverChannelPair.Value;

                // Channels whose routing channel is already the same are skipped above, so an
                // unchanged mapping reports nothing here.
                driverIO.NetComponents.First().IsConnected = true;

                changedChannels.Add(driverIO);
            }

            return changedChannels;
        }

        /// <summary>
        /// Removes the routing channel from every driver channel that has one.
        /// </summary>
        /// <returns>The list of changed (connected/disconnected) driver I/O channels.</returns>
        public static List<DanteDeviceIO> DisconnectNetwork(
            this IProvidesAudioChannelDrivers driver)
        {
            // ToList takes a snapshot so the filter is not re-run after RoutingChannel is cleared
            // in the loop below. Unlike ProcessPlugin, IsConnected is left untouched.
            List<DanteDeviceIO> deviceIOs =
                driver.AllChannels.Where(
                    channel => channel.RoutingChannel != null)
                .ToList();

            foreach (DanteDeviceIO driverIO in deviceIOs)
            {
                driverIO.RoutingChannel = null;
            }

            return deviceIOs;
        }
    }
}
