/*
 * Builds the SUBscriptions command level and the commands in it, which read and change the device
 * channel subscriptions kept by ConMonClient.DeviceChannelSubscriber and list those of
 * ConMonClient.GlobalChannelSubscriber. PrintDevice joins optional channel, receive-status and
 * device-name filters into one lazy query and passes the resulting array to
 * DockingPaneLayoutOutlineAttribute.ShowNetwork. SUBscribe and UNSUBscribe stop early when no
 * device name can be extracted. They build SubscriptionRequest objects whose callbacks trace the
 * later response, and they trace whether each request was accepted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using SolteRen.ConMon;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  /// <summary>
  /// <para>A command level that contains ConMon subscription-specific commands.</para>
  /// </summary>
  internal sealed class SubscriptionCmds : Command
  {
    private readonly CmdLevel cmdLevel;

    internal SubscriptionCmds()
    {
      cmdLevel = new CmdLevel("SUBscriptions", "Commands that configure subscriptions");
      cmdLevel.AddCmd(new StoreEventArgsOutlineAttribute().Cmd);
      cmdLevel.AddCmd(new ToolbarHelperOutlineAttribute().Cmd);
      cmdLevel.AddCmd(new PrintDeviceSubscriptionsCmd().Cmd);
      cmdLevel.AddCmd(new PrintGlobalSubscriptionsCmd().Cmd);
      cmdLevel.AddCmd(new SubscribeCmd().Cmd);
      cmdLevel.AddCmd(new UnsubscribeCmd().Cmd);
    }

    /// <summary>
    /// Returns the level built once in the constructor, while the leaf commands below build a new
    /// Cmd on each read.
    /// </summary>
    public override CmdBase Cmd
    {
      get { return cmdLevel; }
    }
  }

  /// <summary>
  /// Prints device channel subscriptions after narrowing them by any channel switches,
  /// receive-status switches and device-name filter that were given.
  /// </summary>
  internal sealed class PrintDeviceSubscriptionsCmd : Command
  {
    /// <summary>
    /// <para>The keyword for the device name filter.</para>
    /// </summary>
    private const string DeviceArgName = "device";

    public PrintDeviceSubscriptionsCmd()
    {
    }

    /// <summary>
    /// Maps each single-letter switch to a channel. Its letters and those of RxStatusSwitches are
    /// all distinct, and both sets are appended to one argument list of the same command.
    /// </summary>
    private static readonly EnumSwitchArgumentsHelper<ChannelType> ChannelSwitches =
      new EnumSwitchArgumentsHelper<ChannelType>(new Dictionary<char, ChannelType>
      {
        { 'k', ChannelType.Kernel },
        { 'm', ChannelType.Management },
        { 's', ChannelType.Status },
        { 'c', ChannelType.Control },
        { 'l', ChannelType.Local },
        { 'b', ChannelType.Broadcast },
        { 'v', ChannelType.VersionN },
        { 'e', ChannelType.Events },
        { 'a', ChannelType.Unsolicited }
      });

    /// <summary>
    /// Maps each single-letter switch to a receive status used to filter subscriptions.
    /// </summary>
    private static readonly EnumSwitchArgumentsHelper<RxStatus> RxStatusSwitches = new EnumSwitchArgumentsHelper<RxStatus>(
      new Dictionary<char, RxStatus>
      {
        { 'o', RxStatus.RemoteXmlWrong },
        { 'i', RxStatus.RemoteXmlInvalid },
        { 't', RxStatus.Timeout },
        { 'n', RxStatus.RemoteXmlOk },
        { 'z', RxStatus.NotSubscribed },
        { 'p', RxStatus.Subscribing },
        { 'r', RxStatus.Rejected },
        { 'x', RxStatus.AckTimeout },
        { 'u', RxStatus.Unsubscribed },
        { 'd', RxStatus.LateDuplicateReply }
      });

    /// <summary>
    /// <para>Builds the arguments of the command.</para>
    /// </summary>
    ///
    /// <returns>the command-line arguments</returns>
    private static IEnumerable<Argument> GetArguments()
    {
      yield return new OptionalArgument(DeviceArgName, "Whole or partial device name to filter by.");

      // The lambda turns each mapped value into its help text; for example, Kernel gives "Filter
      // by the Kernel channel."
      foreach (SwitchArgument argument in ChannelSwitches.BuildArguments(channel => $@"Filter by the {channel} channel."))
      {
        yield return argument;
      }

      foreach (SwitchArgument argument in RxStatusSwitches.BuildArguments(status => $@"Filter by the {status} receive status."))
      {
        yield return argument;
      }
    }

    public override CmdBase Cmd
    {
      get
      {
        // GetArguments is an iterator, so ToArray runs it in full and yields the device argument
        // followed by every channel switch and every status switch.
        return new Cmd("PrintDevice",
          "Print device ConMon channel subscriptions; omit switches to print all subscribed channels.",
          PrintDevice, GetArguments().ToArray());
      }
    }

    /// <summary>
    /// <para>Lists device subscriptions.</para>
    /// </summary>
    ///
    /// <param name="args">the parsed command-line arguments</param>
    private void PrintDevice(UserArgumentValues args)
    {
      // Kept as a deferred query: each filter below only wraps it in another Where, and nothing is
      // read until ToArray at the end. Filters from different groups must all match, while entries
      // within a group are alternatives. For example, with k, s and t given, a Kernel subscription
      // in Timeout passes, but a Status subscription in Rejected fails.
      var subscriptions = ConMonClient.DeviceChannelSubscriber.AllSubscriptions.AsEnumerable();

      // An empty array means no channel switch was given, so no channel filter is applied.
      ChannelType[] channels = ChannelSwitches.GetPresentEnumEntries(args);
      if (channels.Length != 0)
      {
        Console.WriteLine($@"Filtering by ConMon channel {channels.AsString()}.");
        subscriptions = subscriptions.Where(subscription => channels.Contains(subscription.Channel));
      }

      RxStatus[] statuses = RxStatusSwitches.GetPresentEnumEntries(args);
      if (statuses.Length != 0)
      {
        Console.WriteLine($@"Filtering by rx status {statuses.AsString()}.");
        subscriptions = subscriptions.Where(subscription => statuses.Contains(subscription.RxStatus));
      }

      String deviceName;
      if (args.GetValueForArgument(DeviceArgName, out deviceName))
      {
        Console.WriteLine($@"Filtering by device name {deviceName}.");
        // Lowered once here and compared against each lowered device name, so the match is a
        // case-insensitive substring test; for example, "amp" matches "Amp-01".
        string deviceNameFilter = deviceName.ToLower();
        subscriptions = subscriptions.Where(subscription => subscription.DeviceName.ToLower().Contains(deviceNameFilter));
      }

      // The query is evaluated here, so the output reflects the subscriptions present at this
      // moment.
      DockingPaneLayoutOutlineAttribute.ShowNetwork(subscriptions.ToArray());
    }
  }

  internal sealed class PrintGlobalSubscriptionsCmd : Command
  {
    public PrintGlobalSubscriptionsCmd()
    {
    }

    public override CmdBase Cmd
    {
      get { return new Cmd("PrintGlobal", "Print global ConMon channel subscriptions.", PrintGlobal); }
    }

    /// <summary>
    /// <para>Lists global subscriptions.</para>
    /// </summary>
    private void PrintGlobal()
    {
      // For each channel listed by the global subscriber, queries its globally subscribed state
      // separately and prints it.
      foreach (ChannelType channel in ConMonClient.GlobalChannelSubscriber.AllSubscriptions)
      {
        Console.WriteLine($@"Channel {channel}, Subscribed {ConMonClient.GlobalChannelSubscriber.IsGloballySubscribedToChannel(channel)}");
      }
    }
  }

  internal class SubscribeCmd : Command
  {
    public SubscribeCmd()
    {
    }

    public override CmdBase Cmd
    {
      get
      {
        // Both the device name and the channel are mandatory for subscribing.
        return new Cmd("SUBscribe", "Subscribe to a channel on a device", Subscribe,
          CommonDiagnostics.MandatoryDeviceNameArg, MandatoryChannelTypeArg);
      }
    }

    /// <summary>
    /// <para>Sends a device channel subscription request.</para>
    /// </summary>
    ///
    /// <param name="args">the parsed command-line arguments</param>
    private void Subscribe(UserArgumentValues args)
    {
      String deviceName = ExtractMandatoryDeviceName(args);
      // A null name means the device argument could not be extracted, so nothing is sent.
      if (deviceName == null)
      {
        return;
      }

      ChannelType channel;
      if (!ExtractChannelType(args, out channel))
      {
        return;
      }

      // The callback is attached before sending, so the later response is traced by
      // SubscribeCallback, separately from the acceptance trace below.
      var request = new SubscriptionRequest(channel, deviceName) { Callback = SubscribeCallback };
      // The returned flag only reports whether the request was accepted. Rejection is traced as a
      // warning.
      if (ConMonClient.DeviceChannelSubscriber.Subscribe(request))
      {
        Trace.TraceEvent(TraceEventType.Information, 0, "Request to subscribe to " + channel + " channel of " + deviceName + " accepted.");
      }
      else
      {
        Trace.TraceEvent(TraceEventType.Warning, 0, "Request to subscribe to " + channel + " channel of " + deviceName + " rejected.");
      }
    }

    /// <summary>
    /// <para>ConMon channel subscription callback (if request accepted).</para>
    /// </summary>
    ///
    /// <param name="request">the channel subscription request</param>
    public static void SubscribeCallback(SubscriptionRequest request)
    {
      Trace.TraceEvent(TraceEventType.Information, 0,
        "Response to request to subscribe to " + request.Channel + " of " + request.DeviceName +
        ": " + request.ResultString);
    }
  }

  internal class UnsubscribeCmd : Command
  {
    public UnsubscribeCmd()
    {
    }

    public override CmdBase Cmd
    {
      get
      {
        // The channel is optional here: without it, every subscription of the device is released.
        return new Cmd("UNSUBscribe", "Unsubscribe from a device", Unsubscribe,
          CommonDiagnostics.MandatoryDeviceNameArg, OptionalChannelTypeArg);
      }
    }

    /// <summary>
    /// <para>Sends a device channel unsubscribe request.</para>
    /// </summary>
    ///
    /// <param name="args">the parsed command-line arguments</param>
    private void Unsubscribe(UserArgumentValues args)
    {
      String deviceName = ExtractMandatoryDeviceName(args);
      if (deviceName == null)
      {
        return;
      }

      ChannelType channel;
      // With no channel given, sends one request for each existing subscription whose device name
      // matches exactly and case-sensitively, unlike the substring filter of PrintDevice. For
      // example, a device with Kernel and Status subscriptions gets two requests. If no
      // subscription matches, nothing is sent or traced.
      if (ExtractChannelType(args, out channel))
      {
        RequestUnsubscribe(channel, deviceName);
      }
      else
      {
        foreach (ClientSubscription subscription in ConMonClient.DeviceChannelSubscriber.AllSubscriptions.Where(subscription => subscription.DeviceName == deviceName))
        {
          RequestUnsubscribe(subscription.Channel, deviceName);
        }
      }
    }

    /// <summary>
    /// Shared by the single-channel path and the per-subscription path. It attaches
    /// UnsubscribeCallback for the later response and traces a rejection at Error level.
    /// </summary>
    private void RequestUnsubscribe(ChannelType channel, String deviceName)
    {
      var request = new SubscriptionRequest(channel, deviceName) { Callback = UnsubscribeCallback };
      if (ConMonClient.DeviceChannelSubscriber.Unsubscribe(request))
      {
        Trace.TraceEvent(TraceEventType.Information, 0, "Request to unsubscribe from " + channel + " channel of " + deviceName +
          " accepted.");
      }
      else
      {
        Trace.TraceEvent(TraceEventType.Error, 0, "Request to unsubscribe from " + channel + " channel of " + deviceName +
          " rejected.");
      }
    }

    /// <summary>
    /// <para>ConMon channel unsubscribe callback (if request accepted).</para>
    /// </summary>
    ///
    /// <param name="request">the channel unsubscribe request</param>
    public static void UnsubscribeCallback(SubscriptionRequest request)
    {
      Trace.TraceEvent(TraceEventType.Information, 0, "Response to request to unsubscribe from " + request.Channel + " of " + request.DeviceName + ": " +
        request.ResultString);
    }
  }
}
