/*
 * Prints per-device diagnostic counters to the console. For each routing device it reads
 * component-level and per-index counts and tabulates them, optionally lists every Rx and Tx
 * channel, sums the channel counters into Rx and Tx summaries, and can reset all counts
 * afterwards. The nested classes are plain row holders, and the static Tabulator fields turn them
 * into table cells through their column lambdas. Component and channel figures are also added into
 * running totals across devices, which are printed at the end only when more than one device was
 * given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.Routing;
using RxChannel = SolteRen.Routing.RxChannel;
using TxChannel = SolteRen.Routing.TxChannel;

namespace PRIRORA.DanteDotNet.Diagnostics
{

    internal static class FileToken
    {

        #region Private Classes


        /// <summary>
        /// Row for one DeviceComponentId. The name is fixed at construction, and the four counters
        /// are settable so they can be filled once per device or incremented into the cross-device
        /// totals. Only per-device rows ever get IndexStatistics entries; the totals rows leave
        /// that list empty.
        /// </summary>
        private class ComponentStatistics
        {
            private readonly string componentName;
            private uint updateCount;
            private uint stillStaleCount;
            private uint markedStaleCount;
            private uint updatedCount;
            /// <summary>
            /// Created once in the constructor and handed out by reference through IndexStatistics,
            /// so callers append to it directly; it only ever holds indices that showed some
            /// activity.
            /// </summary>
            private readonly List<FileToken.IndexStatistic> indexStatistics;

            public ComponentStatistics(string componentName)
            {
                this.componentName = componentName;

                this.indexStatistics = new List<IndexStatistic>();
            }

            public string ComponentName
            {
                get { return this.componentName; }
            }

            public uint UpdateCount
            {
                get { return this.updateCount; }
                set { this.updateCount = value; }
            }

            public uint StillStaleCount
            {
                get { return this.stillStaleCount; }
                set { this.stillStaleCount = value; }
            }

            public uint MarkedStaleCount
            {
                get { return this.markedStaleCount; }
                set { this.markedStaleCount = value; }
            }

            public uint UpdatedCount
            {
                get { return this.updatedCount; }
                set { this.updatedCount = value; }
            }

            public List<IndexStatistic> IndexStatistics
            {
                get { return this.indexStatistics; }
            }
        }

        /// <summary>
        /// Sums the three channel counters over a set of channels. It serves both for one device's
        /// Rx or Tx channels and for the running totals over all devices, which reuse the same
        /// "Device Rx" and "Device Tx" labels.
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

            public string LabelName
            {
                get { return this.labelName; }
            }

            public uint MarkedTotal
            {
                get { return this.markedTotal; }
                set { this.markedTotal = value; }
            }

            public uint RefreshTotal
            {
                get { return this.refreshTotal; }
                set { this.refreshTotal = value; }
            }

            public uint FoundStaleTotal
            {
                get { return this.foundStaleTotal; }
                set { this.foundStaleTotal = value; }
            }
        }

        /// <summary>
        /// Immutable row pairing a component index with its update count and marked-stale count for
        /// a single device.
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

            public uint Index
            {
                get { return this.index; }
            }

            public uint UpdateCount
            {
                get { return this.updateCount; }
            }

            public uint StaleCount
            {
                get { return this.staleCount; }
            }
        }


        #endregion


        /// <summary>
        /// Column order here fixes the table layout. Each header is paired with a lambda that picks
        /// that cell's value from a row object.
        /// </summary>
        private static readonly Tabulator<ComponentStatistics> componentTabulator = new Tabulator<ComponentStatistics>(
             new ColumnDefinition<ComponentStatistics>("component", s => s.ComponentName),
             new ColumnDefinition<ComponentStatistics>("update", s => s.UpdateCount),
             new ColumnDefinition<ComponentStatistics>("still stale", s => s.StillStaleCount),
             new ColumnDefinition<ComponentStatistics>("marked stale", s => s.MarkedStaleCount),
             new ColumnDefinition<ComponentStatistics>("updated", s => s.UpdatedCount));

        /// <summary>
        /// Rx and Tx channels are separate types, so each needs its own tabulator, although both
        /// show the same three counters under the same headers.
        /// </summary>
        private static readonly Tabulator<RxChannel> rxChannelTabulator = new Tabulator<RxChannel>(
            new ColumnDefinition<RxChannel>("channel", d => d.DebugName),
            new ColumnDefinition<RxChannel>("marked stale", d => d.MarkedStaleCount),
            new ColumnDefinition<RxChannel>("refreshed", d => d.RefreshPropertiesCount),
            new ColumnDefinition<RxChannel>("found stale", d => d.FoundStaleCount));

        private static readonly Tabulator<TxChannel> txChannelTabulator = new Tabulator<TxChannel>(
            new ColumnDefinition<TxChannel>("channel", d => d.DebugName),
            new ColumnDefinition<TxChannel>("marked stale", d => d.MarkedStaleCount),
            new ColumnDefinition<TxChannel>("refreshed", d => d.RefreshPropertiesCount),
            new ColumnDefinition<TxChannel>("found stale", d => d.FoundStaleCount));

        private static readonly Tabulator<ChannelSummary> summaryTabulator = new Tabulator<ChannelSummary>(
             new ColumnDefinition<ChannelSummary>("summary", s => s.LabelName),
             new ColumnDefinition<ChannelSummary>("marked stale", s => s.MarkedTotal),
             new ColumnDefinition<ChannelSummary>("refresh", s => s.RefreshTotal),
             new ColumnDefinition<ChannelSummary>("found stale", s => s.FoundStaleTotal));

        /// <summary>
        /// The "marked stale" column is filled from MarkedComponentIndexStaleCount for that index,
        /// not from a still-stale figure.
        /// </summary>
        private static readonly Tabulator<IndexStatistic> indexTabulator = new Tabulator<IndexStatistic>(
             new ColumnDefinition<IndexStatistic>("index", s => s.Index),
             new ColumnDefinition<IndexStatistic>("update", s => s.UpdateCount),
             new ColumnDefinition<IndexStatistic>("marked stale", s => s.StaleCount));


        /// <summary>
        /// Walks the devices once. For each it prints the component table, the channel tables when
        /// showChannels is set, the index tables, and then the Rx/Tx summary. With resetCounts, the
        /// device and channel counters are cleared only after all of that device's figures are
        /// printed and added to the totals. An empty sequence prints nothing at all.
        /// </summary>
        public static void JoinCommand(IEnumerable<RoutingDevice> devices, bool showChannels, bool resetCounts)
        {
            ChannelSummary rxTotals = new ChannelSummary("Device Rx");
            ChannelSummary txTotals = new ChannelSummary("Device Tx");

            // One slot per enum name, indexed by each value's integer cast. DeviceComponentId
            // values must therefore run from zero without gaps for every slot to be filled and
            // every index to stay in range.
            ComponentStatistics[] componentTotals = new ComponentStatistics[Enum.GetNames(typeof(DeviceComponentId)).Length];
            foreach (object componentValue in Enum.GetValues(typeof(DeviceComponentId)))
            {
                componentTotals[(int)componentValue] = new ComponentStatistics(componentValue.ToString());
            }

            // Materialised once so the devices are enumerated a single time and Count is available
            // for the final check; a sequence that already is a list is used as is.
            IList<RoutingDevice> list = devices as IList<RoutingDevice> ?? devices.ToList();
            foreach (RoutingDevice device in list)
            {
                Console.WriteLine("Statistics for device : " + device.DebugName);
                // Fresh array for every device, separate from componentTotals, so each device's
                // table shows only its own counts.
                ComponentStatistics[] deviceStatistics = new ComponentStatistics[Enum.GetNames(typeof(DeviceComponentId)).Length];
                foreach (object componentValue in Enum.GetValues(typeof(DeviceComponentId)))
                {
                    int index = (int)componentValue;
                    DeviceComponentId id = (DeviceComponentId)componentValue;
                    deviceStatistics[index] = new ComponentStatistics(componentValue.ToString()) { UpdateCount = device.UpdateComponentCount(id), StillStaleCount = device.ComponentStillStaleCount(id), MarkedStaleCount = device.MarkedComponentStaleCount(id), UpdatedCount = device.ComponentUpdatedCount(id) };
                    // Scans every index below MaxComponentIndex but keeps only indices with a
                    // non-zero update or stale count. For example, with MaxComponentIndex 4 and
                    // only index 2 updated three times and never marked stale, the list gets the
                    // single row (2, 3, 0).
                    for (uint i = 0; i < device.MaxComponentIndex; i++)
                    {
                        uint updateCount = device.UpdateComponentIndexCount(id, i);
                        uint staleCount = device.MarkedComponentIndexStaleCount(id, i);
                        if ((updateCount > 0) || (staleCount > 0))
                        {
                            deviceStatistics[index].IndexStatistics.Add(new IndexStatistic(i, updateCount, staleCount));
                        }
                    }

                    // Added after the device row is filled, so after the loop componentTotals
                    // holds the per-component sum over all devices.
                    componentTotals[index].UpdateCount += deviceStatistics[index].UpdateCount;
                    componentTotals[index].StillStaleCount += deviceStatistics[index].StillStaleCount;
                    componentTotals[index].MarkedStaleCount += deviceStatistics[index].MarkedStaleCount;
                    componentTotals[index].UpdatedCount += deviceStatistics[index].UpdatedCount;
                }

                Console.WriteLine(componentTabulator.Tabulate(deviceStatistics, false));
                if (showChannels)
                {
                    Console.WriteLine(rxChannelTabulator.Tabulate(device.DeviceRxChannels.AllChannels, false));
                    Console.WriteLine(txChannelTabulator.Tabulate(device.DeviceTxChannels.AllChannels, false));
                }

                // Only components whose index scan kept at least one entry get a heading and an
                // index table; quiet components print nothing here.
                foreach (object componentValue in Enum.GetValues(typeof(DeviceComponentId)))
                {
                    if (deviceStatistics[(int)componentValue].IndexStatistics.Count > 0)
                    {
                        Console.WriteLine("index change counts for {0}", componentValue);
                        Console.WriteLine(indexTabulator.Tabulate(deviceStatistics[(int)componentValue].IndexStatistics, false));
                    }
                }

                // Channel counters are summed here from the channels themselves. For example, two
                // Rx channels marked stale 2 and 3 times give a MarkedTotal of 5.
                ChannelSummary rxSummary = new ChannelSummary("Device Rx");
                foreach (RxChannel rxChannel in device.DeviceRxChannels.AllChannels)
                {
                    rxSummary.MarkedTotal += rxChannel.MarkedStaleCount;
                    rxSummary.RefreshTotal += rxChannel.RefreshPropertiesCount;
                    rxSummary.FoundStaleTotal += rxChannel.FoundStaleCount;
                }

                // Folded into the cross-device totals before any reset below, so the totals keep
                // the pre-reset values.
                rxTotals.MarkedTotal += rxSummary.MarkedTotal;
                rxTotals.RefreshTotal += rxSummary.RefreshTotal;
                rxTotals.FoundStaleTotal += rxSummary.FoundStaleTotal;

                ChannelSummary txSummary = new ChannelSummary("Device Tx");
                foreach (TxChannel txChannel in device.DeviceTxChannels.AllChannels)
                {
                    txSummary.MarkedTotal += txChannel.MarkedStaleCount;
                    txSummary.RefreshTotal += txChannel.RefreshPropertiesCount;
                    txSummary.FoundStaleTotal += txChannel.FoundStaleCount;
                }

                txTotals.MarkedTotal += txSummary.MarkedTotal;
                txTotals.RefreshTotal += txSummary.RefreshTotal;
                txTotals.FoundStaleTotal += txSummary.FoundStaleTotal;

                Console.WriteLine("Summary for device : " + device.DebugName);
                List<ChannelSummary> deviceSummaries = new List<ChannelSummary>
                {
                    rxSummary,
                    txSummary
                };

                Console.WriteLine(summaryTabulator.Tabulate(deviceSummaries, false));
                // The reset comes last because every value printed or accumulated above is read
                // from these counters; clearing them earlier would show and sum zeros.
                if (resetCounts)
                {
                    device.ResetDiagnosticCounts();
                    foreach (RxChannel rxChannel in device.DeviceRxChannels.AllChannels)
                    {
                        rxChannel.ResetDiagnosticCounts();
                    }

                    foreach (TxChannel txChannel in device.DeviceTxChannels.AllChannels)
                    {
                        txChannel.ResetDiagnosticCounts();
                    }
                }
            }

            // With one device the totals would repeat that device's own tables, so the
            // cross-device summary is printed only for two or more devices.
            if (list.Count > 1)
            {
                Console.WriteLine("Summary for specified devices");
                Console.WriteLine(componentTabulator.Tabulate(componentTotals, false));
                List<ChannelSummary> totals = new List<ChannelSummary>
                {
                    rxTotals,
                    txTotals
                };

                Console.WriteLine(summaryTabulator.Tabulate(totals, false));
            }
        }
    }
}
