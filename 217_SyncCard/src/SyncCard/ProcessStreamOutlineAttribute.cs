/*
 * Runs a background receiver that reads frames (STX, code, length, data, checksum) into a 256-byte
 * circular buffer and hands each one either to a caller waiting for that reply code or to a
 * handler registered for its code. When a header or checksum fails, recovery guesses whether the
 * STX or the length byte was lost. If a byte-sum checksum then matches, it rebuilds the frame in
 * place; otherwise it drops one byte to resynchronize. Sends are throttled to 64 bytes per 10 ms,
 * and send-then-wait pairs a request with its reply through one slot guarded by an event used as a
 * lock. Open starts the receiver, and read or send failures close the connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.SerialFramework;
using PRIRORA.ValdaRio;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    /// <summary>
    /// The receiver thread is the only writer to the circular buffer and its indices, which live as
    /// locals in ReceiveLoop and are passed by ref to the recovery helpers. Only the reply hand-off
    /// fields, the mode flags and the counters read by Show are touched from other threads.
    /// </summary>
    sealed class ProcessStreamOutlineAttribute : PriroraConnection
    {
        /// <summary>
        /// Created with SourceLevels.Warning. The recovery code checks Switch.ShouldTrace for
        /// Information before dumping buffers, so those dumps do no work unless the level is
        /// raised.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = 
            new SeverityTraceSource("SyncCardConnection", SourceLevels.Warning);

        /// <summary>
        /// Applied to the port by DisposeBitmap, not by the constructor. RTS/CTS is selected, with
        /// 0x11 and 0x13 passed as the software flow-control characters.
        /// </summary>
        private readonly PriroraDeviceCommunication.FlowControl flowControl = 
            new PriroraDeviceCommunication.FlowControl(PriroraDeviceCommunication.FlowControlType.RtsCts, 0x11, 0x13); // XON and XOFF

        /// <summary>
        /// Handler signature for received messages. A handler that is invoked keeps the message,
        /// because HandleRxMessage does not return it to the pool afterward.
        /// </summary>
        public delegate void OutlineStreamOutlineAttribute(SyncCardRxMessage rxMessage);

        /// <summary>
        /// How long FindLine waits for its reply before it gives up and returns null.
        /// </summary>
        private const int ReplyTimeoutMilliseconds = 1000;

        /// <summary>
        /// The reply code FindLine is waiting for, or null when no caller waits. FindLine sets and
        /// clears it only while holding handlerLock, and the receiver clears it when it stores the
        /// matching reply.
        /// </summary>
        private uint? waitReplyCode;

        /// <summary>
        /// Signaled by the receiver once replyMessage holds the awaited reply. As an auto-reset
        /// event it releases one waiter and then clears itself.
        /// </summary>
        private readonly EventWaitHandle replyAvailable = new AutoResetEvent(false);
        /// <summary>
        /// Used as a mutex between the receiver's dispatch and FindLine: it is created signaled
        /// (free), taken with WaitOne and released with Set. An event has no owner and is not
        /// reentrant, so code running inside a handler must not call FindLine or ChangeTemplate.
        /// </summary>
        private readonly EventWaitHandle handlerLock = new AutoResetEvent(true);

        /// <summary>
        /// Serializes FindLine callers so only one reply is awaited at a time, which the single
        /// waitReplyCode and replyMessage slot requires.
        /// </summary>
        private readonly object sendLock = new object();
        /// <summary>
        /// Hand-off slot for the awaited reply. The receiver stores it, and FindLine either returns
        /// it to its caller or gives it back to the pool.
        /// </summary>
        private SyncCardRxMessage replyMessage;

        /// <summary>
        /// Handlers keyed by message code. UpdateVector fills it, and the receiver thread reads it
        /// on each dispatch.
        /// </summary>
        private readonly Dictionary<byte, OutlineStreamOutlineAttribute> rxMessageHandlers = 
            new Dictionary<byte, OutlineStreamOutlineAttribute>();

        /// <summary>
        /// Created in the constructor but started only by Open. Open replaces it with a new thread
        /// once it has stopped, because a stopped Thread cannot be started again.
        /// </summary>
        private Thread receiverThread;

        /// <summary>
        /// When true, HandleRxMessage skips registered handlers and returns every message other
        /// than an awaited reply to the pool.
        /// </summary>
        private bool firmwareUpdateMode;

        /// <summary>
        /// Length of one send-throttling window: 10 ms converted to Stopwatch timestamp ticks, so
        /// it can be added to and compared with Stopwatch.GetTimestamp values.
        /// </summary>
        private static readonly long SendWindowTicks = StopwatchHelperFunctions.MillisecondsToTimestampTicks(10);

        /// <summary>
        /// Diagnostic recovery counters. Each repair routine bumps its attempt counter on entry and
        /// its failure counter on each path that returns false.
        /// </summary>
        private int missingStxAttempts;
        private int missingStxFailures;
        private int missingFixedLengthAttempts;
        private int missingFixedLengthFailures;
        private int missingVariableLengthAttempts;
        private int missingVariableLengthFailures;
        /// <summary>
        /// First-chance counters count checks that failed before recovery. Second-chance counters
        /// count checks that still failed after recovery reported success.
        /// </summary>
        private int validHeaderFirstChanceErrors;
        private int validHeaderSecondChanceErrors;
        private int createMessageFirstChanceErrors;
        private int createMessageSecondChanceErrors;

        /// <summary>
        /// Bytes counted against the current send window, and the Stopwatch timestamp at which that
        /// window began. Both are updated only in Send.
        /// </summary>
        private int bytesSentInWindow;
        private long sendWindowStart;

        /// <summary>
        /// Set by IncreaseDeployment. The next successful read is then discarded, the flag cleared
        /// and the connection closed, as if the read had failed.
        /// </summary>
        private bool testCloseRequested;
        private const int SendThrottleMilliseconds = 10;
        /// <summary>
        /// Also the largest message Send accepts, since a message must fit within one window.
        /// </summary>
        private const int MaxBytesPerSendWindow = 64;

        /// <summary>
        /// All buffer indices wrap modulo this size. Because 256 divides 2^32, Decrement's unsigned
        /// underflow from 0 still lands on 255.
        /// </summary>
        private const uint CircularBufferSize = 256;
        private const byte StartOfText = 0x02;
        private const uint HeaderLength = 3;        // STX, code and length
        private const uint PartialHeaderLength = 2; // Header with one byte missing
        private const uint ChecksumLength = 1;
        /// <summary>
        /// With this cap, a frame repaired by the missing-STX path is at most 2 + 252 + 1 = 255
        /// bytes, plus the inserted STX, which makes 256, exactly the buffer size.
        /// </summary>
        private const byte MaxRecoverableLength = 252;
        /// <summary>
        /// Messages with this code are still dispatched, but they skip the verbose per-message
        /// trace.
        /// </summary>
        private const byte DigitalIoStatusCode = 0x90;

        /// <summary>
        /// Setting this value to false allows you to mute the "Unhandled message warnings."
        /// This is useful for when we do firmware updates so the those warning messages don't
        /// clutter up the logs.
        /// </summary>
        private bool warnOnUnhandledMessage;
        /// <summary>
        /// Read by HandleRxMessage only for codes that have no registered handler. The backing
        /// field is never initialized, so it starts as false.
        /// </summary>
        public bool WarnOnUnhandledMessage
        {
            get { return warnOnUnhandledMessage; }
            set { warnOnUnhandledMessage = value; }
        }

        /// <summary>
        /// Only creates the receiver thread; nothing is read until Open starts it.
        /// </summary>
        public ProcessStreamOutlineAttribute(PriroraDeviceCommunication communication)
            : base(communication)
        {
            receiverThread = new Thread(ReceiverThreadMain)
                          {
                              IsBackground = true,
                              Name = "Sync Card Rx Thread"
                          };

            ThreadManager.Add(receiverThread);
        }

        /// <summary>
        /// Prints the base connection's state, then this class's mode, pending reply code, recovery
        /// counters and each registered handler's method, with every line prefixed by preamble.
        /// </summary>
        public override void Show(string preamble)
        {
            base.Show(preamble);
            Console.WriteLine("{0}Firmware update mode: {1}", preamble, firmwareUpdateMode);
            // The X2 format is applied to the boxed uint? itself, which formats the underlying
            // value when one is present.
            Console.WriteLine("{0}Wait reply message code: {1}", preamble, waitReplyCode.HasValue == false ? "No reply is being waited for" : string.Format("{0:X2}", waitReplyCode));
            Console.WriteLine("{0}Missing STX recovery attempts: {1}", preamble, missingStxAttempts);
            Console.WriteLine("{0}Missing STX recovery failures: {1}", preamble, missingStxFailures);
            Console.WriteLine("{0}Missing fixed length recovery attempts: {1}", preamble, missingFixedLengthAttempts);
            Console.WriteLine("{0}Missing fixed length recovery failures: {1}", preamble, missingFixedLengthFailures);
            Console.WriteLine("{0}Missing variable length recovery attempts: {1}", preamble, missingVariableLengthAttempts);
            Console.WriteLine("{0}Missing variable length recovery failures: {1}", preamble, missingVariableLengthFailures);
            Console.WriteLine("{0}Valid header first chance errors: {1}", preamble, validHeaderFirstChanceErrors);
            Console.WriteLine("{0}Valid header second chance errors: {1}", preamble, validHeaderSecondChanceErrors);
            Console.WriteLine("{0}Create message first chance errors: {1}", preamble, createMessageFirstChanceErrors);
            Console.WriteLine("{0}create message second chance errors: {1}", preamble, createMessageSecondChanceErrors);
            Console.WriteLine("{0}Message handlers:", preamble);
            foreach (KeyValuePair<byte, OutlineStreamOutlineAttribute> item in rxMessageHandlers)
            {
                Console.WriteLine("{0}  Message Code: {1:X} Handler: {2}", preamble, item.Key, item.Value.Method);
            }
        }

        /// <summary>
        /// This method is the main loop of the receiver thread.
        /// </summary>
        private void ReceiveLoop()
        {
            // The three locals describe the ring: validCount bytes starting at readIndex are
            // buffered, and writeIndex equals readIndex + validCount modulo 256. Every step that
            // reads, drops or inserts bytes must keep these three in step.
            byte[] buffer = new byte[CircularBufferSize];

            uint validCount = 0; // How many valid bytes are in buffer
            uint writeIndex = 0; // The index into buffer of the next byte to add
            uint readIndex = 0;

            // Each pass dispatches one frame, drops one byte to resynchronize, or breaks when a
            // read fails. The loop also stops once shutdown begins.
            while(!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                // Tops the buffer up to exactly three bytes. After a byte is dropped validCount
                // can be 2, so only 3 - 2 = 1 more byte is read.
                if(validCount < HeaderLength)
                {
                    uint read = HeaderLength - validCount;
                    // A failed read has already closed the connection, so the thread exits.
                    if(!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, read)) { break; }
                    validCount += read;
                }
                // We now have at least the header and so can look at the type to find the length.
                uint dataLength;
                SyncCardRxMessage rxMessage;
                // The first check runs with tracing suppressed, so only headers that still fail
                // after recovery are logged.
                if(!ValidHeaderInCircularBuffer(buffer, readIndex, out dataLength, true))
                {
                    ++validHeaderFirstChanceErrors; // Just for debugging purposes
                    // Recovery may read more bytes and insert a missing STX or length byte in
                    // place, updating validCount and writeIndex. When it cannot, the first byte is
                    // dropped and the next pass retries one byte later.
                    if(!TryErrorRecovery(buffer, readIndex, out dataLength, ref validCount, ref writeIndex))
                    {
                        Increment(ref readIndex, CircularBufferSize);
                        --validCount;
                        continue;
                    }
                    // The second check confirms the rebuilt header and reloads dataLength from the
                    // inserted length byte.
                    if(!ValidHeaderInCircularBuffer(buffer, readIndex, out dataLength))
                    {
                        ++validHeaderSecondChanceErrors; // Just for debugging purposes
                        Increment(ref readIndex, CircularBufferSize);
                        --validCount;
                        continue;
                    }
                }
                // When recovery has already loaded bytes, only the part of the frame that is not
                // buffered yet is read.
                uint frameLength = HeaderLength + dataLength + ChecksumLength;
                // Example: a dataLength of 4 gives a frameLength of 3 + 4 + 1 = 8. With only the 3
                // header bytes buffered, 5 more are read; after a repair that already loaded 8 or
                // more bytes, none are.
                uint remaining = validCount < frameLength ? frameLength - validCount : 0;
                // Read everything from after the length up to the end of the checksum. This will be
                // "data[dataLength]" + checksum[1]
                if(remaining > 0 && !ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, remaining))
                {
                    break;
                }
                validCount += remaining;

                // Because the header passed validation, byte 0 is STX and byte 1 is a valid code
                // here. A recovery attempt after a checksum failure therefore always assumes the
                // length byte was lost.
                if(!CreateMessageFromCircularBuffer(buffer, readIndex, out rxMessage, true))
                {
                    ++createMessageFirstChanceErrors; // Just for debugging purposes
                    // dataLength is overwritten with the length that recovery inserted, so the
                    // later advance skips the whole rebuilt frame.
                    if(!TryErrorRecovery(buffer, readIndex, out dataLength, ref validCount, ref writeIndex))
                    {
                        Increment(ref readIndex, CircularBufferSize);
                        --validCount;
                        continue;
                    }
                    if(!CreateMessageFromCircularBuffer(buffer, readIndex, out rxMessage))
                    {
                        ++createMessageSecondChanceErrors; // Just for debugging purposes
                        Increment(ref readIndex, CircularBufferSize);
                        --validCount;
                        continue;
                    }
                }
                // We have a valid message
                HandleRxMessage(rxMessage);
                // Uses the dataLength that was finally accepted, so after a repair the advance
                // also covers the inserted byte. Bytes already read beyond this frame stay
                // buffered for the next pass.
                uint messageLength = HeaderLength + dataLength + ChecksumLength;
                Advance(ref readIndex, messageLength, CircularBufferSize);
                validCount -= messageLength;
            }
        }

        /// <summary>
        /// Thread entry. If the receive loop throws, it logs the error, closes an open connection
        /// and rethrows only when the process is set to terminate on unhandled exceptions.
        /// Otherwise the thread just ends, and a later Open starts a fresh one.
        /// </summary>
        private void ReceiverThreadMain()
        {
            ThreadManager.Add((string)null);
            try
            {
                ReceiveLoop();
            }
            catch(Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "ReceiverThread: Failed because: {0}", exception);
                try
                {
                    // Close may itself throw. That failure is logged separately, after the
                    // original failure has been reported.
                    if(ConnectionOpen)
                    {
                        Close();
                    }
                }
                catch(Exception closeException)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "ReceiverThread: Trying to close after error failed because: {0}", closeException);
                    // This rethrow passes on the close failure, not the original exception.
                    if(ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
                if(ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }

        /// <summary>
        /// Registers the handler the receiver calls for a code. Dictionary.Add throws on a code
        /// that already has a handler, and a null handler fails at handler.Method in the trace
        /// arguments before anything is stored.
        /// </summary>
        public void UpdateVector(byte code, OutlineStreamOutlineAttribute handler)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}",
                handler.Method, code);

            rxMessageHandlers.Add(code, handler);
        }

        /// <summary>
        /// Writes the bytes from start up to, but not including, end in hex, wrapping at the buffer
        /// end. It is used only for Information-level recovery traces.
        /// </summary>
        private void DumpBuffer(string label, byte[] buffer, uint start, uint end)
        {
            if(start == end)
            {
                Console.WriteLine("<Empty>");
            }
            Console.Write("{0} |", label);
            while(start != end)
            {
                Console.Write("{0:x2}|", buffer[start]);
                Increment(ref start, CircularBufferSize);
            }
            Console.WriteLine();
        }

        /// <summary>
        /// This method attempts to recover bad message data. It tries to scan forward and see if it
        /// can find a valid message. It looks for a valid message type, then a valid data length,
        /// and then calculates the checksum on the message data. If the checksum on the message data is correct,
        /// it eliminates all of the bad data and returns just the valid message.
        /// </summary>
        private bool TryErrorRecovery(byte[] buffer, uint readIndex, out uint dataLength,
            ref uint validCount, ref uint writeIndex)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0,
                "TryErrorRecovery called...");

            dataLength = 0;

            try
            {
                // Copies three bytes so the header can be inspected across the wrap point without
                // moving readIndex.
                byte[] header = new byte[HeaderLength];
                CopyFromCircularBuffer(buffer, readIndex, header, HeaderLength);
                // We need a valid code and then either a valid data length or else the STX
                if((header[0] == StartOfText) && SyncCardMessageCodes.ValidRxMessageType(header[1]))
                {
                    // A frame that begins with STX and a valid code is taken to have lost its
                    // length byte. Fixed-length codes get their known size, and other codes have
                    // their length searched for.
                    if(SyncCardMessageCodes.FixedLengthMessage(header[1]))
                    {
                        return TryRecoverFromMissingFixedLength(header[1], buffer, readIndex, out dataLength,
                            ref validCount, ref writeIndex);
                    }
                    return TryRecoverFromMissingVariableLength(header[1], buffer, readIndex, out dataLength,
                        ref validCount, ref writeIndex);
                }
                // Otherwise, a first byte that is itself a valid code is taken to start a frame
                // whose STX was lost.
                if(SyncCardMessageCodes.ValidRxMessageType(header[0]))
                {
                    return TryRecoverFromMissingStx(buffer, readIndex, out dataLength,
                        ref validCount, ref writeIndex);
                }
            }
            catch(Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, 
                    "TryErrorRecovery: Encountered exception: {0}", exception);

                if(ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            // Any other first byte, or an exception that is not rethrown, tells the caller to drop
            // one byte.
            return false;
        }

        /// <summary>
        /// Treats the bytes at readIndex as code, length, data and checksum with the STX missing.
        /// It loads the whole frame and accepts it when the byte sum of those bytes plus 0x02
        /// equals the checksum byte.
        /// </summary>
        private bool TryRecoverFromMissingStx(byte[] buffer, uint readIndex, out uint dataLength,
            ref uint validCount, ref uint writeIndex)
        {
            ++missingStxAttempts;

            TraceSource.TraceEvent(TraceEventType.Information, 0,
                "TryRecoverFromMissingStx called....");

            dataLength = 0;
            if(TraceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpBuffer("    Before: ", buffer, readIndex, writeIndex);
            }
            byte[] header = new byte[PartialHeaderLength];
            CopyFromCircularBuffer(buffer, readIndex, header, PartialHeaderLength);
            // header[1] is the length byte here, since index 0 holds the code.
            if(header[1] > MaxRecoverableLength)
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                    string.Format("TryRecoverFromMissingStx: Invalid length {0:x2}", (uint)header[1]));
                ++missingStxFailures;
                return false;
            }
            // code, length, message data, checksum
            uint messageLength = PartialHeaderLength + header[1] + ChecksumLength;
            // Example: a length of 4 gives a messageLength of 2 + 4 + 1 = 7, so with three bytes
            // buffered, four more are read.
            if(validCount < messageLength)
            {
                // buffer doesn't hold enough so read enough to get the full message.
                uint read = messageLength - validCount;
                if(!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, read))
                {
                    ++missingStxFailures;
                    return false;
                }
                validCount += read;
            }
            if(TraceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpBuffer("    Message loaded: ", buffer, readIndex, writeIndex);
            }
            uint checksumIndex = readIndex;
            // Now match the checksum
            byte checksum = 0;
            // Sums the first messageLength - 1 bytes (code, length and data) with byte wraparound,
            // which leaves checksumIndex on the checksum byte. With a length of 4, that is six
            // bytes.
            for(uint i = 0; i < messageLength - 1; ++i)
            {
                checksum += buffer[checksumIndex];
                Increment(ref checksumIndex, CircularBufferSize);
            }
            checksum += StartOfText;
            // The local checksum includes the STX.
            // checksumIndex is currently on the checksum byte
            if(checksum == buffer[checksumIndex])
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                    string.Format("TryRecoverFromMissingStx: Checksum matches with added STX ({0:x2})", checksum));
                // Shifts every buffered byte from readIndex up one slot and writes STX at
                // readIndex, so the header check then sees a normal frame. writeIndex and
                // validCount each grow by one to match.
                InsertByte(buffer, readIndex, StartOfText, writeIndex);
                Increment(ref writeIndex, CircularBufferSize);
                ++validCount;
                dataLength = header[1];
                if(TraceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DumpBuffer("    After: ", buffer, readIndex, writeIndex);
                }
                return true;
            }
            TraceSource.TraceEvent(TraceEventType.Error, 0,
                "TryRecoverFromMissingStx: Checksum mismatch: " + string.Format("calculated {0:x2} got {1:x2}", checksum, buffer[checksumIndex]));
            ++missingStxFailures;
            return false;
        }

        /// <summary>
        /// Treats the bytes as STX, code, data and checksum with the length byte missing, using the
        /// code's fixed size as the length. The frame is accepted when the byte sum plus that
        /// length matches the checksum byte.
        /// </summary>
        private bool TryRecoverFromMissingFixedLength(byte code, byte[] buffer, uint readIndex, out uint dataLength,
            ref uint validCount, ref uint writeIndex)
        {
            ++missingFixedLengthAttempts;
            TraceSource.TraceEvent(TraceEventType.Information, 0,
                "TryRecoverFromMissingFixedLength called...");

            dataLength = 0;
            if(TraceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpBuffer("    Before: ", buffer, readIndex, writeIndex);
            }
            // The length byte is missing, so the message in the buffer is
            // STX + code + data[n] + checksum[1]
            uint messageLength = PartialHeaderLength + SyncCardMessageCodes.MaxBytesInMessage(code) + ChecksumLength;
            // Example: a fixed size of 3 gives a messageLength of 2 + 3 + 1 = 6, so five bytes are
            // summed and the sixth is compared.
            if(validCount < messageLength)
            {
                // buffer doesn't hold enough so read enough to get the full message.
                uint read = messageLength - validCount;
                if(!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, read))
                {
                    ++missingFixedLengthFailures;
                    return false;
                }
                validCount += read;
            }
            if(TraceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpBuffer("    Message loaded: ", buffer, readIndex, writeIndex);
            }
            uint checksumIndex = readIndex;
            // Now match the checksum
            byte checksum = 0;
            // Sums STX, code and data, which is every byte before the checksum. The length byte is
            // not in the buffer yet, but the card's checksum covers it, so its value is added to
            // the sum.
            for(uint i = 0; i < messageLength - 1; ++i)
            {
                checksum += buffer[checksumIndex];
                Increment(ref checksumIndex, CircularBufferSize);
            }
            checksum += SyncCardMessageCodes.MaxBytesInMessage(code);
            // checksumIndex is currently on the checksum byte
            if(checksum == buffer[checksumIndex])
            {
                if(TraceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DumpBuffer(string.Format("    Checksum matches({0:x2}): ", checksum), buffer, readIndex, writeIndex);
                }
                // lengthIndex is readIndex + 2, the slot right after the code, wrapping at the
                // buffer end.
                uint lengthIndex = readIndex;
                Advance(ref lengthIndex, PartialHeaderLength, CircularBufferSize);
                // Insert the missing length byte; the checksum slot moves up one.
                InsertByte(buffer, lengthIndex, SyncCardMessageCodes.MaxBytesInMessage(code), writeIndex);
                Increment(ref checksumIndex, CircularBufferSize);
                Increment(ref writeIndex, CircularBufferSize);
                ++validCount;
                dataLength = SyncCardMessageCodes.MaxBytesInMessage(code);
                if(TraceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DumpBuffer("    After: ", buffer, readIndex, writeIndex);
                }
                return true;
            }
            TraceSource.TraceEvent(TraceEventType.Error, 0,
                "TryRecoverFromMissingFixedLength: Checksum mismatch: " + string.Format("calculated {0:x2} got {1:x2}", checksum, buffer[checksumIndex]));
            ++missingFixedLengthFailures;
            return false;
        }

        /*
         * There is no way to know if there is a variable length or not so what we need to do is read in the max
         * message guess a length and then see if the checksum matches.
         * 
         * So what we have:
         * STX
         * CODE
         * Unknown amount of message data.
         */
        private bool TryRecoverFromMissingVariableLength(byte code, byte[] buffer, uint readIndex, out uint dataLength,
            ref uint validCount, ref uint writeIndex)
        {
            ++missingVariableLengthAttempts;
            TraceSource.TraceEvent(TraceEventType.Information, 0,
                "TryRecoverFromMissingVariableLength called.");

            dataLength = 0;
            if(TraceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpBuffer("    Before: ", buffer, readIndex, writeIndex);
            }
            // So this should be a message character. We should try to read the minimum message size
            // then look at the next byte to see if it is a length. Read the min message size unless
            // the buffer already has enough bytes...
            uint messageLength = PartialHeaderLength + SyncCardMessageCodes.MinBytesInMessage(code) + ChecksumLength + 1;
            // messageLength starts at the frame size for the minimum data count plus one extra
            // byte, so the byte after the first candidate checksum is also buffered. Example: a
            // minimum of 1 gives 2 + 1 + 1 + 1 = 5.
            if(validCount < messageLength)
            {
                // buffer doesn't hold enough so read enough to get the full message.
                uint read = messageLength - validCount;
                if(!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, read))
                {
                    ++missingVariableLengthFailures;
                    return false;
                }
                validCount += read;
            }
            if(TraceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpBuffer("    Min. message in buffer.", buffer, readIndex, writeIndex);
            }
            // moves counts the bytes summed so far. It always equals 2 plus the data count being
            // guessed, which is why moves - 2 stands in for the lost length byte.
            int moves = 0;
            uint checksumIndex = readIndex;
            // We have enough data that we have a chance of running our check...
            byte checksum = 0;
            // Sums STX, the code and the minimum data bytes. For a minimum of 1 that is three
            // bytes, which leaves checksumIndex at offset 3 and nextIndex at offset 4.
            for(int i = 0; i < SyncCardMessageCodes.MinBytesInMessage(code) + 2; ++i)
            {
                checksum += buffer[checksumIndex];
                Increment(ref checksumIndex, CircularBufferSize);
                ++moves;
            }
            uint nextIndex = checksumIndex;
            Increment(ref nextIndex, CircularBufferSize);
            // Extends the guessed length one byte at a time. A guess is accepted only when the
            // running sum plus the data count so far (the lost length byte) matches the candidate
            // byte and the byte after it looks like the start of another frame, either STX or a
            // valid code. The search stops once messageLength reaches MaxBytesInMessage(code) + 4.
            while(((byte)(checksum + moves - 2) != buffer[checksumIndex] || ((buffer[nextIndex] != StartOfText) && SyncCardMessageCodes.ValidRxMessageType(buffer[nextIndex]) == false))
                && messageLength < (SyncCardMessageCodes.MaxBytesInMessage(code) + 4))
            {
                // Each failed guess makes the previous candidate checksum byte part of the data.
                // One more byte is read if needed, then added to the sum, and both indices move
                // forward one.
                ++messageLength;
                if(validCount < messageLength)
                {
                    uint read = messageLength - validCount;
                    if(!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, read))
                    {
                        ++missingVariableLengthFailures;
                        return false;
                    }
                    validCount += read;
                }
                // Example with a minimum of 1: the first guess compares sum + 1 with offset 3. The
                // next guess sums offset 3, compares sum + 2 with offset 4, and checks offset 5 as
                // the next frame start.
                checksum += buffer[checksumIndex];
                Increment(ref checksumIndex, CircularBufferSize);
                Increment(ref nextIndex, CircularBufferSize);
                ++moves;
            }

            TraceSource.TraceEvent(TraceEventType.Information, 0,
                string.Format("TryRecoverFromMissingLength: Completed {0} moves...", moves));
            if(TraceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpBuffer("    After looking for CRC: ", buffer, readIndex, writeIndex);
            }
            // checksumIndex is currently on the checksum byte
            // The moves include the STX and the code, so the data length is two less.
            if((byte)(checksum + moves - 2) == buffer[checksumIndex])
            {
                // The data length is the count of summed bytes minus STX and code. A match at
                // moves 5 gives a length of 3.
                int variableLength = moves - 2;
                TraceSource.TraceEvent(TraceEventType.Information, 0,
                    string.Format("TryRecoverFromMissingLength: Checksum matches! ({0:x2}) New length is {1:x2}", checksum, variableLength));

                // The search above has already read the byte after the checksum, so it is in the
                // buffer when it is checked again below.

                if(validCount < messageLength)
                {
                    uint read = messageLength - validCount;
                    if(!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, read))
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0,
                            "TryRecoverFromMissingVariableLength: Failed to read in bytes.");
                        ++missingVariableLengthFailures;
                        return false;
                    }
                    validCount += read;
                }
                if(TraceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DumpBuffer("    Checksum matches: ", buffer, readIndex, writeIndex);
                }
                // The byte after the checksum must start the next message
                if((buffer[nextIndex] == StartOfText) || SyncCardMessageCodes.ValidRxMessageType(buffer[nextIndex]))
                {
                    // The length is inserted at readIndex + 2, after STX and code.
                    uint lengthIndex = readIndex;
                    Advance(ref lengthIndex, PartialHeaderLength, CircularBufferSize);
                    // The length is inserted after STX and code, and the checksum slot moves up
                    // one, just as in the fixed-length repair.
                    InsertByte(buffer, lengthIndex, (byte)variableLength, writeIndex);
                    Increment(ref checksumIndex, CircularBufferSize);
                    Increment(ref writeIndex, CircularBufferSize);
                    ++validCount;
                    dataLength = (byte)variableLength;
                    if(TraceSource.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        DumpBuffer("    After: ", buffer, readIndex, writeIndex);
                    }
                    return true;
                }
                // A sum match whose following byte is neither STX nor a valid code is rejected.
                // This is reached when the search stopped at the length limit on such a partial
                // match.
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "TryRecoverFromMissingLength: Variable length: Snoop failed for " + string.Format("Message type {0:x2}. Byte after CRC was {1:x2}", code, buffer[nextIndex]));
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "TryRecoverFromMissingLength: Variable length: Failed to find valid CRC. " + string.Format("Message type {0:x2}.", code));
            }
            ++missingVariableLengthFailures;
            return false;
        }

        /// <summary>
        /// Shifts the bytes from index through writeIndex - 1 up one slot, working backward so
        /// nothing is overwritten before it is copied, then stores value at index. Example: index
        /// 10 and writeIndex 13 copy 12 to 13, 11 to 12 and 10 to 11, then write slot 10.
        /// writeIndex is a copy, so the caller must advance its own writeIndex and validCount. The
        /// slot at writeIndex must not hold a buffered byte.
        /// </summary>
        private void InsertByte(byte[] buffer, uint index, byte value, uint writeIndex)
        {
            uint source = writeIndex;
            Decrement(ref source, CircularBufferSize);
            while(source != index)
            {
                buffer[writeIndex] = buffer[source];
                Decrement(ref writeIndex, CircularBufferSize);
                Decrement(ref source, CircularBufferSize);
            }
            buffer[writeIndex] = buffer[source];
            buffer[index] = value;
        }

        /// <summary>
        /// Asks ReadWhenReady for count bytes in a scratch array and copies them into the ring at
        /// writeIndex, wrapping at the end. On failure the connection is closed and false is
        /// returned, and every caller treats false as the end of reception. count must not exceed
        /// 256, the scratch array's size.
        /// </summary>
        private bool ReadBytesAndWriteToCircularBuffer(byte[] buffer, ref uint writeIndex, uint count)
        {
            byte[] readBuffer = new byte[CircularBufferSize];
            if(!ReadWhenReady(readBuffer, count, 0))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "ReadBytesAndWriteToCircularBuffer: Failed to read bytes. Closing connection.");
                Close();
                return false;
            }
            // Test hook: the bytes just read are discarded, and the same failure path as a real
            // read failure is taken.
            if(testCloseRequested)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "ReadBytesAndWriteToCircularBuffer: This is a simulated TestClose error.");
                testCloseRequested = false;
                Close();
                return false;
            }
            for(uint i = 0; i < count; ++i)
            {
                buffer[writeIndex] = readBuffer[i];
                Increment(ref writeIndex, CircularBufferSize);
            }
            return true;
        }

        /// <summary>
        /// readIndex is a value parameter, so the caller's index does not move. count bytes are
        /// copied with wraparound.
        /// </summary>
        private void CopyFromCircularBuffer(byte[] buffer, uint readIndex, byte[] destination, uint count)
        {
            for(int i = 0; i < count; ++i)
            {
                destination[i] = buffer[readIndex];
                Increment(ref readIndex, CircularBufferSize);
            }
        }

        /// <summary>
        /// Checks the three bytes at readIndex: STX, a code accepted as a received type, and a
        /// length accepted for that code. dataLength is set from the length byte even when that
        /// last check fails, and stays 0 if an earlier check fails.
        /// </summary>
        private bool ValidHeaderInCircularBuffer(byte[] buffer, uint readIndex, out uint dataLength, bool suppressTrace = false)
        {
            dataLength = 0;
            if(buffer[readIndex] != StartOfText)
            {
                if(!suppressTrace)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "ValidHeaderInCircularBuffer: Invalid start code ({0:x2}).", buffer[readIndex]);
                }
                return false;
            }
            Increment(ref readIndex, CircularBufferSize);
            byte messageType = buffer[readIndex];
            if(!SyncCardMessageCodes.ValidRxMessageType(messageType))
            {
                if(!suppressTrace)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "ValidHeaderInCircularBuffer: Invalid data type {0:x2}", messageType);
                }
                return false;
            }
            // The next byte after type should be the length
            Increment(ref readIndex, CircularBufferSize);
            dataLength = buffer[readIndex];
            if(!SyncCardMessageCodes.ValidRxMessageDataCount(messageType, buffer[readIndex]))
            {
                if(!suppressTrace)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}", dataLength, messageType);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes a pooled message, copies the header into it, then copies PayloadLength data bytes
        /// plus the checksum. The message is kept only when CheckCrc passes. On failure it goes
        /// back to the pool and null is returned, so the caller owns a message only on success.
        /// </summary>
        private bool CreateMessageFromCircularBuffer(byte[] buffer, uint readIndex, out SyncCardRxMessage message, bool suppressTrace = false)
        {
            message = SyncCardRxMessage.Allocate();
            CopyFromCircularBuffer(buffer, readIndex, message.HeaderBuffer, HeaderLength);
            Advance(ref readIndex, HeaderLength, CircularBufferSize);

            CopyFromCircularBuffer(buffer, readIndex, message.PayloadBuffer, message.PayloadLength + ChecksumLength);
            byte calculated, received;
            if(!message.CheckCrc(out calculated, out received))
            {
                if(!suppressTrace)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "CreateMessageFromCircularBuffer: Message failed CRC (calculated {0:x2}, got {1:x2}). Message type {2:x2} length {3:x2}",
                        calculated, received, message.Code, message.PayloadLength);
                }
                // Return the bad message
                SyncCardRxMessage.Return(message);
                message = null;
                return false;
            }
            // The message is created
            return true;
        }

        /// <summary>
        /// Runs on the receiver thread under handlerLock. A message matching the awaited reply code
        /// is stored in replyMessage and the waiter is woken, which passes ownership to FindLine.
        /// Otherwise, outside firmware update mode, the registered handler receives and keeps the
        /// message, and a code with no registered handler sends it back to the pool. In firmware
        /// update mode every message that is not awaited is logged and returned.
        /// </summary>
        private void HandleRxMessage(SyncCardRxMessage message)
        {
            try
            {
                // Holding handlerLock during dispatch keeps FindLine from changing waitReplyCode
                // or clearing replyMessage partway through.
                handlerLock.WaitOne();
                if(waitReplyCode.HasValue && (message.Code == waitReplyCode.Value))
                {
                    // Cleared here so that only one message can fill the reply slot per wait.
                    waitReplyCode = null;
                    replyMessage = message;
                    replyAvailable.Set();
                }
                else
                {
                    if(firmwareUpdateMode == false)
                    {
                        if(message.Code != DigitalIoStatusCode)
                        {
                            TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                                "HandleRxMessage: Handle message {0}", message);
                        }
                        if(rxMessageHandlers.ContainsKey(message.Code))
                        {
                            OutlineStreamOutlineAttribute handler = rxMessageHandlers[message.Code];
                            if(handler != null)
                            {
                                try
                                {
                                    handler(message);
                                }
                                catch(Exception exception)
                                {
                                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                                        "HandleRxMessage: Handler failed with {0}", exception);
                                    // A rethrow still releases handlerLock in the finally block,
                                    // and then ends the receive loop through ReceiverThreadMain.
                                    if(ProcessUtil.UnhandledExceptionsTerminateProcess)
                                        throw;
                                }
                                return;
                            }
                        }
                        else
                        {
                            if(WarnOnUnhandledMessage)
                            {
                                // If a handler were defined it would be null and not a missing key...
                                TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                    "HandleRxMessage: Unexpected message code: 0x{0:x2}", message.Code);
                            }
                            SyncCardRxMessage.Return(message);
                        }
                    }
                    else
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0,
                            "HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update", message.Code);
                        SyncCardRxMessage.Return(message);
                    }
                }
            }
            finally
            {
                // Released on every path, including returns and rethrows, so the receiver never
                // leaves the lock taken.
                handlerLock.Set();
            }
        }

        /// <summary>
        /// Arms the simulated read failure, which takes effect on the receiver's next successful
        /// read.
        /// </summary>
        public void IncreaseDeployment()
        {
            testCloseRequested = true;
        }

        /// <summary>
        /// Turns firmware update mode on. Replies awaited through FindLine are still delivered.
        /// </summary>
        public void UnregisterAspect()
        {
            firmwareUpdateMode = true;
        }

        /// <summary>
        /// Turns firmware update mode off, which restores handler dispatch.
        /// </summary>
        public void DisableAssistant()
        {
            firmwareUpdateMode = false;
        }

        /// <summary>
        /// Reports whether firmware update mode is on.
        /// </summary>
        public bool JoinRegistry { get { return firmwareUpdateMode; } }

        /// <summary>
        /// Opens the base connection, then starts the receiver. A thread that has already stopped
        /// is replaced, because a stopped Thread cannot be restarted; the unstarted thread from the
        /// constructor is started as it is.
        /// </summary>
        public override bool Open()
        {
            if(!base.Open())
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "Open: Open failed.");
                return false;
            }

            // see if receiver thread is running
            try
            {
                // A thread that is still alive is left running, so calling Open twice does not
                // start a second receiver.
                if(receiverThread.IsAlive)
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, 0,
                        "Open: Receiver thread is already alive.");
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0,
                        "Open: Starting receiver thread.");
                    if((receiverThread.ThreadState & System.Threading.ThreadState.Stopped) != 0)
                    {
                        receiverThread = new Thread(ReceiverThreadMain)
                                      {
                                          IsBackground = true,
                                          Name = "Sync Card Rx Thread"
                                      };
                        ThreadManager.Add(receiverThread);
                    }
                    receiverThread.Start();
                }
            }
            catch(Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "Open: Exception: " + exception.Message);
                if(ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
                // Closing here undoes the base Open, which has already succeeded.
                Close();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rejects messages over 64 bytes, then throttles by counting bytes within a 10 ms window.
        /// A message that would push the window past 64 bytes first sleeps 10 ms and then starts a
        /// new window that counts only itself. Example: 50 bytes already sent plus a 20-byte
        /// message makes 70, so Send sleeps and the new window holds 20.
        /// </summary>
        public override bool Send(TxMessage txMessage)
        {
            if(txMessage.Length > MaxBytesPerSendWindow)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    string.Format("Send: Message too large for buffer: {0}", txMessage));
                return false;
            }
            long now = Stopwatch.GetTimestamp();
            // A window older than 10 ms is reset before the new message is counted.
            if(now >= sendWindowStart + SendWindowTicks)
            {
                sendWindowStart = now;
                bytesSentInWindow = 0;
            }
            if(bytesSentInWindow + txMessage.Length > MaxBytesPerSendWindow)
            {
                Thread.Sleep(SendThrottleMilliseconds);
                sendWindowStart = Stopwatch.GetTimestamp();
                bytesSentInWindow = txMessage.Length;
            }
            else
            {
                bytesSentInWindow += txMessage.Length;
            }
            // A failure closes the connection, so later FindLine calls return null until Open
            // succeeds again.
            bool sent = base.Send(txMessage);
            if(!sent)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "Send: Send failed so closing connection.");
                Close();
            }
            return sent;
        }

        /// <summary>
        /// Sends the message and waits for a reply with code 0xFF. It returns true only when the
        /// reply's first payload byte is 0, and false when no reply arrives. The reply goes back to
        /// the pool after that byte is read.
        /// </summary>
        public bool ChangeTemplate(SyncCardTxMessage message)
        {
            SyncCardRxMessage reply = FindLine(message, 0xFF);
            byte? status = reply?.PayloadBuffer[0];
            if(reply != null)
            {
                SyncCardRxMessage.Return(reply);
            }
            return status == 0;
        }

        /// <summary>
        /// Sends a message and blocks for up to 1000 ms for a received message whose code equals
        /// replyCode. It returns that message, which the caller must hand back to the pool. It
        /// returns null when the connection is closed, the send fails, the wait times out or an
        /// exception is caught.
        /// </summary>
        public SyncCardRxMessage FindLine(SyncCardTxMessage message, byte replyCode)
        {
            if(!ConnectionOpen)
            {
                return null;
            }
            try
            {
                lock(sendLock)
                {
                    try
                    {
                        // Taken before waitReplyCode is set, so the receiver is not partway
                        // through a dispatch while the reply code changes.
                        handlerLock.WaitOne();
                        // Set semaphore so that the rx msg will be routed to us
                        waitReplyCode = replyCode;

                        TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                            "SendMessageWaitReply: Sending message {0}", message);

                        // Clears any leftover signal from an earlier wait, so only a reply to this
                        // send can end the wait.
                        replyAvailable.Reset();

                        // Send may sleep for throttling while handlerLock is held, which delays
                        // the dispatch of other received messages.
                        if(!Send(message))
                        {
                            TraceSource.TraceEvent(TraceEventType.Error, 0,
                                "SendMessageWaitReply: Unable to send message");
                            return null;
                        }
                        TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                            "SendMessageWaitReply: Waiting for return message code 0x{0:x2}", replyCode);

                        // Release the lock and wait for the reply or timeout
                        if(WaitHandle.SignalAndWait(handlerLock, replyAvailable, ReplyTimeoutMilliseconds, false))
                        {
                            // reply has been received
                            if(replyMessage.Code != replyCode)
                            {
                                // The receiver stores only a message whose code equals
                                // waitReplyCode, which was set to replyCode under the lock. If a
                                // mismatch does appear, the message is logged with a stack trace
                                // and returned to the pool.
                                TraceSource.TraceEvent(TraceEventType.Error, 0,
                                    "SendMessageWaitReply: Got unexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}", replyMessage, replyCode, replyMessage.Code);
                                Console.WriteLine(Environment.StackTrace);
                                SyncCardRxMessage.Return(replyMessage);
                                return null;
                            }
                            TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                                "SendMessageWaitReply: Got return message {0}", replyMessage);
                            // Ownership of replyMessage passes to the caller; the finally block
                            // only clears the field.
                            return replyMessage;
                        }

                        TraceSource.TraceEvent(TraceEventType.Error, 0,
                            "SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}", replyCode);
                        // Take the handler lock back so no reply can be stored while the state is
                        // cleared; a reply stored after the timeout goes back to the pool.
                        handlerLock.WaitOne();
                        if(replyMessage != null)
                        {
                            SyncCardRxMessage.Return(replyMessage);
                        }
                    }
                    finally
                    {
                        // Runs on every exit from the locked block. It leaves no reply code armed
                        // and releases handlerLock for the receiver.
                        replyMessage = null;
                        waitReplyCode = null;
                        handlerLock.Set();
                    }
                }
                return null;
            }
            catch(Exception ex)
            {
                // The connection is closed and the failure reported only if it is still open;
                // otherwise the method returns null quietly.
                if(ConnectionOpen)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "SendMessageWaitReply: Send to Sync Card failed: " + ex.Message);

                    Close();

                    if(ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets RTS/CTS flow control and 115200 baud on the given port. Either failure is only
        /// logged as a warning and does not stop the other setting.
        /// </summary>
        public void DisposeBitmap(PriroraDeviceCommunication communication)
        {
            if(!communication.SetFlowControl(flowControl))
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "Sync Card unable to set flow control settings.");
            }            

            if(!communication.SetBaudRate(115200))
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "Sync Card unable to set baud rate.");
            }
        }
        
        #region IDisposable

        /// <summary>
        /// Adds no cleanup of its own and only delegates to the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Moves one slot forward, wrapping from 255 to 0.
        /// </summary>
        private static void Increment(ref uint index, uint size)
        {
            ++index;
            index %= size;
        }

        /// <summary>
        /// Moves one slot back. From 0 the unsigned decrement wraps to 4294967295, and 4294967295 %
        /// 256 is 255; this works only because 256 divides 2^32.
        /// </summary>
        private static void Decrement(ref uint index, uint size)
        {
            --index;
            index %= size;
        }

        /// <summary>
        /// Moves count slots forward with wraparound. Example: index 250 plus 7 gives 257 % 256 =
        /// 1.
        /// </summary>
        private static void Advance(ref uint index, uint count, uint size)
        {
            index += count;
            index %= size;
        }
    }
}
