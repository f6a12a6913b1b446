/*
 * Implements a command that subscribes a device's RX channel to a flow described by an SDP. It
 * resolves the device and channel through the inherited SaveStub, reads the session name and slot,
 * and checks that the slot fits an unsigned 16-bit value. It then finds the SDP whose session name
 * matches, requests the subscription on the device and prints what was requested. Any failing step
 * returns early without touching the subscription.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

using SolteRen.Browsing;
using SolteRen.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class SolutionService : PartitionEventArgsDriveConverter
    {
        private static readonly Argument sessionNameArg =
          new MandatoryArgument("name",
                                 "Session name of the SDP describing the RENSAVIA67 flow.");
        private static readonly Argument slotArg =
          new MandatoryArgument("slot",
                                 "Slot in the RENSAVIA67 flow to subscribe to.");

      /// <summary>
      /// Arguments are listed in this order: the two inherited arguments first, then the session
      /// name, then the slot.
      /// </summary>
      public override Cmd Cmd => 
        
            new Cmd
            (
                "RENSAVIA67Subscribe",
                 "Subscribes an RX channel to an RENSAVIA67 flow; use SUBscribe command to clear RX channel's subscription.",
                Execute,
                addressPosition,
                DanteDotNet.Diagnostics.PartitionEventArgsDriveConverter.outputCollection,
                sessionNameArg,
                slotArg
            );
        

      private void Execute(UserArgumentValues args)
        {
            RoutingDevice device;
            RxChannel rxChannel;
            if (!SaveStub(args, out device, out rxChannel))
            {
                return;
            }

            if (!args.GetValueForArgument(sessionNameArg.Name, out string sessionName))
            {
                return;
            }

            // A missing or non-numeric slot ends the command without a message.
            if (!args.GetValueForArgument(slotArg.Name, out string slotText) || !int.TryParse(slotText, out int slot))
            {
                return;
            }

            // The slot is parsed as an int first so that out-of-range input can be reported: 70000
            // and -1 are rejected, while 0 and 65535 pass.
            if (slot < ushort.MinValue || slot > ushort.MaxValue)
            {
                Console.WriteLine($"Slot must be between {ushort.MinValue} and {ushort.MaxValue}.");
                return;
            }

            Sdp _sdp = null;

            // The loop does not stop at a match, so when several descriptors share the name, the
            // last one found is used.
            foreach (Sdp availableSdp in Sdp.GetAllValidSdpDescriptors())
            {
                // Matching is ordinal, so the case must agree exactly.
                if (availableSdp.Session.Name.Equals(sessionName, StringComparison.Ordinal))
                {
                    _sdp = availableSdp;
                }
            }

            if (_sdp == null)
            {
                Console.WriteLine("Could not find an SDP with that session name.");
                return;
            }

            string subscriptionDescription = $"{rxChannel}@{device}" + " <- " + $"{slot}@{sessionName}";

            // The slot was checked above to lie within 0–65535, so the cast keeps its value.
            device.SetSubscription(rxChannel, new Rensavia67Subscription(_sdp.Guid, (ushort)slot));

            Console.WriteLine($"Requested {subscriptionDescription}");
        }

    }
}
