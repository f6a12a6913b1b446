/*
 * Prints update and staleness statistics for routing devices as console tables, one block per
 * device and then totals across the devices given. BatchBuildServer walks the device list once.
 * For each device it builds a per-component array indexed by the integer value of each
 * DeviceComponentId, collects per-index counts, and adds the device's figures into running
 * component and Rx/Tx totals. It then prints the component table, the optional channel tables, the
 * per-index tables and a Rx/Tx summary. The nested classes are row holders that the static
 * tabulators read through their column lambdas.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.CmdInterp.OutputFormatting;
	using SolteRen.Routing;
	using RoutingDevice = PRIRORA.DanteDotNet.Routing.RoutingDevice;

	/** <summary>Common utility functions for showing update statistics of devices.</summary> */
	internal static class RegistryInfo
	{
		/** <summary>Tabulator for component ID statistics.</summary> */
		private static readonly Tabulator<ComponentStatistics> componentTabulator = new Tabulator<ComponentStatistics>(
			new ColumnDefinition<ComponentStatistics>(
				"component",
				statistics => statistics.ComponentName),
			new ColumnDefinition<ComponentStatistics>(
				"update",
				statistics => statistics.UpdateCount),
			new ColumnDefinition<ComponentStatistics>(
				"still stale",
				statistics => statistics.StillStaleCount),
			new ColumnDefinition<ComponentStatistics>(
				"marked stale",
				statistics => statistics.MarkedStaleCount),
			new ColumnDefinition<ComponentStatistics>(
				"updated",
				statistics => statistics.UpdatedCount));

		/** <summary>Tabulator for Rx channel statistics.</summary> */
		private static readonly Tabulator<RxChannel> rxChannelTabulator = new Tabulator<RxChannel>(
			new ColumnDefinition<RxChannel>(
				"channel",
				RxChannel => RxChannel.DebugName),
			new ColumnDefinition<RxChannel>(
				"marked stale",
				RxChannel => RxChannel.MarkedStaleCount),
			new ColumnDefinition<RxChannel>(
				"refreshed",
				RxChannel => RxChannel.RefreshPropertiesCount),
			new ColumnDefinition<RxChannel>(
				"found stale",
				RxChannel => RxChannel.FoundStaleCount));

		/** <summary>Tabulator for Tx channel statistics.</summary> */
		private static readonly Tabulator<TxChannel> txChannelTabulator = new Tabulator<TxChannel>(
			new ColumnDefinition<TxChannel>(
				"channel",
				TxChannel => TxChannel.DebugName),
			new ColumnDefinition<TxChannel>(
				"marked stale",
				TxChannel => TxChannel.MarkedStaleCount),
			new ColumnDefinition<TxChannel>(
				"refreshed",
				TxChannel => TxChannel.RefreshPropertiesCount),
			new ColumnDefinition<TxChannel>(
				"found stale",
				TxChannel => TxChannel.FoundStaleCount));

		/** <summary>Tabulator for Device Rx/Tx statistics.</summary> */
		private static readonly Tabulator<ChannelTotals> summaryTabulator = new Tabulator<ChannelTotals>(
			new ColumnDefinition<ChannelTotals>(
				"summary",
				totals => totals.LabelName),
			new ColumnDefinition<ChannelTotals>(
				"marked stale",
				totals => totals.MarkedTotal),
			new ColumnDefinition<ChannelTotals>(
				"refresh",
				totals => totals.RefreshTotal),
			new ColumnDefinition<ChannelTotals>(
				"found stale",
				totals => totals.FoundStaleTotal));

		/** <summary>Tabulator for per-index statistics.</summary> */
		private static readonly Tabulator<IndexStatistic> indexTabulator = new Tabulator<IndexStatistic>(
			new ColumnDefinition<IndexStatistic>(
				"index",
				statistic => statistic.Index),
			new ColumnDefinition<IndexStatistic>(
				"update",
				statistic => statistic.UpdateCount),
			new ColumnDefinition<IndexStatistic>(
				"marked stale",
				statistic => statistic.StaleCount));

		/** <summary>Prints update statistics for each device, and totals over all specified devices.</summary> */
		public static void BatchBuildServer(IEnumerable<RoutingDevice> devices, bool showChannels, bool resetCounts)
		{
			ChannelTotals rxTotals = new ChannelTotals("Device Rx");
			ChannelTotals txTotals = new ChannelTotals("Device Tx");

			// The array length is the number of enum names and each slot is addressed by casting
			// the enum value to int, so the enum values must be distinct and run from 0 to
			// count-1; three members valued 0, 1 and 2 fill slots 0 to 2, while a value of 5 would
			// throw IndexOutOfRangeException.
			ComponentStatistics[] componentTotals = new ComponentStatistics[Enum.GetNames(typeof(DeviceComponentId)).Length];
			foreach (object componentValue in Enum.GetValues(typeof(DeviceComponentId)))
				componentTotals[(int)componentValue] = new ComponentStatistics(componentValue.ToString());

			// The sequence is materialized once so that the device loop and the Count check at the
			// end read the same items, and a deferred query is not enumerated twice; a sequence
			// that is already an IList is used as is.
			IList<RoutingDevice> deviceList = devices as IList<RoutingDevice> ?? devices.ToList();
			foreach (var device in deviceList)
			{
				Console.WriteLine("Statistics for device : " + device.DebugName);

				// A fresh array for each device keeps this device's rows apart from
				// componentTotals, which only receives them by addition further down.
				ComponentStatistics[] deviceStatistics = new ComponentStatistics[Enum.GetNames(typeof(DeviceComponentId)).Length];
				foreach (object componentValue in Enum.GetValues(typeof(DeviceComponentId)))
				{
					int index = (int)componentValue;
					DeviceComponentId componentId = (DeviceComponentId)componentValue;

					deviceStatistics[index] = new ComponentStatistics(componentValue.ToString())
					{
						UpdateCount = device.UpdateComponentCount(componentId),
						StillStaleCount = device.ComponentStillStaleCount(componentId),
						MarkedStaleCount = device.MarkedComponentStaleCount(componentId),
						UpdatedCount = device.ComponentUpdatedCount(componentId)
					};

					// Every index from 0 up to MaxComponentIndex-1 is queried, but only indexes
					// with a non-zero update or stale count become rows; with MaxComponentIndex 4
					// and only index 2 reporting 3 updates and 0 stale marks, the list gets the
					// single row (2, 3, 0).
					for (uint componentIndex = 0; componentIndex < device.MaxComponentIndex; componentIndex++)
					{
						uint updateCount = device.UpdateComponentIndexCount(componentId, componentIndex);
						uint staleCount = device.MarkedComponentIndexStaleCount(componentId, componentIndex);

						if (updateCount > 0 || staleCount > 0)
						{
							deviceStatistics[index].IndexStatistics.Add(
								new IndexStatistic(
									componentIndex,
									updateCount,
									staleCount));
						}
					}

					// Running totals are summed from the per-device values just read, so the
					// cross-device table matches the sum of the per-device tables; uint addition
					// wraps silently on overflow in C#'s default unchecked context.
					componentTotals[index].UpdateCount += deviceStatistics[index].UpdateCount;
					componentTotals[index].StillStaleCount += deviceStatistics[index].StillStaleCount;
					componentTotals[index].MarkedStaleCount += deviceStatistics[index].MarkedStaleCount;
					componentTotals[index].UpdatedCount += deviceStatistics[index].UpdatedCount;
				}

				Console.WriteLine(componentTabulator.Tabulate(deviceStatistics));

				if (showChannels)
				{
					Console.WriteLine(rxChannelTabulator.Tabulate(device.DeviceRxChannels.AllChannels));
					Console.WriteLine(txChannelTabulator.Tabulate(device.DeviceTxChannels.AllChannels));
				}

				foreach (object componentValue in Enum.GetValues(typeof(DeviceComponentId)))
				{
					if (deviceStatistics[(int)componentValue].IndexStatistics.Count > 0)
					{
						Console.WriteLine(string.Format("index change counts for {0}", componentValue));
						Console.WriteLine(indexTabulator.Tabulate(deviceStatistics[(int)componentValue].IndexStatistics));
					}
				}

				{
					// The device's Rx subtotal is summed over all its Rx channels, so it equals
					// the column sums of the Rx channel table whether or not that table was
					// printed.
					ChannelTotals deviceRx = new ChannelTotals("Device Rx");

					foreach (RxChannel rxChannel in device.DeviceRxChannels.AllChannels)
					{
						deviceRx.MarkedTotal += rxChannel.MarkedStaleCount;
						deviceRx.RefreshTotal += rxChannel.RefreshPropertiesCount;
						deviceRx.FoundStaleTotal += rxChannel.FoundStaleCount;
					}

					// These additions must come before the optional reset below, otherwise the
					// cross-device summary would miss this device's channel counts.
					rxTotals.MarkedTotal += deviceRx.MarkedTotal;
					rxTotals.RefreshTotal += deviceRx.RefreshTotal;
					rxTotals.FoundStaleTotal += deviceRx.FoundStaleTotal;

					{
						ChannelTotals deviceTx = new ChannelTotals("Device Tx");

						foreach (TxChannel txChannel in device.DeviceTxChannels.AllChannels)
						{
							deviceTx.MarkedTotal += txChannel.MarkedStaleCount;
							deviceTx.RefreshTotal += txChannel.RefreshPropertiesCount;
							deviceTx.FoundStaleTotal += txChannel.FoundStaleCount;
						}

						txTotals.MarkedTotal += deviceTx.MarkedTotal;
						txTotals.RefreshTotal += deviceTx.RefreshTotal;
						txTotals.FoundStaleTotal += deviceTx.FoundStaleTotal;

						// Both subtotals are printed together as a two-row table labelled "Device
						// Rx" and "Device Tx".
						Console.WriteLine("Summary for device : " + device.DebugName);
						{
							List<ChannelTotals> deviceSummary = new List<ChannelTotals> { deviceRx, deviceTx };

							Console.WriteLine(summaryTabulator.Tabulate(deviceSummary));

							// The reset runs only after this device's tables are printed and its
							// counts are added to the totals. The device and each of its Rx and Tx
							// channels are cleared, so the next call reports only activity since
							// this one.
							if (resetCounts)
							{
								device.ResetDiagnosticCounts();
								foreach (RxChannel rxChannel in device.DeviceRxChannels.AllChannels)
									rxChannel.ResetDiagnosticCounts();

								foreach (TxChannel txChannel in device.DeviceTxChannels.AllChannels)
									txChannel.ResetDiagnosticCounts();
							}
						}
					}
				}
			}

			// The cross-device summary appears only for two or more devices, because with one
			// device it would repeat that device's own tables; with no devices nothing at all is
			// printed.
			if (deviceList.Count > 1)
			{
				Console.WriteLine("Summary for specified devices");
				Console.WriteLine(componentTabulator.Tabulate(componentTotals));

				List<ChannelTotals> totals = new List<ChannelTotals> { rxTotals, txTotals };

				Console.WriteLine(summaryTabulator.Tabulate(totals));
			}
		}

		/** <summary>Component ID name/Action statistics, for use by Tabulator.</summary> */
		private class ComponentStatistics
		{
			/// <summary>
			/// Holds the enum member's ToString text, which becomes the "component" column value.
			/// </summary>
			private readonly string componentName;
			/// <summary>
			/// The four counters start at zero and are set once per device, or added to in place
			/// when the object serves as a cross-device total.
			/// </summary>
			private uint updateCount;
			private uint stillStaleCount;
			private uint markedStaleCount;
			private uint updatedCount;
			/// <summary>
			/// Created empty in the constructor and filled only by BatchBuildServer with non-zero
			/// index rows; it stays empty for objects in componentTotals.
			/// </summary>
			private readonly List<IndexStatistic> indexStatistics;

			public ComponentStatistics(string componentName)
			{
				this.componentName = componentName;
				this.indexStatistics = new List<IndexStatistic>();
			}

			public string ComponentName
			{
				get
				{
					return this.componentName;
				}
			}

			public uint UpdateCount
			{
				get
				{
					return this.updateCount;
				}
				set
				{
					this.updateCount = value;
				}
			}

			public uint StillStaleCount
			{
				get
				{
					return this.stillStaleCount;
				}
				set
				{
					this.stillStaleCount = value;
				}
			}

			public uint MarkedStaleCount
			{
				get
				{
					return this.markedStaleCount;
				}
				set
				{
					this.markedStaleCount = value;
				}
			}

			public uint UpdatedCount
			{
				get
				{
					return this.updatedCount;
				}
				set
				{
					this.updatedCount = value;
				}
			}

			public List<IndexStatistic> IndexStatistics
			{
				get
				{
					return this.indexStatistics;
				}
			}
		}

		/** <summary>Subtotal counters for device, for use by Tabulator.</summary> */
		private class ChannelTotals
		{
			/// <summary>
			/// The label is the text shown in the "summary" column, "Device Rx" or "Device Tx".
			/// </summary>
			private readonly string labelName;
			/// <summary>
			/// The totals start at zero and only grow through += in BatchBuildServer, either per
			/// device or across all devices.
			/// </summary>
			private uint markedTotal;
			private uint refreshTotal;
			private uint foundStaleTotal;

			public ChannelTotals(string labelName)
			{
				this.labelName = labelName;
			}

			public string LabelName
			{
				get
				{
					return this.labelName;
				}
			}

			public uint MarkedTotal
			{
				get
				{
					return this.markedTotal;
				}
				set
				{
					this.markedTotal = value;
				}
			}

			public uint RefreshTotal
			{
				get
				{
					return this.refreshTotal;
				}
				set
				{
					this.refreshTotal = value;
				}
			}

			public uint FoundStaleTotal
			{
				get
				{
					return this.foundStaleTotal;
				}
				set
				{
					this.foundStaleTotal = value;
				}
			}
		}

		/** <summary>Index/Action count for use by Tabulator.</summary> */
		private class IndexStatistic
		{
			/// <summary>
			/// A fixed snapshot of one index's counts, taken at the moment it was read from the
			/// device.
			/// </summary>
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
				get
				{
					return this.index;
				}
			}

			public uint UpdateCount
			{
				get
				{
					return this.updateCount;
				}
			}

			public uint StaleCount
			{
				get
				{
					return this.staleCount;
				}
			}
		}
	}
}
