/*
 * Shared helpers for commands that subscribe ranges of channels. GetChannelRange picks a
 * contiguous slice of a device's channels from optional start and count arguments. Subscribe pairs
 * RX channels with TX channels one-to-one, optionally cycling the TX list, and Unsubscribe sends
 * NullSubscription to each RX channel. Every request goes through BuildRequest, which attaches
 * ReportSubscriptionError, so only failures are printed.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SolteRen.Routing;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.Routing;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.UtilsLib;

    internal abstract class SubscriptionCommandBase : Command
    {
        /// <summary>
        /// A Subscription with both names null; sending it clears an RX channel's subscription.
        /// </summary>
        protected static readonly Subscription NullSubscription = new Subscription(null, null);
        protected static T[] GetChannelRange<T>(UserArgumentValues args, DeviceChannels<T> channels, string startIndexArgName, string countArgName) where T : Channel
        {
            uint begin;
            if (!args.GetUInt32ValueForArgument(startIndexArgName, out begin))
            {
                // A missing start index means the range starts at the first channel.
                begin = 0U;
            }

            T[] channelList = channels.AllChannels;
            // For example, with 8 channels a start of 8 or more returns null, and an empty channel
            // list always returns null.
            if (channelList.Length <= begin)
            {
                Console.WriteLine("Insufficient channels ({0}) to start at index {1}.", channelList.Length, begin);
                return null;
            }

            var channelRange = channelList.Skip((int)begin);
            uint length;
            if (args.GetUInt32ValueForArgument(countArgName, out length))
            {
                T[] channelRangeArray = channelRange.Take((int)length).ToArray();
                // Take returns fewer items when the range runs off the end. For example, 8
                // channels with start 6 and count 4 yield 2, so the result is null. A count of 0
                // gives an empty array.
                if (channelRangeArray.Length != length)
                {
                    Console.WriteLine("Insufficient channels ({0}) to start at index {1} and take a range of {2}.", channelList.Length, begin, length);
                    return null;
                }

                channelRange = channelRangeArray;
            }

            return channelRange.ToArray();
        }

        protected static void Unsubscribe(RxChannel[] rxChannels)
        {
            // Host devices are de-duplicated and nulls are dropped before their provisional names
            // are joined with spaces.
            var rxDeviceNames = rxChannels.Select(x => x.HostDevice).Distinct().WhereNotNull().Select(x => x.Names.ProvisionalName).AsString(false, true, " ");
            Console.WriteLine("Unsubscribing {0} channels at {1}.", rxChannels.Length, rxDeviceNames);
            foreach (var rxChannel in rxChannels)
            {
                rxChannel.SetSubscription(BuildRequest(NullSubscription));
            }
        }

        protected static void Subscribe(RxChannel[] rxChannels, TxChannel[] txChannels, bool repeatTxChannels = false)
        {
            if (txChannels.Length == rxChannels.Length)
            {
                Publish(rxChannels, txChannels);
            }
            else if (repeatTxChannels && txChannels.Length > 0)
            {
                // Example: 5 RX and 2 TX gives 5/2+1 = 3 copies, so 6 TX channels, which Zip cuts
                // to T0,T1,T0,T1,T0. Any extra TX channels are ignored.
                var maxRepeatCount = (rxChannels.Length / txChannels.Length) + 1;
                var repeatedTxChannels = Enumerable.Repeat(txChannels, maxRepeatCount).SelectMany(x => x);
                Publish(rxChannels, repeatedTxChannels);
            }
            else
            {
                Console.WriteLine("FAILED: RX and TX channel range lengths do not match ({0} vs {1}) and a repeated TX channel sequence was not requested, so can not perform subscriptions.", rxChannels.Length, txChannels.Length);
            }
        }

        private static void Publish(RxChannel[] rxs, IEnumerable<TxChannel> txs)
        {
            Console.WriteLine("Subscribing {0} RX channels one-to-one with specified TX channels.", rxs.Length);
            // Zip stops at the shorter sequence. Requests are built lazily, so a TX channel
            // without a host device throws partway through, after earlier pairs were already sent.
            foreach (var pair in rxs.Zip(txs.Select(BuildRequest), (r, s) => new { rxChannel = r, subscriptionRequest = s }))
            {
                pair.rxChannel.SetSubscription(pair.subscriptionRequest);
            }
        }

        private static SubscriptionRequest BuildRequest(Subscription s)
        {
            return new SubscriptionRequest(s)
            {
                Callback = ReportSubscriptionError
            };
        }

        /// <summary>
        /// This overload is the one the Select in Publish binds to, because it is applied to
        /// TxChannel items.
        /// </summary>
        private static SubscriptionRequest BuildRequest(TxChannel s)
        {
            return BuildRequest(BuildSubscription(s));
        }

        private static Subscription BuildSubscription(TxChannel txChannel)
        {
            var hostDevice = txChannel.HostDevice;
            if (hostDevice == null)
            {
                throw new ArgumentException("Provided TX channel has no host device", nameof(txChannel));
            }

            // Uses ProvisionalName, whereas SubscribeCommand builds its subscriptions from
            // Names.ActualName.
            return new Subscription(hostDevice.Names.ProvisionalName, txChannel.Name);
        }

        private static void ReportSubscriptionError(SubscriptionRequest d)
        {
            // Successful requests print nothing.
            if (!d.WasSuccessful)
            {
                Console.WriteLine("Error configuring subscription: {0}.", d.ErrorString);
            }
        }
    }
}
