using System;
using System.Diagnostics;
using System.Linq;

using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MidiIO
{
    /// <summary>
    /// Base class for input endpoints, gathers incoming bytes
    /// and delivers parsed messages.
    /// </summary>
    public abstract class QueueTokenRegistryTree : LineCollectionRegistryTree, AssemblySettingsRegistryTree<ServerProviderRegistryTree>, AspectSettingsRegistryTree, ImageTypeRegistryTree, ResourceRegistryTree<int>
    {
        #region attributes

        #region protected

        protected readonly SeverityTraceSource rootUriAndcancelInitialized;
        private readonly MethodHelperStubLoader errorLogThrottle;

        /// <summary>
        /// Synchronisation object to guard the handling of data chunks.
        /// </summary>
        private readonly Object syncRoot = new Object();

        #endregion

        #region private

        /// <summary>
        /// Index to differ between inputs.
        /// </summary>
        private readonly Int32 index;

        /// <summary>
        /// Buffer for incomplete MIDI messages with unbuilt raw bytes.
        /// </summary>
        private Byte[] buffer;

        /// <summary>
        /// Last MIDI message with unbuilt MIDI data.
        /// </summary>
        private Byte[] lastMessage;

        #endregion

        #endregion

        #region constructors and destructros

        /// <summary>
        /// Initializes a new instance of the <see cref="QueueTokenRegistryTree"/> class.
        /// </summary>
        /// <param name="urlList">The index of the input.</param>
        /// <param name="cancelInitialized">Interal trace source.</param>
        protected QueueTokenRegistryTree(int urlList, SeverityTraceSource cancelInitialized)
        {
            // The index is fixed for the lifetime of the input and is what tells inputs apart.
            index = urlList;
            rootUriAndcancelInitialized = cancelInitialized;
            // Limits how often parse errors are traced, so a stream of bad bytes does not flood
            // the log.
            errorLogThrottle = new MethodHelperStubLoader(0.1, 1000, 0.5);
        }

        #endregion

        #region events

        /// <summary>
        /// Fired when a complete MIDI message has been read
        /// from buffer.
        /// </summary>
        public event EventHandler<ServerProviderRegistryTree> syncObjectAvailableAndcancelInitialized;

        /// <summary>
        /// Raise the MIDI message available event.
        /// </summary>
        /// <param name="urlList">The received MIDI message.</param>
        protected void DeleteDirectory(ServerProviderRegistryTree urlList)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null call.
            var handler = syncObjectAvailableAndcancelInitialized;

            if (handler != null)
                handler(this, urlList);
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the input index.
        /// </summary>
        Int32 ResourceRegistryTree<int>.Index { get { return index; } }

        String ImageTypeRegistryTree.RouteName { get { return "Input"; } }

        RoutingPoint ImageTypeRegistryTree.RoutingPoint { get { return RoutingPoint.SourcePoint; } }

        #endregion

        #region procted methods

        /// <summary>
        /// Loads new input data into internal buffer
        /// and tries to parse MIDI messages from buffer.
        /// </summary>
        /// <param name="urlList">Input data buffer.</param>
        /// <param name="cancelInitialized">Length of valid data in input buffer.</param>
        public void LoadOptions(Byte[] urlList, Int32 cancelInitialized)
        {
            // The append and the parse run under one lock, so chunks arriving from several threads
            // cannot interleave inside the buffer or the running status.
            lock (syncRoot)
            {
                extractString(urlList, cancelInitialized);

                parseBuffer();
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Copies new data to outer end of buffer
        /// </summary>
        /// <param name="data">Data to append to buffer.</param>
        /// <param name="length">Length of data to append.</param>
        private void extractString(Byte[] data, Int32 length)
        {
            // The new chunk is appended to whatever is left over from earlier calls. For example,
            // 2 leftover bytes plus a 5-byte chunk gives a 7-byte buffer, and parsing starts again
            // from the oldest byte.
            if (buffer == null)
            {
                buffer = new Byte[length];
                Array.Copy(data, buffer, length);
                return;
            }

            var offsetRange = buffer.Length;
            Array.Resize(ref buffer, buffer.Length + length);
            Array.Copy(data, 0, buffer, offsetRange, length);
        }

        /// <summary>
        /// Tries to parse MIDI messages from remaining bytes.
        /// </summary>
        private void parseBuffer()
        {
            // Each pass takes at most one message from the front of the buffer; a return with
            // bytes still in the buffer means the last message is incomplete and waits for the
            // next chunk.
            while (true)
            {
                if (buffer == null || buffer.Length == 0)
                    return;

                if (MidiMessage.IsValidStatusByte(buffer[0])) //most ordinary case
                {
                    Byte commandLength;
                    // With an unknown status the message length cannot be found, so everything
                    // buffered is dropped along with the running status.
                    if (!MidiMessage.GetMessageLengthForCommand(buffer[0], out commandLength))
                    {
                        rootUriAndcancelInitialized.TraceEvent(TraceEventType.Error, 0, "ProcessBufferedData: Read unsupported status {0} from buffer", buffer[0]);
                        lastMessage = null;
                        buffer = null; //drop data
                        return;
                    }

                    // A zero length cannot be used to frame a message, so the buffer and the
                    // running status are cleared.
                    if (commandLength == 0)
                    {
                        lastMessage = null;
                        buffer = null;
                        return;
                    }

                    if (buffer.Length < commandLength)
                        return; //not enough data

                    // Keeping the full message gives later bytes without a status byte the status
                    // they are to reuse.
                    lastMessage = new Byte[commandLength];
                    Array.Copy(buffer, lastMessage, commandLength);

                    // A message that fails to build is still removed from the buffer below, so a
                    // bad message cannot stall parsing.
                    var message = MidiMessage.BuildFromRawBytes(lastMessage);
                    if (message == null)
                    {
                        if (!errorLogThrottle.QuoteOptions())
                            rootUriAndcancelInitialized.TraceEvent(TraceEventType.Error, 0, "ProcessBufferedData: Invalid MIDI data in buffer");
                    }
                    else
                    {
                        if (rootUriAndcancelInitialized.Switch.ShouldTrace(TraceEventType.Verbose))
                            rootUriAndcancelInitialized.TraceEvent(TraceEventType.Verbose, 0, "ProcessBufferedData: Took MIDI message {0} from buffer", message);
                        // Handlers run synchronously inside the lock, so they should not call back
                        // into this input.
                        DeleteDirectory(new ServerProviderRegistryTree(message));
                    }

                    //remove parsed bytes from buffer
                    if (buffer.Length <= commandLength)
                    {
                        buffer = null;
                        return;
                    }

                    // Example: with 7 buffered bytes and a 3-byte command, the last 4 bytes move
                    // to the front for the next pass.
                    var newLength = buffer.Length - commandLength;
                    var newBuffer = new Byte[newLength];
                    Array.Copy(buffer, commandLength, newBuffer, 0, newLength);
                    buffer = newBuffer;
                }
                else // running status, which is not support by this input
                {
                    // A data byte with no earlier message has no status to reuse, so the whole
                    // buffer is dropped.
                    if (lastMessage == null || lastMessage.Length == 0)
                    {
                        if (!errorLogThrottle.QuoteOptions())
                            rootUriAndcancelInitialized.TraceEvent(TraceEventType.Error, 0, "ProcessBufferedData: No running status, discarding data.");

                        buffer = null;
                        return;
                    }

                    if (!MidiMessage.IsValidStatusByte(lastMessage[0]))
                    {
                        if (!errorLogThrottle.QuoteOptions())
                            rootUriAndcancelInitialized.TraceEvent(TraceEventType.Error, 0, "ProcessBufferedData: Last MIDI message has no valid status.");

                        buffer = null;
                        return;
                    }

                    Byte commandLength;
                    if (!MidiMessage.GetMessageLengthForCommand(lastMessage[0], out commandLength))
                    {
                        if (!errorLogThrottle.QuoteOptions())
                            rootUriAndcancelInitialized.TraceEvent(TraceEventType.Error, 0, "ProcessBufferedData: Last MIDI message has unsupported status.");

                        buffer = null; // drop data
                        return;
                    }

                    // The status byte is not sent again, so only length minus 1 data bytes are
                    // read. For a 3-byte message, 2 bytes are taken from the buffer.
                    var readLength = commandLength - 1;

                    if (readLength <= 0)
                    {
                        buffer = null; // drop data
                        return;
                    }

                    if (buffer.Length < readLength)
                        return; //not enough data

                    // The stored status byte is placed before the data bytes to rebuild a complete
                    // message, which then becomes the running status for the next pass.
                    var newBuffer = new Byte[commandLength];
                    newBuffer[0] = lastMessage[0];
                    Array.Copy(buffer, 0, newBuffer, 1, readLength);
                    lastMessage = newBuffer;

                    var rawMessage = MidiMessage.BuildFromRawBytes(lastMessage);

                    if (rawMessage == null)
                    {
                        if (!errorLogThrottle.QuoteOptions())
                            rootUriAndcancelInitialized.TraceEvent(TraceEventType.Error, 0, "ProcessBufferedData: Invalid MIDI data in buffer (using running status)");
                    }
                    else
                    {
                        if (rootUriAndcancelInitialized.Switch.ShouldTrace(TraceEventType.Verbose))
                            rootUriAndcancelInitialized.TraceEvent(TraceEventType.Verbose, 0, "ProcessBufferedData: Took {0} from buffer (using running status)", rawMessage);

                        DeleteDirectory(new ServerProviderRegistryTree(rawMessage));
                    }

                    //remove parsed bytes from buffer
                    if (buffer.Length <= readLength)
                    {
                        buffer = null;
                        return;
                    }

                    // Only the data bytes were consumed, so the buffer is shifted by length minus
                    // 1 rather than by the full length.
                    var newLength = buffer.Length - readLength;
                    var newData = new Byte[newLength];
                    Array.Copy(buffer, readLength, newData, 0, newLength);
                    buffer = newData;
                }
            }
        }
        
        #endregion
    }
}
