/*
 * Prints an array of client subscriptions to the console as a table. A shared static tabulator
 * defines the columns. Two of those columns read the subscription's address endpoint and render it
 * through the private formatters: one turns the endpoint's mask bits into network names, and the
 * other lists its local IP endpoints. RebuildServer prints a count header and then the rows,
 * grouped by device name and sorted by channel within each group, or prints a single line when the
 * array is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ConditionCollection
    {
        public ConditionCollection()
        {
        }

        /// <summary>
        /// Built once and shared by every call; columns print in the order given here, and the last
        /// two both read Addresses but format it differently.
        /// </summary>
        private static readonly Tabulator<ClientSubscription> SubscriptionTable =
            new Tabulator<ClientSubscription>(
                new ColumnDefinition<ClientSubscription>("device",
                    subscription => subscription.DeviceName), new ColumnDefinition<ClientSubscription>(
                    "channel", subscription => subscription.Channel),
                new ColumnDefinition<ClientSubscription>("status",
                    subscription => subscription.RxStatus), new ColumnDefinition<ClientSubscription>(
                    "valid", subscription => subscription.IsValid.ToCheckMarkString()), new ColumnDefinition<ClientSubscription>("inst. id",
                    subscription => subscription.InstanceId),
                ColumnDefinition<ClientSubscription>.Build("availability",
                    subscription => subscription.Addresses, FormatAvailability),
                ColumnDefinition<ClientSubscription>.Build("local addresses",
                    subscription => subscription.Addresses, FormatLocalAddresses));

        private static IEnumerable<NetworkId> GetAvailableNetworks(MultiNetworkEndpoint
            endpoint)
        {
            // Bit 0 of the mask means primary and bit 1 means secondary, so a mask of 3 yields
            // both, 2 yields only secondary, and 0 yields nothing.
            if ((endpoint.Mask & (1 << 0)) != 0) yield return NetworkId.Primary;
            if ((endpoint.Mask & (1 << 1)) != 0) yield return NetworkId.Secondary;
        }

        private static object FormatAvailability(MultiNetworkEndpoint endpoint)
        {
            return GetAvailableNetworks(endpoint).AsString(false, false, " ");
        }

        private static object FormatLocalAddresses(MultiNetworkEndpoint endpoint)
        {
            return endpoint.Addresses.AsString<IPEndPoint>(false, true, " ");
        }

        public static void RebuildServer(ClientSubscription[] subscriptions)
        {
            var count = subscriptions.Length;
            if (count == 0)
            {
                Console.WriteLine("No client subscriptions.");
                return;
            }

            Console.WriteLine("Client subscriptions (count: {0}):", count);
            // GroupBy keeps devices in order of first appearance and OrderBy is a stable sort, so
            // subscriptions given as A/2, B/1, A/1 print as A/1, A/2, B/1.
            Console.WriteLine(SubscriptionTable.Tabulate(subscriptions
                .GroupBy(subscription => subscription.DeviceName).SelectMany(group =>
                    group.OrderBy(subscription => subscription.Channel)), false));
        }
    }
}
