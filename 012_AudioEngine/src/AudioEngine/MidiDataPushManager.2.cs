namespace AudioEngine
{
    using PRIRORA.AudioEngineLib;

    /// <summary>
    /// Class MidiDataPushManager
    /// </summary>
    internal class MenuCollection
    {
        /// <summary>
        /// The midi data controllers
        /// </summary>
        private readonly MidiDataController[] midiDataControllers;

        /// <summary>
        /// The manager
        /// </summary>
        private readonly DspConnections manager;

        /// <summary>
        /// The receive bytes
        /// </summary>
        private readonly byte[] receiveBytes;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuCollection"/> class.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <param name="midiDataControllers">The midi data controllers.</param>
        public MenuCollection(DspConnections manager, MidiDataController[] midiDataControllers)
        {
            this.manager = manager;
            this.midiDataControllers = midiDataControllers;
            // One reused buffer of 256 bytes, which caps the payload size checked below. Each
            // message overwrites it.
            receiveBytes = new byte[256];

            // Registers the handler for message type 84, which carries MIDI data.
            this.manager.DetachDirectory(84, HandlePushMessage);
        }

        /// <summary>
        /// Handles the push message.
        /// </summary>
        /// <param name="message">The message.</param>
        private void HandlePushMessage(FileService message)
        {
            // Messages from connections other than the active one are dropped so a standby DSP
            // cannot feed MIDI in.
            if (!this.manager.MessageSourceIsActiveConnection(message.JoinOutline))
            {
                 return;
            }

            // The three fields are read in wire order: connector, channel, then byte count.
            // Changing the order breaks parsing.
            var connectorNum      = message.FreeProject();
            var propertyChannel    = message.FreeProject();
            var bytesReceivedCount = message.FreeProject();

            // An out-of-range connector throws before anything is copied, so no controller gets
            // partial data.
            if (connectorNum < 0 || connectorNum >= this.midiDataControllers.Length)
            {
                throw new System.ArgumentException("MidiDataPushManager: HandlePushMessage connectorNum out of range");
            }

            // A count above 256 would overflow the shared buffer. A count of zero passes and hands
            // over an empty payload.
            if (bytesReceivedCount < 0 || bytesReceivedCount > receiveBytes.Length)
            {
                throw new System.ArgumentException("MidiDataPushManager: HandlePushMessage bytesReceivedCount out of range");
            }

            // copy the byte array from the pool messge into a standard managed byte array
            message.IncreaseMenu(bytesReceivedCount, receiveBytes);

            // hand the midi data off to the MidiDataController on the specified display index
            var cnt = this.midiDataControllers[connectorNum];
            // Only the first bytesReceivedCount bytes are valid; the rest of the buffer may hold
            // old data.
            cnt.ReceivedMidiData(propertyChannel, bytesReceivedCount, receiveBytes);
        }
    }
}
