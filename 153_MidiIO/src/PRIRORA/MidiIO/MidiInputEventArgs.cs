/*
 * Wraps one MIDI message as input event data, turning a note-on with velocity zero into a note-off
 * for the same channel and note, so subscribers see note releases in one form.
 */
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.NetworkTypes.MidiLib;

using JetBrains.Annotations;

namespace PRIRORA.MidiIO
{
    /// <summary>
    /// Contains a single MIDI message generated from one of several sources.
    /// </summary>
    public sealed class MidiInputEventArgs : InputDataEventArgs
    {
        private readonly MidiMessage mMessage;

        public MidiInputEventArgs(MidiMessage message)
        {
            // The substitute note-off gets release velocity 0; every other message is stored
            // unchanged.
            if (message.GetCommand() == MidiMessage.Command.NoteOn && message.GetVelocity() == 0)
            {
                mMessage = MidiMessage.BuildNoteOff(message.Channel, message.GetNote(), 0);
                return;
            }

            mMessage = message;
        }

        [NotNull]
        public override IInputActionData Data => mMessage;
    }
}
