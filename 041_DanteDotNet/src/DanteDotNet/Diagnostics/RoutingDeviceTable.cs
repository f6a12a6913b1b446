/*
 * Prints a diagnostic table of routing devices to the console. One static Tabulator holds the
 * column definitions, and each column maps a RoutingDevice to a displayed value. The columns are
 * split into two arrays, and Print passes the verbose flag to Tabulate alongside the devices. The
 * two remote endpoint columns share GetRemoteEndpoint, which reduces a per-network connection set
 * to one endpoint or null.
 */
using System;
using System.Collections.Generic;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics {
    internal static class RoutingDeviceTable {
        /// <summary>
        /// The column lambdas keep no state of their own, so this single instance serves every
        /// Print call.
        /// </summary>
        private static readonly Tabulator<RoutingDevice>
            tabulator = new Tabulator<RoutingDevice>(
                new ColumnDefinition<RoutingDevice>[] {
                    new ColumnDefinition<RoutingDevice>(
                        "name", (device) => { return device.Names; }),
                    new ColumnDefinition<RoutingDevice>(
                        "state", (device) => { return device.State; }),
                    new ColumnDefinition<RoutingDevice>(
                        "online", (device) => { return device.IsOnline.GetValueOrDefault(false).ToCheckMarkString(); }),
                    new ColumnDefinition<RoutingDevice>(
                        "TX", (device) => { return device.TxChannelCount; }),
                    new ColumnDefinition<RoutingDevice>(
                        "RX", (device) => { return device.RxChannelCount; })
                },
                new ColumnDefinition<RoutingDevice>[] {
                    ColumnDefinition<RoutingDevice>.Build(
                        "primary endpoint",
                        (device) => { return device.NetworkInterfacesHandler.Connections; },
                        (info) => { return GetRemoteEndpoint(info, NetworkId.Primary); }),
                    ColumnDefinition<RoutingDevice>.Build(
                        "secondary endpoint",
                        (device) => { return device.NetworkInterfacesHandler.Connections; },
                        (info) => { return GetRemoteEndpoint(info, NetworkId.Secondary); }),
                    ColumnDefinition<RoutingDevice>.Build(
                        "srate",
                        (device) => { return device.SampleRateHandler; },
                        (handler) => {
                            // Unlike the other columns, this projection checks LatestStatus for
                            // null itself instead of dereferencing it, and yields null for the
                            // cell.
                            var status = handler.LatestStatus;
                            // The cast to object gives both branches of the conditional a common
                            // type, so null and the rate can both be returned.
                            return status == null ? (object)null : status.CurrentRate;
                        }),
                    new ColumnDefinition<RoutingDevice>(
                        "ready", (device) => { return device.RoutingReadyHandler.LatestStatus.ToCheckMarkString(); }),
                    new ColumnDefinition<RoutingDevice>(
                        "chans valid", (device) => { return device.HasValidChannels.ToCheckMarkString(); }),
                    new ColumnDefinition<RoutingDevice>(
                        "loopback", (device) =>
                            {
                                // Unsupported loopback shows "n/s", so an unchecked mark always
                                // means loopback is supported but disabled.
                                if (!device.SupportsLoopback) {
                                    return "n/s";
                                }
                                return device.LoopbackIsEnabled.ToCheckMarkString();
                            }),
                    new ColumnDefinition<RoutingDevice>(
                        "unlicensed", (device) => { return device.Unlicensed.ToCheckMarkString(); }),
                    new ColumnDefinition<RoutingDevice>(
                        "prot. ver", (device) => { return device.ProtocolVersion; }),
                    new ColumnDefinition<RoutingDevice>(
                        "opens", (device) => { return device.OpenAttemptsCount; }),
                    new ColumnDefinition<RoutingDevice>(
                        "caps. est.", (device) => {
                            // Until capabilities have been queried the cell stays blank, rather
                            // than showing whatever CapabilitiesEstablishedTime holds before then.
                            if (!device.CapabilitiesQueried) {
                                return string.Empty;
                            }
                            return device.CapabilitiesEstablishedTime.ToString();
                        }),
                    new ColumnDefinition<RoutingDevice>(
                        "error", (device) => {
                            // The error and the action taken in the error state are passed through
                            // as objects, and Tabulate turns them into text.
                            return device.ErrorCausingErrorState;
                        }),
                    new ColumnDefinition<RoutingDevice>(
                        "error action", (device) => {
                            return device.LastActionInErrorState;
                        })
                });

        /// <summary>
        /// The primary and secondary endpoint columns both call this. They pass the same
        /// Connections set and differ only in the network they ask for.
        /// </summary>
        private static object GetRemoteEndpoint(
            PerNetworkResources<DeviceConnection> connections,
            NetworkId network)
        {
            // Two cases give a null cell: the set has no slot for the network, or it has a slot
            // whose connection is null.
            if (!connections.HasResourceForNetwork(network)) {
                return null;
            }
            var connection = connections[network];
            if (connection == null) {
                return null;
            }
            return connection.RemoteEndpoint;
        }

        /// <summary>
        /// Tabulate builds the whole table text first, and that text is written in one
        /// Console.WriteLine call.
        /// </summary>
        public static void Print(IEnumerable<RoutingDevice> devices, bool verbose) {
            Console.WriteLine(tabulator.Tabulate(devices, verbose));
        }
    }
}
