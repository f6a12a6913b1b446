using System;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Subscribe one RX device channel to one TX device channel
    /// </summary>
    internal sealed class PartitionType : TreeNodeScope
    {
        #region Constructors

        public PartitionType()
        {
        }

        #endregion Constructors

        #region Ctor and Constants

        /// <summary>
        ///     Name of the RX device
        /// </summary>
        private static readonly Argument versionHeader = new MandatoryArgument("RXDevice", "Name of the receiving (subscribing) device.");

        /// <summary>
        ///     Index of the RX channel
        /// </summary>
        private static readonly Argument containerID = new MandatoryArgument("RXChannel", "Index of the channel to which the subscription is made.");

        /// <summary>
        ///     Name of the TX device
        /// </summary>
        private static readonly Argument filterDisposed = new OptionalArgument("TXDevice", "Name of the transmitting device (omit to clear subscription).");

        /// <summary>
        ///     Index of the TX channel
        /// </summary>
        private static readonly Argument namesInstance = new OptionalArgument("TXChannel", "Index of the transmitted channel (omit to clear subscription).");

        #endregion Ctor and Constants

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("SUBscribe", "Subscribes an RX channel to a TX channel; omit TX device/channel to clear RX channel's subscription.",
                    ConnectPage, versionHeader, containerID, filterDisposed, namesInstance);
            }
        }

        #region Command Processing

        /// <summary>
        ///     Perform the subscription via the command line
        /// </summary>
        /// <param name="outputCollection"></param>
        private void ConnectPage(UserArgumentValues outputCollection)
        {
            // The RX side is resolved first, so a bad RX device or channel stops the command
            // before the TX arguments are read.
            if (!ExtractDialog(outputCollection, out var owningUri, out var opening))
                return;

            Subscription recordName;

            // If the TX device or channel is omitted, the shared empty subscription is used, which clears the
            // RX channel's subscription; a TX device or channel that is given but cannot be recovered stops the command.
            if (FormatXmlFile(outputCollection, out var uriCollection, out var optional))
                recordName = new Subscription(uriCollection.Names.ActualName, optional.Name);
            else if (outputCollection.GetValueForArgument(filterDisposed.Name, out var txDeviceGiven) && (uriCollection == null || outputCollection.ArgumentIsPresent(namesInstance.Name)))
                return;
            else
                recordName = currentNames;

            // Build a textual line for referencing and presenting to user
            string outputCollection1 = SearchClient(uriCollection, optional) + " -> " + SearchClient(owningUri, opening);

            // The callback reports the final outcome later; the line printed below only reports
            // whether the request was accepted.
            var reasonValue =
                new SubscriptionRequest(recordName)
                {
                    Callback = outputCollection0 =>
                    {
                        if (outputCollection0.WasSuccessful)
                            Console.WriteLine("Configured " + outputCollection1);
                        else
                            Console.WriteLine("Failed to configure " + outputCollection1 + ": " + outputCollection0.ErrorString);
                    }
                };

            // The request goes to the RX channel, since the subscription belongs to the receiver.
            Console.WriteLine(opening.RequestSetSubscription(reasonValue) ? "Requested " + outputCollection1 : "Failed to request " + outputCollection1);
        }

        /// <summary>
        ///     Recover the command's subscription specification
        /// </summary>
        /// <param name="outputCollection">Command input</param>
        /// <param name="childWrapper">Recovered TX device</param>
        /// <param name="previousLine">Recovered TX channel object</param>
        /// <returns>True of no error; else false</returns>
        private bool FormatXmlFile(UserArgumentValues outputCollection, out RoutingDevice childWrapper, out TxChannel previousLine)
        {
            // The return value is ignored, so an omitted TX device is passed on to
            // GetOrOpenConnectionToDevice as it stands, and a null device there means clearing.
            outputCollection.GetValueForArgument(filterDisposed.Name, out var outputDisposed);

            childWrapper = GetOrOpenConnectionToDevice(outputDisposed);
            if (childWrapper == null)
            {
                previousLine = null;
                return false;
            }

            // An omitted index means clearing, and a negative value wraps when cast to uint, so
            // the lookup returns whatever channel the wrapped index selects.
            if (!outputCollection.GetInt32ValueForArgument(namesInstance.Name, out var num))
            {
                previousLine = null;
                return false;
            }
            previousLine = childWrapper.DeviceTxChannels.GetChannelByIndex((uint)num);

            if (previousLine != null)
                return true;

            Console.WriteLine("Failed to recover TX channel of index {0} from {1}", num, childWrapper);
            return false;
        }

        /// <summary>
        ///     Recover the command's subscription specification
        /// </summary>
        /// <param name="outputCollection">Command input</param>
        /// <param name="childWrapper">Recovered RX device</param>
        /// <param name="previousLine">Recovered RX channel object</param>
        /// <returns>True of no error; else false</returns>
        private bool ExtractDialog(UserArgumentValues outputCollection, out RoutingDevice childWrapper, out RxChannel previousLine)
        {
            outputCollection.GetValueForArgument(versionHeader.Name, out var outputDisposed);

            childWrapper = GetOrOpenConnectionToDevice(outputDisposed);
            if (childWrapper == null)
            {
                previousLine = null;
                return false;
            }

            // A negative index becomes a very large unsigned value after the cast, for example -1
            // becomes 4294967295.
            outputCollection.GetInt32ValueForArgument(containerID.Name, out var num);
            previousLine = childWrapper.DeviceRxChannels.GetChannelByIndex((uint)num);

            if (previousLine != null)
                return true;

            Console.WriteLine("Failed to recover RX channel of index {0} from {1}", num, childWrapper);
            return false;
        }

        /// <summary>
        ///     Provides a string identifying the supplied device and channel
        /// </summary>
        /// <param name="outputCollection">The device</param>
        /// <param name="childWrapper">The channel</param>
        /// <returns>A string identifying the channel and its host device</returns>
        private static string SearchClient(RoutingDevice outputCollection, Channel childWrapper)
        {
            // The separator is the verbatim text \@, giving names such as "dev\@ch".
            return outputCollection == null || childWrapper == null ? "NULL" : outputCollection.Names.ActualName + @"\@" + childWrapper.Name;
        }

        #endregion Command Processing
    }
}
