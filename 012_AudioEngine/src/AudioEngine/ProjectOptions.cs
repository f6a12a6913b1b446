/*
 * Passes MIDI bytes from the server on to per-connector SymbolEventArgs controllers.
 * HandlePushMessage is given to core as a callback keyed by 84. It reads a connector number, a
 * daisy-chain index and a size, checks the connector number and the size against the array bounds,
 * then fills one reused 256-byte buffer and hands it to the matching controller.
 */
using System;
using System.Linq;

namespace AudioEngine
{
    class ProjectOptions
    {
        private readonly SymbolEventArgs[] controllers;
        private readonly byte[] midiBuffer;

        public ProjectOptions(XmlFileFactory core, SymbolEventArgs[] controllers)
        {
            this.controllers = controllers;

            midiBuffer = new byte[256];
            core.ClearPlugin(84, new XmlFileFactory.SymbolQueue(HandlePushMessage));
        }

        /// <summary>
        /// Handle a MIDI push message from the server.
        /// </summary>
        private void HandlePushMessage(IconFactory stream)
        {
            int connectorNum = stream.DeployIcon();
            int daisyChainIndex = stream.DeployIcon();
            int size = stream.DeployIcon();

            if (connectorNum < 0 || connectorNum >= controllers.Length)
            {
                throw new ArgumentException("MidiDataPushManager: HandlePushMessage connectorNum out of range");
            }

            // The size is checked before AttachRegistry so the read can never run past the
            // 256-byte buffer. A size of 0 is allowed.
            if (size < 0 || size > midiBuffer.Length)
            {
                throw new ArgumentException("MidiDataPushManager: HandlePushMessage size out of range");
            }

            // The same buffer is reused for every message, so a controller that keeps the array
            // will see its contents overwritten by the next push.
            stream.AttachRegistry(size, midiBuffer);

            SymbolEventArgs controller = controllers[connectorNum];
            controller.ReceivedMidiData(daisyChainIndex, size, midiBuffer);
        }
    }
}
