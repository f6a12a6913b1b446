/*
 * Lets a range of RX channels on one device be subscribed to a range of TX channels on another, or
 * have their subscriptions cleared, and supplies the shared machinery that SubscribeCommand also
 * inherits. RangeSubscribeCommand.Execute resolves the RX device and its channel range. It then
 * either unsubscribes that range when no TX device is switched in, or resolves the TX range and
 * hands both ranges to SubscribeChannels. Ranges are cut from a device's full channel array by
 * optional start and count, subscriptions are sent pairwise, and failures are printed through a
 * callback on each request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.Routing;
using System.Linq;
using Channel = SolteRen.Routing.Channel;
using Subscription = SolteRen.Routing.Subscription;
using SubscriptionRequest = SolteRen.Routing.SubscriptionRequest;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class RangeSubscribeCommand : SubscriptionCommandBase
    {
        const string CommandName = "RANGESUBscribe";
        const string RxDeviceNameArg = "RXDeviceName";
        const string FirstRxChannelIndexArg = "FirstRXChannelIndex";
        const string RxChannelCountArg = "RXChannelCount";
        const string TxDeviceNameArg = "TXDeviceName";
        const string FirstTxChannelIndexArg = "FirstTXChannelIndex";
        const string TxChannelCountArg = "TXChannelCount";
        const string RepeatArg = "Repeat";

        public RangeSubscribeCommand()
        { }

        public override Cmd Cmd => new Cmd(
            CommandName,
            "Subscribes a range of RX channels to a TX channel or a range of TX channels",
            Execute,
            new MandatoryArgument(RxDeviceNameArg, "Name of the device that hosts the RX channels to be subscribed/unsubscribed."),
            new OptionalArgument(FirstRxChannelIndexArg, "Zero-based index of the first RX channel to be subscribed/unsubscribed. Omit to start at the first RX channel."),
            new OptionalArgument(RxChannelCountArg, "Number of RX channels to be subscribed/unsubscribed. Omit to exhaust RX channels."),
            new SwitchValueArgument('d', TxDeviceNameArg, "Name of the device that hosts the TX channels to be subscribed to. Omit to clear subscriptions of specified RX channels."),
            new SwitchValueArgument('s', FirstTxChannelIndexArg, "Zero-based index of the first TX channel to be subscribed to. Omit to start at the first TX channel. Only valid in combination with {0}.", TxDeviceNameArg),
            new SwitchValueArgument('c', TxChannelCountArg, "Number of TX channels to be subscribed. Omit to exhaust TX channels. Only valid in combination with {0}.", TxDeviceNameArg),
            new SwitchArgument('r', RepeatArg, "Repeat the sequence of TX channels if a larger number of RX channels is specified.")
        );

        void Execute(UserArgumentValues args)
        {
            if (!args.GetValueForArgument(RxDeviceNameArg, out string rxDevice))
                return;
            RoutingDevice rx = GetOrOpenConnectionToDevice(rxDevice);
            if (rx == null)
            {
                Console.WriteLine(@"Failed to get or open a connection to ""{0}"".", rxDevice);
                return;
            }

            RxChannel[] rxChannels = GetChannelRange(args, rx.DeviceRxChannels, FirstRxChannelIndexArg, RxChannelCountArg);
            if (rxChannels == null)
                return;

            // Without the -d switch, the TX start and count switches are never read, and every
            // channel in the RX range is cleared.
            if (!args.GetValueForArgument(TxDeviceNameArg, out string txDevice))
            {
                // no TX device specified; disconnect channels.
                UnsubscribeAll(rxChannels);
                return;
            }

            RoutingDevice tx = GetOrOpenConnectionToDevice(txDevice);
            if (tx == null)
            {
                Console.WriteLine(@"Failed to get or open a connection to ""{0}"".", txDevice);
                return;
            }

            TxChannel[] txChannels = GetChannelRange(args, tx.DeviceTxChannels, FirstTxChannelIndexArg, TxChannelCountArg);
            if (txChannels == null)
                return;

            SubscribeChannels(rxChannels, txChannels, args.ArgumentIsPresent(RepeatArg));
        }
    }

    internal abstract class SubscriptionCommandBase : Command
    {
        protected SubscriptionCommandBase()
        { }

        /// <summary>
        /// A single shared empty subscription, with no device and no channel name, serves as the
        /// clear request for every command built on this base.
        /// </summary>
        protected static readonly Subscription NoSubscription = new Subscription(null, null);

        /// <summary>
        /// Returns the channels from the optional start index (default 0) through either the
        /// optional count or the end of the array, or prints why and returns null when the range
        /// cannot be met. For example, with 8 channels, start 6 and count 4, Skip leaves 2 and Take
        /// yields 2; since 2 differs from 4, the method returns null. With start 6 and no count, it
        /// returns the last 2.
        /// </summary>
        protected static TChannel[] GetChannelRange<TChannel>(UserArgumentValues args, DeviceChannels<TChannel> deviceChannels,
            string firstIndexArg, string countArg)
            where TChannel : Channel
        {
            if (!args.GetUInt32ValueForArgument(firstIndexArg, out uint first))
            {
                first = 0;
            }

            TChannel[] channels = deviceChannels.AllChannels;
            // Checking the start against the length before the int cast also keeps a start above
            // int.MaxValue from wrapping to a negative Skip.
            if (channels.Length <= first)
            {
                Console.WriteLine("Insufficient channels ({0}) to start at index {1}.", channels.Length, first);
                return null;
            }

            IEnumerable<TChannel> range = channels.Skip((int)first);
            if (args.GetUInt32ValueForArgument(countArg, out uint count))
            {
                TChannel[] taken = range.Take((int)count).ToArray();
                // A count of 0 matches an empty take, so it produces an empty range rather than an
                // error.
                if (taken.Length != count)
                {
                    Console.WriteLine("Insufficient channels ({0}) to start at index {1} and take a range of {2}.", channels.Length, first, count);
                    return null;
                }

                range = taken;
            }

            return range.ToArray();
        }

        /// <summary>
        /// The summary line lists each distinct host device once by provisional name and leaves out
        /// channels without a host. Every channel then gets its own clear request carrying the
        /// failure callback.
        /// </summary>
        protected static void UnsubscribeAll(PRIRORA.DanteDotNet.Routing.RxChannel[] rxChannels)
        {
            string devices = rxChannels.Select(c => c.HostDevice)
                .WhereNotNull().Distinct().Select(d => d.Names.ProvisionalName).AsString(false, true, " ");
            Console.WriteLine("Unsubscribing {0} channels at {1}.", rxChannels.Length, devices);

            foreach (PRIRORA.DanteDotNet.Routing.RxChannel channel in rxChannels)
            {
                channel.SetSubscription(CreateRequest(NoSubscription));
            }
        }

        /// <summary>
        /// Equal lengths pair the arrays directly. With repeat, the TX array is concatenated rx/tx
        /// + 1 times so the sequence is never shorter than the RX range: 8 RX and 3 TX give 8 / 3 +
        /// 1 = 3 copies, or 9 TX entries, and Zip stops after 8. The same path accepts fewer RX
        /// than TX: 2 RX and 3 TX give one copy, and only the first 2 TX channels are used. The
        /// length guard keeps an empty TX range from dividing by zero.
        /// </summary>
        protected static void SubscribeChannels(PRIRORA.DanteDotNet.Routing.RxChannel[] rxChannels, PRIRORA.DanteDotNet.Routing.TxChannel[] txChannels, bool repeat = false)
        {
            if (txChannels.Length == rxChannels.Length)
            {
                SubscribeOneToOne(rxChannels, txChannels);
                return;
            }

            if (repeat && txChannels.Length > 0)
            {
                int repetitions = rxChannels.Length / txChannels.Length + 1;
                IEnumerable<PRIRORA.DanteDotNet.Routing.TxChannel> repeated = Enumerable.Repeat(txChannels, repetitions).SelectMany(t => t);
                SubscribeOneToOne(rxChannels, repeated);
                return;
            }

            Console.WriteLine("FAILED: RX and TX channel range lengths do not match ({0} vs {1}) and a repeated TX channel sequence was not requested, so can not perform subscriptions.",
            rxChannels.Length, txChannels.Length);
        }
        /// <summary>
        /// Zip pairs each RX channel with the request made for the TX channel at the same position
        /// and stops at the end of the shorter sequence. The Select is lazy, so a TX channel
        /// without a host device throws from ToSubscription during the loop, after the earlier
        /// pairs have already been sent.
        /// </summary>
        static void SubscribeOneToOne(PRIRORA.DanteDotNet.Routing.RxChannel[] rxChannels, IEnumerable<PRIRORA.DanteDotNet.Routing.TxChannel> txChannels)
        {
            Console.WriteLine("Subscribing {0} RX channels one-to-one with specified TX channels.", rxChannels.Length);
            foreach (RegistryService<PRIRORA.DanteDotNet.Routing.RxChannel, SubscriptionRequest> pair in 
                rxChannels.Zip(txChannels.Select(CreateRequest),
                    (rx, request) => new RegistryService<PRIRORA.DanteDotNet.Routing.RxChannel, SubscriptionRequest>(rx, request)))
            {
                pair.rxChannel.SetSubscription(pair.subscriptionRequest);
            }
        }
        /// <summary>
        /// Every request built here reports failure through OnSubscriptionResult, and successful
        /// results print nothing.
        /// </summary>
        static SubscriptionRequest CreateRequest(Subscription subscription)
        {
            return new SubscriptionRequest(subscription)
            {
                Callback = OnSubscriptionResult
            };
        }
        static SubscriptionRequest CreateRequest(PRIRORA.DanteDotNet.Routing.TxChannel txChannel)
        {
            return CreateRequest(ToSubscription(txChannel));
        }
        static Subscription ToSubscription(PRIRORA.DanteDotNet.Routing.TxChannel txChannel)
        {
            PRIRORA.DanteDotNet.Routing.RoutingDevice device = txChannel.HostDevice;
            if (device == null)
            {
                throw new ArgumentException("Provided TX channel has no host device", nameof(txChannel));
            }

            // Subscriptions made here name the TX device by its provisional name, while
            // SubscribeCommand uses the actual name.
            return new Subscription(device.Names.ProvisionalName, txChannel.Name);
        }
        static void OnSubscriptionResult(SubscriptionRequest request, bool success)
        {
            if (!success)
            {
                Console.WriteLine("Error configuring subscription: {0}.", request);
            }
        }
    }
}
