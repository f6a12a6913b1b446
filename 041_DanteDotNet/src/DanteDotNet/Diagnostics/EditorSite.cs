/*
 * Implements SUBscribe, which sets or clears the subscription of one receive channel. The RX
 * device and channel are resolved first, then ReplaceDeployment resolves the optional TX side. A
 * fully resolved TX pair becomes a new Subscription, and any other accepted case uses fontEnabled.
 * A DiskSettings instance carries the route text so the asynchronous callback can report the final
 * outcome after the immediate "Requested" or "Failed to request" line.
 */
using System;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class EditorSite : ProjectDesigner
    {
        public EditorSite()
        {
            
        }

        private static readonly Argument nameCount = new MandatoryArgument("RXDevice", "Name of the receiving (subscribing) device.");

        private static readonly Argument nodeInstance = new MandatoryArgument("RXChannel", "Index of the channel to which the subscription is made.");

        private static readonly Argument previousName = new OptionalArgument("TXDevice", "Name of the transmitting device (omit to clear subscription).");

        private static readonly Argument nodeDisposed = new OptionalArgument("TXChannel", "Index of the transmitted channel (omit to clear subscription).");

        public override Cmd Cmd
        {
            get { return new Cmd("SUBscribe", "Subscribes an RX channel to a TX channel; omit TX device/channel to clear RX channel's subscription.", EnableDeployment, nameCount, nodeInstance, previousName, nodeDisposed); }
        }

        private void EnableDeployment(UserArgumentValues args)
        {
            var content = new DiskSettings();

            RoutingDevice rxDevice;
            RxChannel rxChannel;
            if (!CloneConfig(args, out rxDevice, out rxChannel))
                return;

            RoutingDevice txDevice;
            TxChannel txChannel;
            // A missing TX side falls back to fontEnabled, which clears the subscription; a named
            // TX side that does not resolve ends the command.
            Subscription newSubscription = ReplaceDeployment(args, out txDevice, out txChannel) ? new Subscription(txDevice.Names.ActualName, txChannel.Name) : fontEnabled;
            // A TX device argument that resolves to no device ends the command. So does a given TX
            // channel argument that yields no channel. A TX device given without a channel passes
            // this test and goes on to clear the subscription.
            if (txChannel == null && args.ArgumentIsPresent(previousName.Name) && (txDevice == null || args.ArgumentIsPresent(nodeDisposed.Name)))
                return;

            // For a clear, the TX half prints as NULL, e.g. "NULL -> Amp\@Left".
            content.node = CleanLine(txDevice, txChannel) + " -> " + CleanLine(rxDevice, rxChannel);

            var setSubscriptionRequest = new SubscriptionRequest(newSubscription);
            setSubscriptionRequest.Callback = content.OnComplete;
            // The return value only tells whether the request was issued. The final result arrives
            // later through content.OnComplete.
            Console.WriteLine(rxChannel.SetSubscription(setSubscriptionRequest) ? "Requested " + content.node : "Failed to request " + content.node);
        }

        /// <summary>
        /// Resolves the optional TX side. Returns true only when both the device and the channel at
        /// the given index are found.
        /// </summary>
        private bool ReplaceDeployment(UserArgumentValues args, out RoutingDevice resultsDevice, out TxChannel keywordList)
        {
            string txDeviceName;
            args.GetValueForArgument(previousName.Name, out txDeviceName);
            resultsDevice = GetOrOpenConnectionToDevice(txDeviceName);
            if (resultsDevice == null)
            {
                keywordList = null;
                return false;
            }

            int txChannelNumber;
            // An absent channel argument clears the subscription.
            if (!args.GetInt32ValueForArgument(nodeDisposed.Name, out txChannelNumber))
            {
                keywordList = null;
                return false;
            }
            keywordList = resultsDevice.DeviceTxChannels.GetChannelByIndex((uint)txChannelNumber);
            if (keywordList == null)
            {
                // Only this failure prints a message. An unresolved device or an absent channel
                // returns false without output and leaves the decision to the caller.
                Console.WriteLine("Failed to recover TX channel of index {0} from {1}", txChannelNumber, resultsDevice);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves the mandatory RX side. Returns false, with both out parameters assigned, when
        /// the device or the channel at the given index cannot be found.
        /// </summary>
        private bool CloneConfig(UserArgumentValues args, out RoutingDevice resultsDevice, out RxChannel keywordList)
        {
            string rxDeviceName;
            args.GetValueForArgument(nameCount.Name, out rxDeviceName);
            resultsDevice = GetOrOpenConnectionToDevice(rxDeviceName);
            if (resultsDevice == null)
            {
                keywordList = null;
                return false;
            }

            int rxChannelNumber;
            args.GetInt32ValueForArgument(nodeInstance.Name, out rxChannelNumber);
            keywordList = resultsDevice.DeviceRxChannels.GetChannelByIndex((uint)rxChannelNumber);
            if (keywordList == null)
            {
                Console.WriteLine("Failed to recover RX channel of index {0} from {1}", rxChannelNumber, resultsDevice);
                return false;
            }

            return true;
        }

        private static string CleanLine(RoutingDevice resultsDevice, Channel keywordList)
        {
            if (resultsDevice == null || keywordList == null)
                return "NULL";

            return resultsDevice.Names.ActualName + "\\@" + keywordList.Name;
        }

        /// <summary>
        /// Holds the route text for the completion callback. node is set before the request is
        /// sent, because OnComplete reads it.
        /// </summary>
        private sealed class DiskSettings
        {
            internal void OnComplete(SubscriptionRequest request)
            {
                if (request.WasSuccessful)
                    Console.WriteLine("Configured " + node);
                else
                    Console.WriteLine("Failed to configure " + node + ": " + request.ErrorString);
            }

            public string node;
        }
    }
}
