/*
 * Prints the general status table for devices: identity, online state, channel counts, addresses,
 * sample rate, flags, errors and clocking. A static Tabulator holds a first column array with the
 * basic fields and a second array with the extended fields. The columns that need a nested status
 * object pull it from a handler or connection set and format it through the private helpers here.
 * Each helper returns null instead of dereferencing a status or connection that is not present
 * yet. DisposeFunction is the only entry point; it writes the tabulated text for the given devices
 * and verbose flag to the console.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Routing;

using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    static class MemorySerializer
    {
        /// <summary>
        /// Shown in the loopback and RTP columns when the device does not support the feature, so
        /// the column never reports an enabled flag for a feature that the device lacks.
        /// </summary>
        private const string NotSupportedText = "n/s";

        /// <summary>
        /// The Build columns first select an intermediate object from the device, such as a handler
        /// or the per-network connections, and then derive the cell value from it through a second
        /// lambda.
        /// </summary>
        static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
            new ColumnDefinition<RoutingDevice>[]
            {
                new ColumnDefinition<RoutingDevice>(
                        "name",
                        device => device.Names),
                new ColumnDefinition<RoutingDevice>(
                        "online",
                        device => device.IsOnline.ToYNString()),
                new ColumnDefinition<RoutingDevice>(
                        "state",
                        device => device.State),
                new ColumnDefinition<RoutingDevice>(
                        "TX",
                        device => device.TxChannelCount),
                new ColumnDefinition<RoutingDevice>(
                        "RX",
                        device => device.RxChannelCount)
            },
            new ColumnDefinition<RoutingDevice>[]
            {
                new ColumnDefinition<RoutingDevice>(
                        "DAPI resource ID",
                        device => device.DapiResourceId),
                ColumnDefinition<RoutingDevice>.Build<PerNetworkResources<DeviceConnection>>(
                        "pri IP address",
                        device => device.NetworkInterfacesHandler.Connections,
                        connections => MemorySerializer.GetRemoteIpAddress(connections,NetworkId.Primary),
                        null),
                ColumnDefinition<RoutingDevice>.Build<PerNetworkResources<DeviceConnection>>(
                        "sec IP address",
                        device => device.NetworkInterfacesHandler.Connections,
                        connections => MemorySerializer.GetRemoteIpAddress(connections,NetworkId.Secondary),
                        null),
                ColumnDefinition<RoutingDevice>.Build<DeviceSampleRateHandler>(
                        "sample rate",
                        device => device.SampleRateHandler,
                        handler => GetCurrentRate(handler),
                        null),
                new ColumnDefinition<RoutingDevice>(
                        "ready",
                        device => device.RoutingReadyHandler.RoutingIsReady.ToYNString()),
                new ColumnDefinition<RoutingDevice>(
                        "chans valid",
                        device => device.HasValidChannels.ToYNString()),
                new ColumnDefinition<RoutingDevice>(
                        "loopback",device => device.SupportsLoopback ?
                                                      device.LoopbackIsEnabled.ToYNString() :
                                                      NotSupportedText),
                new ColumnDefinition<RoutingDevice>(
                        "RTP",
                        device => device.SupportsRtp ?
                                        device.RtpIsEnabled.ToYNString() :
                                        NotSupportedText),
                new ColumnDefinition<RoutingDevice>(
                        "unlicensed",
                        device => device.Unlicensed.ToYNString()),
                new ColumnDefinition<RoutingDevice>(
                        "proto. ver",
                        device => device.ProtocolVersion),
                new ColumnDefinition<RoutingDevice>(
                        "opens",
                        device => device.OpenAttemptsCount),
                new ColumnDefinition<RoutingDevice>(
                        "caps. est.",
                        device => !device.CapabilitiesQueried ? string.Empty :
                                        device.CapabilitiesEstablishedTime.ToString(CultureInfo.CurrentCulture)),
                new ColumnDefinition<RoutingDevice>(
                        "error",
                        device => device.ErrorCausingErrorStateAsString),
                new ColumnDefinition<RoutingDevice>(
                        "error action",
                        device => device.ActionDuringErrorAsString),
                ColumnDefinition<RoutingDevice>.Build<DeviceClockingStatusHandler>(
                        "pref. master",
                        device => device.ClockingStatusHandler,
                        handler => GetPreferredMaster(handler),
                        null),
                ColumnDefinition<RoutingDevice>.Build<DeviceClockingStatusHandler>(
                        "sync to ext.",
                        device => device.ClockingStatusHandler,
                        handler => GetClockSource(handler),
                        null)
            }
        );

        /// <summary>
        /// Reads LatestStatus once into a local so that the null check and the field read see the
        /// same status object.
        /// </summary>
        static object GetCurrentRate(DeviceSampleRateHandler handler)
        {
            DeviceSampleRateStatus latestStatus = handler.LatestStatus;

            // No status has been received yet, so the sample rate cell gets null rather than
            // throwing.
            if(latestStatus == null)
            {
                return null;
            }

            return latestStatus.CurrentRate;
        }

        /// <summary>
        /// Gives the preferred-master value from the latest clocking status, or null when none has
        /// arrived.
        /// </summary>
        static object GetPreferredMaster(DeviceClockingStatusHandler handler)
        {
            ClockingStatus latestStatus = handler.LatestStatus;

            if(latestStatus == null)
            {
                return null;
            }

            return latestStatus.PreferredMaster;
        }

        /// <summary>
        /// Gives the clock source shown under "sync to ext." from the latest clocking status, or
        /// null when none has arrived.
        /// </summary>
        static object GetClockSource(DeviceClockingStatusHandler handler)
        {
            ClockingStatus latestStatus = handler.LatestStatus;

            if(latestStatus == null)
            {
                return null;
            }

            return latestStatus.ClockSource;
        }

        /// <summary>
        /// Resolves the remote IP address for one network through three guards, each yielding null:
        /// the network is missing from the set, its connection slot is null, or the connection has
        /// no RemoteInterfaceStatus. For example, a device with only a primary connection shows an
        /// address in "pri IP address" and null in "sec IP address".
        /// </summary>
        static object GetRemoteIpAddress(PerNetworkResources<DeviceConnection> connections,NetworkId networkId)
        {
            if(!connections.HasResourceForNetwork(networkId))
            {
                return null;
            }

            // The indexer is only reached after HasResourceForNetwork has confirmed that the
            // network is present.
            DeviceConnection conn = connections[networkId];

            if(conn == null)
            {
                return null;
            }

            // The null-conditional covers a connection whose remote interface status has not been
            // filled in.
            return conn.RemoteInterfaceStatus?.IpAddress;
        }

        /// <summary>
        /// The devices and the verbose flag go straight to the shared tabulator, and the result is
        /// written to standard output.
        /// </summary>
        public static void DisposeFunction(IEnumerable<RoutingDevice> devices,bool verbose)
        {
            Console.WriteLine(MemorySerializer.tabulator.Tabulate(devices,verbose));
        }
    }
}
