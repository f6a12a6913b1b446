/*
 * Handles RENSAVIA67Subscribe: it resolves the target device and RX channel, reads a session name
 * and a slot, and finds the SDP descriptor whose session name matches. It then asks the device to
 * subscribe that channel to the slot of the flow identified by the SDP's Guid. Every argument or
 * lookup failure ends the handler early; the handler itself prints only for an out-of-range slot
 * or a missing SDP.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using PRIRORA.CmdInterp;

    /// <summary>
    /// Subscribes an RX channel to a slot of an RENSAVIA67 flow found by its SDP session name.
    /// </summary>
    internal class SelectionLayout : PageContextSymbolSite
    {
        private static readonly Argument sessionNameArgument =
            new MandatoryArgument("name", "Session name of the SDP describing the RENSAVIA67 flow.");

        private static readonly Argument slotArgument =
            new MandatoryArgument("slot", "Slot in the RENSAVIA67 flow to subscribe to.");

        public override Cmd Cmd =>
            new Cmd(
            "RENSAVIA67Subscribe",
            "Subscribes an RX channel to an RENSAVIA67 flow; use SUBscribe command to clear RX channel's subscription.",
            SubscribeToFlow,
            PageContextSymbolSite.cancelDisposed,
            PageContextSymbolSite.currentColor,
            sessionNameArgument,
            slotArgument);

        private void SubscribeToFlow(UserArgumentValues arguments)
        {
            if (!BatchBuildActivity(arguments, out var device, out var rxChannel)) return;
            if (!arguments.GetValueForArgument(sessionNameArgument.Name, out string sessionName)) return;
            // A slot that is missing or not an integer, such as "abc", makes the handler return
            // without a message.
            if (!arguments.GetValueForArgument(slotArgument.Name, out string packetSlotString) ||
                !int.TryParse(packetSlotString, out var slot)) return;
            // The range check keeps the later ushort cast lossless: "70000" and "-1" parse as int
            // but are rejected here, while 0 to 65535 pass.
            if (slot < ushort.MinValue || slot > ushort.MaxValue)
            {
                Console.WriteLine($"Slot must be between {ushort.MinValue} and {ushort.MaxValue}.");
                return;
            }

            SolteRen.Browsing.Sdp sdp = null;
            // Uses a case-sensitive ordinal match with no break, so if several valid SDPs share
            // the session name, the last one enumerated is used.
            foreach (var potentialSdp in SolteRen.Browsing.Sdp.GetAllValidSdpDescriptors())
            {
                if (potentialSdp.Session.Name.Equals(sessionName, StringComparison.Ordinal))
                {
                    sdp = potentialSdp;
                }
            }

            if (sdp == null)
            {
                Console.WriteLine("Could not find an SDP with that session name.");
                return;
            }

            // The texts for the confirmation line are built before the request, in the forms
            // channel@device and slot@session.
            var rxText = string.Format("{0}@{1}", rxChannel, device);
            var txText = string.Format("{0}@{1}", slot, sessionName);

            device.SetSubscription(
                rxChannel,
                new SolteRen.Routing.Rensavia67Subscription(
                    sdp.Guid,
                    (ushort)slot));

            // Printed right after SetSubscription returns; nothing here inspects the outcome of
            // the request.
            Console.WriteLine($"Requested {rxText} <- {txText}");
        }
    }
}
