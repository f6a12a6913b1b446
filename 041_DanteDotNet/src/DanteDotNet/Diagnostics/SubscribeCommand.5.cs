/*
 * Subscribes one RX channel of a named device to one TX channel of another, or clears the RX
 * channel's subscription. Execute resolves the RX side first and stops if that fails, then tries
 * the TX side. A complete TX pair builds a subscription from the TX device's actual name and
 * channel name. A TX device that is given but unusable stops the command, and every other case
 * falls back to the shared empty subscription. The result of SetSubscription is reported as a
 * configured or failed line naming both ends.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
using Channel = SolteRen.Routing.Channel;
using Subscription = SolteRen.Routing.Subscription;
using SubscriptionRequest = SolteRen.Routing.SubscriptionRequest;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class SubscribeCommand : SubscriptionCommandBase
    {
        static readonly Argument RxDeviceArgument = new MandatoryArgument(
            "RXDevice",
            "Name of the receiving (subscribing) device.");

        static readonly Argument RxChannelArgument = new MandatoryArgument(
            "RXChannel",
            "Index of the channel to which the subscription is made.");

        static readonly Argument TxDeviceArgument = new OptionalArgument(
            "TXDevice",
            "Name of the transmitting device (omit to clear subscription).");

        static readonly Argument TxChannelArgument = new OptionalArgument(
            "TXChannel",
            "Index of the transmitted channel (omit to clear subscription).");

        public SubscribeCommand()
        { }

        public override Cmd Cmd => new Cmd(
            "SUBscribe",
            "Subscribes an RX channel to a TX channel; omit TX device/channel to clear RX channel's subscription.",
            Execute, RxDeviceArgument, RxChannelArgument, TxDeviceArgument, TxChannelArgument);

        void Execute(UserArgumentValues args)
        {
            if (!TryGetRxChannel(args, out RoutingDevice rxDevice, out RxChannel rxChannel))
                return;

            Subscription subscription;
            if (TryGetTxChannel(args, out RoutingDevice txDevice, out TxChannel txChannel))
            {
                subscription = new Subscription(txDevice.Names.ActualName, txChannel.Name);
            }
            else if (args.ArgumentIsPresent(TxDeviceArgument.Name) && (txDevice == null || args.ArgumentIsPresent(TxChannelArgument.Name)))
            {
                return;
            }
            else
            {
                // Reached when no TX device was named, or when the device resolved but no TX
                // channel index was given. The subscription is cleared, and Describe prints NULL
                // for the TX side.
                subscription = NoSubscription;
            }

            string description = Describe(txDevice, txChannel) + " -> " + Describe(rxDevice, rxChannel);
            if (rxChannel.SetSubscription(new SubscriptionRequest(subscription)))
            {
                Console.WriteLine($"Configured {description}");
            }
            else
            {
                Console.WriteLine($"Failed to configure {description}");
            }
        }

        /// <summary>
        /// Fails at one of three steps: the device cannot be obtained, the channel index argument
        /// is missing, or no channel has that index. In the last two cases device stays set, which
        /// Execute relies on to tell them apart from the first.
        /// </summary>
        bool TryGetTxChannel(UserArgumentValues args, out RoutingDevice device, out TxChannel channel)
        {
            args.GetValueForArgument(TxDeviceArgument.Name, out string txDevice);
            device = GetOrOpenConnectionToDevice(txDevice);
            if (device == null)
            {
                channel = null;
                return false;
            }

            if (!args.GetInt32ValueForArgument(TxChannelArgument.Name, out int txChannelIndex))
            {
                channel = null;
                return false;
            }
            channel = device.DeviceTxChannels.GetChannelByIndex((uint)txChannelIndex);
            if (channel == null)
            {
                Console.WriteLine("Failed to recover TX channel of index {0} from {1}", txChannelIndex, device);
                return false;
            }

            return true;
        }

        bool TryGetRxChannel(UserArgumentValues args,
                                 out RoutingDevice device,
                                 out RxChannel channel)
        {
            args.GetValueForArgument(RxDeviceArgument.Name, out string rxDevice);
            device = GetOrOpenConnectionToDevice(rxDevice);
            if (device == null)
            {
                channel = null;
                return false;
            }

            args.GetInt32ValueForArgument(RxChannelArgument.Name, out int rxChannelIndex);
            channel = device.DeviceRxChannels.GetChannelByIndex((uint)rxChannelIndex);
            if (channel == null)
            {
                Console.WriteLine("Failed to recover RX channel of index {0} from {1}", rxChannelIndex, device);
                return false;
            }

            return true;
        }

        static string Describe(RoutingDevice device, Channel channel)
        {
            if (device == null || channel == null)
            {
                return "NULL";
            }
            return device.Names.ActualName + @"\@" + channel.Name;
        }
    }
}
