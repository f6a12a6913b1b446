/*
 * Defines the Print command, which lists configured ConMon channel subscriptions, optionally
 * narrowed by switches and a device name. Execute starts from all subscriptions and adds one Where
 * filter for each kind of filter that is present. Different kinds combine as AND, while several
 * switches of the same kind combine as OR. The switch arguments are generated from the two static
 * character-to-enum tables, so these tables define both the accepted switches and the values
 * filtered on. The filtered set is materialized once and handed to SubscriptionPrinter.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using SolteRen.ConMon;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Prints a subset of the ConMon channel subscriptions.
    /// </summary>
    internal sealed class PrintClientSubs : Command
    {
        #region Operations

        public PrintClientSubs()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// GetArguments runs on every read of Cmd, producing the device argument plus one switch
        /// per table entry.
        /// </summary>
        public override CmdBase Cmd => new Cmd(
            // Command name
            "Print",
            // Command description
            "Print ConMon channel subscriptions; omit switches to print all subscribed channels.",
            // Command execution delegate
            Execute,
            // Command arguments
           GetArguments().ToArray()
        );

        #endregion

        #region Privates

        private void Execute(UserArgumentValues args)
        {
            // The filters below are deferred LINQ queries; nothing is enumerated until ToArray, so
            // the subscriptions are read only at that point.
            IEnumerable<ClientSubscription> subscriptions = Client.ConfiguredChannelSubscriptions.AllSubscriptions.AsEnumerable();

            ChannelType[] channels = ChannelTypeSwitches.GetPresentEnumEntries(args);

            // An empty array means no channel switch was given, which leaves this filter off
            // instead of excluding everything; for example, switches m and s keep subscriptions
            // whose channel is MIC or TX.
            if (channels.Length != 0)
            {
                Console.WriteLine("Filtering by ConMon channel {0}.", channels.AsString());
                subscriptions = subscriptions.Where(_ => channels.Contains(_.Channel));
            }

            RxStatus[] statuses = RxStatusSwitches.GetPresentEnumEntries(args);

            if (statuses.Length != 0)
            {
                Console.WriteLine("Filtering by rx status {0}.", statuses.AsString());
                subscriptions = subscriptions.Where(_ => statuses.Contains(_.RxStatus));
            }

            // Lowering both names makes this a case-insensitive substring match, so "amp" matches
            // a device named "StageAmp1".
            if (args.GetValueForArgument(DeviceArgName, out string deviceName))
            {
                Console.WriteLine("Filtering by device name {0}.", deviceName);
                string lowerDeviceName = deviceName.ToLower();
                Func<ClientSubscription, bool> matchesDevice = _ => _.DeviceName.ToLower().Contains(lowerDeviceName);
                subscriptions = subscriptions.Where(matchesDevice);
            }

            SubscriptionPrinter.PrintSubscriptions(subscriptions.ToArray());
        }

        /// <summary>
        /// The order of the yields sets the order of the command's arguments: the device argument
        /// first, then the channel switches, then the status switches.
        /// </summary>
        private static IEnumerable<Argument> GetArguments()
        {
            yield return new OptionalArgument(DeviceArgName, "Whole or partial device name to filter by.");

            foreach (SwitchArgument argument in ChannelTypeSwitches.BuildArguments(_ => "Filter by the " + _ + " channel."))
                yield return argument;

            foreach (SwitchArgument argument in RxStatusSwitches.BuildArguments(_ => "Filter by the " + _ + " receive status."))
                yield return argument;
        }

        /// <summary>
        /// Each key character becomes a switch that selects one channel type; this table and the
        /// status table use disjoint characters, so every switch maps to exactly one filter.
        /// </summary>
        private static readonly EnumSwitchArgumentsHelper<ChannelType> ChannelTypeSwitches =
            new EnumSwitchArgumentsHelper<ChannelType>(
                new Dictionary<char, ChannelType>
                {
                    {'k', ChannelType.LATENCY},
                    {'m', ChannelType.MIC},
                    {'s', ChannelType.TX},
                    {'c', ChannelType.RX},
                    {'l', ChannelType.CLOCK},
                    {'b', ChannelType.NODE},
                    {'v', ChannelType.CONNECTION},
                    {'e', ChannelType.RENSAVIA},
                    {'a', ChannelType.ADRESS},
                });

        private const string DeviceArgName = "device";

        /// <summary>
        /// Each key character becomes a switch that selects one receive status for the status
        /// filter.
        /// </summary>
        private static readonly EnumSwitchArgumentsHelper<RxStatus> RxStatusSwitches =
            new EnumSwitchArgumentsHelper<RxStatus>(
                new Dictionary<char, RxStatus>
                {
                    {'o', RxStatus.ILLEGAL_ROUTE_MUTED},
                    {'i', RxStatus.ILLEGAL_FORMAT_CHANNEL},
                    {'t', RxStatus.DEFAULT_TX},
                    {'n', RxStatus.EDIT_ERROR},
                    {'z', RxStatus.OK},
                    {'p', RxStatus.PENDING},
                    {'r', RxStatus.RESOLVED},
                    {'x', RxStatus.ILLEGAL_ROUTE_REMOVED},
                    {'u', RxStatus.OUT_OF_RESOURCES},
                    {'d', RxStatus.DEFAULT_OUTPUT},
                });

        #endregion
    }
}
