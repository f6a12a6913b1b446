/*
 * Sets or clears one RX channel's subscription. Run resolves the required RX device and channel
 * first, then the optional TX device and channel. It builds a Subscription from the TX device's
 * actual name and channel name, or uses NullSubscription to clear. It sends the request through
 * the RX channel and prints whether the request was accepted. SubscriptionReporter later prints
 * the asynchronous outcome, labelled as "tx -> rx".
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Linq;

    using SolteRen.Routing;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.Routing;
    using PRIRORA.DanteDotNet.Routing;

    /// <summary>Sets up a subscription.</summary>
    internal sealed class SubscribeCommand : SubscriptionCommandBase
    {
        private static readonly Argument SubscriptionDeviceArg = new MandatoryArgument("RXDevice", "Name of the receiving (subscribing) device.");
        private static readonly Argument RxChannelIndexArg = new MandatoryArgument("RXChannel", "Index of the channel to which the subscription is made.");
        /// <summary>
        /// Optional, so leaving both TX arguments out turns the command into a clear of the RX
        /// channel.
        /// </summary>
        private static readonly Argument TxDeviceArg = new OptionalArgument("TXDevice", "Name of the transmitting device (omit to clear subscription).");
        private static readonly Argument TxChannelIndexArg = new OptionalArgument("TXChannel", "Index of the transmitted channel (omit to clear subscription).");

        /// <summary>
        /// Gets the definition of the command itself.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("SUBscribe", "Subscribes an RX channel to a TX channel; omit TX device/channel to clear RX channel's subscription.", this.Run, SubscriptionDeviceArg, RxChannelIndexArg, TxDeviceArg, TxChannelIndexArg);
            }
        }

        private void Run(UserArgumentValues arg)
        {
            var reporter = new SubscriptionReporter();

            RoutingDevice rxDevice;
            RxChannel rxChannel;
            // Without a resolved RX channel there is nothing to subscribe, so the command stops
            // before the TX side is looked at.
            if (!this.TryGetRxChannel(arg, out rxDevice, out rxChannel))
            {
                return;
            }

            RoutingDevice txDevice;
            TxChannel txChannel;
            // A TX side that was left out falls back to NullSubscription, which clears the
            // subscription; a named TX side that fails to resolve ends the command.
            var subscription = this.TryGetTxChannel(arg, out txDevice, out txChannel)
                ? new Subscription(txDevice.Names.ActualName, txChannel.Name)
                : NullSubscription;
            // Worked cases: no TXDevice means a clear; a TXDevice that doesn't resolve stops; a
            // resolved TXDevice with TXChannel omitted means a clear; a TXChannel that is given
            // but can't be read or found stops.
            if (txChannel == null && arg.ArgumentIsPresent(TxDeviceArg.Name) && (txDevice == null || arg.ArgumentIsPresent(TxChannelIndexArg.Name)))
                return;

            // Describe returns "NULL" for a missing TX side, so a clear reads like "NULL ->
            // Amp\@In1". The description is set before the request is sent, so even a callback
            // that fires at once has it.
            reporter.Description = Describe(txDevice, txChannel) + " -> " + Describe(rxDevice, rxChannel);

            var request = new SubscriptionRequest(subscription);
            request.Callback = reporter.Report;
            // The boolean only says whether SetSubscription took the request; the real outcome
            // arrives later through reporter.Report.
            Console.WriteLine(rxChannel.SetSubscription(request) ? $"Requested {reporter.Description}" : $"Failed to request {reporter.Description}");
        }

        private bool TryGetTxChannel(UserArgumentValues arg, out RoutingDevice device, out TxChannel channel)
        {
            string deviceName;
            arg.GetValueForArgument(TxDeviceArg.Name, out deviceName);
            device = this.GetOrOpenConnectionToDevice(deviceName);
            if (device == null)
            {
                channel = null;
                return false;
            }

            int channelIndex;
            // With the TX channel omitted, the command is a clear.
            if (!arg.GetInt32ValueForArgument(TxChannelIndexArg.Name, out channelIndex))
            {
                channel = null;
                return false;
            }
            // The int index is cast to uint, so a negative index such as -1 becomes 4294967295
            // before the lookup.
            channel = device.DeviceTxChannels.GetChannelByIndex((uint)channelIndex);
            if (channel == null)
            {
                Console.WriteLine("Failed to recover TX channel of index {0} from {1}", channelIndex, device);
                return false;
            }

            return true;
        }

        private bool TryGetRxChannel(UserArgumentValues arg, out RoutingDevice device, out RxChannel channel)
        {
            string deviceName;
            arg.GetValueForArgument(SubscriptionDeviceArg.Name, out deviceName);
            device = this.GetOrOpenConnectionToDevice(deviceName);
            if (device == null)
            {
                channel = null;
                return false;
            }

            int channelIndex;
            arg.GetInt32ValueForArgument(RxChannelIndexArg.Name, out channelIndex);
            // The same int-to-uint cast applies here as on the TX side.
            channel = device.DeviceRxChannels.GetChannelByIndex((uint)channelIndex);
            if (channel == null)
            {
                Console.WriteLine("Failed to recover RX channel of index {0} from {1}", channelIndex, device);
                return false;
            }

            return true;
        }

        private static string Describe(RoutingDevice device, Channel channel)
        {
            if (device == null || channel == null)
            {
                return "NULL";
            }

            // The "\\@" literal puts a backslash before the @, giving for example "Amp\@Left".
            return device.Names.ActualName + "\\@" + channel.Name;
        }

        private sealed class SubscriptionReporter
        {
            public string Description;

            /// <summary>
            /// Runs when the request completes; the outcome decides which of the two lines is
            /// printed.
            /// </summary>
            public void Report(SubscriptionRequest d)
            {
                if (d.WasSuccessful)
                {
                    Console.WriteLine($"Configured {this.Description}");
                }
                else
                {
                    Console.WriteLine($"Failed to configure {this.Description}: {d.ErrorString}");
                }
            }
        }
    }
}
