/*
 * Formats client subscriptions as a console table. ReplaceControl prints a count line and then the
 * table, or a single message when the array is empty. Rows are grouped by device name and ordered
 * by channel within each group. Two columns derive from the subscription's MultiNetworkEndpoint:
 * one turns its bit mask into network ids via GetNetworks, and one lists its addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics {
    sealed internal class OptionsHelper {
        /// <summary>
        /// Built once and shared. The availability and local addresses columns both project
        /// m.Addresses first and then format that endpoint, so each reads the same endpoint value.
        /// </summary>
        static private readonly Tabulator<ClientSubscription> SubscriptionTable = new Tabulator<ClientSubscription>(
                                                                                                            new ColumnDefinition<ClientSubscription>(
                                                                                                                 "device", m => m.DeviceName),
                                                                                                             new ColumnDefinition<ClientSubscription>(
                                                                                                                 "channel", m => m.Channel),
                                                                                                             new ColumnDefinition<ClientSubscription>("status", m => m.RxStatus),
                                                                                                             new ColumnDefinition<ClientSubscription>("valid", m => m.IsValid.ToCheckMarkString()),
                                                                                                             new ColumnDefinition<ClientSubscription>("inst. id", m => m.InstanceId),
                                                                                                             ColumnDefinition<ClientSubscription>.Build<MultiNetworkEndpoint>(
                                                                                                                 "availability", m => m.Addresses, e => GetNetworks(e).AsString()),
                                                                                                             ColumnDefinition<ClientSubscription>.Build<
                                                                                                                 MultiNetworkEndpoint>(
                                                                                                                 "local addresses", m => m.Addresses, e => e.Addresses.AsString(ignoreBrackets: true)));

        /// <summary>
        /// Only the low two bits of the mask are tested: bit 0 yields Primary and bit 1 yields
        /// Secondary, in that order. Mask 3 yields both, mask 2 yields Secondary alone, and mask 0
        /// or a mask with only higher bits set yields nothing.
        /// </summary>
        static private IEnumerable<NetworkId> GetNetworks(MultiNetworkEndpoint endpoint) {
            ushort mask = endpoint.Mask;

            if ((mask & 0x1) != 0) yield return NetworkId.Primary;
            if ((mask & 0x2) != 0) yield return NetworkId.Secondary;
        }

        static public void ReplaceControl(ClientSubscription[] subscriptions) {
            var count = subscriptions.Length;

            if (count == 0) {
                Console.WriteLine("No client subscriptions.");
                return;
            }

            Console.WriteLine("Client subscriptions (count: {0}):", count);
            // GroupBy keeps groups in the order in which each device name first appears, so
            // devices are not sorted. For input devices B, A, B, the two B rows print first, and
            // each group is ordered by channel.
            Console.WriteLine(
                              SubscriptionTable.Tabulate(
                                                           subscriptions.GroupBy(m => m.DeviceName).SelectMany(m => m.OrderBy(t => t.Channel))));
        }
    }
}
