/*
 * Keeps one DeviceConnection per local network interface name and updates each with the remote
 * interface status the device reports. FormatStream applies incoming statuses and raises
 * StatusChanged only if some connection's status differed. If a previously known, non-default IP
 * address changed, it asks the device to reconnect the changed connections, but only while the
 * device is Active or RequestingQuery. Receipt is reported to the base handler on every call, even
 * when nothing changed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.UtilsLib;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Routing
{
    public sealed class DeviceNetworkInterfacesHandler : TimeoutRetryDeviceStatusHandler
    {
        private readonly RoutingDevice device;
        private readonly PerNetworkResources<DeviceConnection> connections;

        public PerNetworkResources<DeviceConnection> Connections => connections;

        internal DeviceNetworkInterfacesHandler(RoutingDevice device, TraceSource traceSource) : base(traceSource)
        {
            // The connections are built once, from the interface names present at construction,
            // and each starts with a null remote status.
            connections = PerNetworkResources<DeviceConnection>.BuildFrom(
                DanteAPI.NetworkInterfaceManager.InterfaceNames.Select(interfaceName => new DeviceConnection(interfaceName, null)));
            this.device = device;
        }

        protected override void RequestStatusUpdate() =>
            device.SendControlMessage(InterfaceControlMessageFactory.BuildMessage(device.Names.Name), nameof(RequestStatusUpdate));

        /// <summary>
        /// Nothing is cleared here, so connections keep their last known remote statuses.
        /// </summary>
        protected override void ResetStatus()
        {
        }

        internal void FormatStream(PerNetworkResources<NetworkInterfaceStatus> statuses)
        {
            if (Connections != null)
            {
                // This snapshot of addresses before the update is compared position by position
                // with the snapshot taken afterwards.
                var network = Connections.Select(pair => pair.Value.RemoteInterfaceStatus?.IpAddress)
                    .ToArray();

                var changedConnections =
                    Connections.UpdateFrom(statuses,
                        (connection, status) =>
                        {
                            var current = connection.RemoteInterfaceStatus;
                            // Returning false leaves the connection out of changedConnections. A
                            // connection whose status is still null always takes the new status.
                            if (current != null && current.Equals(status)) { return false; }

                            connection.RemoteInterfaceStatus = status;
                            return true;
                        });

                if (changedConnections.Any())
                {
                    if (TraceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        // This per-network selection of the changed statuses is built only for the
                        // Verbose trace message.
                        PerNetworkResources<NetworkInterfaceStatus> selection =
                            PerNetworkResources<NetworkInterfaceStatus>.BuildFrom(changedConnections, connection => connection.RemoteInterfaceStatus);

                        TraceSource.TraceEvent(TraceEventType.Verbose, 0, @"Dante network interface(s) update for {0}: {1}.",
                            device.DebugName, selection.AsString());
                    }

                    OnStatusChanged();

                    var second = Connections.Select(pair => pair.Value.RemoteInterfaceStatus?.IpAddress)
                        .ToArray();

                    // A reconnect is triggered when the counts differ or any earlier address was
                    // set, non-default and not equal to the new one. For example, null becoming an
                    // address counts as a first assignment, while one set address becoming
                    // another, or becoming null, counts as a move.
                    if (network.Length != second.Length
                        || !network.Zip(second, (before, after) => before == null || NetworkInterfaceStatus.IpAddressIsDefault(before) || before.Equals(after)).All(same => same))
                    {
                        // In the Resolving, Resolved and Querying states nothing is done. Any
                        // state not listed is logged as an error and not acted on.
                        switch (device.State)
                        {
                            case SolteRen.Routing.DeviceState.Resolving:
                            case SolteRen.Routing.DeviceState.Resolved:
                            case SolteRen.Routing.DeviceState.Querying:
                                break;

                            case SolteRen.Routing.DeviceState.Active:
                            case SolteRen.Routing.DeviceState.RequestingQuery:
                                // Only the connections whose status changed are passed, not every
                                // connection.
                                device.ReconnectConnections(changedConnections);
                                break;

                            default:
                                TraceSource.TraceEvent(TraceEventType.Error, 0, $@"Invalid DeviceState: {device.State}");
                                break;
                        }
                    }
                }
            }

            OnStatusUpdateReceived();
        }
    }
}
