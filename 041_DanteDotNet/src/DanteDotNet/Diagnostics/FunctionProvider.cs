/*
 * Implements RANGESUBscribe, which subscribes a run of RX channels on one device to a run of TX
 * channels on another. When no TX device is given, it clears the subscriptions of the RX run
 * instead. SortStore picks both runs from an optional start index and count. PrintPane does the
 * pairing, with the Repeat switch passed through to it. Each failed lookup ends the command before
 * anything is subscribed or cleared.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class FunctionProvider : ProjectDesigner
    {
        public FunctionProvider()
        {
            
        }

        public override Cmd Cmd
        {
            get
            {
                // The RX options are positional arguments. The TX options and Repeat are switches
                // with the letters d, s, c and r, and the s and c help texts name TXDeviceName as
                // required.
                return new Cmd("RANGESUBscribe", "Subscribes a range of RX channels to a TX channel or a range of TX channels", EnableDeployment,
                               new MandatoryArgument("RXDeviceName", "Name of the device that hosts the RX channels to be subscribed/unsubscribed."),
                               new OptionalArgument("FirstRXChannelIndex", "Zero-based index of the first RX channel to be subscribed/unsubscribed. Omit to start at the first RX channel."),
                               new OptionalArgument("RXChannelCount", "Number of RX channels to be subscribed/unsubscribed. Omit to exhaust RX channels."),
                               new SwitchValueArgument('d', "TXDeviceName", "Name of the device that hosts the TX channels to be subscribed to. Omit to clear subscriptions of specified RX channels."),
                               new SwitchValueArgument('s', "FirstTXChannelIndex", "Zero-based index of the first TX channel to be subscribed to. Omit to start at the first TX channel. Only valid in combination with {0}.", "TXDeviceName"),
                               new SwitchValueArgument('c', "TXChannelCount", "Number of TX channels to be subscribed. Omit to exhaust TX channels. Only valid in combination with {0}.", "TXDeviceName"),
                               new SwitchArgument('r', "Repeat", "Repeat the sequence of TX channels if a larger number of RX channels is specified.")
                    );
            }
        }

        private void EnableDeployment(UserArgumentValues args)
        {
            string rxDeviceName;
            if (!args.GetValueForArgument("RXDeviceName", out rxDeviceName))
                return;

            var rxDevice = GetOrOpenConnectionToDevice(rxDeviceName);
            if (rxDevice == null)
            {
                Console.WriteLine("Failed to get or open a connection to \"{0}\".", rxDeviceName);
                return;
            }

            // Start and count are optional, so SortStore receives the argument names and reads
            // them itself. A null result ends the command.
            var rxChannels = SortStore(args, rxDevice.DeviceRxChannels, "FirstRXChannelIndex", "RXChannelCount");
            if (rxChannels == null)
                return;

            string txDeviceName;
            // Without a TX device name, the selected RX channels go to RegisterEmulator and
            // nothing more is read, so the s, c and r switches have no effect.
            if (!args.GetValueForArgument("TXDeviceName", out txDeviceName))
            {
                RegisterEmulator(rxChannels);
                return;
            }

            var txDevice = GetOrOpenConnectionToDevice(txDeviceName);
            if (txDevice == null)
            {
                Console.WriteLine("Failed to get or open a connection to \"{0}\".", txDeviceName);
                return;
            }

            var txChannels = SortStore(args, txDevice.DeviceTxChannels, "FirstTXChannelIndex", "TXChannelCount");
            if (txChannels == null)
                return;

            var repeat = args.ArgumentIsPresent("Repeat");

            PrintPane(rxChannels, txChannels, repeat);
        }
    }
}
