/*
 * Wraps a MIDI message as an output action and adds a send-to-all-channels flag that is fixed at
 * construction and passed into each Settings snapshot.
 */
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using JetBrains.Annotations;

namespace PRIRORA.TalbeVik.OutputActionLib
{
    /// <summary>
    /// Presents a Midi event as an automatic action.
    /// </summary>
    public class MidiOutputAction : OutputAction
    {
        private readonly bool sendToAllChannels;

        /// <summary>
        /// Settings casts Data with as, so it passes null to the event arguments when data is not a
        /// MidiMessage.
        /// </summary>
        public MidiOutputAction(int uid, [NotNull] IOutputActionData data, bool enabled, bool oneShot, bool sendToAllChannels)
            : base(uid, data, enabled, oneShot)
        {
            this.sendToAllChannels = sendToAllChannels;
        }

        /// <inheritdoc />
        public override OutputActionEventArgs Settings
            => new MidiOutputActionEventArgs(Data as MidiMessage, Armed, OneShot, HasFired, sendToAllChannels);

        public bool SendToAllChannels => sendToAllChannels;
    }
}
