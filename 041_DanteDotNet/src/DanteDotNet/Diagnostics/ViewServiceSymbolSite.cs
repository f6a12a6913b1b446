/*
 * Prints the ConMon client subscriptions as a console table with one row per subscription. The
 * columns are device, channel, status, validity, instance id, available networks and local
 * addresses. The column layout is built once in a static Tabulator and reused on every call. Rows
 * are grouped by device name and ordered by channel within each device.
 */
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.UtilsLib;
using static System.Console;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ViewServiceSymbolSite
    {
        /// <summary>
        /// The last two columns take each subscription's Addresses and format every endpoint in it,
        /// one as network names and one as multiline address text.
        /// </summary>
        private static readonly Tabulator<ClientSubscription> table = new Tabulator<ClientSubscription>(
            new ColumnDefinition<ClientSubscription>("device",       subscription => subscription.DeviceName     ),
            new ColumnDefinition<ClientSubscription>("channel",      subscription => subscription.Channel        ),
            new ColumnDefinition<ClientSubscription>("status",       subscription => subscription.RxStatus       ),
            new ColumnDefinition<ClientSubscription>("valid",        subscription => subscription.IsValid.ToCheckMarkString()  ),
            new ColumnDefinition<ClientSubscription>("inst. id",     subscription => subscription.InstanceId     ),
            ColumnDefinition<ClientSubscription>.Build("availability", subscription => subscription.Addresses, endpoint => GetNetworks(endpoint).AsString(        ) ),
            ColumnDefinition<ClientSubscription>.Build("local addresses", subscription => subscription.Addresses, endpoint => endpoint.Addresses.AsString(toMultiline: true) )
        );

        private static IEnumerable<NetworkId> GetNetworks(MultiNetworkEndpoint endpoint)
        {
            // Bit 0 of the mask marks the primary network and bit 1 the secondary. A mask of 3
            // yields both, 2 yields only Secondary, and 0 yields an empty sequence.
            if ((endpoint.Mask & 1) != 0)
            {
                yield return NetworkId.Primary;
            }
            if ((endpoint.Mask & 2) != 0)
            {
                yield return NetworkId.Secondary;
            }
        }

        public static void ChangeMemory(ClientSubscription[] subscriptions)
        {
            // The array must not be null, because Length is read directly. An empty array prints a
            // single notice instead of an empty table.
            int count = subscriptions.Length;
            if (count == 0)
            {
                WriteLine("No client subscriptions.");
                return;
            }
            WriteLine("Client subscriptions (count: {0}):", count);
            // GroupBy keeps device groups in the order each name first appears. Devices are
            // therefore not sorted among themselves; only the channels within a device are.
            WriteLine(
                table.Tabulate(
                    subscriptions
                     .GroupBy(subscription => subscription.DeviceName)
                     .SelectMany(group => group.OrderBy(subscription => subscription.Channel)),
                    false)
                );
        }
    }
}
