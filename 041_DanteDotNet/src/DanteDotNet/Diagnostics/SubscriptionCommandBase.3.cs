/*
 * Shared helpers for the subscription console commands. GetChannelRange slices a device's channels
 * using optional offset and length arguments, and returns null after printing why a slice is
 * impossible. SubscribeChannels pairs RX channels with TX channels, either directly or by cycling
 * the TX list, and UnsubscribeAll clears a set of RX channels. CreateRequest builds every request
 * these helpers send and attaches OnSubscriptionResult, so failures reported back are printed.
 */
using PRIRORA.CmdInterp;

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using SolteRen.Routing;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    abstract class SubscriptionCommandBase : Command
    {
        /// <summary>
        /// This Subscription has no device and no channel name. The clearing paths here and in
        /// SubscribeCommand send it to RX channels.
        /// </summary>
        protected static readonly Subscription emptySubscription
            = new Subscription(null, null);

        protected static TChannel[] GetChannelRange<TChannel>
                                            (UserArgumentValues args,
                                             DeviceChannels<TChannel>        channels,
                                             String                          offsetArgName,
                                             String                          lengthArgName)
                                             where TChannel
                                             : Channel
        {
            uint offset;
            // When the offset argument is missing, the range starts at the first channel.
            if (!args.GetUInt32ValueForArgument(offsetArgName, out offset))
            {
                offset = 0;
            }

            var allChannels = channels.AllChannels;

            // An offset equal to or past the channel count is refused, for example offset 8 on 8
            // channels. Any offset on a device with no channels is refused as well.
            if (allChannels.Length <= offset)
            {
                Console.WriteLine("Insufficient channels ({0}) to start at index {1}.",
                                  allChannels.Length,
                                  offset);
                return null;
            }

            var partial = allChannels.Skip((int)offset);

            uint rangeLen;
            // With a length, exactly that many channels must remain after the offset. For example,
            // 8 channels with offset 6 and length 3 makes Take return 2, so the range is refused.
            // Without a length, everything from the offset on is returned.
            if (args.GetUInt32ValueForArgument(lengthArgName, out rangeLen))
            {
                var subList = partial.Take((int)rangeLen).ToArray();

                if (subList.Length != rangeLen)
                {
                    Console.WriteLine("Insufficient channels ({0}) to start at index {1} and take a range of {2}.",
                                      allChannels.Length,
                                      offset,
                                      rangeLen);
                    return null;
                }

                partial = subList;
            }

            // Callers must check for null, which marks a refused range. A length of 0 yields an
            // empty array instead.
            return partial.ToArray();
        }

        protected static void UnsubscribeAll(RxChannel[] rxChannels)
        {
            // The summary names each distinct host device once by its ProvisionalName and skips
            // channels without a host. The printed count is of channels, not of devices.
            var names = rxChannels.Select(channel => channel.HostDevice)
                                        .WhereNotNull()
                                        .Distinct()
                                        .Select(device => device.Names.ProvisionalName)
                                        .AsString(false, true, " ");

            Console.WriteLine("Unsubscribing {0} channels at {1}.", rxChannels.Length, names);

            foreach (var channel in rxChannels)
            {
                // The boolean from SetSubscription is not used here. Failures are printed by the
                // callback that CreateRequest attaches.
                channel.SetSubscription(CreateRequest(emptySubscription));
            }
        }

        protected static void SubscribeChannels(RxChannel[] rxChannels,
                                   TxChannel[] txChannels,
                                   bool        repeatTxChannels = false)
        {
            // Equal lengths, including both empty, pair the channels in order with no repetition.
            if (txChannels.Length == rxChannels.Length)
            {
                SubscribeOneToOne(rxChannels, txChannels);
            }
            else if(repeatTxChannels && txChannels.Length == 0)
            {
                Console.WriteLine("FAILED: a repeated TX channel sequence was requested but the TX channel range is empty ({0} RX channels), so can not perform subscriptions.",
                                  rxChannels.Length);
            }
            else if(repeatTxChannels)
            {
                // One extra repeat guarantees the TX sequence is at least as long as RX; e.g. 5 RX
                // and 2 TX gives 3 repeats, 6 TX, and Zip drops the surplus. A TX range of zero
                // length is rejected above.
                int numRepeats = (rxChannels.Length / txChannels.Length) + 1;

                // When TX is longer than RX, numRepeats is 1 and Zip ignores the surplus TX
                // channels. Repetition therefore also accepts a TX range longer than the RX range.
                var repeated = Enumerable.Repeat(txChannels, numRepeats)
                                         .SelectMany(n => n);

                SubscribeOneToOne(rxChannels, repeated);
            }
            else
            {
                Console.WriteLine("FAILED: RX and TX channel range lengths do not match ({0} vs {1}) and a repeated TX channel sequence was not requested, so can not perform subscriptions.",
                                  rxChannels.Length,
                                  txChannels.Length);
            }
        }

        private static void SubscribeOneToOne(RxChannel[] rxChannels,
                                   IEnumerable<TxChannel> txChannels)
        {
            Console.WriteLine("Subscribing {0} RX channels one-to-one with specified TX channels.", rxChannels.Length);

            // Select is lazy, so each request is built only when Zip reaches its pair, and so is
            // any ArgumentException from CreateSubscription. Channels before a TX channel with no
            // host device are already set when that exception is thrown.
            var subscriptionRequests = txChannels.Select(txChannel => CreateRequest(txChannel));

            // Zip stops at the shorter sequence, so with a repeated TX sequence only as many
            // requests are built as there are RX channels.
            foreach(var zipped in rxChannels.Zip(subscriptionRequests, (l, r) => new { rxChannel = l, subscriptionRequest = r }))
            {
                zipped.rxChannel.SetSubscription(zipped.subscriptionRequest);
            }
        }

        private static SubscriptionRequest CreateRequest(Subscription subscription)
        {
            return new SubscriptionRequest(subscription)
            {
                Callback = OnSubscriptionResult
            };
        }

        private static SubscriptionRequest CreateRequest(TxChannel txChannel)
        {
            return CreateRequest(CreateSubscription(txChannel));
        }

        private static Subscription CreateSubscription(TxChannel txChannel)
        {
            var device = txChannel.HostDevice;
            if (device == null)
            {
                throw new ArgumentException("Provided TX channel has no host device", "txChannel");
            }

            // The TX side is named by the host device's ProvisionalName and the channel's Name.
            return new Subscription(device.Names.ProvisionalName, txChannel.Name);
        }

        private static void OnSubscriptionResult(SubscriptionRequest request,
                                 bool       success)
        {
            // Successful results print nothing, so a quiet run means no failure was reported back.
            if (!success)
            {
                Console.WriteLine("Error configuring subscription: {0}.", request);
            }
        }
    }
}
