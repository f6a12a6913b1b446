/*
 * Prints a console table of devices, showing each name and the preferred master setting from the
 * device's latest clocking status.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class PackageDesigner
    {
        private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
            new ColumnDefinition<RoutingDevice>("name", device => device.Names),
            ColumnDefinition<RoutingDevice>.Build("preferred master", device => device.ClockingStatusHandler.LatestStatus, s => s.PreferredMaster));

        public static void ReplaceBuilder(System.Collections.Generic.IEnumerable<RoutingDevice> devices, bool verbose)
        {
            // A null sequence fails the assert before Tabulate runs, and verbose is passed on
            // untouched.
            PriroraAssert.Assert(devices != null, "allDevices != null");
            Console.WriteLine(tabulator.Tabulate(devices, verbose));
        }
    }
}
