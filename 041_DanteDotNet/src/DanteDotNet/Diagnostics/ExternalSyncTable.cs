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
    /// external clock sync source of Dante devices.
    /// </summary>
    static class ExternalSyncTable
    {
        // Tabulator.  This defines overall table structure.
        private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
            new ColumnDefinition<RoutingDevice>("name", f => f.Names),
            ColumnDefinition<RoutingDevice>.Build<ClockingStatus>("sync to external", 
            f => f.ClockingStatusHandler.LatestStatus,
            s => s.ClockSource));

        /// <summary>
        /// verbose is passed through to the tabulator unchanged.
        /// </summary>
        public static void Print(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            // A null sequence is treated as a caller error. An empty sequence is fine and yields a
            // table with no device rows.
            PriroraAssert.Assert(devices != null, "allDevices != null");

            System.Console.WriteLine(ExternalSyncTable.tabulator.Tabulate(devices, verbose));
        }
    }
}
