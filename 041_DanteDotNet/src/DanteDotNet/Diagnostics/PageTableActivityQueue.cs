/*
 * Implements the SUBscribe diagnostic command, which sets or clears the subscription of a single
 * RX channel. Execute resolves the RX device and channel through RegisterOutline. Only when both
 * the query and childNames arguments are given does it resolve the TX device and channel through
 * TestMemory and build a subscription from their names; otherwise it uses a blank subscription. It
 * then requests the change on the RX device and prints a summary.
 */
using System.ComponentModel.Composition;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.Routing.Command))]
    internal sealed class PageTableActivityQueue : ViewQueueActivityQueue
    {
        #region IDiagnosticCommand Members
        public override Cmd Cmd => new Cmd("SUBscribe",
            "Subscribes an RX channel to a TX channel; omit TX device/channel to clear RX channel's subscription.",
            Execute, lockCount, categoryList, query, childNames);
        #endregion

        private void Execute(UserArgumentValues args)
        {
            if (!RegisterOutline(args, out var rxDevice, out var rxChannel))
                return;

            RoutingDevice txDevice = null;
            TxChannel txChannel = null;

            DanteSubscription newSubscription;
            // Both arguments must be present; giving only one of them falls through to a blank
            // subscription.
            if (args.ArgumentIsPresent(query.Name) &&
                args.ArgumentIsPresent(childNames.Name))
            {
                if (!TestMemory(args, out txDevice, out txChannel))
                    return;

                // The subscription records the TX device's actual name, not its display name.
                newSubscription = new DanteSubscription(txDevice.Names.ActualName, txChannel.Name);
            }
            else
            {
                newSubscription = DanteSubscription.Blank;
            }

            // The summary is built before the request is made; in the blank case the TX side stays
            // null and prints as NULL, for example "ch1@DevA <- NULL".
            var subscriptionString = DescribeChannel(rxDevice, rxChannel) + " <- " +
                                     DescribeChannel(txDevice, txChannel);
            rxDevice.SetSubscription(rxChannel, newSubscription);
            // The message says "Requested" because the outcome of SetSubscription is not checked
            // here.
            System.Console.WriteLine("Requested " + subscriptionString);
        }

        private static string DescribeChannel(RoutingDevice device, Channel channel)
        {
            return device is null || channel is null
                ? "NULL"
                : channel.Name + "@" + device.Names.ActualName;
        }
    }
}
