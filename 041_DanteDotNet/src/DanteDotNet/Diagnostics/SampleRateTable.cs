/*
 * Prints each device's sample-rate state to the console as a table. One static Tabulator defines
 * the columns: name and current rate in the first array, and mode, pending new rate and available
 * rates in the second. Print passes the verbose flag to Tabulate.
 */
using System;
using System.Collections.Generic;
using SolteRen;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics {
    /// <summary>
    /// Outputs device sample rate information.
    /// </summary>
    internal static class SampleRateTable {
        /// <summary>
        /// Every rate column reads SampleRateHandler.LatestStatus and projects one field from it.
        /// Unlike the srate column of the device table, these projections do no null check of their
        /// own. A NewRate of zero is shown as a blank cell instead of 0.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
            new ColumnDefinition<RoutingDevice>[] {
                new ColumnDefinition<RoutingDevice>(
                    "name", (info) => { return info.Names; }),
                ColumnDefinition<RoutingDevice>.Build(
                    "current rate",
                    (info) => { return info.SampleRateHandler.LatestStatus; },
                    status => { return status.CurrentRate; })
            },
            new ColumnDefinition<RoutingDevice>[] {
                ColumnDefinition<RoutingDevice>.Build (
                    "mode",
                    (info) => { return info.SampleRateHandler.LatestStatus; },
                    status => { return status.Mode; }),
                ColumnDefinition<RoutingDevice>.Build (
                    "new rate",
                    (info) => { return info.SampleRateHandler.LatestStatus; },
                    status => { return status.NewRate == 0 ? (object)string.Empty : status.NewRate; }),
                ColumnDefinition<RoutingDevice>.Build(
                    "available rates",
                    (info) => { return info.SampleRateHandler.LatestStatus; },
                    (info) => { return info.AvailableRates.AsString(); })
            });

        public static void Print(IEnumerable<RoutingDevice> devices, bool verbose) {
            Console.WriteLine(tabulator.Tabulate(devices, verbose));
        }
    }
}
