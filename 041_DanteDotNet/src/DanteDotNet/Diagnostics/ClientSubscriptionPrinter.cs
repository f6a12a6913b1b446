/*
 * Prints a console table of client subscriptions, one row for each subscription, through a single
 * static Tabulator. Its columns show device name, channel, receive status, validity, instance id
 * and two views of each subscription's endpoint addresses. Print is the entry point: it reports an
 * empty set with a message, and otherwise prints a count header and passes the rows to the
 * tabulator, grouped by device and sorted by channel. GetNetworks turns an endpoint's mask into
 * the network identifiers shown in the availability column.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ClientSubscriptionPrinter
    {
        /// <summary>
        /// Built once for the class and shared by every Print call; the last two columns both read
        /// Addresses, one showing which networks an endpoint is on and the other the endpoint's own
        /// addresses.
        /// </summary>
        private static readonly Tabulator<ClientSubscription> tabulator =
            new Tabulator<ClientSubscription>(
                new ColumnDefinition<ClientSubscription>("device",
                                                         subscription => subscription.DeviceName),
                new ColumnDefinition<ClientSubscription>("channel", subscription => subscription.Channel),
                new ColumnDefinition<ClientSubscription>("status", subscription => subscription.RxStatus),
                new ColumnDefinition<ClientSubscription>("valid",
                                                         subscription => subscription.IsValid.ToCheckMarkString()),
                new ColumnDefinition<ClientSubscription>("inst. id", subscription => subscription.InstanceId),
                ColumnDefinition<ClientSubscription>.Build<MultiNetworkEndpoint>("availability", subscription => subscription.Addresses,
                                                                                 endpoint =>
                                                                                 GetNetworks(endpoint)
                                                                                          .AsString(false, false, " "), null),
                ColumnDefinition<ClientSubscription>.Build<MultiNetworkEndpoint>("local addresses",
                                                                                 subscription => subscription.Addresses, endpoint =>
                                                                                 endpoint.Addresses
                                                                                          .AsString(false, true, " "), null));

        /// <summary>
        /// Lazily yields networks from the low two mask bits in a fixed order: mask 3 gives Primary
        /// then Secondary, mask 2 gives only Secondary, and mask 0 gives nothing, leaving the cell
        /// empty; higher bits are ignored.
        /// </summary>
        private static IEnumerable<NetworkId> GetNetworks(MultiNetworkEndpoint endpoint)
        {
            if ((endpoint.Mask & 1) != 0)
            {
                yield return NetworkId.Primary;
            }

            if ((endpoint.Mask & 2) != 0)
            {
                yield return NetworkId.Secondary;
            }
        }

        public static void Print(ClientSubscription[] subscriptions)
        {
            // subscriptions must be non-null, since Length is read directly.
            var count = subscriptions.Length;
            if (count == 0)
            {
                Console.WriteLine("No client subscriptions.");
                return;
            }

            Console.WriteLine("Client subscriptions (count: {0}):", count);
            // GroupBy keeps device groups in the order each name first appears, and OrderBy sorts
            // channels within a group, so rows (B,2), (A,1), (B,1) come out as B1, B2, A1.
            Console.WriteLine(
                ClientSubscriptionPrinter.tabulator.Tabulate(
                                                            subscriptions.GroupBy(subscription => subscription.DeviceName)
                                                                     .SelectMany(
                                                                                 group =>
                                                                                 group.OrderBy(
                                                                                                   subscription =>
                                                                                                   subscription.Channel)),
                                                            false));
        }
    }
}
