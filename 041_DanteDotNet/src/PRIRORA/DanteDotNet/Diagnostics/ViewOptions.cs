/*
 * Prints a two-column table of each routing device's name and the ClockSource value from its
 * latest clocking status, shown under the heading "sync to external".
 */
using System;
using System.Collections.Generic;
using SolteRen.ConMon;
using SolteRen.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
using OutputHelper = System.Console;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class ViewOptions
    {
        /// <summary>
        /// Built once and shared by every call to ReplaceDomain.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> clockSourceTable =
            new Tabulator<RoutingDevice>(
                new ColumnDefinition<RoutingDevice>("name",
                    device => device.Names
                ),
                ColumnDefinition<RoutingDevice>.Build("sync to external",
                    device => device.ClockingStatusHandler.LatestStatus,
                    status => status.ClockSource
                )
            );

        public static void ReplaceDomain(
            IEnumerable<RoutingDevice> allDevices,
            bool asciiOnly)
        {
            // A null sequence fails this assertion before Tabulate is reached; asciiOnly passes
            // through unchanged.
            PriroraAssert.Assert(allDevices != null, "allDevices != null");

            OutputHelper.WriteLine(clockSourceTable.Tabulate(allDevices, asciiOnly));
        }
    }
}
