/*
 * Renders a console table of routing devices, with one row per device and one column per status
 * value, such as name, state, channel counts, endpoints, sample rate and error details. The
 * columns are built once into a static tabulator. PrintDevices passes the device sequence and the
 * verbose flag to it and writes the returned text to the console. Two helpers turn nested status
 * that may be missing into a cell value, returning null when the data isn't there.
 */
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class CommandProvider
    {
        /// <summary>
        /// The order of the column definitions is the column order of the table. An unknown
        /// IsOnline value shows as not online. Loopback shows "n/s" when it is unsupported, so no
        /// check mark appears for it. The capabilities time stays blank until capabilities have
        /// been queried.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>
        (
            new ColumnDefinition<RoutingDevice>("name", p => p.Names),
            new ColumnDefinition<RoutingDevice>("state", p => p.State),
            new ColumnDefinition<RoutingDevice>("online", p => (p.IsOnline ?? false).ToCheckMarkString()),
            new ColumnDefinition<RoutingDevice>("TX", p => p.TxChannelCount),
            new ColumnDefinition<RoutingDevice>("RX", p => p.RxChannelCount),
            ColumnDefinition<RoutingDevice>.Build<PerNetworkResources<DeviceConnection>>("primary endpoint", p => p.NetworkInterfacesHandler.Connections, r => GetRemoteEndpoint(r, 0)),
            ColumnDefinition<RoutingDevice>.Build<PerNetworkResources<DeviceConnection>>("secondary endpoint", p => p.NetworkInterfacesHandler.Connections, r => GetRemoteEndpoint(r, NetworkId.Network1)), 
            ColumnDefinition<RoutingDevice>.Build("srate", p => p.SampleRateHandler, h => GetCurrentRate(h)),
            new ColumnDefinition<RoutingDevice>("ready", p => p.RoutingReadyHandler.LatestStatus.ToCheckMarkString()),
            new ColumnDefinition<RoutingDevice>("chans valid", p => p.HasValidChannels.ToCheckMarkString()),
            new ColumnDefinition<RoutingDevice>("loopback", p => p.SupportsLoopback ? p.LoopbackIsEnabled.ToCheckMarkString() : "n/s"),
            new ColumnDefinition<RoutingDevice>("unlicensed", p => p.Unlicensed.ToCheckMarkString()),
            new ColumnDefinition<RoutingDevice>("prot. ver", p => p.ProtocolVersion),
            new ColumnDefinition<RoutingDevice>("opens", p => p.OpenAttemptsCount),
            new ColumnDefinition<RoutingDevice>("caps. est.", p => p.CapabilitiesQueried ? p.CapabilitiesEstablishedTime.ToString() : string.Empty),
            new ColumnDefinition<RoutingDevice>("error", p => p.ErrorCausingErrorState),
            new ColumnDefinition<RoutingDevice>("error action", p => p.LastActionInErrorState)
        );

        /// <summary>
        /// Returns null when the handler has no status yet. The cast to object lets the rate and
        /// null share one conditional expression type.
        /// </summary>
        private static object GetCurrentRate(DeviceSampleRateHandler handler)
        {
            var rate = handler.LatestStatus;
            return rate == null ? null : (object)rate.CurrentRate;
        }

        /// <summary>
        /// Checks that the network has a resource before indexing, so a device without that
        /// interface yields null and never reaches the indexer. A connection that is present but
        /// null also yields null.
        /// </summary>
        private static object GetRemoteEndpoint(PerNetworkResources<DeviceConnection> connections, NetworkId network)
        {
            if (!connections.HasResourceForNetwork(network))
                return null;

            DeviceConnection dc = connections[network];
            return dc == null ? null : (object)dc.RemoteEndpoint;
        }

        public static void PrintDevices(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            Console.WriteLine(tabulator.Tabulate(devices, verbose));
        }
    }
}
