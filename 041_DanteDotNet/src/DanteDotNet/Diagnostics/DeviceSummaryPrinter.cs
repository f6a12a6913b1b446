/*
 * Prints a one-table summary of routing devices to the console. A static Tabulator is built once
 * from column definitions that read each RoutingDevice, mostly after casting it to the SolteRen
 * device type. Print hands the device sequence and the verbose flag to the Tabulator's Tabulate
 * method and writes the result. Columns that go through a status handler or a set of connections
 * use small helpers below, which return null when the status or connection is missing instead of
 * dereferencing it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ClockingStatus = SolteRen.ConMon.ClockingStatus;
using ColumnDefinition = PRIRORA.CmdInterp.OutputFormatting.ColumnDefinition<PRIRORA.DanteDotNet.Routing.RoutingDevice>;
using DanteDevice = SolteRen.Routing.Device;
using DeviceClockingStatusHandler = PRIRORA.DanteDotNet.Routing.DeviceClockingStatusHandler;
using DeviceConnection = PRIRORA.DanteDotNet.DeviceConnection;
using DeviceSampleRateHandler = PRIRORA.DanteDotNet.Routing.DeviceSampleRateHandler;
using DeviceSampleRateStatus = SolteRen.ConMon.DeviceSampleRateStatus;
using NetworkId = PRIRORA.DanteDotNet.NetworkId;
using OutputFormattingExtensions = PRIRORA.CmdInterp.OutputFormatting.OutputFormattingExtensions;
using PerNetworkResources = PRIRORA.DanteDotNet.PerNetworkResources<PRIRORA.DanteDotNet.DeviceConnection>;
using RoutingDevice = PRIRORA.DanteDotNet.Routing.RoutingDevice;
using Tabulator = PRIRORA.CmdInterp.OutputFormatting.Tabulator<PRIRORA.DanteDotNet.Routing.RoutingDevice>;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class DeviceSummaryPrinter
    {
        /// <summary>
        /// The columns are split into two arrays given to the Tabulator: name, online, state and
        /// channel counts in the first, and endpoint, clocking, error and capability fields in the
        /// second. Each Build&lt;T&gt; column first picks an intermediate object from the device
        /// and then passes it to its second delegate to get the cell value. Loopback and RTP show
        /// "n/s" when the device does not support them, so that case stays distinct from Y/N. The
        /// capabilities time stays empty until CapabilitiesQueried is set and is otherwise
        /// formatted with the current culture.
        /// </summary>
        private static readonly Tabulator table = new Tabulator(
            new[]
            {
                new ColumnDefinition("name", device => ((DanteDevice)device).Names),
                new ColumnDefinition("online", device => OutputFormattingExtensions.ToYNString(device.IsOnline)),
                new ColumnDefinition("state", device => ((DanteDevice)device).State),
                new ColumnDefinition("TX", device => ((DanteDevice)device).TxChannelCount),
                new ColumnDefinition("RX", device => ((DanteDevice)device).RxChannelCount),
            },
            new[]
            {
                new ColumnDefinition("DAPI resource ID", device => ((DanteDevice)device).DapiResourceId),
                ColumnDefinition.Build<PerNetworkResources>("pri endpoint",
                    device => device.NetworkInterfacesHandler.Connections,
                    connections => GetRemoteEndpoint(connections, NetworkId.Primary), null),
                ColumnDefinition.Build<PerNetworkResources>("sec endpoint",
                    device => device.NetworkInterfacesHandler.Connections,
                    connections => GetRemoteEndpoint(connections, NetworkId.Secondary), null),
                ColumnDefinition.Build<DeviceSampleRateHandler>("sample rate", device => device.SampleRateHandler,
                    GetCurrentRate, null),
                new ColumnDefinition("ready",
                    device => OutputFormattingExtensions.ToYNString(device.RoutingReadyHandler.RoutingIsReady)),
                new ColumnDefinition("chans valid",
                    device => OutputFormattingExtensions.ToYNString(device.HasValidChannels)),
                new ColumnDefinition("loopback",
                    device => !((DanteDevice)device).SupportsLoopback
                        ? "n/s"
                        : OutputFormattingExtensions.ToYNString(((DanteDevice)device).LoopbackIsEnabled)),
                new ColumnDefinition("RTP",
                    device => !((DanteDevice)device).SupportsRtp
                        ? "n/s"
                        : OutputFormattingExtensions.ToYNString(((DanteDevice)device).RtpIsEnabled)),
                new ColumnDefinition("unlicensed",
                    device => OutputFormattingExtensions.ToYNString(((DanteDevice)device).Unlicensed)),
                new ColumnDefinition("proto. ver", device => ((DanteDevice)device).ProtocolVersion),
                new ColumnDefinition("opens", device => ((DanteDevice)device).OpenAttemptsCount),
                new ColumnDefinition("caps. est.",
                    device => !((DanteDevice)device).CapabilitiesQueried
                        ? string.Empty
                        : ((DanteDevice)device).CapabilitiesEstablishedTime.ToString(CultureInfo.CurrentCulture)),
                new ColumnDefinition("error", device => ((DanteDevice)device).ErrorCausingErrorStateAsString),
                new ColumnDefinition("error action", device => ((DanteDevice)device).ActionDuringErrorAsString),
                ColumnDefinition.Build<DeviceClockingStatusHandler>("pref. master",
                    device => device.ClockingStatusHandler, GetPreferredMaster, null),
                ColumnDefinition.Build<DeviceClockingStatusHandler>("sync to ext.",
                    device => device.ClockingStatusHandler, GetClockSource, null),
            });

        /// <summary>
        /// Gives the current sample rate for the "sample rate" column, or null while the handler's
        /// LatestStatus is null.
        /// </summary>
        private static object GetCurrentRate(DeviceSampleRateHandler handler)
        {
            // LatestStatus is read once into a local, so the null check and the property read
            // below use the same object even if the handler replaces its status meanwhile.
            var latestStatus = handler.LatestStatus;

            if (latestStatus == null)
            {
                return null;
            }

            return latestStatus.CurrentRate;
        }

        /// <summary>
        /// Follows the same null-guarded pattern as GetCurrentRate and yields the clocking status's
        /// PreferredMaster for the "pref. master" column.
        /// </summary>
        private static object GetPreferredMaster(DeviceClockingStatusHandler handler)
        {
            var latestStatus = handler.LatestStatus;

            if (latestStatus == null)
            {
                return null;
            }

            return latestStatus.PreferredMaster;
        }

        /// <summary>
        /// Yields ClockSource from the latest clocking status for the "sync to ext." column, or
        /// null when the handler holds no status.
        /// </summary>
        private static object GetClockSource(DeviceClockingStatusHandler handler)
        {
            var latestStatus = handler.LatestStatus;

            if (latestStatus == null)
            {
                return null;
            }

            return latestStatus.ClockSource;
        }

        /// <summary>
        /// Returns the remote endpoint of the device's connection on the given network, which is
        /// Primary or Secondary in the table. It returns null in two cases: the collection reports
        /// no resource for that network, or the stored entry is null.
        /// </summary>
        private static object GetRemoteEndpoint(PerNetworkResources connections, NetworkId networkId)
        {
            // Checked first so the indexer below is only used for a network that the collection
            // says it holds.
            if (!connections.HasResourceForNetwork(networkId))
            {
                return null;
            }

            var deviceConnection = connections[networkId];

            if (deviceConnection == null)
            {
                return null;
            }

            return deviceConnection.RemoteEndpoint;
        }

        /// <summary>
        /// Writes the whole tabulated text with a single Console.WriteLine. Tabulate enumerates the
        /// devices; DevicesCommand passes an array that is already filtered and sorted.
        /// </summary>
        public static void Print(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            System.Console.WriteLine(table.Tabulate(devices, verbose));
        }
    }
}
