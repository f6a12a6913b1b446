/*
 * Console command that applies subscriptions across a range of RX channels on one device,
 * optionally taking them from a range of TX channels on another. Execute resolves the RX device
 * and its channel range first. With no TX device name it hands the RX channels alone to
 * BuildProject; otherwise it resolves the TX device and range and passes both arrays, plus the
 * repeat switch, to SortStream. Each failed lookup returns early, so neither BuildProject nor
 * SortStream runs after one.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class RangeSubscribeCommand : LineQueueOutlineAttribute
    {
        /// <summary>
        /// These argument names are used both when declaring the Cmd and when reading values in
        /// Execute, so a value is only found if both places use the same constant.
        /// </summary>
        private const string commandName = "RANGESUBscribe";
        private const string rxDeviceNameArg = "RXDeviceName";
        private const string firstRxChannelIndexArg = "FirstRXChannelIndex";
        private const string rxChannelCountArg = "RXChannelCount";
        private const string txDeviceNameArg = "TXDeviceName";
        private const string firstTxChannelIndexArg = "FirstTXChannelIndex";
        private const string txChannelCountArg = "TXChannelCount";
        private const string repeatArg = "Repeat";


        /// <summary>
        /// The TX start and count switches are documented as valid only with the TX device switch,
        /// and Execute reads them only on the path where a TX device name was supplied.
        /// </summary>
        public override Cmd Cmd => new Cmd(commandName, "Subscribes a range of RX channels to a TX channel or a range of TX channels",
                                           Execute,
                                           new MandatoryArgument(rxDeviceNameArg, "Name of the device that hosts the RX channels to be subscribed/unsubscribed."),
                                           new OptionalArgument(firstRxChannelIndexArg, "Zero-based index of the first RX channel to be subscribed/unsubscribed. Omit to start at the first RX channel."),
                                           new OptionalArgument(rxChannelCountArg, "Number of RX channels to be subscribed/unsubscribed. Omit to exhaust RX channels."),
                                           new SwitchValueArgument('d', txDeviceNameArg, "Name of the device that hosts the TX channels to be subscribed to. Omit to clear subscriptions of specified RX channels."),
                                           new SwitchValueArgument('s', firstTxChannelIndexArg, "Zero-based index of the first TX channel to be subscribed to. Omit to start at the first TX channel. Only valid in combination with {0}.", txDeviceNameArg),
                                           new SwitchValueArgument('c', txChannelCountArg, "Number of TX channels to be subscribed. Omit to exhaust TX channels. Only valid in combination with {0}.", txDeviceNameArg),
                                           new SwitchArgument('r', repeatArg, "Repeat the sequence of TX channels if a larger number of RX channels is specified."));


        private void Execute(UserArgumentValues args)
        {
            if (!args.GetValueForArgument(rxDeviceNameArg, out string deviceName))
            {
                return;
            }

            RoutingDevice? rxDevice = GetOrOpenConnectionToDevice(deviceName);

            if (rxDevice == null)
            {
                Console.WriteLine("Failed to get or open a connection to \"{0}\".", deviceName);

                return;
            }

            // PublishPath receives the RX channel collection and the names of the start and count
            // arguments; a null result ends the command with no message printed by this method.
            RxChannel[]? rxChannels = PublishPath(args, rxDevice.DeviceRxChannels, firstRxChannelIndexArg, rxChannelCountArg);

            if (rxChannels == null)
            {
                return;
            }

            // The TXDeviceName help text says omitting it clears the selected RX subscriptions; in
            // that case the RX channels go to BuildProject alone.
            if (!args.GetValueForArgument(txDeviceNameArg, out string txDeviceName))
            {
                BuildProject(rxChannels);

                return;
            }

            RoutingDevice? txDevice = GetOrOpenConnectionToDevice(txDeviceName);

            if (txDevice == null)
            {
                Console.WriteLine("Failed to get or open a connection to \"{0}\".", txDeviceName);

                return;
            }

            TxChannel[]? txChannels = PublishPath(args, txDevice.DeviceTxChannels, firstTxChannelIndexArg, txChannelCountArg);

            if (txChannels == null)
            {
                return;
            }

            SortStream(rxChannels, txChannels, args.ArgumentIsPresent(repeatArg));
        }
    }
}
