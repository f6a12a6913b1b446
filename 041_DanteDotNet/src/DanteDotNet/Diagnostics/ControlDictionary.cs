/*
 * Prints the general table of routing devices that the Devices command shows when no specific
 * report switch is given. A single static Tabulator holds the column definitions, split into a
 * short set and a longer set. GenerateAssembly hands it the devices and the verbose flag and
 * writes the result in one call. Several columns read a handler's LatestStatus or a per-network
 * connection set, and each of these yields null instead of a value when nothing is available yet.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using static System.Console;
namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class ControlDictionary
    {
        /// <summary>
        /// Built once for the type and shared by every call; each column pairs a header with a
        /// selector that runs per device. The Build columns take two lambdas, the first picking an
        /// object off the device and the second deriving the cell value from it. Loopback and RTP
        /// show "n/s" when the device lacks support, and the capabilities time stays blank until
        /// capabilities have been queried.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> devicesTable =
            new Tabulator<RoutingDevice>(
                new ColumnDefinition<RoutingDevice>[]
                {
                    new ColumnDefinition<RoutingDevice>("name",
                        device => device.Names),
                    new ColumnDefinition<RoutingDevice>("online",
                        device => device.IsOnline.ToYNString()),
                    new ColumnDefinition<RoutingDevice>("state",
                        device => device.State),
                    new ColumnDefinition<RoutingDevice>("TX",
                        device => device.TxChannelCount),
                    new ColumnDefinition<RoutingDevice>("RX",
                        device => device.RxChannelCount)
                },
                new ColumnDefinition<RoutingDevice>[]
                {
                    new ColumnDefinition<RoutingDevice>("DAPI resource ID",
                        device => device.DapiResourceId),
                    ColumnDefinition<RoutingDevice>.Build("pri endpoint",
                        device => device.NetworkInterfacesHandler.Connections,
                        connections => GetRemoteEndpoint(connections, NetworkId.Primary)),
                    ColumnDefinition<RoutingDevice>.Build("sec endpoint",
                        device => device.NetworkInterfacesHandler.Connections,
                        connections => GetRemoteEndpoint(connections, NetworkId.Secondary)),
                    ColumnDefinition<RoutingDevice>.Build("sample rate",
                        device => device.SampleRateHandler,
                        handler =>
                        {
                            var status = handler.LatestStatus;
                            // Null-conditional, so a device with no sample rate status yet gives a
                            // null cell instead of a null dereference; the two clocking columns
                            // below follow the same pattern.
                            return status?.CurrentRate;
                        }),
                    new ColumnDefinition<RoutingDevice>("ready",
                        device => device.RoutingReadyHandler.RoutingIsReady.ToYNString()),
                    new ColumnDefinition<RoutingDevice>("chans valid",
                        device => device.HasValidChannels.ToYNString()),
                    new ColumnDefinition<RoutingDevice>("loopback",
                        device => device.SupportsLoopback ?
                        device.LoopbackIsEnabled.ToYNString() : "n/s"),
                    new ColumnDefinition<RoutingDevice>("RTP",
                        device => device.SupportsRtp ? device.RtpIsEnabled.ToYNString() : "n/s"),
                    new ColumnDefinition<RoutingDevice>("unlicensed",
                        device => device.Unlicensed.ToYNString()),
                    new ColumnDefinition<RoutingDevice>("proto. ver",
                        device => device.ProtocolVersion),
                    new ColumnDefinition<RoutingDevice>("opens",
                        device => device.OpenAttemptsCount),
                    new ColumnDefinition<RoutingDevice>("caps. est.",
                        device => device.CapabilitiesQueried ?
                        device.CapabilitiesEstablishedTime.ToString(System.Globalization.CultureInfo.CurrentCulture) : string.Empty),
                    new ColumnDefinition<RoutingDevice>("error",
                        device => device.ErrorCausingErrorStateAsString),
                    new ColumnDefinition<RoutingDevice>("error action",
                        device => device.ActionDuringErrorAsString),
                    ColumnDefinition<RoutingDevice>.Build("pref. master",
                        device => device.ClockingStatusHandler,
                        handler =>
                        {
                            var status = handler.LatestStatus;
                            return status?.PreferredMaster;
                        }),
                    ColumnDefinition<RoutingDevice>.Build("sync to ext.",
                        device => device.ClockingStatusHandler,
                        handler =>
                        {
                            var status = handler.LatestStatus;
                            return status?.ClockSource;
                        })
                }
            );

        /// <summary>
        /// Gives the remote endpoint of the device's connection on one network, or null when there
        /// is none, so the primary and secondary columns share one helper.
        /// </summary>
        private static object GetRemoteEndpoint(PerNetworkResources<DeviceConnection> connections,
            NetworkId networkId)
        {
            // Checked before indexing, so a device connected only on the primary network, for
            // example, gives null in the secondary column.
            if (!connections.HasResourceForNetwork(networkId))
            {
                return null;
            }
            DeviceConnection remotingConnection = connections[networkId];
            // The stored connection may itself be null, hence the null-conditional.
            return remotingConnection?.RemoteEndpoint;
        }

        public static void GenerateAssembly(IEnumerable<RoutingDevice> devices,
            bool verbose)
        {
            // The verbose flag goes to Tabulate together with the two column sets, and the whole
            // table is written with a single WriteLine.
            Console.WriteLine(devicesTable.Tabulate(devices, verbose));
        }
    }
}
