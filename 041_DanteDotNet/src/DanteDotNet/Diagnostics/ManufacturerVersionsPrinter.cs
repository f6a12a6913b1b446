/*
 * Prints manufacturer and version details of routing devices to the console as a table through one
 * static Tabulator. Print hands the whole sequence and the verbose flag to Tabulate and writes the
 * resulting string in one call; the columns are built once, when the class is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    static class ManufacturerVersionsPrinter
    {
        #region Output Formatters

        /// <summary>
        /// Except for the name column, each column reads the device's
        /// ManufacturerVersionsHandler.LatestStatus and picks one field from it. In the s/w and f/w
        /// columns a null version becomes an empty string, so build 12 with no version shows as "
        /// 12".
        /// </summary>
        private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
            new[]
            {
                new ColumnDefinition<RoutingDevice>("name", l => l.Names),
                ColumnDefinition<RoutingDevice>.Build("model", l => l.ManufacturerVersionsHandler.LatestStatus, l => l.ModelName),
                ColumnDefinition<RoutingDevice>.Build("manf", l => l.ManufacturerVersionsHandler.LatestStatus, l => l.ManufacturerName),
            },
            new []
            {
                ColumnDefinition<RoutingDevice>.Build("model ver", l => l.ManufacturerVersionsHandler.LatestStatus, l => l.ModelVersionString),
                ColumnDefinition<RoutingDevice>.Build("manf id", l => l.ManufacturerVersionsHandler.LatestStatus, l => l.ManufacturerId),
                ColumnDefinition<RoutingDevice>.Build("s/w", l => l.ManufacturerVersionsHandler.LatestStatus,
                    d => d.SoftwareVersion?.ToString() + " " + d.SoftwareVersionBuild.ToString()),
                ColumnDefinition<RoutingDevice>.Build("f/w", l => l.ManufacturerVersionsHandler.LatestStatus, 
                    d => d.FirmwareVersion?.ToString() + " " + d.FirmwareVersionBuild.ToString()),
                ColumnDefinition<RoutingDevice>.Build("serial id", l => l.ManufacturerVersionsHandler.LatestStatus, l => l.SerialId),
                ColumnDefinition<RoutingDevice>.Build("caps", l => l.ManufacturerVersionsHandler.LatestStatus, l => l.Capabilities),
            });
    
        #endregion

	    public static void Print(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            Console.WriteLine(ManufacturerVersionsPrinter.tabulator.Tabulate(devices, verbose));
        }
    }
}
