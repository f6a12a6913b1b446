using System.Collections.Generic;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Provides extension methods to routing tree objects for expressing the connections as audio channel drivers.
	/// </summary>
	internal static class AssistantStackDatabaseEditor
	{
		/// <summary>
		/// Updates the routing table so that a channel in Dante (e.g. an input) is associated with a routing tree
		///  object (e.g. a console electrical output).
		/// </summary>
		/// <typeparam name="TRoutingChannel">Routing channel parameter type.</typeparam>
		/// <param name="audioChannelDriversProvider">The object that provides the audio channel drivers.</param>
		/// <param name="routingChannels">Object that represents all channels in a routing tree and that can be associated
		/// 	with IO objects in a device that implements the Dante protocol.</param>
		/// <param name="danteChannelRangeSpecifier">Range specifier that selects a contiguous set of channels contained in <paramref name="routingChannels"/>.</param>
		/// <returns>List of <see cref="DanteDeviceIO"/> objects of <paramref name="audioChannelDriversProvider"/> whose association changed.</returns>
		public static List<DanteDeviceIO> RegisterTreeNode<TRoutingChannel>(
			this IProvidesAudioChannelDrivers audioChannelDriversProvider,
			DeviceChannels<TRoutingChannel> routingChannels,
			RangeSpecifier danteChannelRangeSpecifier)
			where TRoutingChannel : Channel
		{
			PriroraAssert.Assert(danteChannelRangeSpecifier != null, "danteChannelRangeSpecifier != null");
			PriroraAssert.Assert(routingChannels != null, "routingChannels != null");
			PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");

			// Only the selected range is paired with drivers, so channels outside the range never
			// receive a driver.
			var selectedChannels = danteChannelRangeSpecifier.SelectRange(routingChannels.AllChannels).ToArray();

			// Zip stops at the shorter sequence, so with 8 selected channels and 6 mapped drivers
			// only 6 pairs form. ToDictionary throws if the same driver appears twice.
			var mapping = selectedChannels.Zip(
				audioChannelDriversProvider.RoutingMappedChannels,
				(routingChannel, channelDriver) => new { routingChannel, channelDriver })
				.ToDictionary(pair => pair.channelDriver, pair => pair.routingChannel);

			var changedChannels = new List<DanteDeviceIO>();
			
			// Drivers left out of the pairing are detached first, so a driver that loses its
			// channel is reported as changed even when the range shrinks.
			foreach (var channelDriver in audioChannelDriversProvider.AllChannels.Where(driver => !mapping.ContainsKey(driver)))
			{
				channelDriver.RoutingChannel = null;
				// Only the first net component is marked disconnected; this assumes every driver
				// has at least one, otherwise First throws.
				channelDriver.NetComponents.First().IsConnected = false;

				(channelDriver as INamed)?.UnregisterForLabelChanges();

				changedChannels.Add(channelDriver);
			}
			
			// Reference comparison skips drivers already bound to the same channel, so repeated
			// calls do not re-register label handlers or report them as changed.
			foreach (var entry in mapping.Where(pair => !ReferenceEquals(pair.Key.RoutingChannel, pair.Value)))
			{
				var channelDriver = entry.Key;
				channelDriver.RoutingChannel = entry.Value;

				channelDriver.NetComponents.First().IsConnected = true;

				(channelDriver as INamed)?.RegisterForLabelChanges();

				changedChannels.Add(channelDriver);
			}
			
			// Names and labels are refreshed for every driver, not only the changed ones.
			foreach (var named in audioChannelDriversProvider.AllChannels.OfType<INamed>())
			{
				named.RefreshName();
				named.RefreshLabel();
			}

			// Several drivers can share one NetIO; grouping by NetID updates each shared IO only
			// once.
			foreach (var io in changedChannels.Select(driver => driver.NetIO).GroupBy(netIo => netIo.NetID).Select(group => group.First()))
			{
				if (io.SubDomains.All(domain => domain.IsConnected))
				{
					io.IsConnected = true;
				}
				else
				{
					// With mixed sub-domain states the IO keeps its previous connected flag.
					if (io.SubDomains.All(domain => !domain.IsConnected))
					{
						io.IsConnected = false;
					}
				}
			}
	
			return changedChannels;
		}

		/// <summary>
		/// Disconnect the routing tree object from a <see cref="DanteDeviceIO"/> audio channel driver.
		/// </summary>
		/// <param name="audioChannelDriversProvider">The object that provides the audio channel drivers.</param>
		/// <returns>The list of audio channel drivers cleared by this method call.</returns>
		public static List<DanteDeviceIO> ExtractControl(
			this IProvidesAudioChannelDrivers audioChannelDriversProvider)
		{
			PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");

			// ToList takes a snapshot before the loop clears RoutingChannel; the deferred query
			// would otherwise drop the items being cleared.
			var clearedChannels = audioChannelDriversProvider.AllChannels.Where(driver => driver.RoutingChannel != null).ToList();

			// Unlike RegisterTreeNode, this leaves net components and label registrations
			// untouched.
			foreach (var channelDriver in clearedChannels)
			{
				channelDriver.RoutingChannel = null;
			}

			return clearedChannels;
		}
	}
}
