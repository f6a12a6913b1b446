/*
 * Prints the client's subscriptions to the console as a table. A shared static tabulator defines
 * seven columns, one value per subscription. Two of these columns expand each endpoint in a
 * subscription's address list: one shows which networks the endpoint is on, and one shows its
 * local addresses. BuildImage prints a message for an empty array. Otherwise it prints the count
 * and then the table, with rows grouped by device name and sorted by channel within each device.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using SolteRen.ConMon;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using static PRIRORA.UtilsLib.EnumerableExtensions;
using System;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  /// <summary>
  /// Client subscriptions lister.
  /// </summary>
  internal sealed class NodeFactory
  {
    /// <summary>
    /// Built once and reused on every call; the final null passed to each multi-endpoint column is
    /// handed to Build unchanged.
    /// </summary>
    readonly static Tabulator<ClientSubscription> tabulator =
        new Tabulator<ClientSubscription>(
          new ColumnDefinition<ClientSubscription>(
            "device", subscription => subscription.DeviceName
          ),
          new ColumnDefinition<ClientSubscription>(
            "channel", subscription => subscription.Channel
          ),
          new ColumnDefinition<ClientSubscription>(
            "status", subscription => subscription.RxStatus
          ),
          new ColumnDefinition<ClientSubscription>(
            "valid", subscription => subscription.IsValid.ToCheckMarkString()
          ),
          new ColumnDefinition<ClientSubscription>(
            "inst. id", subscription => subscription.InstanceId
          ),
          ColumnDefinition<ClientSubscription>.Build<MultiNetworkEndpoint>(
            "availability",
            subscription => subscription.Addresses,
              address => GetNetworkIds(address).AsString(false, false, " "),
            null
          ),
          ColumnDefinition<ClientSubscription>.Build<MultiNetworkEndpoint>(
            "local addresses",
            subscription => subscription.Addresses,
              address => address.Addresses.AsString(false, true, " "),
            null
          )
        );

    /// <summary>
    /// Bit 0 of the mask marks the primary network and bit 1 the secondary. For example, mask 3
    /// yields Primary then Secondary, mask 2 yields only Secondary, and mask 0 yields nothing.
    /// Other bits are ignored.
    /// </summary>
    static IEnumerable<PRIRORA.DanteDotNet.NetworkId> GetNetworkIds(MultiNetworkEndpoint address)
    {
      var mask = address.Mask;
      if ((mask & 1) != 0)
        yield return PRIRORA.DanteDotNet.NetworkId.Primary;
      if ((mask & 2) != 0)
        yield return PRIRORA.DanteDotNet.NetworkId.Secondary;
    }

    public static void BuildImage(ClientSubscription[] subscriptions)
    {
      int count = subscriptions.Length;
      if (count == 0)
      {
        Console.WriteLine("No client subscriptions.");
        return;
      }
      Console.WriteLine("Client subscriptions (count: {0}):", count);
      // GroupBy keeps devices in the order each name first appears, so devices are not sorted.
      // Only the channels within each device are ordered, so inputs A/2, B/1, A/1 print as A/1,
      // A/2, B/1.
      Console.WriteLine(
        tabulator.Tabulate(
          subscriptions.GroupBy(
            subscription => subscription.DeviceName
          ).SelectMany(
            group => group.OrderBy(subscription => subscription.Channel)
          ),
          false
        )
      );
    }
  }
}
