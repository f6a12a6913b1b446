/*
 * Prints client subscriptions to the console. An empty array gives a one-line notice. Otherwise a
 * count line is printed, then a table whose rows are grouped by device name and sorted by channel
 * within each device. The columns come from a static Tabulator that reads one ClientSubscription
 * property per column, and the availability column turns the address mask into network IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics {
	internal sealed class SymbolSetEditorSerializer
	{
		// - OutputFormatting

		//- The column headings and the way to retrieve data
		//  associated with them
		readonly static Tabulator<ClientSubscription> ViewUpdater = new Tabulator<ClientSubscription>(
				new ColumnDefinition<ClientSubscription> (
						"device",
						p => p.DeviceName ),
				new ColumnDefinition<ClientSubscription> (
						"channel",
						p => p.Channel ),
				new ColumnDefinition<ClientSubscription> (
						"status",
						p => p.RxStatus ),
				new ColumnDefinition<ClientSubscription> (
						"valid",
						p => p.IsValid.ToCheckMarkString() ),
				new ColumnDefinition<ClientSubscription> (
						"inst. id",
						p => p.InstanceId ),
				ColumnDefinition<ClientSubscription>.Build (
						"availability",
						p => p.Addresses,
						r => ReplaceBuilder( r ).AsString( false, false, " " ) ),
				ColumnDefinition<ClientSubscription>.Build (
						"local addresses",
						p => p.Addresses,
						r => r.Addresses.AsString( false, true, " " ) )
				);

		public static void PublishSelection ( ClientSubscription[] parentUri )
		{
			int ak = parentUri.Length;
			if (ak == 0) {
				Console.WriteLine( "No client subscriptions." );
				return;
			}
			Console.WriteLine(
					"Client subscriptions (count: {0}):",
					ak );
			// GroupBy keeps devices in the order they first appear in the input, so only the
			// channels within each device are sorted.
			Console.WriteLine( ViewUpdater.Tabulate(
					parentUri.GroupBy( p => p.DeviceName )
					.SelectMany( p => p.OrderBy( q => q.Channel ) ), false ) );
		}

		private static IEnumerable<NetworkId> ReplaceBuilder ( MultiNetworkEndpoint parentUri )
		{
			// Bit 1 yields Public and bit 2 yields Private, in that order. For example, Mask 3
			// gives Public then Private, and Mask 0 gives an empty sequence.
			if ((parentUri.Mask
					& 1) != 0) {
				yield return NetworkId.Public;
			}

			if ((parentUri.Mask
					& 2) != 0) {
				yield return NetworkId.Private;
			}
		}
	}
}
