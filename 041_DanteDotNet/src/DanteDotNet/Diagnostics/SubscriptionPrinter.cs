/*
 * Formats client channel subscriptions as a console table. A single static Tabulator defines the
 * columns; two of them derive network availability and local addresses from each subscription's
 * multi-network endpoint. PrintSubscriptions prints the count, or a fixed message for an empty
 * array. It then passes the rows to the tabulator, grouped by device name and sorted by channel
 * within each device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.UtilsLib;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	/// <summary>
	/// Class for printing information about the client's channel subscriptions.
	/// </summary>
	internal sealed class SubscriptionPrinter
	{
		#region Private fields

		/// <summary>
		/// Shared by every call to PrintSubscriptions. The availability column decodes the endpoint
		/// mask through GetAvailableNetworks, and the local addresses column formats the endpoint's
		/// address list.
		/// </summary>
		private static readonly Tabulator<SolteRen.ConMon.ClientSubscription> subscriptionTabulator =
			new Tabulator<SolteRen.ConMon.ClientSubscription>(
				new[]
				{
					new ColumnDefinition<ClientSubscription>("device",   subscription => subscription.DeviceName),
					new ColumnDefinition<ClientSubscription>("channel",  subscription => subscription.Channel),
					new ColumnDefinition<ClientSubscription>("status",   subscription => subscription.RxStatus),
					new ColumnDefinition<ClientSubscription>("valid",    subscription => subscription.IsValid.ToCheckMarkString()),
					new ColumnDefinition<ClientSubscription>("inst. id", subscription => subscription.InstanceId),
					ColumnDefinition<ClientSubscription>.Build<MultiNetworkEndpoint>("availability",
					                                                                 subscription => subscription.Addresses,
					                                                                 addresses => GetAvailableNetworks(addresses).AsString(),
					                                                                 null),
					ColumnDefinition<ClientSubscription>.Build<MultiNetworkEndpoint>("local addresses",
					                                                                 subscription => subscription.Addresses,
					                                                                 addresses => addresses.Addresses.AsString(false, true),
					                                                                 null)
				}
			);

		#endregion

		#region Private static methods

		#region Yield methods

		private static IEnumerable<NetworkId> GetAvailableNetworks(MultiNetworkEndpoint endpoint)
		{
			// Only the two lowest mask bits are read: 0x03 yields Primary then Secondary, 0x02
			// yields Secondary only, and 0 yields nothing. Higher bits are ignored.
			ushort mask = endpoint.Mask;

			if ((mask & 0x01) != 0)
			{
				yield return NetworkId.Primary;
			}

			if ((mask & 0x02) != 0)
			{
				yield return NetworkId.Secondary;
			}
		}

		#endregion

		#endregion

		#region Internal static methods

		/// <summary>
		/// Print the data structures representing client channel subscriptions.
		/// </summary>
		public static void PrintSubscriptions(SolteRen.ConMon.ClientSubscription[] subscriptions)
		{
			int amount = subscriptions.Length;

			switch (amount)
			{
				// An empty array prints only this line, with no table header or rows.
				case 0:
					Console.WriteLine("No client subscriptions.");
					return;

				default:
					Console.WriteLine("Client subscriptions (count: {0}):", amount);
					break;
			}

			Console.WriteLine
			(
				subscriptionTabulator.Tabulate
				(
					subscriptions.GroupBy(subscription => subscription.DeviceName)
					             .SelectMany(group => group.OrderBy(subscription => subscription.Channel)),
					false
				)
			);
		}

		#endregion
	}
}
