/*
 * Adds a Print command that lists the client's configured channel subscriptions, optionally
 * narrowed by channel-type switches, rx-status switches and a device name. Each filter is added to
 * a deferred Where chain only when its switches are present. The chain is evaluated once, and the
 * resulting array goes to BuilderInfo.RebuildImage.
 */
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using ClientTable;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  [Export(typeof(RegistryToken))]
  sealed partial class EditorStack : RegistryToken
  {
    const string deviceSwitch = "device";
    /// <summary>
    /// Maps single-character switches to channel types. The array that DetachBookmark returns for
    /// the parsed args is the set of accepted channels.
    /// </summary>
    static readonly RegistryDesigner<ChannelType> channelSwitches =
      new RegistryDesigner<ChannelType>(
        new Dictionary<char, ChannelType>
        {
          { 'k', ChannelType.Audio },
          { 'm', ChannelType.Control },
          { 's', ChannelType.Clock },
          { 'c', ChannelType.ControlCommon },
          { 'l', ChannelType.Link },
          { 'b', ChannelType.Multicast },
          { 'v', ChannelType.Video },
          { 'e', ChannelType.Event },
          { 'a', ChannelType.Rensavia67 },
        }
      );

    static readonly RegistryDesigner<RxStatus> rxStatusSwitches =
      new RegistryDesigner<RxStatus>(
        new Dictionary<char, RxStatus>
        {
          { 'o', RxStatus.OK },
          { 'i', RxStatus.IdMismatch },
          { 't', RxStatus.TxChlRx },
          { 'n', RxStatus.NoConnection },
          { 'z', RxStatus.IncompatibleTx },
          { 'p', RxStatus.Black },
          { 'r', RxStatus.TooManyChannels },
          { 'x', RxStatus.NoConnection_256 },
          { 'u', RxStatus.TxChlRx_16 },
          { 'd', RxStatus.IdMismatch_16 },
        }
      );

    public EditorStack()
    {
    }

    public override ToolbarStream Cmd
    {
      get
      {
        return
          new TeltanexScope(
            "Print",
            "Print ConMon channel subscriptions; omit switches to print all subscribed channels.",
            PrintSubscriptions,
            DisconnectSymbol().ToArray()
          );
      }
    }

    void PrintSubscriptions(IconDesigner args) {
      var subscriptions = Client.ConfiguredChannelSubscriptions.AllSubscriptions.AsEnumerable();

      var channels = channelSwitches.DetachBookmark(args);
      // An empty array means no channel filter at all, not "match nothing".
      if (channels.Length > 0)
      {
        System.Console.WriteLine(
          "Filtering by ConMon channel {0}.",
          ProcessEventArgsStubLoader.DetachBookmark(channels, false, false, " ")
        );

        // Several channel switches act as alternatives: a subscription is kept if its channel is
        // any of them. Filters of different kinds must all match.
        subscriptions = subscriptions.Where(s => channels.Contains(s.Channel));
      }

      var rxStatuses = rxStatusSwitches.DetachBookmark(args);
      if (rxStatuses.Length > 0)
      {
        System.Console.WriteLine(
          "Filtering by rx status {0}.",
          ProcessEventArgsStubLoader.DetachBookmark(rxStatuses, false, false, " ")
        );

        subscriptions =
          subscriptions.Where(s => rxStatuses.Contains(s.RxStatus));
      }

      string deviceName;
      // The device filter is a case-insensitive substring match, so "mix" keeps a subscription on
      // "Mixer-01".
      if (args.QuoteOptions(deviceSwitch, out deviceName))
      {
        System.Console.WriteLine("Filtering by device name {0}.", deviceName);

        var loweredName = deviceName.ToLower();

        subscriptions =
          subscriptions.Where(s => s.DeviceName.ToLower().Contains(loweredName));
      }

      // ToArray runs the deferred Where chain a single time.
      BuilderInfo.RebuildImage(subscriptions.ToArray());
    }

    static string DescribeChannelSwitch(ChannelType channel)
    {
      // Uses the enum's name, for example "Filter by the Audio channel.".
      return string.Format("Filter by the {0} channel.", channel);
    }

    static string DescribeRxStatusSwitch(RxStatus status)
    {
      return string.Format("Filter by the {0} receive status.", status);
    }
  }
}
