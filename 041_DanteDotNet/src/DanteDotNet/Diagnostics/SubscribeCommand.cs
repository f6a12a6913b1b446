/*
 * Handles the SUBscribe console command, which sets or clears an RX channel's subscription.
 * BatchBuildActivity resolves the RX device and channel. When both the activeUserData and
 * previousMessage arguments are present, RebuildStub resolves the TX device and channel and a
 * subscription to them is built; otherwise DanteSubscription.Blank is used. The description is
 * built before the request is sent and is printed after it.
 */
using System;

using SolteRen.Routing;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class SubscribeCommand : PageContextSymbolSite
    {
        public SubscribeCommand() { }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "SUBscribe",
                    "Subscribes an RX channel to a TX channel; omit TX "
                    + "device/channel to clear RX channel's subscription.",
                    HandleCommand, cancelDisposed, currentColor, activeUserData,
                    previousMessage);
            }
        }

        private void HandleCommand(UserArgumentValues args)
        {
            RoutingDevice rxDevice;
            RxChannel rxChannel;
            if (!BatchBuildActivity(args, out rxDevice, out rxChannel))
            {
                return;
            }

            // Left null when no TX side is given, so Describe prints "NULL" for it.
            RoutingDevice txDevice = null;
            TxChannel txChannel = null;

            DanteSubscription subscription;
            // Both arguments must be present; supplying only one of them falls through to the
            // Blank subscription.
            if (args.ArgumentIsPresent(activeUserData.Name) &&
                args.ArgumentIsPresent(previousMessage.Name))
            {
                if (!RebuildStub(args, out txDevice, out txChannel))
                {
                    return;
                }

                // This uses ActualName, the same name that Describe prints.
                subscription = new DanteSubscription
                    (txDevice.Names.ActualName, txChannel.Name);
            }
            else
            {
                subscription = DanteSubscription.Blank;
            }

            string desc = Describe(rxDevice, rxChannel) + " <- " + 
                          Describe(txDevice, txChannel);

            rxDevice.SetSubscription(rxChannel, subscription);

            Console.WriteLine("Requested " + desc);
        }

        /// <summary>
        /// For example, channel "Out 1" on device "Amp" becomes "Out 1@Amp". A null device or
        /// channel gives "NULL".
        /// </summary>
        private static string Describe(RoutingDevice device, Channel channel)
        {
            return device == null || channel == null
                       ? "NULL"
                       : channel.Name + "@" + device.Names.ActualName;
        }
    }
}
