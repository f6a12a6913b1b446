/*
 * Prints client subscriptions as a console table and defines two console commands that ask the
 * ConMon client to globally subscribe to, or unsubscribe from, one channel type.
 * ClientSubscriptionPrinter keeps one static column layout that every call shares. ShowNetwork
 * sorts the rows and hands them to that layout, and GetNetworks turns an endpoint's mask into the
 * networks it covers. Each command parses a channel type, sends a GlobalSubscriptionRequest, and
 * logs both the request and, through its callback, the response.
 */
#region using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.DanteDotNet.Diagnostics {
  internal sealed class ClientSubscriptionPrinter {
    /// <summary>
    /// The column layout is built once and reused by every ShowNetwork call. The first five columns
    /// read one value per subscription, with the valid flag shown as a check mark. The last two
    /// columns take the subscription's Addresses and format each MultiNetworkEndpoint: availability
    /// lists the networks from GetNetworks, and local addresses prints the endpoint's own
    /// addresses.
    /// </summary>
    private static readonly
      Tabulator<ClientSubscription>
        SubscriptionTable =
          new
            Tabulator<ClientSubscription>(new
                                            ColumnDefinition<
                                              ClientSubscription>
                                            ("device",
                                             subscription => subscription.DeviceName),
                                          new
                                            ColumnDefinition<
                                              ClientSubscription>
                                            ("channel",
                                             subscription => subscription.Channel),
                                          new
                                            ColumnDefinition<
                                              ClientSubscription>
                                            ("status",
                                             subscription => subscription.RxStatus),
                                          new
                                            ColumnDefinition<
                                              ClientSubscription>
                                            ("valid",
                                             subscription => subscription.IsValid
                                                                   .
                                                                   ToCheckMarkString()),
                                          new
                                            ColumnDefinition<
                                              ClientSubscription>
                                            ("inst. id",
                                             subscription =>
                                               subscription.InstanceId),
                                          ColumnDefinition<ClientSubscription>
                                           .
                                           Build<MultiNetworkEndpoint>("availability",
                                                            subscription =>
                                                              subscription
                                                                .Addresses,
                                                            endpoint =>
                                                              GetNetworks(endpoint)
                                                                .
                                                                AsString(false),
                                                            null),
                                          ColumnDefinition<ClientSubscription>
                                           .
                                           Build<MultiNetworkEndpoint>("local addresses",
                                                            subscription =>
                                                              subscription
                                                                .Addresses,
                                                            endpoint =>
                                                              endpoint
                                                                .Addresses
                                                                .AsString(false,
                                                                 true),
                                                            null));
    /// <summary>
    /// Lazily yields the networks whose bits are set in the endpoint mask, primary before
    /// secondary. Only bits 1 and 2 are read, so mask 3 yields Primary then Secondary, mask 2
    /// yields Secondary alone, and mask 0, or a value with only higher bits set, yields nothing.
    /// </summary>
    private static IEnumerable<NetworkId> GetNetworks(MultiNetworkEndpoint endpoint) {
      const ushort primaryBit = 1,
                   secondaryBit = 2;
      var bits = endpoint.Mask;
      if ((bits & primaryBit) != 0)
        yield return NetworkId.Primary;
      if ((bits & secondaryBit) != 0)
        yield return NetworkId.Secondary;
    }
    public ClientSubscriptionPrinter() {}
    /// <summary>
    /// Expects a non-null array; an empty one prints a notice instead of an empty table.
    /// </summary>
    public static void ShowNetwork(ClientSubscription[] subscriptions) {
      int count = subscriptions.Length;
      if (count == 0) {
        Console.WriteLine("No client subscriptions.");
        return;
      }
      Console.WriteLine("Client subscriptions (count: {0}):", count);
      // Rows are grouped by device name, with groups in the order each name first appears, and
      // each group is sorted by channel. For input B/2, A/1, B/1 the rows come out B/1, B/2, A/1.
      Console
        .WriteLine(SubscriptionTable
                   .Tabulate(subscriptions
                             .GroupBy(subscription => subscription.DeviceName)
                             .SelectMany(group => group.OrderBy(subscription => subscription.Channel)),
                             false));
    }
  }
  /// <summary>
  /// Console command that asks the ConMon client's global channel subscriber to subscribe to the
  /// channel type given in the mandatory argument.
  /// </summary>
  internal class GlobalSubscribeCommand : Command {
    public GlobalSubscribeCommand() {}
    /// <summary>
    /// Builds a new Cmd on each read, binding the command name, help text, Execute and the channel
    /// type argument.
    /// </summary>
    public override CmdBase Cmd =>
      new Cmd
        ("GSUBscribe", "Globally subscribe to monitoring messages",
         Execute, MandatoryChannelTypeArg);
    private void Execute(UserArgumentValues args) {
      // When no channel type can be extracted, the command stops without sending anything.
      if (!ExtractChannelType(args, out var channelType))
        return;
      var subscriptionRequest =
        new GlobalSubscriptionRequest(channelType) {
          Callback = OnResponse
        };
      // The request carries OnResponse, so the outcome is logged from that callback, separately
      // from the next line, which only records that the request was sent.
      DanteAPI.ConMonClient.GlobalChannelSubscriber.GlobalSubscribe(subscriptionRequest);
      Trace.TraceEvent(TraceEventType.Information, 0,
                       "Requested to globally-subscribe to " + channelType);
    }
    /// <summary>
    /// Logs the channel and ResultString of the answered request, using only the request passed in.
    /// </summary>
    public static void OnResponse(GlobalSubscriptionRequest request) =>
      Trace.TraceEvent(TraceEventType.Information, 0,
                      "Response to request to global-subscribe to " +
                      request.Channel
                               .ToString() + ": " + request.ResultString);
  }
  /// <summary>
  /// Counterpart of GlobalSubscribeCommand that sends the same kind of request through
  /// GlobalUnsubscribe, with its own callback and log texts.
  /// </summary>
  internal class GlobalUnsubscribeCommand : Command {
    public GlobalUnsubscribeCommand() {}
    public override CmdBase Cmd =>
      new Cmd
        ("GUNSUBscribe", "Globally unsubscribe from monitoring messages",
         Execute, MandatoryChannelTypeArg);
    private void Execute(UserArgumentValues args) {
      if (!ExtractChannelType(args, out var channelType))
        return;
      var subscriptionRequest =
        new GlobalSubscriptionRequest(channelType) {
          Callback = OnResponse
        };
      // Uses a GlobalSubscriptionRequest just as subscribing does; only the subscriber method
      // called differs.
      DanteAPI.ConMonClient.GlobalChannelSubscriber.GlobalUnsubscribe(subscriptionRequest);
      Trace.TraceEvent(TraceEventType.Information, 0,
                       "Requested to globally-unsubscribe from " + channelType);
    }
    public static void OnResponse(GlobalSubscriptionRequest request) =>
      Trace.TraceEvent(TraceEventType.Information, 0,
                      "Response to request to global-unsubscribe from " +
                      request.Channel
                               .ToString() + ": " + request.ResultString);
  }
}
