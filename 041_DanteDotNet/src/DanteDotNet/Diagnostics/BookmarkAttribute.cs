using System;
using System.Collections.Generic;

using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Handles conversion of info about devices to string that is to be displayed
    /// inside library event that occurs when user requests info about Dante device sample rates.
    /// </summary>
    internal static class BookmarkAttribute
    {
        /// <summary>
        /// <see cref="Tabulator{T}"/> used to build formatted output that concerns
        /// rendering of information about sample rates of known devices.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
            fixedColumns: new ColumnDefinition<RoutingDevice>[]
            {
                new ColumnDefinition<RoutingDevice>(
                    columnHeading: "name",
                    selectValue: telephony => telephony.Names),
                ColumnDefinition<RoutingDevice>.Build(
                    columnHeading: "current rate",
                    selectValue: telephony => telephony.SampleRateHandler.LatestStatus,
                    selectCommonValue: status => status.CurrentRate),
            },
            dynamicColumns: new ColumnDefinition<RoutingDevice>[]
            {
                ColumnDefinition<RoutingDevice>.Build(
                    columnHeading: "mode",
                    selectValue: telephony => telephony.SampleRateHandler.LatestStatus,
                    selectCommonValue: status => status.Mode),
                ColumnDefinition<RoutingDevice>.Build(
                    columnHeading: "new rate",
                    selectValue: telephony => telephony.SampleRateHandler.LatestStatus,
                    selectCommonValue: status => GetNewRate(status)),
                ColumnDefinition<RoutingDevice>.Build(
                    columnHeading: "available rates",
                    selectValue: telephony => telephony.SampleRateHandler.LatestStatus,
                    selectCommonValue: status => status.AvailableRates.AsString()),
            });

        /// <summary>
        /// Gets the new sample rate of the device the <paramref name="status"/> belongs to.
        /// </summary>
        /// <param name="status">The status belonging to a device.</param>
        /// <returns>
        /// The new sample rate of the device the <paramref name="status"/> belongs to;
        /// or an empty string, if the new rate is zero.
        /// </returns>
        private static object GetNewRate(DeviceSampleRateStatus status)
        {
            uint sampleRate = status.NewRate;
            // Zero is the value for no pending rate change, so it prints as a blank cell rather
            // than 0. The uint is boxed through object so both branches of the conditional share
            // one type.
            return sampleRate == 0 ? string.Empty : (object)sampleRate;
        }

        /// <summary>
        /// Handles querying of information about sample rates of all known Dante devices.
        /// </summary>
        /// <param name="allDevices">
        /// Collection of the devices to query information about sample rates.
        /// This parameter must not be <c>null</c>.
        /// </param>
        public static void BuildAssistant(IEnumerable<RoutingDevice> allDevices, bool verbose)
        {
            // Checked up front so a null collection is reported by the assertion with a clear
            // message instead of failing inside Tabulate.
            PriroraAssert.Assert(
                condition: allDevices != null,
                userMessage: $"{nameof(allDevices)} != null");
            // Without verbose only the name and current rate are shown; verbose adds mode, new
            // rate and available rates.
            Console.WriteLine(tabulator.Tabulate(allDevices, verbose));
        }
    }
}
