/*
 * Subscribes one RX channel of a device to a named TX channel, or clears that RX channel's
 * subscription, from the command line. Execute resolves the RX side through SaveStub. It resolves
 * the TX side through FindToolbox only when both TX arguments are given. If either lookup fails,
 * the command ends before any subscription is set. The chosen subscription is handed to the RX
 * device, and a one-line summary is printed afterwards.
 */
using System;
using SolteRen;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using RxChannel = PRIRORA.DanteDotNet.Routing.RxChannel;
using TxChannel = PRIRORA.DanteDotNet.Routing.TxChannel;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A command that subscribes an RX channel to a TX channel, or clears the RX channel's subscription.
    /// </summary>
    internal sealed class ActivityDictionaryDriveConverter : PartitionEventArgsDriveConverter
    {
        #region Constructors

        public ActivityDictionaryDriveConverter()
        {
        }

        #endregion

        #region Instance Properties

        public override Cmd Cmd =>
            new Cmd(
                    "SUBscribe",
                    "Subscribes an RX channel to a TX channel; omit TX device/channel to clear RX channel's subscription.",
                    Execute,
                    addressPosition,
                    outputCollection,
                    syncObject,
                    containerCache);

        #endregion

        #region Instance Methods

        /// <summary>
        /// Executes the subscription transmission to the specified node.
        /// </summary>
        /// <param name="args"> The user argument values. </param>
        void Execute(UserArgumentValues args)
        {
            RoutingDevice rxDevice;
            RxChannel rxChannel;

            if (!SaveStub(
                          args,
                          out rxDevice,
                          out rxChannel))
            {
                return;
            }

            RoutingDevice txDevice = null;
            TxChannel txChannel = null;

            DanteSubscription subscription;

            // Both the syncObject and containerCache arguments must be present to subscribe. If
            // either is missing, the subscription is cleared instead and FindToolbox is never
            // called.
            if (args.ArgumentIsPresent(syncObject.Name) &&
                args.ArgumentIsPresent(containerCache.Name))
            {
                if (!FindToolbox(
                                 args,
                                 out txDevice,
                                 out txChannel))
                {
                    return;
                }

                // The subscription is built from the TX device's actual name and the TX channel's
                // name, not from the objects themselves.
                subscription = new DanteSubscription(
                                                     txDevice.Names.ActualName,
                                                     txChannel.Name);
            }
            else
            {
                subscription = DanteSubscription.Blank;
            }

            string requestMessage =
                FormatChannel(
                                rxDevice,
                                rxChannel);

            requestMessage += @" <- ";
            // When clearing, txDevice and txChannel are still null here, so the summary ends in
            // NULL. For example, the message reads ch1@amp <- NULL.
            requestMessage +=
                FormatChannel(
                                txDevice,
                                txChannel);

            // The request is made before anything is printed, and the output only says that it was
            // requested.
            rxDevice.SetSubscription(
                                     rxChannel,
                                     subscription);

            Console.WriteLine("Requested " + requestMessage);
        }

        static string FormatChannel(RoutingDevice device,
                                 Channel channel)
        {
            return device == null || channel == null
                       ? "NULL"
                       : $"{channel.Name}@{device.Names.ActualName}";
        }

        #endregion
    }
}
