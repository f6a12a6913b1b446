/*
 * Prints a console table of devices, showing each name and the clock source from the device's
 * latest clocking status.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class DeviceDesigner
    {
        private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
            new ColumnDefinition<RoutingDevice>("name", device => device.Names),
            ColumnDefinition<RoutingDevice>.Build("sync to external", device => device.ClockingStatusHandler.LatestStatus, s => s.ClockSource));

        public static void ReplaceBuilder(System.Collections.Generic.IEnumerable<RoutingDevice> devices, bool verbose)
        {
            PriroraAssert.Assert(devices != null, "allDevices != null");
            // A null sequence fails the assert before Tabulate builds the text, and verbose is
            // passed through unchanged.
            Console.WriteLine(tabulator.Tabulate(devices, verbose));
        }
    }
}
