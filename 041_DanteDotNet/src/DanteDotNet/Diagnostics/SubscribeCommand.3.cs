/*
 * Console command that sets or clears one RX channel's subscription. Execute resolves the RX
 * device and channel with SaveMenu. It builds a DanteSubscription from the TX device's ActualName
 * and channel name only when both TX arguments are present, and otherwise uses
 * DanteSubscription.Blank. It then applies the subscription and prints a description.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class SubscribeCommand : LineQueueOutlineAttribute
    {
        public override Cmd Cmd => new Cmd("SUBscribe", "Subscribes an RX channel to a TX channel; omit TX device/channel to clear RX channel's subscription.", Execute, previousUri, generatorSet, syncObjectHandle, userDataAvailable);


        private void Execute(UserArgumentValues args)
        {
            if (!SaveMenu(args, out RoutingDevice? rxDevice, out RxChannel? rxChannel))
            {
                return;
            }

            RoutingDevice? txDevice = null;
            TxChannel? txChannel = null;

            DanteSubscription subscription;

            // If only one of the two TX arguments is given, the code falls through to the blank
            // subscription, the same result as omitting both, rather than reporting an error.
            if (args.ArgumentIsPresent(syncObjectHandle.Name) && args.ArgumentIsPresent(userDataAvailable.Name))
            {
                if (!SplitContext(args, out txDevice, out txChannel))
                {
                    return;
                }

                subscription = new DanteSubscription(txDevice.Names.ActualName, txChannel.Name);
            }
            else
            {
                subscription = DanteSubscription.Blank;
            }

            // With a blank subscription the TX side is still null here, so the description reads,
            // for example, "Ch1@Amp <- NULL".
            string description = Describe(rxDevice, rxChannel) + " <- " + Describe(txDevice, txChannel);

            rxDevice.SetSubscription(rxChannel, subscription);
            Console.WriteLine("Requested " + description);
        }


        private static string Describe(RoutingDevice? device, Channel? channel)
        {
            if (device == null || channel == null)
            {
                return "NULL";
            }

            return channel.Name + "@" + device.Names.ActualName;
        }
    }
}
