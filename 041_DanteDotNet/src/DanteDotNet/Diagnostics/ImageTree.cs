/*
 * Prints routing diagnostics for a set of devices to the console. For each device it prints a
 * table of per-component counters, optional Rx and Tx channel tables, per-index change counts for
 * components whose indices saw any activity, and that device's Rx/Tx channel totals. Each device's
 * counters are read as it is visited and added into cross-device component and channel totals,
 * which are printed only when more than one device was given. The nested classes only hold row
 * values, and the static tabulators turn those rows into columns.
 */
using SolteRen.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using System;
using System.Collections.Generic;
using System.Linq;
using RxChannel = SolteRen.Routing.RxChannel;
using TxChannel = SolteRen.Routing.TxChannel;

namespace PRIRORA.DanteDotNet.Diagnostics {
	// detailed routing diagnostics
	static class ImageTree {
		/// <summary>
		/// Column layout for one row per DeviceComponentId value. It is reused for both the
		/// per-device table and the cross-device totals table.
		/// </summary>
		static readonly Tabulator<ComponentStatistics> componentTable = new Tabulator<ComponentStatistics>(new[] {
			new ColumnDefinition<ComponentStatistics>("component", instance => instance.ComponentName),
			new ColumnDefinition<ComponentStatistics>("refresh", instance => instance.RefreshCount),
			new ColumnDefinition<ComponentStatistics>("still stale", instance => instance.StillStaleCount),
			new ColumnDefinition<ComponentStatistics>("marked stale", instance => instance.MarkedStaleCount),
			new ColumnDefinition<ComponentStatistics>("updated", instance => instance.UpdatedCount)
		});
		/// <summary>
		/// Rx and Tx channel tables read the same three counters that the per-device channel
		/// summaries add up further down.
		/// </summary>
		static readonly Tabulator<RxChannel> rxChannelTable = new Tabulator<RxChannel>(new[] {
			new ColumnDefinition<RxChannel>("channel", instance => instance.DebugName),
			new ColumnDefinition<RxChannel>("marked stale", instance => instance.MarkedStaleCount),
			new ColumnDefinition<RxChannel>("refreshed", instance => instance.RefreshPropertiesCount),
			new ColumnDefinition<RxChannel>("found stale", instance => instance.FoundStaleCount)
		});

		static readonly Tabulator<TxChannel> txChannelTable = new Tabulator<TxChannel>(new[] {
			new ColumnDefinition<TxChannel>("channel", instance => instance.DebugName),
			new ColumnDefinition<TxChannel>("marked stale", instance => instance.MarkedStaleCount),
			new ColumnDefinition<TxChannel>("refreshed", instance => instance.RefreshPropertiesCount),
			new ColumnDefinition<TxChannel>("found stale", instance => instance.FoundStaleCount)
		});

		/// <summary>
		/// Two rows are printed with this layout, one labelled Rx and one labelled Tx, either for a
		/// single device or summed over all devices.
		/// </summary>
		static readonly Tabulator<ChannelSummary> summaryTable = new Tabulator<ChannelSummary>(new[] {
			new ColumnDefinition<ChannelSummary>("summary", instance => instance.LabelName),
			new ColumnDefinition<ChannelSummary>("marked stale", instance => instance.MarkedTotal),
			new ColumnDefinition<ChannelSummary>("refresh", instance => instance.RefreshTotal),
			new ColumnDefinition<ChannelSummary>("found stale", instance => instance.FoundStaleTotal)
		});

		/// <summary>
		/// Only indices that had a nonzero refresh or stale count appear as rows here.
		/// </summary>
		static readonly Tabulator<IndexStatistic> indexTable = new Tabulator<IndexStatistic>(new[] {
			new ColumnDefinition<IndexStatistic>("index", instance => instance.Index),
			new ColumnDefinition<IndexStatistic>("change", instance => instance.RefreshCount),
			new ColumnDefinition<IndexStatistic>("marked stale", instance => instance.StaleCount)
		});

		// display all known Dante routing status
		public static void AllocateBookmark(IEnumerable<RoutingDevice> devices, bool showChannels, bool resetCounts) {
			// These running totals live across the whole device loop and are printed only after
			// it, when there is more than one device.
			var rxTotals = new ChannelSummary("Device Rx");
			var txTotals = new ChannelSummary("Device Tx");
			// create table for all device statistics
			var allComponents = new ComponentStatistics[Enum.GetNames(typeof(DeviceComponentId)).Length];
			// Arrays are indexed by the enum's integer value and sized by its name count, so this
			// relies on the enum values being 0 to n-1 with no gaps.
			foreach (var componentValue in Enum.GetValues(typeof(DeviceComponentId))) {
				allComponents[(int)componentValue] = new ComponentStatistics(componentValue.ToString());
			}
			// The sequence is turned into a list once, so the loop does not enumerate it a second
			// time and Count can be read at the end.
			var deviceList = devices as IList<RoutingDevice> ?? devices.ToList();
			foreach (var device in deviceList) {
				Console.WriteLine("Statistics for device : " + device.DebugName);
				// create table for current device components
				var components = new ComponentStatistics[Enum.GetNames(typeof(DeviceComponentId)).Length];
				// add each component type to the table
				foreach (var componentValue in Enum.GetValues(typeof(DeviceComponentId))) {
					int slot = (int)componentValue;
					DeviceComponentId componentId = (DeviceComponentId)componentValue;
					// A fresh row per component per device, filled from the device's counters
					// before anything is added to the cross-device row.
					components[slot] = new ComponentStatistics(componentValue.ToString()) {
						RefreshCount = device.ComponentRefreshCount(componentId),
						StillStaleCount = device.ComponentStillStaleCount(componentId),
						MarkedStaleCount = device.MarkedComponentStaleCount(componentId),
						UpdatedCount = device.UpdateComponentCount(componentId)
					};
					// Every index below the device's MaxComponentIndex is probed. For example, if
					// it is 4 and only index 2 had refreshCount 3, a single IndexStatistic(2, 3,
					// 0) is kept.
					for (uint componentIndex = 0; componentIndex < device.MaxComponentIndex; componentIndex++) {
						uint refreshCount = device.ComponentIndexRefreshCount(componentId, componentIndex);
						uint staleCount = device.MarkedComponentIndexStaleCount(componentId, componentIndex);
						if (refreshCount > 0 || staleCount > 0) {
							components[slot].IndexStatistics.Add(new IndexStatistic(componentIndex, refreshCount, staleCount));
						}
					}
					// add device statistics to the table
					allComponents[slot].RefreshCount += components[slot].RefreshCount;
					allComponents[slot].StillStaleCount += components[slot].StillStaleCount;
					allComponents[slot].MarkedStaleCount += components[slot].MarkedStaleCount;
					allComponents[slot].UpdatedCount += components[slot].UpdatedCount;
				}
				Console.WriteLine(componentTable.Tabulate(components, false));
				// print current device channels
				if (showChannels) {
					// Printed only on request, because it adds one row per channel.
					Console.WriteLine(rxChannelTable.Tabulate(device.DeviceRxChannels.AllChannels, false));
					Console.WriteLine(txChannelTable.Tabulate(device.DeviceTxChannels.AllChannels, false));
				}
				// print the component index change counts
				foreach (var componentValue in Enum.GetValues(typeof(DeviceComponentId))) {
					// Components whose index list stayed empty get no heading and no table.
					if (components[(int)componentValue].IndexStatistics.Count > 0) {
						Console.WriteLine($"index change counts for {componentValue}");
						Console.WriteLine(indexTable.Tabulate(components[(int)componentValue].IndexStatistics, false));
					}
				}
				// accumulate device data and the sum of the totals for each device the user has selected
				var deviceRx = new ChannelSummary("Device Rx");
				// Sums each Rx channel's counters into one device row. That row is then added to
				// the running Rx totals.
				foreach (var channel in device.DeviceRxChannels.AllChannels) {
					deviceRx.MarkedTotal += channel.MarkedStaleCount;
					deviceRx.RefreshTotal += channel.RefreshPropertiesCount;
					deviceRx.FoundStaleTotal += channel.FoundStaleCount;
				}
				rxTotals.MarkedTotal += deviceRx.MarkedTotal;
				rxTotals.RefreshTotal += deviceRx.RefreshTotal;
				rxTotals.FoundStaleTotal += deviceRx.FoundStaleTotal;
				var deviceTx = new ChannelSummary("Device Tx");
				foreach (var channel in device.DeviceTxChannels.AllChannels) {
					deviceTx.MarkedTotal += channel.MarkedStaleCount;
					deviceTx.RefreshTotal += channel.RefreshPropertiesCount;
					deviceTx.FoundStaleTotal += channel.FoundStaleCount;
				}
				txTotals.MarkedTotal += deviceTx.MarkedTotal;
				txTotals.RefreshTotal += deviceTx.RefreshTotal;
				txTotals.FoundStaleTotal += deviceTx.FoundStaleTotal;
				Console.WriteLine("Summary for device : " + device.DebugName);
				var summaries = new List<ChannelSummary> { deviceRx, deviceTx };
				Console.WriteLine(summaryTable.Tabulate(summaries, false));
				// reset current device counters
				if (resetCounts) {
					// Resetting happens after all printing and accumulation for this device, so
					// the printed figures and the totals hold the values from before the reset.
					device.ResetDiagnosticCounts();
					foreach (var channel in device.DeviceRxChannels.AllChannels) {
						channel.ResetDiagnosticCounts();
					}
					foreach (var channel in device.DeviceTxChannels.AllChannels) {
						channel.ResetDiagnosticCounts();
					}
				}
			}
			// print summary counts for all selected devices
			if (deviceList.Count > 1) {
				Console.WriteLine("Summary for specified devices");
				Console.WriteLine(componentTable.Tabulate(allComponents, false));
				var totals = new List<ChannelSummary> { rxTotals, txTotals };
				Console.WriteLine(summaryTable.Tabulate(totals, false));
			}
		}

		/// <summary>
		/// A mutable row whose counters are assigned for one device or added up across devices. The
		/// index list is filled only for per-device rows.
		/// </summary>
		class ComponentStatistics {
			private readonly string componentName;
			private uint refreshCount;
			private uint stillStaleCount;
			private uint markedStaleCount;
			private uint updatedCount;
			private readonly List<IndexStatistic> indexStatistics;

			public ComponentStatistics(string componentName) {
				this.componentName = componentName;
				indexStatistics = new List<IndexStatistic>();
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
		/// A mutable accumulator row whose totals are built up with +=, first per device and then
		/// across devices.
		/// </summary>
		class ChannelSummary {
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
		/// An immutable row for one component index, created only when at least one of its two
		/// counts is nonzero.
		/// </summary>
		class IndexStatistic {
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
	}
}
