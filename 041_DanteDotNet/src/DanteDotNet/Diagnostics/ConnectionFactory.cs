/*
 * Prints diagnostic counters for a set of routing devices to the console as tables, and can clear
 * those counters afterwards. DisposeGroup walks the devices once. For each device it builds one
 * ComponentStatistics per DeviceComponentId value and collects the per-index counts that are
 * nonzero. It then prints the component table, the optional Rx/Tx channel tables, the index tables
 * and an Rx/Tx summary, and adds the values to running totals. The static Tabulator fields fix the
 * columns for every table and are shared by all calls, and the cross-device totals are printed
 * last.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.Routing;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable ArrangeThisQualifier

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class ConnectionFactory
    {
        /// <summary>
        /// Column layout for component rows; the same layout serves each device's rows and the
        /// cross-device totals, so both tables line up.
        /// </summary>
        private static readonly Tabulator<ComponentStatistics> componentTable = new Tabulator<ComponentStatistics>(
            new[]
            {
                new ColumnDefinition<ComponentStatistics>("component",
                    stats => stats.ComponentName),
                new ColumnDefinition<ComponentStatistics>("update",
                    stats => stats.UpdateCount),
                new ColumnDefinition<ComponentStatistics>("still stale",
                    stats => stats.StillStaleCount),
                new ColumnDefinition<ComponentStatistics>("marked stale",
                    stats => stats.MarkedStaleCount),
                new ColumnDefinition<ComponentStatistics>("updated",
                    stats => stats.UpdatedCount),
            });

        /// <summary>
        /// The Rx and Tx channel tables read the same three counters straight from the channel
        /// objects and differ only in the channel type they accept.
        /// </summary>
        private static readonly Tabulator<SolteRen.Routing.RxChannel> rxChannelTable = new Tabulator<SolteRen.Routing.RxChannel>(
            new[]
            {
                new ColumnDefinition<SolteRen.Routing.RxChannel>("channel", channel =>
                    channel.DebugName),
                new ColumnDefinition<SolteRen.Routing.RxChannel>("marked stale",
                    channel => channel.MarkedStaleCount),
                new ColumnDefinition<SolteRen.Routing.RxChannel>("refreshed",
                    channel => channel.RefreshPropertiesCount),
                new ColumnDefinition<SolteRen.Routing.RxChannel>("found stale",
                    channel => channel.FoundStaleCount),
            });

        private static readonly Tabulator<SolteRen.Routing.TxChannel> txChannelTable = new Tabulator<SolteRen.Routing.TxChannel>(
            new[]
            {
                new ColumnDefinition<SolteRen.Routing.TxChannel>("channel", channel =>
                    channel.DebugName),
                new ColumnDefinition<SolteRen.Routing.TxChannel>("marked stale",
                    channel => channel.MarkedStaleCount),
                new ColumnDefinition<SolteRen.Routing.TxChannel>("refreshed",
                    channel => channel.RefreshPropertiesCount),
                new ColumnDefinition<SolteRen.Routing.TxChannel>("found stale",
                    channel => channel.FoundStaleCount),
            });

        /// <summary>
        /// Rows here are ChannelSummary aggregates, one for Rx and one for Tx, used both per device
        /// and for the totals across devices.
        /// </summary>
        private static readonly Tabulator<ChannelSummary> summaryTable = new Tabulator<ChannelSummary>(
            new[]
            {
                new ColumnDefinition<ChannelSummary>("summary", summary => summary.LabelName),
                new ColumnDefinition<ChannelSummary>("marked stale",
                    summary => summary.MarkedTotal),
                new ColumnDefinition<ChannelSummary>("refresh",
                    summary => summary.RefreshTotal),
                new ColumnDefinition<ChannelSummary>("found stale",
                    summary => summary.FoundStaleTotal),
            });

        /// <summary>
        /// Rows come only from indices whose update or stale count was nonzero, so an index with no
        /// activity never appears.
        /// </summary>
        private static readonly Tabulator<IndexStatistic> indexTable = new Tabulator<IndexStatistic>(new[]
        {
            new ColumnDefinition<IndexStatistic>("index", indexStats => indexStats.Index),
            new ColumnDefinition<IndexStatistic>("update", indexStats => indexStats.UpdateCount),
            new ColumnDefinition<IndexStatistic>("marked stale", indexStats => indexStats.StaleCount),
        });

        /// <summary>
        /// devices may be any sequence. showChannels adds the per-channel Rx and Tx tables for each
        /// device, and resetCounts clears the device and channel counters once that device has been
        /// printed. An empty sequence prints nothing.
        /// </summary>
        public static void DisposeGroup(IEnumerable<RoutingDevice> devices, bool showChannels, bool resetCounts)
        {
            ChannelSummary rxTotal = new ChannelSummary("Device Rx");
            ChannelSummary txTotal = new ChannelSummary("Device Tx");

            // The array is sized by the number of enum names but indexed by each value cast to
            // int, so the enum values must run from 0 to count minus one. For example, members 0,
            // 1 and 2 fill slots 0 to 2, while a member with value 5 would throw
            // IndexOutOfRangeException.
            ComponentStatistics[] componentTotals =
                new ComponentStatistics[System.Enum.GetNames(typeof(DeviceComponentId)).Length];
            foreach (var index in System.Enum.GetValues(typeof(DeviceComponentId)))
            {
                componentTotals[(int)index] = new ComponentStatistics(index.ToString());
            }

            // Materialized once so that the loop and the later Count check see the same devices
            // and a lazy sequence is not enumerated twice.
            var deviceList = devices as IList<RoutingDevice> ?? devices.ToList();
            foreach (RoutingDevice device in deviceList)
            {
                System.Console.WriteLine("Statistics for device : " + device.DebugName);
                // A fresh array for each device, with the same rule linking enum values to slots
                // as componentTotals.
                ComponentStatistics[] componentStats =
                    new ComponentStatistics[System.Enum.GetNames(typeof(DeviceComponentId)).Length];
                foreach (var index in System.Enum.GetValues(typeof(DeviceComponentId)))
                {
                    int innerIndex = (int)index;
                    DeviceComponentId deviceComponentId = (DeviceComponentId)index;

                    componentStats[innerIndex] = new ComponentStatistics(index.ToString())
                    {
                        UpdateCount = device.UpdateComponentCount(deviceComponentId),
                        StillStaleCount = device.ComponentStillStaleCount(deviceComponentId),
                        MarkedStaleCount = device.MarkedComponentStaleCount(deviceComponentId),
                        UpdatedCount = device.ComponentUpdatedCount(deviceComponentId),
                    };

                    // Scans every index from 0 up to MaxComponentIndex minus one and keeps only
                    // those with any activity. If only index 3 had 2 updates and no stale marks,
                    // the list holds the single entry (3, 2, 0).
                    for (uint componentIndex = 0; componentIndex < SolteRen.Routing.Device.MaxComponentIndex; componentIndex++)
                    {
                        uint updateCount = device.UpdateComponentIndexCount(deviceComponentId, componentIndex);
                        uint staleCount = device.MarkedComponentIndexStaleCount(deviceComponentId, componentIndex);
                        if (updateCount > 0 || staleCount > 0)
                        {
                            componentStats[innerIndex].IndexStatistics.Add(new IndexStatistic(componentIndex, updateCount, staleCount));
                        }
                    }


                    // Adds this device's four counters to the cross-device totals; index
                    // statistics are not totalled and appear only per device.
                    componentTotals[innerIndex].UpdateCount += componentStats[innerIndex].UpdateCount;
                    componentTotals[innerIndex].StillStaleCount += componentStats[innerIndex].StillStaleCount;
                    componentTotals[innerIndex].MarkedStaleCount += componentStats[innerIndex].MarkedStaleCount;
                    componentTotals[innerIndex].UpdatedCount += componentStats[innerIndex].UpdatedCount;
                }

                System.Console.WriteLine(componentTable.Tabulate(componentStats, false));

                if (showChannels)
                {
                    System.Console.WriteLine(rxChannelTable.Tabulate(device.DeviceRxChannels.AllChannels, false));
                    System.Console.WriteLine(txChannelTable.Tabulate(device.DeviceTxChannels.AllChannels, false));
                }

                // Prints one index table per component, and only for components where the scan
                // kept at least one index.
                foreach (var componentId in System.Enum.GetValues(typeof(DeviceComponentId)))
                {
                    if (componentStats[(int)componentId].IndexStatistics.Count > 0)
                    {
                        System.Console.WriteLine($"index change counts for {componentId}");
                        System.Console.WriteLine(indexTable.Tabulate(componentStats[(int)componentId].IndexStatistics, false));
                    }
                }

                // Sums the three counters over all of this device's Rx channels. For two channels
                // with marked-stale counts of 4 and 1, MarkedTotal becomes 5.
                ChannelSummary rxSummary = new ChannelSummary("Device Rx");
                foreach (var rxChannel in device.DeviceRxChannels.AllChannels)
                {
                    rxSummary.MarkedTotal += rxChannel.MarkedStaleCount;
                    rxSummary.RefreshTotal += rxChannel.RefreshPropertiesCount;
                    rxSummary.FoundStaleTotal += rxChannel.FoundStaleCount;
                }

                // Adds the device's Rx sums to the running Rx total; the Tx block below does the
                // same for Tx.
                rxTotal.MarkedTotal += rxSummary.MarkedTotal;
                rxTotal.RefreshTotal += rxSummary.RefreshTotal;
                rxTotal.FoundStaleTotal += rxSummary.FoundStaleTotal;

                ChannelSummary txSummary = new ChannelSummary("Device Tx");
                foreach (var txChannel in device.DeviceTxChannels.AllChannels)
                {
                    txSummary.MarkedTotal += txChannel.MarkedStaleCount;
                    txSummary.RefreshTotal += txChannel.RefreshPropertiesCount;
                    txSummary.FoundStaleTotal += txChannel.FoundStaleCount;
                }

                txTotal.MarkedTotal += txSummary.MarkedTotal;
                txTotal.RefreshTotal += txSummary.RefreshTotal;
                txTotal.FoundStaleTotal += txSummary.FoundStaleTotal;

                System.Console.WriteLine("Summary for device : " + device.DebugName);
                List<ChannelSummary> deviceSummaries = new List<ChannelSummary> { rxSummary, txSummary };

                System.Console.WriteLine(summaryTable.Tabulate(deviceSummaries, false));
                // The reset runs after all of this device's tables are printed and its values are
                // added to the totals, so both the output and the totals show the counts from
                // before the clearing.
                if (resetCounts)
                {
                    device.ResetDiagnosticCounts();

                    foreach (var rxChannel in device.DeviceRxChannels.AllChannels)
                    {
                        rxChannel.ResetDiagnosticCounts();
                    }

                    foreach (var txChannel in device.DeviceTxChannels.AllChannels)
                    {
                        txChannel.ResetDiagnosticCounts();
                    }
                }
            }

            // With a single device the totals would repeat its own tables, so the combined
            // component and Rx/Tx summary is printed only for two or more devices.
            if (deviceList.Count > 1)
            {
                System.Console.WriteLine("Summary for specified devices");
                System.Console.WriteLine(componentTable.Tabulate(componentTotals, false));

                List<ChannelSummary> totalSummaries = new List<ChannelSummary> { rxTotal, txTotal };

                System.Console.WriteLine(summaryTable.Tabulate(totalSummaries, false));
            }
        }

        /// <summary>
        /// Mutable holder for one component's counters. The counters start at zero, the name comes
        /// from the enum value's ToString, and the index list is created empty and filled by the
        /// scan.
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
                this.indexStatistics = new List<IndexStatistic>();
            }

            public string ComponentName => componentName;

            public uint UpdateCount
            {
                get { return updateCount; }
                set { updateCount = value; }
            }

            public uint StillStaleCount
            {
                get { return stillStaleCount; }
                set { stillStaleCount = value; }
            }

            public uint MarkedStaleCount
            {
                get { return markedStaleCount; }
                set { markedStaleCount = value; }
            }

            public uint UpdatedCount
            {
                get { return updatedCount; }
                set { updatedCount = value; }
            }

            public List<IndexStatistic> IndexStatistics => indexStatistics;
        }

        /// <summary>
        /// A label plus three totals that start at zero and grow through +=.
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
                get { return markedTotal; }
                set { markedTotal = value; }
            }

            public uint RefreshTotal
            {
                get { return refreshTotal; }
                set { refreshTotal = value; }
            }

            public uint FoundStaleTotal
            {
                get { return foundStaleTotal; }
                set { foundStaleTotal = value; }
            }
        }

        /// <summary>
        /// An immutable record of one index's update and stale counts, taken when the scan found
        /// either of them nonzero.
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
    }
}
