/*
 * Prints one console table describing a set of routing devices, one row per device. Each column is
 * a header plus a function that pulls its value from a device. Some columns first select a
 * sub-object: the connections, the sample-rate handler or the latest status. A formatter then
 * produces the cell from it. The helper methods return null when that data is absent rather than
 * failing. The verbose flag is passed through to the shared tabulator along with the devices.
 */
using System;
using System.Collections.Generic;
using SolteRen.Routing;
using SolteRen;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using Utils.Miscellaneous;
using PRIRORA.CmdInterp.OutputFormatting;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal static class AddinStack
	{
		/// <summary>
		/// Built once and shared by every call. It is given two column arrays: a short set of
		/// identity and state columns, and a longer set of diagnostic columns.
		/// </summary>
		private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
			new ColumnDefinition<RoutingDevice>[] {
			new ColumnDefinition<RoutingDevice>("name", device => device.Names),
			new ColumnDefinition<RoutingDevice>("state", device => device.State),
			new ColumnDefinition<RoutingDevice>("online", device => (device.IsOnline == true).ToCheckMarkString()),
			new ColumnDefinition<RoutingDevice>("TX", device => device.TxChannelCount),
			new ColumnDefinition<RoutingDevice>("RX", device => device.RxChannelCount)
			},
			new ColumnDefinition<RoutingDevice>[] {
			ColumnDefinition<RoutingDevice>.Build<PerNetworkResources<DeviceConnection>>("primary endpoint", device => device.NetworkInterfacesHandler.Connections, connections => GetRemoteEndpoint(connections, NetworkId.Primary)),
			ColumnDefinition<RoutingDevice>.Build<PerNetworkResources<DeviceConnection>>("secondary endpoint", device => device.NetworkInterfacesHandler.Connections, connections => GetRemoteEndpoint(connections, NetworkId.Secondary)),
			ColumnDefinition<RoutingDevice>.Build<DeviceSampleRateHandler>("srate", device => device.SampleRateHandler, GetCurrentRate),
			new ColumnDefinition<RoutingDevice>("ready", device => device.RoutingReadyHandler.RoutingIsReady.ToCheckMarkString()),
			new ColumnDefinition<RoutingDevice>("chans valid", device => device.HasValidChannels.ToCheckMarkString()),
			new ColumnDefinition<RoutingDevice>("loopback", device => device.SupportsLoopback ? device.LoopbackIsEnabled.ToCheckMarkString() : "n/s"),
			new ColumnDefinition<RoutingDevice>("unlicensed", device => device.Unlicensed.ToCheckMarkString()),
			new ColumnDefinition<RoutingDevice>("prot. ver", device => device.ProtocolVersion),
			new ColumnDefinition<RoutingDevice>("opens", device => device.OpenAttemptsCount),
			new ColumnDefinition<RoutingDevice>("caps. est.", device => device.CapabilitiesQueried ? device.CapabilitiesEstablishedTime.ToString() : String.Empty),
			new ColumnDefinition<RoutingDevice>("error", device => device.ErrorCausingErrorState),
			new ColumnDefinition<RoutingDevice>("error action", device => device.LastActionInErrorState)
			});

		/// <summary>
		/// LatestStatus can be null before any status has arrived. The object cast boxes
		/// CurrentRate so both branches of the conditional share one type.
		/// </summary>
		private static object GetCurrentRate(DeviceSampleRateHandler handler) { var status = handler.LatestStatus; return status == null ? null : (object)status.CurrentRate; }
		/// <summary>
		/// The network is checked before indexing. The null-conditional also covers a connection
		/// slot that exists but holds null.
		/// </summary>
		private static object GetRemoteEndpoint(PerNetworkResources<DeviceConnection> connections, NetworkId network) { return connections.HasResourceForNetwork(network) ? connections[network]?.RemoteEndpoint : null; }
		
		// Public methods

		public static void AttachDialog(IEnumerable<RoutingDevice> devices, bool verbose)
		{
			Console.WriteLine(tabulator.Tabulate(devices, verbose));
		}
	}
}
