/*
 * Subscribes a run of RX channels on one device to TX channels on another device, or hands the RX
 * channels on without a TX side, from one command line. Execute first resolves the RX device and
 * its channel selection. Only if the TX device switch is given does it resolve the TX device and
 * its selection, and then it passes both arrays and the repeat flag to ListXmlFile. Without that
 * switch, the RX channels go to TestRegistry instead. Any failure to read an argument, reach a
 * device or build a selection stops the command before either of those calls.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class AssemblyFactoryDriveConverter : PartitionEventArgsDriveConverter
    {
        #region Constant Fields

        /// <summary>
        /// Each string is both the name registered in Cmd and the key Execute reads its value by.
        /// Because both uses refer to the same constant, the two cannot drift apart.
        /// </summary>
        private const string commandName = "RANGESUBscribe";
        private const string rxDeviceNameArgument = "RXDeviceName";
        private const string firstRxChannelIndexArgument = "FirstRXChannelIndex";
        private const string rxChannelCountArgument = "RXChannelCount";
        private const string txDeviceNameArgument = "TXDeviceName";
        private const string firstTxChannelIndexArgument = "FirstTXChannelIndex";
        private const string txChannelCountArgument = "TXChannelCount";
        private const string repeatArgument = "Repeat";

        #endregion

        #region Constructors

        public AssemblyFactoryDriveConverter()
        {
        }

        #endregion

        #region Instance Properties

        /// <summary>
        /// Only the RX device name is mandatory. The TX settings are the value-taking switches -d,
        /// -s and -c, and -r is a bare switch whose presence alone is read.
        /// </summary>
        public override Cmd Cmd =>
            new Cmd(commandName,
                    "Subscribes a range of RX channels " +
                    "to a TX channel or a range of TX channels",
                    Execute,
                    new MandatoryArgument(
                                          rxDeviceNameArgument,
                                          @"Name of the device that hosts the RX channels " +
                                          @"to be subscribed/unsubscribed."),
                    new OptionalArgument(
                                         firstRxChannelIndexArgument,
                                         "Zero-based index of the first RX channel to be " +
                                         "subscribed/unsubscribed. Omit to start at the first " +
                                         "RX channel."),
                    new OptionalArgument(
                                         rxChannelCountArgument,
                                         "Number of RX channels to be subscribed/unsubscribed. " +
                                         "Omit to exhaust RX channels."),
                    new SwitchValueArgument(
                                            'd',
                                            txDeviceNameArgument,
                                            @"Name of the device that hosts the TX channels " +
                                            @"to be subscribed to. Omit to clear subscriptions of " +
                                            @"specified RX channels."),
                    new SwitchValueArgument(
                                            's',
                                            firstTxChannelIndexArgument,
                                            "Zero-based index of the first TX channel to be subscribed to. " +
                                            $"Omit to start at the first TX channel. Only valid in combination with {txDeviceNameArgument}."),
                    new SwitchValueArgument(
                                            'c',
                                            txChannelCountArgument,
                                            "Number of TX channels to be subscribed. " +
                                            $"Omit to exhaust TX channels. Only valid in combination with {txDeviceNameArgument}."),
                    new SwitchArgument(
                                       'r',
                                       repeatArgument,
                                       @"Repeat the sequence of TX channels if a larger " +
                                       @"number of RX channels is specified."));

        #endregion

        #region Instance Methods

        /// <summary>
        /// Executes the multiple subscription transmission to the specified node(s).
        /// </summary>
        /// <param name="args"> The user values. </param>
        void Execute(UserArgumentValues args)
        {
            string rxDeviceName;

            if (!args.GetValueForArgument(rxDeviceNameArgument, out rxDeviceName))
            {
                return;
            }

            // The device is looked up or connected to by name. A null result is reported, with the
            // name in quotes, before returning.
            RoutingDevice rxDevice = GetOrOpenConnectionToDevice(rxDeviceName);

            if (rxDevice == null)
            {
                Console.WriteLine(
                    "Failed to get or open a connection to \"{0}\".",
                    rxDeviceName);
                return;
            }

            // ViewBuilder receives the device's RX channel collection together with the names of
            // the first-index and count arguments. A null result ends the command here with
            // nothing further printed.
            RxChannel[] rxChannels = ViewBuilder(
                                                args,
                                                rxDevice.DeviceRxChannels,
                                                firstRxChannelIndexArgument,
                                                rxChannelCountArgument);

            if (rxChannels == null)
            {
                return;
            }

            string txDeviceName;

            // With no TX device name, the -s and -c switches are never read, so supplying them
            // without -d has no effect.
            if (!args.GetValueForArgument(txDeviceNameArgument, out txDeviceName))
            {
                TestRegistry(rxChannels);
                return;
            }

            RoutingDevice txDevice = GetOrOpenConnectionToDevice(txDeviceName);

            if (txDevice == null)
            {
                Console.WriteLine(
                                  "Failed to get or open a connection to \"{0}\".",
                                  txDeviceName);
                return;
            }

            // The TX selection is built the same way as the RX one, from the TX device's channel
            // collection and the -s and -c argument names.
            TxChannel[] txChannels = ViewBuilder(
                                                args,
                                                txDevice.DeviceTxChannels,
                                                firstTxChannelIndexArgument,
                                                txChannelCountArgument);

            if (txChannels == null)
            {
                return;
            }

            // ArgumentIsPresent reports whether -r was given. Nothing here compares the lengths of
            // the two arrays.
            ListXmlFile(rxChannels,
                             txChannels,
                             args.ArgumentIsPresent(repeatArgument));
        }

        #endregion
    }
}
