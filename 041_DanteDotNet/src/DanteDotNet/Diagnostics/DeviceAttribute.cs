/*
 * Prints a table of routing devices with their name and the model, manufacturer, version, serial
 * and capability details from each device's latest manufacturer-versions status. All formatting
 * goes through one static tabulator, and AttachDialog passes it the devices together with a
 * verbose flag.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.CmdInterp.OutputFormatting;
    using SolteRen.ConMon;
    using Routing;

    internal static class DeviceAttribute
    {
        /// <summary>
        /// The columns come in two arrays, name, model and manufacturer in the first and versions,
        /// ids, serial and capabilities in the second; Tabulate is called with the verbose flag
        /// next to the devices.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> tabulator =
            new Tabulator<RoutingDevice>(new[]
                {
                    new ColumnDefinition<RoutingDevice>("name", device => device.Names),
                    ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>(
                        "model", device => device.ManufacturerVersionsHandler.LatestStatus, status => status.ModelName),
                    ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>(
                        "manf", device => device.ManufacturerVersionsHandler.LatestStatus, status => status.ManufacturerName),
                },
                new[]
                {
                    ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>(
                        "model ver", device => device.ManufacturerVersionsHandler.LatestStatus, status => status.ModelVersionString),
                    ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>(
                        "manf id", device => device.ManufacturerVersionsHandler.LatestStatus, status => status.ManufacturerId),
                    ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>(
                        "s/w", device => device.ManufacturerVersionsHandler.LatestStatus, FormatSoftwareVersion),
                    ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>(
                        "f/w", device => device.ManufacturerVersionsHandler.LatestStatus, FormatFirmwareVersion),
                    ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>(
                        "serial id", device => device.ManufacturerVersionsHandler.LatestStatus, status => status.SerialId),
                    ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>(
                        "caps", device => device.ManufacturerVersionsHandler.LatestStatus, status => status.Capabilities),
                });

        /// <summary>
        /// Joins version and build with a single space, so a version "4.1" with build "7" shows as
        /// "4.1 7".
        /// </summary>
        private static object FormatSoftwareVersion(DeviceManufacturerVersionsStatus status)
        {
            return status.SoftwareVersion + " " + status.SoftwareVersionBuild;
        }

        /// <summary>
        /// Same joining as the software column, applied to the firmware version and build.
        /// </summary>
        private static object FormatFirmwareVersion(DeviceManufacturerVersionsStatus status)
        {
            return status.FirmwareVersion + " " + status.FirmwareVersionBuild;
        }

        public static void AttachDialog(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            Console.WriteLine(DeviceAttribute.tabulator.Tabulate(devices, verbose));
        }
    }
}
