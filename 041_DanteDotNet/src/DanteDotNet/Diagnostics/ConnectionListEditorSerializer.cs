/*
 * Builds the PrintDevice command, which prints the device channel subscriptions held by the ConMon
 * client, narrowed by optional switches and an optional device name. Two letter-to-value maps
 * drive both sides: CreateArguments turns them into switch arguments for the command, and
 * PrintSubscriptions reads back which switches were given. The filters combine as AND: a
 * subscription must have one of the chosen channels, one of the chosen receive statuses, and a
 * name containing the given text. The filtered set is passed to
 * SymbolSetEditorSerializer.PublishSelection as an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ConnectionListEditorSerializer : Command
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionListEditorSerializer"/> class.
        /// </summary>
        public ConnectionListEditorSerializer()
            : base()
        { }

        /// <summary>
        /// Gets the command to manage the command.
        /// </summary>
        public override CmdBase Cmd => new Cmd("PrintDevice", "Print device ConMon channel subscriptions; omit switches to print all subscribed channels.", PrintSubscriptions, CreateArguments().ToArray());

        private const string DeviceArgumentName = "device";
        /// <summary>
        /// Each letter becomes a switch on the same command, and none of these letters appears in
        /// RxStatusSwitches. A repeated key within one initializer would throw when the type is
        /// first used.
        /// </summary>
        private static readonly EnumSwitchArgumentsHelper<ChannelType> ChannelSwitches = new EnumSwitchArgumentsHelper<ChannelType>(new Dictionary<char, ChannelType>
        {
            { 'k', ChannelType.MonitoringAuxiliaryStatus },
            { 'm', ChannelType.MonitoringCommand },
            { 's', ChannelType.Status },
            { 'c', ChannelType.Control },
            { 'l', ChannelType.IdFlash },
            { 'b', ChannelType.Broadcast },
            { 'v', ChannelType.MonitoringVideo },
            { 'e', ChannelType.MonitoringAudio },
            { 'a', ChannelType.MonitoringAuxiliaryCommand },
        });
        private static readonly EnumSwitchArgumentsHelper<RxStatus> RxStatusSwitches = new EnumSwitchArgumentsHelper<RxStatus>(new Dictionary<char, RxStatus>
        {
            { 'o', RxStatus.AccessDenied },
            { 'i', RxStatus.Granted },
            { 't', RxStatus.OwnerChanged },
            { 'n', RxStatus.BundleIdentifierConflict },
            { 'z', RxStatus.Unretain },
            { 'p', RxStatus.SessionError },
            { 'r', RxStatus.Retain },
            { 'x', RxStatus.NoOwner },
            { 'u', RxStatus.Unregister },
            { 'd', RxStatus.Cancel },
        });

        /// <summary>
        /// Arguments are yielded in this order: the optional device name, then the channel
        /// switches, then the receive-status switches.
        /// </summary>
        private static IEnumerable<Argument> CreateArguments()
        {

            yield return new OptionalArgument(DeviceArgumentName, "Whole or partial device name to filter by.");

            foreach (SwitchArgument argument in ChannelSwitches.BuildArguments(u => $"Filter by the {u} channel."))
                yield return argument;

            foreach (SwitchArgument argument in RxStatusSwitches.BuildArguments(u => $"Filter by the {u} receive status."))
                yield return argument;
        }

        private void PrintSubscriptions(UserArgumentValues args)
        {
            // The query stays lazy: each Where below only wraps it, and the source is enumerated
            // once, at ToArray.
            IEnumerable<ClientSubscription> subscriptions = ConMonClient.DeviceChannelSubscriber.AllSubscriptions.AsEnumerable();

            ChannelType[] channels = ChannelSwitches.GetPresentEnumEntries(args);
            // With no channel switch given the array is empty and no channel filter is added; with
            // -m and -s, MonitoringCommand or Status subscriptions are kept.
            if (channels.Length > 0)
            {
                Console.WriteLine($"Filtering by ConMon channel {channels.AsString(false, false, " ")}.");
                subscriptions = subscriptions.Where(s => channels.Contains(s.Channel));
            }

            RxStatus[] statuses = RxStatusSwitches.GetPresentEnumEntries(args);
            if (statuses.Length > 0)
            {
                Console.WriteLine($"Filtering by rx status {statuses.AsString(false, false, " ")}.");
                subscriptions = subscriptions.Where(s => statuses.Contains(s.RxStatus));
            }

            // The name match ignores case and accepts a substring, so "amp" matches "Stage-AMP-2".
            if (args.GetValueForArgument(DeviceArgumentName, out string deviceName))
            {
                Console.WriteLine($"Filtering by device name {deviceName}.");
                string lower = deviceName.ToLower();
                subscriptions = subscriptions.Where(s => s.DeviceName.ToLower().Contains(lower));
            }

            SymbolSetEditorSerializer.PublishSelection(subscriptions.ToArray());
        }
    }
}
