/*
 * Prints a sample rate table for routing devices and is called when the Devices command gets its
 * samplerate switch. Every column except the name reads the device's
 * SampleRateHandler.LatestStatus. The current rate is in the short column set, while mode, pending
 * new rate and available rates are in the longer set. PublishSelection passes the verbose flag on
 * to Tabulate.
 */
using System;
using System.Collections.Generic;
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
using static System.Console;
namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Types for printing reports about devices' basic sample rate support.
    /// </summary>
    internal static class DirectoryTable
    {
        /// <summary>
        /// Static and built once; each Build column fetches LatestStatus first and then reads one
        /// property of it.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> sampleRateTable =
            new Tabulator<RoutingDevice>(
                new ColumnDefinition<RoutingDevice>[]
                {
                    new ColumnDefinition<RoutingDevice>("name",
                        device => device.Names),
                    ColumnDefinition<RoutingDevice>.Build("current rate",
                        device => device.SampleRateHandler.LatestStatus,
                        status => status.CurrentRate)
                },
                new ColumnDefinition<RoutingDevice>[]
                {
                    ColumnDefinition<RoutingDevice>.Build("mode",
                        device => device.SampleRateHandler.LatestStatus, status => status.Mode),
                    ColumnDefinition<RoutingDevice>.Build("new rate",
                        device => device.SampleRateHandler.LatestStatus, status =>
                        {
                            uint newRate = status.NewRate;
                            // A new rate of 0 is shown as an empty cell; the cast to object gives
                            // both branches of the conditional one type, so a non-zero uint is
                            // boxed.
                            return newRate == 0 ? (object)string.Empty : newRate;
                        }),
                    ColumnDefinition<RoutingDevice>.Build("available rates",
                        device => device.SampleRateHandler.LatestStatus, status => status.AvailableRates.AsString(false))
                }
            );

        /// <summary>
        /// Displays a list of each device and its sample rate status.
        /// </summary>
        /// <param name="allDevices">Enumerates the devices to display.</param>
        /// <param name="showVerbose">If true, displays Verbose sample rates information for each device.</param>
        public static void PublishSelection(IEnumerable<RoutingDevice> allDevices,
            bool showVerbose)
        {
            // Precondition: the device sequence must not be null.
            PriroraAssert.Assert(allDevices != null, "allDevices != null");

            Console.WriteLine(sampleRateTable.Tabulate(allDevices, showVerbose));
        }
    }
}
