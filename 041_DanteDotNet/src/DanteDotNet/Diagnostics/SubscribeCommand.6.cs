using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.Severity;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    // Subscribes an RX channel to a TX channel
    internal sealed class SubscribeCommand :
        GroupDesigner
    {
        public SubscribeCommand()
        {
        }

        private static readonly Argument rxDeviceArg = new MandatoryArgument(
            "RXDevice", "Name of the receiving (subscribing) device.");
        private static readonly Argument rxChannelArg = new MandatoryArgument(
            "RXChannel", "Index of the channel to which the subscription is made.");

        private static readonly Argument txDeviceArg = new OptionalArgument(
            "TXDevice", "Name of the transmitting device (omit to clear subscription).");
        private static readonly Argument txChannelArg = new OptionalArgument(
            "TXChannel", "Index of the transmitted channel (omit to clear subscription).");

        // Returns a command whose registration identifies us as a command handler for the command line
        public override Cmd Cmd
        {
            // Returns a command which allows the user to tell us to subscribe an RX
            // channel to a TX channel
            get
            {
                return new Cmd("SUBscribe", "Subscribes an RX channel to a TX channel; omit TX device/channel to clear RX channel's subscription.",
                    Subscribe, new[] { rxDeviceArg, rxChannelArg, txDeviceArg, txChannelArg });
            }
        }

        // Called when our command string matches and the user is ready to
        // provide 0 or more argument values
        private void Subscribe(UserArgumentValues args)
        {
            // Attempt to recover the receiving device and channel specified on the command line
            RoutingDevice loadedDevice;
            RxChannel loadedRxChannel;
            if (!TryGetRxChannel(args, out loadedDevice, out loadedRxChannel))
                return;

            // Attempt to recover the transmitting device and channel specified on the command line
            RoutingDevice txDevice;
            TxChannel txChannel;
            // TryGetTxChannel also fails when the TX arguments are omitted, so omission and an
            // unresolved TX device both end in clearing.
            Subscription subscription = TryGetTxChannel(args, out txDevice, out txChannel) ?
                new Subscription(txDevice.Names.ActualName, txChannel.Name) :
                GroupDesigner.syncObjectToken; // Make subscription object

            // Describe results of our actions
            string description = DescribeChannel(txDevice, txChannel) + " -> " +
                DescribeChannel(loadedDevice, loadedRxChannel);
            // The console reports whether SetSubscription accepted the request, not whether the
            // device has applied it.
            Console.WriteLine(loadedRxChannel.SetSubscription(new SubscriptionRequest(subscription)) ?
                string.Format("Configured {0}", description) :
                string.Format("Failed to configure {0}", description));
        }

        // Parses the remaining TX channel arguments of the command line to recover an
        // existing channel object (false indicates a failure of some kind)
        private bool TryGetTxChannel(UserArgumentValues args,
            out RoutingDevice device, out TxChannel channel)
        {
            // Try to recover the TX device name from the command line
            string deviceName;
            args.GetValueForArgument(txDeviceArg.Name, out deviceName);
            // A missing or unreachable TX device leaves both outputs null and returns false.
            device = GetOrOpenConnectionToDevice(deviceName);
            if (device == null)
            {
                channel = null;
                return false;
            }

            // Extract TX channel index from command line
            int index;
            if (!args.GetInt32ValueForArgument(txChannelArg.Name, out index))
            {
                channel = null;
                return false;
            }
            // The index is cast to uint, so a negative value becomes a very large index that
            // normally finds no channel.
            channel = device.DeviceTxChannels.GetChannelByIndex((uint)index);
            if (channel == null)
            {
                Console.WriteLine("Failed to recover TX channel of index {0} from {1}",
                    index, device);
                return false;
            }

            return true;
        }

        // Parses the first few arguments of the command line to recover an
        // existing channel object (false indicates a failure of some kind)
        private bool TryGetRxChannel(UserArgumentValues args,
            out RoutingDevice device, out RxChannel channel)
        {
            // Try to recover the RX device name from the command line
            string deviceName;
            args.GetValueForArgument(rxDeviceArg.Name, out deviceName);
            device = GetOrOpenConnectionToDevice(deviceName);
            if (device == null)
            {
                channel = null;
                return false;
            }

            // Extract RX channel index from command line
            int index;
            // The index is used as given; whether it counts from zero is up to GetChannelByIndex.
            args.GetInt32ValueForArgument(rxChannelArg.Name, out index);
            channel = device.DeviceRxChannels.GetChannelByIndex((uint)index);
            if (channel == null)
            {
                Console.WriteLine("Failed to recover RX channel of index {0} from {1}",
                    index, device);
                return false;
            }

            return true;
        }

        // Describes the provided TX and RX channels in a form suitable for command line readouts
        private static string DescribeChannel(RoutingDevice device, Channel channel)
        {
            if (device == null ||
                channel == null)
                return "NULL";
            // Uses the actual name rather than the display name so the output names the device as
            // the subscription does.
            return device.Names.ActualName + @"\@" + channel.Name;
        }
    }
}
