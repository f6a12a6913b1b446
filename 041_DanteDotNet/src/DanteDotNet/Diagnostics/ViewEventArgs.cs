/*
 * Prints diagnostic counters for a set of routing devices to the console as tables. For each
 * device it builds one statistics row per DeviceComponentId value, plus per-index rows for indices
 * that saw activity. It optionally prints the raw Rx and Tx channel counters, then a two-row Rx/Tx
 * summary summed over that device's channels. While doing this it adds every device's figures into
 * running totals, which are printed as a combined summary only when more than one device was
 * given. When requested, each device's counters and its channels' counters are reset right after
 * that device is printed.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SolteRen.Routing;

    using PRIRORA.CmdInterp.OutputFormatting;
    using PRIRORA.DanteDotNet.Routing;

    using RxChannel = SolteRen.Routing.RxChannel;
    using TxChannel = SolteRen.Routing.TxChannel;

    internal static class ViewEventArgs
    {
        /// <summary>
        /// Column layout for the per-component table; "update" and "updated" read two different
        /// counters (UpdateCount and UpdatedCount), so the headers must stay paired with their
        /// selectors.
        /// </summary>
        private static readonly Tabulator<ComponentStatistics> componentTabulator =
            new Tabulator<ComponentStatistics>(
                new ColumnDefinition<ComponentStatistics>("component", b => b.ComponentName),

                new ColumnDefinition<ComponentStatistics>("update", b => b.UpdateCount),

                new ColumnDefinition<ComponentStatistics>("still stale", b => b.StillStaleCount),

                new ColumnDefinition<ComponentStatistics>("marked stale", b => b.MarkedStaleCount),

                new ColumnDefinition<ComponentStatistics>("updated", b => b.UpdatedCount));

        /// <summary>
        /// Rx and Tx channel tables share the same column layout but need separate instances
        /// because the row types differ.
        /// </summary>
        private static readonly Tabulator<RxChannel> rxChannelTabulator =
            new Tabulator<RxChannel>(
                new ColumnDefinition<RxChannel>("channel", b => b.DebugName),

                new ColumnDefinition<RxChannel>("marked stale", b => b.MarkedStaleCount),

                new ColumnDefinition<RxChannel>("refreshed", b => b.RefreshPropertiesCount),

                new ColumnDefinition<RxChannel>("found stale", b => b.FoundStaleCount));

        private static readonly Tabulator<TxChannel> txChannelTabulator =
            new Tabulator<TxChannel>(
                new ColumnDefinition<TxChannel>("channel", b => b.DebugName),

                new ColumnDefinition<TxChannel>("marked stale", b => b.MarkedStaleCount),

                new ColumnDefinition<TxChannel>("refreshed", b => b.RefreshPropertiesCount),

                new ColumnDefinition<TxChannel>("found stale", b => b.FoundStaleCount));

        /// <summary>
        /// Used for both the per-device summary and the multi-device totals, so both tables share
        /// headings.
        /// </summary>
        private static readonly Tabulator<ChannelSummary> summaryTabulator =
            new Tabulator<ChannelSummary>(
                new ColumnDefinition<ChannelSummary>("summary", b => b.LabelName),

                new ColumnDefinition<ChannelSummary>("marked stale", b => b.MarkedTotal),

                new ColumnDefinition<ChannelSummary>("refresh", b => b.RefreshTotal),

                new ColumnDefinition<ChannelSummary>("found stale", b => b.FoundStaleTotal));

        private static readonly Tabulator<IndexStatistic> indexTabulator =
            new Tabulator<IndexStatistic>(
                new ColumnDefinition<IndexStatistic>("index", b => b.Index),

                new ColumnDefinition<IndexStatistic>("update", b => b.UpdateCount),

                new ColumnDefinition<IndexStatistic>("marked stale", b => b.StaleCount));

        /// <summary>
        /// showChannels adds the raw per-channel tables for each device; resetCounts clears the
        /// device and channel counters after that device's output has been produced.
        /// </summary>
        public static void GenerateAssembly(IEnumerable<RoutingDevice> devices, bool showChannels, bool resetCounts)
        {
            // The over all device statistics...
            var rxTotals = new ChannelSummary("Device Rx");
            // Running totals across all devices, filled in after each device's own summary has
            // been computed.
            var txTotals = new ChannelSummary("Device Tx");

            // Arrays are sized by the number of enum names and indexed by the enum's integer
            // value, which requires DeviceComponentId values to run contiguously from 0 to count
            // minus 1.
            var componentCount = Enum.GetNames(typeof(DeviceComponentId)).Length;
            var componentTotals = new ComponentStatistics[componentCount];

            // Seed one zeroed totals entry per component so the += accumulation below starts from
            // 0.
            foreach (var component in Enum.GetValues(typeof(DeviceComponentId)))
            {
                componentTotals[(int)component] =
                    new ComponentStatistics(component.ToString());
            }

            // Materialise the sequence once so it is not enumerated again and so Count is
            // available for the multi-device check at the end.
            var deviceList = devices as IList<RoutingDevice> ?? devices.ToList();

            // Next, output each individual device
            // and their component statistics...
            foreach (var device in deviceList)
            {
                Console.WriteLine($"Statistics for device : {device.DebugName}");

                // Fresh per-device array; the totals array is kept separate because its entries
                // accumulate across devices.
                var componentStatistics = new ComponentStatistics[componentCount];

                foreach (var component in Enum.GetValues(typeof(DeviceComponentId)))
                {
                    var componentIndex = (int)component;
                    var componentId = (DeviceComponentId)component;

                    componentStatistics[componentIndex] =
                        new ComponentStatistics(component.ToString())
                            {
                                UpdateCount = device.UpdateComponentCount(componentId),
                                StillStaleCount = device.ComponentStillStaleCount(componentId),
                                MarkedStaleCount = device.MarkedComponentStaleCount(componentId),
                                UpdatedCount = device.ComponentUpdatedCount(componentId)
                            };

                    // Scans indices 0 up to MaxComponentIndex - 1 for this component.
                    for (uint index = 0; index < device.MaxComponentIndex; index++)
                    {
                        var updateCount = device.UpdateComponentIndexCount
                            (componentId, index);
                        var staleCount = device.MarkedComponentIndexStaleCount
                            (componentId, index);

                        // Indices with neither an update nor a stale mark are skipped, so only
                        // active indices produce rows and trigger the per-index table later.
                        if (updateCount <= 0 && staleCount <= 0)
                        {
                            continue;
                        }

                        componentStatistics[componentIndex].IndexStatistics.Add
                            (new IndexStatistic
                                 (index,
                                    updateCount,
                                    staleCount));
                    }

                    // Fold this device's component counts into the cross-device totals, e.g.
                    // UpdateCount 4 on one device and 6 on another gives a total of 10; the totals
                    // never receive index rows.
                    componentTotals[componentIndex].UpdateCount +=
                        componentStatistics[componentIndex].UpdateCount;

                    componentTotals[componentIndex].StillStaleCount +=
                        componentStatistics[componentIndex].StillStaleCount;

                    componentTotals[componentIndex].MarkedStaleCount +=
                        componentStatistics[componentIndex].MarkedStaleCount;

                    componentTotals[componentIndex].UpdatedCount +=
                        componentStatistics[componentIndex].UpdatedCount;
                }

                // One row per component, including components whose counts are all zero.
                Console.WriteLine(componentTabulator.Tabulate(componentStatistics));

                if (showChannels)
                {
                    Console.WriteLine(rxChannelTabulator.Tabulate(device.DeviceRxChannels.AllChannels));
                    Console.WriteLine(txChannelTabulator.Tabulate(device.DeviceTxChannels.AllChannels));
                }

                // A per-index table is printed only for components that recorded at least one
                // active index above.
                foreach (var component in Enum.GetValues(typeof(DeviceComponentId)))
                {
                    if (componentStatistics[(int)component].IndexStatistics.Count <= 0)
                    {   
                        continue;
                    }

                    Console.WriteLine($"index change counts for {component}");
                    Console.WriteLine
                        (indexTabulator.Tabulate
                             (componentStatistics[(int)component].IndexStatistics));
                }

                // Sum the counters over every Rx channel of this device, then add the sums into
                // rxTotals; for example channels with MarkedStaleCount 2 and 3 give a MarkedTotal
                // of 5.
                var deviceRx = new ChannelSummary("Device Rx");

                foreach (var channel in device.DeviceRxChannels.AllChannels)
                {
                    deviceRx.MarkedTotal += channel.MarkedStaleCount;
                    deviceRx.RefreshTotal += channel.RefreshPropertiesCount;
                    deviceRx.FoundStaleTotal += channel.FoundStaleCount;
                }

                rxTotals.MarkedTotal += deviceRx.MarkedTotal;
                rxTotals.RefreshTotal += deviceRx.RefreshTotal;
                rxTotals.FoundStaleTotal += deviceRx.FoundStaleTotal;

                // Same summation for the Tx channels, feeding txTotals.
                var deviceTx = new ChannelSummary("Device Tx");

                foreach (var channel in device.DeviceTxChannels.AllChannels)
                {
                    deviceTx.MarkedTotal += channel.MarkedStaleCount;
                    deviceTx.RefreshTotal += channel.RefreshPropertiesCount;
                    deviceTx.FoundStaleTotal += channel.FoundStaleCount;
                }

                txTotals.MarkedTotal += deviceTx.MarkedTotal;
                txTotals.RefreshTotal += deviceTx.RefreshTotal;
                txTotals.FoundStaleTotal += deviceTx.FoundStaleTotal;

                Console.WriteLine($"Summary for device : {device.DebugName}");

                var deviceSummaries = new List<ChannelSummary>
                                   {
                                       deviceRx, deviceTx
                                   };

                Console.WriteLine(summaryTabulator.Tabulate(deviceSummaries));

                // Reset runs after all of this device's tables were printed and its figures were
                // added to the totals, so output and totals reflect the counts before the reset.
                if (resetCounts)
                {
                    device.ResetDiagnosticCounts();

                    foreach (var channel in device.DeviceRxChannels.AllChannels)
                    {
                        channel.ResetDiagnosticCounts();
                    }

                    foreach (var channel in device.DeviceTxChannels.AllChannels)
                    {
                        channel.ResetDiagnosticCounts();
                    }
                }
            }

            // With zero or one device the combined summary would only repeat, or have nothing to
            // show beyond, the per-device summary, so it is skipped.
            if (deviceList.Count <= 1)
            {
                return;
            }

            Console.WriteLine("Summary for specified devices");
            Console.WriteLine
                (componentTabulator.Tabulate
                     (componentTotals));

            var totalSummaries = new List<ChannelSummary>
                                 {
                                     rxTotals,
                                     txTotals
                                 };
            Console.WriteLine(summaryTabulator.Tabulate(totalSummaries));
        }

        /// <summary>
        /// Mutable row holder for one component; per-device instances gather IndexStatistics rows
        /// while the cross-device instances only accumulate the four counters.
        /// </summary>
        private class ComponentStatistics
        {
            private readonly string componentName;

            private uint updateCount;

            private uint stillStaleCount;

            private uint markedStaleCount;

            private uint updatedCount;

            private readonly List<IndexStatistic> indexStatistics;

            public ComponentStatistics(string componentName)
            {
                this.componentName = componentName;
                indexStatistics = new List<IndexStatistic>();
            }

            public string ComponentName => componentName;

            public uint UpdateCount
            {
                get => updateCount;

                set => updateCount = value;
            }

            public uint StillStaleCount
            {
                get => stillStaleCount;

                set => stillStaleCount = value;
            }

            public uint MarkedStaleCount
            {
                get => markedStaleCount;

                set => markedStaleCount = value;
            }

            public uint UpdatedCount
            {
                get => updatedCount;

                set => updatedCount = value;
            }

            public List<IndexStatistic> IndexStatistics => indexStatistics;
        }

        /// <summary>
        /// One labelled row of summed channel counters; all totals start at zero and are built up
        /// with +=.
        /// </summary>
        private class ChannelSummary
        {
            private readonly string labelName;

            private uint markedTotal;

            private uint refreshTotal;

            private uint foundStaleTotal;

            public ChannelSummary(string labelName)
            {
                this.labelName = labelName;
            }

            public string LabelName => labelName;

            public uint MarkedTotal
            {
                get => markedTotal;

                set => markedTotal = value;
            }

            public uint RefreshTotal
            {
                get => refreshTotal;

                set => refreshTotal = value;
            }

            public uint FoundStaleTotal
            {
                get => foundStaleTotal;

                set => foundStaleTotal = value;
            }
        }

        /// <summary>
        /// Immutable snapshot of one active component index, created only when its update or stale
        /// count is non-zero.
        /// </summary>
        private class IndexStatistic
        {
            private readonly uint index;

            private readonly uint updateCount;

            private readonly uint staleCount;

            public IndexStatistic(
                uint index,
                uint updateCount,
                uint staleCount)
            {
                this.index = index;
                this.updateCount = updateCount;
                this.staleCount = staleCount;
            }

            public uint Index => index;

            public uint UpdateCount => updateCount;

            public uint StaleCount => staleCount;
        }
    }
}
