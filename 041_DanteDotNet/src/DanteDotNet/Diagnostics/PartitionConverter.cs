/*
 * Collects diagnostic counters from each routing device, prints them as console tables, and can
 * reset them afterwards. Statistics walks the devices once. For each one it reads per-component
 * counts into ComponentStatistics and per-index counts into IndexCount, sums channel counters into
 * ChannelTotals, and prints each table in turn. The same values are added into running totals,
 * which are printed as a combined summary only when more than one device was given. The Tabulator
 * column layouts are static fields built once and reused on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using SolteRen.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using RxChannel = SolteRen.Routing.RxChannel;
using TxChannel = SolteRen.Routing.TxChannel;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal static class PartitionConverter
	{
		/// <summary>
		/// One row of an index table: a component index with its refresh and marked-stale counts,
		/// fixed at construction.
		/// </summary>
		private class IndexCount
		{
			private readonly UInt32 index;
			private readonly UInt32 refreshCount;
			private readonly UInt32 staleCount;

			public IndexCount( UInt32 index, UInt32 refreshCount, UInt32 staleCount )
			{
				this.index = index;
				this.refreshCount = refreshCount;
				this.staleCount = staleCount;
			}

			public UInt32 Index { get { return this.index; } }
			public UInt32 RefreshCount { get { return this.refreshCount; } }
			public UInt32 StaleCount { get { return this.staleCount; } }
		};

		/// <summary>
		/// Counts for one component; the same type holds one device's values and, in
		/// componentTotals, the sums across all devices.
		/// </summary>
		private class ComponentStatistics
		{
			private readonly string componentName;
			private UInt32 refreshCount;
			private UInt32 stillStaleCount;
			private UInt32 markedStaleCount;
			private UInt32 updatedCount;
			private readonly List<IndexCount> indexStatistics;

			public ComponentStatistics( string componentName )
			{
				this.componentName = componentName;
				this.indexStatistics = new List<IndexCount>();
			}

			public string ComponentName { get { return this.componentName; } }
			public UInt32 RefreshCount { get { return this.refreshCount; } set { this.refreshCount = value; } }
			public UInt32 StillStaleCount { get { return this.stillStaleCount; } set { this.stillStaleCount = value; } }
			public UInt32 MarkedStaleCount { get { return this.markedStaleCount; } set { this.markedStaleCount = value; } }
			public UInt32 UpdatedCount { get { return this.updatedCount; } set { this.updatedCount = value; } }
			public List<IndexCount> IndexStatistics { get { return this.indexStatistics; } }
		};


		/// <summary>
		/// Sums of the channel counters over a set of Rx or Tx channels, labelled for the summary
		/// row.
		/// </summary>
		private class ChannelTotals
		{
			private readonly string labelName;
			private UInt32 markedTotal;
			private UInt32 refreshTotal;
			private UInt32 foundStaleTotal;

			public ChannelTotals( string labelName )
			{
				this.labelName = labelName;
			}


			public string LabelName { get { return this.labelName; } }
			public UInt32 MarkedTotal { get { return this.markedTotal; } set { this.markedTotal = value; } }
			public UInt32 RefreshTotal { get { return this.refreshTotal; } set { this.refreshTotal = value; } }
			public UInt32 FoundStaleTotal { get { return this.foundStaleTotal; } set { this.foundStaleTotal = value; } }
		};


		/// <summary>
		/// The column order here sets the column order of every component table, both per device
		/// and in the final summary.
		/// </summary>
		private static readonly Tabulator<ComponentStatistics> componentTable = new Tabulator<ComponentStatistics>(
			new ColumnDefinition<ComponentStatistics>( "component", (component) => component.ComponentName ),
			new ColumnDefinition<ComponentStatistics>( "refresh", (component) => component.RefreshCount ),
			new ColumnDefinition<ComponentStatistics>( "still stale", (component) => component.StillStaleCount ),
			new ColumnDefinition<ComponentStatistics>( "marked stale", (component) => component.MarkedStaleCount ),
			new ColumnDefinition<ComponentStatistics>( "updated", (component) => component.UpdatedCount )
		);

		private static readonly Tabulator<RxChannel> rxChannelTable = new Tabulator<RxChannel>(
			new ColumnDefinition<RxChannel>( "channel", (channel) => channel.DebugName ),
			new ColumnDefinition<RxChannel>( "marked stale", (channel) => channel.MarkedStaleCount ),
			new ColumnDefinition<RxChannel>( "refreshed", (channel) => channel.RefreshPropertiesCount ),
			new ColumnDefinition<RxChannel>( "found stale", (channel) => channel.FoundStaleCount )
		);

		private static readonly Tabulator<TxChannel> txChannelTable = new Tabulator<TxChannel>(
			new ColumnDefinition<TxChannel>( "channel", (channel) => channel.DebugName ),
			new ColumnDefinition<TxChannel>( "marked stale", (channel) => channel.MarkedStaleCount ),
			new ColumnDefinition<TxChannel>( "refreshed", (channel) => channel.RefreshPropertiesCount ),
			new ColumnDefinition<TxChannel>( "found stale", (channel) => channel.FoundStaleCount )
		);

		private static readonly Tabulator<ChannelTotals> totalsTable = new Tabulator<ChannelTotals>(
			new ColumnDefinition<ChannelTotals>( "summary", (total) => total.LabelName ),
			new ColumnDefinition<ChannelTotals>( "marked stale", (total) => total.MarkedTotal ),
			new ColumnDefinition<ChannelTotals>( "refresh", (total) => total.RefreshTotal ),
			new ColumnDefinition<ChannelTotals>( "found stale", (total) => total.FoundStaleTotal )
		);

		/// <summary>
		/// The change column shows the per-index refresh count.
		/// </summary>
		private static readonly Tabulator<IndexCount> indexTable = new Tabulator<IndexCount>(
			new ColumnDefinition<IndexCount>( "index", (controlIndex) => controlIndex.Index ),
			new ColumnDefinition<IndexCount>( "change", (controlIndex) => controlIndex.RefreshCount ),
			new ColumnDefinition<IndexCount>( "marked stale", (controlIndex) => controlIndex.StaleCount )
		);

		/// <summary>
		/// For each device, reading, printing, accumulating and the optional reset happen in that
		/// order, so a reset never hides counts from the tables or totals of the same call.
		/// </summary>
		public static void Statistics( IEnumerable<RoutingDevice> devices, bool showChannels, bool resetCounts )
		{
			ChannelTotals rxTotals = new ChannelTotals( "Device Rx" );
			ChannelTotals txTotals = new ChannelTotals( "Device Tx" );
			// Both component arrays are sized by the number of enum names and indexed by
			// (int)component, which needs the enum values to run from 0 to one less than that
			// count with no gaps.
			ComponentStatistics[] componentTotals = new ComponentStatistics[Enum.GetNames( typeof(DeviceComponentId) ).Length];

			foreach( DeviceComponentId component in Enum.GetValues( typeof(DeviceComponentId) ) )
			{
				componentTotals[(int)component] = new ComponentStatistics( component.ToString() );
			}
			// Materializes the sequence once, so it is not enumerated repeatedly and its Count can
			// decide at the end whether to print the combined summary.
			IList<RoutingDevice> deviceList = devices as IList<RoutingDevice> ?? devices.ToList();
			foreach( var device in deviceList )
			{
				Console.WriteLine( "Statistics for device : " + device.DebugName);

				// declare component refresh and stale counts array
				ComponentStatistics[] componentStatistics = new ComponentStatistics[Enum.GetNames( typeof(DeviceComponentId) ).Length];

				foreach( DeviceComponentId value in Enum.GetValues( typeof(DeviceComponentId) ) )
				{
					int id = (int)value;
					DeviceComponentId component = (DeviceComponentId)value;

					// Reads the four component-level counters for this device into a fresh row;
					// componentTotals keeps the sums across devices.
					componentStatistics[id] = new ComponentStatistics( value.ToString() )
					{
						RefreshCount = device.ComponentRefreshCount( component ),
						StillStaleCount = device.ComponentStillStaleCount( component ),
						MarkedStaleCount = device.MarkedComponentStaleCount( component ),
						UpdatedCount = device.UpdateComponentCount( component )
					};

					// build the index counts
					for( UInt32 componentIndex = 0; componentIndex < device.MaxComponentIndex; componentIndex++ )
					{
						UInt32 componentRefreshCount = device.ComponentIndexRefreshCount( component, componentIndex );
						UInt32 componentStaleCount = device.MarkedComponentIndexStaleCount( component, componentIndex );
						if( componentRefreshCount > 0 || componentStaleCount > 0 )
						{
							componentStatistics[id].IndexStatistics.Add( new IndexCount( componentIndex, componentRefreshCount, componentStaleCount ) );
						}
					}
					// These UInt32 sums wrap past UInt32.MaxValue in C#'s default unchecked
					// context rather than throwing.
					componentTotals[id].RefreshCount += componentStatistics[id].RefreshCount;
					componentTotals[id].StillStaleCount += componentStatistics[id].StillStaleCount;
					componentTotals[id].MarkedStaleCount += componentStatistics[id].MarkedStaleCount;
					componentTotals[id].UpdatedCount += componentStatistics[id].UpdatedCount;
				}
				Console.WriteLine( componentTable.Tabulate( componentStatistics ) );

				// Per-channel tables are printed only when asked for; the channel sums below are
				// computed either way.
				if( showChannels )
				{
					Console.WriteLine( rxChannelTable.Tabulate( device.DeviceRxChannels.AllChannels ) );
					Console.WriteLine( txChannelTable.Tabulate( device.DeviceTxChannels.AllChannels ) );
				}

				// A heading and an index table appear only for components where the loop above
				// kept at least one index.
				foreach( DeviceComponentId component in Enum.GetValues( typeof(DeviceComponentId) ) )
				{
					if( componentStatistics[(int)component].IndexStatistics.Count > 0 )
					{
						Console.WriteLine( String.Format( "index change counts for {0}", component ) );
						Console.WriteLine( indexTable.Tabulate( componentStatistics[(int)component].IndexStatistics ) );
					}
				}

				{
					// Sums this device's Rx channel counters for its own summary row, then adds
					// them into rxTotals for the cross-device summary; the Tx block below does the
					// same for Tx channels.
					ChannelTotals deviceRx = new ChannelTotals( "Device Rx" );
					foreach( var channel in device.DeviceRxChannels.AllChannels )
					{
						deviceRx.MarkedTotal += channel.MarkedStaleCount;
						deviceRx.RefreshTotal += channel.RefreshPropertiesCount;
						deviceRx.FoundStaleTotal += channel.FoundStaleCount;
					}

					rxTotals.MarkedTotal += deviceRx.MarkedTotal;
					rxTotals.RefreshTotal += deviceRx.RefreshTotal;
					rxTotals.FoundStaleTotal += deviceRx.FoundStaleTotal;

					{
						ChannelTotals deviceTx = new ChannelTotals( "Device Tx" );
						foreach( var channel in device.DeviceTxChannels.AllChannels )
						{
							deviceTx.MarkedTotal += channel.MarkedStaleCount;
							deviceTx.RefreshTotal += channel.RefreshPropertiesCount;
							deviceTx.FoundStaleTotal += channel.FoundStaleCount;
						}

						txTotals.MarkedTotal += deviceTx.MarkedTotal;
						txTotals.RefreshTotal += deviceTx.RefreshTotal;
						txTotals.FoundStaleTotal += deviceTx.FoundStaleTotal;

						Console.WriteLine( "Summary for device : " + device.DebugName );

						{
							List<ChannelTotals> totals = new List<ChannelTotals> {
								deviceRx,
								deviceTx
							};
							Console.WriteLine( totalsTable.Tabulate( totals ) );

							// reset counts !!!!
							if( resetCounts )
							{
								// Resetting comes last for the device, after its counts have been
								// printed and added to the totals, so this call still reports the
								// values from before the reset; the device and each of its Rx and
								// Tx channels are reset separately.
								device.ResetDiagnosticCounts();
								foreach( var channel in device.DeviceRxChannels.AllChannels)
								{
									channel.ResetDiagnosticCounts();
								}
								foreach( var channel in device.DeviceTxChannels.AllChannels )
								{
									channel.ResetDiagnosticCounts();
								}
							}
						}
					}
				}
			}

			// With a single device the combined summary would match that device's own tables, so
			// it is printed only for two or more devices; the totals are accumulated regardless.
			if( deviceList.Count > 1 )
			{
				Console.WriteLine( "Summary for specified devices" );
				Console.WriteLine( componentTable.Tabulate( componentTotals ) );
				List<ChannelTotals> totals = new List<ChannelTotals> {
					rxTotals,
					txTotals,
				};
				Console.WriteLine( totalsTable.Tabulate( totals ) );
			}
		}
	}
}
