/*
 * Provides the shared channel-range logic for the subscription commands: choosing a slice of a
 * device's channels from start and count arguments, and sending subscribe or clear requests for
 * whole arrays. SelectChannels validates the slice and prints its own failure message before
 * returning null. Subscribe pairs RX and TX arrays, optionally cycling the TX array, and every
 * request it or Unsubscribe sends uses ReportFailure as its callback so only failures reach the
 * console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.Routing;
using PRIRORA.UtilsLib;
using Channel = SolteRen.Routing.Channel;
using Console = System.Console;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal abstract class PageScope : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        protected PageScope()
        {
        }
        /// <summary>
        /// A Subscription with null device and channel names is what every clear request in this
        /// class sends, and derived commands reuse it.
        /// </summary>
        protected static readonly Subscription NoSubscription = new Subscription(null, null);
        protected static TChannel[] SelectChannels<TChannel>(UserArgumentValues arguments,
            DeviceChannels<TChannel> channels, string startIndexArgument, string countArgument) where TChannel : Channel
        {
            // An omitted start argument means index 0, so the slice starts at the first channel.
            var hasOffset = arguments.GetUInt32ValueForArgument(startIndexArgument, out uint startIndex);
            if (!hasOffset)
                startIndex = 0;

            var allChannels = channels.AllChannels;

            // For 4 channels a start of 4 or more fails here, because no channel would remain
            // after skipping.
            if ((uint) allChannels.Length <= startIndex)
            {
                Console.WriteLine("Insufficient channels ({0}) to start at index {1}.", allChannels.Length, startIndex);

                return null;
            }

            var skipped = allChannels.Skip((int) startIndex);

            var hasLength = arguments.GetUInt32ValueForArgument(countArgument, out uint length);
            // An omitted count takes every channel from the start index to the end.
            if (!hasLength)
                return skipped.ToArray();

            var taken = skipped.Take((int) length).ToArray();
            // Take returns fewer items when too few remain; for 8 channels, start 6 and count 4 it
            // yields 2, so the range is rejected. A count of 0 yields an empty array, which passes
            // this check.
            if (taken.Length != length)
            {
                Console.WriteLine("Insufficient channels ({0}) to start at index {1} and take a range of {2}.",
                    allChannels.Length, startIndex, length);

                return null;
            }

            return taken;
        }

        protected static void Unsubscribe(RxChannel[] rxChannels)
        {
            // The message names each distinct host device once, by provisional name and separated
            // by spaces; channels with no host device are left out.
            var deviceNames = rxChannels.Select(z => z.HostDevice).WhereNotNull().Distinct()
                .Select(z => z.Names.ProvisionalName).AsString(false, true, " ");

            Console.WriteLine("Unsubscribing {0} channels at {1}.", rxChannels.Length, deviceNames);

            // Each RX channel gets its own clear request; the returned bool is not checked, so
            // only callback failures are reported.
            foreach (var rxChannel in rxChannels)
                rxChannel.SetSubscription(CreateRequest(NoSubscription));
        }

        protected static void Subscribe(RxChannel[] rxChannels, TxChannel[] txChannels,
            bool repeat = false)
        {
            // Equal lengths, including two empty arrays, are always paired directly regardless of
            // the repeat flag.
            if (txChannels.Length == rxChannels.Length)
            {
                SubscribeOneToOne(rxChannels, txChannels);

                return;
            }

            // This branch also handles more TX than RX channels: for 2 RX and 5 TX, repeatCount is
            // 1 and Zip stops after the first 2 TX channels.
            if (repeat && txChannels.Length > 0)
            {
                // One extra cycle guarantees there are at least as many TX channels as RX
                // channels. For example, 10 RX and 4 TX give 3 repeats, that is 12 TX, and Zip
                // stops after 10. An empty TX range never reaches this branch.
                var repeatCount = rxChannels.Length/txChannels.Length + 1;
                var repeatedTxChannels = Enumerable.Repeat(txChannels, repeatCount).SelectMany(z => z);
                SubscribeOneToOne(rxChannels, repeatedTxChannels);

                return;
            }

            Console.WriteLine(
                "FAILED: RX and TX channel range lengths do not match ({0} vs {1}) and a repeated TX channel sequence was not requested, so can not perform subscriptions.",
                rxChannels.Length, txChannels.Length);
        }

        private static void SubscribeOneToOne(RxChannel[] rxChannels, IEnumerable<TxChannel> txChannels)
        {
            Console.WriteLine("Subscribing {0} RX channels one-to-one with specified TX channels.", rxChannels.Length);

            // Zip stops at the shorter sequence and builds requests lazily, so a TX channel
            // without a host device throws in ToSubscription partway through the loop, after the
            // earlier pairs have already been sent.
            var requests = rxChannels.Zip(txChannels.Select(CreateRequest),
                (rxChannel, subscriptionRequest) => new {rxChannel, subscriptionRequest});

            foreach (var request in requests)
                request.rxChannel.SetSubscription(request.subscriptionRequest);
        }

        private static SubscriptionRequest CreateRequest(Subscription subscription) =>
            new SubscriptionRequest(subscription) {Callback = ReportFailure};

        private static SubscriptionRequest CreateRequest(TxChannel txChannel) => CreateRequest(ToSubscription(txChannel));

        private static Subscription ToSubscription(TxChannel txChannel)
        {
            // The provisional device name, not the actual one, goes into the Subscription built
            // here.
            var device = txChannel.HostDevice;

            if (device == null)
                throw new ArgumentException("Provided TX channel has no host device", nameof(txChannel));

            return new Subscription(device.Names.ProvisionalName, txChannel.Name);
        }

        /// <summary>
        /// Successful requests print nothing; only failures show the request's error string.
        /// </summary>
        private static void ReportFailure(SubscriptionRequest request)
        {
            if (!request.WasSuccessful)
                Console.WriteLine("Error configuring subscription: {0}.", request.ErrorString);
        }
    }
}
