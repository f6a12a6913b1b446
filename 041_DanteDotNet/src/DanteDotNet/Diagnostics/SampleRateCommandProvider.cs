/*
 * Prints a console table of each device's sample rate status: current rate, mode, pending new rate
 * and available rates. Each column reads the device's latest sample rate status and projects one
 * field from it. PrintSampleRates hands the devices and the verbose flag to the static tabulator
 * and writes the result.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.UtilsLib;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class SampleRateCommandProvider
    {
        private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>
        (
            new ColumnDefinition<RoutingDevice>("name", p => p.Names),
            ColumnDefinition<RoutingDevice>.Build("current rate", p => p.SampleRateHandler.LatestStatus, r => r.CurrentRate),
            ColumnDefinition<RoutingDevice>.Build("mode", p => p.SampleRateHandler.LatestStatus, r => r.Mode),
            ColumnDefinition<RoutingDevice>.Build("new rate", p => p.SampleRateHandler.LatestStatus, r => GetNewRate(r)),
            ColumnDefinition<RoutingDevice>.Build("available rates", p => p.SampleRateHandler.LatestStatus, r => r.AvailableRates.AsString(false, false, ","))
        );

        /// <summary>
        /// A NewRate of 0 gives an empty cell, so a pending 48000 prints as a number while 0 prints
        /// nothing. The object cast unifies the two branch types.
        /// </summary>
        private static object GetNewRate(DeviceSampleRateStatus status)
        {
            var newr = status.NewRate;
            return newr == 0 ? string.Empty : (object)newr;
        }

        public static void PrintSampleRates(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            Console.WriteLine(tabulator.Tabulate(devices, verbose));
        }
    }
}
