using System;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    internal class PageEditor
    {
        // This class gets instantiated in AssignerConnect.
        // It creates a callback object which sends received MIDI messages to the
        // type of MidiDataPushManager that rests inside the DSP engine class

        private readonly MidiDataController[] controllers;
        private readonly DspConnections connections;
        private readonly byte[] buffer;

        /// <summary>
        /// The controllers array is indexed by the connector number that arrives in each MIDI
        /// message.
        /// </summary>
        public PageEditor(DspConnections connections, MidiDataController[] controllers)
        {
            this.connections = connections;
            this.controllers = controllers;
            // The buffer is shared by every message, so each handler must use its contents before
            // the next message arrives.
            buffer = new byte[256];

            // The handler is registered in the constructor, so messages can arrive as soon as
            // construction finishes.
            this.connections.ReduceIcon(84, HandleMidiMessage);
        }

        // Dispatch function for embedded callback
        private void HandleMidiMessage(TemplateScope message)
        {
            // Messages from connections other than the active one are ignored.
            if (connections.MessageSourceIsActiveConnection(message.ReduceIcon))
            {
                // Connector, port and count are read in this order, which must match the message
                // layout.
                int connectorNum = message.ConnectFunction();
                int port = message.ConnectFunction();
                int count = message.ConnectFunction();

                if (connectorNum < 0 || connectorNum >= controllers.Length)
                {
                    throw new ArgumentException("MidiDataPushManager: HandlePushMessage connectorNum out of range");
                }

                // A count of at most 256 fits the shared buffer. For example, count 300 throws
                // before anything is read.
                if (count < 0 || count > buffer.Length)
                {
                    throw new ArgumentException("MidiDataPushManager: HandlePushMessage count out of range");
                }

                // Only the first count bytes are valid. Older bytes from earlier messages remain
                // past that point.
                message.CheckStore(count, buffer);
                controllers[connectorNum].ReceivedMidiData(port, count, buffer);
            }
        }
    }
}
