using System.Collections.Generic;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
	internal static class ConditionSettingsMemoryResolver
	{
		/// <summary>
		/// Pairs driver channels with the selected remote channels in order; returns every channel
		/// whose routing changed.
		/// </summary>
		public static List<DanteDeviceIO>
			ProcessIcon<TRoutingChannel>(
				this IProvidesAudioChannelDrivers driver, DeviceChannels<TRoutingChannel> actualChannels, RangeSpecifier range)
			where TRoutingChannel: Channel
		{
			//takes range on all audio channels, give us exact IO on driver (so if there are a few TX series there's only the appropriate number)
			//selected arravy of transmit channels
			var remoteChannels = range.SelectRange(actualChannels.AllChannels).ToArray();

			//pairs of dante driver channels with remote channels
			var mappedChannels = driver.RoutingMappedChannels.Zip(remoteChannels,
				(channel, transmittedChannel) => new {channel, transmittedChannel})
				.ToDictionary(
					channelRoutingChannel => channelRoutingChannel.channel,
					channelRoutingChannel => channelRoutingChannel.transmittedChannel);

			//everybody who ain't in the map is now empty out (One to One Cardinality)
			var newlyDisconnectedChannels = new List<DanteDeviceIO>();

			// Unmapped channels lose their routing even if already empty, so they are always in
			// the returned list.
			foreach (var disconnectedChannel in driver.AllChannels.Where(channel => !mappedChannels.ContainsKey(channel)))
			{
				disconnectedChannel.RoutingChannel = null;
				disconnectedChannel.NetComponents.First().IsConnected = false;
				newlyDisconnectedChannels.Add(disconnectedChannel);
			}

			//MISMATCH all that had different from the channels map - Cardinality One to Many 
			//(driver to remote) we can't have composition since we need to fill the binder for the remote
			foreach (var channelAndTransmittedChannel in
				mappedChannels.Where(channelBuilder => channelBuilder.Key.RoutingChannel != channelBuilder.Value))
			{
				var deviceIoField = channelAndTransmittedChannel.Key;
				deviceIoField.RoutingChannel = channelAndTransmittedChannel.Value;
				deviceIoField.NetComponents.First().IsConnected = true;
				newlyDisconnectedChannels.Add(deviceIoField);
			}

			// Each parent IO is updated once, however many of its channels changed.
			foreach (var netIo in
				newlyDisconnectedChannels.Select(channel => channel.NetIO).GroupBy(io => io.NetID)
						.Select(ios => ios.First()))
			{
				//all connected - so is everything inside it
				if (netIo.SubDomains.All(subDomain => subDomain.IsConnected))
				{
					netIo.IsConnected = true;
				}
				else if (netIo.SubDomains.All(subDomain => !subDomain.IsConnected))
				{
					netIo.IsConnected = false;
				}
			}
			return newlyDisconnectedChannels;
		}


		public static List<DanteDeviceIO> JoinDirectory(
			this IProvidesAudioChannelDrivers driver)
		{
			// Only channels that had a routing channel are cleared and returned; connection flags
			// are not changed here.
			var newlyDisconnectedChannels =
				driver.AllChannels.Where(channel => channel.RoutingChannel != null).ToList();
			foreach (var dante_device_io in newlyDisconnectedChannels)
			{
				dante_device_io.RoutingChannel = null;
			}
			return newlyDisconnectedChannels;
		}
	}
}
