/*
 * Provides the console diagnostics commands for monitoring-channel subscriptions: global subscribe
 * and unsubscribe by channel type, unsubscribe from a device, and printing the configured
 * subscriptions as a filtered table. XmlFileSite builds one "SUBscriptions" command level and adds
 * each command's Cmd to it. Each handler reads its arguments through helpers inherited from
 * Command and returns early when a required value is absent. The subscribe commands send request
 * objects to Client subscribers, with static callbacks that trace the response. Print narrows
 * Client's configured subscriptions by the given switches and hands the result to
 * ToolbarSerializer.Print, which orders it and renders the table.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics {
  internal sealed class ToolbarSerializer {
    /// <summary>
    /// Shared table layout for every print; the last two columns both read the subscription's
    /// Addresses endpoint, one turning its mask into network names and the other listing the
    /// endpoint's own addresses.
    /// </summary>
    private static readonly Tabulator<ClientSubscription> Table =
      new Tabulator<ClientSubscription>(
          new ColumnDefinition<ClientSubscription>("device", s => s.DeviceName),
          new ColumnDefinition<ClientSubscription>("channel", s => s.Channel),
          new ColumnDefinition<ClientSubscription>("status", s => s.RxStatus),
          new ColumnDefinition<ClientSubscription>("valid", s => s.IsValid.ToCheckMarkString()),
          new ColumnDefinition<ClientSubscription>("inst. id", s => s.InstanceId),
          ColumnDefinition<ClientSubscription>.Build("availability", s => s.Addresses, e => GetNetworks(e).AsString(false, false, " "))!,
          ColumnDefinition<ClientSubscription>.Build("local addresses", s => s.Addresses, e => e.Addresses.AsString(false, true, " "))!);

    /// <summary>
    /// Maps mask bits to networks: bit 0 gives PRIMARY and bit 1 gives SECONDARY, in that order;
    /// mask 3 yields both, mask 0 yields nothing, and higher bits are ignored.
    /// </summary>
    private static IEnumerable<NetworkId> GetNetworks(MultiNetworkEndpoint endpoint) {
      var mask = endpoint.Mask;
      if ((mask & 1) != 0) {
        yield return NetworkId.PRIMARY;
      }

      if ((mask & 2) != 0) {
        yield return NetworkId.SECONDARY;
      }
    }

    public static void Print(ClientSubscription[] subscriptions) {
      var count = subscriptions.Length;
      // An empty array prints a message instead of a header and an empty table.
      if (count == 0) {
        System.Console.WriteLine("No client subscriptions.");
        return;
      }
      System.Console.WriteLine("Client subscriptions (count: {0}):", count);
      // GroupBy keeps device groups in the order each device name first appears, and the stable
      // OrderBy sorts channels within a group; input A/2, B/1, A/1 prints as A/1, A/2, B/1.
      System.Console.WriteLine(
          Table.Tabulate(
              subscriptions
                 .GroupBy(s => s.DeviceName)
                 .SelectMany(g => g.OrderBy(s => s.Channel)),
              false));
    }
  }

  internal class DeploymentService : Command {
    public override CmdBase Cmd
      => new Cmd("GSUBscribe",
                 "Globally subscribe to monitoring messages",
                 HandleGlobalSubscribe,
                 MandatoryChannelTypeArg);

    private void HandleGlobalSubscribe(UserArgumentValues args) {
      // When no channel type can be extracted, no request is sent.
      if (!ExtractChannelType(
              args,
              out var channel
              )) {
        return;
      }

      // The callback is attached before the request is handed over, so the later response is
      // traced by OnGlobalSubscribeResponse.
      var request = new GlobalSubscriptionRequest(channel) {
                                                             Callback =
                                                               OnGlobalSubscribeResponse
                                                           };
      Client.GlobalSubscriber.GlobalSubscribe(request);
      // This trace only records that the request was handed over; the outcome is reported by the
      // callback.
      Trace.TraceEvent(TraceEventType.Information,
                       0,
                       "Requested to globally-subscribe to " + channel);
    }

    /// <summary>
    /// Logs ErrorString whatever it holds, so success and failure responses both produce an
    /// Information entry.
    /// </summary>
    public static void OnGlobalSubscribeResponse(GlobalSubscriptionRequest request) {
      Trace.TraceEvent(TraceEventType.Information,
                       0,
                       "Response to request to global-subscribe to " +
                       request.Channel +
                       ": " +
                       request.ErrorString);
    }
  }

  internal class ComponentSerializer : Command {
    public override CmdBase Cmd
      => new Cmd("GUNSUBscribe",
                 "Globally unsubscribe from monitoring messages",
                 HandleGlobalUnsubscribe,
                 MandatoryChannelTypeArg);

    private void HandleGlobalUnsubscribe(UserArgumentValues args) {
      if (!ExtractChannelType(
              args,
              out var channel
              )) {
        return;
      }

      // Reuses GlobalSubscriptionRequest as the subscribe command does; only the subscriber method
      // and the callback differ.
      var request = new GlobalSubscriptionRequest(channel) {
                                                             Callback =
                                                               OnGlobalUnsubscribeResponse
                                                           };
      Client.GlobalSubscriber.GlobalUnsubscribe(request);
      Trace.TraceEvent(TraceEventType.Information,
                       0,
                       "Requested to globally-unsubscribe from " + channel);
    }

    /// <summary>
    /// Traced at Information level even when ErrorString describes a failure.
    /// </summary>
    public static void OnGlobalUnsubscribeResponse(GlobalSubscriptionRequest request) {
      Trace.TraceEvent(TraceEventType.Information,
                       0,
                       "Response to request to global-unsubscribe from " +
                       request.Channel +
                       ": " +
                       request.ErrorString);
    }
  }

  internal sealed class ProcessService : Command {
    /// <summary>
    /// Used both to declare the optional argument and to read its value back in HandlePrint, so the
    /// two always match.
    /// </summary>
    private const string DeviceArg = "device";

    /// <summary>
    /// Each letter becomes a switch that selects one channel type; the two switch tables currently
    /// share no letter.
    /// </summary>
    private static readonly EnumSwitchArgumentsHelper<ChannelType>
      ChannelSwitches =
        new(
            new Dictionary<char, ChannelType> {
                                                {
                                                  'k',
                                                  ChannelType.Commands
                                                },
                                                {
                                                  'm',
                                                  ChannelType
                                                     .ReceiveMediaStats
                                                },
                                                { 's', ChannelType.Audio },
                                                {
                                                  'c',
                                                  ChannelType.DeviceController
                                                },
                                                {
                                                  'l',
                                                  ChannelType
                                                     .AudioLatencyAndStats
                                                },
                                                {
                                                  'b',
                                                  ChannelType
                                                     .UnicastClocking
                                                },
                                                {
                                                  'v',
                                                  ChannelType.DanteVideoAudio
                                                },
                                                {
                                                  'e',
                                                  ChannelType.AudioEvents
                                                },
                                                {
                                                  'a',
                                                  ChannelType
                                                     .ChannelEnumerator
                                                },
                                              });

    /// <summary>
    /// Letters here select receive statuses and are used alongside the channel switches on the same
    /// Print command.
    /// </summary>
    private static readonly EnumSwitchArgumentsHelper<RxStatus>
      RxStatusSwitches =
        new(
            new Dictionary<char, RxStatus> {
                                             {
                                               'o',
                                               RxStatus
                                                 .UNICAST_AND_MULTICAST
                                             },
                                             { 'i', RxStatus.MULTICAST },
                                             { 't', RxStatus.CLOCKLOCK },
                                             { 'n', RxStatus.UNICAST },
                                             { 'z', RxStatus.NORMAL },
                                             { 'p', RxStatus.PENDING },
                                             { 'r', RxStatus.REREQUEST },
                                             {
                                               'x',
                                               RxStatus.UCAST_SENDER_MISSING
                                             },
                                             {
                                               'u',
                                               RxStatus
                                                 .CLOCKLOCK_DROPPED
                                             },
                                             {
                                               'd',
                                               RxStatus
                                                 .MULTICAST_DROPPED
                                             },
                                           });

    public override CmdBase Cmd
      => new Cmd("Print",
                 "Print ConMon channel subscriptions; omit switches to print all subscribed channels.",
                 HandlePrint,
                 GetArguments().ToArray());

    /// <summary>
    /// Arguments are produced in this order: the device filter, then the channel switches, then the
    /// status switches.
    /// </summary>
    private static IEnumerable<Argument> GetArguments() {
      yield return new OptionalArgument(DeviceArg, "Whole or partial device name to filter by.");
      foreach (var argument in ChannelSwitches.BuildArguments(c => $"Filter by the {c} channel.")) {
        yield return argument;
      }
      foreach (var argument in RxStatusSwitches.BuildArguments(r => $"Filter by the {r} receive status.")) {
        yield return argument;
      }
    }

    /// <summary>
    /// Filters compose as AND across groups and OR within a group; -s -m -p keeps Audio or
    /// ReceiveMediaStats subscriptions whose status is PENDING.
    /// </summary>
    private void HandlePrint(UserArgumentValues args) {
      // The query is deferred, so the filter messages below print before any subscription is
      // examined; it is evaluated only at ToArray.
      var subscriptions = Client.ConfiguredChannelSubscriptions.AllSubscriptions.AsEnumerable();

      var channels = ChannelSwitches.GetPresentEnumEntries(args);
      if (channels.Length != 0) {
        System.Console.WriteLine("Filtering by ConMon channel {0}.", channels.AsString(false, false, " "));
        // Contains on the array of selected values lets any one of several switched channels
        // match.
        subscriptions = subscriptions.Where(s => channels.Contains(s.Channel));
      }

      var statuses = RxStatusSwitches.GetPresentEnumEntries(args);
      if (statuses.Length != 0) {
        System.Console.WriteLine("Filtering by rx status {0}.",
                                 statuses.AsString(false, false, " "));
        subscriptions = subscriptions.Where(s => statuses.Contains(s.RxStatus));
      }
      if (args.GetValueForArgument(DeviceArg, out string deviceName)) {
        System.Console.WriteLine("Filtering by device name {0}.", deviceName);
        // Matching is a case-insensitive substring test using current-culture ToLower on both
        // sides; "amp" matches "Stage-AMP-1".
        var lowerName = deviceName.ToLower();
        subscriptions = subscriptions.Where(s => s.DeviceName.ToLower().Contains(lowerName));
      }

      // Materialising here gives Print a fixed count for its header and the same items for the
      // table.
      ToolbarSerializer.Print(subscriptions.ToArray());
    }
  }

  internal sealed class XmlFileSite : Command {
    /// <summary>
    /// Built once in the constructor, so Cmd returns this same level instance on every access,
    /// unlike the other commands, which create a new Cmd each time.
    /// </summary>
    private readonly CmdLevel level;
    internal XmlFileSite() {
      level = new CmdLevel("SUBscriptions", "Commands that configure subscriptions");
      // Commands are added in this order, each from a new command object.
      level.AddCmd(new DeploymentService().Cmd);
      level.AddCmd(new ComponentSerializer().Cmd);
      level.AddCmd(new ProcessService().Cmd);
      level.AddCmd(new ReferenceInvoker().Cmd);
      level.AddCmd(new DomainInvoker().Cmd);
    }

    public override CmdBase Cmd => level;
  }

  internal class DomainInvoker : Command {
    public override CmdBase Cmd
      => new Cmd("UNSUBscribe",
                 "Unsubscribe from a device",
                 HandleUnsubscribe,
                 CommonDiagnostics.MandatoryDeviceNameArg,
                 OptionalChannelTypeArg);

    private void HandleUnsubscribe(UserArgumentValues args) {
      // A null name means no usable device argument was given, and nothing is unsubscribed.
      var deviceName = ExtractMandatoryDeviceName(args);
      if (deviceName == null) {
        return;
      }

      // With a channel type, only that channel of the device is unsubscribed; without one, every
      // configured subscription for the device is.
      if (ExtractChannelType(args, out var channel)) {
        Unsubscribe(channel, deviceName);
        return;
      }

      // The name match here is exact and case-sensitive, unlike the substring filter in Print.
      foreach (var subscription
               in Client
                 .ConfiguredChannelSubscriptions.AllSubscriptions.Where(s => s.DeviceName == deviceName)) {
        Unsubscribe(subscription.Channel,
                    deviceName);
      }
    }

    /// <summary>
    /// Sends one unsubscribe request and logs whether the subscriber accepted it; the final result
    /// still arrives later through OnUnsubscribeResponse.
    /// </summary>
    private void Unsubscribe(ChannelType channel, string deviceName) {
      var request = new SubscriptionRequest(channel, deviceName) {
                                                                   Callback =
                                                                     OnUnsubscribeResponse
                                                                 };
      // A false return is logged at Error level as a rejection, while acceptance is logged at
      // Information level.
      if (Client.ChannelsSubscriber.Unsubscribe(request)) {
        Trace.TraceEvent(TraceEventType.Information,
                         0,
                         "Request to unsubscribe from " +
                         channel +
                         " channel of " +
                         deviceName +
                         " accepted.");
      }
      else {
        Trace.TraceEvent(TraceEventType.Error,
                         0,
                         "Request to unsubscribe from " +
                         channel +
                         " channel of " +
                         deviceName +
                         " rejected.");
      }
    }

    /// <summary>
    /// Reports the channel, device and ErrorString from the completed request, whatever ErrorString
    /// holds.
    /// </summary>
    public static void OnUnsubscribeResponse(SubscriptionRequest request) {
      Trace.TraceEvent(TraceEventType.Information,
                       0,
                       "Response to request to unsubscribe from " +
                       request.Channel +
                       " of " +
                       request.DeviceName +
                       ": " +
                       request.ErrorString);
    }
  }
}
