/*
 * Receives raw MIDI data from the sync card and passes each non-empty payload to the base MIDI
 * input driver's ProcessMidiData. The received message is handed back through
 * SyncCardRxMessage.Return once it has been processed.
 */
using System.Diagnostics;
using PRIRORA.MidiIO;
using PRIRORA.Severity;
using PRIRORA.SyncCard;

namespace PRIRORA.SyncCard.Midi
{
    public sealed class InputDriver : InputDriverBase
    {
        public InputDriver(SeverityTraceSource trace)
            : base(1, trace)
        {

        }

        internal void ProcessMessage(SyncCardRxMessage rxMessage)
        {
            if (m_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                m_trace.TraceEvent(TraceEventType.Verbose, 0,
                    "ProcessMessage: Got new raw MIDI data {0}", rxMessage);

            try { 
                if (rxMessage.PayloadLength == 0)
                {
                    m_trace.TraceEvent(TraceEventType.Warning, 0,
                        "ProcessMessage: failed to read RX MIDI message \"{0}\" into buffer", rxMessage);
                    return;
                }

                ProcessMidiData(rxMessage.PayloadBuffer, (int)rxMessage.PayloadLength);
            }
            finally
            {
                // Runs on the empty-payload early return too, so every message passed in is
                // returned exactly once; callers must not touch it after ProcessMessage.
                SyncCardRxMessage.Return(rxMessage);
            }
        }
    }
}
