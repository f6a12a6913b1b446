using System;
using PRIRORA.CmdInterp;
using SolteRen.Browsing;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A command that requests an RENSAVIA67 subscription for an RX channel.
    /// </summary>
    internal class Rensavia67SubscribeCommand : ViewQueueActivityQueue
    {
        /// <summary>
        /// Name arg.
        /// </summary>
        private static readonly Argument NameArg = new MandatoryArgument(
            "name",
            "Session name of the SDP describing the RENSAVIA67 flow.");

        /// <summary>
        /// Slot arg.
        /// </summary>
        private static readonly Argument SlotArg = new MandatoryArgument(
            "slot",
            "Slot in the RENSAVIA67 flow to subscribe to.");

        /// <inheritdoc />
        public override Cmd Cmd => new Cmd(
            "RENSAVIA67Subscribe",
            "Subscribes an RX channel to an RENSAVIA67 flow; use SUBscribe command to clear RX channel's subscription.",
            Subscribe,
            lockCount,
            categoryList,
            NameArg,
            SlotArg);

        /// <summary>
        /// The action to carry out when the user requests an RENSAVIA67 session subscription.
        /// </summary>
        /// <param name="values">Values for the arguments the user provided.</param>
        private void Subscribe(UserArgumentValues values)
        {
            // Each failed lookup returns without printing anything here, so any message has to
            // come from the helpers.
            if (!RegisterOutline(values, out var device, out var channel))
            {
                return;
            }

            if (!values.GetValueForArgument(NameArg.Name, out string name))
            {
                return;
            }

            // A slot that is missing or not an integer ends the command without making a request.
            if (!values.GetValueForArgument(SlotArg.Name, out string slotText)
                || !int.TryParse(slotText, out int slot))
            {
                return;
            }

            if (slot < ushort.MinValue || slot > ushort.MaxValue)
            {
                Console.WriteLine($"Slot must be between {ushort.MinValue} and {ushort.MaxValue}.");
                return;
            }

            Sdp sdp = null;
            // The comparison is ordinal and case-sensitive; when several descriptors share the
            // name, the last match wins because the loop does not break.
            foreach (Sdp candidate in Sdp.GetAllValidSdpDescriptors())
            {
                if (candidate.Session.Name.Equals(name, StringComparison.Ordinal))
                {
                    sdp = candidate;
                }
            }

            if (sdp == null)
            {
                Console.WriteLine("Could not find an SDP with that session name.");
                return;
            }

            // Built before the request so the message reads as channel@device <- slot@name.
            string description = $"{channel}@{device}" + " <- " + $"{slot}@{name}";
            // The slot was checked above to lie within 0 to 65535, so the cast keeps its value.
            device.SetSubscription(channel, new Rensavia67Subscription(sdp.Guid, ((ushort) slot)));
            // Only reports that the request was made, not that the device applied it.
            Console.WriteLine("Requested " + description);
        }
    }
}
