using System;
using System.Linq;
using System.Collections.Generic;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Subscribe a range of RX channels to a single TX device channel or a range of TX device channels
    /// </summary>
    internal abstract class TreeNodeScope : Command
    {
        #region Constants

        /// <summary>
        /// Subscription with no device and no channel; assigning it to an RX channel clears that
        /// channel's subscription.
        /// </summary>
        protected static readonly Subscription currentNames = new Subscription(null, null);

        #endregion Constants

        #region Constructors

        protected TreeNodeScope()
        {
        }

        #endregion Constructors

        #region Command Processing

        /// <summary>
        ///     Used to supply the channels in a sequence
        /// </summary>
        /// <returns>The channels</returns>
        /// <param name="argumentValues">The command input</param>
        /// <param name="childWrapper">Channels of the device</param>
        /// <param name="previousLine">Option name for channel index</param>
        /// <param name="logCollection">Option name for channel count</param>
        /// <typeparam name="outputCollection">Type of device channel</typeparam>
        protected static outputCollection[] FreeNode<outputCollection>(UserArgumentValues argumentValues, DeviceChannels<outputCollection> childWrapper,
            string previousLine, string logCollection)
            where outputCollection : Channel
        {
            // An omitted start index means the first channel.
            if (!argumentValues.GetUInt32ValueForArgument(previousLine, out var firstIndex))
                firstIndex = 0;

            var outputCollection2 = childWrapper.AllChannels;

            // Rejects a start past the end, for example index 8 on 8 channels.
            if (outputCollection2.Length <= firstIndex)
            {
                Console.WriteLine("Insufficient channels ({0}) to start at index {1}.", outputCollection2.Length, firstIndex);

                return null;
            }

            var enumerable = outputCollection2.Skip((int)firstIndex);

            // Without a count, every channel from the start index to the end is taken.
            if (argumentValues.GetUInt32ValueForArgument(logCollection, out var newUri))
            {
                var outputCollection3 = enumerable.Take((int)newUri).ToArray();

                // Take stops early at the end of the list, so a short result means the count
                // overran; e.g. 8 channels, start 6, count 4 gives 2.
                if (outputCollection3.Length != newUri)
                {
                    Console.WriteLine("Insufficient channels ({0}) to start at index {1} and take a range of {2}.",
                        outputCollection2.Length, firstIndex, newUri);

                    return null;
                }

                enumerable = outputCollection3;
            }

            return enumerable.ToArray();
        }

        /// <summary>
        ///     Perform the commands unsubscribe
        /// </summary>
        /// <param name="outputCollection">RX channels to unsubscribe</param>
        protected static void AttachDockingPane(RxChannel[] outputCollection)
        {
            // Unsubscribe RX channels in batches, by device
            foreach (var subscriptionBatch in outputCollection.GroupBy(channel => channel.HostDevice).Select(group =>
                    new SubscriptionBatch(group.ToDictionary(channel => channel, channel => currentNames)))
                .Where(childUserData => childUserData.RxDevice != null))
            {
                Console.WriteLine("Unsubscribing {0} channels at {1}.", subscriptionBatch.Size, subscriptionBatch.RxDevice);
                // Each batch holds only channels of one RX device, so each device gets a single
                // batch request.
                subscriptionBatch.RxDevice.BatchSubscribe(DisableToolbox(subscriptionBatch));
            }
        }

        /// <summary>
        ///     Perform the commands batch subscription
        /// </summary>
        /// <param name="outputCollection">Sequence of RX channels</param>
        /// <param name="childWrapper">Sequence of TX channels</param>
        /// <param name="previousLine">Whether to repeat the TX channel sequence</param>
        protected static void RebuildOutline(RxChannel[] outputCollection, TxChannel[] childWrapper, bool previousLine = false)
        {
            // Equal lengths pair each RX channel with the TX channel at the same position.
            if (childWrapper.Length == outputCollection.Length)
            {
                PublishDatabase(outputCollection, childWrapper);
                return;
            }

            if (previousLine && childWrapper.Length > 0)
            {
                // This will provide a repeating sequence of TX channels that is the same length as, or longer than, the RX channel sequence
                var newItem = outputCollection.Length / childWrapper.Length + 1;
                // With a longer TX range, the integer division yields 1 and the extra TX channels
                // are dropped by Zip.
                PublishDatabase(outputCollection, Enumerable.Repeat(childWrapper, newItem).SelectMany(channels => channels));
            }
            else
            {
                Console.WriteLine(
                    "FAILED: RX and TX channel range lengths do not match ({0} vs {1}) and a repeated TX channel sequence was not requested, so can not perform subscriptions.",
                    outputCollection.Length, childWrapper.Length);
            }
        }

        /// <summary>
        ///     Subscribe an RX channel sequence to an equal length sequence of TX channels
        /// </summary>
        /// <param name="outputCollection">RX channels</param>
        /// <param name="childWrapper">TX channels</param>
        private static void PublishDatabase(RxChannel[] outputCollection, IEnumerable<TxChannel> childWrapper)
        {
            Console.WriteLine("Subscribing {0} RX channels one-to-one with specified TX channels.", outputCollection.Length);

            // Subscribe RX channels in batches, by device
            foreach (var subscriptionBatch in outputCollection.Zip(childWrapper.Select(DetachTextFile), (rxChannel, subscription) => new
                {
                    RxChannel = rxChannel,
                    Subscription = subscription,
                })
                .GroupBy(pair => pair.RxChannel.HostDevice)
                .Select(group =>
                {
                    var previousLine = group.ToDictionary(pair => pair.RxChannel, pair => pair.Subscription);
                    return new SubscriptionBatch(previousLine);
                })
                .Where(childUserData => childUserData.RxDevice != null))
            {
                subscriptionBatch.RxDevice.BatchSubscribe(DisableToolbox(subscriptionBatch));
            }
        }

        /// <summary>
        ///     Build the batch subscription request for a block of subscriptions
        /// </summary>
        /// <param name="outputCollection">Block of subscriptions</param>
        private static BatchSubscriptionRequest DisableToolbox(SubscriptionBatch outputCollection)
        {
            return new BatchSubscriptionRequest(outputCollection) { Callback = DetachVector };
        }

        /// <summary>
        ///     Convert a TX channel into the subscription that refers to it
        /// </summary>
        /// <returns>The equivalent TX channel subscription</returns>
        /// <param name="txChannel">The TX channel</param>
        private static Subscription DetachTextFile(TxChannel txChannel)
        {
            var hostingDevice = txChannel.HostDevice;
            if (hostingDevice == null)
                throw new ArgumentException(@"Provided TX channel has no host device", nameof(txChannel));

            // The device is named by its provisional name here, whereas the single-channel command
            // uses the actual name.
            return new Subscription(hostingDevice.Names.ProvisionalName,
                txChannel.Name);
        }

        /// <summary>
        ///     A handler for responses to individual subscription commands
        /// </summary>
        /// <param name="outputCollection">The subscription request</param>
        private static void DetachVector(BatchSubscriptionRequest outputCollection)
        {
            // Only failures are printed; successful batches stay silent.
            if (!outputCollection.WasSuccessful)
                Console.WriteLine("Error configuring subscription: {0}.", outputCollection.ErrorString);
        }

        #endregion Command Processing
    }
}
