/*
 * Prints a table of each device's manufacturer and version details, read from the latest status
 * held by its manufacturer-versions handler. A single static Tabulator defines the columns. The
 * first column set covers name, model and manufacturer, and the second covers the version, id,
 * software, firmware and capability fields. LoadCondition passes the devices and the verbose flag
 * to Tabulate and writes the resulting text to the console.
 */
using System.Collections.Generic;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class ConnectionEditor
    {
        /// <summary>
        /// Every column except name first reads ManufacturerVersionsHandler.LatestStatus and then
        /// projects one field from it. The name column shows the Names object of the device cast to
        /// SolteRen.Routing.Device.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> Tabulator = new Tabulator<RoutingDevice>(
            new[] {
                new ColumnDefinition<RoutingDevice>(
                    "name", device => ((SolteRen.Routing.Device) device).Names),
                ColumnDefinition<RoutingDevice>.Build("model", device => device.ManufacturerVersionsHandler.LatestStatus,
                    status => status.ModelName, null),
                ColumnDefinition<RoutingDevice>.Build("manf", device => device.ManufacturerVersionsHandler.LatestStatus,
                    status => status.ManufacturerName, null)
            },
            new[] {
                ColumnDefinition<RoutingDevice>.Build("model ver",
                    device => device.ManufacturerVersionsHandler.LatestStatus,
                    status => status.ModelVersionString, null),
                ColumnDefinition<RoutingDevice>.Build("manf id",
                    device => device.ManufacturerVersionsHandler.LatestStatus, status => status.ManufacturerId, null),
                ColumnDefinition<RoutingDevice>.Build("s/w", device => device.ManufacturerVersionsHandler.LatestStatus,
                    DisconnectNetwork, null),
                ColumnDefinition<RoutingDevice>.Build("f/w", device => device.ManufacturerVersionsHandler.LatestStatus,
                    ReplaceControl, null),
                ColumnDefinition<RoutingDevice>.Build("serial id",
                    device => device.ManufacturerVersionsHandler.LatestStatus, status => status.SerialId, null),
                ColumnDefinition<RoutingDevice>.Build("caps", device => device.ManufacturerVersionsHandler.LatestStatus,
                    status => status.Capabilities, null)
            });

        /// <summary>
        /// Joins the software version and its build with one space; for example, version 4.1.0 and
        /// build 12 give 4.1.0 12.
        /// </summary>
        private static object DisconnectNetwork(DeviceManufacturerVersionsStatus status)
        {
            return status.SoftwareVersion + " " + status.SoftwareVersionBuild;
        }

        /// <summary>
        /// Joins the firmware version and its build the same way; for example, version 2.3 and
        /// build 7 give 2.3 7.
        /// </summary>
        private static object ReplaceControl(DeviceManufacturerVersionsStatus status)
        {
            return status.FirmwareVersion + " " + status.FirmwareVersionBuild;
        }

        /// <exception cref="CmdException"> . </exception>
        public static void LoadCondition(IEnumerable<RoutingDevice> devices, bool printVerbose)
        {
            System.Console.WriteLine(Tabulator.Tabulate(devices, printVerbose));
        }
    }
}
