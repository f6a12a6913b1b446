/*
 * Manages a serial link through an FTDI device to a sync card. Outgoing messages are paced into at
 * most 64 bytes per 10 ms window. A background thread rebuilds incoming frames (start code,
 * message code, length, payload, checksum) from a 256-byte circular buffer. Each complete frame
 * becomes a pooled SyncCardRxMessage that goes to a caller blocked in SearchStream waiting for
 * that code, to a handler registered for the code, or back to the pool. SearchStream and the
 * receiver thread share waitReplyMessageCode and replyMessage, guarded by the accessGate event,
 * while replyReceived wakes the waiting caller. Frames failing header or checksum tests get
 * in-place repair attempts before the parser skips one byte; Open starts the receiver thread.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;

using PRIRORA;
using PRIRORA.SyncCard;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.FtdiComms;
using PRIRORA.SerialFramework;

namespace SyncCard
{
    /// <summary>
    /// Layers framing, reply matching, send pacing and receive-side error recovery on top of the
    /// FtdiConnection byte transport.
    /// </summary>
    internal sealed class AddinEventArgsDatabaseEditor : FtdiConnection
    {
        /// <summary>
        /// Handlers receive a message taken from the SyncCardRxMessage pool and become responsible
        /// for giving it back with SyncCardRxMessage.Return.
        /// </summary>
        public delegate void SolutionTreeDatabaseEditor(SyncCardRxMessage rxMessage);

        /// <summary>
        /// Length of one pacing window in Send; within each window at most MaxBytesPerWindow bytes
        /// go out before Send sleeps.
        /// </summary>
        private const int SendWindowMilliseconds = 10;

        /// <summary>
        /// Only warnings and worse are emitted by default, so the Information-level buffer dumps in
        /// the recovery routines are skipped unless the switch is raised.
        /// </summary>
        private readonly static TraceSource trace = new SeverityTraceSource("SyncCardConnection", SourceLevels.Warning);

        /// <summary>
        /// Used with SignalAndWait in SearchStream, so a reply that misses this one-second window
        /// is only caught if it lands before the gate is retaken.
        /// </summary>
        private const int ReplyTimeoutMilliseconds = 1000;

        /// <summary>
        /// Doubles as the largest message Send accepts: a message longer than one window's budget
        /// is rejected outright.
        /// </summary>
        private const int MaxBytesPerWindow = 64;

        /// <summary>
        /// Size of the receive ring; the largest frame, 3 header bytes + 252 payload bytes + 1
        /// checksum byte, fills exactly 256 bytes.
        /// </summary>
        private const uint BufferSize = 256;

        // Start code + message code + length
        private const uint HeaderSize = 3;

        // Message code + length
        private const uint CodeAndLengthSize = 2;

        /// <summary>
        /// Single trailing checksum byte; the recovery routines compare it with a byte-wise sum
        /// taken modulo 256.
        /// </summary>
        private const uint CrcSize = 1;

        /// <summary>
        /// Upper bound for the length byte in TryRecoverFromMissingStx; a larger value means the
        /// byte read as length cannot belong to a frame.
        /// </summary>
        private const uint MaxPayloadLength = 252;

        /// <summary>
        /// Every frame must begin with this byte; ValidHeaderInCircularBuffer checks for it first,
        /// and the recovery routines use it both as a resync marker and as the byte to reinsert.
        /// </summary>
        private const byte StartCode = 0x02;

        /// <summary>
        /// Only suppresses verbose tracing for this code in HandleRxMessage; it is otherwise
        /// dispatched like any other message.
        /// </summary>
        private const byte HeartbeatCode = 0x90;

        /// <summary>
        /// Converted once to Stopwatch timestamp ticks so Send can compare raw GetTimestamp values
        /// without converting on every call.
        /// </summary>
        private readonly static long sendWindowTicks = StopwatchHelperFunctions.MillisecondsToTimestampTicks(SendWindowMilliseconds);

        /// <summary>
        /// Serialises SearchStream callers so only one reply code is ever awaited at a time.
        /// </summary>
        private readonly object sendLock = new object();

        /// <summary>
        /// When false, messages with no registered handler are returned to the pool silently.
        /// </summary>
        private bool warnOnUnhandledMessage = false;

        public bool WarnOnUnhandledMessage { get { return warnOnUnhandledMessage; } set { warnOnUnhandledMessage = value; } }

        /// <summary>
        /// Maps a message code to its handler; filled through CleanLine and looked up by the
        /// receiver thread in HandleRxMessage.
        /// </summary>
        private readonly Dictionary<byte, SolutionTreeDatabaseEditor> rxMessageHandlers = new Dictionary<byte, SolutionTreeDatabaseEditor>();

        /// <summary>
        /// Auto-reset event set by HandleRxMessage when the awaited reply arrives; SearchStream
        /// resets it before each send so a leftover signal cannot satisfy a new wait.
        /// </summary>
        private readonly EventWaitHandle replyReceived;

        /// <summary>
        /// Auto-reset event used as a mutex between SearchStream and the receiver thread; it starts
        /// signalled, so the first WaitOne succeeds at once, and each holder must Set it again.
        /// </summary>
        private readonly EventWaitHandle accessGate;

        /// <summary>
        /// Created once in the constructor and started in Open; runs ReceiveLoop until shutdown or
        /// a read failure.
        /// </summary>
        private readonly Thread receiverThread;

        /// <summary>
        /// Non-null only while a SearchStream call is waiting; HandleRxMessage clears it on the
        /// first match, so a second message with the same code goes to the normal handlers.
        /// </summary>
        private uint? waitReplyMessageCode;

        /// <summary>
        /// Holds the awaited reply between HandleRxMessage storing it and SearchStream returning
        /// it; cleared in SearchStream's finally block.
        /// </summary>
        private SyncCardRxMessage replyMessage;

        /// <summary>
        /// When set, HandleRxMessage still delivers an awaited reply but discards every other
        /// message.
        /// </summary>
        private bool updateMode;

        /// <summary>
        /// One-shot flag consumed by ReadBytesAndWriteToCircularBuffer to force a simulated close
        /// after the next read.
        /// </summary>
        private bool testClose;

        /// <summary>
        /// Timestamp at which the current pacing window began; compared against sendWindowTicks in
        /// Send.
        /// </summary>
        private long windowStart;

        /// <summary>
        /// Bytes counted against the current pacing window.
        /// </summary>
        private int sentSinceWindowStart;

        /// <summary>
        /// Diagnostic counters: each recovery routine bumps its attempt counter on entry and its
        /// failure counter on each failing exit, and ReceiveLoop counts first and second failures
        /// of header validation and message creation; Show prints them.
        /// </summary>
        private int missingStxRecoveryAttempts;
        private int missingStxRecoveryFailures;
        private int missingFixedLengthRecoveryAttempts;
        private int missingFixedLengthRecoveryFailures;
        private int missingVariableLengthRecoveryAttempts;
        private int missingVariableLengthRecoveryFailures;
        private int validHeaderFirstChanceErrors;
        private int validHeaderSecondChanceErrors;
        private int createMessageFirstChanceErrors;
        private int createMessageSecondChanceErrors;


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="outputID">Human readable output connection ID string.</param>
        public AddinEventArgsDatabaseEditor(string outputID) : base(outputID)
        {
            // Starts unsignalled so SearchStream only proceeds once HandleRxMessage signals a
            // matching reply.
            replyReceived = new AutoResetEvent(false);
            // Starts signalled so the gate is free until someone takes it.
            accessGate = new AutoResetEvent(true);

            // A background thread does not keep the process alive at exit; the thread is only
            // created here and started later in Open.
            receiverThread = new Thread(ReceiverThread) { IsBackground = true, Name = "Sync Card Rx Thread" };
            ThreadManager.Add(receiverThread);

            // Hardware RTS/CTS flow control is the mode selected; 0x11 and 0x13 are the standard
            // XON and XOFF characters, supplied to the driver structure as well.
            SetDefaultDeviceFlowControl(new FtdiDriver.DeviceFlowControl()
            {
                FlowControl = FtdiDriver.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS,
                Xon = 0x11,
                Xoff = 0x13
            });
            SetDefaultBaudRate(FtdiDriver.FT_BAUD_RATE.FT_BAUD_115200);
        }

        /// <summary>
        /// Show debugging information.
        /// </summary>
        /// <param name="preamble"></param>
        public override void Show(string preamble)
        {
            // Prints the base connection state first, then this connection's mode, the awaited
            // code, the recovery counters and one line per registered handler.
            base.Show(preamble);

            Console.WriteLine("{0}Firmware update mode: {1}", preamble, updateMode);
            // Code is shown as two hex digits, e.g. a wait for 0x90 prints "90".
            Console.WriteLine(preamble + "Wait reply message code: " + (waitReplyMessageCode.HasValue ? $"{waitReplyMessageCode.Value:X2}" : "No reply is being waited for"));
            Console.WriteLine("{0}Missing STX recovery attempts: {1}", preamble, missingStxRecoveryAttempts);
            Console.WriteLine("{0}Missing STX recovery failures: {1}", preamble, missingStxRecoveryFailures);
            Console.WriteLine("{0}Missing fixed length recovery attempts: {1}", preamble, missingFixedLengthRecoveryAttempts);
            Console.WriteLine("{0}Missing fixed length recovery failures: {1}", preamble, missingFixedLengthRecoveryFailures);
            Console.WriteLine("{0}Missing variable length recovery attempts: {1}", preamble, missingVariableLengthRecoveryAttempts);
            Console.WriteLine("{0}Missing variable length recovery failures: {1}", preamble, missingVariableLengthRecoveryFailures);
            Console.WriteLine("{0}Valid header first chance errors: {1}", preamble, validHeaderFirstChanceErrors);
            Console.WriteLine("{0}Valid header second chance errors: {1}", preamble, validHeaderSecondChanceErrors);
            Console.WriteLine("{0}Create message first chance errors: {1}", preamble, createMessageFirstChanceErrors);
            Console.WriteLine("{0}create message second chance errors: {1}", preamble, createMessageSecondChanceErrors);
            Console.WriteLine(preamble + "Message handlers:");
            foreach (var handler in rxMessageHandlers)
            {
                // Shows the delegate's target method so a maintainer can see which handler serves
                // each code.
                Console.WriteLine("{0}  Message Code: {1:X} Handler: {2}", preamble, handler.Key, handler.Value.Method);
            }
        }

        /// <summary>
        /// Add a message handler. The Return() method should be called at some point after the message is retrieved.
        /// </summary>
        /// <param name="messageCode"></param>
        /// <param name="handler"></param>
        public void CleanLine(byte messageCode, SolutionTreeDatabaseEditor handler)
        {
            // Dictionary.Add below throws on a duplicate code, so each code can have only one
            // handler and must be registered once.
            trace.TraceEvent(TraceEventType.Verbose, 0, "AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}", handler.Method, messageCode);
            rxMessageHandlers.Add(messageCode, handler);
        }

        /// <summary>
        /// Set flag to close connection after reading in bytes when ReadBytesAndWriteToCircularBuffer() is called.
        /// ReadBytesAndWriteToCircularBuffer() will clear the flag after it has done its work. This can be used
        /// to test handling of a broken connection. Call this method from another thread before calling ReadBytesAndWriteToCircularBuffer().
        /// </summary>
        public void SortStore()
        {
            // The flag is only checked after a successful read, so the simulated close happens
            // once the next batch of bytes has arrived.
            testClose = true;
        }

        /// <summary>
        /// Enter firmware update mode. This will cause all received messages to be discarded.
        /// </summary>
        public void RegisterEmulator()
        {
            // HandleRxMessage tests for an awaited reply before testing this flag, so SearchStream
            // still works during an update while unsolicited messages are dropped.
            updateMode = true;
        }

        /// <summary>
        /// Leave firmware update mode.
        /// </summary>
        public void PrintPane()
        {
            updateMode = false;
        }

        /// <summary>
        /// Return flag that indicates the connection is in firmware update mode.
        /// </summary>
        public bool InsertView
        {
            // Exposes updateMode as set by RegisterEmulator and cleared by PrintPane.
            get { return updateMode; }
        }

        /// <summary>
        /// Open the connection and start the receiver thread.
        /// </summary>
        /// <returns>true on success, or else false if an error occurred.</returns>
        public override bool Open()
        {
            // The receiver thread is only started once the underlying port has opened
            // successfully.
            if (!base.Open())
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Open: Open failed.");
                return false;
            }

            try
            {
                // An already running receiver keeps serving the reopened connection, so it is not
                // started twice.
                if (receiverThread.IsAlive)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "Open: Receiver thread is already alive.");
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "Open: Starting receiver thread.");
                    // A Thread object can be started only once; if it has already run and
                    // finished, Start throws and the catch below closes the connection and returns
                    // false.
                    receiverThread.Start();
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Open: Exception: " + ex.Message);
                // When the process is configured to die on unhandled exceptions the error is
                // rethrown rather than turned into a false return.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
                Close();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Send data.
        /// </summary>
        /// <param name="txMessage"></param>
        /// <returns></returns>
        public override bool Send(TxMessage txMessage)
        {
            // Messages larger than one window's 64-byte budget can never fit, so they are refused
            // before any pacing happens.
            if (txMessage.Length > MaxBytesPerWindow)
            {
                trace.TraceEvent(TraceEventType.Error, 0, string.Format("Send: Message too large for buffer: {0}", txMessage));
                return false;
            }

            // Starts a fresh window once 10 ms have passed since windowStart, discarding the
            // previous count.
            long now = Stopwatch.GetTimestamp();
            if (now >= windowStart + sendWindowTicks)
            {
                windowStart = now;
                sentSinceWindowStart = 0;
            }

            // Example: 50 bytes already sent in this window and a 20-byte message arrives; 70
            // exceeds 64, so Send sleeps 10 ms, starts a new window and counts the 20 bytes
            // against it.
            if (sentSinceWindowStart + txMessage.Length > MaxBytesPerWindow)
            {
                //Sync Card appears flow control out the transmitter after a time
                Thread.Sleep(SendWindowMilliseconds);
                windowStart = Stopwatch.GetTimestamp();
                sentSinceWindowStart = txMessage.Length;
            }
            else
            {
                sentSinceWindowStart += txMessage.Length;
            }

            // A failed write closes the connection, which also makes ReceiveLoop's next read fail
            // and end the receiver thread.
            bool success = base.Send(txMessage);
            if (!success)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Send: Send failed so closing connection.");
                Close();
            }

            return success;
        }

        /// <summary>
        /// Check if Sync Card has joined LTN tree
        /// </summary>
        /// <returns>true on success, or else false if an error occurred.</returns>
        public bool JoinTreeNode(SyncCardTxMessage message)
        {
            // Waits for a reply with code 0xFF; the card counts as joined when the first payload
            // byte is zero.
            SyncCardRxMessage reply = SearchStream(message, 0xFF);
            if (reply == null)
            {
                return false;
            }
            // Read before the reply is returned to the pool, since the buffer may be reused
            // afterwards.
            bool joined = reply.PayloadBuffer[0] == 0;
            SyncCardRxMessage.Return(reply);
            return joined;
        }

        /// <summary>
        /// SendMessageWaitReply
        /// </summary>
        /// <param name="message"></param>
        /// <param name="replyCode"></param>
        /// <returns>message on sucesss else null if an error occurred.</returns>
        public SyncCardRxMessage SearchStream(SyncCardTxMessage message, byte replyCode)
        {
            // Returns null at once on a closed connection instead of sending and waiting out the
            // timeout.
            if (!ConnectionOpen)
            {
                return null;
            }
            try
            {
                // The lock keeps other callers out for the whole send-and-wait; the gate is what
                // coordinates with the receiver thread.
                lock (sendLock)
                {
                    // Tracks whether this thread currently owns accessGate, so the finally block
                    // knows whether it must take the gate before clearing the shared fields.
                    bool holdsGate = false;
                    try
                    {
                        accessGate.WaitOne();
                        holdsGate = true;

                        // Set while holding the gate so the receiver cannot test the awaited code
                        // between the two fields being updated.
                        this.waitReplyMessageCode = replyCode;
                        trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Sending message {0}", message);

                        // Clears any signal left from an earlier reply so only a reply to this
                        // request can end the wait.
                        replyReceived.Reset();

                        if (!Send(message))
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Unable to send message");
                            // Returns through the finally block, which clears the awaited code and
                            // releases the gate.
                            return null;
                        }

                        trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Waiting for return message code 0x{0:x2}", replyCode);
                        // Cleared before SignalAndWait because that call releases the gate; the
                        // receiver needs it to deliver the reply.
                        holdsGate = false;
                        // Atomically releases the gate and waits for the reply, so the receiver
                        // cannot match and signal in a gap between the two steps.
                        if (WaitHandle.SignalAndWait(accessGate, replyReceived, ReplyTimeoutMilliseconds, false))
                        {
                            // HandleRxMessage only signals on a matching code, so this branch
                            // covers a mismatch that would otherwise go unseen; the stray message
                            // goes back to the pool.
                            if (replyMessage.Code != replyCode)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Got unexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}", replyMessage, replyCode, replyMessage.Code);
                                Console.WriteLine("{0}", Environment.StackTrace);
                                SyncCardRxMessage.Return(replyMessage);
                                return null;
                            }
                            else
                            {
                                trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Got return message {0}", replyMessage);
                                // The return value is evaluated before the finally block nulls
                                // replyMessage, and ownership of the pooled message passes to the
                                // caller, who must Return it.
                                return replyMessage;
                            }
                        }
                        else
                        {
                            // After a timeout the gate is retaken, and a reply stored between the
                            // timeout and this point is still accepted.
                            accessGate.WaitOne();
                            holdsGate = true;
                            if (replyMessage != null)
                            {
                                trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Got return message {0}", replyMessage);
                                return replyMessage;
                            }
                            trace.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}", replyCode);
                        }
                    }
                    finally
                    {
                        // Every path leaves the gate held before clearing the fields, so the
                        // receiver never sees a half-cleared state; Set then releases it.
                        if (!holdsGate)
                        {
                            accessGate.WaitOne();
                        }
                        replyMessage = null;
                        waitReplyMessageCode = null;
                        accessGate.Set();
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // An exception while the connection is open closes it; one raised after it was
                // already closed is swallowed and the call just returns null.
                if (ConnectionOpen)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Send to Sync Card failed: " + ex.Message);

                    Close();

                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Read bytes. Return false if unable. Pass in Int count. Return false if the connection is Closed.
        /// </summary>
        private bool  ReadBytesAndWriteToCircularBuffer(byte[] buffer, ref uint writeIndex, uint count)
        {
            // Bytes are read into a temporary array and then copied into the ring, because a read
            // of count bytes may wrap past the end of the ring; count must not exceed BufferSize.
            byte[] readBuffer = new byte[BufferSize];
            // A failed read closes the connection and returns false, which makes every caller in
            // the receive path stop or give up.
            if (!ReadWhenReady(readBuffer, count, 0))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ReadBytesAndWriteToCircularBuffer: Failed to read bytes. Closing connection.");
                Close();
                return false;
            }

            // The simulated close happens after the read succeeded, so the bytes read are dropped
            // and the caller sees an ordinary read failure.
            if (testClose)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ReadBytesAndWriteToCircularBuffer: This is a simulated TestClose error.");
                testClose = false;
                Close();
                return false;
            }

            // writeIndex is passed by reference, so the caller's write position advances past the
            // new bytes, wrapping from 255 to 0.
            for (uint i = 0; i < count; i++)
            {
                //Write to circular buffer
                buffer[writeIndex] = readBuffer[i];
                Increment(ref writeIndex, BufferSize);
            }
            return true;
        }

        /// <summary>
        /// Copies count bytes starting at readIndex into a linear array, wrapping around the ring;
        /// readIndex is a local copy, so the caller's position is not moved.
        /// </summary>
        private void  CopyFromCircularBuffer(byte[] buffer, uint readIndex, byte[] destination, uint count)
        {
            for (int i = 0; i < count; i++)
            {
                destination[i] = buffer[readIndex];
                Increment(ref readIndex, BufferSize);
            }
        }

        /// <summary>
        /// Checks the three header bytes at readIndex without consuming them. payloadLength stays 0
        /// if the start code or type check fails, but holds the length byte whenever the length
        /// check is reached, even if it fails.
        /// </summary>
        private bool ValidHeaderInCircularBuffer(byte[] buffer, uint readIndex, out uint payloadLength, bool suppressErrors = false)
        {
            // Assigned first because an out parameter must be set on every return path.
            payloadLength = 0;
            //Test for start code
            if (buffer[readIndex] != StartCode)
            {
                if (!suppressErrors)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid start code ({0:x2}).", buffer[readIndex]);
                }
                return false;
            }

            //Test for valid data type
            Increment(ref readIndex, BufferSize);

            byte messageType = buffer[readIndex];
            if (!SyncCardMessageCodes.ValidRxMessageType(messageType))
            {
                if (!suppressErrors)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid data type {0:x2}", messageType);
                }
                return false;
            }

            //Test for valid data length
            Increment(ref readIndex, BufferSize);

            // The type and length are judged by SyncCardMessageCodes, whose rules per message type
            // decide which lengths are acceptable.
            payloadLength = buffer[readIndex];
            if (!SyncCardMessageCodes.ValidRxMessageDataCount(messageType, buffer[readIndex]))
            {
                if (!suppressErrors)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}", payloadLength, messageType);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a pooled message from the frame at readIndex, assuming the header has already
        /// passed ValidHeaderInCircularBuffer and all payload and checksum bytes are in the ring.
        /// </summary>
        private bool CreateMessageFromCircularBuffer(byte[] buffer, uint readIndex, out SyncCardRxMessage message, bool suppressErrors = false)
        {
            //Create new message
            message = SyncCardRxMessage.Allocate();

            // The header must be copied first because the payload copy below takes its length from
            // the message's PayloadLength.
            CopyFromCircularBuffer(buffer, readIndex, message.HeaderBuffer, HeaderSize);

            // Moves the local read position past the three header bytes to the first payload byte.
            Advance(ref readIndex, HeaderSize, BufferSize);

            // PayloadBuffer receives the payload followed by the checksum byte, e.g. length 4
            // copies 5 bytes.
            CopyFromCircularBuffer(buffer, readIndex, message.PayloadBuffer, (uint)(message.PayloadLength + CrcSize));

            //Verify checksum
            byte calculatedCrc, receivedCrc;
            // On failure the message goes straight back to the pool; nothing in the ring is
            // changed, so the caller can still attempt recovery on the same bytes.
            if (!message.CheckCrc(out calculatedCrc, out receivedCrc))
            {
                if (!suppressErrors)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "CreateMessageFromCircularBuffer: Message failed CRC (calculated {0:x2}, got {1:x2}). Message type {2:x2} length {3:x2}", calculatedCrc, receivedCrc, message.Code, message.PayloadLength);
                }
                SyncCardRxMessage.Return(message);
                message = null; // Client will nullcheck, so don't leave a volatile object
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on the receiver thread and holds accessGate throughout, so reply matching and
        /// dispatch never overlap a SearchStream update of the shared fields.
        /// </summary>
        private void HandleRxMessage(SyncCardRxMessage rxMessage)
        {
            try
            {
                accessGate.WaitOne();

                // The awaited reply is tested first, before update mode and handlers, so it always
                // reaches SearchStream even during a firmware update.
                if (waitReplyMessageCode.HasValue && (rxMessage.Code == waitReplyMessageCode.Value))
                {
                    // Have received the expected message
                    waitReplyMessageCode = null;
                    replyMessage = rxMessage;
                    // Ownership of the message passes to the waiting SearchStream call, which
                    // returns it to its caller.
                    replyReceived.Set();  // Signal waiting thread
                }
                else if (!updateMode)
                {
                    if (rxMessage.Code != HeartbeatCode)
                    {
                        trace.TraceEvent(TraceEventType.Verbose, 0, "HandleRxMessage: Handle message {0}", rxMessage);
                    }

                    // With a registered handler the message is not returned here; the handler owns
                    // it from this point.
                    if (rxMessageHandlers.ContainsKey(rxMessage.Code))
                    {
                        SolutionTreeDatabaseEditor handler = rxMessageHandlers[rxMessage.Code];
                        if (handler != null)
                        {
                            try
                            {
                                // The handler runs while accessGate is held, so a handler that
                                // calls SearchStream would wait on the gate held by this same
                                // thread.
                                handler(rxMessage);
                            }
                            catch (Exception ex)
                            {
                                // A failing handler is logged and otherwise ignored so one bad
                                // handler does not stop the receiver thread, unless the process is
                                // set to terminate on unhandled exceptions.
                                trace.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Handler failed with {0}", ex);
                                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                                {
                                    throw;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (WarnOnUnhandledMessage)
                        {
                            trace.TraceEvent(TraceEventType.Warning, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2}", rxMessage.Code);
                        }

                        // No handler means nobody will take ownership, so the message goes back to
                        // the pool; the finally block still releases the gate.
                        SyncCardRxMessage.Return(rxMessage);
                        return;
                    }
                }
                // Discard messages in update mode
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update", rxMessage.Code);
                    SyncCardRxMessage.Return(rxMessage);
                }
            }
            finally
            {
                // Releases the gate on every path, including a rethrown handler exception.
                accessGate.Set();
            }
        }

        /// <summary>
        /// Parses frames from the ring until shutdown or a read failure. bytesInBuffer counts
        /// unparsed bytes from readIndex up to writeIndex, and readIndex always points at the first
        /// byte of the frame being parsed.
        /// </summary>
        private void  ReceiveLoop()
        {
            byte[] buffer = new byte[BufferSize];    // Received bytes are saved here
            uint bytesInBuffer = 0;                  // How many bytes are in the buffer
            uint writeIndex = 0;                     // The index into the buffer where the next received byte is written
            uint readIndex = 0;                      // The index into the buffer of the next byte to parse

            //Loop until shutdown
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                uint payloadLength; // length
                SyncCardRxMessage rxMessage; // Complete message
                uint bytesToRead;

                // At least the three header bytes must be present before the header can be
                // inspected; the read blocks for exactly the missing number, e.g. 1 byte left over
                // needs 2 more.
                if (bytesInBuffer < (HeaderSize))
                {
                    uint missingBytes = (uint)(HeaderSize - bytesInBuffer);
                    if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, missingBytes))
                    {
                        break;
                    }
                    bytesInBuffer = bytesInBuffer + missingBytes;
                }


                //Valid header?
                if (!ValidHeaderInCircularBuffer(buffer, readIndex, out payloadLength, true))
                {
                    validHeaderFirstChanceErrors++;

                    // Recovery may edit the ring in place, advance writeIndex and raise
                    // bytesInBuffer; if it fails, one byte is skipped so the next iteration tries
                    // the following byte as a start code.
                    if (!TryErrorRecovery(buffer, readIndex, out payloadLength, ref bytesInBuffer, ref writeIndex))
                    {
                        Increment(ref readIndex, BufferSize);
                        bytesInBuffer--;
                        continue;
                    }

                    // Revalidates the repaired frame with logging enabled; this also reloads
                    // payloadLength from the reinserted length byte.
                    if (!ValidHeaderInCircularBuffer(buffer, readIndex, out payloadLength, false))
                    {
                        validHeaderSecondChanceErrors++;
                        Increment(ref readIndex, BufferSize);
                        bytesInBuffer--;
                        continue;
                    }
                }

                //Remaining message length = data + crc
                uint frameSize = payloadLength + HeaderSize + CrcSize;
                // Recovery can read ahead, so the ring may already hold the whole frame; e.g.
                // payload 4 gives frameSize 8, and with 3 bytes held 5 more are read, with 9 held
                // none are.
                bytesToRead = bytesInBuffer < frameSize ? frameSize - bytesInBuffer : 0;

                //Read in message bytes.
                if (bytesToRead > 0 && !ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, bytesToRead))
                {
                    break;
                }
                bytesInBuffer = bytesInBuffer + bytesToRead;

                // Create message from bytes.
                if (!CreateMessageFromCircularBuffer(buffer, readIndex, out rxMessage, true))
                {
                    createMessageFirstChanceErrors++;
                    // A checksum failure on a valid-looking header may also come from a dropped
                    // start code or length byte, so the same recovery is tried before skipping a
                    // byte.
                    if (!TryErrorRecovery(buffer, readIndex, out payloadLength, ref bytesInBuffer, ref writeIndex))
                    {
                        Increment(ref readIndex, BufferSize);
                        bytesInBuffer--;
                        continue;
                    }

                    // rxMessage is only read after this succeeds; on failure
                    // CreateMessageFromCircularBuffer has already returned the pooled message.
                    if (!CreateMessageFromCircularBuffer(buffer, readIndex, out rxMessage, false))
                    {
                        createMessageSecondChanceErrors++;
                        Increment(ref readIndex, BufferSize);
                        bytesInBuffer--;
                        continue;
                    }
                }

                //handle message
                HandleRxMessage(rxMessage);

                //Update buffer after message read
                uint messageSize = (uint)(payloadLength + HeaderSize + CrcSize);
                // payloadLength here is the length from the final validation or recovery step, so
                // the repaired frame size is the one consumed; bytes read beyond it stay in the
                // ring for the next frame.
                Advance(ref readIndex, messageSize, BufferSize);
                bytesInBuffer = bytesInBuffer - messageSize;
            }
        }

        /// <summary>
        /// Prints the ring bytes from start up to but not including end, in hex, wrapping at the
        /// end of the ring.
        /// </summary>
        private void  DumpCircularBuffer(string label, byte[] buffer, uint start, uint end)
        {
            if (start == end)
            {
                Console.WriteLine("<Empty>");
            }
            Console.Write("{0} |", label);
            while (start != end)
            {
                Console.Write("{0:x2}|", buffer[start]);
                Increment(ref start, BufferSize);
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Error recovery. Return false if unable to recover. Return true and the miraculous message if successful.
        /// </summary>
        private bool TryErrorRecovery(byte[] buffer, uint readIndex, out uint messageLength, ref uint bytesInBuffer, ref uint writeIndex)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "TryErrorRecovery called...");
            messageLength = 0;
            try
            {
                byte[] header = new byte[3];

                CopyFromCircularBuffer(buffer, readIndex, header, 3);

                if ((header[0] == StartCode)
                    && SyncCardMessageCodes.ValidRxMessageType(header[1]))
                {
                    // Fixed-length types know their length from SyncCardMessageCodes, so it can be
                    // reinserted directly; variable-length types need a search for a matching
                    // checksum.
                    return SyncCardMessageCodes.FixedLengthMessage(header[1]) ? TryRecoverFromMissingFixedLength(header[1], buffer, readIndex, out messageLength, ref bytesInBuffer, ref writeIndex)
                                                                              : TryRecoverFromMissingVariableLength(header[1], buffer, readIndex, out messageLength, ref bytesInBuffer, ref writeIndex);
                }
                else if (SyncCardMessageCodes.ValidRxMessageType(header[0]))
                {
                    return TryRecoverFromMissingStx(buffer, readIndex, out messageLength, ref bytesInBuffer, ref writeIndex);
                }
            }


            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "TryErrorRecovery: Encountered exception: {0}", ex);

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            return false;
        }

        /// <summary>
        /// Try recovery from an missing STX from a valid fixed message
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="readIndex"></param>
        /// <param name="messageLength"></param>
        /// <param name="bytesInBuffer"></param>
        /// <param name="writeIndex"></param>
        /// <returns></returns>
        private bool TryRecoverFromMissingStx(byte[] buffer, uint readIndex, out uint messageLength, ref uint bytesInBuffer, ref uint writeIndex)
        {
            missingStxRecoveryAttempts++;

            trace.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingStx called....");
            messageLength = 0;

            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer("    Before: ", buffer, readIndex, writeIndex);
            }

            byte[] header = new byte[2];
            CopyFromCircularBuffer(buffer, readIndex, header, 2);

            // A length above 252 could not fit in the ring, so the guess is rejected before any
            // bytes are read.
            if (header[1] > MaxPayloadLength)
            {
                trace.TraceEvent(TraceEventType.Information, 0, $"TryRecoverFromMissingStx: Invalid length {(uint)header[1]:x2}");
                missingStxRecoveryFailures++;
                return false;
            }

            // Without the start code the frame is code + length + payload + checksum, e.g. length
            // 2 gives 2 + 2 + 1 = 5 bytes.
            uint messageSize = (uint)(CodeAndLengthSize + header[1] + CrcSize);

            // Check for necessary bytes in buffer
            if (bytesInBuffer < messageSize)
            {
                uint missingBytes = messageSize - bytesInBuffer;
                if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, missingBytes))
                {
                    missingStxRecoveryFailures++;
                    return false;
                }
                bytesInBuffer = bytesInBuffer + missingBytes;
            }

            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer("    Message loaded: ", buffer, readIndex, writeIndex);
            }

            // Test CRC
            uint index = readIndex;
            byte checksum = 0;
            // Sums every byte except the checksum (code, length, payload), then adds the absent
            // start code; index ends on the received checksum byte. For length 2 it sums 4 bytes.
            for (int j = 0; j < messageSize - 1; j++)
            {
                checksum += buffer[index];
                Increment(ref index, BufferSize);
            }
            checksum += StartCode;

            if (checksum == buffer[index])
            {
                trace.TraceEvent(TraceEventType.Information, 0, $"TryRecoverFromMissingStx: Checksum matches with added STX ({checksum:x2})");

                // (1) Move the bytes right and insert the missing STX.
                ShiftRight(buffer, readIndex, StartCode, writeIndex);

                // (2) Move ahead one since the STX is missing
                Increment(ref writeIndex, BufferSize);
                bytesInBuffer = bytesInBuffer + 1;

                // Save the message length for the calling method.
                messageLength = header[1];

                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DumpCircularBuffer("    After: ", buffer, readIndex, writeIndex);
                }

                return true;
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingStx: Checksum mismatch: " +
                    $"calculated {checksum:x2} got {buffer[index]:x2}");
                missingStxRecoveryFailures++;
                return false;
            }
        }

        /// <summary>
        /// Error recovery when the length byte of a fixed length message is missing.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="buffer"></param>
        /// <param name="readIndex"></param>
        /// <param name="messageLength"></param>
        /// <param name="bytesInBuffer"></param>
        /// <param name="writeIndex"></param>
        /// <returns></returns>
        private bool TryRecoverFromMissingFixedLength(byte code, byte[] buffer, uint readIndex, out uint messageLength, ref uint bytesInBuffer, ref uint writeIndex)
        {
            missingFixedLengthRecoveryAttempts++;
            trace.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingFixedLength called...");

            //Get valid message length
            messageLength = 0;
            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer("    Before: ", buffer, readIndex, writeIndex);
            }

            // Without the length byte the frame is start code + code + payload + checksum, i.e. 2
            // + fixed length + 1; e.g. fixed length 4 gives 7 bytes.
            uint messageSize = (uint)(CodeAndLengthSize + SyncCardMessageCodes.MaxBytesInMessage(code) + CrcSize);

            if (bytesInBuffer < messageSize)
            {
                uint missingBytes = messageSize - bytesInBuffer;
                if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, missingBytes))
                {
                    missingFixedLengthRecoveryFailures++;
                    return false;
                }
                bytesInBuffer = bytesInBuffer + missingBytes;
            }

            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer("    Message loaded: ", buffer, readIndex, writeIndex);
            }

            // Test CRC
            uint index = readIndex;
            byte checksum = 0;
            // Sums start code, code and payload, stopping with index on the checksum byte; the
            // missing length byte is added next, since the checksum must cover it.
            for (int j = 0; j < messageSize - 1; j++)
            {
                checksum += buffer[index];
                Increment(ref index, BufferSize);
            }
            // The card's checksum also covers the missing length byte.
            checksum += SyncCardMessageCodes.MaxBytesInMessage(code);

            // Validate checksum.
            if (checksum == buffer[index])
            {
                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DumpCircularBuffer($"    Checksum matches({checksum:x2}): ", buffer, readIndex, writeIndex);
                }

                // The length byte belongs right after the start code and code, two positions past
                // readIndex.
                uint lengthIndex = readIndex;
                Advance(ref lengthIndex, 2, BufferSize);

                // Inserts the fixed length at that position and moves the payload and checksum up
                // one, giving a normal three-byte header.
                ShiftRight(buffer, lengthIndex, SyncCardMessageCodes.MaxBytesInMessage(code), writeIndex);

                // Checksum byte moved up by one
                Increment(ref index, BufferSize);

                //Add extra byte at the end
                Increment(ref writeIndex, BufferSize);
                bytesInBuffer = bytesInBuffer + 1;

                // Save message length for calling method.
                messageLength = SyncCardMessageCodes.MaxBytesInMessage(code);

                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DumpCircularBuffer("    After: ", buffer, readIndex, writeIndex);
                }

                return true;
            }
            trace.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingFixedLength: Checksum mismatch: " +
                $"calculated {checksum:x2} got {buffer[index]:x2}");
            missingFixedLengthRecoveryFailures++;
            return false;
        }

        /// <summary>
        /// Error recovery when body length is corrupted. Return false if unable to recover. Return true and the corrected message if successful.
        /// </summary>
        private bool TryRecoverFromMissingVariableLength(byte code, byte[] buffer, uint readIndex, out uint messageLength, ref uint bytesInBuffer, ref uint writeIndex)
        {
            missingVariableLengthRecoveryAttempts++;
            trace.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingVariableLength called.");

            //Get valid message length
            messageLength = 0;
            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer("    Before: ", buffer, readIndex, writeIndex);
            }

            // Start code + code + minimum payload + checksum, plus one byte of lookahead to
            // examine the byte after the checksum.
            uint messageSize = (uint)(CodeAndLengthSize + SyncCardMessageCodes.MinBytesInMessage(code) + CrcSize + 1);

            if (bytesInBuffer < messageSize)
            {
                uint missingBytes = messageSize - bytesInBuffer;
                if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, missingBytes))
                {
                    missingVariableLengthRecoveryFailures++;
                    return false;
                }
                bytesInBuffer = bytesInBuffer + missingBytes;
            }

            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer("    Min. message in buffer.", buffer, readIndex, writeIndex);
            }

            int bytesInMessage = 0;
            uint index = readIndex;
            byte checksum = 0;

            // Calc CRC cover min length
            for (int j = 0; j < SyncCardMessageCodes.MinBytesInMessage(code) + 2; j++)
            {
                checksum += buffer[index];
                Increment(ref index, BufferSize);
                bytesInMessage++;
            }

            // nextIndex points at the byte after the candidate checksum, the lookahead used to
            // confirm a frame boundary.
            uint nextIndex = index;
            Increment(ref nextIndex, BufferSize);


            // Increase bytes tested until either CRC (sum plus payload count, for the missing length byte) is valid or we exceeed max allowed body length
            while ((((byte)(checksum + bytesInMessage - 2) != buffer[index]) || ((buffer[nextIndex] != StartCode) && (!SyncCardMessageCodes.ValidRxMessageType(buffer[nextIndex]))))
                    && (messageSize < SyncCardMessageCodes.MaxBytesInMessage(code) + CodeAndLengthSize + CrcSize + 1))
            {
                messageSize++;

                // Each extension reads more bytes only when the ring does not yet hold the larger
                // candidate frame plus its lookahead byte.
                if (bytesInBuffer < messageSize)
                {
                    uint missingBytes = messageSize - bytesInBuffer;
                    if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, missingBytes))
                    {
                        missingVariableLengthRecoveryFailures++;
                        return false;
                    }
                    bytesInBuffer = bytesInBuffer + missingBytes;
                }
                checksum += buffer[index];
                Increment(ref index, BufferSize);
                Increment(ref nextIndex, BufferSize);
                bytesInMessage++;
            }
            trace.TraceEvent(TraceEventType.Information, 0, $"TryRecoverFromMissingLength: Completed {bytesInMessage} moves...");

            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer("    After looking for CRC: ", buffer, readIndex, writeIndex);
            }

            // Did we get a valid CRC?
            if ((byte)(checksum + bytesInMessage - 2) == buffer[index])
            {
                // Two bytes, the start code and the code, are excluded from bytesInMessage,
                // leaving the payload length.
                int newLength = bytesInMessage - 2;
                trace.TraceEvent(TraceEventType.Information, 0, $"TryRecoverFromMissingLength: Checksum matches! ({checksum:x2}) New length is {newLength:x2}");

                // The search above has already read the byte after the CRC

                if (bytesInBuffer < messageSize)
                {
                    uint missingBytes = messageSize - bytesInBuffer;
                    if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, missingBytes))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingVariableLength: Failed to read in bytes.");
                        missingVariableLengthRecoveryFailures++;
                        return false;
                    }
                    bytesInBuffer = bytesInBuffer + missingBytes;
                }

                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DumpCircularBuffer("    Checksum matches: ", buffer, readIndex, writeIndex);
                }

                // Compare CRC to STX or other valid message ID
                if ((buffer[nextIndex] == StartCode) || SyncCardMessageCodes.ValidRxMessageType(buffer[nextIndex]))
                {
                    uint lengthIndex = readIndex;
                    Advance(ref lengthIndex, 2, BufferSize);

                    // Writes the found length after the start code and code, moving payload and
                    // checksum up one.
                    ShiftRight(buffer, lengthIndex, (byte)newLength, writeIndex);

                    // Checksum byte moved up by one
                    Increment(ref index, BufferSize);

                    //Add extra byte at the end
                    Increment(ref writeIndex, BufferSize);
                    bytesInBuffer = bytesInBuffer + 1;

                    //Update message length
                    messageLength = (byte)newLength;

                    if (trace.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        DumpCircularBuffer("    After: ", buffer, readIndex, writeIndex);
                    }

                    return true;
                }
                trace.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingLength: Variable length: Snoop failed for " +
                    $"Message type {code:x2}. Byte after CRC was {buffer[nextIndex]:x2}");
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingLength: Variable length: Failed to find valid CRC. " +
                    $"Message type {code:x2}.");
            }
            missingVariableLengthRecoveryFailures++;
            return false;
        }

        /// <summary>
        /// Move buffer elements from insertIndex up to endIndex one byte to the right and write value at insertIndex.
        ///</summary>
        private void ShiftRight(byte[] buffer, uint insertIndex, byte value, uint endIndex)
        {
            // Walks backwards from the end so each byte is copied before its slot is overwritten;
            // all moves wrap around the ring.
            uint previous = endIndex;
            Decrement(ref previous, BufferSize);
            while (previous != insertIndex)
            {
                buffer[endIndex] = buffer[previous];
                Decrement(ref endIndex, BufferSize);
                Decrement(ref previous, BufferSize);
            }
            // Moves the byte at insertIndex itself, which the loop stops short of, before value
            // takes its place.
            buffer[endIndex] = buffer[previous];
            buffer[insertIndex] = value;
        }

        /// <summary>
        /// Thread entry point: runs ReceiveLoop, prints diagnostics when it ends normally, and on
        /// an exception closes an open connection before rethrowing if the process is set to
        /// terminate.
        /// </summary>
        private void ReceiverThread()
        {
            ThreadManager.Add();

            try
            {
                ReceiveLoop();

                // ReceiveLoop returns on shutdown or after a read failure closed the connection,
                // so the counters are dumped to show the state at exit.
                Show("RxThreadFinished ");
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Failed because: {0}", ex);
                try
                {
                    if (ConnectionOpen)
                    {
                        Show("RxThreadException ");
                        // Closing after a receive failure makes later SearchStream calls return
                        // null at once instead of waiting for replies that will never arrive.
                        Close();
                    }
                }
                catch (Exception ex2)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Trying to close after error failed because: {0}", ex2);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Steps an index one place around the ring, e.g. 255 becomes 0 when size is 256.
        /// </summary>
        private static void Increment(ref uint index, uint size)
        {
            index++;
            index %= size;
        }

        /// <summary>
        /// Decrementing 0 wraps the uint to 4294967295, and because 2^32 is a multiple of 256 the
        /// modulo gives 255, the correct previous ring slot for BufferSize.
        /// </summary>
        private static void Decrement(ref uint index, uint size)
        {
            index--;
            index %= size;
        }

        /// <summary>
        /// Moves an index count places around the ring, e.g. 250 advanced by 10 gives 260 % 256 =
        /// 4.
        /// </summary>
        private static void Advance(ref uint index, uint count, uint size)
        {
            index += count;
            index %= size;
        }
    }
}
