/*
 * Base for routing commands that turn console arguments into receive and transmit channels and
 * then set or clear their subscriptions. A derived command resolves single devices and channels
 * through SaveStub and FindToolbox, or channel ranges through ViewBuilder. It then calls
 * TestRegistry to blank subscriptions or ListXmlFile to pair receivers with transmitters. Failures
 * are reported on the console and signalled by a false or null result, not by exceptions, except
 * when a transmit channel has no host device. Subscriptions are applied in batches grouped by the
 * receiving device.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using System;
using System.Collections.Generic;
using System.Linq;
using DanteSubscription = SolteRen.Routing.DanteSubscription;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal abstract class PartitionEventArgsDriveConverter : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        protected PartitionEventArgsDriveConverter()
        {
        }

        /// <summary>
        /// Shared argument definitions whose Name values are the keys read back from
        /// UserArgumentValues. The two TX arguments are optional so that a derived command can
        /// clear a subscription when they are omitted.
        /// </summary>
        protected static readonly Argument addressPosition = new MandatoryArgument("RXDevice", "Name of the receiving (subscribing) device.");
        protected static readonly Argument outputCollection = new MandatoryArgument("RXChannel", "Index of the channel to which the subscription is made.");
        protected static readonly Argument syncObject = new OptionalArgument("TXDevice", "Name of the transmitting device (omit to clear subscription).");
        protected static readonly Argument containerCache = new OptionalArgument("TXChannel", "Index of the transmitted channel (omit to clear subscription).");

        /// <summary>
        /// Resolves the receiving device, opening a connection if needed, and then its channel by
        /// index. A false result means a message was printed and the out values may be null.
        /// </summary>
        protected bool SaveStub(UserArgumentValues argumentValues, out RoutingDevice rxDevice, out RxChannel rxChannel)
        {
            argumentValues.GetValueForArgument(addressPosition.Name, out string rxDeviceName);
            rxDevice = GetOrOpenConnectionToDevice(rxDeviceName);
            if (rxDevice == null)
            {
                Console.WriteLine("Failed to find RX device {0}", rxDeviceName);
                rxChannel = null;
                return false;
            }
            
            argumentValues.GetInt32ValueForArgument(outputCollection.Name, out int rxChannelIndex);
            // The cast to uint turns a negative index such as -1 into a very large unsigned value
            // rather than rejecting it here.
            rxChannel = rxDevice.DeviceRxChannels.GetChannelByIndex((uint)rxChannelIndex);
            if (rxChannel == null)
            {
                Console.WriteLine("Failed to recover RX channel of index {0} from {1}", rxChannelIndex, rxDevice);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mirrors SaveStub for the transmitting side, using the optional TX arguments and the
        /// device's transmit channels.
        /// </summary>
        protected bool FindToolbox(UserArgumentValues argumentValues, out RoutingDevice txDevice, out TxChannel txChannel)
        {
            argumentValues.GetValueForArgument(syncObject.Name, out string txDeviceName);
            txDevice = GetOrOpenConnectionToDevice(txDeviceName);
            if (txDevice == null)
            {
                Console.WriteLine("Failed to find TX device {0}", txDeviceName);
                txChannel = null;
                return false;
            }

            argumentValues.GetInt32ValueForArgument(containerCache.Name, out int txChannelIndex);
            txChannel = txDevice.DeviceTxChannels.GetChannelByIndex((uint)txChannelIndex);
            if (txChannel == null)
            {
                Console.WriteLine("Failed to recover TX channel of index {0} from {1}", txChannelIndex, txDevice);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Selects a contiguous run of channels from an optional start (default 0) and an optional
        /// count (default all remaining). For example, with 8 channels, start 2 and count 4 gives
        /// channels 2 to 5. Start 8 gives null, and count 10 from start 2 yields only 6 channels,
        /// so the length check also returns null. A count of 0 gives an empty array.
        /// </summary>
        protected static TChannel[] ViewBuilder<TChannel>(UserArgumentValues argumentValues, DeviceChannels<TChannel> deviceChannels, string startArgumentName, string countArgumentName) where TChannel : SolteRen.Routing.Channel
        {
            if (!argumentValues.GetUInt32ValueForArgument(startArgumentName, out uint startIndex)) startIndex = 0;

            TChannel[] allChannels = deviceChannels.AllChannels;
            if (allChannels.Length <= startIndex)
            {
                Console.WriteLine("Insufficient channels ({0}) to start at index {1}.", allChannels.Length, startIndex);
                return null;
            }

            IEnumerable<TChannel> selectedChannels = allChannels.Skip((int)startIndex);

            if (argumentValues.GetUInt32ValueForArgument(countArgumentName, out uint count))
            {
                var rangeChannels = selectedChannels.Take((int)count).ToArray();
                if (rangeChannels.Length != count)
                {
                    Console.WriteLine("Insufficient channels ({0}) to start at index {1} and take a range of {2}.", allChannels.Length, startIndex, count);
                    return null;
                }

                selectedChannels = rangeChannels;
            }

            return selectedChannels.ToArray();
        }

        protected static void TestRegistry(RxChannel[] rxChannels)
        {
            // Grouping by host device issues all of one device's subscription changes together and
            // logs one line per device.
            foreach (var deviceGroup in rxChannels.GroupBy(channel => channel.HostDevice))
            {
                var device = deviceGroup.Key;
                Console.WriteLine("Unsubscribing {0} channels at {1}.", deviceGroup.Count(), device);
                foreach (var rxChannel in deviceGroup)
                {
                    // Assigning the Blank subscription clears each channel's current routing.
                    device.SetSubscription(rxChannel, SolteRen.Routing.DanteSubscription.Blank);
                }
            }
        }

        /// <summary>
        /// With equal lengths, channels pair one to one. Otherwise, when repetition is requested,
        /// the TX list is cycled. For example, 5 RX and 2 TX gives repeatCount 3, so 6 TX entries
        /// are produced, and Zip stops after 5, pairing TX 0,1,0,1,0. When TX is longer than RX and
        /// repetition is requested, the surplus TX channels are simply ignored.
        /// </summary>
        protected static void ListXmlFile(RxChannel[] rxChannels, TxChannel[] txChannels, bool repeatTxChannels = false)
        {
            if (txChannels.Length == rxChannels.Length)
            {
                SubscribeChannels(rxChannels, txChannels);
            }
            else if (repeatTxChannels && txChannels.Length > 0)
            {
                int repeatCount = (rxChannels.Length / txChannels.Length) + 1;
                // An empty txChannels never reaches this branch.
                IEnumerable<TxChannel> repeatedTxChannels = Enumerable.SelectMany(Enumerable.Repeat<TxChannel[]>(txChannels, repeatCount), channels => channels);
                SubscribeChannels(rxChannels, repeatedTxChannels);
            }
            else
            {
                Console.WriteLine("FAILED: RX and TX channel range lengths do not match ({0} vs {1}) and a repeated TX channel sequence was not requested, so can not perform subscriptions.", rxChannels.Length, txChannels.Length);
            }
        }

        private static void SubscribeChannels(RxChannel[] rxChannels, IEnumerable<TxChannel> txChannels)
        {
            // Zip stops at the shorter sequence, so any extra entries on either side are dropped
            // without notice. CreateSubscription runs lazily as pairs are enumerated.
            var pairs = rxChannels.Zip(txChannels.Select(CreateSubscription), (rxChannel, subscription) => new TextFileEventArgs<RxChannel, DanteSubscription>(rxChannel, subscription));
            // GroupBy consumes every pair before yielding its first group. A host-less TX channel
            // therefore throws before any SetSubscription call is made.
            foreach (var deviceGroup in pairs.GroupBy(pair => pair.rxChannel.HostDevice))
            {
                var device = deviceGroup.Key;
                Console.WriteLine("Subscribing {0} channels at {1}.", deviceGroup.Count(), device);
                foreach (var pair in deviceGroup)
                {
                    device.SetSubscription(pair.rxChannel, pair.subscription);
                }
            }
        }

        /// <summary>
        /// A subscription names the transmitter by the device's browsed name and the channel's
        /// name, not by index, so renaming either changes what the subscription refers to.
        /// </summary>
        private static DanteSubscription CreateSubscription(TxChannel txChannel)
        {
            RoutingDevice hostDevice = txChannel.HostDevice;
            if (hostDevice == null) throw new System.ArgumentException("Provided TX channel has no host device", "txChannel");

            return new DanteSubscription(hostDevice.Names.BrowsedName, txChannel.Name);
        }
    }
}
