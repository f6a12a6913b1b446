/*
 * Defines the RANGESUBscribe command. It picks a range of RX channels on one device, then either
 * clears their subscriptions or subscribes them to a range of TX channels on another device.
 * ConnectPage first resolves the RX device and RX range using FreeNode. If no TX device is given,
 * it clears the range through AttachDockingPane. Otherwise it resolves the TX device and TX range,
 * and RebuildOutline pairs the two ranges. RebuildOutline pairs them one-to-one, or repeats the TX
 * range when the Repeat switch is present. The option-name constants serve both as argument names
 * and as the keys used to read values back.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Subscribe a sequence of RX channels to a single TX channel or a sequence of TX channels
    /// </summary>
    internal sealed class VectorStream : TreeNodeScope
    {
        #region Constructors

        public VectorStream()
        {
        }

        #endregion Constructors

        #region Ctor and Constants

        /// <summary>
        ///     Command name
        /// </summary>
        private const string reasonSet = "RANGESUBscribe";

        /// <summary>
        ///     Hostname option name
        /// </summary>
        private const string namesEnabled = "RXDeviceName";

        /// <summary>
        ///     First channel index option name
        /// </summary>
        private const string managerEnabled = "FirstRXChannelIndex";

        /// <summary>
        ///     Number of channels option name
        /// </summary>
        private const string namesCache = "RXChannelCount";

        /// <summary>
        ///     Hostname option name
        /// </summary>
        private const string uriCollection = "TXDeviceName";

        /// <summary>
        ///     First channel index option name
        /// </summary>
        private const string reasonHeader = "FirstTXChannelIndex";

        /// <summary>
        ///     Number of channels option name
        /// </summary>
        private const string url = "TXChannelCount";

        /// <summary>
        ///     "Repeat" option name
        /// </summary>
        private const string queryCount = "Repeat";

        #endregion Ctor and Constants

        public override Cmd Cmd
        {
            get
            {
                // Renaming a constant changes the command's syntax and the lookups in ConnectPage
                // together. When TXDeviceName is omitted, ConnectPage returns before the -s and -c
                // values are read. Those values are therefore ignored rather than rejected.
                return new Cmd(reasonSet, "Subscribes a range of RX channels to a TX channel or a range of TX channels", ConnectPage,
                    new MandatoryArgument(namesEnabled, "Name of the device that hosts the RX channels to be subscribed/unsubscribed."),
                    new OptionalArgument(managerEnabled, "Zero-based index of the first RX channel to be subscribed/unsubscribed. Omit to start at the first RX channel."),
                    new OptionalArgument(namesCache, "Number of RX channels to be subscribed/unsubscribed. Omit to exhaust RX channels."),
                    new SwitchValueArgument('d', uriCollection, "Name of the device that hosts the TX channels to be subscribed to. Omit to clear subscriptions of specified RX channels."),
                    new SwitchValueArgument('s', reasonHeader, "Zero-based index of the first TX channel to be subscribed to. Omit to start at the first TX channel. Only valid in combination with {0}.", uriCollection),
                    new SwitchValueArgument('c', url, "Number of TX channels to be subscribed. Omit to exhaust TX channels. Only valid in combination with {0}.", uriCollection),
                    new SwitchArgument('r', queryCount, "Repeat the sequence of TX channels if a larger number of RX channels is specified."));
            }
        }

        #region Command Processing

        private void ConnectPage(UserArgumentValues outputCollection)
        {
            // The RX device name is mandatory. If no value can be read, the command ends silently.
            if (!outputCollection.GetValueForArgument(namesEnabled, out var outputDisposed))
                return;

            // This helper returns null when the device can't be reached. The message below is the
            // only report of that failure.
            var reasonCache = GetOrOpenConnectionToDevice(outputDisposed);
            if (reasonCache == null)
            {
                Console.WriteLine("Failed to get or open a connection to \"{0}\".", outputDisposed);
                return;
            }

            // The first index defaults to 0, and an omitted count takes every remaining channel.
            // For example, with 8 RX channels, a first index of 2 and a count of 4, channels 2 to
            // 5 are selected. A count of 10 prints an insufficient-channels message and returns
            // null.
            var instance = FreeNode(outputCollection, reasonCache.DeviceRxChannels, managerEnabled, namesCache);
            if (instance == null)
                return;

            // Without a TX device name, every selected RX channel is unsubscribed. The
            // unsubscriptions are sent as one batch per host device.
            if (!outputCollection.GetValueForArgument(uriCollection, out var reasonLine))
            {
                AttachDockingPane(instance);
                return;
            }

            var idDatabase = GetOrOpenConnectionToDevice(reasonLine);
            if (idDatabase == null)
            {
                Console.WriteLine("Failed to get or open a connection to \"{0}\".", reasonLine);
                return;
            }

            // The TX range follows the same defaults and length checks as the RX range.
            var hyperlink = FreeNode(outputCollection, idDatabase.DeviceTxChannels, reasonHeader, url);
            if (hyperlink == null)
                return;

            // Equal lengths are paired directly. For example, with 8 RX channels, 3 TX channels
            // and Repeat, the TX range is repeated 8/3+1 = 3 times, giving 9 channels. Zip stops
            // after the 8th pair. Without Repeat, unequal lengths print FAILED and nothing is
            // sent.
            RebuildOutline(instance, hyperlink, outputCollection.ArgumentIsPresent(queryCount));
        }

        #endregion Command Processing
    }
}
