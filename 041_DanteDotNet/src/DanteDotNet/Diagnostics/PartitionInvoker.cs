using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using Device = SolteRen.Routing.Device;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Displays the sample rate state of routing devices.
    /// </summary>
    internal static class PartitionInvoker
    {
        /// <summary>
        /// A private static Tabulator instance for routing devices.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> tabulator =
            new Tabulator<RoutingDevice>(
                new[]
                {
                    new ColumnDefinition<RoutingDevice>("name",
                        x => ((Device)x).Names),
                    ColumnDefinition<RoutingDevice>.Build("current rate",
                        x => x.SampleRateHandler.LatestStatus,
                        x => x.CurrentRate)
                },
                new[]
                {
                    ColumnDefinition<RoutingDevice>.Build("mode",
                        x => x.SampleRateHandler.LatestStatus,
                        x => x.Mode),
                    ColumnDefinition<RoutingDevice>.Build("new rate",
                        x => x.SampleRateHandler.LatestStatus,
                        x => FormatNewRate(x)),
                    ColumnDefinition<RoutingDevice>.Build("available rates",
                        x => x.SampleRateHandler.LatestStatus,
                        x => x.AvailableRates.AsString(false, false, ",", null, null))
                }
            );

        /// <summary>
        /// Retrieves the new sample rate of a given DeviceSampleRateStatus instance,
        /// or an empty string if no new rate is set.
        /// </summary>
        private static object FormatNewRate(SolteRen.ConMon.DeviceSampleRateStatus status)
        {
            // A new rate of 0 is read as no pending change, so the cell is left blank rather than
            // showing 0; for example 0 prints nothing while 96000 prints 96000.
            uint newRate = status.NewRate;
            if (newRate == 0)
            {
                return string.Empty;
            }

            return newRate;
        }

        /// <summary>
        /// Displays the information for routing devices.
        /// </summary>
        /// <param name="devices">The collection of routing devices.</param>
        /// <param name="verbose">Passed on to the tabulator.</param>
        public static void CheckComponent(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            // Only null is rejected; an empty sequence still reaches the tabulator and is printed
            // the same way.
            PriroraAssert.Assert(devices != null, "allDevices != null");
            // Every status column goes through SampleRateHandler.LatestStatus, so a device with no
            // status yet still gets a row, with those cells left to the tabulator's null handling.
            Console.WriteLine(tabulator.Tabulate(devices, verbose));
        }
    }
}
