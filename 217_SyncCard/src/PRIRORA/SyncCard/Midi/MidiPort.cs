using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.MidiLib;

namespace PRIRORA.SyncCard.Midi
{
    /// <summary>
    /// Manages MIDI aspects of the Sync Card - sending and receiving Midi and Track Arm data
    /// </summary>
    public class MidiPort
    {
        #region Fields
        /// <summary>
        /// The driver passed in at construction; every outgoing MIDI message goes through it, and
        /// it is never replaced afterwards.
        /// </summary>
        private readonly IProvidesPortComms _commsProvider;                                          // Reference to IProvidesPortComms object
        private MidiMessage _lastMidiMessageSent;                                                    // Last MIDI message we sent
        private RawDataEventArgs _lastRawMidiDataReceived;                                           // Last raw MIDI data received
        private TrackArmDataEventArgs _lastTrackArmDataReceived;                                     // Last Track Arm data received
        /// <summary>
        /// One trace source is shared by all MidiPort instances, so their log output appears under
        /// a single source name.
        /// </summary>
        static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SyncCard.MidiPort");
        #endregion

        #region Events
        /// <summary>
        /// ReceivedRawMidiData event - triggered when raw MIDI data is received from the Sync Card
        /// </summary>
        public event EventHandler<RawDataEventArgs> ReceivedRawMidiData;

        /// <summary>
        /// ReceivedMidiTrackArmData event - triggered when Track Arm data is received from the Sync Card
        /// </summary>
        public event EventHandler<TrackArmDataEventArgs> ReceivedMidiTrackArmData;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for the MidiPort sub-object
        /// </summary>
        /// <param name="commsProvider">IProvidesPortCommsProvider object we can talk to the Sync Card through - a SyncCardDriver instance</param>
        public MidiPort(IProvidesPortComms commsProvider)
        {
            // No null check is done here, so a null provider only fails when a message is first
            // sent.
            _commsProvider = commsProvider;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Method to process raw midi data contained within a Sync Card message and trigger a ReceivedRawMidiData event
        /// </summary>
        /// <param name="rxMessage">SyncCardRxMessage containing raw Midi data within the payload</param>
        internal void ProcessRawMidiRxData(SyncCardRxMessage rxMessage)
        {
            // The message is logged before the length check, so empty payloads still show up in
            // the verbose trace.
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ProcessRawMidiRxData: Got raw MIDI data {0}", rxMessage);

            // Return if zero payload length
            if (rxMessage.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(rxMessage);
                return;
            }

            // Save incoming raw MIDI data
            _lastRawMidiDataReceived = new RawDataEventArgs(rxMessage.PayloadBuffer, rxMessage.PayloadLength);

            // Return message object to the pool
            SyncCardRxMessage.Return(rxMessage);

            // Inform everyone who is connected to the ReceivedRawMidiData event
            ReceivedRawMidiData?.Invoke(this, _lastRawMidiDataReceived);
        }

        /// <summary>
        /// Method to send a MIDI message to the Sync Card
        /// </summary>
        /// <param name="midiMessage">MidiMessage to send</param>
        /// <returns>Boolean indicating message sent and ACKed ok</returns>
        public bool SendMidiMessage(MidiMessage midiMessage)
        {
            // Save last MidiMessage we sent
            _lastMidiMessageSent = midiMessage;

            // Return if MIDI message too long (can't put more than 64 bytes in a SyncCardTxMessage)
            if (midiMessage.Message.Length > 64)
            {
                // The length check runs after _lastMidiMessageSent is set, so Show reports a
                // rejected over-long message as the last one sent.
                TraceSource.TraceEvent(TraceEventType.Error, 0, $"SendMidiMessage: MIDI message too long for Sync Card at {midiMessage.Message.Length} bytes!");
                return false;
            }

            // Send MIDI message out to Sync Card
            var newMessage = SyncCardTxMessage.Allocate(5);
            // The finally block returns the pooled message on every path, whether the send
            // succeeds, fails or throws.
            try
            {
                // Add MIDI buffer
                newMessage.AddBuffer(midiMessage.Message, 0, (byte)midiMessage.Message.Length);

                // End the message
                newMessage.End();

                // Send the message to the SyncCard
                if (!_commsProvider.SendMessageToHardware(newMessage))
                {
                    // A false result from the provider is reported as a plain failure and no retry
                    // is attempted.
                    TraceSource.TraceEvent(TraceEventType.Error, 0, $"SendMidiMessage: failed to send {newMessage}");
                    return false;
                }

                TraceSource.TraceEvent(TraceEventType.Verbose, 0, $"SendMidiMessage: sent {newMessage}");
                // True means only that the provider accepted the message; no acknowledgement is
                // waited for.
                return true;    // return OK
            }
            finally
            {
                // Return the message to the pool
                SyncCardTxMessage.Return(newMessage);
            }
        }

        /// <summary>
        /// Method to process Track Arm data contained within a Sync Card message and trigger the ReceivedMidiTrackArmData event
        /// </summary>
        /// <param name="rxMessage">SyncCardRxMessage containing Track Arm data within the payload</param>
        internal void ProcessTrackArmRxData(SyncCardRxMessage rxMessage)
        {
            // Return if zero payload length
            if (rxMessage.PayloadLength < 1)
            {
                SyncCardRxMessage.Return(rxMessage);
                return;
            }

            // Save incoming Track Arm data
            // NOTE - only the first (and only) byte is Track Arm data
            _lastTrackArmDataReceived = new TrackArmDataEventArgs(rxMessage.PayloadBuffer);

            // Return message object to the pool
            SyncCardRxMessage.Return(rxMessage);

            // Inform everyone who is connected to the ReceivedMidiTrackArmData event
            ReceivedMidiTrackArmData?.Invoke(this, _lastTrackArmDataReceived);
        }

        /// <summary>
        /// Method to display last raw Midi data received to the console
        /// </summary>
        /// <param name="preamble">String prepended before any output generated</param>
        public void Show(string preamble = null)
        {
            // Each line falls back to a placeholder until its field has been set at least once.
            Console.WriteLine(preamble + @"Last MIDI message: " + (_lastMidiMessageSent?.ToString() ?? "Nothing sent"));
            Console.WriteLine(preamble + @"Last MIDI data received: " + (_lastRawMidiDataReceived?.ToString() ?? "Nothing received"));
            Console.WriteLine(preamble + @"Last track arm data received: " + (_lastTrackArmDataReceived?.ToString() ?? "Nothing received"));
        }
        #endregion
    }
}
