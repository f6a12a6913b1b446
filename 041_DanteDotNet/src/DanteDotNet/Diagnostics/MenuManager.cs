using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Routing;
using System;
using System.Collections.Generic;
using System.Globalization;
using Device = SolteRen.Routing.Device;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// MenuManager is a static class responsible for displaying
    /// diagnostic information related to the Dante network devices.
    /// It provides a tabulator for organizing and formatting the information.
    /// </summary>
    internal static class MenuManager
    {
        /// <summary>
        /// Tabulator for organizing and formatting information related to RoutingDevice objects.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> tabulator =
            new Tabulator<RoutingDevice>(
                new[]
                {
                    new ColumnDefinition<RoutingDevice>("name",
                        x => ((Device)x).Names),
                    new ColumnDefinition<RoutingDevice>("online",
                        x => x.IsOnline.ToYNString()),
                    new ColumnDefinition<RoutingDevice>("state",
                        x => ((Device)x).State),
                    new ColumnDefinition<RoutingDevice>("TX",
                        x => ((Device)x).TxChannelCount),
                    new ColumnDefinition<RoutingDevice>("RX",
                        x => ((Device)x).RxChannelCount)
                },
                new[]
                {
                    new ColumnDefinition<RoutingDevice>("DAPI resource ID",
                        x => ((Device)x).DapiResourceId),
                    ColumnDefinition<RoutingDevice>.Build("pri IP address",
                        x => x.NetworkInterfacesHandler.Connections,
                        y => GetRemoteIpAddress(y, NetworkId.Primary)),
                    ColumnDefinition<RoutingDevice>.Build("sec IP address",
                        x => x.NetworkInterfacesHandler.Connections,
                        y => GetRemoteIpAddress(y, NetworkId.Secondary)),
                    ColumnDefinition<RoutingDevice>.Build("sample rate",
                        x => x.SampleRateHandler,
                        x => GetCurrentRate(x)),
                    new ColumnDefinition<RoutingDevice>("ready",
                        x => x.RoutingReadyHandler.RoutingIsReady.ToYNString()),
                    new ColumnDefinition<RoutingDevice>("chans valid",
                        x => x.HasValidChannels.ToYNString()),
                    new ColumnDefinition<RoutingDevice>("loopback",
                        x =>
                        {
                            // Devices that cannot loop back show "n/s" rather than "N", so an
                            // unsupported feature is not mistaken for one that is merely switched
                            // off.
                            if (!((Device)x).SupportsLoopback)
                            {
                                return "n/s";
                            }

                            return ((Device)x).LoopbackIsEnabled.ToYNString();
                        }),
                    new ColumnDefinition<RoutingDevice>("RTP",
                        x =>
                        {
                            // RTP follows the same rule as loopback: "n/s" when the device has no
                            // RTP support, otherwise the enabled flag as Y or N.
                            if (!((Device)x).SupportsRtp)
                            {
                                return "n/s";
                            }

                            return ((Device)x).RtpIsEnabled.ToYNString();
                        }),
                    new ColumnDefinition<RoutingDevice>("unlicensed",
                        x => ((Device)x).Unlicensed.ToYNString()),
                    new ColumnDefinition<RoutingDevice>("proto. ver",
                        x => ((Device)x).ProtocolVersion),
                    new ColumnDefinition<RoutingDevice>("opens",
                        x => ((Device)x).OpenAttemptsCount),
                    new ColumnDefinition<RoutingDevice>("caps. est.",
                        x =>
                        {
                            // Until capabilities have been queried the established time holds no
                            // meaningful value, so the cell stays blank instead of printing it.
                            if (!((Device)x).CapabilitiesQueried)
                            {
                                return string.Empty;
                            }

                            // The time is formatted with the current culture, so the text differs
                            // between machines and is for reading, not for parsing.
                            return ((Device)x).CapabilitiesEstablishedTime.ToString(CultureInfo.CurrentCulture);
                        }),
                    new ColumnDefinition<RoutingDevice>("error",
                        x => ((Device)x).ErrorCausingErrorStateAsString),
                    new ColumnDefinition<RoutingDevice>("error action",
                        x => ((Device)x).ActionDuringErrorAsString),
                    ColumnDefinition<RoutingDevice>.Build("pref. master",
                        x => x.ClockingStatusHandler,
                        x => GetPreferredMaster(x)),
                    ColumnDefinition<RoutingDevice>.Build("sync to ext.",
                        x => x.ClockingStatusHandler,
                        x => GetClockSource(x))
                }
            );

        /// <summary>
        /// Retrieves the sample rate information from a sample rate handler.
        /// </summary>
        /// <param name="handler">The sample rate handler.</param>
        /// <returns>The current sample rate, or null if no status is known.</returns>
        private static object GetCurrentRate(DeviceSampleRateHandler handler)
        {
            // LatestStatus is null until a status is known; the null-conditional then yields null
            // rather than throwing, and the cell shows whatever the tabulator prints for null.
            var status = handler.LatestStatus;
            return status?.CurrentRate;
        }

        /// <summary>
        /// Retrieves the preferred master setting from a clocking status handler.
        /// </summary>
        /// <param name="handler">The clocking status handler.</param>
        /// <returns>The preferred master, or null if no status is known.</returns>
        private static object GetPreferredMaster(DeviceClockingStatusHandler handler)
        {
            // Same null rule as the sample rate: no clocking status yet means a null cell, not an
            // exception.
            var status = handler.LatestStatus;
            return status?.PreferredMaster;
        }

        /// <summary>
        /// Retrieves the clock source from a clocking status handler.
        /// </summary>
        /// <param name="handler">The clocking status handler.</param>
        /// <returns>The clock source, or null if no status is known.</returns>
        private static object GetClockSource(DeviceClockingStatusHandler handler)
        {
            // Reads the same LatestStatus as the preferred master column, so both clocking cells
            // are null together when no status is known.
            var status = handler.LatestStatus;
            return status?.ClockSource;
        }

        /// <summary>
        /// Checks if a PerNetworkResources&lt;DeviceConnection&gt; object has a resource
        /// for a specific network ID and retrieves its remote interface status IP address.
        /// </summary>
        /// <param name="connections">The PerNetworkResources object.</param>
        /// <param name="networkId">The NetworkId object.</param>
        /// <returns>The remote interface status IP address.</returns>
        private static object GetRemoteIpAddress(PerNetworkResources<DeviceConnection> connections, NetworkId networkId)
        {
            // The indexer is only used after this check, so a device without a connection on the
            // requested network gives a null cell instead of a failed lookup.
            if (!connections.HasResourceForNetwork(networkId))
            {
                return null;
            }

            var connection = connections[networkId];
            // A resource may be registered for the network yet still be null, so both absent cases
            // collapse to the same null result.
            if (connection == null)
            {
                return null;
            }

            // The address shown is the remote interface's as reported in its status, which is why
            // a device can show a primary address and no secondary one.
            return connection.RemoteInterfaceStatus?.IpAddress;
        }

        /// <summary>
        /// Displays a tabulated output of the given routing devices.
        /// </summary>
        /// <param name="devices">The IEnumerable collection of RoutingDevice objects.</param>
        /// <param name="verbose">Passed on to the tabulator.</param>
        public static void DisposeGroup(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            // Devices are passed through unchecked; the verbose flag is handed to the tabulator,
            // which holds a short column set and a longer second one.
            Console.WriteLine(tabulator.Tabulate(devices, verbose));
        }
    }
}
