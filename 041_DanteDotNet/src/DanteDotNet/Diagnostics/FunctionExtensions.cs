/*
 * Prints diagnostic counters for routing devices to the console as text tables. RegisterTreeNode
 * reads each device's per-component counts, per-index counts and per-channel counts, and prints
 * them one device at a time. It adds each device's figures to running totals, can reset the device
 * and channel counters once they are printed, and ends with a combined summary when more than one
 * device was given. ReplacePage prints one row per device with a column for each status handler
 * type in a fixed label-to-type map. The column layouts are static readonly fields, built once and
 * shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	/// <summary>
	/// Holds the column layouts for the statistics tables, and RegisterTreeNode, which fills and
	/// prints them.
	/// </summary>
	internal static class FileTable
	{
		// ------------------
		#region BLOCK: Rx and Tx Channels

		private static readonly Tabulator<ComponentStatistics> componentTable = new Tabulator<ComponentStatistics>(
			new ColumnDefinition<ComponentStatistics>(
				                        "component" , x => x.ComponentName),
			new ColumnDefinition<ComponentStatistics>("update"    , x => x.UpdateCount),
			new ColumnDefinition<ComponentStatistics>("still stale", x => x.StillStaleCount),
			new ColumnDefinition<ComponentStatistics>("marked stale"  , x => x.MarkedStaleCount),
			new ColumnDefinition<ComponentStatistics>("updated"     , x => x.UpdatedCount));

		/// <summary>
		/// These columns read the channel's own live counters, so the values cover the period since
		/// the channel's last ResetDiagnosticCounts.
		/// </summary>
		private static readonly Tabulator<SolteRen.Routing.RxChannel> rxChannelTable = new Tabulator<SolteRen.Routing.RxChannel>(
			new ColumnDefinition<SolteRen.Routing.RxChannel>(
				                    "channel"    , x => x.DebugName),
			new ColumnDefinition<SolteRen.Routing.RxChannel>("marked stale", x => x.MarkedStaleCount),
			new ColumnDefinition<SolteRen.Routing.RxChannel>("refreshed", x => x.RefreshPropertiesCount),
			new ColumnDefinition<SolteRen.Routing.RxChannel>("found stale", x => x.FoundStaleCount));

		private static readonly Tabulator<SolteRen.Routing.TxChannel> txChannelTable = new Tabulator<SolteRen.Routing.TxChannel>(
			new ColumnDefinition<SolteRen.Routing.TxChannel>(
				                    "channel"    , x => x.DebugName),
			new ColumnDefinition<SolteRen.Routing.TxChannel>("marked stale", x => x.MarkedStaleCount),
			new ColumnDefinition<SolteRen.Routing.TxChannel>("refreshed", x => x.RefreshPropertiesCount),
			new ColumnDefinition<SolteRen.Routing.TxChannel>("found stale", x => x.FoundStaleCount));

		#endregion

		// ------------------
		#region BLOCK: Component/Group Stats

		private class ComponentStatistics
		{
			private readonly string componentName;

			/// <summary>
			/// Every counter starts at zero and the index list starts empty, so one instance can
			/// serve as a single device's row or as a running total grown with +=.
			/// </summary>
			public ComponentStatistics( string componentName )
			{
				this.componentName = componentName;
				indexStatistics  = new List<ComponentIndexStatistics>();
			}

			public string ComponentName => componentName;

			private uint updateCount;

			public uint UpdateCount
			{
				get => updateCount;
				set => updateCount = value;
			}

			private uint stillStaleCount;

			public uint StillStaleCount
			{
				get => stillStaleCount;
				set => stillStaleCount = value;
			}

			private uint markedStaleCount;

			public uint MarkedStaleCount
			{
				get => markedStaleCount;
				set => markedStaleCount = value;
			}

			private uint updatedCount;

			public uint UpdatedCount
			{
				get => updatedCount;
				set => updatedCount = value;
			}

			/// <summary>
			/// Only indexes with a nonzero update or marked-stale count are added, so an empty list
			/// means that component had no index activity.
			/// </summary>
			private readonly List<ComponentIndexStatistics> indexStatistics;

			public List<ComponentIndexStatistics> IndexStatistics => indexStatistics;
		}

		#endregion

		// ------------------
		#region BLOCK: Component Index Stats

		private class ComponentIndexStatistics
		{
			/// <summary>
			/// Snapshot of one index, built once from the device's counters and never changed.
			/// </summary>
			private readonly uint index;

			private readonly uint updateCount;

			private readonly uint staleCount;

			public ComponentIndexStatistics( uint index , uint updateCount , uint staleCount )
			{
				this.index = index;
				this.updateCount = updateCount;
				this.staleCount = staleCount;
			}

			public uint Index => index;

			public uint UpdateCount => updateCount;

			public uint StaleCount => staleCount;
		}

		#endregion

		// ------------------
		#region BLOCK: Device Rx and Device Tx

		private class ChannelTotals
		{
			/// <summary>
			/// Mutable so that the same type can hold both one device's channel sums and the grand
			/// totals across devices.
			/// </summary>
			private readonly string labelName;

			public ChannelTotals( string labelName ) { this.labelName = labelName; }

			public string LabelName => labelName;

			private uint markedTotal;

			public uint MarkedTotal
			{
				get => markedTotal;
				set => markedTotal = value;
			}

			private uint refreshTotal;

			public uint RefreshTotal
			{
				get => refreshTotal;
				set => refreshTotal = value;
			}

			private uint foundStaleTotal;

			public uint FoundStaleTotal
			{
				get => foundStaleTotal;
				set => foundStaleTotal = value;
			}
		}

		/// <summary>
		/// The "marked stale" column shows StaleCount, which is filled from
		/// MarkedComponentIndexStaleCount.
		/// </summary>
		private static readonly Tabulator<ComponentIndexStatistics> indexTable = new Tabulator<ComponentIndexStatistics>(
			new ColumnDefinition<ComponentIndexStatistics>(
				                    "index"   , x => x.Index      ),
			new ColumnDefinition<ComponentIndexStatistics>("update"  , x => x.UpdateCount),
			new ColumnDefinition<ComponentIndexStatistics>("marked stale", x => x.StaleCount )
		);

		private static readonly Tabulator<ChannelTotals> summaryTable = new Tabulator<ChannelTotals>(
			new ColumnDefinition<ChannelTotals>(
				                    "summary"       , x => x.LabelName     ),
			new ColumnDefinition<ChannelTotals>("marked stale", x => x.MarkedTotal   ),
			new ColumnDefinition<ChannelTotals>("refresh"  , x => x.RefreshTotal),
			new ColumnDefinition<ChannelTotals>("found stale"  , x => x.FoundStaleTotal)
		);

		#endregion

		// ------------------
		public static void RegisterTreeNode( IEnumerable<RoutingDevice> devices , bool showChannels , bool resetCounts )
		{
			// Keep a count of device totals
			var rxGrandTotal = new ChannelTotals("Device Rx");
			var txGrandTotal = new ChannelTotals("Device Tx" );
			// Slots are addressed by (int)id, so the enum values must run from 0 to the name count
			// minus one; any value at or beyond the name count would throw
			// IndexOutOfRangeException.
			var componentTotals = new ComponentStatistics[Enum.GetNames( typeof( DeviceComponentId ) ).Length];
			foreach ( DeviceComponentId id in Enum.GetValues( typeof( DeviceComponentId ) ) )
			{
				componentTotals[(int)id] = new ComponentStatistics( id.ToString() );
			}

			// Generate a list from the enumerable
			var deviceList = devices as IList<RoutingDevice> ?? devices.ToList();
			foreach ( var device in deviceList )
			{
				Console.WriteLine("Statistics for device : " + device.DebugName);

				var stats = new ComponentStatistics[Enum.GetNames(typeof(DeviceComponentId)).Length];
				foreach (DeviceComponentId id in Enum.GetValues(typeof(DeviceComponentId)))
				{
					var idx = (int)id;
					stats[idx] = new ComponentStatistics(id.ToString())
					                {
						                UpdateCount     = device.UpdateComponentCount(id)    ,
						                StillStaleCount = device.ComponentStillStaleCount(id),
						                MarkedStaleCount     = device.MarkedComponentStaleCount(id)    ,
						                UpdatedCount    = device.ComponentUpdatedCount(id)
					                };

					// Checks every index from 0 up to MaxComponentIndex - 1, for each component in
					// turn.
					for (var i = 0u; i < device.MaxComponentIndex; i++)
					{
						var updated = device.UpdateComponentIndexCount(id, i);
						var staleCount = device.MarkedComponentIndexStaleCount(id, i);
						// Skips idle indexes; with 64 indexes of which 2 changed, the index table
						// gets just 2 rows.
						if (updated > 0 || staleCount > 0)
						{
							stats[idx].IndexStatistics.Add(new ComponentIndexStatistics(i, updated, staleCount));
						}
					}

					componentTotals[idx].UpdateCount += stats[idx].UpdateCount;
					componentTotals[idx].StillStaleCount += stats[idx].StillStaleCount;
					componentTotals[idx].MarkedStaleCount += stats[idx].MarkedStaleCount;
					componentTotals[idx].UpdatedCount += stats[idx].UpdatedCount;
				}

				Console.WriteLine( componentTable.Tabulate( stats , false ) );

				if ( showChannels )
				{
					Console.WriteLine( rxChannelTable.Tabulate( device.DeviceRxChannels.AllChannels , false ) );
					Console.WriteLine( txChannelTable.Tabulate( device.DeviceTxChannels.AllChannels , false ) );
				}

				// Index tables come after the component table and the optional channel tables, one
				// per component that had index activity.
				foreach (DeviceComponentId id in Enum.GetValues(typeof(DeviceComponentId)))
				{
					if (stats[(int)id].IndexStatistics.Count > 0)
					{
						Console.WriteLine( string.Format( "index change counts for {0}" , id ) );
						Console.WriteLine(indexTable.Tabulate(stats[(int)id].IndexStatistics , false));
					}
				}

				// The per-device summary is summed from the channel counters rather than taken
				// from the device, then added to the grand totals below.
				var rxTotal = new ChannelTotals("Device Rx" );
				foreach ( var rxChannel in device.DeviceRxChannels.AllChannels )
				{
					rxTotal.MarkedTotal     += rxChannel.MarkedStaleCount    ;
					rxTotal.RefreshTotal += rxChannel.RefreshPropertiesCount;
					rxTotal.FoundStaleTotal     += rxChannel.FoundStaleCount    ;
				}

				rxGrandTotal.MarkedTotal += rxTotal.MarkedTotal;
				rxGrandTotal.RefreshTotal += rxTotal.RefreshTotal;
				rxGrandTotal.FoundStaleTotal += rxTotal.FoundStaleTotal;

				var txTotal = new ChannelTotals("Device Tx" );
				foreach ( var txChannel in device.DeviceTxChannels.AllChannels )
				{
					txTotal.MarkedTotal     += txChannel.MarkedStaleCount    ;
					txTotal.RefreshTotal += txChannel.RefreshPropertiesCount;
					txTotal.FoundStaleTotal     += txChannel.FoundStaleCount    ;
				}

				txGrandTotal.MarkedTotal += txTotal.MarkedTotal;
				txGrandTotal.RefreshTotal += txTotal.RefreshTotal;
				txGrandTotal.FoundStaleTotal += txTotal.FoundStaleTotal;

				Console.WriteLine("Summary for device : " + device.DebugName);

				var summary = new List<ChannelTotals> { rxTotal , txTotal };
				Console.WriteLine( summaryTable.Tabulate( summary , false ) );

				// Resetting comes last, after this device's counts have been printed and added to
				// the totals, so the report still holds the pre-reset values.
				if (!resetCounts) continue;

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

			// With one device the combined summary would repeat that device's summary, and with
			// zero devices only nothing is printed.
			if (deviceList.Count > 1)
			{
				Console.WriteLine("Summary for specified devices");
				Console.WriteLine( componentTable.Tabulate( componentTotals , false ));
				var summary = new List<ChannelTotals> { rxGrandTotal , txGrandTotal };
				Console.WriteLine( summaryTable.Tabulate( summary , false ) );
			}
		}
	} // Class

	/// <summary>
	/// Holds the status handler map and ReplacePage, which reports each device's handler states as
	/// a table.
	/// </summary>
	internal static class MethodInvoker
	{
		/// <summary>
		/// Each key becomes a column header and its type picks the handler shown in that column.
		/// Keys and Values are read at the same position, so each label stays paired with its type.
		/// </summary>
		private static readonly Dictionary<string , Type> statusHandlerTypes = new Dictionary<string , Type> {
			{ "Network Int" , typeof( DeviceNetworkInterfacesHandler ) } ,
			{ "Manufacturer Ver" , typeof( DeviceManufacturerVersionsHandler ) } ,
			{ "Routing Ready" , typeof( DeviceRoutingReadyHandler ) } ,
			{ "Sample Rate" , typeof( DeviceSampleRateHandler ) } ,
			{ "Switch Vlan" , typeof( DeviceSwitchVlanConfigHandler ) } ,
		};

		public static void ReplacePage( IEnumerable<RoutingDevice> devices , bool detailed )
		{
			Console.WriteLine("Displaying Status Handler states for each device...");
			Console.WriteLine();
			Console.WriteLine("'" + true.ToCheckMarkString() + "' = Has successfully received status.");
			Console.WriteLine("(##) = Number of query attempts.");
			Console.WriteLine();

			var columns = new List<ColumnDefinition<RoutingDevice>>();
			for ( var idx = 0 ; idx < statusHandlerTypes.Count ; idx++ )
			{
				// A copy is needed because the lambda runs later, at tabulation. A for-loop
				// variable is shared across iterations, so without the copy every column would see
				// idx equal to Count and ElementAt would throw.
				var currentIndex = idx;
				columns.Add( new ColumnDefinition<RoutingDevice>(
					                statusHandlerTypes.Keys.ElementAt( currentIndex ) ,
					                x =>
					                {
						                // IsInstanceOfType also matches subclasses of the listed
						                // type, and only the first matching handler is shown. A
						                // device with no such handler gets an empty cell.
						                var handler = x.StatusHandlers.FirstOrDefault( y => statusHandlerTypes.Values.ElementAt( currentIndex ).IsInstanceOfType( y ) );
						                // A handler that received status after 3 query attempts
						                // shows the check-mark string for true followed by " (3)".
						                return handler != null ? $"{handler.HasReceivedStatus.ToCheckMarkString()} ({handler.StatusQueryAttempts})" : "";
					                } ) );
			}

			// Inserting at positions 0 to 3 puts name, state, online and complete, in that order,
			// ahead of the handler columns built above.
			columns.Insert( 0 , new ColumnDefinition<RoutingDevice>(
				                   "name" ,  x => x.Names ));
			columns.Insert( 1 , new ColumnDefinition<RoutingDevice>(
				                "state" ,  x => x.State ));
			columns.Insert( 2 , new ColumnDefinition<RoutingDevice>(
				                   "online" , x => x.IsOnline.GetValueOrDefault().ToCheckMarkString() ));
			columns.Insert( 3 , new ColumnDefinition<RoutingDevice>(
				                   "complete" , x => x.StatusHandlers.All( y => y.HasReceivedStatus ).ToCheckMarkString() 
				) );
			
			var tabulator = new Tabulator< RoutingDevice > ( columns.ToArray() );

			// The detailed flag is handed straight to Tabulate, where the statistics tables always
			// pass false.
			Console.WriteLine( tabulator.Tabulate( devices , detailed ));
		}
	}
}
