/*
 * Prints a console table of version details for routing devices, using a shared Tabulator. The
 * table has a name column taken from Names and model, software and firmware columns, plus a second
 * group with model id, API version, uboot version and capabilities. Every column except name reads
 * from VersionsHandler.LatestStatus.
 */
using System.Collections.Generic;
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;


namespace PRIRORA.DanteDotNet.Diagnostics
{
    static class StoreType
    {
        /// <summary>
        /// The columns are split into two arrays passed separately to the Tabulator; the verbose
        /// flag given to Tabulate later goes with them.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> versionsTabulator =
            new Tabulator<RoutingDevice>(
                new[] {
                        new ColumnDefinition<RoutingDevice>("name", p => p.Names),
                        ColumnDefinition<RoutingDevice>.Build("model", p => p.VersionsHandler.LatestStatus, m => m.ModelName),
                        ColumnDefinition<RoutingDevice>.Build("s/w", p => p.VersionsHandler.LatestStatus, v => v.DanteSoftwareVersion + "." + v.DanteSoftwareVersionBuild),
                        ColumnDefinition<RoutingDevice>.Build("f/w", p => p.VersionsHandler.LatestStatus, v => v.DanteFirmwareVersion + "." + v.DanteFirmwareVersionBuild),
                }
                ,
                new[] {
                        ColumnDefinition<RoutingDevice>.Build("model id", p => p.VersionsHandler.LatestStatus, v => v.AudModelId),
                        ColumnDefinition<RoutingDevice>.Build("dapi", p => p.VersionsHandler.LatestStatus, v => v.DanteApiVersion),
                        ColumnDefinition<RoutingDevice>.Build("uboot", p => p.VersionsHandler.LatestStatus, v => v.UbootVersion),
                        ColumnDefinition<RoutingDevice>.Build("caps", p => p.VersionsHandler.LatestStatus, v => v.Capabilities),
                }
            );

        /// <summary>
        /// Builds the whole table from the device sequence and writes it as one console write.
        /// </summary>
        public static void CleanAspect(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            System.Console.WriteLine(versionsTabulator.Tabulate(devices, verbose));
        }
    }
}
