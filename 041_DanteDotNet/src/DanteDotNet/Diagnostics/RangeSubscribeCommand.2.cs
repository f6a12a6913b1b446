using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Pairs RX channels with TX channels in order over the selected ranges, or clears
    /// subscriptions when no TX device is given.
    /// </summary>
    [Export(typeof(Command))]
    // Subscribes a range of RX channels to a TX channel or a range of TX channels
    internal sealed class RangeSubscribeCommand : GroupDesigner
    {
        private const string commandName = "RANGESUBscribe";

        private const string rxDeviceArgName = "RXDeviceName";

        private const string firstRxIndexArgName = "FirstRXChannelIndex";

        private const string rxCountArgName = "RXChannelCount";

        private const string txDeviceArgName = "TXDeviceName";

        private const string firstTxIndexArgName = "FirstTXChannelIndex";

        private const string txCountArgName = "TXChannelCount";

        private const string repeatArgName = "Repeat";

        public RangeSubscribeCommand()
        {
        }

        // Returns a command whose registration identifies us as a command handler for the command line
        public override Cmd Cmd
        {
            // Returns a command which allows the user to tell us to subscribe a range
            // of RX channels
            get
            {
                return new Cmd(commandName,
                    "Subscribes a range of RX channels to a TX channel or a range of TX channels",
                    SubscribeRange,
                    new Argument[]
                    {
                        

                        // RX device
                        new MandatoryArgument(rxDeviceArgName, "Name of the device that hosts the RX channels to be subscribed/unsubscribed."),

                        // Starting RX index (optional)
                        new OptionalArgument(firstRxIndexArgName, "Zero-based index of the first RX channel to be subscribed/unsubscribed. Omit to start at the first RX channel."),

                        // RX channel count (optional)
                        new OptionalArgument(rxCountArgName, "Number of RX channels to be subscribed/unsubscribed. Omit to exhaust RX channels."),

                        // TX device (optional)
                        new SwitchValueArgument('d', txDeviceArgName, "Name of the device that hosts the TX channels to be subscribed to. Omit to clear subscriptions of specified RX channels."),

                        // Starting TX index (optional)
                        new SwitchValueArgument('s', firstTxIndexArgName, "Zero-based index of the first TX channel to be subscribed to. Omit to start at the first TX channel. Only valid in combination with {0}.", txDeviceArgName),

                        // TX channel count (optional)
                        new SwitchValueArgument('c', txCountArgName, "Number of TX channels to be subscribed. Omit to exhaust TX channels. Only valid in combination with {0}.", txDeviceArgName),

                        // Repeat modifier (optional)
                        new SwitchArgument('r', repeatArgName, "Repeat the sequence of TX channels if a larger number of RX channels is specified.")
                    }
                    );
            }
        }

        // Called when our command string matches and the user is ready to
        // provide 0 or more argument values
        private void SubscribeRange(UserArgumentValues args)
        {
            // Get RX channel range
            string rxDeviceName;
            if (!args.GetValueForArgument(rxDeviceArgName, out rxDeviceName))
                return;

            RoutingDevice rxDevice = GetOrOpenConnectionToDevice(rxDeviceName);
            if (rxDevice == null)
            {
                Console.WriteLine("Failed to get or open a connection to \"{0}\".",
                    rxDeviceName);
                return;
            }

            // Resolves the RX range from the optional start and count; null means the range was
            // invalid and the command stops.
            RxChannel[] rxChannels = JoinIcon<RxChannel>
                (args, rxDevice.DeviceRxChannels, firstRxIndexArgName, rxCountArgName);
            if (rxChannels == null)
                return;

            // Get TX channel range, exiting if there wasn't a TX device argument - signifying
            // we should clear subscriptions
            string txDeviceName;
            // Omitting the TX device switch clears subscriptions on every selected RX channel; the
            // TX start and count switches are then ignored.
            if (!args.GetValueForArgument(txDeviceArgName, out txDeviceName))
            {
                DisableSymbol(rxChannels);
                return;
            }

            RoutingDevice txDevice = GetOrOpenConnectionToDevice(txDeviceName);
            if (txDevice == null)
            {
                Console.WriteLine("Failed to get or open a connection to \"{0}\".",
                    txDeviceName);
                return;
            }

            TxChannel[] txChannels = JoinIcon<TxChannel>
                (args, txDevice.DeviceTxChannels, firstTxIndexArgName, txCountArgName);
            if (txChannels == null)
                return;

            // Subscribe RX channels to TX channels
            ConnectMenu(rxChannels, txChannels, args.ArgumentIsPresent(repeatArgName));
        }
    }
}
