using System;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace SyncCard
{
    /// <summary>
    /// Event type used to indicate a new phase was received by the Sync Card
    /// </summary>
    public class PaneDictionaryPaneSite : EventArgs
    {
        private readonly Timecode timecode;
        private readonly byte gpiState;
        private readonly LineTypePaneSite eventType;
        private readonly ServerSerializerPaneSite indexType;
        private readonly StubOptionsPaneSite options;
        private readonly CFrameRate frameRate;

        /// <summary>
        /// Construct a message based on the argument
        /// </summary>
        /// <param name="message">Array of bytes containing event message</param>
        public PaneDictionaryPaneSite(byte[] message)
        {
            var index = 0;
            // Byte 7 holds the options, and from them comes the frame rate used to decode the
            // timecode, so the message needs at least 8 bytes.
            options = new StubOptionsPaneSite(message[7]);
            frameRate = DeviceAttributePaneSite.LoadMenuItem(options);
            // The timecode is decoded from the whole message, while bytes 0 to 2 below are also
            // read as the GPI state, the event type and the index type.
            timecode = DirectoryScopePaneSite.LoadMenuItem(frameRate, message);
            gpiState = message[index++];
            eventType = new LineTypePaneSite(message[index++]);
            indexType = new ServerSerializerPaneSite(message[index]);
        }

        public Timecode AttachAssistant => timecode;

        public CFrameRate DisconnectServer => frameRate;

        /// <summary>
        /// Returns the state of the attached GPI
        /// </summary>
        public byte AttachContext => gpiState;

        /// <summary>
        /// Returns the type of the indexed event
        /// </summary>
        public LineTypePaneSite CloseConfig => eventType;

        /// <summary>
        /// Returns the type of the index
        /// </summary>
        public ServerSerializerPaneSite DisableNode => indexType;

        /// <summary>
        /// Returns the options that were used to initialize the event
        /// </summary>
        public StubOptionsPaneSite ChangeMethod => options;
    }
}
