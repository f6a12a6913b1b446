/*
 * Provides two console commands that print subscription state from ConMonClient. PrintDevice
 * filters the device channel subscriber's list by optional switches for channel type and receive
 * status and by an optional partial device name, then passes the result to
 * ViewServiceSymbolSite.ChangeMemory. PrintGlobal writes each channel from the global channel
 * subscriber with its subscribed flag. The static letter maps are used both to declare the
 * switches and to read which ones were given.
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
    internal sealed class PrintDeviceSubscriptionsCommand : Command
    {
        const string DeviceArgumentName = "device";

        public PrintDeviceSubscriptionsCommand() { }

        /// <summary>
        /// The letters here and in rxStatusSwitches are all distinct, and both sets become switches
        /// on the same command.
        /// </summary>
        static readonly EnumSwitchArgumentsHelper<ChannelType> channelSwitches = new EnumSwitchArgumentsHelper<ChannelType>(
            new Dictionary<char, ChannelType>
            {
                { 'k', ChannelType.KeepAlive },
                { 'm', ChannelType.Monitoring },
                { 's', ChannelType.Status },
                { 'c', ChannelType.Control },
                { 'l', ChannelType.Local },
                { 'b', ChannelType.Broadcast },
                { 'v', ChannelType.VendorBroadcast },
                { 'e', ChannelType.Metering },
                { 'a', ChannelType.Serial }
            });

        static readonly EnumSwitchArgumentsHelper<RxStatus> rxStatusSwitches = new EnumSwitchArgumentsHelper<RxStatus>(
            new Dictionary<char, RxStatus>
            {
                { 'o', RxStatus.AllocatedToDeviceOperationFailed },
                { 'i', RxStatus.ExclusivelyAllocatedToDevice },
                { 't', RxStatus.AdvertisedOperationFailed },
                { 'n', RxStatus.Allocated },
                { 'z', RxStatus.Idle },
                { 'p', RxStatus.Pending },
                { 'r', RxStatus.Resolved },
                { 'x', RxStatus.Unknown },
                { 'u', RxStatus.Unresolvable },
                { 'd', RxStatus.Advertised }
            });

        /// <summary>
        /// Yields the optional device argument, then the channel switches, then the status
        /// switches; the lambdas write help text for each enum value, such as "Filter by the Status
        /// channel."
        /// </summary>
        static IEnumerable<Argument> CreateArguments()
        {
            yield return new OptionalArgument(DeviceArgumentName, $"Whole or partial device name to filter by.");

            foreach (SwitchArgument argument in channelSwitches.BuildArguments((channel) => $"Filter by the {channel} channel."))
                yield return argument;

            foreach (SwitchArgument argument in rxStatusSwitches.BuildArguments((status) => $"Filter by the {status} receive status."))
                yield return argument;
        }

        public override CmdBase Cmd => new Cmd(
                keyword: "PrintDevice",
                description: "Print device ConMon channel subscriptions; omit switches to print all subscribed channels.",
                action: Print,
                arguments: CreateArguments().ToArray()
                );

        /// <summary>
        /// Each kind the user gives narrows the lazy query in turn: values within a kind are ORed
        /// and different kinds are ANDed. For example, switches m and s with device amp keep
        /// subscriptions on Monitoring or Status whose device name contains amp in any case.
        /// </summary>
        void Print(UserArgumentValues args)
        {
            IEnumerable<ClientSubscription> subscriptions = ConMonClient.DeviceChannelSubscriber.AllSubscriptions.AsEnumerable();

            ChannelType[] channels = channelSwitches.GetPresentEnumEntries(args);
            // No channel switches means no channel filter, not an empty result.
            if (channels.Length > 0)
            {
                Console.WriteLine($"Filtering by ConMon channel {channels.AsString()}.");
                subscriptions = subscriptions.Where(subscription => channels.Contains(subscription.Channel));
            }

            RxStatus[] statuses = rxStatusSwitches.GetPresentEnumEntries(args);
            if (statuses.Length > 0)
            {
                Console.WriteLine($"Filtering by rx status {statuses.AsString()}.");
                subscriptions = subscriptions.Where(subscription => statuses.Contains(subscription.RxStatus));
            }

            if (args.GetValueForArgument(DeviceArgumentName, out string deviceName))
            {
                Console.WriteLine($"Filtering by device name {deviceName}.");
                string lowerDeviceName = deviceName.ToLower();
                // Lowering both sides makes this a case-insensitive substring test, so one partial
                // name can match several devices.
                subscriptions = subscriptions.Where(subscription => subscription.DeviceName.ToLower().Contains(lowerDeviceName));
            }

            // ToArray runs the query once, with every filter applied.
            ViewServiceSymbolSite.ChangeMemory(subscriptions.ToArray());
        }
    }

    internal sealed class PrintGlobalSubscriptionsCommand : Command
    {
        public PrintGlobalSubscriptionsCommand() { }

        public override CmdBase Cmd => new Cmd(
                keyword: "PrintGlobal",
                description: "Print global ConMon channel subscriptions.",
                action: Print);

        /// <summary>
        /// Takes no arguments; for each channel the global subscriber lists, it asks separately
        /// whether that channel is globally subscribed.
        /// </summary>
        void Print()
        {
            foreach (ChannelType channel in ConMonClient.GlobalChannelSubscriber.AllSubscriptions)
            {
                Console.WriteLine($"Channel {channel}, Subscribed {ConMonClient.GlobalChannelSubscriber.IsGloballySubscribedToChannel(channel)}");
            }
        }
    }
}
