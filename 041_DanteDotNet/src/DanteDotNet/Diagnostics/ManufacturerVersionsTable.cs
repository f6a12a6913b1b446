/*
 * Prints a console table of each device's model, manufacturer, versions, serial id and
 * capabilities, all read from the device's latest manufacturer-versions status. The tabulator is
 * built once in a static field from two arrays of column definitions. Print hands the devices and
 * the verbose flag straight to it. The software and firmware columns use helper methods that join
 * a version with its build number.
 */
using SolteRen.Common;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.ConMon;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Contains the implementation of the diagnostic command that shows the
    /// manufacturer and version details of Dante devices.
    /// </summary>
    internal static class ManufacturerVersionsTable
    {
        // Tabulator.  This defines overall table structure.
        private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
            new ColumnDefinition<RoutingDevice>[]
            {
                new ColumnDefinition<RoutingDevice>("name", f => f.Names),
                ColumnDefinition<RoutingDevice>.Build("model", f => f.ManufacturerVersionsHandler.LatestStatus,
                    s => s.ModelName),
                ColumnDefinition<RoutingDevice>.Build("manf", f => f.ManufacturerVersionsHandler.LatestStatus,
                    s => s.ManufacturerName)
            },
            new ColumnDefinition<RoutingDevice>[]
            {
                ColumnDefinition<RoutingDevice>.Build("model ver",
                    f => f.ManufacturerVersionsHandler.LatestStatus, s => s.ModelVersionString),
                ColumnDefinition<RoutingDevice>.Build("manf id",
                    f => f.ManufacturerVersionsHandler.LatestStatus, s => s.ManufacturerId),

                ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>("s/w",
                    f => f.ManufacturerVersionsHandler.LatestStatus,
                    SoftwareVersionText),

                ColumnDefinition<RoutingDevice>.Build<DeviceManufacturerVersionsStatus>("f/w",
                    f => f.ManufacturerVersionsHandler.LatestStatus,
                    FirmwareVersionText),

                ColumnDefinition<RoutingDevice>.Build("serial id",
                    f => f.ManufacturerVersionsHandler.LatestStatus, s => s.SerialId),
                ColumnDefinition<RoutingDevice>.Build("caps",
                    f => f.ManufacturerVersionsHandler.LatestStatus, s => s.Capabilities)
            });

        /// <summary>
        /// Joins the software version and build number with a space. If SoftwareVersion is null,
        /// the null-conditional yields null, which concatenates as empty, so a build of 42 prints
        /// as " 42".
        /// </summary>
        private static object SoftwareVersionText(DeviceManufacturerVersionsStatus s)
        {
            return s.SoftwareVersion?.ToString() + " " + s.SoftwareVersionBuild.ToString();
        }

        /// <summary>
        /// Uses the same format as SoftwareVersionText, built from the firmware version and
        /// firmware build number.
        /// </summary>
        private static object FirmwareVersionText(DeviceManufacturerVersionsStatus s)
        {
            return s.FirmwareVersion?.ToString() + " " + s.FirmwareVersionBuild.ToString();
        }

        /// <summary>
        /// Writes the whole table in one call, and verbose is passed through unchanged to Tabulate.
        /// </summary>
        public static void Print(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            System.Console.WriteLine(ManufacturerVersionsTable.tabulator.Tabulate(devices, verbose));
        }
    }
}
