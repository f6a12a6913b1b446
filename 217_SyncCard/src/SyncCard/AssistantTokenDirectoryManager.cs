using PRIRORA.SerialFramework;
using PRIRORA.Severity;
using PRIRORA.ValdaRio;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace SyncCard
{
    internal sealed class AssistantTokenDirectoryManager : PRIRORA.ValdaRio.PriroraConnection 
    {
        /// <summary>
        /// The time in milliseconds to wait for a message to return in answer.
        /// </summary>
        private const int replyTimeout = 1000;

        /// <summary>
        /// Handle to the event that signals when the requested message has been returned
        /// </summary>
        private readonly EventWaitHandle replyReceived = new AutoResetEvent(false);

        /// <summary>
        /// Handle to the event that signals when the requested message function is available.
        /// </summary>
        private readonly EventWaitHandle handlerAvailable = new AutoResetEvent(true);

        /// <summary>
        /// The received message being waited on
        /// </summary>
        private uint? waitReplyCode;

        /// <summary>
        /// The requested delayed message if returned is assigned to this handle.
        /// </summary>
        private PRIRORA.SyncCard.SyncCardRxMessage replyMessage;

        /// <summary>
        /// True when in firmware update mode.
        /// </summary>
        private bool firmwareUpdateMode;

        /// <summary>
        /// The thread object for the static receiver thread method
        /// </summary>
        private readonly Thread receiverThread;

        /// <summary>
        /// Synchronization object for object lock
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// Count of the number of times an attempt was made to recover from a missing STX byte.
        /// </summary>
        private int missingStxAttempts = 0;

        /// <summary>
        /// Count of the number of times an attempt was made to recover from a missing STX byte failed.
        /// </summary>
        private int missingStxFailures = 0;

        /// <summary>
        /// Count of the number of times an attempt was made to recover from a missing length for a fixed length message.
        /// </summary>
        private int missingFixedLengthAttempts = 0;

        /// <summary>
        /// Count of the number of times an attempt was made to recover from a missing length for a fixed length message failed.
        /// </summary>
        private int missingFixedLengthFailures = 0;

        /// <summary>
        /// Count of the number of times an attempt was made to recover from a missing length for a variable length message.
        /// </summary>
        private int missingVariableLengthAttempts = 0;

        /// <summary>
        /// Count of the number of times an attempt was made to recover from a missing length for a variable length message failed.
        /// </summary>
        private int missingVariableLengthFailures = 0;

        /// <summary>
        /// Count of the number of times a 0x02 was found with an invalid message header.
        /// </summary>
        private int validHeaderFirstChanceErrors = 0;

        /// <summary>
        /// Count of the number of times a 0x02 was found with an invalid message header encountered more than once.
        /// </summary>
        private int validHeaderSecondChanceErrors = 0;

        /// <summary>
        /// Count of the number of times a valid header was found but the message can't be created.
        /// </summary>
        private int createMessageFirstChanceErrors = 0;

        /// <summary>
        /// Count of the number of times a valid header was found but the message can't be created encountered more than once.
        /// </summary>
        private int createMessageSecondChanceErrors = 0;

        /// <summary>
        /// The collection of message handlers for device messages.
        /// </summary>
        private readonly Dictionary<byte, AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager> rxMessageHandlers
            = new Dictionary<byte, AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager>();

        /// <summary>
        /// True to simulate a Commit() failure.
        /// </summary>
        private bool simulateCommitError = false;
        /// <summary>
        /// These fields are the start timestamp, in Stopwatch ticks, and the byte count of the
        /// current transmit window used by Send.
        /// </summary>
        private long sendWindowStart;
        private int sendWindowBytes;

        /// <summary>
        /// The delegate that is invoked to handle return messages
        /// </summary>
        /// <param name="rxMessage">The returned message</param>
        public delegate void ActivityInvokerDirectoryManager(SyncCardRxMessage rxMessage);

        /// <summary>
        /// Class constructor
        /// </summary>
        public AssistantTokenDirectoryManager(PriroraDeviceCommunication device)
            : base(device)
        {
            // Create the receive thread object here since Close can be called past this point..
            this.receiverThread = new Thread(this.ReceiverThread);

            // Mark the thread a background thread. This ensures that if the process exits
            // without shutting down the card, the thread won't prevent the process from
            // ending.
            this.receiverThread.IsBackground = true;

            // This name is used in the logger utility..
            this.receiverThread.Name = "Sync Card Rx Thread";

            // Tell the thread manager about the receiver thread so it can be monitored.
            ThreadManager.Add(this.receiverThread);
        }

        #region Connection Protocol Messages

        /// <summary>
        /// Control class logging.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SyncCardConnection", SourceLevels.Warning);

        #endregion Constructor

        #region Properties

        /// <summary>
        /// The length of time between master transmissions.
        /// </summary>
        private static readonly long sendWindowTicks = StopwatchHelperFunctions.MillisecondsToTimestampTicks(10);

        /// <summary>
        /// Gets or sets true to create a warning message when there is no handler for an incoming message code.
        /// </summary>
        public bool WarnOnUnhandledMessage
        {
            get { return this.warnOnUnhandledMessage; }
            set { this.warnOnUnhandledMessage = value; }
        }

        /// <summary>
        /// True if the card is in firmware updater mode.
        /// </summary>
        public bool AllocateServer
        {
            get { return this.firmwareUpdateMode; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Outputs information about the instance to the console.
        /// </summary>
        /// <param name="preamble">A string to use before each line of output.</param>
        public override void Show(string preamble)
        {
            base.Show(preamble);
            Console.WriteLine(string.Format("{0}Firmware update mode: {1}", preamble, this.firmwareUpdateMode));
            Console.WriteLine(preamble + "Wait reply message code: "
                + (null == this.waitReplyCode ? "No reply is being waited for" : string.Format("{0:X2}", this.waitReplyCode)));
            Console.WriteLine(string.Format("{0}Missing STX recovery attempts: {1}", preamble, this.missingStxAttempts));
            Console.WriteLine(string.Format("{0}Missing STX recovery failures: {1}", preamble, this.missingStxFailures));
            Console.WriteLine(string.Format("{0}Missing fixed length recovery attempts: {1}", preamble, this.missingFixedLengthAttempts));
            Console.WriteLine(string.Format("{0}Missing fixed length recovery failures: {1}", preamble, this.missingFixedLengthFailures));
            Console.WriteLine(string.Format("{0}Missing variable length recovery attempts: {1}", preamble, this.missingVariableLengthAttempts));
            Console.WriteLine(string.Format("{0}Missing variable length recovery failures: {1}", preamble, this.missingVariableLengthFailures));
            Console.WriteLine(string.Format("{0}Valid header first chance errors: {1}", preamble, this.validHeaderFirstChanceErrors));
            Console.WriteLine(string.Format("{0}Valid header second chance errors: {1}", preamble, this.validHeaderSecondChanceErrors));
            Console.WriteLine(string.Format("{0}Create message first chance errors: {1}", preamble, this.createMessageFirstChanceErrors));
            Console.WriteLine(string.Format("{0}create message second chance errors: {1}", preamble, this.createMessageSecondChanceErrors));
            Console.WriteLine(preamble + "Message handlers:");
            foreach (KeyValuePair<byte, AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager> kvp in this.rxMessageHandlers)
            {
                Console.WriteLine(string.Format("{0}  Message Code: {1:X} Handler: {2}", preamble, kvp.Key, kvp.Value.Method));
            }
        }

        /// <summary>
        /// Adds an incoming (receive) message handler.
        /// </summary>
        /// <param name="code">The message code to be handled</param>
        /// <param name="handler">The handler for the message code.</param>
        public void EditSelection(byte code, AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager handler)
        {
            AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Verbose, 0, "AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}", handler.Method, code);
            // Dictionary.Add throws if the code already has a handler, so each code can have only
            // one handler.
            this.rxMessageHandlers.Add(code, handler);
        }

        /// <summary>
        /// Simulates a commit error.
        /// </summary>
        public void SplitIcon()
        {
            this.simulateCommitError = true;
        }

        /// <summary>
        /// Sets firmware update mode.
        /// </summary>
        public void ExtractMemory()
        {
            this.firmwareUpdateMode = true;
        }

        /// <summary>
        /// Clears the firmware update mode flag.
        /// </summary>
        public void ResolveEditor()
        {
            this.firmwareUpdateMode = false;
        }

        /// <summary>
        /// Open the connection and start the receiver thread.
        /// </summary>
        /// <return>True on success. False otherwise.</return>
        public override bool Open()
        {
            // Try to open the connection
            if (!base.Open())
            {
                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "Open: Open failed.");
                return false;
            }

            // Try to start the receiver thread;
            try
            {
                // A Thread object can only be started once. Reopening after Close leaves a live
                // thread running, and this branch only logs.
                if (this.receiverThread.IsAlive)
                {
                    // The thread is already alive...
                    AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Warning, 0, "Open: Receiver thread is already alive.");
                }
                else
                {
                    AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Information, 0, "Open: Starting receiver thread.");
                    this.receiverThread.Start();
                }
            }
            catch (Exception ex)
            {
                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "Open: Exception: " + ex.Message);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
                else
                {
                    // The base connection was opened above, so a failed thread start closes it
                    // again.
                    this.Close();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Send a message to the Sync Card.
        /// </summary>
        /// <param name="txMessage">The message to be sent</param>
        /// <return>True on success. False otherwise.</return>
        public override bool Send(TxMessage txMessage)
        {
            // A message larger than the whole window could never fit, so it is refused and the
            // connection is left open.
            if (txMessage.Length > AssistantTokenDirectoryManager.maxBytesPerWindow)
            {
                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, string.Format("Send: Message too large for buffer: {0}", txMessage));
                return false;
            }

            // The number of bytes sent within a short time window is counted. When a message
            // would overflow the window, a short sleep gives the Sync Card time to handle the
            // data before more is sent.
            long currentPosition = Stopwatch.GetTimestamp();
            // Window rule: at most maxBytesPerWindow, which is 64, bytes per sendWindowTicks,
            // which is 10 ms. Once the window has expired, a new one starts at the current time.
            if (currentPosition >= this.sendWindowStart + AssistantTokenDirectoryManager.sendWindowTicks)
            {
                this.sendWindowStart = currentPosition;
                this.sendWindowBytes = 0;
            }

            // For example, with 60 bytes already sent in this window, a 10-byte message sleeps for
            // sendDelay, which is 10 ms. It then starts a new window counting 10 bytes.
            if (this.sendWindowBytes + txMessage.Length > AssistantTokenDirectoryManager.maxBytesPerWindow)
            {
                Thread.Sleep(AssistantTokenDirectoryManager.sendDelay);
                this.sendWindowStart = Stopwatch.GetTimestamp();
                this.sendWindowBytes = txMessage.Length;
            }
            else
            {
                this.sendWindowBytes += txMessage.Length;
            }

            // Send the message. On failure close the connection...
            bool sentOk = base.Send(txMessage);
            if (!sentOk)
            {
                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "Send: Send failed so closing connection.");
                // After a send failure, close the connection.
                this.Close();
            }

            // Return now.
            return sentOk;
        }

        /// <summary>
        /// Sends a message, waits for the 0xFF reply and checks its result.
        /// </summary>
        /// <param name="txMessage">The message containing parameters. Caller owns it.</param>
        /// <returns>True if the first payload byte of the reply is zero.</returns>
        public bool EnableOutline(SyncCardTxMessage txMessage)
        {
            // If no reply arrives, the null-conditional gives null, and null compares unequal to
            // 0, so the result is false.
            SyncCardRxMessage reply = this.BatchBuildDisk(txMessage, 0xff);
            byte? returnCode = reply?.PayloadBuffer[0];
            if (reply != null)
            {
                SyncCardRxMessage.Return(reply);
            }
            // No reply counts as failure.
            return returnCode == 0;
        }

        /// <summary>
        /// Sends a message and waits for the return message to come back.
        /// </summary>
        /// <param name="txMessage">The message to send.</param>
        /// <param name="returnCode">The reply message code being waited for.</param>
        /// <returns>The reply message, or null if none arrived.</returns>
        public PRIRORA.SyncCard.SyncCardRxMessage BatchBuildDisk(PRIRORA.SyncCard.SyncCardTxMessage txMessage, byte returnCode)
        {
            // A closed connection returns null without sending anything or waiting.
            if (false == base.ConnectionOpen)
            {
                // Connection is closed. Done.
                return null;
            }

            try
            {
                lock (this.syncObject)
                {
                    try
                    {
                        // Wait on this event to ensure only one transmitter at a time.
                        this.handlerAvailable.WaitOne();

                        // Remember the reply code being waited for.
                        this.waitReplyCode = returnCode;
                        AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Sending message {0}", txMessage);

                        // Try to send the message and wait for the return.
                        this.replyReceived.Reset();
                        if (!this.Send(txMessage))
                        {
                            AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Unable to send message");
                            return null;
                        }

                        AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Verbose, 0,
                            "SendMessageWaitReply: Waiting for return message code 0x{0:x2}", returnCode);

                        // Release the handler event so the receiver thread can deliver the reply, then wait for the reply...
                        if (WaitHandle.SignalAndWait(this.handlerAvailable, this.replyReceived, AssistantTokenDirectoryManager.replyTimeout, false))
                        {
                            // Make sure it's the correct message type...
                            if (this.replyMessage.Code != returnCode)
                            {
                                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0,
                                    "SendMessageWaitReply: Got unexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}",
                                    this.replyMessage, returnCode, this.replyMessage.Code);

                                // Return the message to the pool.
                                Console.WriteLine("{0}", Environment.StackTrace);
                                SyncCardRxMessage.Return(this.replyMessage);
                                return null;
                            }
                            AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Got return message {0}", this.replyMessage);
                            // Ownership of the reply passes to the caller. The finally block only
                            // clears the field, so the caller must return the message to the pool.
                            return this.replyMessage;
                        }
                        else
                        {
                            AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}", returnCode);
                        }
                    }
                    finally
                    {
                        // Make sure resources get freed up...
                        this.replyMessage = null;
                        this.waitReplyCode = null;
                        // This re-arms the gate for the next sender and for the receiver thread.
                        // Without it, HandleRxMessage would block for good.
                        this.handlerAvailable.Set();
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // Exceptions that arrive after the connection has already closed are ignored, and
                // the call returns null.
                if (base.ConnectionOpen)
                {
                    AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Send to Sync Card failed: " + ex.Message);
                    this.Close();

                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads a number of bytes into the circular buffer.
        /// </summary>
        /// <param name="buffer">The circular buffer.</param>
        /// <param name="head">The position of the next open byte in the circular buffer. Updated on exit.</param>
        /// <param name="count">The number of bytes to read.</param>
        /// <returns>True on success. False otherwise. If a close operation fails, it will not be reported here.</returns>
        private bool ReadIntoCircularBuffer(byte[] buffer, ref uint head, uint count)
        {
            // Reads are staged in a 256-byte array, so count must not exceed 256.
            byte[] values = new byte[256];

            // Ask for the data...
            if (!base.ReadWhenReady(values, count, 0))
            {
                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "ReadBytesAndWriteToCircularBuffer: Failed to read bytes. Closing connection.");
                // The connection is closed before returning false, and the receive loop exits on
                // that false.
                this.Close();
                return false;
            }

            // Simulate command failure..
            if (this.simulateCommitError)
            {
                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "ReadBytesAndWriteToCircularBuffer: This is a simulated TestClose error.");
                this.simulateCommitError = false;
                this.Close();
                return false;
            }

            // Write the new bytes to memory...
            for (uint c = 0; c < count; c++)
            {
                buffer[head] = values[(int)c];
                AssistantTokenDirectoryManager.IncrementIndex(ref head, (uint)buffer.Length);
            }
            return true;
        }

        /// <summary>
        /// Copies bytes from the circular buffer to a byte array and does not do any position adjustmeut.
        /// </summary>
        /// <param name="buffer">The circular buffer.</param>
        /// <param name="address">The starting address.</param>
        /// <param name="destination">The destination buffer.</param>
        /// <param name="count">The number of bytes to copy</param>
        private void CopyFromCircularBuffer(byte[] buffer, uint address, byte[] destination, uint count)
        {
            for (int i = 0; i < count; i++)
            {
                destination[i] = buffer[address];
                AssistantTokenDirectoryManager.IncrementIndex(ref address, (uint)buffer.Length);
            }
        }

        /// <summary>
        /// Checks the first 3 bytes of a message in the circular buffer for the structure of a message header.
        /// </summary>
        /// <param name="buffer">The circular buffer.</param>
        /// <param name="address">The message start position in the circular buffer</param>
        /// <param name="length">If successful, holds the message length on exit.</param>
        /// <param name="quiet">true to prevent error messages from emitting.</param>
        /// <returns>True on success. False otherwise.</returns>
        private bool ValidHeaderInCircularBuffer(byte[] buffer, uint address, out uint length, bool quiet = false)
        {
            length = 0;

            // Check for invalid start code.
            if (buffer[address] != 2)
            {
                if (false == quiet)
                {
                    AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid start code ({0:x2}).", buffer[address]);
                }
                return false;
            }

            // Verify code is OK
            AssistantTokenDirectoryManager.IncrementIndex(ref address, (uint)buffer.Length);
            byte code = buffer[address];
            if (false == SyncCardMessageCodes.ValidRxMessageType(code))
            {
                if (false == quiet)
                {
                    AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid data type {0:x2}", code);
                }
                return false;
            }

            // Verify length is valid..
            AssistantTokenDirectoryManager.IncrementIndex(ref address, (uint)buffer.Length);
            // The length is set even when the check below fails, so callers must only use it after
            // a true result.
            length = buffer[address];
            if (false == SyncCardMessageCodes.ValidRxMessageDataCount(code, buffer[address]))
            {
                if (false == quiet)
                {
                    AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}", length, code);
                }
                return false;
            }

            // Else...
            return true;
        }

        /// <summary>
        /// Reads a complete message from the circular buffer starting at the location of the start byte and creates a Rx message.
        /// </summary>
        /// <param name="buffer">The circular buffer.</param>
        /// <param name="address">The address of the start of the message.</param>
        /// <param name="message">The message being created.</param>
        /// <param name="quiet">True to suppress creation of error messages if set.</param>
        /// <returns>True if the message was created. False otherwise.</returns>
        private bool CreateMessageFromCircularBuffer(byte[] buffer, uint address, out SyncCardRxMessage message, bool quiet = false)
        {
            // Copy the header bytes from the circular buffer...
            message = SyncCardRxMessage.Allocate();
            // The header is copied first, and then the payload and CRC are copied from three slots
            // further on. The payload length used here is taken from the message object after the
            // header copy.
            this.CopyFromCircularBuffer(buffer, address, message.HeaderBuffer, 3);
            AssistantTokenDirectoryManager.AdvanceIndex(ref address, 3, (uint)buffer.Length);

            // Now read the payload and CRC bytes...
            this.CopyFromCircularBuffer(buffer, address, message.PayloadBuffer, message.PayloadLength + 1U);

            // Go ahead and make sure it passes the CRC test at this point...
            byte calculatedCRC, foundCRC;
            if (false == message.CheckCrc(out calculatedCRC, out foundCRC))
            {
                if (false == quiet)
                {
                    AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "CreateMessageFromCircularBuffer: Message failed CRC (calculated {0:x2}, got {1:x2}). Message type {2:x2} length {3:x2}",
                        calculatedCRC, foundCRC, message.Code, message.PayloadLength);
                }
                // A failed frame is returned to the pool so that the out parameter is never left
                // holding a message the caller does not own.
                SyncCardRxMessage.Return(message);
                message = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles an incomming message.
        /// </summary>
        /// <param name="message">The message to handle. Caller must not retain a handle to the message.</param>
        private void HandleRxMessage(PRIRORA.SyncCard.SyncCardRxMessage message)
        {
            try
            {
                // Wait...
                this.handlerAvailable.WaitOne();

                // If we are waiting on a message, see if this is the return...
                if (this.waitReplyCode != null && message.Code == (byte)this.waitReplyCode.Value)
                {
                    // Save the message to let the synchronous function know about it...
                    this.waitReplyCode = null;
                    this.replyMessage = message;
                    this.replyReceived.Set();

                    // Process should be done now....
                    return;
                }

                // Don't handle incoming messages while in firmware updater mode.
                if (!this.firmwareUpdateMode)
                {
                    if (message.Code != (byte)PRIRORA.SyncCard.SyncCardMessageCodes.eHeartbeat)
                    {
                        AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Verbose, 0, "HandleRxMessage: Handle message {0}", message);
                    }
                    // See if there is a handler for this message...
                    if (this.rxMessageHandlers.ContainsKey(message.Code))
                    {
                        AssistantTokenDirectoryManager.ActivityInvokerDirectoryManager handler = this.rxMessageHandlers[message.Code];
                        if (handler != null)
                        {
                            try
                            {
                                handler(message);
                                // On success the handler owns the message, so it is not returned
                                // to the pool here.
                                return;
                            }
                            catch (Exception ex)
                            {
                                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Handler failed with {0}", ex);
                                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                                {
                                    throw;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (this.WarnOnUnhandledMessage)
                        {
                            AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Warning, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2}", message.Code);
                        }
                        // Try to return it to the pool
                        SyncCardRxMessage.Return(message);
                    }
                }
                else
                {
                    AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update", message.Code);
                    SyncCardRxMessage.Return(message);
                }
            }
            finally
            {
                // The gate is always released, even when a handler throws, so the sender and the
                // next message are not blocked.
                this.handlerAvailable.Set();
            }
        }

        /// <summary>
        /// Receives incoming messages from the card.
        /// </summary>
        /// <remarks>
        /// Only the receiver thread reads from the connection.
        /// </remarks>
        private void ReceiveMessages()
        {
            // The buffer holds 256 bytes and the index helpers wrap modulo its length. byteCount
            // is the number of bytes from tail up to head, and bytes are only read in the exact
            // amount needed. Reads therefore never run past the frame being decoded.
            byte[] buffer = new byte[256];
            uint byteCount = 0;
            uint head = 0;
            uint tail = 0;

            // The loop also ends on any read failure, and a read failure has already closed the
            // connection.
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                // Don't know how many bytes to read, so read based on what's wanted in the circular buffer.
                if (byteCount < 3)
                {
                    uint needed = 3 - byteCount;
                    if (!this.ReadIntoCircularBuffer(buffer, ref head, needed))
                    {
                        // Read failure, exit the thread.
                        break;
                    }
                    byteCount += needed;
                }

                // See if the 0x02 is valid message header
                uint length;
                // The first check runs quietly. Errors are only logged on the second attempt,
                // after a recovery.
                if (!this.ValidHeaderInCircularBuffer(buffer, tail, out length, true))
                {
                    this.validHeaderFirstChanceErrors++;

                    // See if last start of message (0x02) can be identified and the extra bytes trimmed off.
                    if (!this.TryErrorRecovery(buffer, tail, out length, ref byteCount, ref head))
                    {
                        // Not valid header, advance by 1 byte and try again...Reduce byte count of what is needed.
                        AssistantTokenDirectoryManager.IncrementIndex(ref tail, (uint)buffer.Length);
                        // Skipping one byte keeps byteCount equal to the distance from tail to
                        // head. It can drop below 3, which triggers a refill at the top of the
                        // loop.
                        byteCount -= 1;
                        continue;
                    }

                    // Second (last) chance to make a valid header...
                    if (!this.ValidHeaderInCircularBuffer(buffer, tail, out length))
                    {
                        this.validHeaderSecondChanceErrors++;

                        // Not valid header, advance by 1 byte and try again...
                        AssistantTokenDirectoryManager.IncrementIndex(ref tail, (uint)buffer.Length);
                        byteCount -= 1;
                        continue;
                    }
                }

                // Now read the rest of the data into the circular buffer so we can create the message (with the CRC)
                uint frameLength = length + 3 + 1;
                uint toRead = byteCount < frameLength ? frameLength - byteCount : 0;
                if (toRead > 0 && !this.ReadIntoCircularBuffer(buffer, ref head, toRead))
                {
                    // Read failure, exit the thread.
                    break;
                }

                // update byte counter..
                byteCount += toRead;

                // Now construct the message from the bytes in the buffer...
                SyncCardRxMessage message;
                // A CRC failure also goes through recovery. A dropped byte can yield a header that
                // looks valid but a frame that is misaligned.
                if (!this.CreateMessageFromCircularBuffer(buffer, tail, out message, true))
                {
                    this.createMessageFirstChanceErrors++;

                    // See if last start of message (0x02) can be identified and the extra bytes trimmed off.
                    if (!this.TryErrorRecovery(buffer, tail, out length, ref byteCount, ref head))
                    {
                        // Not valid header, advance by 1 byte and try again...Reduce byte count of what is needed.
                        AssistantTokenDirectoryManager.IncrementIndex(ref tail, (uint)buffer.Length);
                        byteCount -= 1;
                        continue;
                    }

                    // Second (last) chance to make a valid message..
                    if (!this.CreateMessageFromCircularBuffer(buffer, tail, out message))
                    {
                        this.createMessageSecondChanceErrors++;

                        // Not valid header, advance by 1 byte and try again...
                        AssistantTokenDirectoryManager.IncrementIndex(ref tail, (uint)buffer.Length);
                        byteCount -= 1;
                        continue;
                    }
                }

                // Handle the incoming message..
                this.HandleRxMessage(message);

                // Move past the start byte, code, length, payload and CRC of the handled message.
                uint consumed = length + 3 + 1;
                AssistantTokenDirectoryManager.AdvanceIndex(ref tail, consumed, (uint)buffer.Length);
                byteCount -= consumed;
            }
        }

        /// <summary>
        /// Prints out the buffer (for debugging).
        /// </summary>
        /// <param name="name">The name of the buffer (for debuggging).</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The starting address.</param>
        /// <param name="end">The ending address.</param>
        private void PrintBuffer(string name, byte[] buffer, uint start, uint end)
        {
            // An empty range prints "<Empty>" and then still prints the name with no bytes.
            if (start == end)
            {
                Console.WriteLine("<Empty>");
            }

            Console.Write("{0} |", name);
            while (start != end)
            {
                Console.Write("{0:x2}|", buffer[start]);
                AssistantTokenDirectoryManager.IncrementIndex(ref start, (uint)buffer.Length);
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Attempts to detect and recover from incorrect header start (misc. errors) and missing length byte.
        /// </summary>
        /// <param name="buffer">The circular buffer being read from.</param>
        /// <param name="address">The address of the possible message start.</param>
        /// <param name="length">On return, the recovered message length.</param>
        /// <param name="byteCount">The number of bytes in the buffer. Value is updated as the function reads more bytes into the buffer.</param>
        /// <param name="head">The head position of the buffer. Value is updated as the function reads more bytes into the buffer.</param>
        /// <returns>True if able to recover. False otherwise.</returns>
        private bool TryErrorRecovery(byte[] buffer, uint address, out uint length, ref uint byteCount, ref uint head)
        {
            AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Information, 0, "TryErrorRecovery called...");
            length = 0;

            // Any exception in the recovery is logged and treated as a failed recovery. It is
            // rethrown only when the process is configured to terminate on unhandled exceptions.
            try
            {
                // Copy the items into a temporary buffer.
                byte[] tempBuffer = new byte[3];
                this.CopyFromCircularBuffer(buffer, address, tempBuffer, 3);

                // Check for start of message with missing length byte...
                if (tempBuffer[0] == 2 && SyncCardMessageCodes.ValidRxMessageType(tempBuffer[1]))
                {
                    // Might be a missing length..
                    if (SyncCardMessageCodes.FixedLengthMessage(tempBuffer[1]))
                    {
                        // Only the code is valid, not the length.
                        return this.TryRecoverFromMissingFixedLength(tempBuffer[1], buffer, address, out length, ref byteCount, ref head);
                    }
                    else
                    {
                        // Only the code is valid, not the length.
                        return this.TryRecoverFromMissingVariableLength(tempBuffer[1], buffer, address, out length, ref byteCount, ref head);
                    }
                }
                else if (SyncCardMessageCodes.ValidRxMessageType(tempBuffer[0]))
                {
                    // Try to correct for missing STX error in incoming message..
                    return this.TryRecoverFromMissingStx(buffer, address, out length, ref byteCount, ref head);
                }
            }
            catch (Exception ex)
            {
                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "TryErrorRecovery: Encountered exception: {0}", ex);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }

            return false;
        }

        /// <summary>
        /// Attempts to detect and recover from a missing STX byte in front of the code/length.
        /// </summary>
        /// <param name="buffer">The circular buffer being read from.</param>
        /// <param name="address">The address of the possible code/length.</param>
        /// <param name="length">On return, the recovered message length.</param>
        /// <param name="byteCount">The number of bytes in the buffer. On return, value is updated as the function reads in more bytes from the card.</param>
        /// <param name="head">The head position of the buffer. Value is updated as the function reads more bytes into the buffer.</param>
        /// <returns>True if able to recover. False otherwise.</returns>
        private bool TryRecoverFromMissingStx(byte[] buffer, uint address, out uint length, ref uint byteCount, ref uint head)
        {
            this.missingStxAttempts++;

            AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingStx called....");
            length = 0;

            // Try to fix the problem.
            if (AssistantTokenDirectoryManager.trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                this.PrintBuffer("    Before: ", buffer, address, head);
            }

            // Read the code and length bytes into memory...
            byte[] tempBuffer = new byte[2];
            this.CopyFromCircularBuffer(buffer, address, tempBuffer, 2);

            // Detect if a bus error occured and we got a bad message length.
            // Any values greater than 252 are an invalid length. This is because we can't fit these lengths in the circular buffer, due to the attempt to
            // insert an STX first.
            if (tempBuffer[1] > 0xFC)
            {
                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingStx: Invalid length {0:x2}", (uint)tempBuffer[1]));
                this.missingStxFailures++;
                return false;
            }

            // CRC position
            uint crcPosition = 2u + tempBuffer[1] + 1u;

            // Check if the bytes may not be in the buffer..
            if (byteCount < crcPosition)
            {
                // Read the missing bytes...
                uint needed = crcPosition - byteCount;
                if (!this.ReadIntoCircularBuffer(buffer, ref head, needed))
                {
                    this.missingStxFailures++;
                    return false;
                }
                byteCount += needed;
            }

            if (AssistantTokenDirectoryManager.trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                this.PrintBuffer("    Message loaded: ", buffer, address, head);
            }

            // Now verify that by adding the STX first, we fix the CRC calculation.
            uint icon = address;
            byte checkSum = 0;

            // Sum up the code, length and payload bytes.
            for (int i = 0; i < (crcPosition - 1); i++)
            {
                checkSum += buffer[icon];
                AssistantTokenDirectoryManager.IncrementIndex(ref icon, (uint)buffer.Length);
            }

            // Now add the start byte...
            checkSum += (byte)2;

            // Is our computed checksum equal to the one in the buffer?
            if (checkSum == buffer[icon])
            {
                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingStx: Checksum matches with added STX ({0:x2})", checkSum));

                // Perform the missing data insertion..
                this.InsertByte(buffer, address, (byte)2, head);

                // Adjust the head position to include the injected byte...
                AssistantTokenDirectoryManager.IncrementIndex(ref head, (uint)buffer.Length);
                byteCount += 1;
                length = tempBuffer[1];

                if (AssistantTokenDirectoryManager.trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    this.PrintBuffer("    After: ", buffer, address, head);
                }
                return true;
            }
            else
            {
                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingStx: Checksum mismatch: " +
                    string.Format("calculated {0:x2} got {1:x2}", checkSum, buffer[icon]));
                this.missingStxFailures++;
                return false;
            }
        }

        /// <summary>
        /// Attempts to detect and recover from incorrect header start (misc. errors) and missing length byte for a fixed length message.
        /// </summary>
        /// <param name="code">The message code that triggered this response.</param>
        /// <param name="buffer">The circular buffer being read from.</param>
        /// <param name="address">The address of the message start.</param>
        /// <param name="length">On return, the recovered message length.</param>
        /// <param name="byteCount">The number of bytes in the buffer. On return, value is updated as the function reads in more bytes from the card.</param>
        /// <param name="head">The head position of the buffer. Value is updated as the function reads more bytes into the buffer.</param>
        /// <returns>True if able to recover from a missing length from a fixed length messages. False otherwise.</returns>
        private bool TryRecoverFromMissingFixedLength(byte code, byte[] buffer, uint address, out uint length, ref uint byteCount, ref uint head)
        {
            this.missingFixedLengthAttempts++;

            AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingFixedLength called...");
            length = 0;

            // Try to fix the problem.
            if (AssistantTokenDirectoryManager.trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                this.PrintBuffer("    Before: ", buffer, address, head);
            }

            // From the message, get the actual CRC byte position.
            // STX and code, + max(Field length for code) + 1 for crc
            uint crcPosition = 2u + SyncCardMessageCodes.MaxBytesInMessage(code) + 1u;

            uint adjust;
            byte checkSum;
            if (byteCount < crcPosition)
            {
                // Read the missing bytes...
                uint needed = crcPosition - byteCount;
                if (!this.ReadIntoCircularBuffer(buffer, ref head, needed))
                {
                    this.missingFixedLengthFailures++;
                    return false;
                }
                byteCount += needed;
            }

            if (AssistantTokenDirectoryManager.trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                this.PrintBuffer("    Message loaded: ", buffer, address, head);
            }

            // Now verify the CRC calculation.
            adjust = address;
            checkSum = 0;

            // Sum up the start byte, code and payload bytes, plus the missing length byte.
            for (int i = 0; i < crcPosition - 1; i++)
            {
                checkSum += buffer[adjust];
                AssistantTokenDirectoryManager.IncrementIndex(ref adjust, (uint)buffer.Length);
            }
            checkSum += SyncCardMessageCodes.MaxBytesInMessage(code);

            // Is our computed checksum equal to the one in the buffer?
            if (checkSum == buffer[adjust])
            {
                if (AssistantTokenDirectoryManager.trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    this.PrintBuffer(string.Format("    Checksum matches({0:x2}): ", checkSum), buffer, address, head);
                }

                // Perform the missing data insertion..
                uint node = address;
                // The missing length byte sits after the STX and the code.
                AssistantTokenDirectoryManager.AdvanceIndex(ref node, 2, (uint)buffer.Length);

                // Make the adjustment..
                this.InsertByte(buffer, node, SyncCardMessageCodes.MaxBytesInMessage(code), head);
                // The CRC slot has moved one place forward because of the insert.
                AssistantTokenDirectoryManager.IncrementIndex(ref adjust, (uint)buffer.Length);

                // Adjust the head position to include the injected byte...
                AssistantTokenDirectoryManager.IncrementIndex(ref head, (uint)buffer.Length);
                byteCount += 1;

                // Return the goods..
                length = SyncCardMessageCodes.MaxBytesInMessage(code);

                if (AssistantTokenDirectoryManager.trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    this.PrintBuffer("    After: ", buffer, address, head);
                }
                return true;
            }
            else
            {
                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingFixedLength: Checksum mismatch: " +
                    string.Format("calculated {0:x2} got {1:x2}", checkSum, buffer[adjust]));
                this.missingFixedLengthFailures++;
                return false;
            }
        }

        /// <summary>
        /// Attempts to detect and recover from incorrect header start (misc. errors) and missing length byte for a variable length message.
        /// </summary>
        /// <param name="code">The message code that triggered this response.</param>
        /// <param name="buffer">The circular buffer being read from.</param>
        /// <param name="address">The address of the message start.</param>
        /// <param name="length">On return, the recovered message length.</param>
        /// <param name="byteCount">The number of bytes in the buffer. On return, value is updated as the function reads in more bytes from the card.</param>
        /// <param name="head">The head position of the buffer. Value is updated as the function reads more bytes into the buffer.</param>
        /// <returns>True if able to recover from a missing length from variable length messages. False otherwise.</returns>
        private bool TryRecoverFromMissingVariableLength(byte code, byte[] buffer, uint address, out uint length, ref uint byteCount, ref uint head)
        {
            this.missingVariableLengthAttempts++;

            AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingVariableLength called.");
            length = 0;

            // Try to fix the problem.
            if (AssistantTokenDirectoryManager.trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                this.PrintBuffer("    Before: ", buffer, address, head);
            }

            // From the message, get the minimum position past the CRC byte.
            // STX and code, + min(Field length for code) + 1 for CRC + 1 for next message code.
            uint crcPosition = 2u + SyncCardMessageCodes.MinBytesInMessage(code) + 1u + 1u;

            int i;
            uint adjust;
            byte checkSum;
            uint nextAddress;
            byte nextByte;
            int matches;
            if (byteCount < crcPosition)
            {
                // Read the missing bytes...
                uint needed = crcPosition - byteCount;
                if (!this.ReadIntoCircularBuffer(buffer, ref head, needed))
                {
                    this.missingVariableLengthFailures++;
                    return false;
                }
                byteCount += needed;
            }
            // At this point, we know the minimum number of bytes required for the code are present...

            if (AssistantTokenDirectoryManager.trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                this.PrintBuffer("    Min. message in buffer.", buffer, address, head);
            }

            // Add up the checksum starting with the start byte and code.
            i = 0;
            // For any variable length message we will check the minimum length.
            adjust = address;
            checkSum = 0;

            // This sums the STX, the code and the minimum number of payload bytes. The missing
            // length byte is the payload count so far (i - 2), added at each comparison.
            for (int j = 0; j < (SyncCardMessageCodes.MinBytesInMessage(code) + 2); ++j)
            {
                checkSum += buffer[adjust];
                AssistantTokenDirectoryManager.IncrementIndex(ref adjust, (uint)buffer.Length);
                ++i;
            }

            // The byte after the CRC position is the start of the next message.
            nextAddress = adjust;
            AssistantTokenDirectoryManager.IncrementIndex(ref nextAddress, (uint)buffer.Length);

            // Extend the message one byte at a time until the checksum matches and the following byte
            // looks like the start of a message, or until the maximum message length is reached.
            while (((byte)(checkSum + i - 2) != buffer[adjust] ||
             !((nextByte = buffer[nextAddress]) == 2 || SyncCardMessageCodes.ValidRxMessageType(nextByte)))
             && (crcPosition < SyncCardMessageCodes.MaxBytesInMessage(code) + 4))
            {
                ++crcPosition;
                if (byteCount < crcPosition)
                {
                    // Read the missing bytes...
                    uint needed = crcPosition - byteCount;
                    if (!this.ReadIntoCircularBuffer(buffer, ref head, needed))
                    {
                        this.missingVariableLengthFailures++;
                        return false;
                    }
                    byteCount += needed;
                }

                // The byte that was the candidate CRC becomes payload, and the checksum picks it
                // up before the CRC and next-byte positions both move forward one slot.
                checkSum += buffer[adjust];
                AssistantTokenDirectoryManager.IncrementIndex(ref adjust, (uint)buffer.Length);
                AssistantTokenDirectoryManager.IncrementIndex(ref nextAddress, (uint)buffer.Length);
                ++i;
            }

            AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingLength: Completed {0} moves...", i));

            if (AssistantTokenDirectoryManager.trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                this.PrintBuffer("    After looking for CRC: ", buffer, address, head);
            }

            // Is our computed checksum equal to the one in the buffer?
            if ((byte)(checkSum + i - 2) == buffer[adjust])
            {
                // i counts the STX and code bytes plus every payload byte summed, so subtracting 2
                // leaves the payload length. For example, i = 7 gives a length of 5.
                matches = i - 2;
                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingLength: Checksum matches! ({0:x2}) New length is {1:x2}", checkSum, matches));

                // Perform one final snoop (the search above has already read the byte after the CRC)....
                if (byteCount < crcPosition)
                {
                    // Read the missing bytes...
                    uint needed = crcPosition - byteCount;
                    if (!this.ReadIntoCircularBuffer(buffer, ref head, needed))
                    {
                        AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingVariableLength: Failed to read in bytes.");
                        this.missingVariableLengthFailures++;
                        return false;
                    }
                    byteCount += needed;
                }

                if (AssistantTokenDirectoryManager.trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    this.PrintBuffer("    Checksum matches: ", buffer, address, head);
                }

                // The recovery is accepted only if the next byte looks like an STX or a message
                // code. This is the same rule the search loop uses.
                if (buffer[nextAddress] == 2 || SyncCardMessageCodes.ValidRxMessageType(buffer[nextAddress]))
                {
                    // Perform the missing data insertion..
                    uint insertAddress = address;
                    // The length byte belongs after the STX and the code, so it is inserted two
                    // slots past the message start.
                    AssistantTokenDirectoryManager.AdvanceIndex(ref insertAddress, 2, (uint)buffer.Length);

                    // Make the adjustment..
                    this.InsertByte(buffer, insertAddress, (byte)matches, head);
                    // As in the fixed-length case, the CRC has moved one slot forward after the
                    // insert.
                    AssistantTokenDirectoryManager.IncrementIndex(ref adjust, (uint)buffer.Length);

                    // Adjust the head position to include the injected byte...
                    AssistantTokenDirectoryManager.IncrementIndex(ref head, (uint)buffer.Length);
                    byteCount += 1;

                    // Return the goods..
                    length = (byte)matches;

                    if (AssistantTokenDirectoryManager.trace.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        this.PrintBuffer("    After: ", buffer, address, head);
                    }
                    return true;
                }
                else
                {
                    AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingLength: Variable length: Snoop failed for " +
                    string.Format("Message type {0:x2}. Byte after CRC was {1:x2}", code, buffer[nextAddress]));
                }
            }
            else
            {
                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingLength: Variable length: Failed to find valid CRC. " +
                    string.Format("Message type {0:x2}.", code));
            }
            this.missingVariableLengthFailures++;
            return false;
        }

        /// <summary>
        /// Moves all of the bytes in a buffer from <paramref name="position"/> up to <paramref name="head"/> one position towards
        /// <paramref name="head"/> and writes <paramref name="value"/> at <paramref name="position"/>.
        /// </summary>
        /// <param name="buffer">The buffer to update.</param>
        /// <param name="position">The position at which the byte is inserted.</param>
        /// <param name="value">The byte to insert.</param>
        /// <param name="head">The head position of the buffer.</param>
        private void InsertByte(byte[] buffer, uint position, byte value, uint head)
        {
            // Bytes from position up to head-1 each move one slot toward head, and the last one
            // goes into the free slot at head. For example, with position 10 and head 13, slot 12
            // goes to 13, then 11 to 12, then 10 to 11, and value is written at 10. Callers then
            // move head forward by one themselves; the head passed in here is a copy.
            uint source = head;
            AssistantTokenDirectoryManager.DecrementIndex(ref source, (uint)buffer.Length);
            while (source != position)
            {
                buffer[head] = buffer[source];
                AssistantTokenDirectoryManager.DecrementIndex(ref head, (uint)buffer.Length);
                AssistantTokenDirectoryManager.DecrementIndex(ref source, (uint)buffer.Length);
            }
            // The loop stops before copying the byte at position itself, so it is moved here
            // before being overwritten.
            buffer[head] = buffer[source];
            // Position must lie between tail and head. Otherwise the walk back from head wraps the
            // whole buffer and overwrites unread bytes.
            buffer[position] = value;
        }

        /// <summary>
        /// The receiver thread method. Logs a failure of the receiver and closes the connection.
        /// </summary>
        private void ReceiverThread()
        {
            ThreadManager.Add((string)null);
            try
            {
                this.ReceiveMessages();
            }
            catch (Exception ex)
            {
                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Failed because: {0}", ex);
                try
                {
                    if (base.ConnectionOpen)
                    {
                        // The connection is closed only if it is still open, which avoids a second
                        // close after ReceiveMessages has already closed it on a read failure.
                        this.Close();
                    }
                }
                catch (Exception ex2)
                {
                    AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Trying to close after error failed because: {0}", ex2);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                // The original exception is rethrown only when the process is configured to
                // terminate on unhandled exceptions. Otherwise the thread just ends.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Increments the index into a buffer to move to the next position. Takes the buffer wraparound into consideration when computing new index.
        /// </summary>
        /// <param name="index">The index to increment.</param>
        /// <param name="size">The maximum size of the buffer.</param>
        private static void IncrementIndex(ref uint index, uint size)
        {
            // Index rule: the result always stays in 0..size-1. For example, 255 + 1 with size 256
            // gives 0.
            index = index + 1;
            index = index % size;
        }

        /// <summary>
        /// Decrements the index into a buffer to move to the previous position. Takes the buffer wraparound into consideration when computing new index.
        /// </summary>
        /// <param name="index">The index to decrement.</param>
        /// <param name="size">The maximum size of the buffer.</param>
        private static void DecrementIndex(ref uint index, uint size)
        {
            // Unsigned subtraction from 0 wraps to 4294967295, and 4294967295 % 256 is 255, so the
            // index lands on the last slot. This only holds while the size divides 2^32, as the
            // 256-byte receive buffer does.
            index = index - 1;
            index = index % size;
        }

        /// <summary>
        /// Increments the index into a buffer to move bytes positions ahead in the buffer. Takes the buffer wraparound into consideration when computing new index.
        /// </summary>
        /// <param name="index">The index to increment.</param>
        /// <param name="amount">The amount to increment the index.</param>
        /// <param name="size">The maximum size of the buffer.</param>
        private static void AdvanceIndex(ref uint index, uint amount, uint size)
        {
            // The same wrap applies to a multi-byte step. For example, index 254 advanced by 3
            // with size 256 gives 1.
            index = index + amount;
            index = index % size;
        }

        /// <summary>
        /// Sets hardware flow control and the baud rate on Sync Cards supporting hardware flow control.
        /// </summary>
        /// <param name="device">The Sync Card communications instance that provides the hardware flow control interface.</param>
        public void SortPage(PRIRORA.ValdaRio.PriroraDeviceCommunication device)
        {
            // The flow control uses hardware type with the ASCII XON and XOFF codes set in the
            // fields below.
            if (!device.SetFlowControl(this.flowControl))
            {
                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Warning, 0, "Sync Card unable to set flow control settings.");
            }

            // The baud rate is fixed at 115200. A failure here, like a flow control failure, is
            // only logged as a warning.
            if (!device.SetBaudRate(115200))
            {
                AssistantTokenDirectoryManager.trace.TraceEvent(TraceEventType.Warning, 0, "Sync Card unable to set baud rate.");
            }
        }

        #endregion Methods

        #region Members

        /// <summary>
        /// The flow control information that will be provided to the Sync Card when configuring it on connection.
        /// </summary>
        private readonly PRIRORA.ValdaRio.PriroraDeviceCommunication.FlowControl flowControl
            = new PRIRORA.ValdaRio.PriroraDeviceCommunication.FlowControl(
                PRIRORA.ValdaRio.PriroraDeviceCommunication.FlowControlType.Hardware, XonValue, XoffValue);

        /// <summary>
        /// Delay in milliseconds when the transmit window is full.
        /// </summary>
        private const int sendDelay = 10;

        /// <summary>
        /// Maximum number of bytes sent within one transmit window.
        /// </summary>
        private const int maxBytesPerWindow = 64;
        /// <summary>
        /// True to warn when there is an incoming message without a handler.
        /// </summary>
        private bool warnOnUnhandledMessage;

        /// <summary>
        /// These are the ASCII DC1 and DC3 control codes, commonly used as XON and XOFF.
        /// </summary>
        private const int XonValue = 17;
        private const int XoffValue = 19;
        #endregion
    }
}
