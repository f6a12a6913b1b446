/*
 * Shared base for subscription commands: it selects channel ranges from parsed arguments and turns
 * them into subscription requests on RX channels. GetChannelRange slices a device's channels using
 * optional start and count arguments. When the range does not fit, it prints a message and returns
 * null. Subscribe pairs RX channels with TX channels one-to-one and can cycle the TX list.
 * Unsubscribe sends each RX channel a request built from NoSubscription. Every request carries
 * OnSubscriptionConfigured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal abstract class SubscriptionCommand : Command
    {
        protected SubscriptionCommand()
        {
        }

        /// <summary>
        /// A subscription with null device and channel names, which Unsubscribe sends as the
        /// payload to each RX channel.
        /// </summary>
        protected static readonly SolteRen.Routing.Subscription NoSubscription = new SolteRen.Routing.Subscription(null, null);


        protected static TChannel[] GetChannelRange<TChannel>(UserArgumentValues args, DeviceChannels<TChannel> channels, string startArgName, string countArgName) where TChannel : SolteRen.Routing.Channel
        {
            uint start;
            if (!args.GetUInt32ValueForArgument(startArgName, out start))
            {
                // A missing start argument defaults to the first channel.
                start = 0u;
            }

            var all = channels.AllChannels;
            // A start at or past the end is rejected. For example, 8 channels allow starts 0 to 7,
            // so a start of 8 prints the message and returns null.
            if ((uint)all.Length <= start)
            {
                Console.WriteLine("Insufficient channels ({0}) to start at index {1}.", all.Length, start);
                return null;
            }

            var skipped = all.Skip((int)start);

            {
                uint count;
                if (args.GetUInt32ValueForArgument(countArgName, out count))
                {
                    // Take stops at the end of the list, so a short result means the count does
                    // not fit. For example, 8 channels with start 6 and count 4 yield 2 channels
                    // and fail.
                    var range = skipped.Take((int)count).ToArray();

                    if ((uint)range.Length != count)
                    {
                        Console.WriteLine("Insufficient channels ({0}) to start at index {1} and take a range of {2}.", all.Length, start, count);
                        return null;
                    }

                    skipped = range;
                }
            }

            return skipped.ToArray();
        }

        protected static void Unsubscribe(RxChannel[] rxChannels)
        {
            // Builds a space-separated list of the distinct host device names for the message,
            // skipping channels that have no host.
            var address = rxChannels
                .Select(c => c.HostDevice)
                .WhereNotNull()
                .Distinct()
                .Select(d => d.Names.ProvisionalName)
                .AsString(false, true, " ");

            Console.WriteLine("Unsubscribing {0} channels at {1}.", rxChannels.Length, address);

            foreach (var rxChannel in rxChannels)
            {
                rxChannel.SetSubscription(CreateSubscriptionRequest(NoSubscription));
            }
        }

        protected static void Subscribe(RxChannel[] rxChannels, TxChannel[] txChannels, bool repeatTxChannels = false)
        {
            // Equal lengths, including both arrays empty, go straight to one-to-one pairing.
            if (txChannels.Length == rxChannels.Length)
            {
                SubscribeOneToOne(rxChannels, txChannels);
            }
            else if (repeatTxChannels && txChannels.Length > 0)
            {
                // One extra repetition guarantees at least as many TX channels as RX; Zip drops
                // the surplus. For example, 5 RX and 2 TX give 3 repeats, which is 6 TX. An empty
                // TX array is reported as a mismatch instead.
                int repeatCount = (rxChannels.Length / txChannels.Length) + 1;
                var requestedTx = Enumerable.Repeat(txChannels, repeatCount).SelectMany(c => c);

                SubscribeOneToOne(rxChannels, requestedTx);
            }
            else
            {
                Console.WriteLine("FAILED: RX and TX channel range lengths do not match ({0} vs {1}) and a repeated TX channel sequence was not requested, so can not perform subscriptions.", rxChannels.Length, txChannels.Length);
            }
        }

        private static void SubscribeOneToOne(RxChannel[] rxChannels, IEnumerable<TxChannel> txChannels)
        {
            Console.WriteLine("Subscribing {0} RX channels one-to-one with specified TX channels.", rxChannels.Length);

            // Zip pairs by position and stops once the RX channels run out, so surplus repeated TX
            // channels are never turned into requests.
            foreach (var pair in rxChannels.Zip(txChannels.Select(CreateSubscriptionRequest), (rxChannel, subscriptionRequest) => new { rxChannel, subscriptionRequest }))
            {
                pair.rxChannel.SetSubscription(pair.subscriptionRequest);
            }
        }

        private static SolteRen.Routing.SubscriptionRequest CreateSubscriptionRequest(SolteRen.Routing.Subscription subscription)
        {
            return new SolteRen.Routing.SubscriptionRequest(subscription)
            {
                Callback = OnSubscriptionConfigured,
            };
        }

        private static SolteRen.Routing.SubscriptionRequest CreateSubscriptionRequest(TxChannel txChannel)
        {
            return CreateSubscriptionRequest(CreateSubscription(txChannel));
        }

        private static SolteRen.Routing.Subscription CreateSubscription(TxChannel txChannel)
        {
            var hostDevice = txChannel.HostDevice;
            if (hostDevice == null)
            {
                // A TX channel without a host cannot be named, so an exception is thrown. Inside
                // SubscribeOneToOne this ends the loop part way, after earlier RX channels have
                // already been sent requests.
                throw new ArgumentException("Provided TX channel has no host device", "txChannel");
            }
            return new SolteRen.Routing.Subscription(hostDevice.Names.ProvisionalName, txChannel.Name);
        }

        private static void OnSubscriptionConfigured(SolteRen.Routing.SubscriptionRequest request, bool success)
        {
            // Successful requests print nothing, and only failures are shown, using the request's
            // string form.
            if (!success)
            {
                Console.WriteLine("Error configuring subscription: {0}.", request);
            }
        }
    }
}
