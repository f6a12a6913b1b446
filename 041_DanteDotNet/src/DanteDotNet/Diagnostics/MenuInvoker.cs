using System;
using System.Collections.Generic;
using System.Globalization;

using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Handles conversion of info about devices to string that is to be displayed
    /// inside library event that occurs when user requests info about all known Dante devices.
    /// </summary>
    internal static class MenuInvoker
    {
        /// <summary>
        /// Used to build formatted output that concerns rendering of information about known devices.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> tabulator;

        /// <summary>
        /// Initializes static members of the <see cref="MenuInvoker"/> class.
        /// </summary>
        static MenuInvoker()
        {
            // Fixed columns are always printed; dynamic columns appear only when Tabulate is
            // called with verbose set. Columns that use Build first select a shared object from
            // the device and then derive the cell from it, so several columns can read one handler
            // or connection set.
            tabulator = new Tabulator<RoutingDevice>(
                fixedColumns: new ColumnDefinition<RoutingDevice>[]
                {
                    new ColumnDefinition<RoutingDevice>(
                        columnHeading: "name",
                        selectValue: telephony => telephony.Names),
                    new ColumnDefinition<RoutingDevice>(
                        columnHeading: "online",
                        selectValue: telephony => telephony.IsOnline.ToYNString()),
                    new ColumnDefinition<RoutingDevice>(
                        columnHeading: "state",
                        selectValue: telephony => telephony.State),
                    new ColumnDefinition<RoutingDevice>(
                        columnHeading: "TX",
                        selectValue: telephony => telephony.TxChannelCount),
                    new ColumnDefinition<RoutingDevice>(
                        columnHeading: "RX",
                        selectValue: telephony => telephony.RxChannelCount),
                },
                dynamicColumns: new ColumnDefinition<RoutingDevice>[]
                {
                    new ColumnDefinition<RoutingDevice>(
                        columnHeading: "DAPI resource ID",
                        selectValue: telephony => telephony.DapiResourceId),
                    ColumnDefinition<RoutingDevice>.Build(
                        columnHeading: "pri IP address",
                        selectValue: telephony => telephony.NetworkInterfacesHandler.Connections,
                        selectCommonValue: connections => GetIpAddress(connections, NetworkId.Primary)),
                    ColumnDefinition<RoutingDevice>.Build(
                        columnHeading: "sec IP address",
                        selectValue: telephony => telephony.NetworkInterfacesHandler.Connections,
                        selectCommonValue: connections => GetIpAddress(connections, NetworkId.Secondary)),
                    ColumnDefinition<RoutingDevice>.Build(
                        columnHeading: "sample rate",
                        selectValue: telephony => telephony.SampleRateHandler,
                        selectCommonValue: handler => GetCurrentSampleRate(handler)),
                    new ColumnDefinition<RoutingDevice>(
                        columnHeading: "ready",
                        selectValue: telephony => telephony.RoutingReadyHandler.RoutingIsReady.ToYNString()),
                    new ColumnDefinition<RoutingDevice>(
                        columnHeading: "chans valid",
                        selectValue: telephony => telephony.HasValidChannels.ToYNString()),
                    new ColumnDefinition<RoutingDevice>(
                        columnHeading: "loopback",
                        selectValue: telephony => telephony.SupportsLoopback ? telephony.LoopbackIsEnabled.ToYNString() : "n/s"),
                    new ColumnDefinition<RoutingDevice>(
                        columnHeading: "RTP",
                        selectValue: telephony => telephony.SupportsRtp ? telephony.RtpIsEnabled.ToYNString() : "n/s"),
                    new ColumnDefinition<RoutingDevice>(
                        columnHeading: "unlicensed",
                        selectValue: telephony => telephony.Unlicensed.ToYNString()),
                    new ColumnDefinition<RoutingDevice>(
                        columnHeading: "proto. ver",
                        selectValue: telephony => telephony.ProtocolVersion),
                    new ColumnDefinition<RoutingDevice>(
                        columnHeading: "opens",
                        selectValue: telephony => telephony.OpenAttemptsCount),
                    new ColumnDefinition<RoutingDevice>(
                        columnHeading: "caps. est.",
                        selectValue: telephony => telephony.CapabilitiesQueried ? telephony.CapabilitiesEstablishedTime.ToString(CultureInfo.CurrentCulture) : string.Empty),
                    new ColumnDefinition<RoutingDevice>(
                        columnHeading: "error",
                        selectValue: telephony => telephony.ErrorCausingErrorStateAsString),
                    new ColumnDefinition<RoutingDevice>(
                        columnHeading: "error action",
                        selectValue: telephony => telephony.ActionDuringErrorAsString),
                    ColumnDefinition<RoutingDevice>.Build(
                        columnHeading: "pref. master",
                        selectValue: telephony => telephony.ClockingStatusHandler,
                        selectCommonValue: handler => GetPreferredMaster(handler)),
                    ColumnDefinition<RoutingDevice>.Build(
                        columnHeading: "sync to ext.",
                        selectValue: telephony => telephony.ClockingStatusHandler,
                        selectCommonValue: handler => GetClockSource(handler)),
                });
        }

        /// <summary>
        /// Gets the current sample rate of <paramref name="handler"/>.
        /// </summary>
        /// <param name="handler">The device for which to get the sample rate.</param>
        /// <returns>
        /// The sample rate of <paramref name="handler"/>; or <c>null</c>,
        /// if no sample rate data has been retrieved from the device.
        /// </returns>
        private static object GetCurrentSampleRate(DeviceSampleRateHandler handler)
        {
            // LatestStatus stays null until the device has reported sample rate data, so the cell
            // is null rather than an exception for a device not yet queried.
            return handler.LatestStatus?.CurrentRate;
        }

        /// <summary>
        /// Gets the prefered clock master of <paramref name="handler"/>.
        /// </summary>
        /// <param name="handler">The device for which to get preferred clock master.</param>
        /// <returns>
        /// The preferred clock master of <paramref name="handler"/>; or <c>null</c>,
        /// if no clocking status data has been retrieved from the device.
        /// </returns>
        private static object GetPreferredMaster(DeviceClockingStatusHandler handler)
        {
            // Same null rule as the sample rate: no clocking status yet gives a null cell for this
            // column.
            return handler.LatestStatus?.PreferredMaster;
        }

        /// <summary>
        /// Gets the clock source of <paramref name="handler"/>.
        /// </summary>
        /// <param name="handler">The device for which to get clock source.</param>
        /// <returns>
        /// The clock source of <paramref name="handler"/>; or <c>null</c>,
        /// if no clocking status data has been retrieved from the device.
        /// </returns>
        private static object GetClockSource(DeviceClockingStatusHandler handler)
        {
            // Shares the clocking handler with the preferred master column, so both cells stay
            // null together until clocking status arrives.
            return handler.LatestStatus?.ClockSource;
        }

        /// <summary>
        /// Gets the address of the device on the specified network.
        /// </summary>
        /// <param name="connections">The collection of network connections of the device.</param>
        /// <param name="network">The network to query for address.</param>
        /// <returns>
        /// The address of the device on the network; or <c>null</c>,
        /// when the requested network does not have a resource,
        /// or if the connection of <paramref name="connections"/> for <paramref name="network"/> is <c>null</c>.
        /// </returns>
        private static object GetIpAddress(PerNetworkResources<DeviceConnection> connections, NetworkId network)
        {
            // Checked first because a device with no secondary network has no entry for it, and
            // indexing an absent network is not relied on to yield null.
            if (!connections.HasResourceForNetwork(network))
            {
                return null;
            }

            // The network may have an entry whose connection is still null, for example before the
            // connection is made, hence the null-conditional on the next line.
            DeviceConnection connection = connections[network];
            // RemoteInterfaceStatus stays null until the device reports it, so it is null-checked
            // too.
            return connection?.RemoteInterfaceStatus?.IpAddress;
        }

        /// <summary>
        /// Handles querying of information about all known Dante devices.
        /// </summary>
        /// <param name="allDevices">Collection of the devices to query information about.</param>
        public static void JoinCommand(IEnumerable<RoutingDevice> allDevices, bool verbose)
        {
            // Passing verbose as false limits output to the name, online, state, TX and RX
            // columns; true adds the dynamic columns after them.
            System.Console.WriteLine(tabulator.Tabulate(allDevices, verbose));
        }
    }
}
