/*
 * Prints a console table of device identity and version details, with each column read from the
 * device's latest manufacturer-versions status. The columns come in two groups given to one
 * Tabulator, and the verbose flag passed to UncheckStream goes straight on to Tabulate.
 */
using System;
using System.Collections.Generic;
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class EditorFactory
    {
        /// <summary>
        /// The first group holds name, model and manufacturer. The second holds version numbers,
        /// the manufacturer ID, the serial and the capabilities.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
            new[]
            {
                new ColumnDefinition<RoutingDevice>("name", device => device.Names),

                ColumnDefinition<RoutingDevice>.Build("model", device => device.ManufacturerVersionsHandler.LatestStatus, s => s.ModelName),
                ColumnDefinition<RoutingDevice>.Build("manf", device => device.ManufacturerVersionsHandler.LatestStatus, s => s.ManufacturerName),
            },
            new[]
            {
                ColumnDefinition<RoutingDevice>.Build("model ver", device => device.ManufacturerVersionsHandler.LatestStatus, s => s.ModelVersionString),
                ColumnDefinition<RoutingDevice>.Build("manf id", device => device.ManufacturerVersionsHandler.LatestStatus, s => s.ManufacturerId),
                ColumnDefinition<RoutingDevice>.Build("s/w", device => device.ManufacturerVersionsHandler.LatestStatus, s => s.SoftwareVersion + " " + s.SoftwareVersionBuild),
                ColumnDefinition<RoutingDevice>.Build("f/w", device => device.ManufacturerVersionsHandler.LatestStatus, s => s.FirmwareVersion + " " + s.FirmwareVersionBuild),
                ColumnDefinition<RoutingDevice>.Build("serial id", device => device.ManufacturerVersionsHandler.LatestStatus, s => s.SerialId),
                ColumnDefinition<RoutingDevice>.Build("caps", device => device.ManufacturerVersionsHandler.LatestStatus, s => s.Capabilities),
            });

        /// <summary>
        /// The whole table is written in a single WriteLine, so the output for all devices appears
        /// together.
        /// </summary>
        public static void UncheckStream(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            Console.WriteLine(tabulator.Tabulate(devices, verbose));
        }
    }
}
