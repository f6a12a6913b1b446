/*
 * Sets or clears the subscription of one RX channel from the command line. Execute resolves the RX
 * device and channel first and stops if that fails, then tries the optional TX device and channel.
 * A resolved TX pair becomes a Subscription naming the TX device's ActualName and the channel
 * name. Otherwise the shared emptySubscription from SubscriptionCommandBase clears the channel.
 * The request goes straight to RxChannel.SetSubscription, and its boolean result selects the
 * printed message.
 */
using PRIRORA.CmdInterp;

using System;
using System.ComponentModel.Composition;
using System.Linq;

using SolteRen.Routing;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class SubscribeCommand : SubscriptionCommandBase
    {
        /// <summary>
        /// Defines a new subscription or clears the subscription on the specified RX channel/device.
        /// </summary>
        public SubscribeCommand() : base()
        {
        }

        private static readonly Argument rxDeviceArg                = new MandatoryArgument("RXDevice",
                                                                                           "Name of the receiving (subscribing) device.");
        private static readonly Argument rxChannelArg               = new MandatoryArgument("RXChannel",
                                                                                           "Index of the channel to which the subscription is made.");
        /// <summary>
        /// TXDevice and TXChannel are judged separately, so giving only TXDevice still clears the
        /// subscription, as traced in Execute.
        /// </summary>
        private static readonly Argument txDeviceArg                = new OptionalArgument("TXDevice",
                                                                                           "Name of the transmitting device (omit to clear subscription).");
        private static readonly Argument txChannelArg               = new OptionalArgument("TXChannel",
                                                                                           "Index of the transmitted channel (omit to clear subscription).");

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("SUBscribe",
                               "Subscribes an RX channel to a TX channel; omit TX device/channel to clear RX channel's subscription.",
                               Execute,
                               rxDeviceArg,
                               rxChannelArg,
                               txDeviceArg,
                               txChannelArg);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            //Get device and channel from arguments
            RoutingDevice device;
            RxChannel rxChannel;

            // TryGetRxChannel prints a failed channel lookup itself. Either kind of failure stops
            // the command before any TX work.
            if(!TryGetRxChannel(args, out device, out rxChannel))
            {
                return;
            }

            //Obtain TX device and channel from arguments if provided

            RoutingDevice txDevice;
            TxChannel txChannel;

            // An omitted TX side clears the RX subscription; a named TX side that fails to
            // resolve, including an unknown TX channel index, ends the command.
            Subscription subscription =
                TryGetTxChannel(args, out txDevice, out txChannel) ?
                new Subscription(txDevice.Names.ActualName, txChannel.Name) :
                emptySubscription;
            // The cases run as follows. With TXDevice omitted there is no return, and the
            // subscription is cleared. With TXDevice given but unresolved, txDevice is null and
            // the command returns. With TXDevice resolved and TXChannel omitted, neither
            // right-hand test holds, so the subscription is cleared. With TXChannel given but
            // unparsed or not found, txChannel is null while the argument is present, so the
            // command returns.
            if (txChannel == null && args.ArgumentIsPresent(txDeviceArg.Name) && (txDevice == null || args.ArgumentIsPresent(txChannelArg.Name)))
                return;

            // When clearing, txChannel is null, so the TX side prints as NULL, for example NULL ->
            // RxBox\@1.
            String description = DescribeChannel(txDevice, txChannel) + " -> " + DescribeChannel(device, rxChannel);

            // This request carries no callback, unlike those built in SubscriptionCommandBase.
            // Success is judged only from the boolean that SetSubscription returns.
            String message = rxChannel.SetSubscription(new SubscriptionRequest(subscription))
                                    ? String.Format("Configured {0}", description)
                                    : String.Format("Failed to configure {0}", description);

            Console.WriteLine(message);
        }

        private bool TryGetTxChannel
                                       (UserArgumentValues args,
                                        out RoutingDevice  txDevice,
                                        out TxChannel      txChannel)
        {
            String deviceName;
            args.GetValueForArgument(txDeviceArg.Name, out deviceName);

            txDevice = GetOrOpenConnectionToDevice(deviceName);

            if (txDevice == null)
            {
                txChannel = null;
                return false;
            }

            Int32 channelIndex;

            // An omitted TX channel index selects clearing.
            if (!args.GetInt32ValueForArgument(txChannelArg.Name, out channelIndex))
            {
                txChannel = null;
                return false;
            }

            // The signed index is cast to uint for GetChannelByIndex. A null result means the
            // device has no channel at that index.
            txChannel = txDevice.DeviceTxChannels.GetChannelByIndex((uint)channelIndex);

            // Only this failure is printed here. Execute then ends the command, because the
            // TXChannel argument was present.
            if (txChannel == null)
            {
                Console.WriteLine("Failed to recover TX channel of index {0} from {1}", channelIndex, txDevice);
                return false;
            }

            return true;
        }

        private bool TryGetRxChannel
                                          (UserArgumentValues  args,
                                           out RoutingDevice   rxDevice,
                                           out RxChannel       rxChannel)
        {
            String deviceName;
            args.GetValueForArgument(rxDeviceArg.Name, out deviceName);

            rxDevice = GetOrOpenConnectionToDevice(deviceName);

            if (rxDevice == null)
            {
                rxChannel = null;
                return false;
            }

            Int32 channelIndex;

            args.GetInt32ValueForArgument(rxChannelArg.Name, out channelIndex);

            // A null lookup result is reported with the index and device, and it makes the whole
            // command stop.
            rxChannel = rxDevice.DeviceRxChannels.GetChannelByIndex((uint)channelIndex);

            if (rxChannel == null)
            {
                Console.WriteLine("Failed to recover RX channel of index {0} from {1}", channelIndex, rxDevice);
                return false;
            }

            return true;
        }

        private static String DescribeChannel(RoutingDevice            device, Channel channel)
        {
            // A missing device or channel yields the placeholder "NULL", which Execute uses for
            // the cleared TX side.
            if (device == null || channel == null)
            {
                return "NULL";
            }

            // The format is the ActualName, a backslash, an at sign and the channel name, for
            // example Mixer\@Out1.
            return device.Names.ActualName + "\\@" + channel.Name;
        }
    }
}
