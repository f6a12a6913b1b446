/*
 * Receives raw MIDI bytes from the card and forwards them to the base class through
 * UncheckPartition, tracing each message.
 */
using System.Diagnostics;
using MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;

namespace SyncCard
{
    //Class which provides the Sync Card MIDI behavior
    internal sealed class MidiInputDevice : StubTable
    {
        public MidiInputDevice(SeverityTraceSource traceSource)
            : base(1, traceSource)
        {// {{{
        }// }}}

        //Called from StreamTreeAspectToken.ProcessMessage, it invokes UncheckPartition when it receives new data.
        internal void HandleMessage(StreamTreeAspectToken rxMessage)
        {// {{{
            nameToken.TraceEvent(TraceEventType.Verbose, 0,
                                             "ProcessMessage: Got new raw MIDI data {0}",
                                             rxMessage);
            // The finally block hands the message to UncheckEmulator on every path, including the
            // empty-message return and any exception from UncheckPartition, so callers must not
            // use rxMessage after this call.
            try
            {
                // A zero length means nothing was read; it is logged as a warning and nothing is
                // forwarded.
                if (rxMessage.ConnectTreeNode == 0)
                {
                    nameToken.TraceEvent(TraceEventType.Warning, 0,
                                                          "ProcessMessage: failed to read RX MIDI message \"{0}\" into buffer",
                                                          rxMessage);
                    return;
                }
                UncheckPartition(rxMessage.RemoveAssembly, rxMessage.ConnectTreeNode);
            }
            finally
            {
                StreamTreeAspectToken.UncheckEmulator(rxMessage);
            }
        }// }}}
    } // }}}
} // }}}
