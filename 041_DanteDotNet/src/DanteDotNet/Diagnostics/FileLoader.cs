/*
 * Implements the RANGESUBscribe command. It subscribes a contiguous range of RX channels on one
 * device to a range of TX channels on another, or clears the RX range when no TX device is named.
 * RangeSubscribe resolves the RX device and slices its channels with EnableOutline. It then either
 * calls BatchBuildDisk, or resolves and slices the TX side and passes both arrays to
 * NavigateOptions along with the repeat switch. Each failing step prints a message, or relies on
 * the helper's message, and stops.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class FileLoader : AssemblyLayout
    {
        private const string commandName = "RANGESUBscribe";

        // Arguments
        private const string rxDeviceNameArgument = "RXDeviceName";
        /// <summary>
        /// These constants are both the argument labels shown to the user and the keys
        /// RangeSubscribe reads, so each must match its entry in Cmd.
        /// </summary>
        private const string firstRxChannelIndexArgument = "FirstRXChannelIndex";
        private const string rxChannelCountArgument = "RXChannelCount";
        private const string txDeviceNameArgument = "TXDeviceName";
        private const string firstTxChannelIndexArgument = "FirstTXChannelIndex";
        private const string txChannelCountArgument = "TXChannelCount";
        private const string repeatArgument = "Repeat";

        #region Construction
		
        public FileLoader()
        {
        }

        #endregion

        #region Command Implementation

        public override Cmd Cmd
        {
            get
            {
                // The TX options are switch arguments with the letters d, s and c, and r is a flag
                // that matters only by being present. The TX first-index and count switches are
                // read only after a TX device name has been given.
                return new Cmd(commandName, "Subscribes a range of RX channels to a TX channel or a range of TX channels",
                    RangeSubscribe,
                    new MandatoryArgument(rxDeviceNameArgument, "Name of the device that hosts the RX channels to be subscribed/unsubscribed."),
                    new OptionalArgument(firstRxChannelIndexArgument, "Zero-based index of the first RX channel to be subscribed/unsubscribed. Omit to start at the first RX channel."),
                    new OptionalArgument(rxChannelCountArgument, "Number of RX channels to be subscribed/unsubscribed. Omit to exhaust RX channels."),
                    new SwitchValueArgument('d', txDeviceNameArgument, "Name of the device that hosts the TX channels to be subscribed to. Omit to clear subscriptions of specified RX channels."),
                    new SwitchValueArgument('s', firstTxChannelIndexArgument, "Zero-based index of the first TX channel to be subscribed to. Omit to start at the first TX channel. Only valid in combination with {0}.", txDeviceNameArgument),
                    new SwitchValueArgument('c', txChannelCountArgument, "Number of TX channels to be subscribed. Omit to exhaust TX channels. Only valid in combination with {0}.", txDeviceNameArgument),
                    new SwitchArgument('r', repeatArgument, "Repeat the sequence of TX channels if a larger number of RX channels is specified.")
                );
            }
        }

        private void RangeSubscribe(UserArgumentValues args)
        {
            string rxDeviceName;
            if (!args.GetValueForArgument(rxDeviceNameArgument, out rxDeviceName))
            {
                // This should not be possible
                return;
            }

            RoutingDevice rxDevice = GetOrOpenConnectionToDevice(rxDeviceName);
            if (rxDevice == null)
            {
                Console.WriteLine("Failed to get or open a connection to \"{0}\".", rxDeviceName);
                return;
            }

            // A null result means the requested range did not fit, and EnableOutline has already
            // printed why.
            var rxChannels = EnableOutline(args, rxDevice.DeviceRxChannels, firstRxChannelIndexArgument, rxChannelCountArgument);
            if (rxChannels == null)
            {
                return;
            }

            string txDeviceName;
            // Without a TX device name, the TX index and count switches are ignored.
            if (!args.GetValueForArgument(txDeviceNameArgument, out txDeviceName))
            {
                // Then just unsubscribe the chosen RX channels
                BatchBuildDisk(rxChannels);
                return;
            }

            RoutingDevice txDevice = GetOrOpenConnectionToDevice(txDeviceName);
            if (txDevice == null)
            {
                Console.WriteLine("Failed to get or open a connection to \"{0}\".", txDeviceName);
                return;
            }

            TxChannel[] txChannels = EnableOutline(args, txDevice.DeviceTxChannels, firstTxChannelIndexArgument, txChannelCountArgument);
            if (txChannels == null)
            {
                return;
            }

            // If the lengths differ and the repeat switch is absent, NavigateOptions reports the
            // mismatch and subscribes nothing.
            NavigateOptions(rxChannels, txChannels, args.ArgumentIsPresent(repeatArgument));
        }

        #endregion
    }
}
