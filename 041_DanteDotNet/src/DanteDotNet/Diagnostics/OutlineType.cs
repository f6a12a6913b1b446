/*
 * Implements the SUBscribe console command for a single RX channel, which either subscribes it to
 * one TX channel or clears its subscription. Execute resolves the RX device and channel, tries to
 * resolve the TX side, builds a Subscription from the TX device's actual name and channel name or
 * falls back to the shared NoSubscription, and sends one request. A nested reporter holds the text
 * for that request so the immediate console line and the request's callback describe the same
 * route.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.Routing;
using Argument = PRIRORA.CmdInterp.Argument;
using Channel = SolteRen.Routing.Channel;
using Console = System.Console;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class OutlineType : PageScope
    {
        private static readonly Argument RxDeviceArgument = new MandatoryArgument("RXDevice",
            "Name of the receiving (subscribing) device.");

        private static readonly Argument RxChannelArgument = new MandatoryArgument("RXChannel",
            "Index of the channel to which the subscription is made.");

        private static readonly Argument TxDeviceArgument = new OptionalArgument("TXDevice",
            "Name of the transmitting device (omit to clear subscription).");

        private static readonly Argument TxChannelArgument = new OptionalArgument("TXChannel",
            "Index of the transmitted channel (omit to clear subscription).");

        public OutlineType()
        {
        }
        public override Cmd Cmd => new Cmd("SUBscribe",
            "Subscribes an RX channel to a TX channel; omit TX device/channel to clear RX channel's subscription.",
            Execute, RxDeviceArgument, RxChannelArgument, TxDeviceArgument, TxChannelArgument);

        private void Execute(UserArgumentValues arguments)
        {
            // The reporter is created first so its Description can be set before the request that
            // uses its callback is built.
            var reporter = new SubscriptionReporter();

            // An unknown RX device or RX channel index ends the command before any TX argument is
            // examined.
            if (!TryGetRxChannel(arguments, out var rxDevice, out var rxChannel))
                return;

            Subscription subscription;
            // Omitted TX arguments clear the subscription; a TX side that was named but cannot be
            // resolved ends the command.
            if (TryGetTxChannel(arguments, out var txDevice, out var txChannel))
                subscription = new Subscription(txDevice.Names.ActualName, txChannel.Name);
            else
            {
                arguments.GetValueForArgument(TxDeviceArgument.Name, out string txDeviceName);
                // A TX device named without a TX channel argument does not stop the command here,
                // so it reaches NoSubscription and clears the RX channel like an omitted TX side.
                if (!string.IsNullOrEmpty(txDeviceName) && (txDevice == null || arguments.ArgumentIsPresent(TxChannelArgument.Name)))
                    return;
                subscription = NoSubscription;
            }

            // Describe yields "NULL" when the TX side was not resolved, so a cleared subscription
            // reads as "NULL -> " followed by the RX device and channel.
            reporter.Description = Describe(txDevice, txChannel) + " -> " + Describe(rxDevice, rxChannel);

            var request = new SubscriptionRequest(subscription)
            {
                Callback = reporter.ReportResult
            };
            // The returned bool only reports whether the request was accepted; success or failure
            // of the configuration itself is printed by the reporter's callback.
            Console.WriteLine(rxChannel.SetSubscription(request)
                ? "Requested " + reporter.Description
                : "Failed to request " + reporter.Description);
        }

        /// <summary>
        /// The TX device lookup runs even when no TX device name was given, and any null device
        /// makes this return false with channel set to null.
        /// </summary>
        private bool TryGetTxChannel(UserArgumentValues arguments, out RoutingDevice device, out TxChannel channel)
        {
            arguments.GetValueForArgument(TxDeviceArgument.Name, out string deviceName);
            device = GetOrOpenConnectionToDevice(deviceName);

            if (device == null)
            {
                channel = null;

                return false;
            }

            // An unreadable TX channel index returns false with the device still set, which
            // Execute uses to tell a named device from an absent one.
            if (!arguments.GetInt32ValueForArgument(TxChannelArgument.Name, out int channelIndex))
            {
                channel = null;
                return false;
            }
            // The signed index is cast to uint for the lookup; a null channel means no channel has
            // that index, and a message names the index and device.
            channel = device.DeviceTxChannels.GetChannelByIndex((uint) channelIndex);

            if (channel != null)
                return true;

            Console.WriteLine("Failed to recover TX channel of index {0} from {1}", channelIndex, device);

            return false;
        }

        private bool TryGetRxChannel(UserArgumentValues arguments, out RoutingDevice device, out RxChannel channel)
        {
            arguments.GetValueForArgument(RxDeviceArgument.Name, out string deviceName);
            device = GetOrOpenConnectionToDevice(deviceName);

            if (device == null)
            {
                channel = null;

                return false;
            }

            // The parse result is not checked here, so the RX lookup always runs with whatever
            // value channelIndex holds afterwards.
            arguments.GetInt32ValueForArgument(RxChannelArgument.Name, out int channelIndex);
            channel = device.DeviceRxChannels.GetChannelByIndex((uint) channelIndex);

            if (channel != null)
                return true;

            Console.WriteLine("Failed to recover RX channel of index {0} from {1}", channelIndex, device);
            return false;
        }

        private static string Describe(RoutingDevice device, Channel channel)
        {
            if (device == null || channel == null)
                return "NULL";

            return device.Names.ActualName + "\\@" + channel.Name;
        }

        #region Nested type: SubscriptionReporter

        /// <summary>
        /// Carries one request's description so the callback, which receives only the request, can
        /// print which route it concerns.
        /// </summary>
        private sealed class SubscriptionReporter
        {
            public string Description;

            public SubscriptionReporter()
            {
            }
            /// <summary>
            /// Prints "Configured" on success, or "Failed to configure" with the request's error
            /// string.
            /// </summary>
            internal void ReportResult(SubscriptionRequest request)
            {
                if (request.WasSuccessful)
                    Console.WriteLine("Configured " + Description);
                else
                    Console.WriteLine("Failed to configure " + Description + ": " +
                                      request.ErrorString);
            }
        }

        #endregion
    }
}
