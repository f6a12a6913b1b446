namespace PRIRORA.SyncCard
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using Severity;
    using ValdaRio;
    using UtilsLib;

    /// <summary>
    /// This class handles communications with a Sync Card.
    /// </summary>
    internal sealed class SyncCardPriroraConnection : PriroraConnection
    {
        #region Public Delegates
        /// <summary>
        /// Signature for a function to handle a received message.
        /// </summary>
        /// <param name="rxMessage">The received message</param>
        public delegate void RxMessageHandler(SyncCardRxMessage rxMessage);
        #endregion
        #region Private Constants
        /// <summary>
        /// Time in milliseconds to wait for a reply message.
        /// </summary>
        private const int DefaultTimeout = 1000;

        /// <summary>
        /// Delay in milliseconds when the transmit buffer of the card would overflow.
        /// </summary>
        private const int SendMessageDelayMS = 10;

        /// <summary>
        /// Size of the transmit buffer of the card.
        /// </summary>
        private const int TxBuffSIZE = 64;

        /// <summary>
        /// Size of the circular receive buffer.
        /// </summary>
        private const uint RxBuffSIZE = 256;

        /// <summary>
        /// Number of bytes in a message header (STX, message type, length).
        /// </summary>
        private const uint MessageHeaderLength = 3;

        /// <summary>
        /// Value of the start of message byte.
        /// </summary>
        private const byte StxByteValue = 0x02;

        /// <summary>
        /// Code of the result code reply message.
        /// </summary>
        private const byte ResultCodeMessageCode = 0xFF;

        /// <summary>
        /// Code of the heartbeat message.
        /// </summary>
        private const byte HeartbeatMessageCode = 0x90;
        #endregion
        #region Private Fields
        /// <summary>
        /// Trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource TraceSrc = new SeverityTraceSource("SyncCardConnection", SourceLevels.Warning);

        /// <summary>
        /// Time after which the transmit buffer of the card is assumed to be empty.
        /// </summary>
        private static readonly long sendTimeOut = StopwatchHelperFunctions.MillisecondsToTimestampTicks(10);

        /// <summary>
        /// Code of the reply message being waited for, if any.
        /// </summary>
        private uint? waitReplyMessageCode;

        /// <summary>
        /// The received reply message.
        /// </summary>
        private SyncCardRxMessage replyMessage;

        /// <summary>
        /// The receiver thread.
        /// </summary>
        private Thread syncCardThread;

        /// <summary>
        /// Whether a firmware update is in progress.
        /// </summary>
        private bool firmwareUpdateMode;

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
        /// Number of bytes assumed to be in the transmit buffer of the card.
        /// </summary>
        private int txBufferPosition;

        /// <summary>
        /// Timestamp of the last send.
        /// </summary>
        private long lastSendTime;

        /// <summary>
        /// Whether the next receive should simulate an error.
        /// </summary>
        private bool simulateError;

        /// <summary>
        /// Whether unhandled receive messages should lead to a warning.
        /// </summary>
        private bool warnOnUnhandledMessage;

        /// <summary>
        /// Serializes callers waiting for a reply.
        /// </summary>
        private readonly object waitReplyLock = new object();

        /// <summary>
        /// Signalled when the reply message has been received.
        /// </summary>
        private readonly EventWaitHandle messageReceivedSyncObject = new AutoResetEvent(false);

        /// <summary>
        /// Guards the reply message state.
        /// </summary>
        private readonly EventWaitHandle replyMessageSyncObject = new AutoResetEvent(true);

        /// <summary>
        /// Registered handlers by message code.
        /// </summary>
        private readonly Dictionary<byte, RxMessageHandler> handlers = new Dictionary<byte, RxMessageHandler>();

        /// <summary>
        /// Flow control settings of the card (XON/XOFF).
        /// </summary>
        private readonly PriroraDeviceCommunication.FlowControl flowControl = new PriroraDeviceCommunication.FlowControl(PriroraDeviceCommunication.FlowControlType.XonXoff, 0x11, 0x13);
        #endregion
        #region Public Constructors
        /// <summary>
        /// Initializes a new instance of SyncCardPriroraConnection class which communicates with the CT Sync Card
        /// over the USB bus using the supplied device communication object.
        /// </summary>
        /// <param name="priroraDevice">A previously initialized device communication object</param>
        public SyncCardPriroraConnection(PriroraDeviceCommunication priroraDevice)
            : base(priroraDevice)
        {
            this.syncCardThread = new Thread(this.SyncCardReceiver);
            this.syncCardThread.IsBackground = true;
            this.syncCardThread.Name = "Sync Card Rx Thread";
            ThreadManager.Add(this.syncCardThread);
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Gets or sets a value indicating whether unhandled receive messages should lead to a warning.
        /// </summary>
        public bool WarnOnUnhandledMessage
        {
            get
            {
                return this.warnOnUnhandledMessage;
            }

            set
            {
                this.warnOnUnhandledMessage = value;
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Writes internal state values to the console
        /// </summary>
        /// <param name="preamble">Text to prefix all output lines</param>
        public override void Show(string preamble)
        {
            base.Show(preamble);
            Console.WriteLine(string.Format("{0}Firmware update mode: {1}", preamble, this.firmwareUpdateMode));
            Console.WriteLine(preamble + "Wait reply message code: " + (this.waitReplyMessageCode.HasValue ? string.Format("{0:X2}", this.waitReplyMessageCode) : "No reply is being waited for"));
            Console.WriteLine(string.Format("{0}Missing STX recovery attempts: {1}", preamble, this.missingStxRecoveryAttempts));
            Console.WriteLine(string.Format("{0}Missing STX recovery failures: {1}", preamble, this.missingStxRecoveryFailures));
            Console.WriteLine(string.Format("{0}Missing fixed length recovery attempts: {1}", preamble, this.missingFixedLengthRecoveryAttempts));
            Console.WriteLine(string.Format("{0}Missing fixed length recovery failures: {1}", preamble, this.missingFixedLengthRecoveryFailures));
            Console.WriteLine(string.Format("{0}Missing variable length recovery attempts: {1}", preamble, this.missingVariableLengthRecoveryAttempts));
            Console.WriteLine(string.Format("{0}Missing variable length recovery failures: {1}", preamble, this.missingVariableLengthRecoveryFailures));
            Console.WriteLine(string.Format("{0}Valid header first chance errors: {1}", preamble, this.validHeaderFirstChanceErrors));
            Console.WriteLine(string.Format("{0}Valid header second chance errors: {1}", preamble, this.validHeaderSecondChanceErrors));
            Console.WriteLine(string.Format("{0}Create message first chance errors: {1}", preamble, this.createMessageFirstChanceErrors));
            Console.WriteLine(string.Format("{0}create message second chance errors: {1}", preamble, this.createMessageSecondChanceErrors));
            Console.WriteLine(preamble + "Message handlers:");
            foreach (KeyValuePair<byte, RxMessageHandler> pair in this.handlers)
            {
                Console.WriteLine(string.Format("{0}  Message Code: {1:X} Handler: {2}", preamble, pair.Key, pair.Value.Method));
            }
        }

        /// <summary>
        /// Add a message handler for received messages.
        /// </summary>
        /// <param name="code">The message code</param>
        /// <param name="handler">The new handler</param>
        /// <remarks>Call before opening or while connection is closed. If a handler
        /// already exists for the code, an exception is thrown.</remarks>
        public void AddRxMessageHandler(byte code, RxMessageHandler handler)
        {
            TraceSrc.TraceEvent(TraceEventType.Verbose, 0, "AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}", handler.Method, code);
            // Dictionary.Add throws on a duplicate code. The receiver thread reads this dictionary
            // without locking, so call this only while the connection is closed.
            this.handlers.Add(code, handler);
        }

        /// <summary>
        /// Intentionally break connection to simulate an error for testing purposes.
        /// </summary>
        public void SimulateError()
        {
            this.simulateError = true;
        }

        /// <summary>
        /// Set the flag to indicate firmware update in progress.
        /// </summary>
        public void SetFirmwareUpdateFlag()
        {
            this.firmwareUpdateMode = true;
        }

        /// <summary>
        /// Clear the flag to indicate firmware update in progress.
        /// </summary>
        public void ClearFirmwareUpdateFlag()
        {
            this.firmwareUpdateMode = false;
        }

        /// <summary>
        /// Gets a value indicating whether the firmware update in progress flag is set.
        /// </summary>
        public bool FirmwareUpdateMode
        {
            get
            {
                return this.firmwareUpdateMode;
            }
        }

        /// <summary>
        /// Open the USB connection and start the receiver thread.
        /// </summary>
        /// <returns>If the connection is successfully opened, <b>true</b> is returned; 
        /// otherwise <b>false</b> is returned.</returns>
        public override bool Open()
        {
            if (!base.Open())
            {
                TraceSrc.TraceEvent(TraceEventType.Error, 0, "Open: Open failed.");
                return false;
            }

            try
            {
                // A Thread object can be started only once. Reopening after the receiver has
                // exited therefore starts a new thread.
                if (this.syncCardThread.IsAlive)
                {
                    TraceSrc.TraceEvent(TraceEventType.Warning, 0, "Open: Receiver thread is already alive.");
                }
                else
                {
                    TraceSrc.TraceEvent(TraceEventType.Information, 0, "Open: Starting receiver thread.");
                    if ((this.syncCardThread.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
                    {
                        this.syncCardThread = new Thread(this.SyncCardReceiver) { IsBackground = true, Name = "Sync Card Rx Thread" };
                        ThreadManager.Add(this.syncCardThread);
                    }

                    this.syncCardThread.Start();
                }

                return true;
            }
            catch (Exception ex)
            {
                TraceSrc.TraceEvent(TraceEventType.Error, 0, "Open: Exception: " + ex.Message);
                // The exception is rethrown when the process is set to terminate on unhandled
                // exceptions. Otherwise the connection is closed and false is returned.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }

                this.Close();
                return false;
            }
        }

        /// <summary>
        /// Sends a message to the Sync Card.
        /// </summary>
        /// <param name="txMessage">The message to send</param>
        /// <returns>Returns <b>true</b> if the message was successfully sent otherwise returns <b>false</b></returns>
        public override bool Send(PRIRORA.SerialFramework.TxMessage txMessage)
        {
            // The card buffer holds TxBuffSIZE (64) bytes, so a larger message could never fit
            // even after the buffer has drained.
            if (txMessage.Length > TxBuffSIZE)
            {
                TraceSrc.TraceEvent(TraceEventType.Error, 0, string.Format("Send: Message too large for buffer: {0}", txMessage));
                return false;
            }

            // Pacing model: bytes sent within sendTimeOut (10 ms) of the first send in a window
            // are assumed to still be in the card's buffer. After that the buffer is assumed empty
            // and the count restarts.
            long now = Stopwatch.GetTimestamp();
            if (now >= this.lastSendTime + sendTimeOut)
            {
                this.lastSendTime = now;
                this.txBufferPosition = 0;
            }

            // For example, with 40 bytes counted, a 30-byte message would need 70 bytes, which is
            // more than 64. The method sleeps 10 ms, starts a new window and counts only those 30
            // bytes.
            if (this.txBufferPosition + txMessage.Length > TxBuffSIZE)
            {
                Thread.Sleep(SendMessageDelayMS);
                this.lastSendTime = Stopwatch.GetTimestamp();
                this.txBufferPosition = txMessage.Length;
            }
            else
            {
                this.txBufferPosition += txMessage.Length;
            }

            var ok = base.Send(txMessage);
            if (!ok)
            {
                TraceSrc.TraceEvent(TraceEventType.Error, 0, "Send: Send failed so closing connection.");
                // A failed send closes the connection. The receiver thread's next read then fails
                // and its loop ends.
                this.Close();
            }

            return ok;
        }

        /// <summary>
        /// Send a test message.
        /// </summary>
        /// <param name="txMessage">The test message to send</param>
        /// <returns><b>true</b> if the returned result code is zero; otherwise <b>false</b></returns>
        public bool SendTestMessage(SyncCardTxMessage txMessage)
        {
            // A null reply makes resultCode null, so a timeout or closed connection yields false
            // just as a nonzero code does.
            SyncCardRxMessage reply = this.SendMessageWaitReply(txMessage, ResultCodeMessageCode);
            byte? resultCode = reply?.PayloadBuffer[0];
            if (reply != null)
            {
                SyncCardRxMessage.Return(reply);
            }

            return resultCode == 0;
        }

        /// <summary>
        /// Method to send a message to the Sync Card and wait for a reply message. Always returns <b>null</b> after close of connection intentional or otherwise.
        /// </summary>
        /// <param name="txMessage">Message to send</param>
        /// <param name="responseCode">The code byte of the expected response</param>
        /// <returns>The received reply message; or null if connection closed, the message could not be sent, or the wait timed out</returns>
        public SyncCardRxMessage SendMessageWaitReply(SyncCardTxMessage txMessage, byte responseCode)
        {
            if (!this.ConnectionOpen)
            {
                return null;
            }

            try
            {
                // Only one caller at a time may have a reply outstanding; this lock queues further
                // callers, while replyMessageSyncObject below is what the receiver thread shares.
                lock (this.waitReplyLock)
                {
                    try
                    {
                        // replyMessageSyncObject is an AutoResetEvent created signalled, so it
                        // works as a mutex shared with HandleRxMessage. Taking it here means the
                        // receiver cannot test waitReplyMessageCode while it is half set.
                        this.replyMessageSyncObject.WaitOne();
                        this.waitReplyMessageCode = responseCode;

                        TraceSrc.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Sending message {0}", txMessage);
                        // Clears any signal left from an earlier exchange, so the wait below can
                        // only end on a reply to this send.
                        this.messageReceivedSyncObject.Reset();
                        if (!this.Send(txMessage))
                        {
                            TraceSrc.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Unable to send message");
                            return null;
                        }

                        TraceSrc.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Waiting for return message code 0x{0:x2}", responseCode);
                        // SignalAndWait releases the reply guard and starts waiting in one step.
                        // The receiver can then store the reply, but a signal cannot be set
                        // between the release and the wait and then be lost. The call returns
                        // false after DefaultTimeout (1000 ms).
                        bool replied = WaitHandle.SignalAndWait(this.replyMessageSyncObject, this.messageReceivedSyncObject, DefaultTimeout, false);
                        // Take the guard back, so the reply state is read and cleared under it and
                        // a reply delivered late is not lost.
                        this.replyMessageSyncObject.WaitOne();
                        if (replied)
                        {
                            // the reply message field is cleared in the finally block so keep a local reference.
                            SyncCardRxMessage replyMessage = this.replyMessage;
                            // The receiver only publishes a message whose code equals
                            // waitReplyMessageCode, so this check is a second guard. A mismatched
                            // message is returned to the pool here because nothing else holds it.
                            if (replyMessage.Code != responseCode)
                            {
                                TraceSrc.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "SendMessageWaitReply: Got unexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}",
                                    replyMessage,
                                    responseCode,
                                    replyMessage.Code);

                                Console.WriteLine(Environment.StackTrace);
                                SyncCardRxMessage.Return(replyMessage);
                                return null;
                            }

                            TraceSrc.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Got return message {0}", replyMessage);

                            // The caller now owns the message. The finally block clears only the
                            // field, not the message.
                            return replyMessage;
                        }

                        TraceSrc.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}", responseCode);
                        if (this.replyMessage != null)
                        {
                            SyncCardRxMessage.Return(this.replyMessage);
                        }
                    }
                    finally
                    {
                        // Runs on success, send failure and timeout alike, with the guard held. It
                        // clears the pending code so that a later reply goes to the handlers
                        // instead, and then releases the guard.
                        this.replyMessage = null;
                        this.waitReplyMessageCode = null;
                        this.replyMessageSyncObject.Set();
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and close the connection only while it is still open. Once
                // the connection has been closed, the method just returns null as the summary
                // promises.
                if (this.ConnectionOpen)
                {
                    TraceSrc.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Send to Sync Card failed: " + ex.Message);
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
        /// Applies the flow control and baud rate settings of the Sync Card to the device.
        /// </summary>
        /// <param name="priroraDevice">The device communication object to configure</param>
        public void ConfigureDevice(PriroraDeviceCommunication priroraDevice)
        {
            if (!priroraDevice.SetFlowControl(this.flowControl))
            {
                TraceSrc.TraceEvent(TraceEventType.Warning, 0, "Sync Card unable to set flow control settings.");
            }

            if (!priroraDevice.SetBaudRate(115200u))
            {
                TraceSrc.TraceEvent(TraceEventType.Warning, 0, "Sync Card unable to set baud rate.");
            }
        }

        #endregion
        #region protected Methods
        /// <summary>
        /// Releases the resources used by this class
        /// </summary>
        /// <param name="disposing">If disposing equals <b>true</b>, 
        /// release all managed and unmanaged resources; otherwise, 
        /// release only unmanaged resource.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion
        #region private Methods
        /// <summary>
        /// Advances a circular buffer index by one, wrapping at the buffer size.
        /// </summary>
        /// <param name="index">The index to advance</param>
        /// <param name="bufferSize">The size of the buffer</param>
        private static void ModIncrBufferIndex(ref uint index, uint bufferSize)
        {
            // Results stay in 0..bufferSize-1.
            index = index + 1;
            index = index % bufferSize;
        }

        /// <summary>
        /// Moves a circular buffer index back by one, wrapping at the buffer size.
        /// </summary>
        /// <param name="index">The index to move back</param>
        /// <param name="bufferSize">The size of the buffer</param>
        private static void ModDecrBufferIndex(ref uint index, uint bufferSize)
        {
            // When index is 0 the uint subtraction wraps to uint.MaxValue. Because 2^32 is a
            // multiple of 256, the modulo gives 255, the correct wrap, but only for power-of-two
            // sizes such as RxBuffSIZE.
            index = index - 1;
            index = index % bufferSize;
        }

        /// <summary>
        /// Advances a circular buffer index by the specified count, wrapping at the buffer size.
        /// </summary>
        /// <param name="index">The index to advance</param>
        /// <param name="count">The number of positions to advance</param>
        /// <param name="bufferSize">The size of the buffer</param>
        private static void ModIncrBufferIndex(ref uint index, uint count, uint bufferSize)
        {
            // count must be less than 2^32 - index or the sum wraps before the modulo. Here count
            // is at most a few hundred.
            index = index + count;
            index = index % bufferSize;
        }

        /// <summary>
        /// Receive bytes until <paramref name="byteCount"/> received or connection closes.
        /// </summary>
        /// <param name="rxBuffer">Where to put the received bytes</param>
        /// <param name="startPosition">Index in specified buffer to put the first received byte; advanced past the received bytes</param>
        /// <param name="byteCount">The number of bytes to receive</param>
        /// <returns><b>True</b> if requested <paramref name="byteCount"/> is received; <b>false</b> if the connection closes first.</returns>
        private bool RecvInSize(byte[] rxBuffer, ref uint startPosition, uint byteCount)
        {
            // Bytes are read into a linear scratch array and then copied one by one so the write
            // can wrap around the circular buffer. byteCount must not exceed RxBuffSIZE (256).
            byte[] bytes = new byte[RxBuffSIZE];
            if (!this.ReadWhenReady(bytes, byteCount, 0))
            {
                TraceSrc.TraceEvent(TraceEventType.Error, 0, "ReadBytesAndWriteToCircularBuffer: Failed to read bytes. Closing connection.");
                this.Close();
                return false;
            }

            // Injects a test failure after a successful read. The bytes just read are dropped and
            // the connection is closed, as for a real read failure.
            if (this.simulateError)
            {
                TraceSrc.TraceEvent(TraceEventType.Error, 0, "ReadBytesAndWriteToCircularBuffer: This is a simulated TestClose error.");
                this.simulateError = false;
                this.Close();
                return false;
            }

            for (uint i = 0; i < byteCount; i++)
            {
                // startPosition is the caller's write index and is left pointing at the next free
                // slot.
                rxBuffer[startPosition] = bytes[i];
                ModIncrBufferIndex(ref startPosition, RxBuffSIZE);
            }

            return true;
        }

        /// <summary>
        /// Copy the specified number of bytes from the circular buffer to the specified linear buffer.
        /// </summary>
        /// <param name="rxBuffer">The circular buffer to copy from</param>
        /// <param name="currentPosition">The index in the circular buffer to copy from</param>
        /// <param name="destinationBuffer">The linear buffer to copy to</param>
        /// <param name="byteCountToCopy">The number of bytes to copy</param>
        private void CopyCircularToLinearBuff(byte[] rxBuffer, uint currentPosition, byte[] destinationBuffer, uint byteCountToCopy)
        {
            // Reads wrap at RxBuffSIZE. The destination must hold at least byteCountToCopy bytes.
            for (int i = 0; i < byteCountToCopy; i++)
            {
                destinationBuffer[i] = rxBuffer[currentPosition];
                ModIncrBufferIndex(ref currentPosition, RxBuffSIZE);
            }
        }

        /// <summary>
        /// Determine if the first two bytes at the current position represent a valid message start code and message type; then extract the Length of the Message portion of the message.
        /// </summary>
        /// <param name="rxBuffer">The byte array to look in</param>
        /// <param name="currentPosition">Index of STX in rxBuffer</param>
        /// <param name="length">The length of the data portion of the message</param>
        /// <param name="quiet">Suppress logging of rejected message when true</param>
        /// <returns>Returns <b>true</b> if the message start is valid; otherwise returns <b>false</b></returns>
        private bool ValidHeaderInCircularBuffer(byte[] rxBuffer, uint currentPosition, out uint length, bool quiet = false)
        {
            length = 0;

            // Frame layout: STX (0x02), message type, payload length, payload, then one checksum
            // byte. A frame is length + 4 bytes long.
            if (rxBuffer[currentPosition] != StxByteValue)
            {
                if (quiet == false)
                {
                    TraceSrc.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid start code ({0:x2}).", rxBuffer[currentPosition]);
                }

                return false;
            }

            ModIncrBufferIndex(ref currentPosition, RxBuffSIZE);

            var receivedMessageType = rxBuffer[currentPosition];
            if (!SyncCardMessageCodes.ValidRxMessageType(receivedMessageType))
            {
                if (quiet == false)
                {
                    TraceSrc.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid data type {0:x2}", receivedMessageType);
                }

                return false;
            }

            ModIncrBufferIndex(ref currentPosition, RxBuffSIZE);

            // length is set before the count check, so a caller that ignores the false result
            // still sees the rejected length.
            length = rxBuffer[currentPosition];
            if (!SyncCardMessageCodes.ValidRxMessageDataCount(receivedMessageType, rxBuffer[currentPosition]))
            {
                if (quiet == false)
                {
                    TraceSrc.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}", length, receivedMessageType);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Create a <see cref="SyncCardRxMessage"/> using the specified circular buffer and check its CRC.
        /// </summary>
        /// <param name="rxBuffer">The buffer containing the received message (circular)</param>
        /// <param name="currentPosition">Index of the STX byte for the message in the buffer</param>
        /// <param name="rxMessage">The received message object</param>
        /// <param name="quiet">Whether to log CRC check failures or not</param>
        /// <returns>True if message CRC is valid; otherwise false</returns>
        private bool CreateMessageFromCircularBuffer(byte[] rxBuffer, uint currentPosition, out SyncCardRxMessage rxMessage, bool quiet = false)
        {
            // Create a message from CB
            rxMessage = SyncCardRxMessage.Allocate();

            // Copy the 3 bytes of the header (STX, Command/Resp, Length) to the message header buffer
            this.CopyCircularToLinearBuff(rxBuffer, currentPosition, rxMessage.HeaderBuffer, 3);

            // Increment the start of message
            ModIncrBufferIndex(ref currentPosition, 3, RxBuffSIZE);

            // Copy Payload Data + CRC
            this.CopyCircularToLinearBuff(rxBuffer, currentPosition, rxMessage.PayloadBuffer, rxMessage.PayloadLength + 1u);
            // CheckCrc reports both values so a failure can log what was computed and what was
            // received.
            if (!rxMessage.CheckCrc(out byte calculatedCrc, out byte receivedCrc))
            {
                if (quiet == false)
                {
                    TraceSrc.TraceEvent(TraceEventType.Error, 0, "CreateMessageFromCircularBuffer: Message failed CRC (calculated {0:x2}, got {1:x2}). Message type {2:x2} length {3:x2}", calculatedCrc, receivedCrc, rxMessage.Code, rxMessage.PayloadLength);
                }

                // On a failure the message goes back to the pool and the out value is null, so
                // callers never receive a half-built message.
                SyncCardRxMessage.Return(rxMessage);
                rxMessage = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deliver a received message to the registered handler.
        /// </summary>
        /// <param name="rxMessage">The received message</param>
        private void HandleRxMessage(SyncCardRxMessage rxMessage)
        {
            try
            {
                // Immediately lock the sync object
                this.replyMessageSyncObject.WaitOne();

                // A reply being waited for is handed to SendMessageWaitReply before any handler
                // sees it. It is not returned to the pool here, because the waiting caller becomes
                // its owner.
                if (this.waitReplyMessageCode.HasValue && rxMessage.Code == this.waitReplyMessageCode.Value)
                {
                    this.waitReplyMessageCode = null;
                    this.replyMessage = rxMessage;
                    // Set while this thread still holds replyMessageSyncObject. The waiter wakes,
                    // but its finally block cannot clear state until the finally block here
                    // releases the guard.
                    this.messageReceivedSyncObject.Set();
                    return;
                }

                // During a firmware update every message that is not an awaited reply is discarded
                // and returned to the pool.
                if (this.firmwareUpdateMode == false)
                {
                    // Skip tracing heartbeat messages so the logs stay useful
                    if (rxMessage.Code != HeartbeatMessageCode)
                    {
                        TraceSrc.TraceEvent(TraceEventType.Verbose, 0, "HandleRxMessage: Handle message {0}", rxMessage);
                    }

                    // The handler dictionary is read here without a lock, which is why handlers
                    // must be added only while the connection is closed.
                    if (this.handlers.ContainsKey(rxMessage.Code))
                    {
                        // Find the code entry, and then call the attached member delegate method.
                        RxMessageHandler handler = this.handlers[rxMessage.Code];

                        if (handler != null)
                        {
                            try
                            {
                                // A message passed to a handler is not returned to the pool here,
                                // so the handler owns it.
                                handler(rxMessage);
                            }
                            catch (Exception ex)
                            {
                                TraceSrc.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Handler failed with {0}", ex);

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
                            TraceSrc.TraceEvent(TraceEventType.Warning, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2}", rxMessage.Code);
                        }

                        // Messages with no registered code go back to the pool so they are not
                        // lost from it.
                        SyncCardRxMessage.Return(rxMessage);
                    }
                }
                else
                {
                    TraceSrc.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update", rxMessage.Code);
                    SyncCardRxMessage.Return(rxMessage);
                }
            }
            finally
            {
                // Always releases the guard, even when a handler throws, so a waiting
                // SendMessageWaitReply is never locked out for good.
                this.replyMessageSyncObject.Set();
            }
        }

        /// <summary>
        /// Receiver thread that monitors the USB bus for messages from the Sync Card.
        /// </summary>
        private void SyncCardReceiver()
        {
            // Runs on the receiver thread itself, registering it with ThreadManager from inside
            // the thread.
            ThreadManager.Add((string)null);

            try
            {
                this.ReceiverLoop();
            }
            catch (Exception ex)
            {
                TraceSrc.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Failed because: {0}", ex);

                try
                {
                    // Closing makes any SendMessageWaitReply caller see a closed connection
                    // instead of waiting on a receiver that has died.
                    if (this.ConnectionOpen)
                    {
                        this.Close();
                    }
                }
                catch (Exception ex2)
                {
                    TraceSrc.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Trying to close after error failed because: {0}", ex2);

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
        /// Parses frames from the circular buffer. currentPosition is the read index (start of the
        /// candidate frame), lastMessagePosition is the write index (next free slot), and
        /// currBufferSize is the number of unread bytes between them.
        /// </summary>
        private void ReceiverLoop()
        {
            byte[] rxBuffer = new byte[RxBuffSIZE];
            uint currBufferSize = 0;
            uint lastMessagePosition = 0;
            uint currentPosition = 0;

            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                // Tops up to a full 3-byte header before validating. Bytes left over from a
                // previous frame or a skipped byte count toward it.
                if (currBufferSize < MessageHeaderLength)
                {
                    var numOfMessageMissing = MessageHeaderLength - currBufferSize;
                    if (!this.RecvInSize(rxBuffer, ref lastMessagePosition, numOfMessageMissing))
                    {
                        break;
                    }

                    currBufferSize += numOfMessageMissing;
                }

                // The first check is quiet. Logging is left to the second check, made after
                // recovery, so recoverable corruption is not reported as an error.
                if (!this.ValidHeaderInCircularBuffer(rxBuffer, currentPosition, out uint length, quiet: true))
                {
                    // Can't find valid message in buffer, try to correct and try again
                    this.validHeaderFirstChanceErrors++;
                    // Recovery may insert a byte, which changes currBufferSize and
                    // lastMessagePosition through ref. currentPosition stays where it is.
                    if (!this.TryErrorRecovery(rxBuffer, currentPosition, out length, ref currBufferSize, ref lastMessagePosition))
                    {
                        // Recovery failed, skip the first byte
                        ModIncrBufferIndex(ref currentPosition, RxBuffSIZE);

                        // Reduce the size as we skipped the first byte
                        currBufferSize--;

                        // Try and create the message
                        continue;
                    }

                    // Recovery only claims the frame may be valid, so the header is checked again.
                    // If it still fails, one byte is dropped and the scan resyncs.
                    if (!this.ValidHeaderInCircularBuffer(rxBuffer, currentPosition, out length, quiet: false))
                    {
                        this.validHeaderSecondChanceErrors++;
                        ModIncrBufferIndex(ref currentPosition, RxBuffSIZE);
                        currBufferSize--;
                        continue;
                    }
                }

                // Read payload data AFTER the length byte
                var payloadAndCrcLength = length + 1;
                // Reads only the part of the payload and checksum that is not already in the
                // buffer, so bytes loaded by recovery or left over from earlier reads are counted.
                var frameLength = MessageHeaderLength + payloadAndCrcLength;
                if (currBufferSize < frameLength)
                {
                    var readLength = frameLength - currBufferSize;
                    if (!this.RecvInSize(rxBuffer, ref lastMessagePosition, readLength))
                    {
                        break;
                    }

                    currBufferSize += readLength;
                }

                // Try and create the message, we have a valid length and header
                if (!this.CreateMessageFromCircularBuffer(rxBuffer, currentPosition, out SyncCardRxMessage rxMessage, quiet: true))
                {
                    this.createMessageFirstChanceErrors++;
                    // A checksum failure on a header that looked valid gets the same repair
                    // attempt, since a missing byte can still leave a plausible header.
                    if (!this.TryErrorRecovery(rxBuffer, currentPosition, out length, ref currBufferSize, ref lastMessagePosition))
                    {
                        // Recovery failed, skip the first byte
                        ModIncrBufferIndex(ref currentPosition, RxBuffSIZE);

                        // Reduce the size as we skipped the first byte
                        currBufferSize--;

                        // Try and create the message
                        continue;
                    }

                    if (!this.CreateMessageFromCircularBuffer(rxBuffer, currentPosition, out rxMessage, quiet: false))
                    {
                        this.createMessageSecondChanceErrors++;
                        ModIncrBufferIndex(ref currentPosition, RxBuffSIZE);
                        currBufferSize--;
                        continue;
                    }
                }

                this.HandleRxMessage(rxMessage);

                // Increment the index to retrieve
                // 4 because 1 STX, 1 Message Type, 1 Length and 1 CRC
                var count = length + 3 + 1;
                ModIncrBufferIndex(ref currentPosition, count, RxBuffSIZE);

                // Any bytes left over already belong to the next frame and are parsed on the next
                // pass without another read.
                currBufferSize -= count;
            }
        }

        /// <summary>
        /// Print a circular buffer as a linear string.
        /// </summary>
        /// <param name="preamble">Text to print before buffer contents</param>
        /// <param name="rxBuffer">Buffer to print from</param>
        /// <param name="currentPosition">Index in buffer of the first byte to print</param>
        /// <param name="stopPosition">Index in buffer of the likely beginning next message</param>
        private void PrintCircularBuffer(string preamble, byte[] rxBuffer, uint currentPosition, uint stopPosition)
        {
            // stopPosition is exclusive. An empty range still prints the preamble and an empty
            // line after "<Empty>".
            if (currentPosition == stopPosition)
            {
                Console.WriteLine("<Empty>");
            }

            Console.Write("{0} |", preamble);
            while (currentPosition != stopPosition)
            {
                Console.Write("{0:x2}|", rxBuffer[currentPosition]);
                ModIncrBufferIndex(ref currentPosition, RxBuffSIZE);
            }

            Console.WriteLine();
        }

        /// <summary>
        /// Chooses and runs the recovery matching the kind of corruption found at the start of the message.
        /// </summary>
        /// <param name="rxBuffer">Buffer containing the bytes read from the connection - maybe overwritten in recovery</param>
        /// <param name="currentPosition">Index in rxBuffer of start of message</param>
        /// <param name="length">Set to the data byte length of the recovered message</param>
        /// <param name="currentMessageSize">Number of bytes in rxBuffer - maybe incremented in recovery!</param>
        /// <param name="lastMessagePosition">Last index in rxBuffer to containing good data - maybe incremented in recovery</param>
        /// <returns>True to tell caller that message may be valid; false otherwise</returns>
        private bool TryErrorRecovery(byte[] rxBuffer, uint currentPosition, out uint length, ref uint currentMessageSize, ref uint lastMessagePosition)
        {
            TraceSrc.TraceEvent(TraceEventType.Information, 0, "TryErrorRecovery called...");

            length = 0;

            try
            {
                byte[] header = new byte[3];
                // Only the first three bytes decide the repair. A good STX followed by a valid
                // type means the length byte is the suspect; a first byte that is itself a valid
                // type means the STX was lost.
                this.CopyCircularToLinearBuff(rxBuffer, currentPosition, header, 3);

                // Fixed-length types get their known size as the length. Variable-length types
                // must search for where the checksum falls.
                if (header[0] == StxByteValue && SyncCardMessageCodes.ValidRxMessageType(header[1]))
                {
                    if (SyncCardMessageCodes.FixedLengthMessage(header[1]))
                    {
                        return this.MissingFixedLengthRecovery(header[1], rxBuffer, currentPosition, out length, ref currentMessageSize, ref lastMessagePosition);
                    }

                    return this.MissingVariableLengthRecovery(header[1], rxBuffer, currentPosition, out length, ref currentMessageSize, ref lastMessagePosition);
                }

                if (SyncCardMessageCodes.ValidRxMessageType(header[0]))
                {
                    return this.MissingStxRecovery(rxBuffer, currentPosition, out length, ref currentMessageSize, ref lastMessagePosition);
                }
            }
            catch (Exception ex)
            {
                TraceSrc.TraceEvent(TraceEventType.Error, 0, "TryErrorRecovery: Encountered exception: {0}", ex);

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }

            // Any other pattern, such as an unknown type byte, cannot be repaired, and the caller
            // drops a byte.
            return false;
        }

        /// <summary>
        /// Attempts to recover from STX byte not present. Called when the first byte is a valid message type.
        /// </summary>
        /// <param name="rxBuffer">Buffer containing the bytes read from the connection - maybe overwritten in recovery</param>
        /// <param name="currentPosition">Index in rxBuffer of start of message</param>
        /// <param name="length">Set to the data byte length of the recovered message</param>
        /// <param name="currentMessageSize">Number of bytes in rxBuffer - maybe incremented in recovery!</param>
        /// <param name="lastMessagePosition">Last index in rxBuffer to containing good data - maybe incremented in recovery</param>
        /// <returns>True to tell caller that message may be valid; false otherwise</returns>
        private bool MissingStxRecovery(byte[] rxBuffer, uint currentPosition, out uint length, ref uint currentMessageSize, ref uint lastMessagePosition)
        {
            this.missingStxRecoveryAttempts++;
            TraceSrc.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingStx called....");

            length = 0;

            if (TraceSrc.Switch.ShouldTrace(TraceEventType.Information))
            {
                this.PrintCircularBuffer("    Before: ", rxBuffer, currentPosition, lastMessagePosition);
            }

            // Load desired message type and length
            byte[] buffer = new byte[2];
            this.CopyCircularToLinearBuff(rxBuffer, currentPosition, buffer, 2);

            // The length is limited to 252 so the repaired frame (length + 4 bytes) fits the
            // 256-byte buffer. For example, a length of 252 gives a 256-byte frame.
            if (buffer[1] > RxBuffSIZE - 4)
            {
                TraceSrc.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingStx: Invalid length {0:x2}", buffer[1]));

                this.missingStxRecoveryFailures++;
                return false;
            }

            // we have the message type and length, calculate the expected message length and check for more bytes available   
            var messageLength = 2u + buffer[1] + 1u;         // message type + length + data + CRC count, doesn't include STX

            // Read in minimum number of bytes necessary to try and recover
            if (currentMessageSize < messageLength)
            {
                var readLength = messageLength - currentMessageSize;
                if (!this.RecvInSize(rxBuffer, ref lastMessagePosition, readLength))
                {
                    this.missingStxRecoveryFailures++;
                    return false;
                }

                currentMessageSize += readLength;
            }

            if (TraceSrc.Switch.ShouldTrace(TraceEventType.Information))
            {
                this.PrintCircularBuffer("    Message loaded: ", rxBuffer, currentPosition, lastMessagePosition);
            }

            // sum the bytes in the message to calculate CRC and compare to received CRC
            var crcIndex = currentPosition;
            byte crc = 0;
            // The checksum is the 8-bit sum of every byte before it, wrapping at 256. It covers
            // messageLength - 1 bytes and leaves crcIndex on the received checksum.
            for (int i = 0; i < (messageLength - 1); i++)
            {
                crc += rxBuffer[crcIndex];
                ModIncrBufferIndex(ref crcIndex, RxBuffSIZE);
            }

            // Compensate for STX not being there
            crc += StxByteValue;

            // do they match?
            if (crc == rxBuffer[crcIndex])
            {
                TraceSrc.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingStx: Checksum matches with added STX ({0:x2})", crc));

                // move the data up in the buffer by one to make space for the missing STX and insert it
                this.CopyCircularBufferBack(rxBuffer, currentPosition, StxByteValue, lastMessagePosition);

                // check in case lastMessagePosition just wrapped
                ModIncrBufferIndex(ref lastMessagePosition, RxBuffSIZE);

                // bump count to compensate for added STX
                currentMessageSize++;

                // assign return value
                length = buffer[1];

                if (TraceSrc.Switch.ShouldTrace(TraceEventType.Information))
                {
                    this.PrintCircularBuffer("    After: ", rxBuffer, currentPosition, lastMessagePosition);
                }

                return true;
            }

            // otherwise abandon the recovery
            TraceSrc.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingStx: Checksum mismatch: " + string.Format("calculated {0:x2} got {1:x2}", crc, rxBuffer[crcIndex]));

            this.missingStxRecoveryFailures++;
            return false;
        }

        /// <summary>
        /// Attempts to recover from missing data byte(s). Called only when the message type is valid and has fixed length.
        /// </summary>
        /// <param name="dataMessageType">The received message type byte</param>
        /// <param name="rxBuffer">Buffer containing the bytes read from the connection - maybe overwritten in recovery</param>
        /// <param name="currentPosition">Index in rxBuffer of start of message</param>
        /// <param name="length">Set to expected data byte length of message - might be unexpected if message from SC firmware is corrupted</param>
        /// <param name="currentMessageSize">Number of bytes in rxBuffer - maybe incremented in recovery!</param>
        /// <param name="lastMessagePosition">Last index in rxBuffer to containing good data - maybe incremented in recovery</param>
        /// <returns>True to tell caller that message may be valid; false otherwise</returns>
        private bool MissingFixedLengthRecovery(byte dataMessageType, byte[] rxBuffer, uint currentPosition, out uint length, ref uint currentMessageSize, ref uint lastMessagePosition)
        {
            this.missingFixedLengthRecoveryAttempts++;
            TraceSrc.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingFixedLength called...");

            length = 0;

            if (TraceSrc.Switch.ShouldTrace(TraceEventType.Information))
            {
                this.PrintCircularBuffer("    Before: ", rxBuffer, currentPosition, lastMessagePosition);
            }

            // Expected length of message we're looking for: STX + data type + data + CRC.
            var messageLength = 2u + SyncCardMessageCodes.MaxBytesInMessage(dataMessageType) + 1u;

            // Read in minimum number of bytes necessary to try and recover
            if (currentMessageSize < messageLength)
            {
                var readLength = messageLength - currentMessageSize;
                if (!this.RecvInSize(rxBuffer, ref lastMessagePosition, readLength))
                {
                    this.missingFixedLengthRecoveryFailures++;
                    return false;
                }

                currentMessageSize += readLength;
            }

            if (TraceSrc.Switch.ShouldTrace(TraceEventType.Information))
            {
                this.PrintCircularBuffer("    Message loaded: ", rxBuffer, currentPosition, lastMessagePosition);
            }

            // sum the bytes in the message to calculate CRC and compare to received CRC
            var crcIndex = currentPosition;
            byte crc = 0;
            // Sums STX, type and data, then adds the expected length for the missing length byte.
            for (int i = 0; i < (messageLength - 1); i++)
            {
                crc += rxBuffer[crcIndex];
                ModIncrBufferIndex(ref crcIndex, RxBuffSIZE);
            }

            crc += SyncCardMessageCodes.MaxBytesInMessage(dataMessageType);

            if (crc == rxBuffer[crcIndex])
            {
                if (TraceSrc.Switch.ShouldTrace(TraceEventType.Information))
                {
                    this.PrintCircularBuffer(string.Format("    Checksum matches({0:x2}): ", crc), rxBuffer, currentPosition, lastMessagePosition);
                }

                // shift the data after the message type by one to make space for the missing length byte
                uint lengthPosition = currentPosition;
                ModIncrBufferIndex(ref lengthPosition, 2u, RxBuffSIZE); // index of the length byte

                // Inserts the known length at the length-byte slot, pushing data and checksum up
                // by one.
                this.CopyCircularBufferBack(rxBuffer, lengthPosition, SyncCardMessageCodes.MaxBytesInMessage(dataMessageType), lastMessagePosition);

                // The checksum has moved up one place.
                ModIncrBufferIndex(ref crcIndex, RxBuffSIZE);

                // check in case lastMessagePosition just wrapped
                ModIncrBufferIndex(ref lastMessagePosition, RxBuffSIZE);

                // bump count to compensate for missing length byte added
                currentMessageSize++;

                // assign return value
                length = SyncCardMessageCodes.MaxBytesInMessage(dataMessageType);

                if (TraceSrc.Switch.ShouldTrace(TraceEventType.Information))
                {
                    this.PrintCircularBuffer("    After: ", rxBuffer, currentPosition, lastMessagePosition);
                }

                return true;
            }

            TraceSrc.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingFixedLength: Checksum mismatch: " + string.Format("calculated {0:x2} got {1:x2}", crc, rxBuffer[crcIndex]));
            this.missingFixedLengthRecoveryFailures++;
            return false;
        }

        /// <summary>
        /// Attempts to recover from missing wrong data byte (length) for variable length messages. Called only when the message type is valid and has a variable length.
        /// </summary>
        /// <param name="dataMessageType">The received message type byte</param>
        /// <param name="rxBuffer">Buffer containing the bytes read from the connection - maybe overwritten in recovery</param>
        /// <param name="currentPosition">Index in rxBuffer of start of message</param>
        /// <param name="length">Set to expected data byte length of message - might be unexpected if message from SC firmware is corrupted</param>
        /// <param name="currentMessageSize">Number of bytes in rxBuffer - maybe incremented in recovery!</param>
        /// <param name="lastMessagePosition">Last index in rxBuffer to containing good data - maybe incremented in recovery</param>
        /// <returns>True to tell caller that message may be valid; false otherwise</returns>
        private bool MissingVariableLengthRecovery(byte dataMessageType, byte[] rxBuffer, uint currentPosition, out uint length, ref uint currentMessageSize, ref uint lastMessagePosition)
        {
            this.missingVariableLengthRecoveryAttempts++;
            TraceSrc.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingVariableLength called.");

            length = 0;

            if (TraceSrc.Switch.ShouldTrace(TraceEventType.Information))
            {
                this.PrintCircularBuffer("    Before: ", rxBuffer, currentPosition, lastMessagePosition);
            }

            // Expected length of message we're looking for: STX + data type + min data + CRC + SnoopOffset
            var messageLength = 2u + SyncCardMessageCodes.MinBytesInMessage(dataMessageType) + 1u + 1u;

            // Read in minimum number of bytes necessary to try and recover
            if (currentMessageSize < messageLength)
            {
                var readLength = messageLength - currentMessageSize;
                if (!this.RecvInSize(rxBuffer, ref lastMessagePosition, readLength))
                {
                    this.missingVariableLengthRecoveryFailures++;
                    return false;
                }

                currentMessageSize += readLength;
            }

            if (TraceSrc.Switch.ShouldTrace(TraceEventType.Information))
            {
                this.PrintCircularBuffer("    Min. message in buffer.", rxBuffer, currentPosition, lastMessagePosition);
            }

            int crcMoveCount = 0;
            var crcIndex = currentPosition;
            byte crc = 0;
            // Sums STX, type and the minimum data, leaving crcIndex on the first candidate
            // checksum byte.
            for (int i = 0; i < SyncCardMessageCodes.MinBytesInMessage(dataMessageType) + 2; i++)
            {
                crc += rxBuffer[crcIndex];
                ModIncrBufferIndex(ref crcIndex, RxBuffSIZE);
                crcMoveCount++;
            }

            // test for good message start one byte after crc
            var snoopOffsetIndex = crcIndex;
            ModIncrBufferIndex(ref snoopOffsetIndex, RxBuffSIZE);
            // Grows the assumed payload one byte at a time until the candidate byte equals the
            // running sum plus the payload count so far (the lost length byte) and the byte after
            // it looks like a frame start (STX or a valid type).
            // The search stops once the payload reaches MaxBytesInMessage.
            while (((byte)(crc + crcMoveCount - 2) != rxBuffer[crcIndex] || !(rxBuffer[snoopOffsetIndex] == StxByteValue || SyncCardMessageCodes.ValidRxMessageType(rxBuffer[snoopOffsetIndex]))) &&
                    (messageLength < (SyncCardMessageCodes.MaxBytesInMessage(dataMessageType) + 4)))
            {
                messageLength++;

                // Read in minimum number of bytes necessary to try and recover
                if (currentMessageSize < messageLength)
                {
                    var readLength = messageLength - currentMessageSize;
                    if (!this.RecvInSize(rxBuffer, ref lastMessagePosition, readLength))
                    {
                        this.missingVariableLengthRecoveryFailures++;
                        return false;
                    }

                    currentMessageSize += readLength;
                }

                // The candidate that did not match becomes a data byte, so it joins the sum before
                // the checksum window moves on.
                crc += rxBuffer[crcIndex];

                ModIncrBufferIndex(ref crcIndex, RxBuffSIZE);
                ModIncrBufferIndex(ref snoopOffsetIndex, RxBuffSIZE);

                crcMoveCount++;
            }

            TraceSrc.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingLength: Completed {0} moves...", crcMoveCount));

            if (TraceSrc.Switch.ShouldTrace(TraceEventType.Information))
            {
                this.PrintCircularBuffer("    After looking for CRC: ", rxBuffer, currentPosition, lastMessagePosition);
            }

            if ((byte)(crc + crcMoveCount - 2) == rxBuffer[crcIndex])
            {
                // crcMoveCount counts the summed bytes (STX, type and data), so the payload length
                // is that count minus 2. For example, 7 moves give a length of 5.
                var newLengthByte = (byte)(crcMoveCount - 2);
                TraceSrc.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingLength: Checksum matches! ({0:x2}) New length is {1:x2}", crc, newLengthByte));

                // The search above has already read the byte after the checksum, so the snoop test
                // below looks at received data.
                if (currentMessageSize < messageLength)
                {
                    // consume the extra byte used to snoop ahead
                    var readLength = messageLength - currentMessageSize;
                    if (!this.RecvInSize(rxBuffer, ref lastMessagePosition, readLength))
                    {
                        TraceSrc.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingVariableLength: Failed to read in bytes.");
                        this.missingVariableLengthRecoveryFailures++;
                        return false;
                    }

                    currentMessageSize += readLength;
                }

                if (TraceSrc.Switch.ShouldTrace(TraceEventType.Information))
                {
                    this.PrintCircularBuffer("    Checksum matches: ", rxBuffer, currentPosition, lastMessagePosition);
                }

                // Both conditions are tested again because the search loop can also stop by
                // reaching its maximum length.
                if (rxBuffer[snoopOffsetIndex] == StxByteValue || SyncCardMessageCodes.ValidRxMessageType(rxBuffer[snoopOffsetIndex]))
                {
                    // index of the length byte
                    uint lengthPosition = currentPosition;
                    ModIncrBufferIndex(ref lengthPosition, 2u, RxBuffSIZE);

                    // insert the new length byte
                    this.CopyCircularBufferBack(rxBuffer, lengthPosition, newLengthByte, lastMessagePosition);

                    // adjust the CRC value
                    ModIncrBufferIndex(ref crcIndex, RxBuffSIZE);

                    // check for the last byte position and wrap it if required
                    ModIncrBufferIndex(ref lastMessagePosition, RxBuffSIZE);

                    // bump count to compensate for adjustments (increased)
                    currentMessageSize++;

                    // assign return value
                    length = newLengthByte;

                    if (TraceSrc.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        this.PrintCircularBuffer("    After: ", rxBuffer, currentPosition, lastMessagePosition);
                    }

                    return true;
                }
                else
                {
                    TraceSrc.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "TryRecoverFromMissingLength: Variable length: Snoop failed for " +
                        string.Format("Message type {0:x2}. Byte after CRC was {1:x2}", dataMessageType, rxBuffer[snoopOffsetIndex]));
                }
            }
            else
            {
                TraceSrc.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "TryRecoverFromMissingLength: Variable length: Failed to find valid CRC. " + string.Format("Message type {0:x2}.", dataMessageType));
            }

            this.missingVariableLengthRecoveryFailures++;

            return false;
        }

        /// <summary>
        /// Moves bytes in the circular buffer up by one in place to make room for inserting a byte in the buffer.
        /// </summary>
        /// <param name="rxBuffer">The buffer to adjust</param>
        /// <param name="currentPosition">Index in the buffer where the byte is inserted</param>
        /// <param name="value">The byte value to insert</param>
        /// <param name="lastTargetPosition">Index in the buffer of the last byte to receive moved data.</param>
        private void CopyCircularBufferBack(byte[] rxBuffer, uint currentPosition, byte value, uint lastTargetPosition)
        {
            // Copies from the top down so no byte is overwritten before it has been moved. Bytes
            // from currentPosition up to lastTargetPosition - 1 end one place higher, and
            // lastTargetPosition must not equal currentPosition.
            uint copyFrom = lastTargetPosition;
            ModDecrBufferIndex(ref copyFrom, RxBuffSIZE);

            while (copyFrom != currentPosition)
            {
                rxBuffer[lastTargetPosition] = rxBuffer[copyFrom];

                // make sure both pointers guaranteed to always end up within valid range
                ModDecrBufferIndex(ref lastTargetPosition, RxBuffSIZE);
                ModDecrBufferIndex(ref copyFrom, RxBuffSIZE);
            }

            // The loop stops before moving the byte at currentPosition, so it is moved here before
            // value is written over its old slot.
            rxBuffer[lastTargetPosition] = rxBuffer[copyFrom];
            rxBuffer[currentPosition] = value;
        }
        #endregion
    }
}
