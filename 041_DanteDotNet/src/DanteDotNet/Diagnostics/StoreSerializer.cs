/*
 * Prints the general device summary table that the Devices command falls back to when no printer
 * switch is given. One static Tabulator lists name, state, online flag and channel counts in its
 * first column group. The second group holds network endpoints, sample rate, readiness, loopback,
 * licensing, protocol, open attempts and error details. The helper methods turn handler state into
 * cell values and return null when the data is not there. DeployControl hands the devices and the
 * verbose flag to the tabulator and writes the text to the console.
 */
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal static class StoreSerializer
	{
		// Private static fields.

		private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(

			new ColumnDefinition<RoutingDevice>[]
			{
				new ColumnDefinition<RoutingDevice>(
					"name", d => d.Names),
				new ColumnDefinition<RoutingDevice>(
					"state", d => d.State),
				new ColumnDefinition<RoutingDevice>(
					"online", d => (d.IsOnline ?? false).ToCheckMarkString()),
				new ColumnDefinition<RoutingDevice>(
					"TX", d => d.TxChannelCount),
				new ColumnDefinition<RoutingDevice>(
					"RX", d => d.RxChannelCount),
			}, new ColumnDefinition<RoutingDevice>[]
			{
				ColumnDefinition<RoutingDevice>.Build(
					"primary endpoint",
					d => d.NetworkInterfacesHandler.Connections,
					connections => EndpointFromConnectionResources(connections, NetworkId.Primary)),
				ColumnDefinition<RoutingDevice>.Build(
					"secondary endpoint",
					d => d.NetworkInterfacesHandler.Connections,
					connections => EndpointFromConnectionResources(connections, NetworkId.Secondary)),
				ColumnDefinition<RoutingDevice>.Build(
					"srate",
					d => d.SampleRateHandler,
					handler => StoreSerializer.CurrentRate(handler)),
				new ColumnDefinition<RoutingDevice>(
					"ready", d => d.RoutingReadyHandler.RoutingIsReady.ToCheckMarkString()),
				new ColumnDefinition<RoutingDevice>(
					"chans valid", d => d.HasValidChannels.ToCheckMarkString()),
				new ColumnDefinition<RoutingDevice>(
					"loopback",
					d => d.SupportsLoopback ?
						d.LoopbackIsEnabled.ToCheckMarkString() : "n/s"),
				new ColumnDefinition<RoutingDevice>(
					"unlicensed", d => d.Unlicensed.ToCheckMarkString()),
				new ColumnDefinition<RoutingDevice>(
					"prot. ver", d => d.ProtocolVersion),
				new ColumnDefinition<RoutingDevice>(
					"opens", d => d.OpenAttemptsCount),
				new ColumnDefinition<RoutingDevice>(
					"caps. est.",
					d => d.CapabilitiesQueried ?
						d.CapabilitiesEstablishedTime.ToString() : string.Empty),
				new ColumnDefinition<RoutingDevice>(
					"error", d => d.ErrorCausingErrorState),
				new ColumnDefinition<RoutingDevice>(
					"error action", d => d.LastActionInErrorState),
			}
		);

		// Private methods.

		private static object CurrentRate(DeviceSampleRateHandler handler)
		{
			// LatestStatus is null until a status exists; the cell is then null instead of reading
			// CurrentRate, and the cast boxes the rate so both branches have the object type.
			var status = handler.LatestStatus;
			return status == null ? null : (object) status.CurrentRate;
		}

		/// <summary>
		/// Gives the remote endpoint of the connection on one network, primary or secondary. A
		/// device without that network, or with no connection on it, gives a null cell.
		/// </summary>
		private static object EndpointFromConnectionResources(
			PerNetworkResources<DeviceConnection> connections,
			NetworkId network)
		{
			// Checked first so the indexer below is used only for a network the device has a
			// resource for.
			if (!connections.HasResourceForNetwork(network))
			{
				return null;
			}
			var connection = connections[network];
			// The resource slot can exist yet hold no connection, which also yields null.
			return connection == null ? null : connection.RemoteEndpoint;
		}

		public static void DeployControl(IEnumerable<RoutingDevice> devices, bool verbose)
		{
			System.Console.WriteLine(StoreSerializer.tabulator.Tabulate(devices, verbose));
		}
	}
}
