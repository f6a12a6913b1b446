/*
 * Formats client subscriptions as a console table with one row per subscription. Rows are grouped
 * by device name and sorted by channel within each group.
 */
using System.Collections.Generic;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal sealed class SubscriptionPrinter
	{
		/// <summary>
		/// Column order here sets the table's column order. Availability turns the endpoint mask
		/// into network names, and local addresses joins the endpoint's addresses with spaces.
		/// </summary>
		private static readonly Tabulator<ClientSubscription> tabulator = new Tabulator<ClientSubscription>(
			new ColumnDefinition<ClientSubscription>("device", cs => cs.DeviceName),
			new ColumnDefinition<ClientSubscription>("channel", cs => cs.Channel),
			new ColumnDefinition<ClientSubscription>("status", cs => cs.RxStatus),
			new ColumnDefinition<ClientSubscription>("valid", cs => cs.IsValid.ToCheckMarkString()),
			new ColumnDefinition<ClientSubscription>("inst. id", cs => cs.InstanceId),
			ColumnDefinition<ClientSubscription>.Build("availability", cs => cs.Addresses, eps => GetNetworks(eps).AsString(), null),
			ColumnDefinition<ClientSubscription>.Build("local addresses", cs => cs.Addresses, eps => eps.Addresses.AsString(false, true, " "), null));

		/// <summary>
		/// Bit 0x0001 yields network A and bit 0x0002 yields B. A mask of 0x0003 gives A then B,
		/// and a mask of 0 gives an empty sequence.
		/// </summary>
		private static IEnumerable<NetworkId> GetNetworks(MultiNetworkEndpoint subscriptionManager)
		{
			ushort portFlag = subscriptionManager.Mask;
			
			if ((portFlag & 0x0001) != 0)
			{
				yield return NetworkId.A;
			}
			
			if ((portFlag & 0x0002) != 0)
			{
				yield return NetworkId.B;
			}
		}

		public static void Print(ClientSubscription[] subscriptions)
		{
			int count = subscriptions.Length;

			// An empty array prints a single line instead of an empty table.
			if (count == 0)
			{
				System.Console.WriteLine("No client subscriptions.");
				return;
			}
			
			System.Console.WriteLine("Client subscriptions (count: {0}):", count);

			// GroupBy keeps devices in the order they first appear, and OrderBy sorts each
			// device's rows by channel enum value.
			System.Console.WriteLine(tabulator.Tabulate(
				subscriptions.GroupBy(cs => cs.DeviceName).SelectMany(g => g.OrderBy(cs => cs.Channel))));
		}
	}
}
