/*
 * Prints a sample-rate table for routing devices. Every column except name reads the device's
 * SampleRateHandler.LatestStatus and takes one field from it. Print asserts that the sequence is
 * not null, then passes it and the verbose flag to the static Tabulator and writes the result.
 */
using System;
using System.Collections.Generic;
using ColumnDefinition = PRIRORA.CmdInterp.OutputFormatting.ColumnDefinition<PRIRORA.DanteDotNet.Routing.RoutingDevice>;
using DanteDevice = SolteRen.Routing.Device;
using DeviceSampleRateStatus = SolteRen.ConMon.DeviceSampleRateStatus;
using EnumerableExtensions = PRIRORA.UtilsLib.EnumerableExtensions;
using RoutingDevice = PRIRORA.DanteDotNet.Routing.RoutingDevice;
using PriroraAssert = PRIRORA.UtilsLib.PriroraAssert;
using Tabulator = PRIRORA.CmdInterp.OutputFormatting.Tabulator<PRIRORA.DanteDotNet.Routing.RoutingDevice>;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class SampleRatePrinter
    {
        /// <summary>
        /// Current rate sits with the name in the first column array; mode, new rate and available
        /// rates are in the second. The available rates are cast to uint values and joined with
        /// commas.
        /// </summary>
        private static readonly Tabulator table = new Tabulator(
            new[]
            {
                new ColumnDefinition("name", device => ((DanteDevice)device).Names),
                ColumnDefinition.Build<DeviceSampleRateStatus>("current rate",
                    device => device.SampleRateHandler.LatestStatus, status => status.CurrentRate, null),
            },
            new[]
            {
                ColumnDefinition.Build<DeviceSampleRateStatus>("mode",
                    device => device.SampleRateHandler.LatestStatus, status => status.Mode, null),
                ColumnDefinition.Build<DeviceSampleRateStatus>("new rate",
                    device => device.SampleRateHandler.LatestStatus, GetNewRate, null),
                ColumnDefinition.Build<DeviceSampleRateStatus>("available rates",
                    device => device.SampleRateHandler.LatestStatus,
                    status => EnumerableExtensions.AsString<uint>((IEnumerable<uint>)status.AvailableRates, false, false, ","),
                    null),
            });

        /// <summary>
        /// A NewRate of zero is shown as an empty cell rather than 0. Any other value, for example
        /// 48000, is returned as the number itself.
        /// </summary>
        private static object GetNewRate(DeviceSampleRateStatus status)
        {
            var newRate = status.NewRate;

            if (newRate == 0)
            {
                return string.Empty;
            }

            return newRate;
        }

        public static void Print(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            PriroraAssert.Assert(devices != null, "allDevices != null");

            System.Console.WriteLine(table.Tabulate(devices, verbose));
        }
    }
}
