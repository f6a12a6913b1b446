/*
 * Turns raw MIDI bytes from an input thread into parsed messages raised through GeneratedActivity.
 * ProcessSingleRawMidiMessage parses one complete message directly. ProcessMidiData appends chunks
 * of any size to a pending buffer under a lock and then cuts whole messages off its front. Each
 * message is sized from its status byte, and data bytes that arrive without one reuse the status
 * of the last message (running status). Adding or removing a GeneratedActivity handler raises
 * AcceptingMessagesChanged, and AcceptingMessages reports whether any handler is attached;
 * parse-error traces pass through a throttler.
 */
using System;
using System.Diagnostics;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;

using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;

using JetBrains.Annotations;

namespace PRIRORA.MidiIO
{
    /// <summary>
    /// Base implementation of MIDI input driver. Provides basic GeneratedActivity event and methods to feed it.
    /// Threading note: ProcessMidiData and ProcessSingleRawMidiMessage is all you need to call from your input thread; all operations and event handling are all synchronized properly.
    /// </summary>
    public abstract class InputDriverBase : IMidiSource
    {
        protected readonly SeverityTraceSource m_trace;
        /// <summary>
        /// Rate-limits error traces so a stream of bad bytes does not flood the log; when
        /// ShouldThrottle returns true only the trace is skipped, and processing goes on.
        /// </summary>
        private readonly HotThrottler mErrorThrottler;
        private readonly int mIndex;

        protected InputDriverBase(int index, SeverityTraceSource trace)
        {
            this.mIndex = index;
            m_trace = trace;
            mErrorThrottler = new HotThrottler(0.1, 1000u, 0.5);
        }

        private EventHandler _AcceptingMessagesChanged;

        public bool AcceptingMessages => _GeneratedActivity != null;
        public event EventHandler AcceptingMessagesChanged
        {
            // Lock-free subscription: the combined delegate is published with CompareExchange, and
            // the loop retries if another thread replaced the field in between, so no concurrent
            // add or remove is lost.
            add { EventHandler original, modified; do { original = _AcceptingMessagesChanged; modified = (EventHandler)Delegate.Combine(original, value); } while (Interlocked.CompareExchange(ref _AcceptingMessagesChanged, modified, original) != original); }
            remove { EventHandler original, modified; do { original = _AcceptingMessagesChanged; modified = (EventHandler)Delegate.Remove(original, value); } while (Interlocked.CompareExchange(ref _AcceptingMessagesChanged, modified, original) != original); }
        }

        private readonly object mGeneratedActivityLock = new object();
        private EventHandler<MidiInputEventArgs> _GeneratedActivity;

        public event EventHandler<MidiInputEventArgs> GeneratedActivity
        {
            add
            {
                // The lock serialises changes to the handler list; the notification is raised
                // after the lock is released, so its handlers can already read the updated
                // AcceptingMessages.
                lock (mGeneratedActivityLock) _GeneratedActivity += value;
                _AcceptingMessagesChanged?.Invoke(this, EventArgs.Empty);
            }
            remove
            {
                lock (mGeneratedActivityLock) _GeneratedActivity -= value;
                _AcceptingMessagesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected void OnGeneratedActivity(MidiInputEventArgs e)
        {
            // The null-conditional reads the field once, so a handler removed concurrently cannot
            // cause a null invocation; handlers run synchronously on the caller's thread.
            _GeneratedActivity?.Invoke(this, e);
        }

        int IIndexed<int>.Index => mIndex;
        string IRoutable.RouteName => "Input";

        RoutingPoint IRoutable.RoutingPoint => RoutingPoint.Destination;

        [PublicAPI]
        public void ProcessSingleRawMidiMessage(byte[] dataBuffer)
        {
            MidiMessage message = MidiMessage.BuildFromRawBytes(dataBuffer);
            // A null result means the bytes did not form a valid message; the message is dropped
            // and an error is traced unless throttled.
            if (message == null)
            {
                if (mErrorThrottler.ShouldThrottle())
                    return;
                m_trace.TraceEvent(TraceEventType.Error, 0, nameof(ProcessSingleRawMidiMessage) + ": Invalid MIDI data in buffer");
                return;
            }
            // Checking the switch first skips the verbose trace call entirely when verbose tracing
            // is off.
            if (m_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                m_trace.TraceEvent(TraceEventType.Verbose, 0, nameof(ProcessSingleRawMidiMessage) + ": Processed message: {0}", message);
            OnGeneratedActivity(new MidiInputEventArgs(message));
        }

        // synchronized around the replacement of existing buffer
        private readonly object mProcessMidiDataLock = new object();
        // these only touched by the input thread, and/or from this method, so don't need any special protections
        private byte[] mBuffer, mLastMessage;

        /// <summary>
        /// Send buffered raw MIDI data. MIDI data can be incomplete; it will automatically be chunked correctly internally.
        /// The buffer contents will be copied internally; this method can be called from the same thread that processes raw MIDI data internally, and is threadsafe.
        /// </summary>
        [PublicAPI]
        public void ProcessMidiData(byte[] dataBuffer, int dataLength)
        {
            // The lock covers both the append and the parse, so chunks from different callers are
            // appended and consumed in one order and never interleave mid-parse.
            lock (mProcessMidiDataLock)
            {
                AppendToBuffer(dataBuffer, dataLength);
                ProcessBufferedData();
            }
        }

        /// <summary>
        /// Grows the pending buffer by copying the first length bytes of data onto its end, and the
        /// caller's array is not kept, so it can be reused after the call. Example: 2 pending bytes
        /// plus a 4-byte chunk give a new 6-byte buffer.
        /// </summary>
        private void AppendToBuffer(byte[] data, int length)
        {
            if (mBuffer == null)
            {
                mBuffer = new byte[length];
                Array.Copy(data, mBuffer, length);
            }
            else
            {
                int oldLength = mBuffer.Length;
                Array.Resize(ref mBuffer, mBuffer.Length + length);
                Array.Copy(data, 0, mBuffer, oldLength, length);
            }
        }

        /// <summary>
        /// Loops until the buffer is empty or holds only an incomplete message, removing one
        /// message's bytes from the front and raising at most one event per pass. Example: if
        /// GetMessageLengthForCommand reports 3 for status byte S, then S,a,b,c,d first yields
        /// S,a,b and leaves c,d. Since c is not a status byte, the next pass builds S,c,d from the
        /// running status and clears the buffer.
        /// </summary>
        private void ProcessBufferedData()
        {
            while (true)
            {
                if (mBuffer == null || mBuffer.Length == 0)
                    return;

                if (MidiMessage.IsValidStatusByte(mBuffer[0]))
                {
                    // fresh message
                    if (!MidiMessage.GetMessageLengthForCommand(mBuffer[0], out byte newExpectedLength))
                    {
                        // An unknown status leaves no way to size the rest of the stream, so all
                        // pending bytes and the running status are discarded.
                        m_trace.TraceEvent(TraceEventType.Warning, 0, nameof(ProcessBufferedData) + ": Read unsupported status {0} from buffer", mBuffer[0]);
                        mLastMessage = null;
                        mBuffer = null;
                        return;
                    }

                    // A reported length of zero is handled like an unusable status: everything
                    // pending and the running status are dropped, without a trace.
                    if (newExpectedLength == 0)
                    {
                        mLastMessage = null;
                        mBuffer = null;
                        return;
                    }

                    if (mBuffer.Length < newExpectedLength)
                        // wait until more data arrives
                        return;

                    // take message off the buffer
                    mLastMessage = new byte[newExpectedLength];
                    // mLastMessage keeps the full copy with its status byte, so later data bytes
                    // without a status can reuse it even if this message fails to parse.
                    Array.Copy(mBuffer, mLastMessage, newExpectedLength);

                    MidiMessage parsed = MidiMessage.BuildFromRawBytes(mLastMessage);
                    if (parsed == null)
                    {
                        // uh oh, we foobar'd the MIDI
                        if (!mErrorThrottler.ShouldThrottle())
                        {
                            m_trace.TraceEvent(TraceEventType.Error, 0, nameof(ProcessBufferedData) + ": Invalid MIDI data in buffer");
                        }
                    }
                    else
                    {
                        if (m_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                            m_trace.TraceEvent(TraceEventType.Verbose, 0, nameof(ProcessBufferedData) + ": Took MIDI message {0} from buffer", parsed);
                        OnGeneratedActivity(new MidiInputEventArgs(parsed));
                    }

                    // The remainder is copied into a new array of exact size. When nothing is
                    // left, the buffer is cleared and the loop ends, while mLastMessage is kept
                    // for running status.
                    if (mBuffer.Length > newExpectedLength)
                    {
                        int newBufferSize = mBuffer.Length - newExpectedLength;
                        byte[] newBuffer = new byte[newBufferSize];
                        Array.Copy(mBuffer, newExpectedLength, newBuffer, 0, newBufferSize);
                        mBuffer = newBuffer;
                    }
                    else
                    {
                        mBuffer = null;
                        return;
                    }
                }
                else
                {
                    // invalid status bit or running status
                    if (mLastMessage == null || mLastMessage.Length == 0)
                    {
                        // Data bytes with no earlier message have no status to borrow, so the
                        // whole pending buffer is dropped.
                        if (!mErrorThrottler.ShouldThrottle())
                            m_trace.TraceEvent(TraceEventType.Error, 0, nameof(ProcessBufferedData) + ": No running status, discarding data.");
                        mBuffer = null;
                        return;
                    }

                    if (!MidiMessage.IsValidStatusByte(mLastMessage[0]))
                    {
                        if (!mErrorThrottler.ShouldThrottle())
                            m_trace.TraceEvent(TraceEventType.Error, 0, nameof(ProcessBufferedData) + ": Last MIDI message has no valid status.");
                        mBuffer = null;
                        return;
                    }

                    if (!MidiMessage.GetMessageLengthForCommand(mLastMessage[0], out var newMessageLength))
                    {
                        if (!mErrorThrottler.ShouldThrottle())
                            m_trace.TraceEvent(TraceEventType.Error, 0, nameof(ProcessBufferedData) + ": Last MIDI message has unsupported status.");
                        mBuffer = null;
                        return;
                    }

                    // The running-status message reuses the stored status byte, so only length
                    // minus one data bytes come from the buffer; a length of 1 or less leaves
                    // nothing to take, and the data is discarded.
                    int newExpectedData = newMessageLength - sizeof(byte);

                    if (newExpectedData <= 0)
                    {
                        if (!mErrorThrottler.ShouldThrottle())
                            m_trace.TraceEvent(TraceEventType.Error, 0, nameof(ProcessBufferedData) + ": Last MIDI message takes no data bytes, discarding data.");
                        mBuffer = null;
                        return;
                    }

                    if (mBuffer.Length < newExpectedData)
                    {
                        // need more data
                        return;
                    }

                    // take message off the buffer
                    byte[] newMessage = new byte[newMessageLength];
                    // The rebuilt message becomes the new mLastMessage, so a long run of data
                    // bytes keeps chaining off the same status.
                    newMessage[0] = mLastMessage[0];
                    Array.Copy(mBuffer, 0, newMessage, sizeof(byte), newExpectedData);
                    mLastMessage = newMessage;

                    MidiMessage parsed = MidiMessage.BuildFromRawBytes(mLastMessage);
                    if (parsed == null)
                    {
                        // uh oh, we foobar'd the MIDI
                        if (!mErrorThrottler.ShouldThrottle())
                        {
                            m_trace.TraceEvent(TraceEventType.Error, 0, nameof(ProcessBufferedData) + ": Invalid MIDI data in buffer (using running status)");
                        }
                    }
                    else
                    {
                        if (m_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                            m_trace.TraceEvent(TraceEventType.Verbose, 0, nameof(ProcessBufferedData) + ": Took {0} from buffer (using running status)", parsed);
                        OnGeneratedActivity(new MidiInputEventArgs(parsed));
                    }

                    // The amount consumed here is the data-byte count, because the status byte
                    // came from mLastMessage and not from the buffer.
                    if (mBuffer.Length > newExpectedData)
                    {
                        int newBufferSize = mBuffer.Length - newExpectedData;
                        byte[] newBuffer = new byte[newBufferSize];
                        Array.Copy(mBuffer, newExpectedData, newBuffer, 0, newBufferSize);
                        mBuffer = newBuffer;
                    }
                    else
                    {
                        mBuffer = null;
                        return;
                    }
                }
            }
        }
    }
}
