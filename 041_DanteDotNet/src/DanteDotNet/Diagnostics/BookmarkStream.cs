/*
 * Prints a console table of routing devices, showing their names and the preferred master read
 * from each device's latest clocking status. The table layout is built once in a static field and
 * reused on every call.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;



using SolteRen.Routing;


namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class BookmarkStream
    {
        /// <summary>
        /// Build takes two selectors: the first reaches a device's latest clocking status and the
        /// second reads the preferred master from it.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> table = new Tabulator<RoutingDevice>(
                                                    new ColumnDefinition<RoutingDevice>(
                                                      "name", c => c.Names
                                                    ),
                                                    ColumnDefinition<RoutingDevice>.Build(
                                                      "preferred master", d => d.ClockingStatusHandler.LatestStatus, c => c.PreferredMaster
                                                    )
                                                );

        public static void AddCommand(IEnumerable<RoutingDevice> allDevices, bool verbose)
        {
            PriroraAssert.Assert(allDevices != null, "allDevices != null");

            Console.WriteLine(table.Tabulate(allDevices, verbose));
        }
    }
}
