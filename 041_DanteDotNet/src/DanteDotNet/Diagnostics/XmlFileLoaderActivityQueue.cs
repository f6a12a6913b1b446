/*
 * Prints client subscriptions as a console table. A static Tabulator defines seven columns, and
 * two of them derive text from each subscription's multi-network endpoint: one lists the networks
 * flagged in its mask, the other its local addresses. BuildAssistant prints a message for an empty
 * array. Otherwise it prints the count and tabulates rows grouped by device name and ordered by
 * channel within each group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class XmlFileLoaderActivityQueue  
    {
        /// <summary>
        /// The column definitions hold no per-call state, so one static table serves every call.
        /// The last two columns pass a selector for Addresses and a separate function that turns
        /// that endpoint into text.
        /// </summary>
        private static readonly Tabulator<ClientSubscription> SubscriptionTable =
                        new Tabulator<ClientSubscription>(
                                new ColumnDefinition<ClientSubscription>("device",
                            cd => cd.DeviceName),new ColumnDefinition<ClientSubscription>("channel",
                            cd => cd.Channel),new ColumnDefinition<ClientSubscription>("status",
                            cd => cd.RxStatus),new ColumnDefinition<ClientSubscription>("valid",
                            cd => cd.IsValid.ToCheckMarkString()),new ColumnDefinition<ClientSubscription>("inst. id",
                            cd => cd.InstanceId),
                                ColumnDefinition<ClientSubscription>.Build(
                                                           "availability", cd => cd.Addresses, nep =>
                                                               GetAvailableNetworks(nep)
                                                                      .AsString()),
                                ColumnDefinition<ClientSubscription>.Build(
                                                           "local addresses", cd => cd.Addresses, nep =>
                                                               nep.Addresses.AsString(false, true))
                                                  );

        /// <summary>
        /// Bit 0 of the mask yields Network0 and bit 1 yields Network1, and higher bits are
        /// ignored. A mask of 3 gives both networks, 2 gives only Network1, and 0 gives none.
        /// </summary>
        private static IEnumerable<NetworkId> GetAvailableNetworks(MultiNetworkEndpoint endpoint)
        {
            ushort mask = endpoint.Mask;
            if ((mask & 1) != 0) {
                yield return NetworkId.Network0;
            }

            if ((mask & 2) != 0) {
                yield return NetworkId.Network1;
            }
        }

        public static void BuildAssistant(ClientSubscription[] subscriptions)
        {
            int count = subscriptions.Length;
            // The array must not be null, since Length is read first. An empty array prints a
            // message instead of an empty table.
            if (count == 0) {
                Console.WriteLine("No client subscriptions.");
                return;
            }

            Console.WriteLine("Client subscriptions (count: {0}):", count);
            // GroupBy keeps groups in the order each device name first appears, so devices are not
            // sorted. Only the channels within a device are ordered.
            Console.WriteLine(
                SubscriptionTable.Tabulate(subscriptions.GroupBy(subscription => subscription.DeviceName)
                                       .SelectMany(
                                           group => group.OrderBy(subscription => subscription.Channel)), false));
        }
    }
}
