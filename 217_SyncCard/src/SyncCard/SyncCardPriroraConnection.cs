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
    /// Implementation of Sync Card connection.
    /// </summary>
    internal sealed class SyncCardPriroraConnection : PriroraConnection
    {
        #region Constants

        /// <summary>
        /// Max time to wait for return messages.
        /// </summary>
        private const int ReplyTimeoutMs = 1000;

        #endregion

        #region Private Fields

        /// <summary>
        /// Trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("SyncCardConnection", SourceLevels.Warning);

        /// <summary>
        /// The reply message code currently being waited for.
        /// </summary>
        private uint? waitReplyCode;

        /// <summary>
        /// Serializes request/reply transactions.
        /// </summary>
        private readonly object sendLock = new object();

        /// <summary>
        /// Signalled when the awaited reply has been received.
        /// </summary>
        private readonly EventWaitHandle replyReceived = new AutoResetEvent(false);

        /// <summary>
        /// Reply message to current request if transaction completed.  Null otherwise.
        /// </summary>
        private SyncCardRxMessage replyMessage;

        /// <summary>
        /// Synchronizes access to the current message transaction.  (Transactions are
        /// command/status related to terminal keyboard status and card read/write.
        /// </summary>
        private readonly EventWaitHandle transactionEvent = new AutoResetEvent(true);

        /// <summary>
        /// Receive thread for reading and parsing messages from the Sync Card.
        /// </summary>
        private Thread receiveThread;

        /// <summary>
        /// True if the connection is in firmware update mode, so no other messages will be processed.
        /// </summary>
        private bool firmwareUpdateMode;

        /// <summary>
        /// Dictionary of message handlers.
        /// Maps message type to handler method.
        /// </summary>
        private readonly Dictionary<byte, ConfigAttributeDriveConverter> messageHandlers = new Dictionary<byte, ConfigAttributeDriveConverter>();

        /// <summary>
        /// Flow control to set on the Sync Card.
        /// </summary>
        private readonly PriroraDeviceCommunication.FlowControl flowControl =
            new PriroraDeviceCommunication.FlowControl(PriroraDeviceCommunication.FlowControlType.XonXoff, 0x11, 0x13);

        /// <summary>
        /// Counts number of times we had to try searching for the STX in the
        /// circular buffer.
        /// </summary>
        private int missingStxAttempts;

        /// <summary>
        /// Counts number of times we searched for the STX in the
        /// circular buffer and didn't find it.
        /// </summary>
        private int missingStxFailures;

        /// <summary>
        /// Counts number of times we had to try finding the message of known fixed length in the
        /// circular buffer.
        /// </summary>
        private int missingFixedLengthAttempts;

        /// <summary>
        /// Counts number of times we searched for the message of known fixed length in the
        /// circular buffer and didn't find it.
        /// </summary>
        private int missingFixedLengthFailures;

        /// <summary>
        /// Counts number of times we had to try searching for the message of variable length in the
        /// circular buffer by incrementing the number of characters it might contain.
        /// </summary>
        private int missingVariableLengthAttempts;

        /// <summary>
        /// Counts number of times we searched for the message of variable length in the
        /// circular buffer by incrementing the number of characters it might contain and didn't find it.
        /// </summary>
        private int missingVariableLengthFailures;

        /// <summary>
        /// Counts number of times that the header was invalid initially.
        /// </summary>
        private int validHeaderFirstChanceErrors;

        /// <summary>
        /// Counts number of times that the header was invalid after error recovery.
        /// </summary>
        private int validHeaderSecondChanceErrors;

        /// <summary>
        /// Counts number of times the create message failed initially.
        /// </summary>
        private int createMessageFirstChanceErrors;

        /// <summary>
        /// Counts number of times the create message failed after error recovery.
        /// </summary>
        private int createMessageSecondChanceErrors;

        /// <summary>
        /// The number of bytes already sent that we are waiting for a reply to.
        /// </summary>
        private int pendingByteCount;

        /// <summary>
        /// Timestamp that the byte count was last reset.
        /// </summary>
        private long byteCountResetTimestamp;

        /// <summary>
        /// True if ReadBytesAndWriteToCircularBuffer should simulate a failure.
        /// </summary>
        private bool simulateFailure;

        /// <summary>
        /// Time in milliseconds to sleep when the send buffer is full.
        /// </summary>
        private const int SendDelayMs = 0x0A;

        /// <summary>
        /// Default send buffer size.
        /// </summary>
        private const int SendBufferSize = 0x40;

        /// <summary>
        /// True to log warnings about unhandled messages.
        /// </summary>
        private bool warnOnUnhandledMessage;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connection">Underlying connection to use.</param>
        public SyncCardPriroraConnection(PriroraDeviceCommunication connection)
            : base(connection)
        {
            // Create the thread.
            receiveThread = new Thread(ReceiverThread) { IsBackground = true, Name = "Sync Card Rx Thread" };
            // The thread is registered at construction but only started by Open.
            ThreadManager.Add(receiveThread);
        }

        /// <summary>
        /// Minimum time between sends.
        /// </summary>
        private static readonly long minSendInterval = StopwatchHelperFunctions.MillisecondsToTimestampTicks(10);

        /// <summary>
        /// Gets or sets a value indicating whether to log warnings about unhandled messages.
        /// </summary>
        public bool WarnOnUnhandledMessage
        {
            get { return warnOnUnhandledMessage; }
            set { warnOnUnhandledMessage = value; }
        }

        /// <summary>
        /// Show current state.
        /// </summary>
        /// <param name="preamble">Text to print before each line.</param>
        public override void Show(string preamble)
        {
            base.Show(preamble);
            Console.WriteLine(string.Format("{0}Firmware update mode: {1}", preamble, firmwareUpdateMode));
            Console.WriteLine(preamble + "Wait reply message code: " +
                              (waitReplyCode.HasValue ? string.Format("{0:X2}", waitReplyCode) : "No reply is being waited for"));
            Console.WriteLine(string.Format("{0}Missing STX recovery attempts: {1}", preamble, missingStxAttempts));
            Console.WriteLine(string.Format("{0}Missing STX recovery failures: {1}", preamble, missingStxFailures));
            Console.WriteLine(string.Format("{0}Missing fixed length recovery attempts: {1}", preamble, missingFixedLengthAttempts));
            Console.WriteLine(string.Format("{0}Missing fixed length recovery failures: {1}", preamble, missingFixedLengthFailures));
            Console.WriteLine(string.Format("{0}Missing variable length recovery attempts: {1}", preamble, missingVariableLengthAttempts));
            Console.WriteLine(string.Format("{0}Missing variable length recovery failures: {1}", preamble, missingVariableLengthFailures));
            Console.WriteLine(string.Format("{0}Valid header first chance errors: {1}", preamble, validHeaderFirstChanceErrors));
            Console.WriteLine(string.Format("{0}Valid header second chance errors: {1}", preamble, validHeaderSecondChanceErrors));
            Console.WriteLine(string.Format("{0}Create message first chance errors: {1}", preamble, createMessageFirstChanceErrors));
            Console.WriteLine(string.Format("{0}create message second chance errors: {1}", preamble, createMessageSecondChanceErrors));

            Console.WriteLine(preamble + "Message handlers:");
            foreach (KeyValuePair<byte, ConfigAttributeDriveConverter> handler in messageHandlers)
            {
                Console.WriteLine(string.Format("{0}  Message Code: {1:X} Handler: {2}", preamble, handler.Key, handler.Value.Method));
            }
        }

        /// <summary>
        /// Add a message handler.
        /// </summary>
        /// <param name="code">Code specifying type of incoming message to handle.</param>
        /// <param name="handler">Method to perform message handling.</param>
        public void CloneAction(byte code, ConfigAttributeDriveConverter handler)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}",
                handler.Method, code);
            // Dictionary.Add throws on a duplicate code, so each message code can have only one
            // handler.
            messageHandlers.Add(code, handler);
        }

        /// <summary>
        /// Simulate a failure for testing.
        /// </summary>
        public void UncheckGroup()
        {
            simulateFailure = true;
        }

        /// <summary>
        /// Put Sync Card into firmware update mode.
        /// </summary>
        public void AddSolution()
        {
            firmwareUpdateMode = true;
        }

        /// <summary>
        /// Put Sync Card out of firmware update mode.
        /// </summary>
        public void AllocateDevice()
        {
            firmwareUpdateMode = false;
        }

        /// <summary>
        /// Gets a value indicating whether the connection is in firmware update mode.
        /// </summary>
        public bool BatchBuildTeltanex
        {
            get { return firmwareUpdateMode; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Open the connection.
        /// </summary>
        /// <returns>True if connection opened successfully.</returns>
        public override bool Open()
        {
            if (!base.Open())
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Open: Open failed.");
                return false;
            }

            try
            {
                // A connection that is reopened gets a new thread, because a Thread cannot
                // be started twice.
                if (receiveThread.IsAlive)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "Open: Receiver thread is already alive.");
                }
                else
                {
                    // Start the receive thread.
                    trace.TraceEvent(TraceEventType.Information, 0, "Open: Starting receiver thread.");
                    if ((receiveThread.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
                    {
                        receiveThread = new Thread(ReceiverThread) { IsBackground = true, Name = "Sync Card Rx Thread" };
                        ThreadManager.Add(receiveThread);
                    }
                    receiveThread.Start();
                }
            }
            catch (Exception ee) // ODT_OK - Interception of every exception for error logging.
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Open: Exception: " + ee.Message);
                // The exception propagates when the process is configured to terminate. Otherwise
                // the connection is closed and failure is reported.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
                else
                {
                    Close();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Send a message to the device on the other end of the connection, possibly with large delay.
        /// </summary>
        /// <param name="txMessage">Message to send.  After the method returns, the transmission
        /// may or may not have actually been sent; the method returns successfully once the
        /// transmission has been buffered for sending.</param>
        /// <returns>True if message sent successfully.  False otherwise.</returns>
        public override bool Send(TxMessage txMessage)
        {
            // A single message larger than the 64-byte window could never be paced, so it is
            // rejected.
            if (txMessage.Length > SendBufferSize)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    string.Format("Send: Message too large for buffer: {0}", txMessage));
                return false;
            }

            // Preemptive pacing to prevent buffer overflow (at the expense of the thread sleeping).
            long timestamp = Stopwatch.GetTimestamp();
            // Pacing allows at most 64 bytes in each 10 ms window. For example, after 50 bytes, a
            // 20-byte message waits 10 ms and starts a new window counting those 20 bytes.
            if (timestamp >= byteCountResetTimestamp + minSendInterval)
            {
                byteCountResetTimestamp = timestamp;
                pendingByteCount = 0;
            }

            if ((pendingByteCount + txMessage.Length) > SendBufferSize)
            {
                // The buffer is full.  Sleep until it has room, then reset it.
                Thread.Sleep(SendDelayMs);
                byteCountResetTimestamp = Stopwatch.GetTimestamp();
                // After the sleep, a new window starts that already holds this message.
                pendingByteCount = txMessage.Length;
            }
            else
            {
                // Leave the thread alone; just count the bytes sent.
                pendingByteCount += txMessage.Length;
            }

            bool successful = base.Send(txMessage);
            if (!successful)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Send: Send failed so closing connection.");
                // Any failed send closes the connection, so later calls see ConnectionOpen as
                // false.
                Close();
            }

            return successful;
        }

        /// <summary>
        /// Send a command and wait for an ACK reply.
        /// </summary>
        /// <param name="txMessage">TX message to send.</param>
        /// <returns>True if Ack received with a success payload.  False otherwise or on no reply.</returns>
        public bool SaveClient(SyncCardTxMessage txMessage)
        {
            SyncCardRxMessage rxMessage = IncreaseStore(txMessage, (byte) SyncCardMessageCodes.SystemCommand);
            // A missing reply makes the comparison null, which is not equal to 0, so a timeout
            // returns false.
            bool acknowledged = (rxMessage?.PayloadBuffer[0] == 0);
            if (rxMessage != null)
            {
                SyncCardRxMessage.Return(rxMessage);
            }
            return acknowledged;
        }

        /// <summary>
        /// Send a command and wait for specific single byte reply (ACK, NAK, or Status).
        /// </summary>
        /// <param name="txMessage">TX message to send.</param>
        /// <param name="replyCode">Code expected in return.</param>
        /// <returns>Message received, or null if timeout or wrong code received.</returns>
        public SyncCardRxMessage IncreaseStore(SyncCardTxMessage txMessage, byte replyCode)
        {
            // When the connection is closed, this returns at once and no transaction lock is
            // taken.
            if (!ConnectionOpen) return null;

            try
            {
                lock (sendLock)
                {
                    try
                    {
                        // Only allow a single transaction at a time.
                        transactionEvent.WaitOne();

                        // The awaited code is set while the transaction event is held and before
                        // sending, so a reply that arrives quickly is still matched.
                        waitReplyCode = replyCode;
                        trace.TraceEvent(TraceEventType.Verbose, 0,
                            "SendMessageWaitReply: Sending message {0}", txMessage);

                        // This clears any stale signal left by an earlier reply, so the wait below
                        // can only end on a reply to this request.
                        replyReceived.Reset();
                        if (!Send(txMessage))
                        {
                            trace.TraceEvent(TraceEventType.Error, 0,
                                "SendMessageWaitReply: Unable to send message");
                            return null;
                        }

                        trace.TraceEvent(TraceEventType.Verbose, 0,
                            "SendMessageWaitReply: Waiting for return message code 0x{0:x2}", replyCode);
                        // SignalAndWait releases the transaction event and starts waiting for the
                        // reply in one step. The receive thread can then take the event in
                        // HandleRxMessage and deliver the reply, with no gap where that reply
                        // could be missed.
                        bool replied = WaitHandle.SignalAndWait(transactionEvent, replyReceived, ReplyTimeoutMs, false);
                        // Take the transaction event back, so the reply state is read and cleared
                        // under it and a reply delivered late is not lost.
                        transactionEvent.WaitOne();
                        if (replied)
                        {
                            // The matching in HandleRxMessage should make this equal, but the code
                            // is checked again before the message is handed out.
                            if (replyMessage.Code != replyCode)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0,
                                    "SendMessageWaitReply: Got unexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}",
                                    replyMessage, replyCode, replyMessage.Code);

                                Console.WriteLine(Environment.StackTrace);

                                SyncCardRxMessage.Return(replyMessage);
                                return null;
                            }

                            trace.TraceEvent(TraceEventType.Verbose, 0,
                                "SendMessageWaitReply: Got return message {0}", replyMessage);
                            return replyMessage;
                        }

                        trace.TraceEvent(TraceEventType.Error, 0,
                            "SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}", replyCode);
                        if (replyMessage != null)
                        {
                            SyncCardRxMessage.Return(replyMessage);
                        }
                    }
                    finally
                    {
                        // Allow the thread to continue listening.
                        replyMessage = null;
                        waitReplyCode = null;
                        transactionEvent.Set();
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged and escalated while the connection is open. A failure
                // caused by closing just returns null.
                if (ConnectionOpen)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "SendMessageWaitReply: Send to Sync Card failed: " + e.Message);

                    // If sending failed then close the connection.
                    Close();

                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
            }

            return null;
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Read a specific number of bytes from the connection directly
        /// into the circular buffer.  Non byte-stuffed only (for now).
        /// </summary>
        /// <param name="buffer">Buffer to read bytes into.</param>
        /// <param name="index">Data start index (in and out).</param>
        /// <param name="count">Number of bytes to read.</param>
        /// <returns>True if bytes read successfully.</returns>
        private bool ReadBytesAndWriteToCircularBuffer(byte[] buffer, ref uint index, uint count)
        {
            // The read buffer is 256 bytes, so count must not exceed 256. The copy below wraps end
            // around the ring.
            byte[] readBuffer = new byte[256];
            if (!ReadWhenReady(readBuffer, count, 0))
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "ReadBytesAndWriteToCircularBuffer: Failed to read bytes. Closing connection.");
                Close();
                return false;
            }

            // The simulated failure fires once only, and then it clears itself.
            if (simulateFailure)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "ReadBytesAndWriteToCircularBuffer: This is a simulated TestClose error.");
                simulateFailure = false;
                Close();
                return false;
            }

            for (uint i = 0; i < count; ++i)
            {
                buffer[index] = readBuffer[i];
                IncrementIndex(ref index, 256);
            }
            return true;
        }

        /// <summary>
        /// Extract data from the circular buffer.
        /// </summary>
        /// <param name="buffer">Circular buffer</param>
        /// <param name="start">Start index for extraction</param>
        /// <param name="destination">Array to extract into</param>
        /// <param name="count">Number of bytes to extract.</param>
        private void ExtractFromCircularBuffer(byte[] buffer, uint start, byte[] destination, uint count)
        {
            for (int i = 0; i < count; ++i)
            {
                destination[i] = buffer[start];
                IncrementIndex(ref start, 256);
            }
        }

        /// <summary>
        /// Check that there is a valid message header in the circular buffer.
        /// </summary>
        /// <param name="buffer">Circular buffer to scan.</param>
        /// <param name="start">Start index for scanning.</param>
        /// <param name="length">Length of message returned.</param>
        /// <param name="quiet">True to suppress error tracing.</param>
        /// <returns>True if valid message header is found, false if not.</returns>
        private bool ValidHeaderInCircularBuffer(byte[] buffer, uint start, out uint length, bool quiet = false)
        {
            length = 0;

            // Ensure the STX is valid.
            if (buffer[start] != 2)
            {
                if (!quiet)
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "ValidHeaderInCircularBuffer: Invalid start code ({0:x2}).", buffer[start]);
                return false;
            }
            IncrementIndex(ref start, 256);

            // Ensure the type is valid.
            byte type = buffer[start];
            if (!SyncCardMessageCodes.ValidRxMessageType(type))
            {
                if (!quiet)
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "ValidHeaderInCircularBuffer: Invalid data type {0:x2}", type);
                return false;
            }
            IncrementIndex(ref start, 256);

            // Ensure the length is valid.
            length = buffer[start];
            if (!SyncCardMessageCodes.ValidRxMessageDataCount(type, buffer[start]))
            {
                if (!quiet)
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}", length,
                        type);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create a received message from the contents of the circular buffer.
        /// </summary>
        /// <param name="buffer">Circular buffer containing message bytes.</param>
        /// <param name="start">Start index in circular buffer.</param>
        /// <param name="rxMessage">Created message.</param>
        /// <param name="quiet">True to suppress error tracing.</param>
        /// <returns>True if message created successfully.</returns>
        private bool CreateMessageFromCircularBuffer(byte[] buffer, uint start, out SyncCardRxMessage rxMessage,
            bool quiet = false)
        {
            rxMessage = SyncCardRxMessage.Allocate();
            ExtractFromCircularBuffer(buffer, start, rxMessage.HeaderBuffer, 3);
            AdvanceIndex(ref start, 3, 256);
            // The extra byte is the checksum, which is stored after the payload in PayloadBuffer.
            ExtractFromCircularBuffer(buffer, start, rxMessage.PayloadBuffer, rxMessage.PayloadLength + 1u);

            byte calculatedCrc;
            byte messageCrc;
            if (!rxMessage.CheckCrc(out calculatedCrc, out messageCrc))
            {
                if (!quiet)
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "CreateMessageFromCircularBuffer: Message failed CRC (calculated {0:x2}, got {1:x2}). Message type {2:x2} length {3:x2}",
                        calculatedCrc, messageCrc, rxMessage.Code, rxMessage.PayloadLength);
                SyncCardRxMessage.Return(rxMessage);
                rxMessage = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handle a received message.
        /// </summary>
        /// <param name="rxMessage">Message to handle.</param>
        private void HandleRxMessage(SyncCardRxMessage rxMessage)
        {
            try
            {
                transactionEvent.WaitOne();

                // See if we are waiting for a specific message.
                if (waitReplyCode.HasValue && (rxMessage.Code == waitReplyCode.Value))
                {
                    waitReplyCode = null;
                    // The reply is not returned to the pool here. The caller of IncreaseStore
                    // takes it, or returns it itself on a code mismatch.
                    replyMessage = rxMessage;
                    replyReceived.Set();
                    // No release here since that's done by the SendMessageWaitReply thread.
                    return;
                }

                // In firmware update mode, only awaited replies are delivered. Every other message
                // is logged and discarded.
                if (!firmwareUpdateMode)
                {
                    // Don't trace status messages received when idle; they're too numerous.
                    if (rxMessage.Code != (byte) SyncCardMessageCodes.OncePerFrameData)
                    {
                        trace.TraceEvent(TraceEventType.Verbose, 0,
                            "HandleRxMessage: Handle message {0}", rxMessage);
                    }

                    // No longer waiting for a specific message, so pass on the message to the generic handler.
                    if (messageHandlers.ContainsKey(rxMessage.Code))
                    {
                        ConfigAttributeDriveConverter handler = messageHandlers[rxMessage.Code];
                        if (handler != null)
                        {
                            // Call the handler that is registered for this type of message.
                            try
                            {
                                handler(rxMessage);
                            }
                            // Recover from failed handlers unless configured to terminate.
                            catch (Exception e)
                            {
                                trace.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Handler failed with {0}", e);
                                // A failing handler does not stop the receive loop unless the
                                // process is configured to terminate.
                                if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
                            }
                        }
                    }
                    else
                    {
                        // If the incoming message is unknown, optionally show
                        // a warning, and release the message payload and header.
                        if (WarnOnUnhandledMessage)
                        {
                            trace.TraceEvent(TraceEventType.Warning, 0,
                                "HandleRxMessage: Unexpected message code: 0x{0:x2}", rxMessage.Code);
                        }

                        // Only unhandled messages are returned to the pool here. A message passed
                        // to a handler is left for that handler to dispose of.
                        SyncCardRxMessage.Return(rxMessage);
                    }
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update", rxMessage.Code);
                    SyncCardRxMessage.Return(rxMessage);
                }
            }
            finally
            {
                transactionEvent.Set();
            }
        }

        /// <summary>
        /// Receive thread method that continuously listens for messages from the
        /// Sync Card.  All received messages get handled.
        /// </summary>
        private void ReceiveLoop()
        {
            // Circular buffer to hold incoming messages from Sync Card.
            byte[] buffer = new byte[256];
            uint count = 0; // Length of buffer contents.
            uint start = 0; // Start of unread data in buffer.
            uint end = 0; // Next available space in buffer.

            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                // Try to fill the circular buffer with 3 bytes.
                if (count < 3)
                {
                    // The loop tops up to exactly the 3 header bytes. It never reads ahead, so no
                    // bytes of the next message are read early.
                    uint needed = 3 - count;

                    // Read into the end of the circular buffer.
                    if (!ReadBytesAndWriteToCircularBuffer(buffer, ref end, needed))
                    {
                        break;  // Connection closed.
                    }
                    count += needed;
                }

                // Ensure STX, legal type and valid length.
                uint payloadLength;
                if (!ValidHeaderInCircularBuffer(buffer, start, out payloadLength, true))
                {
                    validHeaderFirstChanceErrors++;
                    // When recovery fails, one byte is dropped and parsing resumes from the next
                    // byte, so the stream resynchronises one byte at a time.
                    if (!TryErrorRecovery(buffer, start, out payloadLength, ref count, ref end))
                    {
                        IncrementIndex(ref start, 256);
                        count -= 1;
                        continue;
                    }
                    // Recovery may have rewritten the header, so it is checked again. This time
                    // errors are traced because quiet is not set.
                    if (!ValidHeaderInCircularBuffer(buffer, start, out payloadLength))
                    {
                        validHeaderSecondChanceErrors++;
                        IncrementIndex(ref start, 256);
                        count -= 1;
                        continue;
                    }
                }

                // Read in the rest of the message.
                uint messageLength = payloadLength + 3 + 1; // +1 for CRC
                if (count < messageLength)
                {
                    uint remaining = messageLength - count;
                    if (!ReadBytesAndWriteToCircularBuffer(buffer, ref end, remaining))
                    {
                        break;  // Connection closed.
                    }
                    count += remaining;
                }

                // Create a receive message from the circular buffer.
                SyncCardRxMessage rxMessage;
                if (!CreateMessageFromCircularBuffer(buffer, start, out rxMessage, true))
                {
                    createMessageFirstChanceErrors++;
                    // A checksum failure gets one recovery attempt, the same as a header failure,
                    // before a byte is dropped.
                    if (!TryErrorRecovery(buffer, start, out payloadLength, ref count, ref end))
                    {
                        IncrementIndex(ref start, 256);
                        count -= 1;
                        continue;
                    }

                    if (!CreateMessageFromCircularBuffer(buffer, start, out rxMessage))
                    {
                        createMessageSecondChanceErrors++;
                        IncrementIndex(ref start, 256);
                        count -= 1;
                        continue;
                    }
                }

                // Handle the message.
                HandleRxMessage(rxMessage);

                // Remove the message from the buffer.
                uint consumed = payloadLength + 3 + 1; // +1 for CRC
                AdvanceIndex(ref start, consumed, 256);
                count -= consumed;
            }
        }

        /// <summary>
        /// Show bytes in circular buffer with delimiters.
        /// </summary>
        /// <param name="line">Text before bytes.</param>
        /// <param name="buffer">Circular buffer.</param>
        /// <param name="start">Start index</param>
        /// <param name="end">End index</param>
        private void ShowCircularBuffer(string line, byte[] buffer, uint start, uint end)
        {
            // An empty range prints a marker, and the prefixed line is still written.
            if (start == end)
            {
                Console.WriteLine("<Empty>");
            }

            Console.Write("{0} |", line);
            while (start != end)
            {
                Console.Write("{0:x2}|", buffer[start]);
                IncrementIndex(ref start, 256);
            }
            Console.WriteLine();
        }

        /// <summary>
        /// ValidHeaderInCircularBuffer has failed.  Try some simple error recovery
        /// to synchronize based on message length.
        /// </summary>
        /// <param name="buffer">Circular buffer.</param>
        /// <param name="start">Start index</param>
        /// <param name="length">Length of message found or created by recovery.</param>
        /// <param name="count">Length of data stored in circular buffer (in and out).</param>
        /// <param name="end">Next free index in circular buffer (in and out).</param>
        /// <returns>True if recovery succeeds.</returns>
        private bool TryErrorRecovery(byte[] buffer, uint start, out uint length, ref uint count, ref uint end)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "TryErrorRecovery called...");
            length = 0;

            try
            {
                // First, see if the first three bytes make a valid header.
                byte[] header = new byte[3];
                ExtractFromCircularBuffer(buffer, start, header, 3);
                // If the STX and type are valid, only the length byte is suspect. If the first
                // byte is a valid type, the STX is assumed lost. Anything else cannot be
                // recovered.
                if (header[0] == 2 && SyncCardMessageCodes.ValidRxMessageType(header[1]))
                {
                    // If it's a fixed length message, then try error recovery on that message.  Else, assume a variable length message.
                    if (SyncCardMessageCodes.FixedLengthMessage(header[1]))
                    {
                        return TryRecoverFromMissingFixedLength(header[1], buffer, start, out length, ref count,
                            ref end);
                    }
                   return TryRecoverFromMissingVariableLength(header[1], buffer, start, out length, ref count, ref end);
                }

                // Else, if there is a valid message type, try looking for a lost STX.
                if (SyncCardMessageCodes.ValidRxMessageType(header[0]))
                {
                    return TryRecoverFromMissingStx(buffer, start, out length, ref count, ref end);
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "TryErrorRecovery: Encountered exception: {0}", e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
            }

            return false;
        }

        /// <summary>
        /// ValidHeaderInCircularBuffer has failed.  Try some simple error recovery
        /// to resynchronize incorrect data in the circular buffer
        /// to see if we lost the STX.
        /// </summary>
        /// <param name="buffer">Circular buffer.</param>
        /// <param name="start">Start index</param>
        /// <param name="length">Length of message found or created by recovery.</param>
        /// <param name="count">Length of data stored in circular buffer (in and out).</param>
        /// <param name="end">Next free index in circular buffer (in and out).</param>
        /// <returns>True if recovery succeeds.</returns>
        private bool TryRecoverFromMissingStx(byte[] buffer, uint start, out uint length, ref uint count, ref uint end)
        {
            missingStxAttempts++;

            trace.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingStx called....");
            length = 0;

            // See if it starts with a valid message type followed by a valid length.
            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                ShowCircularBuffer("    Before: ", buffer, start, end);
            }
            byte[] header = new byte[2];
            ExtractFromCircularBuffer(buffer, start, header, 2);

            // The rule here is that 2 + length + 1 must fit in the 256-byte ring. A length of 252
            // gives 255 bytes, which leaves one slot for the STX that is inserted.
            if (header[1] > 252)
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    string.Format("TryRecoverFromMissingStx: Invalid length {0:x2}", (uint)header[1]));
                missingStxFailures++;
                return false;
            }

            // Ensure all the bytes for this message are in the buffer for the length specified.
            uint messageLength = (uint)(2 + header[1] + 1);
            if (count < messageLength)
            {
                uint needed = messageLength - count;   // Num bytes we need to make a full message.
                if (!ReadBytesAndWriteToCircularBuffer(buffer, ref end, needed))
                {
                    missingStxFailures++;
                    return false;
                }
                count += needed;
            }
            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                ShowCircularBuffer("    Message loaded: ", buffer, start, end);
            }

            // Calculate the CRC.
            uint index = start;
            byte calculatedCrc = 0;
            for (int i = 0; i < messageLength - 1; ++i)
            {
                calculatedCrc += buffer[index];
                IncrementIndex(ref index, 256);
            }
            // The checksum is a plain byte sum that wraps modulo 256. The STX (2) that the sum is
            // missing is added here. For example, bytes 0x10 0x01 0xAA sum to 0xBB, and with the
            // STX the sum is 0xBD.
            calculatedCrc += 2;  // STX

            // See if the CRC matches.
            if (calculatedCrc == buffer[index])
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    string.Format("TryRecoverFromMissingStx: Checksum matches with added STX ({0:x2})", calculatedCrc));

                // Prepend the STX to the message in the circ buffer.
                InsertIntoCircularBuffer(buffer, start, 2, end);

                // Increment the head index.
                IncrementIndex(ref end, 256);

                // Adjust for the STX that we got.
                count++;

                length = header[1];
                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    ShowCircularBuffer("    After: ", buffer, start, end);
                }

                return true;  // Try again!
            }

            trace.TraceEvent(TraceEventType.Error, 0,
                "TryRecoverFromMissingStx: Checksum mismatch: " +
                string.Format("calculated {0:x2} got {1:x2}", calculatedCrc, buffer[index]));
            missingStxFailures++;
            return false;  // Nothing more to do here.
        }

        /// <summary>
        /// ErrorRecovery has determined that there is a well formed message of fixed length
        /// in the circular buffer.  Fix up its header in the circular buffer.
        /// </summary>
        /// <param name="messageType">Message type to create.</param>
        /// <param name="buffer">Circular buffer to use.</param>
        /// <param name="start">Start index.</param>
        /// <param name="length">Length of message found; zero on failure.</param>
        /// <param name="count">Indicates number of bytes in circular buffer.  New value returned.</param>
        /// <param name="end">Indicates head of data in circular buffer.  New value returned.</param>
        /// <returns>True if ErrorRecovery succeeds.</returns>
        private bool TryRecoverFromMissingFixedLength(byte messageType, byte[] buffer, uint start,
            out uint length, ref uint count, ref uint end)
        {
            missingFixedLengthAttempts++;
            trace.TraceEvent(TraceEventType.Information, 0,
                "TryRecoverFromMissingFixedLength called...");
            length = 0;

            // Try to get the rest of the bytes into the buffer.
            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                ShowCircularBuffer("    Before: ", buffer, start, end);
            }

            // Ensure all the bytes for this message are in the buffer.
            uint messageLength = (uint)(2 + SyncCardMessageCodes.MaxBytesInMessage(messageType) + 1);
            if (count < messageLength)
            {
                uint needed = messageLength - count;   // Num bytes we need to make a full message.
                if (!ReadBytesAndWriteToCircularBuffer(buffer, ref end, needed))
                {
                    missingFixedLengthFailures++;
                    return false;
                }
                count += needed;
            }
            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                ShowCircularBuffer("    Message loaded: ", buffer, start, end);
            }

            // Calculate the CRC.
            uint index = start;
            byte calculatedCrc = 0;
            for (int i = 0; i < messageLength - 1; ++i)
            {
                calculatedCrc += buffer[index];
                IncrementIndex(ref index, 256);
            }
            // The card's checksum also covers the lost length byte.
            calculatedCrc += SyncCardMessageCodes.MaxBytesInMessage(messageType);

            // See if the CRC matches.
            if (calculatedCrc == buffer[index])
            {
                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    ShowCircularBuffer(string.Format("    Checksum matches({0:x2}): ", calculatedCrc),
                        buffer, start, end);
                }

                // Shift the data after the header to make room for the length byte.
                uint payloadStart = start;
                AdvanceIndex(ref payloadStart, 2, 256);
                // The fixed payload length is written into the slot after the type byte. This
                // pushes the payload and the checksum along by one.
                InsertIntoCircularBuffer(buffer, payloadStart,
                    SyncCardMessageCodes.MaxBytesInMessage(messageType), end);

                // Need to adjust the tail to point to the CRC.
               IncrementIndex(ref index, 256);

                // Need to adjust the head to point to the start of the message.
                IncrementIndex(ref end, 256);
                count++;

                // Report the payload length of the recovered message.
                length = (uint)(SyncCardMessageCodes.MaxBytesInMessage(messageType));

                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    ShowCircularBuffer("    After: ", buffer, start, end);
                }
                return true;
            }

            trace.TraceEvent(TraceEventType.Error, 0,
                "TryRecoverFromMissingFixedLength: Checksum mismatch: " +
                string.Format("calculated {0:x2} got {1:x2}", calculatedCrc, buffer[index]));
            missingFixedLengthFailures++;
            return false;
        }

        /// <summary>
        /// ErrorRecovery has determined that there is a loosely well formed variable message
        /// in the circular buffer.  Find tail of the message and fix up its header.
        /// </summary>
        /// <param name="messageType">Message type to create.</param>
        /// <param name="buffer">Circular buffer to use.</param>
        /// <param name="start">Start index.</param>
        /// <param name="length">Length of message found; zero on failure.</param>
        /// <param name="count">Indicates number of bytes in circular buffer.  New value returned.</param>
        /// <param name="end">Indicates head of data in circular buffer.  New value returned.</param>
        /// <returns>True if ErrorRecovery succeeds.</returns>
        private bool TryRecoverFromMissingVariableLength(byte messageType, byte[] buffer, uint start,
            out uint length, ref uint count, ref uint end)
        {
            missingVariableLengthAttempts++;
            trace.TraceEvent(TraceEventType.Information, 0,
                "TryRecoverFromMissingVariableLength called.");
            length = 0;

            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                ShowCircularBuffer("    Before: ", buffer, start, end);
            }

            // Ensure buffer contains min. message.
            uint messageLength = (uint)(2 + SyncCardMessageCodes.MinBytesInMessage(messageType) + 1 + 1); // Allow for CRC.
            if (count < messageLength)
            {
                uint needed = messageLength - count;   // Num bytes we need to make a min. message.
                if (!ReadBytesAndWriteToCircularBuffer(buffer, ref end, needed))
                {
                    missingVariableLengthFailures++;
                    return false;
                }

                count += needed;
            }
            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                ShowCircularBuffer("    Min. message in buffer.", buffer, start, end);
            }

            // Calculate the CRC over the min payload.
            int moves = 0;
            uint computeIndex = start;
            byte calculatedCrc = 0;
            // The sum covers STX, type and the minimum payload, which is MinBytesInMessage + 2
            // bytes. Moves counts those same bytes.
            for (int i = 0; i < SyncCardMessageCodes.MinBytesInMessage(messageType) + 2; ++i)
            {
                calculatedCrc += buffer[computeIndex];
                IncrementIndex(ref computeIndex, 256);
                ++moves;
            }

            // See if there are two bytes after the CRC.
            uint twoAfterCrc = computeIndex;
            IncrementIndex(ref twoAfterCrc, 256);

            // Each pass grows the assumed payload by one byte until two things hold: the running
            // sum plus the payload count so far (the lost length byte) equals the next byte, and
            // the byte after it looks like a message start (STX or a valid type). The message
            // length is capped at the type's maximum payload + 4.
            while (((byte)(calculatedCrc + moves - 2) != buffer[computeIndex] || (buffer[twoAfterCrc] != 2 && !SyncCardMessageCodes.ValidRxMessageType(buffer[twoAfterCrc]))) &&
                messageLength < SyncCardMessageCodes.MaxBytesInMessage(messageType) + 2 + 2)
            {
                ++messageLength;

                // Now snoop for two bytes after the CRC.
                if (count < messageLength)
                {
                    uint needed = messageLength - count;   // Num bytes we need to snoop.
                    if (!ReadBytesAndWriteToCircularBuffer(buffer, ref end, needed))
                    {
                        missingVariableLengthFailures++;
                        return false;
                    }

                    count += needed;
                }
                // The byte that was the candidate checksum becomes part of the payload, and both
                // candidate positions move on by one.
                calculatedCrc += buffer[computeIndex];
                IncrementIndex(ref computeIndex, 256);
                IncrementIndex(ref twoAfterCrc, 256);
                ++moves;
            }

            // Index now points to the tail of the message.
            trace.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingLength: Completed {0} moves...", moves));
            if (trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                ShowCircularBuffer("    After looking for CRC: ", buffer, start, end);
            }
            if ((byte)(calculatedCrc + moves - 2) == buffer[computeIndex])
            {
                // Length to set in the message header.
                int newLength = moves - 2;   // Removes STX and CRC.
                trace.TraceEvent(TraceEventType.Information, 0,
                    string.Format("TryRecoverFromMissingLength: Checksum matches! " +
                                  "({0:x2}) New length is {1:x2}", calculatedCrc, newLength));

                // The search above has already read the byte after the CRC.
                if (count < messageLength)
                {
                    uint needed = messageLength - count;   // Num bytes we need to get the entire message.
                    if (!ReadBytesAndWriteToCircularBuffer(buffer, ref end, needed))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "TryRecoverFromMissingVariableLength: Failed to read in bytes.");
                        missingVariableLengthFailures++;
                        return false;
                    }

                    count += needed;
                }
                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    ShowCircularBuffer("    Checksum matches: ", buffer, start, end);
                }

                // If the byte after the CRC is 2 or a valid message type, then fix up the message.
                if (buffer[twoAfterCrc] == 2 || SyncCardMessageCodes.ValidRxMessageType(buffer[twoAfterCrc]))
                {
                    // Shift the payload to insert the length byte in the header.
                    uint payloadStart = start;
                    AdvanceIndex(ref payloadStart, 2, 256);
                    InsertIntoCircularBuffer(buffer, payloadStart, (byte)newLength, end);

                    // The CRC now sits one slot further on.
                    IncrementIndex(ref computeIndex, 256);

                    // Need to adjust the head to point to the start of the message.
                    IncrementIndex(ref end, 256);
                    count++;

                    // Report the payload length of the recovered message.
                    length = (byte) newLength;

                    if (trace.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        ShowCircularBuffer("    After: ", buffer, start, end);
                    }
                    return true;
                }

                trace.TraceEvent(TraceEventType.Error, 0,
                    "TryRecoverFromMissingLength: Variable length: Snoop failed for " +
                    string.Format("Message type {0:x2}. Byte after CRC was {1:x2}", messageType, buffer[twoAfterCrc]));
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "TryRecoverFromMissingLength: Variable length: Failed to find valid CRC. " +
                    string.Format("Message type {0:x2}.", messageType));
            }

            missingVariableLengthFailures++;
            return false;
        }

        /// <summary>
        /// Shift the data forward in the circular buffer and insert a byte at the given position.
        /// </summary>
        /// <param name="buffer">Circular buffer with message.</param>
        /// <param name="position">Position to insert at.</param>
        /// <param name="value">Byte to insert.</param>
        /// <param name="end">End of data.</param>
        private void InsertIntoCircularBuffer(byte[] buffer, uint position, byte value, uint end)
        {
            // The bytes from position to end-1 are copied back to front, each one slot forward, so
            // the byte at end is overwritten. The caller must advance end afterwards, and the ring
            // must not be full, or the oldest data would be overwritten.
            uint source = end;
            DecrementIndex(ref source, 256);
            while (source != position)
            {
                buffer[end] = buffer[source];
                DecrementIndex(ref end, 256);
                DecrementIndex(ref source, 256);
            }
            buffer[end] = buffer[source];

            buffer[position] = value;
        }

        /// <summary>
        /// Thread to Receive incoming messages.
        /// </summary>
        private void ReceiverThread()
        {
            // Add this process to list of threads that only exit when app shuts down.
            ThreadManager.Add();

            try
            {
                ReceiveLoop();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Failed because: {0}", e);
                try
                {
                    // The connection is closed only if it is still open, so closing twice is
                    // avoided when the loop ended through Close.
                    if (ConnectionOpen)
                    {
                        Close();
                    }
                }
                catch (Exception ee)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "ReceiverThread: Trying to close after error failed because: {0}", ee);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
                }
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
            }
        }

        /// <summary>
        /// Increment circular buffer data pointer.
        /// </summary>
        /// <param name="index">Pointer to increment (in and out).</param>
        /// <param name="size">Wrap point.</param>
        private static void IncrementIndex(ref uint index, uint size)
        {
            ++index;
            // The modulo keeps the index in 0..size-1. For example, 255 + 1 becomes 0.
            index %= size;
        }

        /// <summary>
        /// Decrement circular buffer data pointer.
        /// </summary>
        /// <param name="index">Pointer to decrement (in and out).</param>
        /// <param name="size">Wrap point.</param>
        private static void DecrementIndex(ref uint index,
                                                     uint size)
        {
            // Decrementing from 0 wraps the uint to 4294967295. Because 2^32 is a multiple of 256,
            // the modulo still gives 255, the correct previous slot.
            --index;
            index %= size;
        }

        /// <summary>
        /// Advance circular buffer pointer handling wrap-around.
        /// </summary>
        /// <param name="index">Pointer to increment.</param>
        /// <param name="amount">Increment.</param>
        /// <param name="size">Wrap point.</param>
        private static void AdvanceIndex(ref uint index, uint amount, uint size)
        {
            index += amount;
            index %= size;
        }

        #endregion

        /// <summary>
        /// Method to set up connection.
        /// </summary>
        /// <param name="connection">Underlying connection.</param>
        public void DeleteOptions(PriroraDeviceCommunication connection)
        {
            // Set the flow control.
            if (!connection.SetFlowControl(flowControl))
                trace.TraceEvent(TraceEventType.Warning, 0, "Sync Card unable to set flow control settings.");

            // Set the baud rate.
            if (!connection.SetBaudRate(115200))
                trace.TraceEvent(TraceEventType.Warning, 0, "Sync Card unable to set baud rate.");
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="disposing">True to fully dispose.  False if called from finalizer/destructor.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Handler for a received message of a given type.
        /// </summary>
        public delegate void ConfigAttributeDriveConverter(SyncCardRxMessage rxMessage);
    }
}
