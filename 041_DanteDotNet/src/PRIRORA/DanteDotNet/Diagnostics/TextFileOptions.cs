/*
 * Prints a version table with one row per routing device. Apart from the name column, each column
 * reads the device's ManufacturerVersionsHandler.LatestStatus and takes one field from it.
 * SortStore hands the devices and the asciiOnly choice straight to the table and writes the
 * resulting text to the console.
 */
using System.Collections.Generic;
using SolteRen.ConMon;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
using OutputHelper = System.Console;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class TextFileOptions
    {
        /// <summary>
        /// The table is built once and shared by all calls. Its columns go to Tabulator as two
        /// arrays: the first holds name, model and manufacturer, and the second holds model
        /// version, manufacturer id, software, firmware, serial id and capabilities.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> versionTable =
            new Tabulator<RoutingDevice>(
                new[]
                {
                    new ColumnDefinition<RoutingDevice>("name",
                        device => device.Names
                    ),
                    ColumnDefinition<RoutingDevice>.Build(
                        "model",
                        device => device.ManufacturerVersionsHandler.LatestStatus,
                        info => info.ModelName
                    ),
                    ColumnDefinition<RoutingDevice>.Build(
                        "manf",
                        device => device.ManufacturerVersionsHandler.LatestStatus,
                        info => info.ManufacturerName
                    )
                },
                new[]
                {
                    ColumnDefinition<RoutingDevice>.Build(
                        "model ver",
                        device => device.ManufacturerVersionsHandler.LatestStatus,
                        info => info.ModelVersionString
                    ),
                    ColumnDefinition<RoutingDevice>.Build(
                        "manf id",
                        device => device.ManufacturerVersionsHandler.LatestStatus,
                        info => info.ManufacturerId
                    ),
                    ColumnDefinition<RoutingDevice>.Build(
                        "s/w",
                        device => device.ManufacturerVersionsHandler.LatestStatus,
                        info =>
                            info.SoftwareVersion + " " + info.SoftwareVersionBuild
                    ),
                    ColumnDefinition<RoutingDevice>.Build(
                        "f/w",
                        device => device.ManufacturerVersionsHandler.LatestStatus,
                        info =>
                            info.FirmwareVersion + " " + info.FirmwareVersionBuild
                    ),
                    ColumnDefinition<RoutingDevice>.Build(
                        "serial id",
                        device => device.ManufacturerVersionsHandler.LatestStatus,
                        info => info.SerialId
                    ),
                    ColumnDefinition<RoutingDevice>.Build(
                        "caps",
                        device => device.ManufacturerVersionsHandler.LatestStatus,
                        info => info.Capabilities
                    )
                }
            );

        /// <summary>
        /// The s/w and f/w cells join a version and its build with one space, so a software version
        /// of 4.2 with build 7 shows as "4.2 7".
        /// </summary>
        public static void SortStore(IEnumerable<RoutingDevice> devices, bool asciiOnly)
        {
            // asciiOnly is passed to Tabulate unchanged, and the whole table is written in a
            // single console line call.
            OutputHelper.WriteLine(versionTable.Tabulate(devices, asciiOnly));
        }
    }
}
