/*
 * Runs the RENSAVIA67Subscribe command. It resolves the target RX device and channel, then reads
 * the session name and slot. It then finds a valid SDP with that exact session name and asks the
 * device to subscribe the channel to that slot. Any failed check ends the command early. Only the
 * slot range check and a missing SDP print a message here.
 */
using System;
using SolteRen.Browsing;
using SolteRen.Routing;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using OutputHelper = System.Console;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Command that points one RX channel at a numbered slot of an RENSAVIA67 flow, found by its SDP
    /// session name.
    /// </summary>
    internal class LineDictionary : AssemblyLayout
    {
        private static readonly Argument sessionNameArg =
            new MandatoryArgument("name", "Session name of the SDP describing the RENSAVIA67 flow.");

        private static readonly Argument slotArg =
            new MandatoryArgument("slot", "Slot in the RENSAVIA67 flow to subscribe to.");

        public override Cmd Cmd => new Cmd("RENSAVIA67Subscribe",
            "Subscribes an RX channel to an RENSAVIA67 flow; use SUBscribe command to clear RX channel's subscription.",
            Subscribe, propStoreDisposed, valuesPosition, sessionNameArg, slotArg);


        private void Subscribe(UserArgumentValues arguments)
        {
            RoutingDevice? rxDevice;
            RxChannel rxChannel;
            // ResolveEditor fills both out values; when it returns false, this method stops
            // without printing anything itself.
            if (!ResolveEditor(arguments, out rxDevice, out rxChannel)) {
                return;
            }

            string sessionName;
            if (!arguments.GetValueForArgument(sessionNameArg.Name, out sessionName)) {
                return;
            }

            string slotNumberArg;
            int slotNumber;
            // A missing or non-numeric slot such as "abc" ends the command with no message. A
            // number such as -1 or 70000 passes this step and is caught by the range check below.
            if (!arguments.GetValueForArgument(slotArg.Name, out slotNumberArg)
                || !int.TryParse(slotNumberArg, out slotNumber)) {
                return;
            }
            if (slotNumber < ushort.MinValue || slotNumber > ushort.MaxValue) {
                OutputHelper.WriteLine($"Slot must be between {ushort.MinValue} and {ushort.MaxValue}.");
                return;
            }

            Sdp? sdp = null;
            // Every valid descriptor is compared case-sensitively and the loop never stops early,
            // so when several share the session name the last one enumerated is used.
            foreach (Sdp candidate in Sdp.GetAllValidSdpDescriptors()) {
                if (candidate.Session.Name.Equals(sessionName, StringComparison.Ordinal)) {
                    sdp = candidate;
                }
            }

            if (sdp == null) {
                OutputHelper.WriteLine("Could not find an SDP with that session name.");
                return;
            }

            string summaryMessage = $"{rxChannel}@{rxDevice}" + " <- " + $"{slotNumber}@{sessionName}";
            // The slot was checked above to lie within 0..65535, so the cast keeps its value.
            rxDevice.SetSubscription(rxChannel, new Rensavia67Subscription(sdp.Guid, (ushort)slotNumber));
            OutputHelper.WriteLine("Requested " + summaryMessage);
        }
    }
}
