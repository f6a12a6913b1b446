/*
 * Prints a two-column table of each routing device's name and the PreferredMaster value from its
 * latest clocking status.
 */
using System;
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
    internal static class ToolbarType
    {
        /// <summary>
        /// Built once and reused on every call; the second column reads
        /// ClockingStatusHandler.LatestStatus for each device.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> preferredMasterTable =
            new Tabulator<RoutingDevice>(
                new ColumnDefinition<RoutingDevice>("name",
                    device => device.Names
                ),
                ColumnDefinition<RoutingDevice>.Build("preferred master",
                    device => device.ClockingStatusHandler.LatestStatus,
                    status => status.PreferredMaster
                )
            );

        public static void ReplaceDomain(
            IEnumerable<RoutingDevice> allDevices,
            bool asciiOnly)
        {
            // A null sequence trips this assertion before any table is drawn.
            PriroraAssert.Assert(allDevices != null, "allDevices != null");

            OutputHelper.WriteLine(preferredMasterTable.Tabulate(allDevices, asciiOnly));
        }
    }
}
