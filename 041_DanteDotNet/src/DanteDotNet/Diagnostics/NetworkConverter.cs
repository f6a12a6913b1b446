/*
 * Implements the RANGESUBscribe console command, which subscribes a range of RX channels on one
 * device to a range of TX channels on another, or clears them. Execute opens the RX device, picks
 * its channel range through the base class SelectChannels, and then either unsubscribes that range
 * when no TX device is given or opens the TX device, picks its range the same way and hands both
 * arrays to Subscribe with the repeat flag.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.Routing;
using PRIRORA.UtilsLib;
using Console = System.Console;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class NetworkConverter : PageScope
    {
        private const string CommandName = "RANGESUBscribe";
        private const string RxDeviceNameArgument = "RXDeviceName";
        private const string FirstRxChannelIndexArgument = "FirstRXChannelIndex";
        private const string RxChannelCountArgument = "RXChannelCount";
        private const string TxDeviceNameArgument = "TXDeviceName";
        private const string FirstTxChannelIndexArgument = "FirstTXChannelIndex";
        private const string TxChannelCountArgument = "TXChannelCount";
        private const string RepeatArgument = "Repeat";

        public NetworkConverter()
        {
        }
        /// <summary>
        /// RX arguments are positional; the TX device, TX start, TX count and repeat flag are
        /// switches -d, -s, -c and -r. The TX start and count are only read once a TX device has
        /// been named, so without -d they have no effect.
        /// </summary>
        public override Cmd Cmd => new Cmd(CommandName,
            "Subscribes a range of RX channels to a TX channel or a range of TX channels", Execute,
            new MandatoryArgument(RxDeviceNameArgument,
                "Name of the device that hosts the RX channels to be subscribed/unsubscribed."),
            new OptionalArgument(FirstRxChannelIndexArgument,
                "Zero-based index of the first RX channel to be subscribed/unsubscribed. Omit to start at the first RX channel."),
            new OptionalArgument(RxChannelCountArgument,
                "Number of RX channels to be subscribed/unsubscribed. Omit to exhaust RX channels."),
            new SwitchValueArgument('d', TxDeviceNameArgument,
                "Name of the device that hosts the TX channels to be subscribed to. Omit to clear subscriptions of specified RX channels."),
            new SwitchValueArgument('s', FirstTxChannelIndexArgument,
                "Zero-based index of the first TX channel to be subscribed to. Omit to start at the first TX channel. Only valid in combination with {0}.",
                TxDeviceNameArgument),
            new SwitchValueArgument('c', TxChannelCountArgument,
                "Number of TX channels to be subscribed. Omit to exhaust TX channels. Only valid in combination with {0}.",
                TxDeviceNameArgument),
            new SwitchArgument('r', RepeatArgument,
                "Repeat the sequence of TX channels if a larger number of RX channels is specified."));
        private void Execute(UserArgumentValues arguments)
        {
            // The device name is mandatory, so a missing or unreadable value ends the command with
            // no request sent.
            if (!arguments.GetValueForArgument(RxDeviceNameArgument, out string deviceName))
                return;

            // Both devices go through GetOrOpenConnectionToDevice, so a device without an existing
            // connection is opened on demand; a null result stops the command with a message.
            var rxDevice = GetOrOpenConnectionToDevice(deviceName);
            if (rxDevice == null)
            {
                Console.WriteLine("Failed to get or open a connection to \"{0}\".", deviceName);

                return;
            }

            // A null range means SelectChannels has already printed why the start or count does
            // not fit, so this method returns without adding its own message.
            var rxSet = SelectChannels(arguments, rxDevice.DeviceRxChannels, FirstRxChannelIndexArgument,
                RxChannelCountArgument);
            if (rxSet == null)
                return;

            // The deviceName variable is reused for the TX side; an absent -d switch means
            // clearing every selected RX channel instead of subscribing.
            if (!arguments.GetValueForArgument(TxDeviceNameArgument, out deviceName))
            {
                Unsubscribe(rxSet);

                return;
            }

            var txDevice = GetOrOpenConnectionToDevice(deviceName);
            if (txDevice == null)
            {
                Console.WriteLine("Failed to get or open a connection to \"{0}\".", deviceName);

                return;
            }

            // With omitted -s and -c, every TX channel of the device is selected, for example all
            // 4 of a 4-channel transmitter.
            var txSet = SelectChannels(arguments, txDevice.DeviceTxChannels, FirstTxChannelIndexArgument,
                TxChannelCountArgument);
            if (txSet == null)
                return;

            // Subscribe pairs channels one-to-one; for 8 RX and 2 TX channels it needs -r, which
            // cycles the 2 TX channels across all 8 RX channels.
            Subscribe(rxSet, txSet, arguments.ArgumentIsPresent(RepeatArgument));
        }
    }
}
