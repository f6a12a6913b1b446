using System;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.SyncCardAdapterLib.Midi
{
    /// <summary>
    /// Class which provides methods for sending MIDI messages to MIDI hardware.
    /// </summary>
    public sealed class OutputDriver
        : OutputDriverBase
    {
        #region Object lifecycle

        /// <summary>
        /// Initializes a new instance of the class with the given arguments.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">
        /// If the given <paramref name="adapter"/> is <b>null</b>.
        /// </exception>
        public OutputDriver(SyncCardAdapter adapter)
            : base(1, sitfTraceSource)
        {
            PriroraAssert.Assert(adapter != null);

            m_adapter = adapter;
        }

        #endregion

        #region SitfTraceSource

        /// <summary>
        /// The trace source for the class.
        /// </summary>
        static readonly SeverityTraceSource sitfTraceSource =
            new SeverityTraceSource("SyncCardAdapter.Midi.OutputDriver");
        #endregion


        #region Public members

        /// <summary>
        /// Sends a MIDI message to the MIDI hardware driver.
        /// </summary>
        /// <param name="message">
        /// The MIDI message to send.
        /// </param>
        public void SendMidiMessage(MidiMessage message)
        {
            PriroraAssert.Assert(message != null);

            // Public entry point; the base class may also call the override directly.
            SendMessageToHardware(message);
        }

        protected override void SendMessageToHardware(MidiMessage midiMessage)
        {
            if (midiMessage == null)
            {
                // Kept as a real exception because the override can be reached without the assert
                // in SendMidiMessage.
                throw new ArgumentNullException("midiMessage");
            }

            // Recorded before sending, so Show lists the message even when no sync card is present
            // and nothing goes out.
            m_lastMidiMessageSent = midiMessage;
            // With no sync card the message is silently dropped.
            m_adapter.SyncCard?.SendMidiMessage(midiMessage);
        }

        /// <summary>
        /// Display internal information for debugging purposes.
        /// </summary>
        /// <param name="preamble">Header lines to display all messages with.</param>
        public void Show(string preamble)
        {
            Console.WriteLine(String.Format("{0}Index: {1}", preamble, ((IIndexed<int>)this).Index));
            Console.WriteLine(preamble + "Route name: " + ((IRoutable)this).RouteName);
            Console.WriteLine(String.Format("{0}Routing point: {1}", preamble, ((IRoutable)this).RoutingPoint));
            Console.WriteLine(preamble + "Last MIDI message sent: " + (m_lastMidiMessageSent != null ? m_lastMidiMessageSent.ToString() : "Nothing sent"));
        }

        #endregion

        /// <summary>
        /// The sync card adapter that messages are sent through.
        /// </summary>
        private readonly SyncCardAdapter m_adapter;

        /// <summary>
        /// The last midi message sent
        /// </summary>
        private MidiMessage m_lastMidiMessageSent;
    }
}
