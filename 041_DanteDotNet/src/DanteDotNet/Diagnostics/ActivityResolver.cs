/*
 * Prints a console table of routing devices with their names plus manufacturer, model, version,
 * serial and capability details. Every column except the name reads the device's latest
 * manufacturer-versions status and then projects one field from it. The two version columns format
 * that status through the helper methods below. RebuildPath hands the devices and the verbose flag
 * to one static table, which the class builds once.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp.OutputFormatting;
    using SolteRen.ConMon;
    using PRIRORA.DanteDotNet.Routing;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    internal static class ActivityResolver
    {
        /// <summary>
        /// Shared by every call and built from two column groups. The first holds name, model and
        /// manufacturer. The second holds model version, manufacturer id, software and firmware
        /// versions, serial id and capabilities. Tabulate receives the verbose flag alongside these
        /// columns.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> deviceTable =
            new Tabulator<RoutingDevice>(
                new ColumnDefinition<RoutingDevice>[]
                {
                    new ColumnDefinition<RoutingDevice>(
                        "name",
                        device => device.Names),
                    ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>(
                        "model",
                        device => device.ManufacturerVersionsHandler.LatestStatus,
                        status => status.ModelName),
                    ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>(
                        "manf",
                        device => device.ManufacturerVersionsHandler.LatestStatus,
                        status => status.ManufacturerName)
                },
                new ColumnDefinition<RoutingDevice>[]
                {
                    ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>(
                        "model ver",
                        device => device.ManufacturerVersionsHandler.LatestStatus,
                        status => status.ModelVersionString),
                    ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>(
                        "manf id",
                        device => device.ManufacturerVersionsHandler.LatestStatus,
                        status => status.ManufacturerId),
                    ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>(
                        "s/w",
                        device => device.ManufacturerVersionsHandler.LatestStatus,
                        SoftwareVersionText),
                    ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>(
                        "f/w",
                        device => device.ManufacturerVersionsHandler.LatestStatus,
                        FirmwareVersionText),
                    ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>(
                        "serial id",
                        device => device.ManufacturerVersionsHandler.LatestStatus,
                        status => status.SerialId),
                    ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>(
                        "caps",
                        device => device.ManufacturerVersionsHandler.LatestStatus,
                        status => status.Capabilities)
                });

        /// <summary>
        /// Joins the software version and its build number with one space. If SoftwareVersion is
        /// null, the ?. yields null and string concatenation treats it as empty, so a null version
        /// with build 42 prints as " 42".
        /// </summary>
        private static object SoftwareVersionText(DeviceManufacturerVersionsStatus status)
        {
            return status.SoftwareVersion?.ToString() + " " + status.SoftwareVersionBuild.ToString();
        }

        /// <summary>
        /// Formats the firmware fields the same way as SoftwareVersionText: a firmware version
        /// whose text is 1.2, with build 7, gives "1.2 7".
        /// </summary>
        private static object FirmwareVersionText(DeviceManufacturerVersionsStatus status)
        {
            return status.FirmwareVersion?.ToString() + " " + status.FirmwareVersionBuild.ToString();
        }

        /// <summary>
        /// Writes the whole table to standard output in one WriteLine and forwards the verbose flag
        /// unchanged.
        /// </summary>
        public static void RebuildPath(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            Console.WriteLine(ActivityResolver.deviceTable.Tabulate(devices, verbose));
        }
    }
}
