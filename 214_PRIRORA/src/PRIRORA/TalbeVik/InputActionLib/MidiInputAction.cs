/*
 * Input action bound to one MIDI message. It matches either that exact message or, when built to
 * respond to all channels, the same message on any channel. It can also carry the uid of a port.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.MidiLib;

namespace PRIRORA.TalbeVik.InputActionLib
{
    public class MidiInputAction : InputAction
    {
        public MidiInputAction(int uid
                               , MidiMessage midiMessage
                               , FireHandler fireHandler
                               , bool enabled
                               , bool oneShot
                               , bool respondToAllChannels)
            : base(uid, midiMessage, fireHandler, enabled, oneShot)
        {
            _respondToAllChannels = respondToAllChannels;
        }

        public int? OriginatingPortUid
        {
            get => _originatingPortUid;
            set => _originatingPortUid = value;
        }

        public override InputActionEventArgs Settings =>
            new MidiInputActionEventArgs(Data as MidiMessage, Armed, OneShot, HasFired, _respondToAllChannels);

        public override bool ShouldFire(IInputActionData inputData)
        {
            // The all-channels path requires both sides to be MIDI messages. Otherwise control
            // falls to the exact comparison below, so with all-channels set and non-MIDI stored
            // Data the match is still exact.
            if (_respondToAllChannels && inputData is MidiMessage && Data is MidiMessage)
                return (inputData as MidiMessage).SameMessageAnyChannel(Data as MidiMessage);
            if (!(inputData is MidiMessage))
                return false;
            return inputData.CompareTo(Data) == 0;
        }

        private bool _respondToAllChannels;
        private int? _originatingPortUid;
    }
}
