using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Helper class for command that prints whether devices sync to an external clock.
    /// </summary>
    internal static class ClockSourcePrinter
    {
        #region Static functions

        /// <summary>
        /// Print the name and the clock source for each device.
        /// </summary>
        public static void Print(IEnumerable<RoutingDevice> devices, bool showDetail)
        {
            // A null sequence is asserted against here instead of being turned into an empty
            // table.
            PriroraAssert.Assert(devices != null, "allDevices != null");

            Console.WriteLine(ClockSourcePrinter.tabulator.Tabulate(devices, showDetail));
        }
        #endregion

        #region Fields

        private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
            new ColumnDefinition<RoutingDevice>("name", device => device.Names),
            ColumnDefinition<RoutingDevice>.Build<ClockingStatus>("sync to external", device => device.ClockingStatusHandler.LatestStatus, status => status.ClockSource));
        #endregion
    }
}
