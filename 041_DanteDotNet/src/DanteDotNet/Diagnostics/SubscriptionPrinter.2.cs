/*
 * Prints client subscriptions as a table. For an empty array it prints a single message. Otherwise
 * it prints the count and then the rows, grouped by device name and ordered by channel within each
 * device. The column layout lives in a shared static Tabulator, and its availability column
 * converts an endpoint's network mask into network ids through GetNetworks.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.CmdInterp.OutputFormatting;
    using PRIRORA.DanteDotNet; // for NetworkId
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using SolteRen.ConMon;
    using PRIRORA.UtilsLib;

    internal sealed class SubscriptionPrinter
    {
        #region Operations

        public static void PrintSubscriptions(ClientSubscription[] subscriptions)
        {
            int count = subscriptions.Length;

            // Returning here prints a message instead of an empty table with only headers.
            if (count == 0)
            {
                Console.WriteLine("No client subscriptions.");
                return;
            }

            Console.WriteLine("Client subscriptions (count: {0}):", count);

            // GroupBy keeps the devices in the order of their first appearance, so devices are not
            // sorted; only the channels within each device are ordered.
            Console.WriteLine(Columns.Tabulate(subscriptions.GroupBy(_ => _.DeviceName).SelectMany(group => group.OrderBy(_ => _.Channel)), false));
        }

        #endregion

        #region Common

        /// <summary>
        /// The last two columns both read Addresses: availability shows which networks the mask
        /// marks, while local addresses prints the addresses themselves.
        /// </summary>
        private static readonly Tabulator<ClientSubscription> Columns = new Tabulator<ClientSubscription>(
            new ColumnDefinition<ClientSubscription>("device", _ => _.DeviceName),
            new ColumnDefinition<ClientSubscription>("channel", _ => _.Channel),
            new ColumnDefinition<ClientSubscription>("status", _ => _.RxStatus),
            new ColumnDefinition<ClientSubscription>("valid", _ => _.IsValid.ToCheckMarkString()),
            new ColumnDefinition<ClientSubscription>("inst. id", _ => _.InstanceId),
            ColumnDefinition<ClientSubscription>.Build("availability", _ => _.Addresses,
                _ => GetNetworks(_).AsString(), null),
            ColumnDefinition<ClientSubscription>.Build("local addresses", _ => _.Addresses, _ => _.Addresses.AsString(false, true), null)
        );

        /// <summary>
        /// Yields the low network before the primary one; a mask with both flags gives both ids,
        /// and a mask with neither gives an empty sequence.
        /// </summary>
        private static IEnumerable<NetworkId> GetNetworks(MultiNetworkEndpoint endpoint)
        {
            if (endpoint.Mask.HasFlag(NetwMask.LOW))
                yield return NetworkId.AUDIO_LOW;

            if (endpoint.Mask.HasFlag(NetwMask.PRIMARY))
                yield return NetworkId.AUDIO_PRIMARY;
        }

        #endregion
    }
}
