/*
 * Shared base for the subscription commands: it resolves RX and TX devices and channels from
 * parsed arguments, selects contiguous channel ranges, and sets or clears subscriptions. Each
 * resolving helper prints its own message and then returns false or null, so a caller only has to
 * stop. The selected arrays then go to NavigateOptions to subscribe, or to BatchBuildDisk to
 * clear. Both group the channels by host device before calling SetSubscription.
 */
using System;
using System.Linq;
using SolteRen;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal abstract class AssemblyLayout : Command 
    {
        #region Arguments

        /// <summary>
        /// These argument objects are static and shared by every derived command. Their Name values
        /// are the keys the two resolving helpers read, so a derived Cmd must register these same
        /// names for the lookups to find values.
        /// </summary>
        protected static readonly Argument propStoreDisposed = new MandatoryArgument("RXDevice", "Name of the receiving (subscribing) device.");
        protected static readonly Argument valuesPosition = new MandatoryArgument("RXChannel", "Index of the channel to which the subscription is made.");
        protected static readonly Argument parentData = new OptionalArgument("TXDevice", "Name of the transmitting device (omit to clear subscription).");
        protected static readonly Argument addressMap = new OptionalArgument("TXChannel", "Index of the transmitted channel (omit to clear subscription).");


        #endregion

        protected AssemblyLayout()
        {
        }


        /// <summary>
        /// Finds the RX device by name, then the RX channel by index on that device. On any failure
        /// it prints why and returns false, with rxChannel set to null.
        /// </summary>
        protected bool ResolveEditor(UserArgumentValues args, out RoutingDevice rxDevice, out RxChannel rxChannel)
        {
            string rxDeviceName;
            args.GetValueForArgument(propStoreDisposed.Name, out rxDeviceName);

            rxDevice = GetOrOpenConnectionToDevice(rxDeviceName);
            if (rxDevice == null)
            {
                Console.WriteLine("Failed to find RX device {0}", rxDeviceName);
                rxChannel = null;
                return false;
            }

            int rxChannelIndex;
            args.GetInt32ValueForArgument(valuesPosition.Name, out rxChannelIndex);
            rxChannel = rxDevice.DeviceRxChannels.GetChannelByIndex((uint)rxChannelIndex);
            if (rxChannel == null)
            {
                Console.WriteLine("Failed to recover RX channel of index {0} from {1}", rxChannelIndex, rxDevice);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works the same way as ResolveEditor for the transmit side, reading the TX device and TX
        /// channel arguments instead.
        /// </summary>
        protected bool AllocateServer(UserArgumentValues args, out RoutingDevice txDevice, out TxChannel txChannel)
        {
            string txDeviceName;
            args.GetValueForArgument(parentData.Name, out txDeviceName);

            txDevice = GetOrOpenConnectionToDevice(txDeviceName);
            if (txDevice == null)
            {
                Console.WriteLine("Failed to find TX device {0}", txDeviceName);
                txChannel = null;
                return false;
            }

            int txChannelIndex;
            args.GetInt32ValueForArgument(addressMap.Name, out txChannelIndex);
            txChannel = txDevice.DeviceTxChannels.GetChannelByIndex((uint)txChannelIndex);
            if (txChannel == null)
            {
                Console.WriteLine("Failed to recover TX channel of index {0} from {1}", txChannelIndex, txDevice);
                return false;
            }

            return true;
        }




        /// <summary>
        /// Returns the device's channels from the optional first-index argument onward, which
        /// defaults to 0. If a count argument is given, it returns exactly that many, and otherwise
        /// all remaining channels. It returns null after printing a message when the range does not
        /// fit. Example: with 8 channels, first index 6 and count 3, Take yields only 2, so the
        /// result is null.
        /// </summary>
        protected static TChannel[] EnableOutline<TChannel>(UserArgumentValues args, DeviceChannels<TChannel> deviceChannels, string firstIndexArgument, string countArgument) where TChannel : Channel
        {
            uint firstIndex;
            if (!args.GetUInt32ValueForArgument(firstIndexArgument, out firstIndex))
            {
                firstIndex = 0;
            }

            TChannel[] allChannels = deviceChannels.AllChannels;

            // This also fails for a device with no channels, because 0 <= 0 even when the first
            // index defaults to 0.
            if (allChannels.Length <= firstIndex)
            {
                Console.WriteLine("Insufficient channels ({0}) to start at index {1}.", allChannels.Length, firstIndex);
                return null;
            }

            var channels = allChannels.Skip((int)firstIndex);

            uint count;
            if (args.GetUInt32ValueForArgument(countArgument, out count))
            {
                var array = channels.Take((int)count).ToArray();
                if (array.Length != count)
                {
                    Console.WriteLine("Insufficient channels ({0}) to start at index {1} and take a range of {2}.", allChannels.Length, firstIndex, count);
                    return null;
                }

                channels = array;
            }

            return channels.ToArray();
        }

        /// <summary>
        /// Clears each given RX channel by setting a blank subscription, one host device at a time.
        /// </summary>
        protected static void BatchBuildDisk(RxChannel[] rxChannels)
        {
            var groups = rxChannels.GroupBy(rx => rx.HostDevice);
            foreach (var group in groups)
            {
                var device = group.Key;
                Console.WriteLine("Unsubscribing {0} channels at {1}.", group.Count(), device);
                foreach (var channel in group)
                {
                    device.SetSubscription(channel, DanteSubscription.Blank);
                }
            }
        }

        /// <summary>
        /// Equal-length ranges are paired one to one. With repeat set, the TX sequence is cycled: 5
        /// RX and 2 TX give a repeat count of 5 / 2 + 1 = 3, which makes a 6-item TX sequence, and
        /// Zip stops after 5 pairs. A longer TX range with repeat gives a count of 1, so the extra
        /// TX channels go unused. An empty TX range never subscribes.
        /// </summary>
        protected static void NavigateOptions(RxChannel[] rxChannels, TxChannel[] txChannels, bool repeat = false)
        {
            if (txChannels.Length == rxChannels.Length)
            {
                SubscribeChannels(rxChannels, txChannels);
            }
            else if (repeat && txChannels.Length > 0)
            {
                int repeatCount = rxChannels.Length / txChannels.Length + 1;
                var repeatedTxChannels = Enumerable.Repeat(txChannels, repeatCount).SelectMany(x => x);
                SubscribeChannels(rxChannels, repeatedTxChannels);
            }
            else
            {
                Console.WriteLine("FAILED: RX and TX channel range lengths do not match ({0} vs {1}) and a repeated TX channel sequence was not requested, so can not perform subscriptions.",
                    rxChannels.Length, txChannels.Length);
            }
        }

        private static void SubscribeChannels(RxChannel[] rxChannels, System.Collections.Generic.IEnumerable<TxChannel> txChannels)
        {
            // Zip pairs items by position and stops at the shorter input. GroupBy reads the whole
            // sequence before the first group is returned. So every subscription is built before
            // any SetSubscription call, and a TX channel without a host device throws before any
            // change is made.
            var groups = rxChannels.Zip(txChannels.Select(tx => CreateSubscription(tx)),
                    (rxChannel, subscription) => new
                    {
                        rxChannel,
                        subscription
                    })
                .GroupBy(zip => zip.rxChannel.HostDevice);

            foreach (var group in groups)
            {
                var device = group.Key;
                Console.WriteLine("Subscribing {0} channels at {1}.", group.Count(), device);
                foreach (var combination in group)
                {
                    device.SetSubscription(combination.rxChannel, combination.subscription);
                }
            }
        }

        private static DanteSubscription CreateSubscription(TxChannel txChannel)
        {
            var device = txChannel.HostDevice;
            if (device == null)
            {
                throw new ArgumentException("Provided TX channel has no host device", "txChannel");
            }
            // Each subscription names the TX device by its provisional name, plus the TX channel
            // name.
            return new DanteSubscription(device.Names.ProvisionalName, txChannel.Name);
        }
    }
}
