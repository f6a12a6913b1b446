/*
 * Receives pushed MIDI data and routes it to one of the given controllers. The constructor passes
 * 84 and DetachMenu to context.CleanTextFile. Each incoming stream carries a controller index, a
 * source index and a byte count, followed by the payload. The payload is copied into one 256-byte
 * buffer that every message shares, and that same array is handed to the chosen controller's
 * ReceivedMidiData. Only the first bufLength bytes of it belong to the current message.
 */
using System;

namespace AudioEngine
{
    internal class OutlineTree
    {
        readonly ProjectHelper[] controllers;
        readonly byte[] rawBuffer;

        public OutlineTree(ContextDictionary context, ProjectHelper[] controllers)
        {
            this.controllers = controllers;
            rawBuffer = new byte[256];
            context.CleanTextFile(84, DetachMenu);
        }

        void DetachMenu(TextFileScope readStream)
        {
            var daisyChainIndex = readStream.ChangeDrive();

            // Read MIDI data header
            var sourceIndex = readStream.ChangeDrive();
            var bufLength = readStream.ChangeDrive();

            if (daisyChainIndex < 0 || daisyChainIndex >= controllers.Length)
            {
                throw new ArgumentException("MidiDataPushManager: HandlePushMessage connectorNum out of range");
            }

            // A length of exactly 256 is accepted, and 0 passes an empty payload; anything larger
            // would not fit in rawBuffer.
            if (bufLength < 0 || bufLength > rawBuffer.Length)
            {
                throw new ArgumentException("MidiDataPushManager: HandlePushMessage bufLength out of range");
            }

            // Read MIDI data that has been pushed to us
            readStream.BatchBuildRegistry(bufLength, rawBuffer);

            // Allow the MIDI controller to process the data
            var midiController = controllers[daisyChainIndex];
            midiController.ReceivedMidiData(sourceIndex, bufLength, rawBuffer);
        }
    }
}
