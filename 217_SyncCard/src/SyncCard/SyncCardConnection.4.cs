using FTD2XX_NET;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.FtdiComms;
using PRIRORA.SerialFramework;
using PRIRORA.SyncCard;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace SyncCard
{
    /// <summary>
    /// This class represent the connection to the sync card.
    /// </summary>
    internal sealed class SyncCardConnection : Connection
    {
        #region Enclosed Types
        /// <summary>
        /// Sync card message handler.
        /// </summary>
        /// <param name="rxMessage">The message.</param>
        public delegate void RxMessageHandler(SyncCardRxMessage rxMessage);
        #endregion Enclosed Types

        #region Fields
        /// <summary>
        /// Time in milliseconds to wait for a reply.
        /// </summary>
        private const int ReplyTimeout = 1000;

        /// <summary>
        /// Length of a transmit period in milliseconds.
        /// </summary>
        private const int TransmitPeriod = 10;

        /// <summary>
        /// Maximum number of bytes that may be sent in one transmit period.
        /// </summary>
        private const int TransmitBufferSize = 64;

        /// <summary>
        /// Capacity of the receive circular buffer.
        /// </summary>
        private const uint CircularBufferSize = 256;

        /// <summary>
        /// The byte that starts every message.
        /// </summary>
        private const byte StartOfTextByte = 2;

        /// <summary>
        /// Number of bytes in a message header (STX, message code, length).
        /// </summary>
        private const uint MessageHeaderLength = 3;

        /// <summary>
        /// Largest payload length accepted when recovering from a missing STX.
        /// </summary>
        private const uint MaxMessageLength = 252;

        /// <summary>
        /// The message code of the reply to a command.
        /// </summary>
        private const byte CommandReplyCode = 0xFF;

        /// <summary>
        /// Message code that is not traced when handled, to reduce the trace output.
        /// </summary>
        private const byte UntracedMessageCode = 0x90;

        /// <summary>
        /// The receive thread.
        /// </summary>
        private Thread receiveThread;

        /// <summary>
        /// The message code of the reply being waited for, if any.
        /// </summary>
        private uint? waitReplyCode;

        /// <summary>
        /// The reply message handed over by the receive thread.
        /// </summary>
        private SyncCardRxMessage replyMessage;

        /// <summary>
        /// Signaled by the FTDI driver when Rx data arrives.
        /// </summary>
        private AutoResetEvent rxDataEvent;

        /// <summary>
        /// True while the sync card is being flash updated.
        /// </summary>
        private bool flashUpdateMode;

        private int missingStxAttempts;
        private int missingStxFailures;
        private int missingFixedLengthAttempts;
        private int missingFixedLengthFailures;
        private int missingVariableLengthAttempts;
        private int missingVariableLengthFailures;
        private int validHeaderFirstChanceErrors;
        private int validHeaderSecondChanceErrors;
        private int createMessageFirstChanceErrors;
        private int createMessageSecondChanceErrors;

        /// <summary>
        /// Number of bytes sent in the current transmit period.
        /// </summary>
        private int bytesSentInPeriod;

        /// <summary>
        /// Tick count at the start of the current transmit period.
        /// </summary>
        private int periodStartTime;

        /// <summary>
        /// Set to simulate an error on the next read.
        /// </summary>
        private bool simulatedErrorPending;

        /// <summary>
        /// Whether to warn when a message arrives that has no handler.
        /// </summary>
        private bool warnOnUnhandledMessage;

        /// <summary>
        /// This object needs to be locked whenever sending a message and waiting for the reply.
        /// </summary>
        private readonly object sendLock = new object();

        /// <summary>
        /// This token guards the reply hand-over and the message handlers.
        /// </summary>
        private readonly EventWaitHandle handlerLock = new AutoResetEvent(true);

        /// <summary>
        /// Maps messages to message handlers.
        /// </summary>
        private readonly Dictionary<byte, RxMessageHandler> messageHandlers = new Dictionary<byte, RxMessageHandler>();
        #endregion

        #region Fields after Properties
        /// <summary>
        /// Reply token that is signaled when the reply arrives.
        /// </summary>
        private readonly EventWaitHandle replyToken = new AutoResetEvent(false);
        #endregion Fields after Properties

        #region Constructors
        /// <summary>
        /// Create the connection using the FTDI comms driver.
        /// </summary>
        public SyncCardConnection(string name)
            : base(name, new FtdiCommsDriver())
        {
            // Create the thread. It will be started once we're open in Open().
            receiveThread = new Thread(ReceiverThread) { IsBackground = true, Name = "Sync Card Rx Thread" };

            // Add the receive thread to the thread manager to be monitored by the Watchdog.
            ThreadManager.Add(receiveThread);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Used to log extra information about what's going on with the physical connection to the sync card.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SyncCardConnection", SourceLevels.Warning);

        /// <summary>
        /// Get the comms driver as an FTDI specific driver.
        /// </summary>
        private FtdiCommsDriver FtdiDriver
        {
            get
            {
                return CommsDriver as FtdiCommsDriver;
            }
        }

        /// <summary>
        /// Get and set the warning option.
        /// </summary>
        public bool WarnOnUnhandledMessage
        {
            get
            {
                return warnOnUnhandledMessage;
            }

            set
            {
                warnOnUnhandledMessage = value;
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Dumps current status.
        /// </summary>
        /// <param name="preamble">Text to write at the start of each line.</param>
        public override void Show(string preamble)
        {
            // Call base.
            base.Show(preamble);

            // Show connection specific stuff.
            FTDI ftdiDevice = FtdiDriver.FtdiDevice;
            Console.WriteLine($"{preamble}FTDI device: {(ftdiDevice?.ToString() ?? "Null")}");
            Console.WriteLine($"{preamble}Firmware update mode: {flashUpdateMode}");
            Console.WriteLine($"{preamble}Wait reply message code: {(waitReplyCode.HasValue ? $"{waitReplyCode:X2}" : "No reply is being waited for")}");
            Console.WriteLine($"{preamble}Missing STX recovery attempts: {missingStxAttempts}");
            Console.WriteLine($"{preamble}Missing STX recovery failures: {missingStxFailures}");
            Console.WriteLine($"{preamble}Missing fixed length recovery attempts: {missingFixedLengthAttempts}");
            Console.WriteLine($"{preamble}Missing fixed length recovery failures: {missingFixedLengthFailures}");
            Console.WriteLine($"{preamble}Missing variable length recovery attempts: {missingVariableLengthAttempts}");
            Console.WriteLine($"{preamble}Missing variable length recovery failures: {missingVariableLengthFailures}");
            Console.WriteLine($"{preamble}Valid header first chance errors: {validHeaderFirstChanceErrors}");
            Console.WriteLine($"{preamble}Valid header second chance errors: {validHeaderSecondChanceErrors}");
            Console.WriteLine($"{preamble}Create message first chance errors: {createMessageFirstChanceErrors}");
            Console.WriteLine($"{preamble}create message second chance errors: {createMessageSecondChanceErrors}");

            Console.WriteLine($"{preamble}Message handlers:");
            foreach (KeyValuePair<byte, RxMessageHandler> messageNameHandler in messageHandlers)
            {
                Console.WriteLine($"{preamble}  Message Code: {messageNameHandler.Key:X} Handler: {messageNameHandler.Value.Method}");
            }
        }

        /// <summary>
        /// Add a handler for a particular message that will be routed to the given delegate when it 
        /// arrives. The handler will be called from the message handling thread
        /// so it must not block or take a great deal of time to complete. If it needs to do perform
        /// any work other than simple notification then it should queue that work to another
        /// thread.<para/>
        /// WARNING: It is an error to attempt to wait for a different message from the message
        /// handler handling your message since that will block the thread that's required to
        /// receive the message.
        /// </summary>
        /// <param name="messageCode">The message code.</param>
        /// <param name="rxMessageHandler">The delegate to invoke when the message arrives.</param>
        public void AddRxMessageHandler(byte messageCode, RxMessageHandler rxMessageHandler)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}", rxMessageHandler.Method, messageCode);
            messageHandlers.Add(messageCode, rxMessageHandler);
        }

        /// <summary>
        /// Simulates an error.
        /// </summary>
        public void SimulateError()
        {
            simulatedErrorPending = true;
        }

        /// <summary>
        /// Call this before flash updating the sync card. It will suppress messages sent by the sync card
        /// which would not be recognised during flash updates.
        /// </summary>
        public void StartFlashUpdate()
        {
            flashUpdateMode = true;
        }

        /// <summary>
        /// Call this after flash updating the sync card. It will again allow "normal" messages to be sent to the SyncCardDevice.
        /// </summary>
        public void EndFlashUpdate()
        {
            flashUpdateMode = false;
        }

        /// <summary>
        /// Returns a boolean indicating whether or not the sync card is being flash updated.
        /// </summary>
        public bool FlashUpdating
        {
            get
            {
                return flashUpdateMode;
            }
        }
        #endregion Methods

        #region Methods after Properties
        /// <summary>
        /// Open the serial port and start the thread.
        /// </summary>
        /// <returns>False on any error.</returns>
        public override bool Open()
        {
            // FtdiLock is held for the whole of the open and setup, so the receive thread's reads
            // cannot overlap the configuration.
            lock (FtdiDriver.FtdiLock)
            {
                // Open using this object.
                if (!base.Open())
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Open: Open failed.");
                    return false;
                }

                // Setup the port.
                try
                {
                    FTDI.FT_STATUS ftStatus = FtdiDriver.FtdiDevice.SetBaudRate(115200);
                    if (ftStatus != FTDI.FT_STATUS.FT_OK)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Open: Failed to set Baud rate: " + ftStatus);
                        FtdiDriver.DropFtdiDevice();
                        return false;
                    }

                    // The sync card requests RTS flow control.
                    ftStatus = FtdiDriver.FtdiDevice.SetFlowControl(FTDI.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS, 0x11, 0x13);
                    if (ftStatus != FTDI.FT_STATUS.FT_OK)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Open: Failed to set flow control: " + ftStatus);
                        FtdiDriver.DropFtdiDevice();
                        return false;
                    }

                    // Create the event that is signaled when received data is available.
                    if (rxDataEvent == null)
                    {
                        rxDataEvent = new AutoResetEvent(false);
                    }

                    ftStatus = FtdiDriver.FtdiDevice.SetEventNotification(FTDI.FT_EVENTS.FT_EVENT_RXCHAR, rxDataEvent);
                    if (ftStatus != FTDI.FT_STATUS.FT_OK)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Open: SetEventNotification returned status {0}", ftStatus);
                    }

                    // Start the receive thread.
                    if (!receiveThread.IsAlive)
                    {
                        if ((receiveThread.ThreadState & System.Threading.ThreadState.Stopped) != 0)
                        {
                            receiveThread = new Thread(ReceiverThread) { IsBackground = true, Name = "Sync Card Rx Thread" };
                            ThreadManager.Add(receiveThread);
                        }

                        receiveThread.Start();
                    }
                }
                catch (Exception e)
                {
                    // It only gets through to here when opening successfully.
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Open: Exception: " + e.Message);

                    // Give the handler by the main application an opportunity to handle this - may want to do debugging.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        // Rethrow exception which will be passed to the Unhandled Exception Handler.
                        throw;
                    }

                    // If we're not terminating the process then drop the connection.
                    FtdiDriver.DropFtdiDevice();
                    return false;
                }
            }

            // Return true is the expected result.
            return true;
        }

        /// <summary>
        /// Send the message to the target device.
        /// </summary>
        /// <param name="txMessage">Message to send.</param>
        /// <returns>False on any error.</returns>
        public override bool Send(TxMessage txMessage)
        {
            // Message must fit into buffer for any chance of success.
            if (txMessage.Length > TransmitBufferSize)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"Send: Message too large for buffer: {txMessage}");
                return false;
            }

            // If it's the first time (or the transmit period has elapsed since we started this period).
            int elapsed = unchecked(Environment.TickCount - periodStartTime);
            if (elapsed < 0 || elapsed >= TransmitPeriod)
            {
                // Transmit period elapsed - start new transmit period.
                periodStartTime = Environment.TickCount;
                bytesSentInPeriod = 0;
            }

            // If this message will overflow the buffer then sleep until the period we're in has finished.
            if (bytesSentInPeriod + txMessage.Length > TransmitBufferSize)
            {
                // Sleeps for whatever is left of the current period, at most TransmitPeriod ms.
                // Example: a period that started 4 ms ago gives a 6 ms sleep.
                int overflow = TransmitPeriod - unchecked(Environment.TickCount - periodStartTime);
                if (overflow > 0)
                {
                    Thread.Sleep(Math.Min(overflow, TransmitPeriod));
                }
            }

            // There is room in this transmit period, so send it.            
            bytesSentInPeriod += txMessage.Length;
            return base.Send(txMessage);
        }

        /// <summary>
        /// Sends a command to the sync card and checks that it was accepted.
        /// </summary>
        /// <param name="message">The message to send.</param>
        /// <returns>True if the command is accepted.</returns>
        public bool SendCommand(SyncCardTxMessage message)
        {
            // Timeouts and failures give null, and null == 0 is false, so only a reply whose first
            // payload byte is 0 counts as accepted.
            SyncCardRxMessage reply = SendMessageWaitReply(message, CommandReplyCode);
            byte? result = reply?.PayloadBuffer[0];
            if (reply != null)
            {
                SyncCardRxMessage.Return(reply);
            }

            return result == 0;
        }

        
        /// <summary>
        /// Send the message to the synccard and waits for the reply - may be blocked before returning.
        /// </summary>
        /// <param name="message">The message that is going to be sent.</param>
        /// <param name="replyCode">The type of the message that is expected for the reply.</param>
        /// <returns>The reply. Will return null if something went wrong.</returns>
        public SyncCardRxMessage SendMessageWaitReply(SyncCardTxMessage message, byte replyCode)
        {
            // Ignore any calls if not connected.
            if (!ConnectionOpen())
            {
                return null;
            }

            try
            {
                lock (sendLock)
                {
                    bool tokenHeld = false;
                    bool result = false;
                    try
                    {
                        // Takes the handler token before setting waitReplyCode, so the receive
                        // thread cannot miss the reply or match it against a stale code.
                        handlerLock.WaitOne();
                        tokenHeld = true;
                        waitReplyCode = replyCode;
                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Sending message {0}", message);

                        replyToken.Reset();
                        if (!Send(message))
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Unable to send message");
                            return null;
                        }

                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Waiting for return message code 0x{0:x2}", replyCode);
                       
                        // Releases the handler token and starts waiting in one atomic step. This
                        // lets HandleRxMessage run and hand over the reply, which cannot be lost
                        // between the two steps.
                        result = WaitHandle.SignalAndWait(handlerLock, replyToken, ReplyTimeout, false);
                        tokenHeld = false;
                        if (result)
                        {
                            // Only messages whose code equals waitReplyCode are handed over, so
                            // this check guards against a reply that was stale when it was handed
                            // over.
                            if (replyMessage.Code != replyCode)
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Got unexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}", replyMessage, replyCode, replyMessage.Code);
                                Console.WriteLine($"{Environment.StackTrace}");
                                SyncCardRxMessage.Return(replyMessage);
                                return null;
                            }

                            traceSource.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Got return message {0}", replyMessage);
                            return replyMessage;
                        }

                        traceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}", replyCode);
                    }
                    finally
                    {
                        // The token is not held after waiting, so the finally block takes it back
                        // before clearing the shared state, then sets it again for the receive
                        // thread whatever the outcome. A reply handed over after a timeout is
                        // returned to the pool.
                        if (!tokenHeld)
                        {
                            handlerLock.WaitOne();
                        }

                        if (!result && replyMessage != null)
                        {
                            SyncCardRxMessage.Return(replyMessage);
                        }

                        replyMessage = null;
                        waitReplyCode = null;
                        handlerLock.Set();
                    }
                }
            }
            catch (Exception e)
            {
                if (ConnectionOpen())
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Send to Sync Card failed: " + e.Message);
                    Close();
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }

            // Something went wrong...
            return null;
        }

        /// <summary>
        /// Check that we have bytes to read.
        /// </summary>
        /// <param name="numBytesAvailable">Returned set to the number of bytes available for reading.</param>
        /// <returns>False if something went wrong</returns>
        private bool GetBytesAvailable(out uint numBytesAvailable)
        {
            numBytesAvailable = 0;

            FTDI.FT_STATUS ftStatus;
            lock (FtdiDriver.FtdiLock)
            {
                if (!ConnectionOpen())
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "GetBytesAvailable: Failed to get number of bytes available to read as the connection has closed.");
                    return false;
                }

                // Retrieve recieved bytes available for reading.
                ftStatus = FtdiDriver.FtdiDevice.GetRxBytesAvailable(ref numBytesAvailable);
            }

            // A simulated error takes the same path as a driver failure, which closes the
            // connection and stops the receive thread.
            if (ftStatus != FTDI.FT_STATUS.FT_OK || simulatedErrorPending)
            {
                if (simulatedErrorPending)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "GetBytesAvailable: This is a simulated TestClose error:");
                    simulatedErrorPending = false;
                }

                traceSource.TraceEvent(TraceEventType.Error, 0, "GetBytesAvailable: Failed to get number of bytes available to read (error " + ftStatus + ")");
                Close();
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Read data from the connection.
        /// </summary>
        /// <param name="buffer">Buffer to read data into.</param>
        /// <param name="numBytesToRead">Number of bytes required.</param>
        /// <param name="numBytesRead">Number of bytes actually read.</param>
        /// <returns>False if something went wrong</returns>
        private bool ReadBytes(byte[] buffer, uint numBytesToRead, out uint numBytesRead)
        {
            numBytesRead = 0;

            FTDI.FT_STATUS ftStatus;
            lock (FtdiDriver.FtdiLock)
            {
                if (!ConnectionOpen())
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ReadBytes: Failed to read data as the connection has closed.");
                    return false;
                }

                ftStatus = FtdiDriver.FtdiDevice.Read(buffer, numBytesToRead, ref numBytesRead);
            }

            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ReadBytes: Failed to read data (error " + ftStatus + ")");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Read bytes from the comms device, waiting until enough are available.
        /// </summary>
        /// <param name="buffer">The buffer in which the bytes should be placed.</param>
        /// <param name="numBytesToRead">The number of bytes to be read.</param>
        /// <returns>True on success, otherwise false.</returns>
        private bool ReadBytesSynchronous(byte[] buffer, uint numBytesToRead)
        {
            // Number of bytes available to read.
            uint numBytesAvailableInBuffer = 0;
            // rxDataEvent is auto-reset. If it was signalled earlier with no data read, the loop
            // checks the byte count again.
            while (numBytesAvailableInBuffer < numBytesToRead)
            {
                // Check there is as much data as we need or more available to read, wait if there isn't enough to read immediately.
                if (!GetBytesAvailable(out numBytesAvailableInBuffer))
                {
                    return false;
                }

                // If we haven't got enough bytes, wait until more arrive.
                if (numBytesAvailableInBuffer < numBytesToRead)
                {
                    // Blocks until the driver signals that data has arrived. This wait has no
                    // timeout.
                    rxDataEvent.WaitOne();
                }
            }

            if (!ReadBytes(buffer, numBytesToRead, out uint bytesReceived))
            {
                return false;
            }

            if (bytesReceived != numBytesToRead)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ReadBytes: Asked for {0} but got {1}", numBytesToRead, bytesReceived);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads bytes and copies to the circular buffer.
        /// </summary>
        /// <param name="circularBuffer">The circular buffer to write to.</param>
        /// <param name="tailOffset">Tail of circular buffer.</param>
        /// <param name="numBytesToRead">The bytes to read.</param>
        /// <returns>False on any error.</returns>
        private bool ReadBytesAndWriteToCircularBuffer(byte[] circularBuffer, ref uint tailOffset, uint numBytesToRead)
        {
            // A new buffer is allocated on every read. numBytesToRead must not exceed
            // CircularBufferSize.
            byte[] temporaryBuffer = new byte[CircularBufferSize];
            if (!ReadBytesSynchronous(temporaryBuffer, numBytesToRead))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ReadBytesAndWriteToCircularBuffer: Failed to read bytes.");
                return false;
            }

            // Copy the data to the end of the circular buffer.
            for (uint i = 0; i < numBytesToRead; i++)
            {
                circularBuffer[tailOffset] = temporaryBuffer[i];
                IncrementOffset(ref tailOffset, CircularBufferSize);
            }

            return true;
        }

        /// <summary>
        /// Copy a sequence of bytes from the circular buffer to the destination buffer.
        /// </summary>
        /// <param name="circularBuffer">The circular buffer to copy bytes from.</param>
        /// <param name="offset">The position to start copying from.</param>
        /// <param name="destination">The destination buffer.</param>
        /// <param name="numBytes">The number of bytes to be copied.</param>
        private void CopyFromCircularBuffer(byte[] circularBuffer, uint offset, byte[] destination, uint numBytes)
        {
            for (int i = 0; i < numBytes; i++)
            {
                destination[i] = circularBuffer[offset];
                IncrementOffset(ref offset, CircularBufferSize);
            }
        }

        /// <summary>
        /// Checks the message's header for structural integrity.
        /// </summary>
        /// <param name="circularBuffer">The circular buffer holding the message.</param>
        /// <param name="headOffset">The start of the message.</param>
        /// <param name="payloadLength">Returned set to the payload length in the header.</param>
        /// <param name="suppressLogging">If suppress logging.</param>
        /// <returns>True if the header is valid.</returns>
        private bool ValidHeaderInCircularBuffer(byte[] circularBuffer, uint headOffset, out uint payloadLength, bool suppressLogging = false)
        {
            // Initial conditions.
            payloadLength = 0;

            // Check that it has a start byte.
            if (circularBuffer[headOffset] != StartOfTextByte)
            {
                if (!suppressLogging)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid start code ({0:x2}).", circularBuffer[headOffset]);
                }

                return false;
            }

            // Move to next byte.
            IncrementOffset(ref headOffset, CircularBufferSize);
            byte messageCode = circularBuffer[headOffset];  // Get the message type.
            if (!SyncCardMessageCodes.ValidRxMessageType(messageCode))
            {
                if (!suppressLogging)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid data type {0:x2}", messageCode);
                }

                return false;
            }

            // Check the length byte.
            IncrementOffset(ref headOffset, CircularBufferSize);
            payloadLength = circularBuffer[headOffset];
            // A length byte can pass the type check and still be wrong for the message code.
            if (!SyncCardMessageCodes.ValidRxMessageDataCount(messageCode, circularBuffer[headOffset]))
            {
                if (!suppressLogging)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}", payloadLength, messageCode);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a message from the circular bufffer.
        /// </summary>
        /// <param name="circularBuffer">The buffer from which the message should be created.</param>
        /// <param name="headOffset">The start of the message.</param>
        /// <param name="rxMessage">The message.</param>
        /// <param name="suppressLogging">Set to true to suppress an error log message.</param>
        /// <returns>True if the message was created successfully.</returns>
        private bool CreateMessageFromCircularBuffer(byte[] circularBuffer, uint headOffset, out SyncCardRxMessage rxMessage, bool suppressLogging = false)
        {
            rxMessage = SyncCardRxMessage.Allocate();

            // Copy stx, command, length from circular buffer to new message.
            CopyFromCircularBuffer(circularBuffer, headOffset, rxMessage.HeaderBuffer, 3);
            // The header's length byte sets PayloadLength, so the payload copy that follows covers
            // that many bytes plus 1 CRC byte.
            AdvanceOffset(ref headOffset, 3, CircularBufferSize); // Move to where the data starts.

            // Copy data and CRC from circular buffer to new message.
            CopyFromCircularBuffer(circularBuffer, headOffset, rxMessage.PayloadBuffer, rxMessage.PayloadLength + 1u);
            if (!rxMessage.CheckCrc(out byte calculatedCrc, out byte receivedCrc))
            {
                if (!suppressLogging)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, @"CreateMessageFromCircularBuffer: Message failed CRC (calculated {0:x2}, got {1:x2}). Message type {2:x2} length {3:x2}", calculatedCrc, receivedCrc, rxMessage.Code, rxMessage.PayloadLength);
                }

                // A message that fails its CRC is returned to the pool, and null is passed out so
                // the caller never gets a message it does not own.
                SyncCardRxMessage.Return(rxMessage);
                rxMessage = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handle recieved messages, either notify the ones waiting for a reply or notify any Rx message handler.
        /// </summary>
        /// <param name="message">The received message.</param>
        private void HandleRxMessage(SyncCardRxMessage message)
        {
            try
            {
                // Ensure thread-safe access to handler.
                handlerLock.WaitOne();

                // Is it the awaited return message?
                if (waitReplyCode.HasValue && message.Code == waitReplyCode.Value)
                {
                    // Give message to sender.
                    waitReplyCode = null;
                    replyMessage = message;
                    // The waiting sender now owns the message and must return it to the pool.
                    replyToken.Set();
                    return;
                }

                // Handle all other (not flash update) messages.
                if (!flashUpdateMode)
                {
                    // Filter a message to reduce the excessive trace.
                    if (message.Code != UntracedMessageCode)
                    {
                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "HandleRxMessage: Handle message {0}", message);
                    }

                    // Find and call any registered handler.
                    if (messageHandlers.ContainsKey(message.Code))
                    {
                        RxMessageHandler handler = messageHandlers[message.Code];

                        if (handler != null)
                        {
                            try
                            {
                                handler(message);
                            }
                            catch(Exception e)
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Handler failed with {0}", e);

                                // Give the handler by the main application an opportunity to handle this - may want to do debugging.
                                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                                {
                                    // Rethrow exception which will be passed to the Unhandled Exception Handler.
                                    throw;
                                }
                            }
                            // The handler now owns the message, even if it threw an exception, so
                            // it is not returned to the pool here.
                            return;
                        }
                    }
                    else
                    {
                        // Drop the message by returning it.
                        if (WarnOnUnhandledMessage)
                        {
                            traceSource.TraceEvent(TraceEventType.Warning, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2}", message.Code);
                        }

                        SyncCardRxMessage.Return(message);
                        return;
                    }
                }
                else
                {
                    // Anything apart from downloading firmware messages is an error.
                    traceSource.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update", message.Code);
                    SyncCardRxMessage.Return(message);
                }
            }
            finally
            {
                // Always sets the token again. If it were left taken, the receive thread and any
                // sender would block.
                handlerLock.Set();
            }
        }

        /// <summary>
        /// Loop until shutdown, receiving data from the other end and interpreting it.
        /// </summary>
        private void ReceiveMessages()
        {
            // Allocate the circular buffer.
            byte[] circularBuffer = new byte[CircularBufferSize];
            
            uint numBytesInBuffer = 0;
            uint tailOffset = 0;
            uint headOffset = 0;
            // The loop runs until shutdown or until a read fails. A failed read ends the thread
            // for good.
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                // Make sure there are at least 3 bytes (the header) in the buffer.
                uint numUnneededBytes = numBytesInBuffer < 3 ? 3 - numBytesInBuffer : 0;


                // Only try to read more bytes until it's up to 3 again.
                if (numUnneededBytes > 0)
                {
                    if (!ReadBytesAndWriteToCircularBuffer(circularBuffer, ref tailOffset, numUnneededBytes))
                    {
                        // Something went wrong - we're exiting this thread.
                        break;
                    }

                    numBytesInBuffer += numUnneededBytes;
                }

                if (!ValidHeaderInCircularBuffer(circularBuffer, headOffset, out uint payloadLength, true))
                {
                    validHeaderFirstChanceErrors++;
                    // Recovery may read more bytes and rewrite the buffer, which is why
                    // numBytesInBuffer and tailOffset are passed by reference.
                    if (!TryErrorRecovery(circularBuffer, headOffset, out payloadLength, ref numBytesInBuffer, ref tailOffset))
                    {
                        // If we cannot fix the buffer, snip off one byte, otherwise we'd be stuck.
                        IncrementOffset(ref headOffset, CircularBufferSize);
                        numBytesInBuffer--;
                        continue;
                    }
                    else
                    {
                        // The second check logs its failures (suppressLogging defaults to false),
                        // while the first check runs quietly.
                        if (!ValidHeaderInCircularBuffer(circularBuffer, headOffset, out payloadLength))
                        {
                            // The recovery did not give a valid header, so snip off one byte.
                            validHeaderSecondChanceErrors++;
                            IncrementOffset(ref headOffset, CircularBufferSize);
                            numBytesInBuffer--;
                            continue;
                        }
                    }
                }

                // Header is valid: read the payload and the CRC into the buffer.
                uint messageSize = payloadLength + 1 /* CRC */;
                uint bytesNeeded = MessageHeaderLength + messageSize;
                uint bytesToRead = numBytesInBuffer < bytesNeeded ? bytesNeeded - numBytesInBuffer : 0;
                if (bytesToRead > 0 && !ReadBytesAndWriteToCircularBuffer(circularBuffer, ref tailOffset, bytesToRead))
                {
                    // Something went wrong - we're exiting this thread.
                    break;
                }

                // Adjust the number of bytes in the buffer.
                numBytesInBuffer += bytesToRead;

                // Recovery may have inserted a byte, so the message is rebuilt from the same head
                // offset.
                if (!CreateMessageFromCircularBuffer(circularBuffer, headOffset, out SyncCardRxMessage rxMessage, true))
                {
                    createMessageFirstChanceErrors++;
                    if (!TryErrorRecovery(circularBuffer, headOffset, out payloadLength, ref numBytesInBuffer, ref tailOffset))
                    {
                        // If we cannot fix the buffer, snip off one byte otherwise we'll be stuck.
                        IncrementOffset(ref headOffset, CircularBufferSize);
                        numBytesInBuffer--;
                        continue;
                    }
                    else
                    {
                        if (!CreateMessageFromCircularBuffer(circularBuffer, headOffset, out rxMessage, false))
                        {
                            // The recovery did not give a valid message, so snip off one byte.
                            createMessageSecondChanceErrors++;
                            IncrementOffset(ref headOffset, CircularBufferSize);
                            numBytesInBuffer--;
                            continue;
                        }
                    }
                }


                // We have a valid message, so handle it.
                HandleRxMessage(rxMessage);

                // Take off length that was actually deleted.
                uint numLengthDeleted = payloadLength + 3 + 1/* CRC */;
                AdvanceOffset(ref headOffset, numLengthDeleted, CircularBufferSize);
                numBytesInBuffer -= numLengthDeleted;
            }
        }

        /// <summary>
        /// Dump a portion of the circular buffer.
        /// </summary>
        /// <param name="label">Text preamble.</param>
        /// <param name="circularBuffer">The circular buffer.</param>
        /// <param name="startOffset">Where to start dumping.</param>
        /// <param name="endOffset">Where to finish dumping.</param>
        private void DumpCircularBuffer(string label, byte[] circularBuffer, uint startOffset, uint endOffset)
        {
            // Empty ?
            if (startOffset == endOffset)
            {
                Console.WriteLine("<Empty>");
            }

            Console.Write("{0} |", label);
            while (startOffset != endOffset)
            {
                Console.Write("{0:x2}|", circularBuffer[startOffset]);
                IncrementOffset(ref startOffset, CircularBufferSize);
            }

            Console.WriteLine();
        }

        /// <summary>
        /// Attempt to recover from errors in the circular buffer.
        /// </summary>
        /// <param name="circularBuffer">The circular buffer.</param>
        /// <param name="headOffset">The start address of the buffer.</param>
        /// <param name="payloadLength">The message size.</param>
        /// <param name="numBytesInBuffer">The number of bytes in the circular buffer.</param>
        /// <param name="tailOffset">The write offset of the circular buffer.</param>
        /// <returns>True if the information enqueued was able to be recovered.</returns>
        private bool TryErrorRecovery(byte[] circularBuffer, uint headOffset, out uint payloadLength, ref uint numBytesInBuffer, ref uint tailOffset)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "TryErrorRecovery called...");
            payloadLength = 0;

            try
            {
                byte[] tempBuffer = new byte[MessageHeaderLength];
                // Copies the three header bytes one at a time so the check still works when the
                // header wraps past the end of the buffer.
                CopyFromCircularBuffer(circularBuffer, headOffset, tempBuffer, MessageHeaderLength);

                // The cases are:
                // * Missing start byte.
                // * Missed length (fixed length messages).
                // * Missed length (variable length messages).
                if (tempBuffer[0] == StartOfTextByte && SyncCardMessageCodes.ValidRxMessageType(tempBuffer[1]))
                {
                    return SyncCardMessageCodes.FixedLengthMessage(tempBuffer[1]) ? TryRecoverFromMissingFixedLength(tempBuffer[1], circularBuffer, headOffset, out payloadLength, ref numBytesInBuffer, ref tailOffset) : TryRecoverFromMissingVariableLength(tempBuffer[1], circularBuffer, headOffset, out payloadLength, ref numBytesInBuffer, ref tailOffset);
                }
                else if (SyncCardMessageCodes.ValidRxMessageType(tempBuffer[0]))
                {
                    return TryRecoverFromMissingStx(circularBuffer, headOffset, out payloadLength, ref numBytesInBuffer, ref tailOffset);
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "TryErrorRecovery: Encountered exception: {0}", e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }

            return false;
        }

        /// <summary>
        /// Attempt to recover from a missing start byte in the circular buffer.
        /// </summary>
        /// <param name="circularBuffer">The circular buffer.</param>
        /// <param name="headOffset">The start address of the buffer.</param>
        /// <param name="payloadLength">The message size.</param>
        /// <param name="numBytesInBuffer">The number of bytes in the circular buffer.</param>
        /// <param name="tailOffset">The write offset of the circular buffer.</param>
        /// <returns>True if the information enqueued was able to be recovered.</returns>
        private bool TryRecoverFromMissingStx(byte[] circularBuffer, uint headOffset, out uint payloadLength, ref uint numBytesInBuffer, ref uint tailOffset)
        {
            // Advance the counter.
            missingStxAttempts++;

            traceSource.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingStx called....");
            payloadLength = 0;

            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer("    Before: ", circularBuffer, headOffset, tailOffset);
            }

            byte[] message = new byte[2];
            CopyFromCircularBuffer(circularBuffer, headOffset, message, 2);

            // When the STX is missing, the head holds the code and the next byte is read as the
            // length. A length above MaxMessageLength is rejected so the read that follows stays
            // bounded.
            if (message[1] > MaxMessageLength)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingStx: Invalid length {0:x2}", (uint)message[1]));
                missingStxFailures++;
                return false;
            }

            // Must attempt to read bytes into buffer until at least message code + length + payload + CRC.
            uint minBufferRequired = 2u + message[1] + 1u;
            if (numBytesInBuffer < minBufferRequired)
            {
                uint numBytesToRead = minBufferRequired - numBytesInBuffer;
                if (!ReadBytesAndWriteToCircularBuffer(circularBuffer, ref tailOffset, numBytesToRead))
                {
                    missingStxFailures++;
                    return false;
                }

                numBytesInBuffer += numBytesToRead;
            }

            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer("    Message loaded: ", circularBuffer, headOffset, tailOffset);
            }

            // Calculate the CRC as if there was no STX.
            uint index = headOffset;
            byte crc = 0;

            // Note: Sum of length bytes + 2 for itself and message code.
            for (int i = 0; i < minBufferRequired - 1; i++)
            {
                crc += circularBuffer[index];
                IncrementOffset(ref index, CircularBufferSize);
            }

            // Add the value of the missing STX.
            crc += 2;

            if (crc == circularBuffer[index])
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingStx: Checksum matches with added STX ({0:x2})", crc));

                // Insert the STX at the start - i.e move everything in the buffer along one.
                InsertIntoCircularBuffer(circularBuffer, headOffset, 2, tailOffset);

                // Order of these two lines important to the result.
                IncrementOffset(ref tailOffset, CircularBufferSize);
                numBytesInBuffer++;

                payloadLength = message[1];
                if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DumpCircularBuffer("    After: ", circularBuffer, headOffset, tailOffset);
                }

                return true;
            }

            traceSource.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingStx: Checksum mismatch: " + string.Format("calculated {0:x2} got {1:x2}", crc, circularBuffer[index]));
            missingStxFailures++;
            return false;
        }

        /// <summary>
        /// Attempt to recover from a missing length byte of a fixed length message in the circular buffer.
        /// </summary>
        /// <param name="messageType">The message type.</param>
        /// <param name="circularBuffer">The circular buffer.</param>
        /// <param name="headOffset">The start address of the buffer.</param>
        /// <param name="payloadLength">The message size.</param>
        /// <param name="numBytesInBuffer">The number of bytes in the circular buffer.</param>
        /// <param name="tailOffset">The write offset of the circular buffer.</param>
        /// <returns>True if the information enqueued was able to be recovered.</returns>
        private bool TryRecoverFromMissingFixedLength(byte messageType, byte[] circularBuffer, uint headOffset, out uint payloadLength, ref uint numBytesInBuffer, ref uint tailOffset)
        {
            // Advance the counter.
            missingFixedLengthAttempts++;

            traceSource.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingFixedLength called...");
            payloadLength = 0;

            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer("    Before: ", circularBuffer, headOffset, tailOffset);
            }

            // Carry out calculation assuming that we _should_ have read in the maximum number of bytes for a message type.
            uint minBufferRequired = 2u + SyncCardMessageCodes.MaxBytesInMessage(messageType) + 1u;

            // Make sure we have enough bytes in the buffer to carry out the calculation.
            if (numBytesInBuffer < minBufferRequired)
            {
                uint numBytesToRead = minBufferRequired - numBytesInBuffer;
                if (!ReadBytesAndWriteToCircularBuffer(circularBuffer, ref tailOffset, numBytesToRead))
                {
                    missingFixedLengthFailures++;
                    return false;
                }

                numBytesInBuffer += numBytesToRead;
            }

            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer("    Message loaded: ", circularBuffer, headOffset, tailOffset);
            }

            // Calculate the CRC as if the length was the max length.
            uint index = headOffset;
            byte crc = 0;

            // Note: Sum of length bytes + 2 for itself and message code.
            for (int i = 0; i < minBufferRequired - 1; i++)
            {
                crc += circularBuffer[index];
                IncrementOffset(ref index, CircularBufferSize);
            }
            // The card's checksum also covers the lost length byte.
            crc += SyncCardMessageCodes.MaxBytesInMessage(messageType);

            // See if the CRC matches.
            if (crc == circularBuffer[index])
            {
                if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DumpCircularBuffer($"    Checksum matches({crc:x2}): ", circularBuffer, headOffset, tailOffset);
                }

                uint where = headOffset;
                AdvanceOffset(ref where, 2, CircularBufferSize);

                // Insert the missing length byte after the message code.
                InsertIntoCircularBuffer(circularBuffer, where, SyncCardMessageCodes.MaxBytesInMessage(messageType), tailOffset);

                // The CRC now sits one slot further on.
                IncrementOffset(ref index, CircularBufferSize);
                // The tail is moved only after the insertion, because InsertIntoCircularBuffer
                // needs the old tail to know where the data ends.
                IncrementOffset(ref tailOffset, CircularBufferSize);

                // The buffer now holds one more byte.
                numBytesInBuffer++;

                // The length is now known.
                payloadLength = SyncCardMessageCodes.MaxBytesInMessage(messageType);

                if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DumpCircularBuffer("    After: ", circularBuffer, headOffset, tailOffset);
                }

                return true;
            }

            traceSource.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingFixedLength: Checksum mismatch: " + string.Format("calculated {0:x2} got {1:x2}", crc, circularBuffer[index]));
            missingFixedLengthFailures++;
            return false;
        }

        /// <summary>
        /// Attempt to recover from a missing length byte of a variable length message in the circular buffer.
        /// </summary>
        /// <param name="messageType">The message type.</param>
        /// <param name="circularBuffer">The circular buffer.</param>
        /// <param name="headOffset">The start address of the buffer.</param>
        /// <param name="payloadLength">The message size.</param>
        /// <param name="numBytesInBuffer">The number of bytes in the circular buffer.</param>
        /// <param name="tailOffset">The write offset of the circular buffer.</param>
        /// <returns>True if the information enqueued was able to be recovered.</returns>
        private bool TryRecoverFromMissingVariableLength(byte messageType, byte[] circularBuffer, uint headOffset, out uint payloadLength, ref uint numBytesInBuffer, ref uint tailOffset)
        {
            // Advance the counter.
            missingVariableLengthAttempts++;

            traceSource.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingVariableLength called.");
            payloadLength = 0;

            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer("    Before: ", circularBuffer, headOffset, tailOffset);
            }

            // Need STX & message type + min. length + CRC + STX (possibly)
            uint minBufferRequired = 2u + SyncCardMessageCodes.MinBytesInMessage(messageType) + 1u + 1u;

            if (numBytesInBuffer < minBufferRequired)
            {
                uint bytesToRead = minBufferRequired - numBytesInBuffer;
                if (!ReadBytesAndWriteToCircularBuffer(circularBuffer, ref tailOffset, bytesToRead))
                {
                    missingVariableLengthFailures++;
                    return false;
                }

                numBytesInBuffer += bytesToRead;
            }

            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer("    Min. message in buffer.", circularBuffer, headOffset, tailOffset);
            }

            int iterations = 0;

            // Calculate the CRC for the minimum message length then increment end of buffer up to max iterations looking for CRC match.
            uint index = headOffset;
            byte calculatedCrc = 0;
            // Sums the STX, the code and the minimum payload. With the length byte missing, index
            // then points at the first candidate CRC byte.
            for (int i = 0; i < SyncCardMessageCodes.MinBytesInMessage(messageType) + 2; i++)
            {
                calculatedCrc += circularBuffer[index];
                IncrementOffset(ref index, CircularBufferSize);
                ++iterations;
            }

            uint crcIndex = index;
            IncrementOffset(ref crcIndex, CircularBufferSize);
            // Keeps extending the candidate payload one byte at a time until the running sum plus
            // the payload count so far (the lost length byte) equals the byte at index and the
            // byte after it looks like the start of a new frame
            // (an STX or a valid message code). It gives up once minBufferRequired reaches
            // MaxBytesInMessage + 4.
            while (((byte)(calculatedCrc + iterations - 2) != circularBuffer[index] || (circularBuffer[crcIndex] != StartOfTextByte && !SyncCardMessageCodes.ValidRxMessageType(circularBuffer[crcIndex]))) && minBufferRequired < SyncCardMessageCodes.MaxBytesInMessage(messageType) + 4)
            {
                // Look another byte into the future.
                ++minBufferRequired;
                if (numBytesInBuffer < minBufferRequired)
                {
                    uint bytesToRead = minBufferRequired - numBytesInBuffer;
                    if (!ReadBytesAndWriteToCircularBuffer(circularBuffer, ref tailOffset, bytesToRead))
                    {
                        missingVariableLengthFailures++;
                        return false;
                    }

                    numBytesInBuffer += bytesToRead;
                }

                // The byte that failed as the CRC becomes part of the sum, so index moves on to
                // the next candidate CRC position and crcIndex stays one byte ahead of it.
                calculatedCrc += circularBuffer[index];
                IncrementOffset(ref index, CircularBufferSize);
                IncrementOffset(ref crcIndex, CircularBufferSize);
                ++iterations;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingLength: Completed {0} moves...", iterations));

            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer("    After looking for CRC: ", circularBuffer, headOffset, tailOffset);
            }

            if ((byte)(calculatedCrc + iterations - 2) == circularBuffer[index])
            {
                // iterations counts the summed bytes, including the STX and the message code.
                // Taking those 2 away gives the payload length. Example: 7 summed bytes means a
                // 5-byte payload.
                int newLength = iterations - 2;
                traceSource.TraceEvent(TraceEventType.Information, 0, string.Format("TryRecoverFromMissingLength: Checksum matches! ({0:x2}) New length is {1:x2}", calculatedCrc, newLength));

                // The search above has already read the byte after the CRC.
                if (numBytesInBuffer < minBufferRequired)
                {
                    uint numBytesToRead = minBufferRequired - numBytesInBuffer;
                    if (!ReadBytesAndWriteToCircularBuffer(circularBuffer, ref tailOffset, numBytesToRead))
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingVariableLength: Failed to read in bytes.");
                        missingVariableLengthFailures++;
                        return false;
                    }

                    numBytesInBuffer += numBytesToRead;
                }

                if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DumpCircularBuffer("    Checksum matches: ", circularBuffer, headOffset, tailOffset);
                }

                // Sanity check: Ensure the byte after the CRC is either a STX or a message code.
                if (circularBuffer[crcIndex] == StartOfTextByte || SyncCardMessageCodes.ValidRxMessageType(circularBuffer[crcIndex]))
                {
                    uint where = headOffset;
                    AdvanceOffset(ref where, 2, CircularBufferSize);

                    // Insert the missing length byte after the message code.
                    InsertIntoCircularBuffer(circularBuffer, where, (byte)newLength, tailOffset);

                    // After the insertion the CRC has moved one slot on, and index follows it.
                    IncrementOffset(ref index, CircularBufferSize);
                    IncrementOffset(ref tailOffset, CircularBufferSize);

                    // The buffer now holds one more byte.
                    numBytesInBuffer++;
                    payloadLength = (byte)newLength;

                    if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        DumpCircularBuffer("    After: ", circularBuffer, headOffset, tailOffset);
                    }

                    return true;
                }

                traceSource.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingLength: Variable length: Snoop failed for " + string.Format("Message type {0:x2}. Byte after CRC was {1:x2}", messageType, circularBuffer[crcIndex]));
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingLength: Variable length: Failed to find valid CRC. " + string.Format("Message type {0:x2}.", messageType));
            }

            missingVariableLengthFailures++;
            return false;
        }

        /// <summary>
        /// Insert a byte into the buffer of recieved bytes, moving the bytes after it along by one.
        /// </summary>
        /// <param name="circularBuffer">The circular buffer.</param>
        /// <param name="offset">The position to insert the byte at.</param>
        /// <param name="value">The byte to insert.</param>
        /// <param name="tailOffset">The current write position of the buffer.</param>
        private void InsertIntoCircularBuffer(byte[] circularBuffer, uint offset, byte value, uint tailOffset)
        {
            // Shifts every byte from the value's position up to the byte before the tail one place
            // forward, working back from the tail so nothing is overwritten before it is moved.
            // The caller must advance its own tail afterwards, because the tail is taken by value
            // here. Example: with bytes A B C at offsets 10..12 and the tail at 13, inserting X at
            // 10 gives X A B C at 10..13.
            uint where = tailOffset;
            DecrementOffset(ref where, CircularBufferSize);
            while (where != offset)
            {
                circularBuffer[tailOffset] = circularBuffer[where];
                DecrementOffset(ref tailOffset, CircularBufferSize);
                DecrementOffset(ref where, CircularBufferSize);
            }

            // The loop stops before moving the byte at the insertion offset, so that byte is moved
            // here before the new value overwrites its old slot.
            circularBuffer[tailOffset] = circularBuffer[where];
            circularBuffer[offset] = value;
        }

        /// <summary>
        /// The receive thread.
        /// </summary>
        private void ReceiverThread()
        {
            // Add the receive thread to the thread manager to be monitored by the Watchdog.
            ThreadManager.Add();

            try
            {
                ReceiveMessages();
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Failed because: {0}", e);

                try
                {
                    if (ConnectionOpen())
                    {
                        Close();
                    }
                }
                catch (Exception e2)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Trying to close after error failed because: {0}", e2);
                    // The exception from closing is rethrown instead of the original one.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }

                // Give the handler by the main application an opportunity to handle this - may want to do debugging.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // Rethrow exception which will be passed to the Unhandled Exception Handler.
                    throw;
                }
            }
        }

        /// <summary>
        /// Move the offset forward by a byte.
        /// </summary>
        /// <param name="offset">The read position.</param>
        /// <param name="limit">The circular buffer capacity.</param>
        private static void IncrementOffset(ref uint offset, uint limit)
        {
            ++offset;
            // Wraps the offset to 0 when it reaches the capacity, so offsets always stay in the
            // range 0 to limit - 1.
            offset %= limit;
        }

        /// <summary>
        /// Move the offset back by one byte.
        /// </summary>
        /// <param name="offset">The read position.</param>
        /// <param name="limit">The circular buffer capacity.</param>
        private static void DecrementOffset(ref uint offset, uint limit)
        {
            // DecrementOffset relies on uint wrap-around: 0 - 1 gives 0xFFFFFFFF, and 0xFFFFFFFF %
            // 256 is 255. This works only because the limit is a power of two that divides 2^32.
            --offset;
            offset %= limit;
        }

        /// <summary>
        /// Move the offset forward a number of bytes.
        /// </summary>
        /// <param name="offset">The read position.</param>
        /// <param name="numBytes">The number of bytes to move forward by.</param>
        /// <param name="limit">The circular buffer capacity.</param>
        private static void AdvanceOffset(ref uint offset, uint numBytes, uint limit)
        {
            // Assumes numBytes is smaller than the capacity. Example: 250 + 10 = 260, and 260 %
            // 256 = 4.
            offset += numBytes;
            offset %= limit;
        }
        #endregion Methods after Properties
    }
}
