/*
 * Prints a console table of routing devices showing each name and, under the heading "sync to
 * external", the clock source from the device's latest clocking status.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp.OutputFormatting;
    using SolteRen.ConMon;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    internal static class OutlineLayout
    {
        private static readonly Tabulator<RoutingDevice> deviceTable =
            new Tabulator<RoutingDevice>(
                new ColumnDefinition<RoutingDevice>(
                    "name",
                    device => device.Names),
                ColumnDefinition<RoutingDevice>.Build<ClockingStatus>(
                    "sync to external",
                    device => device.ClockingStatusHandler.LatestStatus,
                    status => status.ClockSource));

        public static void SaveStream(IEnumerable<RoutingDevice> allDevices, bool verbose)
        {
            // Asserts that the device sequence is not null before tabulating; the verbose flag is
            // passed through to the table unchanged.
            PriroraAssert.Assert(allDevices != null, "allDevices != null");
            Console.WriteLine(OutlineLayout.deviceTable.Tabulate(allDevices, verbose));
        }
    }
}
