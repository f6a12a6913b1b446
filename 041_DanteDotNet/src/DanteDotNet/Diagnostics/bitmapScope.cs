/*
 * Prints the diagnostic counters of a set of routing devices to the console and can then reset
 * them. For each device it reads per-component counters, plus per-index counts where either is
 * nonzero, and prints them through shared static tables. It can also print every Rx and Tx
 * channel, and it always prints Rx and Tx channel totals. Device and channel figures are added
 * into running totals, which are printed as a combined summary only when more than one device was
 * given. A device's counters are reset only after they have been printed and added to the totals,
 * so the combined summary still includes them.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.Routing;
using System.Linq;
using RxChannel = SolteRen.Routing.RxChannel;
using TxChannel = SolteRen.Routing.TxChannel;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Bitmap Scope collects a number of routines to report on the diagnostic statistics that the
    /// dante framework maintains.
    /// Called those routines respond by displaying the statistics.
    /// Diagnostics are taken from both the devices, and the individual channels.
    /// data is taken from each device, and dumned before moving on to the next.
    /// Finally if multiple devices were examine a summary is added at the end
    /// If we are clearing the individual counters, do that.
    /// </summary>
    static class BitmapScope
    {

        /// <summary>
        /// Columns for one row per device component. Each lambda reads the row object when Tabulate
        /// is called, so the same static table serves every device and also the combined totals.
        /// </summary>
        private static readonly Tabulator<ComponentStatistics> componentTable = new Tabulator<ComponentStatistics>(
            new ColumnDefinition<ComponentStatistics>("component", h => h.ComponentName)
            , new ColumnDefinition<ComponentStatistics>("refresh", h => h.RefreshCount)
            , new ColumnDefinition<ComponentStatistics>("still stale", h => h.StillStaleCount)
            , new ColumnDefinition<ComponentStatistics>("marked stale", h => h.MarkedStaleCount)
            , new ColumnDefinition<ComponentStatistics>("updated", h => h.UpdatedCount)
        );

        /// <summary>
        /// Columns for receive channels, read straight from each channel's own counters rather than
        /// from a copy.
        /// </summary>
        private static readonly Tabulator<RxChannel> rxChannelTable = new Tabulator<RxChannel>(
            new ColumnDefinition<RxChannel>("channel", h => h.DebugName)
            , new ColumnDefinition<RxChannel>("marked stale", h => h.MarkedStaleCount)
            , new ColumnDefinition<RxChannel>("refreshed", h => h.RefreshPropertiesCount)
            , new ColumnDefinition<RxChannel>("found stale", h => h.FoundStaleCount)
        );

        /// <summary>
        /// Same layout as the receive table, kept separate because the column selectors are bound
        /// to the transmit channel type.
        /// </summary>
        private static readonly Tabulator<TxChannel> txChannelTable = new Tabulator<TxChannel>(
            new ColumnDefinition<TxChannel>("channel", h => h.DebugName)
            , new ColumnDefinition<TxChannel>("marked stale", h => h.MarkedStaleCount)
            , new ColumnDefinition<TxChannel>("refreshed", h => h.RefreshPropertiesCount)
            , new ColumnDefinition<TxChannel>("found stale", h => h.FoundStaleCount)
        );

        /// <summary>
        /// Rows here are ChannelSummary totals, used both for a single device and for the combined
        /// summary of all devices.
        /// </summary>
        private static readonly Tabulator<ChannelSummary> summaryTable = new Tabulator<ChannelSummary>(
            new ColumnDefinition<ChannelSummary>("summary", h => h.LabelName)
            , new ColumnDefinition<ChannelSummary>("marked stale", h => h.MarkedTotal)
            , new ColumnDefinition<ChannelSummary>("refresh", h => h.RefreshTotal)
            , new ColumnDefinition<ChannelSummary>("found stale", h => h.FoundStaleTotal)
        );

        /// <summary>
        /// Columns for per-index counts; only indices with a nonzero change or stale count ever
        /// reach this table.
        /// </summary>
        private static readonly Tabulator<IndexStatistic> indexTable = new Tabulator<IndexStatistic>(
            new ColumnDefinition<IndexStatistic>("index", h => h.Index)
            , new ColumnDefinition<IndexStatistic>("change", h => h.RefreshCount)
            , new ColumnDefinition<IndexStatistic>("marked stale", h => h.StaleCount)
        );

        /// <summary>
        /// Walks the devices in order. For each one it prints that device's tables and adds its
        /// figures into running totals. When clearCounters is true, the device and all its channels
        /// are reset once that device's output is done. showChannels only adds the two per-channel
        /// tables and does not change any totals.
        /// </summary>
        public static void GenerateToolbar(IEnumerable<RoutingDevice> devices, bool showChannels, bool clearCounters)
        {
            // Running Rx and Tx totals across all devices, printed only in the combined summary.
            ChannelSummary rxTotal = new ChannelSummary("Device Rx");
            ChannelSummary txTotal = new ChannelSummary("Device Tx");

            // One slot per DeviceComponentId, filled by casting each enum value to int. Each value
            // must therefore lie below the number of names, which means the values run from zero
            // upward without gaps.
            ComponentStatistics[] overallStats = new ComponentStatistics[Enum.GetNames(typeof(DeviceComponentId)).Length];
            foreach (object componentValue in Enum.GetValues(typeof(DeviceComponentId))) overallStats[(int)componentValue] = new ComponentStatistics(componentValue.ToString());

            // Materialises the sequence once, so the devices are enumerated a single time and
            // Count is available for the check after the loop.
            IList<RoutingDevice> deviceList = devices as IList<RoutingDevice> ?? devices.ToList();
            foreach (RoutingDevice device in deviceList)
            {

                // set all device stats
                Console.WriteLine("Statistics for device : " + device.DebugName);

                // Fresh array for each device; its slots are filled by the loop below before the
                // array is printed.
                ComponentStatistics[] deviceStats = new ComponentStatistics[Enum.GetNames(typeof(DeviceComponentId)).Length];


                // set device information
                foreach (object componentValue in Enum.GetValues(typeof(DeviceComponentId)))
                {
                    int componentNumber = (int)componentValue;
                    DeviceComponentId componentId = (DeviceComponentId)componentValue;
                    // Copies the four counters into a new row. The device is still queried
                    // separately for each counter, so the figures are read at slightly different
                    // moments.
                    deviceStats[componentNumber] = new ComponentStatistics(componentValue.ToString())
                    {
                        RefreshCount = device.ComponentRefreshCount(componentId),
                        StillStaleCount = device.ComponentStillStaleCount(componentId),
                        MarkedStaleCount = device.MarkedComponentStaleCount(componentId),
                        UpdatedCount = device.UpdateComponentCount(componentId)
                    };
                    // Scans every index up to MaxComponentIndex. For example, with
                    // MaxComponentIndex 4, where index 2 was refreshed 3 times and the other
                    // indices are all zero, exactly one IndexStatistic (2, 3, 0) is kept.
                    for (uint componentIndex = 0; componentIndex < device.MaxComponentIndex; componentIndex++)
                    {
                        uint refreshed = device.ComponentIndexRefreshCount(componentId, componentIndex);

                        uint staleMarked = device.MarkedComponentIndexStaleCount(componentId, componentIndex);

                        // Skips indices where both counts are zero, so a quiet component adds no
                        // index rows.
                        if (refreshed > 0 || staleMarked > 0)
                        {
                            deviceStats[componentNumber].IndexStatistics.Add(
                                new IndexStatistic(componentIndex, refreshed, staleMarked)
                            );
                        }
                    }

                    // add to summary data
                    overallStats[componentNumber].RefreshCount += deviceStats[componentNumber].RefreshCount;
                    // Only the four counters are added into the overall totals; the per-index
                    // lists stay per device. The sums are uint, so in the default unchecked
                    // context they wrap around if they exceed uint.MaxValue.
                    overallStats[componentNumber].StillStaleCount += deviceStats[componentNumber].StillStaleCount;
                    overallStats[componentNumber].MarkedStaleCount += deviceStats[componentNumber].MarkedStaleCount;
                    overallStats[componentNumber].UpdatedCount += deviceStats[componentNumber].UpdatedCount;

                }

                // pring device information
                Console.WriteLine(componentTable.Tabulate(deviceStats));


                // showChannels controls only printing; the channel totals below are gathered
                // either way.
                if (showChannels)
                {

                    // print channel details
                    Console.WriteLine(rxChannelTable.Tabulate(device.DeviceRxChannels.AllChannels));
                    // Printed immediately after the receive table, so each device's output keeps
                    // the same order.
                    Console.WriteLine(txChannelTable.Tabulate(device.DeviceTxChannels.AllChannels));
                }

                // print lists of change values.
                foreach (object componentValue in Enum.GetValues(typeof(DeviceComponentId)))
                {
                    // Prints an index table only for components that kept at least one nonzero
                    // index.
                    if (deviceStats[(int)componentValue].IndexStatistics.Count > 0)
                    {
                        Console.WriteLine($"index change counts for {componentValue}");
                        Console.WriteLine(indexTable.Tabulate(deviceStats[(int)componentValue].IndexStatistics));
                    }
                }


                // next add the summaries for the two channels.
                ChannelSummary rxSummary = new ChannelSummary("Device Rx");
                // Per-device totals start at zero; they use the same labels as the overall totals
                // so that both summary tables read alike.
                ChannelSummary txSummary = new ChannelSummary("Device Tx");
                {
                    // Sums every receive channel of this device and then adds the result to the
                    // overall receive total.
                    foreach (RxChannel rxChannel in device.DeviceRxChannels.AllChannels)
                    {
                        rxSummary.MarkedTotal += rxChannel.MarkedStaleCount;
                        rxSummary.RefreshTotal += rxChannel.RefreshPropertiesCount;
                        rxSummary.FoundStaleTotal += rxChannel.FoundStaleCount;
                    }

                    // add to summary collection
                    rxTotal.MarkedTotal += rxSummary.MarkedTotal;
                    rxTotal.RefreshTotal += rxSummary.RefreshTotal;
                    rxTotal.FoundStaleTotal += rxSummary.FoundStaleTotal;
                }

                {
                    // Same summation for the transmit channels, feeding txTotal.
                    foreach (TxChannel txChannel in device.DeviceTxChannels.AllChannels)
                    {
                        txSummary.MarkedTotal += txChannel.MarkedStaleCount;
                        txSummary.RefreshTotal += txChannel.RefreshPropertiesCount;
                        txSummary.FoundStaleTotal += txChannel.FoundStaleCount;
                    }
                    // add to summary collection
                    txTotal.MarkedTotal += txSummary.MarkedTotal;
                    txTotal.RefreshTotal += txSummary.RefreshTotal;
                    txTotal.FoundStaleTotal += txSummary.FoundStaleTotal;
                }

                // Print summaries for this device
                Console.WriteLine("Summary for device : " + device.DebugName);
                {
                    // Two rows, receive first and then transmit, matching the order used in the
                    // combined summary.
                    List<ChannelSummary> deviceSummary = new List<ChannelSummary> { rxSummary, txSummary };
                    Console.WriteLine(summaryTable.Tabulate(deviceSummary));

                    // Reset happens only after this device's figures are printed and added to the
                    // totals. Moving it earlier would print and add zeros.
                    if (clearCounters)
                    {
                        // clear the device counters
                        device.ResetDiagnosticCounts();

                        // reset the RX counters
                        foreach (RxChannel rxChannel in device.DeviceRxChannels.AllChannels)
                        {
                            // Each channel is reset separately, because the device-level reset
                            // call does not appear here to cover the channels.
                            rxChannel.ResetDiagnosticCounts();
                        }

                        // reset the Tx Counters
                        foreach (TxChannel txChannel in device.DeviceTxChannels.AllChannels)
                        {
                            // Transmit channels are cleared the same way, after their counts were
                            // added into txSummary.
                            txChannel.ResetDiagnosticCounts();
                        }
                    }
                }
            }

            // Only print the overall summaries if there was more than one device here.
            // If multiple devices have been examined, then pring a summary for that.  
            if (deviceList.Count > 1)
            {
                // Print overall statistics
                Console.WriteLine("Summary for specified devices");

                // devices
                Console.WriteLine(componentTable.Tabulate(overallStats));

                // Channels
                List<ChannelSummary> overallSummary = new List<ChannelSummary> { rxTotal, txTotal };
                // With one device this would repeat that device's summary, and with no devices it
                // is skipped and nothing is printed after the loop.
                Console.WriteLine(summaryTable.Tabulate(overallSummary));

            }
        }

        #region Output Objects

        // Class to keep a track of the information about a particular option 
        private class ComponentStatistics
        {
            /// <summary>
            /// Component name taken from the enum value's ToString result.
            /// </summary>
            private readonly string componentName;
            private uint refreshCount;
            private uint stillStaleCount;
            private uint markedStaleCount;
            private uint updatedCount;
            /// <summary>
            /// Created empty in the constructor and filled by GenerateToolbar. The reference cannot
            /// change, but the list's contents can.
            /// </summary>
            private readonly List<IndexStatistic> indexStatistics;


            /// <summary>
            /// Counters start at zero, so an instance can be used as an accumulator, as
            /// overallStats does.
            /// </summary>
            public ComponentStatistics(string componentName)
            {
                this.componentName = componentName;
                indexStatistics = new List<IndexStatistic>();
            }

            // Properties
            public string ComponentName => componentName;
            /// <summary>
            /// Settable so the per-device values can be assigned in an initializer and the overall
            /// values can be added to.
            /// </summary>
            public uint RefreshCount { get => refreshCount; set => refreshCount = value; }
            public uint StillStaleCount { get => stillStaleCount; set => stillStaleCount = value; }
            public uint MarkedStaleCount { get => markedStaleCount; set => markedStaleCount = value; }
            public uint UpdatedCount { get => updatedCount; set => updatedCount = value; }
            public List<IndexStatistic> IndexStatistics => indexStatistics;
        }

        // note the seperate class as the value are different and need to be summed.
        private class ChannelSummary
        {

            private readonly string labelName;
            private uint markedTotal;
            private uint refreshTotal;
            private uint foundStaleTotal;

            /// <summary>
            /// The label is fixed at construction and becomes the first column of the summary
            /// table.
            /// </summary>
            public ChannelSummary(string labelName)
            {
                this.labelName = labelName;
            }

            // Properties
            public string LabelName => labelName;
            public uint MarkedTotal { get => markedTotal; set => markedTotal = value; }
            public uint RefreshTotal { get => refreshTotal; set => refreshTotal = value; }
            public uint FoundStaleTotal { get => foundStaleTotal; set => foundStaleTotal = value; }
        }

        /// <summary>
        /// Immutable record of one component index that had nonzero activity.
        /// </summary>
        private class IndexStatistic
        {
            private readonly uint index;
            private readonly uint refreshCount;
            private readonly uint staleCount;

            /// <summary>
            /// Values are captured once at construction and do not follow later counter changes.
            /// </summary>
            public IndexStatistic(uint index, uint refreshCount, uint staleCount)
            {
                this.index = index;
                this.refreshCount = refreshCount;
                this.staleCount = staleCount;
            }

            // Properties
            public uint Index => index;
            public uint RefreshCount => refreshCount;
            public uint StaleCount => staleCount;
        }

        #endregion
    }
}
