using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.TalbeVik.InputActionLib;

namespace MidiIO
{
    public sealed class NetworkEditorServerLayout : InputDataEventArgs
    {
        private readonly MidiMessage _message;
        /// <summary>
        /// Converts Midi NoteON Messages with velocity 0 to NoteOff Messages
        /// </summary>
        public NetworkEditorServerLayout(MidiMessage message)
        {
            // A NoteOn with velocity 0 is stored as a NoteOff on the same channel and note.
            // Consumers then see one form for note release.
            if ((message.GetCommand() == MidiMessage.Command.NoteOn) && (message.GetVelocity() == 0))
            {
                _message = MidiMessage.BuildNoteOff(message.Channel, message.GetNote(), 0);
            }
            else
            {
                _message = message;
            }
        }

        /// <summary>
        /// Midi Message in the form of a MidiMessage Object.
        /// </summary>
        public override IInputActionData Data
        {
            get { return _message; }
        }
    }
}
