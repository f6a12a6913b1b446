/*
 * Implements the RANGESUBscribe diagnostic command, which subscribes a window of RX channels on
 * one device to a window of TX channels on another device, or passes on the RX window alone when
 * no TX device is named. Execute resolves the RX device and narrows its RX channels with the
 * inherited ReduceWindow helper, then does the same for the TX side. It finally passes both
 * windows and the repeat flag to GenerateActivity. Each failing step ends the command early, so no
 * later device is contacted after an earlier step fails.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.Routing.Command))]
    internal sealed class FileTypeActivityQueue : ViewQueueActivityQueue
    {
        /// <summary>
        /// These argument name constants are used both to declare the arguments in Cmd and to read
        /// them in Execute, so the two stay in step when a name changes.
        /// </summary>
        private const string CommandName = "RANGESUBscribe";
        private const string RxDeviceNameArgument = "RXDeviceName";
        private const string FirstRxChannelIndexArgument = "FirstRXChannelIndex";
        private const string RxChannelCountArgument = "RXChannelCount";
        private const string TxDeviceNameArgument = "TXDeviceName";
        private const string FirstTxChannelIndexArgument = "FirstTXChannelIndex";
        private const string TxChannelCountArgument = "TXChannelCount";
        private const string RepeatArgument = "Repeat";

        #region IDiagnosticCommand Members
        public override Cmd Cmd => new Cmd(CommandName,
            "Subscribes a range of RX channels to a TX channel or a range of TX channels",
            Execute,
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
        #endregion

        private void Execute(UserArgumentValues args)
        {
            // The RX device name is mandatory; if it cannot be read, the command stops without
            // printing anything here.
            if (!args.GetValueForArgument(RxDeviceNameArgument, out var rxDeviceName))
                return;

            // The RX device is resolved first, and if that fails the TX device is never looked up.
            var rxDevice = GetOrOpenConnectionToDevice(rxDeviceName);
            if (rxDevice is null)
            {
                Console.WriteLine("Failed to get or open a connection to \"{0}\".", rxDeviceName);
                return;
            }

            // The first-index and count arguments pick a sub-range of the device's RX channels; a
            // null result ends the command before any TX work is done.
            var rxChannels = ReduceWindow(args, rxDevice.DeviceRxChannels,
                FirstRxChannelIndexArgument, RxChannelCountArgument);
            if (rxChannels is null)
                return;

            // With no TX device name, the TX index and count switches are never read and only the
            // RX window is passed on, which is the help text's clear-subscriptions case.
            if (!args.GetValueForArgument(TxDeviceNameArgument, out var txDeviceName))
            {
                OrderAssembly(rxChannels);
                return;
            }

            var txDevice = GetOrOpenConnectionToDevice(txDeviceName);
            if (txDevice is null)
            {
                Console.WriteLine("Failed to get or open a connection to \"{0}\".", txDeviceName);
                return;
            }

            // The TX window is reduced with its own index and count arguments, independently of
            // the size of the RX window.
            var txChannels = ReduceWindow(args, txDevice.DeviceTxChannels,
                FirstTxChannelIndexArgument, TxChannelCountArgument);
            if (txChannels is null)
                return;

            // The repeat switch is passed on only as a presence flag and takes no value.
            GenerateActivity(rxChannels, txChannels, args.ArgumentIsPresent(RepeatArgument));
        }
    }
}
