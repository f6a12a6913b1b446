/*
 * Prints a console summary table of routing devices. It shows names, state, online flag and
 * channel counts, then network endpoints, sample rate, readiness, licensing, protocol version,
 * open attempts, capability time and the last error details. The Tabulator is built once as a
 * static field, and LoadCondition hands it the devices and the flag on each call. Two helpers turn
 * handler data into cell values and return null when that data is absent.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal static class PartitionSerializer
	{
		/// <summary>
		/// The endpoint columns pass the whole per-network collection, and GetRemoteEndpoint picks
		/// Primary or Secondary from it. 'srate' passes the handler rather than its status, so a
		/// missing status is handled in GetCurrentRate. Loopback shows 'n/s' when unsupported, and
		/// 'caps. est.' stays empty until capabilities have been queried.
		/// </summary>
		private static readonly Tabulator<RoutingDevice> DeviceTable = new Tabulator<RoutingDevice>(new ColumnDefinition<RoutingDevice>[] { new ColumnDefinition<RoutingDevice>("name", new ColumnDefinition<RoutingDevice>.SelectValue(device => device.Names)), new ColumnDefinition<RoutingDevice>("state", new ColumnDefinition<RoutingDevice>.SelectValue(device => device.State)), new ColumnDefinition<RoutingDevice>("online", new ColumnDefinition<RoutingDevice>.SelectValue(device => (device.IsOnline ?? false).ToCheckMarkString())), new ColumnDefinition<RoutingDevice>("TX", new ColumnDefinition<RoutingDevice>.SelectValue(device => device.TxChannelCount)), new ColumnDefinition<RoutingDevice>("RX", new ColumnDefinition<RoutingDevice>.SelectValue(device => device.RxChannelCount)) }, new ColumnDefinition<RoutingDevice>[] { ColumnDefinition<RoutingDevice>.Build("primary endpoint", (RoutingDevice device) => device.NetworkInterfacesHandler.Connections, connections => PartitionSerializer.GetRemoteEndpoint(connections, NetworkId.Primary), null), ColumnDefinition<RoutingDevice>.Build("secondary endpoint", (RoutingDevice device) => device.NetworkInterfacesHandler.Connections, connections => PartitionSerializer.GetRemoteEndpoint(connections, NetworkId.Secondary), null), ColumnDefinition<RoutingDevice>.Build("srate", (RoutingDevice device) => device.SampleRateHandler, PartitionSerializer.GetCurrentRate, null), new ColumnDefinition<RoutingDevice>("ready", new ColumnDefinition<RoutingDevice>.SelectValue(device => device.RoutingReadyHandler.LatestStatus.ToCheckMarkString())), new ColumnDefinition<RoutingDevice>("chans valid", new ColumnDefinition<RoutingDevice>.SelectValue(device => device.HasValidChannels.ToCheckMarkString())), new ColumnDefinition<RoutingDevice>("loopback", new ColumnDefinition<RoutingDevice>.SelectValue(device => device.SupportsLoopback ? device.LoopbackIsEnabled.ToCheckMarkString() : "n/s")), new ColumnDefinition<RoutingDevice>("unlicensed", new ColumnDefinition<RoutingDevice>.SelectValue(device => device.Unlicensed.ToCheckMarkString())), new ColumnDefinition<RoutingDevice>("prot. ver", new ColumnDefinition<RoutingDevice>.SelectValue(device => device.ProtocolVersion)), new ColumnDefinition<RoutingDevice>("opens", new ColumnDefinition<RoutingDevice>.SelectValue(device => device.OpenAttemptsCount)), new ColumnDefinition<RoutingDevice>("caps. est.", new ColumnDefinition<RoutingDevice>.SelectValue(device => device.CapabilitiesQueried ? device.CapabilitiesEstablishedTime.ToString() : string.Empty)), new ColumnDefinition<RoutingDevice>("error", new ColumnDefinition<RoutingDevice>.SelectValue(device => device.ErrorCausingErrorState)), new ColumnDefinition<RoutingDevice>("error action", new ColumnDefinition<RoutingDevice>.SelectValue(device => device.LastActionInErrorState)) });

		private static object GetCurrentRate(DeviceSampleRateHandler handler)
		{
			// This yields null while the handler has no latest status, instead of throwing on the
			// dereference.
			return handler.LatestStatus?.CurrentRate;
		}

		private static object GetRemoteEndpoint(PerNetworkResources<DeviceConnection> connections, NetworkId network)
		{
			// This check runs first so the indexer is used only for a network the collection holds
			// a resource for. For example, asking for Secondary when only Primary is present
			// returns null here.
			if (!connections.HasResourceForNetwork(network))
			{
				return null;
			}
			// A network that is present but whose connection is null also yields null. Both absent
			// cases therefore produce the same cell value.
			return connections[network]?.RemoteEndpoint;
		}

		public static void LoadCondition(IEnumerable<RoutingDevice> devices, bool tabulateFlag)
		{
			Console.WriteLine(PartitionSerializer.DeviceTable.Tabulate(devices, tabulateFlag));
		}
	}
}
