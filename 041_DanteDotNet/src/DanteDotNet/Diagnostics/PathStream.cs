/*
 * Prints one table row per routing device with its names and version details. Every column except
 * name goes through ColumnDefinition.Build, which pairs a selector for the device's latest
 * versions status with a formatter for that status. The Tabulator receives two column arrays:
 * names, model and software and firmware versions, then model id, DAPI version, U-Boot version and
 * capabilities. The verbose flag is passed to Tabulate with the devices.
 */
using System.Collections.Generic;
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class PathStream
    {
        // Methods

        public static void FreeCondition(
            IEnumerable<RoutingDevice> devices,
            bool verbose)
        {
            // The whole table for all devices is built, then written in a single WriteLine.
            System.Console.WriteLine(Table.Tabulate(devices, verbose));
        }

        // Fields

        private static readonly Tabulator<RoutingDevice> Table = new Tabulator<RoutingDevice>(

            new[]
            {
                new ColumnDefinition<RoutingDevice>("name", x => ((SolteRen.Routing.Device)x).Names),

                ColumnDefinition<RoutingDevice>.Build(
                    "model",
                    x => x.VersionsHandler.LatestStatus,
                    x => x.ModelName),

                ColumnDefinition<RoutingDevice>.Build(
                    "s/w",
                    x => x.VersionsHandler.LatestStatus,
                    FormatSoftwareVersion),

                ColumnDefinition<RoutingDevice>.Build(
                    "f/w",
                    x => x.VersionsHandler.LatestStatus,
                    FormatFirmwareVersion)
            },

            new[]
            {
                ColumnDefinition<RoutingDevice>.Build(
                    "model id",
                    x => x.VersionsHandler.LatestStatus,
                    x => x.AudModelId),

                ColumnDefinition<RoutingDevice>.Build(
                    "dapi",
                    x => x.VersionsHandler.LatestStatus,
                    x => x.DanteApiVersion),

                ColumnDefinition<RoutingDevice>.Build(
                    "uboot",
                    x => x.VersionsHandler.LatestStatus,
                    x => x.UbootVersion),

                ColumnDefinition<RoutingDevice>.Build(
                    "caps",
                    x => x.VersionsHandler.LatestStatus,
                    x => x.Capabilities)
            });

        /// <summary>
        /// Joins version and build with a dot. For example, a version that renders as "4.2" with
        /// build 7 shows as "4.2.7".
        /// </summary>
        private static object FormatSoftwareVersion(DeviceVersionsStatus status)
        {
            return status.DanteSoftwareVersion + "." + status.DanteSoftwareVersionBuild;
        }

        /// <summary>
        /// Formats firmware the same way as software: version, then a dot, then build.
        /// </summary>
        private static object FormatFirmwareVersion(DeviceVersionsStatus status)
        {
            return status.DanteFirmwareVersion + "." + status.DanteFirmwareVersionBuild;
        }
    }
}
