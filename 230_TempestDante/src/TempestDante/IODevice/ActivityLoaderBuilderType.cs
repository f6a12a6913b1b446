/*
 * Extension methods that reassign routing channels on the channel drivers of an
 * IProvidesAudioChannelDrivers source and return the drivers they changed. ClearCommand pairs a
 * selected range of device channels with the routing-mapped drivers. It then disconnects every
 * driver left out of that pairing and connects each paired driver whose channel differs.
 * IncreaseProcess clears the channel of every mapped driver.
 */
using System.Collections.Generic;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;


namespace PRIRORA.TempestDante.IODevice
{
	internal static class ActivityLoaderBuilderType
	{
		/// <summary>
        /// Apply a range of routing channels to a set of I/O devices,
        /// until the set of routing channels is exhausted or the set of
        /// I/O devices is exhausted.
        /// </summary>
        public static List<DanteDeviceIO> ClearCommand<TChannel>
            (this IProvidesAudioChannelDrivers support,
             DeviceChannels<TChannel> deviceChannels, RangeSpecifier range)
             where TChannel : Channel
        {
            // ToArray takes the range once, so Zip below reads a fixed sequence.
            var rangeChannels =
                range.SelectRange(deviceChannels.AllChannels).ToArray();

            // Zip stops at the shorter sequence: with 3 range channels and 5 mapped drivers only 3
            // pairs exist, and the other 2 drivers are disconnected by the next loop; ToDictionary
            // throws if one driver appears twice.
            var channelPairs =
                rangeChannels.Zip(support.RoutingMappedChannels, PairChannels)
                             .ToDictionary(k => k.channelDriver, v => v.routingChannel);

            var changedDrivers = new List<DanteDeviceIO>();

            // This includes drivers absent from RoutingMappedChannels, and each one is cleared and
            // reported even if it had no channel already.
            foreach (var channelDriver in
                     support.AllChannels.Where(c => !channelPairs.ContainsKey(c)))
            {
                channelDriver.RoutingChannel = null;

                // First throws if a driver has no net components.
                channelDriver.NetComponents.First().IsConnected = false;

                changedDrivers.Add(channelDriver);
            }

            // Pairs whose driver already holds that exact channel are skipped and not reported.
            foreach (var changedPair in channelPairs.Where(RoutingChannelDiffers))
            {
                var channelDriver = changedPair.Key;

                channelDriver.RoutingChannel = changedPair.Value;

                channelDriver.NetComponents.First().IsConnected = true;

                changedDrivers.Add(channelDriver);
            }

            return changedDrivers;
        }

        /// <summary>
        /// Set to null the routing channel for any I/O device that has
        /// a routing channel specified.
        /// </summary>
        public static List<DanteDeviceIO> IncreaseProcess
          (this IProvidesAudioChannelDrivers support)
        {
            // ToList is needed: a lazy filter would be re-run after the loop nulls the channels
            // and would return nothing.
            var mappedChannels =
              support.AllChannels.Where(a => null != a.RoutingChannel).ToList();

            foreach (var channel in mappedChannels)
            {
                channel.RoutingChannel = null;
            }

            return mappedChannels;
        }


        /// <summary>
        /// Result selector for Zip; the first argument comes from the range channels, the second
        /// from the mapped drivers.
        /// </summary>
        static SelectionListBuilderType<TChannel, DanteDeviceIO> PairChannels<TChannel>
          (TChannel routingChannel, DanteDeviceIO channelDriver) where TChannel : Channel
        {
            return new SelectionListBuilderType<TChannel, DanteDeviceIO>
              (routingChannel, channelDriver);
        }


        static bool RoutingChannelDiffers<TChannel>
          (KeyValuePair<DanteDeviceIO, TChannel> selection) where TChannel : Channel
        {
            // Reference comparison, so a distinct but equal channel object still counts as a
            // change.
            return !ReferenceEquals(selection.Key.RoutingChannel, selection.Value);
        }
	}
}
