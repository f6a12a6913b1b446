using SolteRen.Common;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.ConMon;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Contains the implementation of the diagnostic command that shows the
    /// preferred master setting of Dante devices.
    /// </summary>
    internal static class PreferredMasterTable
    {
        // Tabulator.  This defines overall table structure.
        private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
            new ColumnDefinition<RoutingDevice>("name", f => f.Names),
            ColumnDefinition<RoutingDevice>.Build<ClockingStatus>("preferred master",
            f => f.ClockingStatusHandler.LatestStatus,
            pm => pm.PreferredMaster));

        /// <summary>
        /// verbose is passed through to the tabulator unchanged.
        /// </summary>
        public static void Print(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            // Null devices fail the assertion. An empty sequence simply prints a table with no
            // device rows.
            PriroraAssert.Assert(devices != null, "allDevices != null");

            System.Console.WriteLine(PreferredMasterTable.tabulator.Tabulate(devices, verbose));
        }
    }
}
