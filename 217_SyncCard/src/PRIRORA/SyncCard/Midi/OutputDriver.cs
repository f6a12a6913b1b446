/*
 * Sends MIDI messages to the sync card. Each message's bytes are copied into a freshly allocated
 * SyncCardTxMessage and handed to the send delegate supplied at construction. The delegate's
 * result is only traced, never returned or thrown to callers.
 */
using System;
using System.Diagnostics;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;
using PRIRORA.SyncCard;

namespace PRIRORA.SyncCard.Midi
{
    public sealed class OutputDriver : OutputDriverBase
    {
        readonly Func<SyncCardTxMessage, bool> m_sendMessage;

        public OutputDriver(Func<SyncCardTxMessage, bool> sendMessage, SeverityTraceSource trace)
            : base(1, trace)
        {
            m_sendMessage = sendMessage;
        }

        public void SendMidiMessage(MidiMessage message)
        {
            SendMessageToHardware(message);
        }

        protected override void SendMessageToHardware(MidiMessage message)
        {
            if (message == null)
                throw new ArgumentNullException("message");

            var txMessage = SyncCardTxMessage.Allocate(5);

            try { 
                // Copies the whole Message array from offset 0, with its length narrowed to a
                // byte.
                txMessage.AddBuffer(message.Message, 0, (byte)message.Message.Length);
                txMessage.End();

                // A false result is logged as an error but otherwise swallowed, so SendMidiMessage
                // callers cannot tell a failed send from a successful one.
                if (!m_sendMessage(txMessage))
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        "SendMessageToHardware: failed to send {0}", message);
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0,
                        "SendMessageToHardware: sent {0}", message);
                }
            }
            finally
            {
                // In finally so the TX message is returned even if AddBuffer, End or the delegate
                // throws; the delegate must not keep it after the call.
                SyncCardTxMessage.Return(txMessage);
            }
        }
    }
}
