/*
 * Implements console commands that set or clear subscriptions from RX channels to TX channels.
 * RANGESUBscribe reads an RX device and an optional index range. If no TX device value is read, it
 * clears those channels; otherwise it resolves a TX range the same way and pairs the two ranges,
 * optionally cycling the TX range to cover more RX channels. The abstract base holds the shared
 * argument definitions, the single-channel parsers, the range builder GeneratePath and the
 * subscription routines. Those routines group RX channels by host device before calling
 * SetSubscription on each device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.Routing;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // ReSharper disable once InconsistentNaming
    internal sealed class XmlFileConverterSymbolSite : PageContextSymbolSite
    {
        /// <summary>
        /// These constants name the arguments both where they are declared and where their values
        /// are read, so each name must stay identical in both places.
        /// </summary>
        private const string CommandName = "RANGESUBscribe";
        private const string RxDeviceNameArg = "RXDeviceName";
        private const string FirstRxChannelIndexArg = "FirstRXChannelIndex";
        private const string RxChannelCountArg = "RXChannelCount";
        private const string TxDeviceNameArg = "TXDeviceName";
        private const string FirstTxChannelIndexArg = "FirstTXChannelIndex";
        private const string TxChannelCountArg = "TXChannelCount";
        private const string RepeatArg = "Repeat";

        public XmlFileConverterSymbolSite() { }

        /// <summary>
        /// The RX device is positional and mandatory, and the RX range arguments are optional. The
        /// TX arguments are switches: -d names the TX device, -s and -c shape its range, and -r
        /// turns on repeating.
        /// </summary>
        public override Cmd Cmd => new Cmd(
            CommandName,
            "Subscribes a range of RX channels to a TX channel or a range of TX channels",
            Execute,
            new MandatoryArgument(RxDeviceNameArg, "Name of the device that hosts the RX channels to be subscribed/unsubscribed.", Array.Empty<object>()),
            new OptionalArgument(FirstRxChannelIndexArg, "Zero-based index of the first RX channel to be subscribed/unsubscribed. " +
                                                     "Omit to start at the first RX channel.", Array.Empty<object>()),
            new OptionalArgument(RxChannelCountArg, "Number of RX channels to be subscribed/unsubscribed. " +
                                                     "Omit to exhaust RX channels.", Array.Empty<object>()),
            new SwitchValueArgument(
                'd',
                TxDeviceNameArg,
                "Name of the device that hosts the TX channels to be subscribed to. Omit to clear subscriptions of specified RX channels.", Array.Empty<object>()),
            new SwitchValueArgument(
                's',
                FirstTxChannelIndexArg,
                "Zero-based index of the first TX channel to be subscribed to. Omit to start at the first TX channel. Only valid in combination with {0}.", new object[] { TxDeviceNameArg }),
            new SwitchValueArgument(
                'c',
                TxChannelCountArg,
                "Number of TX channels to be subscribed. Omit to exhaust TX channels. Only valid in combination with {0}.", new object[] { TxDeviceNameArg }),
            new SwitchArgument(
                'r',
                RepeatArg,
                "Repeat the sequence of TX channels if a larger number of RX channels is specified.", Array.Empty<object>())
        );

        private void Execute(UserArgumentValues values)
        {
            if (!values.GetValueForArgument(RxDeviceNameArg, out string rxDeviceName)) return;
            var rxDevice = GetOrOpenConnectionToDevice(rxDeviceName);
            if (rxDevice is null)
            {
                Console.WriteLine("Failed to get or open a connection to \"{0}\".", rxDeviceName);
                return;
            }
            // A null range means GeneratePath has already printed why the range is invalid, so
            // nothing more is printed here.
            var rxChannels = GeneratePath(values, rxDevice.DeviceRxChannels, FirstRxChannelIndexArg, RxChannelCountArg);
            if (rxChannels is null) return;
            if (!values.GetValueForArgument(TxDeviceNameArg, out string txDeviceName))
            {
                // No TX device given, so the RX channels are unsubscribed
                LoadFunction(rxChannels);
                return;
            }
            var txDevice = GetOrOpenConnectionToDevice(txDeviceName);
            if (txDevice is null)
            {
                Console.WriteLine("Failed to get or open a connection to \"{0}\".", txDeviceName);
                return;
            }
            var txChannels = GeneratePath(values, txDevice.DeviceTxChannels, FirstTxChannelIndexArg, TxChannelCountArg);
            if (txChannels is null) return;
            RemoveOutline(rxChannels, txChannels, values.ArgumentIsPresent(RepeatArg));
        }

    }

    internal abstract class PageContextSymbolSite : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        /// <summary>
        /// Argument definitions read by BatchBuildActivity and RebuildStub. The RX device and
        /// channel index are mandatory, while the TX device and channel are optional, and users are
        /// told that omitting them clears the subscription.
        /// </summary>
        protected static readonly Argument cancelDisposed = new MandatoryArgument(
            "RXDevice",
            "Name of the receiving (subscribing) device.", Array.Empty<object>());
        protected static readonly Argument currentColor = new MandatoryArgument(
            "RXChannel",
            "Index of the channel to which the subscription is made.", Array.Empty<object>());
        protected static readonly Argument activeUserData = new OptionalArgument(
            "TXDevice",
            "Name of the transmitting device (omit to clear subscription).", Array.Empty<object>());
        protected static readonly Argument previousMessage = new OptionalArgument(
            "TXChannel",
            "Index of the transmitted channel (omit to clear subscription).", Array.Empty<object>());

        /// <summary>
        /// Resolves the RX device by name and one RX channel by index, returning false with a
        /// console message when either can't be found. Whenever it returns false, channel is null.
        /// </summary>
        protected bool BatchBuildActivity(UserArgumentValues values, out RoutingDevice device, out RxChannel channel)
        {
            values.GetValueForArgument(cancelDisposed.Name, out string deviceName);
            device = GetOrOpenConnectionToDevice(deviceName);
            if (device is null)
            {
                Console.WriteLine("Failed to find RX device {0}", deviceName);
                channel = null;
                return false;
            }
            values.GetInt32ValueForArgument(currentColor.Name, out int channelIndex);
            // The int index is reinterpreted as uint without a check, so -1 becomes 4294967295 and
            // is looked up as that index.
            channel = (RxChannel)device.DeviceRxChannels.GetChannelByIndex(unchecked((uint)channelIndex));
            if (channel is null)
            {
                Console.WriteLine("Failed to recover RX channel of index {0} from {1}", channelIndex, device);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Follows the same steps as BatchBuildActivity, but uses the TX device and TX channel
        /// arguments.
        /// </summary>
        protected bool RebuildStub(UserArgumentValues values, out RoutingDevice device, out TxChannel channel)
        {
            values.GetValueForArgument(activeUserData.Name, out string deviceName);
            device = GetOrOpenConnectionToDevice(deviceName);
            if (device is null)
            {
                Console.WriteLine("Failed to find TX device {0}", deviceName);
                channel = null;
                return false;
            }
            values.GetInt32ValueForArgument(previousMessage.Name, out int channelIndex);
            channel = (TxChannel)device.DeviceTxChannels.GetChannelByIndex(unchecked((uint)channelIndex));
            if (channel is null)
            {
                Console.WriteLine("Failed to recover TX channel of index {0} from {1}", channelIndex, device);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a channel range in which the start defaults to 0 and the count defaults to every
        /// channel from the start onward. For example, with 8 channels, start 6 and no count gives
        /// channels 6 and 7. Start 6 with count 4 takes only 2 channels, fails the length check and
        /// returns null after a message. A start at or beyond the channel count also returns null.
        /// </summary>
        protected static TChannel[] GeneratePath<TChannel>(UserArgumentValues values, DeviceChannels<TChannel> deviceChannels, string firstIndexArgument, string countArgument) where TChannel : Channel
        {
            if (!values.GetUInt32ValueForArgument(firstIndexArgument, out uint firstIndex)) firstIndex = 0U;
            var allChannels = deviceChannels.AllChannels;
            if (allChannels.Length <= firstIndex)
            {
                Console.WriteLine("Insufficient channels ({0}) to start at index {1}.", allChannels.Length, firstIndex);
                return null;
            }
            IEnumerable<TChannel> channels = allChannels.Skip(unchecked((int)firstIndex));
            if (values.GetUInt32ValueForArgument(countArgument, out uint count))
            {
                // The cast is unchecked, so a count above int.MaxValue turns negative and Take
                // yields nothing. The length check then rejects the range, since 0 never equals
                // that count.
                var range = channels.Take(unchecked((int)count)).ToArray();
                if (range.Length != count)
                {
                    Console.WriteLine("Insufficient channels ({0}) to start at index {1} and take a range of {2}.", allChannels.Length, firstIndex, count);
                    return null;
                }
                channels = range;
            }

            return channels.ToArray();
        }
        /// <summary>
        /// Clears each RX channel by setting DanteSubscription.Blank. Channels are grouped by host
        /// device, so each device's count is printed once before its channels are set.
        /// </summary>
        protected static void LoadFunction(RxChannel[] rxChannels)
        {
            foreach (var group in rxChannels.GroupBy(rxChannel => rxChannel.HostDevice))
            {
                var device = group.Key;
                Console.WriteLine("Unsubscribing {0} channels at {1}.", group.Count(), device);
                foreach (var rxChannel in group)
                {
                    device.SetSubscription(rxChannel, DanteSubscription.Blank);
                }
            }
        }
        /// <summary>
        /// Equal lengths pair channels one to one, and repeat is ignored. Otherwise, with repeat
        /// set and at least one TX channel, the TX sequence is cycled; a TX range longer than the
        /// RX range is also accepted this way, leaving the surplus TX channels unused. Without
        /// repeat, or with an empty TX range, only a failure message is printed.
        /// </summary>
        protected static void RemoveOutline(RxChannel[] rxChannels, TxChannel[] txChannels, bool repeat = false)
        {
            if (txChannels.Length == rxChannels.Length)
            {
                SubscribeChannels(rxChannels, txChannels);
            }
            else if (repeat && txChannels.Length > 0)
            {
                // One copy more than the integer quotient always gives enough TX channels. For
                // example, 5 RX and 2 TX give 5 / 2 + 1 = 3 copies, or 6 TX channels, and Zip
                // stops after the fifth.
                int repeatCount = (rxChannels.Length / txChannels.Length) + 1;
                var repeatedTxChannels = Enumerable.Repeat(txChannels, repeatCount).SelectMany(channels => channels);
                SubscribeChannels(rxChannels, repeatedTxChannels);
            }
            else
            {
                Console.WriteLine("FAILED: RX and TX channel range lengths do not match ({0} vs {1}) and a repeated TX channel sequence was not requested, so can not perform subscriptions.", rxChannels.Length, txChannels.Length);
            }
        }
        /// <summary>
        /// Pairs channels in order and stops at the end of the shorter sequence. GroupBy reads the
        /// whole paired sequence before yielding the first group, so if CreateSubscription throws
        /// for any paired TX channel, no SetSubscription call has been made yet.
        /// </summary>
        private static void SubscribeChannels(RxChannel[] rxChannels, IEnumerable<TxChannel> txChannels)
        {
            foreach (var group in rxChannels.Zip(txChannels.Select(CreateSubscription), (rxChannel, subscription) => new { rxChannel, subscription }).GroupBy(pair => pair.rxChannel.HostDevice))
            {
                var device = group.Key;
                Console.WriteLine("Subscribing {0} channels at {1}.", group.Count(), device);
                foreach (var pair in group)
                {
                    device.SetSubscription(pair.rxChannel, pair.subscription);
                }
            }
        }
        /// <summary>
        /// The subscription identifies the TX device by its ProvisionalName and the channel by its
        /// Name. A TX channel without a host device is rejected with an ArgumentException.
        /// </summary>
        private static DanteSubscription CreateSubscription(TxChannel txChannel)
        {
            var hostDevice = txChannel.HostDevice;
            if (hostDevice is null) throw new ArgumentException("Provided TX channel has no host device", nameof(txChannel));
            return new DanteSubscription(hostDevice.Names.ProvisionalName, txChannel.Name);
        }
    }
}
