/*
 * Prints diagnostic counters for a set of routing devices to the console as tables and can clear
 * them afterwards. For each device it builds one ComponentStatistics row per DeviceComponentId
 * value, with entries for each index whose counts are nonzero. It then prints the component table,
 * the optional Rx and Tx channel tables and a table for each component that has index entries.
 * Next it sums the channel counters into Rx and Tx ChannelSummary rows. Each device's figures are
 * also added into running totals, which are printed as a combined summary only when more than one
 * device was given. The private classes are row holders for the static Tabulator instances, which
 * map each row to its column values.
 */
using System.Collections.Generic;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class FormConverter
    {
        /// <summary>
        /// showChannels adds the per-channel tables and resetCounts clears the device and channel
        /// counters after reporting. A device is reset only after its figures have been printed and
        /// added to the totals, so the combined summary holds the counts as they were before any
        /// reset.
        /// </summary>
        public static void DisposeFunction(IEnumerable<RoutingDevice> devices,
            bool showChannels, bool resetCounts)
        {
            // Running totals across all devices, filled in after each device's channel summaries
            // are computed.
            var rxTotals = new ChannelSummary("Device Rx");
            var txTotals = new ChannelSummary("Device Tx");

            // Arrays are sized by the number of enum names and indexed by the cast enum value, so
            // this needs the DeviceComponentId values to run from zero with no gaps; for example
            // values 0, 1 and 2 give a three-slot array.
            var totalsByComponent = new ComponentStatistics[DeviceComponentId.GetNames(typeof(DeviceComponentId)).Length];
            foreach (DeviceComponentId componentId in DeviceComponentId.GetValues(typeof(DeviceComponentId)))
                totalsByComponent[(int)componentId] = new ComponentStatistics(componentId.ToString());

            // Turns the sequence into a list once so it is enumerated a single time and Count is
            // available for the final check; a list or array passed in is used as it is.
            var deviceList = devices as IList<RoutingDevice> ?? devices.ToList();
            foreach (var device in deviceList)
            {
                System.Console.WriteLine("Statistics for device : " + device.DebugName);

                // Created fresh for each device so its tables hold only this device's counts.
                var deviceStats = new ComponentStatistics[DeviceComponentId.GetNames(typeof(DeviceComponentId)).Length];
                foreach (DeviceComponentId componentId in DeviceComponentId.GetValues(typeof(DeviceComponentId)))
                {
                    var componentIndex = (int)componentId;
                    // The component-level counts come straight from the device's per-component
                    // counters.
                    deviceStats[componentIndex] = new ComponentStatistics(componentId.ToString())
                    {
                        UpdateCount = device.UpdateComponentCount(componentId),
                        StillStaleCount = device.ComponentStillStaleCount(componentId),
                        MarkedStaleCount = device.MarkedComponentStaleCount(componentId),
                        UpdatedCount = device.ComponentUpdatedCount(componentId)
                    };
                    // Scans every index below MaxComponentIndex and keeps only indices with a
                    // nonzero count. For example, with MaxComponentIndex 4 and only index 2
                    // updated, the list gets one entry for index 2; with MaxComponentIndex 0 the
                    // list stays empty.
                    for (uint i = 0; i < device.MaxComponentIndex; i++)
                    {
                        var updateCount = device.UpdateComponentIndexCount(componentId, i);
                        var staleCount = device.MarkedComponentIndexStaleCount(componentId, i);
                        if (updateCount > 0 || staleCount > 0)
                            deviceStats[componentIndex].IndexStatistics
                                .Add(
                                    new IndexStatistic(i, updateCount, staleCount));
                    }

                    {
                        // Adds into the cross-device totals; the counters are uint, so in the
                        // default unchecked context a sum past uint.MaxValue wraps around.
                        totalsByComponent[componentIndex].UpdateCount += deviceStats[componentIndex].UpdateCount;
                        totalsByComponent[componentIndex].StillStaleCount += deviceStats[componentIndex].StillStaleCount;
                        totalsByComponent[componentIndex].MarkedStaleCount += deviceStats[componentIndex].MarkedStaleCount;
                        totalsByComponent[componentIndex].UpdatedCount += deviceStats[componentIndex].UpdatedCount;
                    }
                }

                System.Console.WriteLine(componentTabulator.Tabulate(deviceStats, false));

                if (showChannels)
                {
                    // The channel tables list every channel, including channels whose counts are
                    // zero, unlike the index tables.
                    System.Console.WriteLine(rxChannelTabulator.Tabulate(device.DeviceRxChannels.AllChannels, false));
                    System.Console.WriteLine(txChannelTabulator.Tabulate(device.DeviceTxChannels.AllChannels, false));
                }

                // Index tables are printed only for components whose scan found at least one
                // nonzero index.
                foreach (DeviceComponentId componentId in DeviceComponentId.GetValues(typeof(DeviceComponentId)))
                    if (deviceStats[(int)componentId].IndexStatistics.Count > 0)
                    {
                        System.Console.WriteLine(string.Format("index change counts for {0}", componentId));
                        System.Console.WriteLine(indexTabulator.Tabulate(deviceStats[(int)componentId].IndexStatistics, false));
                    }

                {
                    // Summed from the channel counters, not from the device component counts
                    // above.
                    var rxSummary = new ChannelSummary("Device Rx");
                    foreach (var channel in device.DeviceRxChannels.AllChannels)
                    {
                        rxSummary.MarkedTotal += channel.MarkedStaleCount;
                        rxSummary.RefreshTotal += channel.RefreshPropertiesCount;
                        rxSummary.FoundStaleTotal += channel.FoundStaleCount;
                    }

                    // Both the Rx and the Tx sums must be added to the totals before the reset
                    // below clears the channel counters.
                    rxTotals.MarkedTotal += rxSummary.MarkedTotal;
                    rxTotals.RefreshTotal += rxSummary.RefreshTotal;
                    rxTotals.FoundStaleTotal += rxSummary.FoundStaleTotal;
                    {
                        var txSummary = new ChannelSummary("Device Tx");
                        foreach (var channel in device.DeviceTxChannels.AllChannels)
                        {
                            txSummary.MarkedTotal += channel.MarkedStaleCount;
                            txSummary.RefreshTotal += channel.RefreshPropertiesCount;
                            txSummary.FoundStaleTotal += channel.FoundStaleCount;
                        }

                        txTotals.MarkedTotal += txSummary.MarkedTotal;
                        txTotals.RefreshTotal += txSummary.RefreshTotal;
                        txTotals.FoundStaleTotal += txSummary.FoundStaleTotal;

                        System.Console.WriteLine("Summary for device : " + device.DebugName);
                        // Two rows for this device, Rx first and then Tx.
                        var deviceSummaries = new List<ChannelSummary> { rxSummary, txSummary };
                        System.Console.WriteLine(summaryTabulator.Tabulate(deviceSummaries, false));

                        // The reset comes last so the tables and totals above already hold this
                        // device's counts; clearing earlier would print and sum zeros.
                        if (resetCounts)
                        {
                            device.ResetDiagnosticCounts();
                            foreach (var rxChannel in device.DeviceRxChannels.AllChannels)
                                rxChannel.ResetDiagnosticCounts();
                            foreach (var txChannel in device.DeviceTxChannels.AllChannels)
                                txChannel.ResetDiagnosticCounts();
                        }
                    }
                }
            }

            // With zero or one device the combined summary is skipped, since it would be empty or
            // would repeat the single device's figures.
            if (deviceList.Count <= 1) return;

            System.Console.WriteLine("Summary for specified devices");
            // These total rows never get index entries, so no index tables are printed for the
            // combined summary.
            System.Console.WriteLine(componentTabulator.Tabulate(totalsByComponent, false));
            var totals = new List<ChannelSummary>
                { rxTotals, txTotals };
            System.Console.WriteLine(summaryTabulator.Tabulate(totals, false));
        }

        /// <summary>
        /// Mutable row for one component. The counters are set by the object initializer and added
        /// to for the totals, and the index list is exposed directly so that callers append to it.
        /// </summary>
        private class ComponentStatistics
        {
            private readonly string name;
            private readonly List<IndexStatistic> indexStatistics;
            private uint updateCount;
            private uint stillStaleCount;
            private uint markedStaleCount;
            private uint updatedCount;

            public ComponentStatistics(string name)
            {
                this.name = name;
                indexStatistics = new List<IndexStatistic>();
            }

            public string ComponentName => name;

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
        /// Row of summed channel counters under a fixed label.
        /// </summary>
        private class ChannelSummary
        {
            private readonly string label;
            private uint markedTotal;
            private uint refreshTotal;
            private uint foundStaleTotal;

            public ChannelSummary(string label)
            {
                this.label = label;
            }

            public string LabelName => label;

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
        /// Immutable row for one component index that has a nonzero count.
        /// </summary>
        private class IndexStatistic
        {
            private readonly uint index;
            private readonly uint updateCount;
            private readonly uint staleCount;

            public IndexStatistic(uint index, uint updateCount, uint staleCount)
            {
                this.index = index;
                this.updateCount = updateCount;
                this.staleCount = staleCount;
            }

            public uint Index => index;

            public uint UpdateCount => updateCount;

            public uint StaleCount => staleCount;
        }

        /// <summary>
        /// Built once when the type is initialized and shared by all calls; each column pairs a
        /// heading with a selector that is applied to each row.
        /// </summary>
        private static readonly Tabulator<ComponentStatistics> componentTabulator = new Tabulator<ComponentStatistics>(
            new[]
            {
                new ColumnDefinition<ComponentStatistics>("component",
                    s => s.ComponentName),
                new ColumnDefinition<ComponentStatistics>("update",
                    s => s.UpdateCount),
                new ColumnDefinition<ComponentStatistics>("still stale",
                    s => s.StillStaleCount),
                new ColumnDefinition<ComponentStatistics>("marked stale",
                    s => s.MarkedStaleCount),
                new ColumnDefinition<ComponentStatistics>("updated",
                    s => s.UpdatedCount)
            });

        /// <summary>
        /// The Rx and Tx channel tables use the same headings and differ only in the channel type.
        /// </summary>
        private static readonly Tabulator<SolteRen.Routing.RxChannel> rxChannelTabulator = new Tabulator<SolteRen.Routing.RxChannel>(
            new[]
            {
                new ColumnDefinition<SolteRen.Routing.RxChannel>("channel",
                    c => c.DebugName),
                new ColumnDefinition<SolteRen.Routing.RxChannel>("marked stale",
                    c => c.MarkedStaleCount),
                new ColumnDefinition<SolteRen.Routing.RxChannel>("refreshed",
                    c => c.RefreshPropertiesCount),
                new ColumnDefinition<SolteRen.Routing.RxChannel>("found stale",
                    c => c.FoundStaleCount)
            });

        private static readonly Tabulator<SolteRen.Routing.TxChannel> txChannelTabulator = new Tabulator<SolteRen.Routing.TxChannel>(
            new[]
            {
                new ColumnDefinition<SolteRen.Routing.TxChannel>("channel",
                    c => c.DebugName),
                new ColumnDefinition<SolteRen.Routing.TxChannel>("marked stale",
                    c => c.MarkedStaleCount),
                new ColumnDefinition<SolteRen.Routing.TxChannel>("refreshed",
                    c => c.RefreshPropertiesCount),
                new ColumnDefinition<SolteRen.Routing.TxChannel>("found stale",
                    c => c.FoundStaleCount)
            });

        private static readonly Tabulator<ChannelSummary> summaryTabulator = new Tabulator<ChannelSummary>(
            new[]
            {
                new ColumnDefinition<ChannelSummary>("summary",
                    s => s.LabelName),
                new ColumnDefinition<ChannelSummary>("marked stale",
                    s => s.MarkedTotal),
                new ColumnDefinition<ChannelSummary>("refresh",
                    s => s.RefreshTotal),
                new ColumnDefinition<ChannelSummary>("found stale",
                    s => s.FoundStaleTotal)
            });

        private static readonly Tabulator<IndexStatistic> indexTabulator = new Tabulator<IndexStatistic>(
            new[]
            {
                new ColumnDefinition<IndexStatistic>("index", s => s.Index),
                new ColumnDefinition<IndexStatistic>("update", s => s.UpdateCount),
                new ColumnDefinition<IndexStatistic>("marked stale",
                    s => s.StaleCount)
            });
    }
}
