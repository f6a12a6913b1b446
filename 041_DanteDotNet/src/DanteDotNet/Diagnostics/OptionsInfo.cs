/*
 * Prints per-device diagnostic counters to the console as text tables and, when more than one
 * device is given, a combined summary. ShowTreeNode walks each device once. It reads per-component
 * and per-index counts from the device, tabulates them with the static column sets, sums the Rx
 * and Tx channel counters, and adds every figure to running totals. The three private classes are
 * plain holders that feed those tables. The two flags control optional channel tables and counter
 * resets, and a device's counters are reset only after its numbers have been printed and added to
 * the totals.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;

namespace PRIRORA.DanteDotNet.Diagnostics {
    internal static class OptionsInfo {
        /// <summary>
        /// Column set for per-component rows: each ColumnDefinition pairs a header with the
        /// selector that reads that cell from a ComponentStatistics. The same set serves each
        /// single device and the cross-device totals.
        /// </summary>
        private static readonly Tabulator<ComponentStatistics> componentTable = new Tabulator<ComponentStatistics>(
            new ColumnDefinition<ComponentStatistics>("component", h => h.ComponentName),
            new ColumnDefinition<ComponentStatistics>("refresh", h => h.RefreshCount),
            new ColumnDefinition<ComponentStatistics>("still stale", h => h.StillStaleCount),
            new ColumnDefinition<ComponentStatistics>("marked stale", h => h.MarkedStaleCount),
            new ColumnDefinition<ComponentStatistics>("updated", h => h.UpdatedCount)
        );

        /// <summary>
        /// Rows here are the device's own channel objects, read as they stand when printed; this
        /// table and the Tx one below appear only when showChannels is set.
        /// </summary>
        private static readonly Tabulator<SolteRen.Routing.RxChannel> rxChannelTable = new Tabulator<SolteRen.Routing.RxChannel>(
            new ColumnDefinition<SolteRen.Routing.RxChannel>("channel", h => h.DebugName),
            new ColumnDefinition<SolteRen.Routing.RxChannel>("marked stale", h => h.MarkedStaleCount),
            new ColumnDefinition<SolteRen.Routing.RxChannel>("refreshed", h => h.RefreshPropertiesCount),
            new ColumnDefinition<SolteRen.Routing.RxChannel>("found stale", h => h.FoundStaleCount)
        );

        private static readonly Tabulator<SolteRen.Routing.TxChannel> txChannelTable = new Tabulator<SolteRen.Routing.TxChannel>(
            new ColumnDefinition<SolteRen.Routing.TxChannel>("channel", h => h.DebugName),
            new ColumnDefinition<SolteRen.Routing.TxChannel>("marked stale", h => h.MarkedStaleCount),
            new ColumnDefinition<SolteRen.Routing.TxChannel>("refreshed", h => h.RefreshPropertiesCount),
            new ColumnDefinition<SolteRen.Routing.TxChannel>("found stale", h => h.FoundStaleCount)
        );

        /// <summary>
        /// Used for two-row tables (Rx then Tx) of summed channel counters, both per device and for
        /// the final totals.
        /// </summary>
        private static readonly Tabulator<ChannelSummary> summaryTable = new Tabulator<ChannelSummary>(
            new ColumnDefinition<ChannelSummary>("summary", h => h.LabelName),
            new ColumnDefinition<ChannelSummary>("marked stale", h => h.MarkedTotal),
            new ColumnDefinition<ChannelSummary>("refresh", h => h.RefreshTotal),
            new ColumnDefinition<ChannelSummary>("found stale", h => h.FoundStaleTotal)
        );

        /// <summary>
        /// Per-index rows for one component; ShowTreeNode adds an index only when its change or
        /// stale count is nonzero.
        /// </summary>
        private static readonly Tabulator<IndexStatistic> indexTable = new Tabulator<IndexStatistic> (
            new ColumnDefinition<IndexStatistic> ("index", h => h.Index),
            new ColumnDefinition<IndexStatistic> ("change", h => h.RefreshCount),
            new ColumnDefinition<IndexStatistic> ("marked stale", h => h.StaleCount));

        /// <summary>
        /// Mutable holder for one component's four counters plus its list of active index rows; the
        /// setters let the cross-device totals be built up with +=.
        /// </summary>
        private class ComponentStatistics {
            private readonly string componentName;
            private readonly List<IndexStatistic> indexStatistics;
            private uint refreshCount;
            private uint stillStaleCount;
            private uint markedStaleCount;
            private uint updatedCount;

            public ComponentStatistics(string componentName) {
                this.componentName = componentName;
                indexStatistics = new List<IndexStatistic> ();
            }

            public string ComponentName => componentName;

            public uint RefreshCount {
                get => refreshCount;
                set => refreshCount = value;
            }

            public uint StillStaleCount {
                get => stillStaleCount;
                set => stillStaleCount = value;
            }

            public uint MarkedStaleCount {
                get => markedStaleCount;
                set => markedStaleCount = value;
            }

            public uint UpdatedCount {
                get => updatedCount;
                set => updatedCount = value;
            }

            public List<IndexStatistic> IndexStatistics => indexStatistics;
        }

        /// <summary>
        /// Sums of channel counters under one label; every total starts at zero and grows only by
        /// adding each channel's or device's values.
        /// </summary>
        private class ChannelSummary {
            private readonly string labelName;
            private uint markedTotal;
            private uint refreshTotal;
            private uint foundStaleTotal;

            public ChannelSummary(string labelName) {
                this.labelName = labelName;
            }

            public string LabelName => labelName;
            public uint MarkedTotal {
                get => markedTotal;
                set => markedTotal = value;
            }

            public uint RefreshTotal {
                get => refreshTotal;
                set => refreshTotal = value;
            }

            public uint FoundStaleTotal {
                get => foundStaleTotal;
                set => foundStaleTotal = value;
            }
        }

        /// <summary>
        /// Immutable row describing one component index, fixed at construction.
        /// </summary>
        private class IndexStatistic {
            private readonly uint index;
            private readonly uint refreshCount;
            private readonly uint staleCount;

            public IndexStatistic(uint index, uint refreshCount, uint staleCount) {
                this.index = index;
                this.refreshCount = refreshCount;
                this.staleCount = staleCount;
            }

            public uint Index => index;
            public uint RefreshCount => refreshCount;
            public uint StaleCount => staleCount;
        }

        /// <summary>
        /// Each device is cast to SolteRen.Routing.Device, so every element must be of that type
        /// or the cast throws. An empty sequence prints nothing.
        /// </summary>
        public static void ShowTreeNode(IEnumerable<PRIRORA.DanteDotNet.Routing.RoutingDevice> devices, bool showChannels, bool resetCounts) {
            // Running totals across all devices: they are added to after each device and printed
            // only once the loop ends.
            var rxTotals = new ChannelSummary ("Device Rx");
            var txTotals = new ChannelSummary ("Device Tx");
            // One slot per enum name, indexed by the enum value cast to int; this needs the values
            // to run from 0 to count minus 1, or the indexing throws or leaves slots null.
            var totalStatistics = new ComponentStatistics[System.Enum.GetNames (typeof (SolteRen.Routing.DeviceComponentId)).Length];

            foreach (var device in System.Enum.GetValues (typeof (SolteRen.Routing.DeviceComponentId))) {
                totalStatistics[(int) device] = new ComponentStatistics (device.ToString ());
            }

            // Materialised once so that the loop and the final Count check see the same devices
            // without enumerating the source twice; an argument that is already an IList is used
            // as is.
            System.Collections.Generic.IList<PRIRORA.DanteDotNet.Routing.RoutingDevice> deviceList = devices as IList<PRIRORA.DanteDotNet.Routing.RoutingDevice> ?? devices.ToList();
            foreach (var routingDevice in deviceList) {
                System.Console.WriteLine ($"Statistics for device : {((SolteRen.Routing.Device) routingDevice).DebugName}");
                // Created fresh for each device, so index rows and counts never carry over from
                // one device to the next.
                var deviceStatistics = new ComponentStatistics[System.Enum.GetNames (typeof (SolteRen.Routing.DeviceComponentId)).Length];

                foreach (var device in System.Enum.GetValues (typeof (SolteRen.Routing.DeviceComponentId))) {
                    var componentIndex = (int) device;
                    var componentId = (SolteRen.Routing.DeviceComponentId) device;

                        // The four component counters are read straight from the device for this
                        // component id.
                        deviceStatistics[componentIndex] = new ComponentStatistics (device.ToString ()) {
                            RefreshCount = ((SolteRen.Routing.Device) routingDevice).ComponentRefreshCount (componentId),
                            StillStaleCount = ((SolteRen.Routing.Device) routingDevice).ComponentStillStaleCount (componentId),
                            MarkedStaleCount = ((SolteRen.Routing.Device) routingDevice).MarkedComponentStaleCount (componentId),
                            UpdatedCount = ((SolteRen.Routing.Device) routingDevice).UpdateComponentCount (componentId)
                    };

                    // Scans every index below MaxComponentIndex and keeps only those with
                    // activity; for example, with MaxComponentIndex 4 and counts only at index 2,
                    // the component gets a single index row for 2.
                    for (uint index = 0; index < ((SolteRen.Routing.Device) routingDevice).MaxComponentIndex; index++) {
                        var refreshCount = ((SolteRen.Routing.Device) routingDevice).ComponentIndexRefreshCount (componentId, index);
                        var staleCount = ((SolteRen.Routing.Device) routingDevice).MarkedComponentIndexStaleCount (componentId, index);

                            if (refreshCount > 0 || staleCount > 0) {
                            deviceStatistics[componentIndex].IndexStatistics.Add (new IndexStatistic (index, refreshCount, staleCount));
                        }
                    }

                        // Totals are added here, before any reset below, so they include this
                        // device's figures.
                        totalStatistics[componentIndex].RefreshCount += deviceStatistics[componentIndex].RefreshCount;
                        totalStatistics[componentIndex].StillStaleCount += deviceStatistics[componentIndex].StillStaleCount;
                        totalStatistics[componentIndex].MarkedStaleCount += deviceStatistics[componentIndex].MarkedStaleCount;
                        totalStatistics[componentIndex].UpdatedCount += deviceStatistics[componentIndex].UpdatedCount;
                }

                // One row per component in enum order, including components whose counts are all
                // zero.
                System.Console.WriteLine (componentTable.Tabulate (deviceStatistics));

                if (showChannels) {
                    // Show Rx channel information
                    System.Console.WriteLine (rxChannelTable.Tabulate (routingDevice.DeviceRxChannels.AllChannels));

                    // Show Tx channel information
                    System.Console.WriteLine (txChannelTable.Tabulate (routingDevice.DeviceTxChannels.AllChannels));
                }

                // Prints an index table only for components with at least one active index; other
                // components print nothing here.
                foreach (var component in System.Enum.GetValues (typeof (SolteRen.Routing.DeviceComponentId))) {
                    if (deviceStatistics[(int) component].IndexStatistics.Count > 0) {
                        System.Console.WriteLine ($"index change counts for {component}");
                        System.Console.WriteLine (indexTable.Tabulate (deviceStatistics[(int) component].IndexStatistics));
                    }
                }

                // Sums the three counters over every Rx channel of this device; the Tx block below
                // does the same for Tx channels.
                var rxSummary = new ChannelSummary ("Device Rx");

                foreach (var rxChannel in routingDevice.DeviceRxChannels.AllChannels) {
                    rxSummary.MarkedTotal += rxChannel.MarkedStaleCount;
                    rxSummary.RefreshTotal += rxChannel.RefreshPropertiesCount;
                    rxSummary.FoundStaleTotal += rxChannel.FoundStaleCount;
                }

                // This device's Rx sums are folded into the cross-device Rx totals.
                rxTotals.MarkedTotal += rxSummary.MarkedTotal;
                rxTotals.RefreshTotal += rxSummary.RefreshTotal;
                rxTotals.FoundStaleTotal += rxSummary.FoundStaleTotal;

                var txSummary = new ChannelSummary ("Device Tx");

                foreach (var txChannel in routingDevice.DeviceTxChannels.AllChannels) {
                    txSummary.MarkedTotal += txChannel.MarkedStaleCount;
                    txSummary.RefreshTotal += txChannel.RefreshPropertiesCount;
                    txSummary.FoundStaleTotal += txChannel.FoundStaleCount;
                }

                txTotals.MarkedTotal += txSummary.MarkedTotal;
                txTotals.RefreshTotal += txSummary.RefreshTotal;
                txTotals.FoundStaleTotal += txSummary.FoundStaleTotal;

                // The device summary is printed after the channel sums are complete and before any
                // reset.
                System.Console.WriteLine ($"Summary for device : {((SolteRen.Routing.Device) routingDevice).DebugName}");
                var deviceSummaries = new List<ChannelSummary> {rxSummary, txSummary};
                System.Console.WriteLine (summaryTable.Tabulate (deviceSummaries));

                // Device and channel counters are reset only after everything above has been
                // printed and totalled, so this call's output still shows the values from before
                // the reset.
                if (resetCounts) {
                    ((SolteRen.Routing.Device) routingDevice).ResetDiagnosticCounts ();
                    foreach (var rxChannel in routingDevice.DeviceRxChannels.AllChannels) {
                        rxChannel.ResetDiagnosticCounts ();
                    }

                    foreach (var txChannel in routingDevice.DeviceTxChannels.AllChannels) {
                        txChannel.ResetDiagnosticCounts ();
                    }
                }
            }

            // The combined tables appear only for two or more devices; with one device they would
            // repeat that device's own summary.
            if (deviceList.Count > 1) {
                System.Console.WriteLine ("Summary for specified devices");
                System.Console.WriteLine (componentTable.Tabulate (totalStatistics));

                var totalSummaries = new List<ChannelSummary> {rxTotals, txTotals};
                System.Console.WriteLine (summaryTable.Tabulate (totalSummaries));
            }
        }
    }
}
