using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Helper class for command that prints the preferred master setting of devices.
    /// </summary>
    internal static class PreferredMasterPrinter
    {
        /// <summary>
        /// Print the name and the preferred master setting for each device.
        /// </summary>
        public static void Print(IEnumerable<RoutingDevice> devices, bool showDetail)
        {
            // A null sequence is asserted against here instead of being turned into an empty
            // table.
            PriroraAssert.Assert(devices != null, "allDevices != null");

            Console.WriteLine(PreferredMasterPrinter.tabulator.Tabulate(devices, showDetail));
        }

        private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
            new ColumnDefinition<RoutingDevice>("name", device => device.Names),
            ColumnDefinition<RoutingDevice>.Build<ClockingStatus>("preferred master", device => device.ClockingStatusHandler.LatestStatus, status => status.PreferredMaster));
    }
}
