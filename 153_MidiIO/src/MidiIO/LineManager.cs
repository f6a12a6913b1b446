/*
 * Reassembles MIDI messages from raw byte chunks whose boundaries need not match message
 * boundaries. ReduceNetwork appends each chunk to a buffer under a lock and then calls
 * CheckDockingPane. That method repeatedly cuts complete messages off the front, raises activeLine
 * for each one that builds, and keeps any incomplete tail for the next call. The last message
 * taken is remembered in previousMessage, so data bytes that arrive without a status byte can
 * reuse its status (running status). Subclasses supply the identifier and the trace source.
 */
namespace MidiIO
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.MidiLib;
    using PRIRORA.NetworkTypes.InputActionLib;
    using PRIRORA.NetworkTypes.OutputActionLib;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.InputActionLib;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// A MIDI input that collects raw bytes and turns them into MIDI messages,
    /// also when running status is used.
    /// </summary>
    public abstract class LineManager : TextFileEventArgs
    {
        #region Private fields

        /// <summary>
        /// Private lock guarding toBeProcessed and previousMessage; only ReduceNetwork takes it.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Unparsed bytes. Null or empty means nothing is pending; otherwise the first element is
        /// always the next byte to interpret.
        /// </summary>
        private byte[] toBeProcessed;
        /// <summary>
        /// Raw bytes of the last message taken, status byte first. It supplies the running status,
        /// and it is cleared when an unsupported or zero-length status is read.
        /// </summary>
        private byte[] previousMessage;

        #endregion

        #region Construction

        /// <summary>
        /// Creates a new <see cref="LineManager"/>.
        /// </summary>
        /// <param name="identifier">The number of this input.</param>
        /// <param name="currentAddress">The trace source to write to.</param>
        protected LineManager(int identifier, SeverityTraceSource currentAddress)
        {
            this.cancelCollection = identifier;
            this.rootAddress = currentAddress;
        }

        #endregion

        #region Protected members

        /// <summary>
        /// Triggers the <see cref="activeLine"/> event.
        /// </summary>
        /// <param name="childHandler">The data accompanying the event.</param>
        protected void NavigateResource(MemoryList childHandler)
        {
            // Handlers run on the thread that called ReduceNetwork while its lock is still held,
            // so other callers wait until every handler returns.
            EventHandler<MemoryList> handler = this.activeLineHandlers;
            if (handler != null)
                handler(this, childHandler);
        }

        /// <summary>
        /// The trace source to write to.
        /// </summary>
        protected readonly SeverityTraceSource rootAddress;
        /// <summary>
        /// Identifier given to the constructor and returned as AttachPackage.
        /// </summary>
        private readonly int cancelCollection;

        #endregion

        #region EventHandlers

        private EventHandler<MemoryList> activeLineHandlers;

        /// <summary>
        /// Event triggered when a MIDI message has been taken from the buffered data.
        /// </summary>
        public event EventHandler<MemoryList> activeLine
        {
            add
            {
                // Lock-free subscribe: combine with the delegate last seen and retry whenever
                // CompareExchange shows another thread changed the field first.
                EventHandler<MemoryList> eventHandler = this.activeLineHandlers;
                EventHandler<MemoryList> previousValue;
                do
                {
                    previousValue = eventHandler;
                    EventHandler<MemoryList> desiredValue
                        = (EventHandler<MemoryList>)Delegate.Combine(previousValue, value);
                    eventHandler
                        = System.Threading.Interlocked.CompareExchange(ref this.activeLineHandlers, desiredValue, previousValue);
                }
                while(eventHandler != previousValue);
            }
            remove
            {
                EventHandler<MemoryList> eventHandler = this.activeLineHandlers;
                EventHandler<MemoryList> previousValue;
                do
                {
                    previousValue = eventHandler;
                    EventHandler<MemoryList> desiredValue = (EventHandler<MemoryList>)Delegate.Remove(previousValue, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.activeLineHandlers, desiredValue, previousValue);
                }
                while(eventHandler != previousValue);
            }
        }
        #endregion

        int ActionPaneSite<int>.AttachPackage
        {
            get
            {
                return this.cancelCollection;
            }
        }

        /// <summary>
        /// Always just "Input", with no identifier appended.
        /// </summary>
        string MemoryPaneSite.PublishServer
        {
            get
            {
                return "Input";
            }
        }

        RoutingAssignerArgs.RoutingPoint MemoryPaneSite.NavigateProcess
        {
            get
            {
                return RoutingAssignerArgs.RoutingPoint.Input;
            }
        }
        /// <summary>
        /// childHandler is the source array and sessionPosition is the number of bytes to take from
        /// its start; Array.Copy throws if that count exceeds the array. Appending and parsing
        /// happen under one lock, so chunks from different threads never interleave in the buffer.
        /// </summary>
        public void ReduceNetwork(byte[] childHandler, int sessionPosition)
        {
            bool lockTaken = false;
            object obj = default;
            try
            {
                // Entering with lockTaken and checking it in finally releases the lock only if it
                // was acquired, even when an event handler throws.
                System.Threading.Monitor.Enter(obj = this.lockObject, ref lockTaken);
                LoadRegistry(childHandler, sessionPosition);
                CheckDockingPane();
            }
            finally
            {
                if(lockTaken)
                {
                    System.Threading.Monitor.Exit(obj);
                }
            }
        }

        private void LoadRegistry(byte[] childHandler, int sessionPosition)
        {
            // For the first chunk, copy exactly the given count into a fresh buffer. A count of
            // zero leaves an empty buffer, which the parser treats as nothing pending.
            if(this.toBeProcessed == null)
            {
                this.toBeProcessed = new byte[sessionPosition];
                Array.Copy(childHandler, this.toBeProcessed, sessionPosition);
                return;
            }

            int currentPosition = toBeProcessed.Length;

            // Grow the buffer and copy the new bytes after the old ones. For example, 2 pending
            // bytes plus a 3-byte chunk give a 5-byte buffer with the chunk starting at index 2.
            Array.Resize(ref toBeProcessed, toBeProcessed.Length + sessionPosition);

            Array.Copy(childHandler, 0, toBeProcessed, currentPosition, sessionPosition);
        }

        private void CheckDockingPane()
        {
            // Each pass consumes one message from the front. The loop exits only when the buffer
            // is empty, too short for the next message, or discarded after an error.
            while(true)
            {
                // nothing buffered, nothing to do
                if(this.toBeProcessed == null || this.toBeProcessed.Length == 0)
                {
                    return;
                }
                // if there are enough bytes to make a midi message, send them
                if(MidiMessage.IsValidStatusByte(this.toBeProcessed[0]))
                {
                    byte numExpectedBytes;
                    // A status byte at the front starts a new message whose total length, status
                    // included, is looked up from that status.
                    if(!MidiMessage.GetMessageLengthForCommand(this.toBeProcessed[0], out numExpectedBytes))
                    {
                        // An unsupported status leaves no way to find the next message boundary,
                        // so both the pending bytes and the running status are dropped.
                        rootAddress.TraceEvent(TraceEventType.Warning, 0, "ProcessBufferedData: Read unsupported status {0} from buffer", this.toBeProcessed[0]);
                        previousMessage = null;
                        toBeProcessed = null;
                        return;
                    }
                    // A reported length of zero clears both fields without tracing anything.
                    if(numExpectedBytes == 0)
                    {
                        this.previousMessage = null;
                        this.toBeProcessed = null;
                        return;
                    }
                    // For an incomplete message, keep the buffer untouched and wait for a later
                    // chunk to complete it.
                    if(this.toBeProcessed.Length < numExpectedBytes)
                    {
                        return;
                    }
                    // Build the raw byte array and give it to the midiDevice
                    this.previousMessage = new byte[(int)numExpectedBytes];
                    // previousMessage now holds this message's bytes, status included. It keeps
                    // them even if BuildFromRawBytes rejects them, so later running-status data
                    // still uses this status.
                    Array.Copy(this.toBeProcessed, this.previousMessage, numExpectedBytes);
                    MidiMessage midiMessage = MidiMessage.BuildFromRawBytes(this.previousMessage);
                    // Rejected bytes are traced and skipped, but they are still removed from the
                    // buffer below.
                    if(midiMessage == null)
                    {
                        rootAddress.TraceEvent(TraceEventType.Error, 0, "ProcessBufferedData: Invalid MIDI data in buffer");
                    }
                    else
                    {
                        rootAddress.TraceEvent(TraceEventType.Verbose, 0, "ProcessBufferedData: Took MIDI message {0} from buffer", midiMessage);
                        NavigateResource(new MemoryList(midiMessage));
                    }
                    // An exact fit empties the buffer; otherwise the tail is copied to a new array
                    // and parsed on the next pass. For example, if the status reports 3 and 5
                    // bytes are buffered, bytes 0–2 form the message and bytes 3–4 become the new
                    // buffer.
                    if(this.toBeProcessed.Length == numExpectedBytes)
                    {
                        this.toBeProcessed = null;
                        return;
                    }
                    int remainingCount = this.toBeProcessed.Length - numExpectedBytes;
                    byte[] remainingBytes = new byte[remainingCount];
                    Array.Copy(this.toBeProcessed, numExpectedBytes, remainingBytes, 0, remainingCount);
                    this.toBeProcessed = remainingBytes;
                }
                else
                {
                    // otherwise, we need to utilize the running status
                    if(this.previousMessage == null || this.previousMessage.Length == 0)
                    {
                        // Data bytes with no remembered message cannot be interpreted, so the
                        // whole buffer is discarded. In every failure case of this branch, only
                        // the buffer is cleared and previousMessage is left as it is.
                        rootAddress.TraceEvent(TraceEventType.Error, 0, "ProcessBufferedData: No running status, discarding data.");
                        this.toBeProcessed = null;
                        return;
                    }
                    if(!MidiMessage.IsValidStatusByte(this.previousMessage[0]))
                    {
                        rootAddress.TraceEvent(TraceEventType.Error, 0, "ProcessBufferedData: Last MIDI message has no valid status.");
                        this.toBeProcessed = null;
                        return;
                    }
                    byte numBytesFromBefore;
                    if(!MidiMessage.GetMessageLengthForCommand(this.previousMessage[0], out numBytesFromBefore))
                    {
                        rootAddress.TraceEvent(TraceEventType.Error, 0, "ProcessBufferedData: Last MIDI message has unsupported status.");
                        this.toBeProcessed = null;
                        return;
                    }

                    // prepend the running status and create a new raw array
                    int lenNeeded = numBytesFromBefore - 1;
                    // lenNeeded is the number of data bytes the remembered status takes, for
                    // example 2 when its message length is 3. A status that takes no data bytes
                    // cannot be followed by running-status data.
                    if(lenNeeded <= 0)
                    {
                        rootAddress.TraceEvent(TraceEventType.Error, 0, "ProcessBufferedData: Last MIDI message takes no data bytes, discarding data.");
                        this.toBeProcessed = null;
                        return;
                    }
                    // Too few data bytes so far: keep the buffer and wait for more input.
                    if(this.toBeProcessed.Length < lenNeeded)
                    {
                        return;
                    }
                    // Rebuild a full message from the remembered status plus the next lenNeeded
                    // buffered bytes. With a length of 3, buffered data d1 d2 d3 yields status d1
                    // d2 and leaves d3 for the next pass.
                    byte[] totalArray = new byte[(int)numBytesFromBefore];
                    totalArray[0] = this.previousMessage[0];
                    Array.Copy(this.toBeProcessed, 0, totalArray, 1, lenNeeded);
                    // The rebuilt message becomes the running status for any data bytes that
                    // follow.
                    this.previousMessage = totalArray;

                    // Give it to the midiDevice
                    MidiMessage midiMessage = MidiMessage.BuildFromRawBytes(this.previousMessage);
                    if(midiMessage == null)
                    {
                        rootAddress.TraceEvent(TraceEventType.Error, 0, "ProcessBufferedData: Invalid MIDI data in buffer (using running status)");
                    }
                    else
                    {
                        rootAddress.TraceEvent(TraceEventType.Verbose, 0, "ProcessBufferedData: Took {0} from buffer (using running status)", midiMessage);
                        NavigateResource(new MemoryList(midiMessage));
                    }
                    // The status byte was never in the buffer, so only lenNeeded bytes are
                    // consumed. An exact fit empties the buffer; otherwise the tail is kept for
                    // the next pass.
                    if(this.toBeProcessed.Length == lenNeeded)
                    {
                        this.toBeProcessed = null;
                        return;
                    }
                    int remainingCount = this.toBeProcessed.Length - lenNeeded;
                    byte[] remainingBytes = new byte[remainingCount];
                    Array.Copy(this.toBeProcessed, lenNeeded, remainingBytes, 0, remainingCount);
                    this.toBeProcessed = remainingBytes;
                }
            }
        }
    }
}
