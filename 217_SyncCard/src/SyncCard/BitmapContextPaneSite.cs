/*
 * Wraps a raw byte array as a MidiMessage that is built once in the constructor and then exposed
 * read-only.
 */
using PRIRORA.NetworkTypes.MidiLib;

namespace SyncCard
{
    public class BitmapContextPaneSite
    {
        private readonly MidiMessage midiMessage;

        public BitmapContextPaneSite(byte[] message)
        {
            midiMessage = MidiMessage.BuildFromRawBytes(message);
        }

        public MidiMessage RebuildNode => midiMessage;
    }
}
