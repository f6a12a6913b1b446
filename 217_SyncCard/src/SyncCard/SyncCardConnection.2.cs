using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.SerialFramework;
using PRIRORA.SyncCard;

using static PRIRORA.FtdiComms.FtdiDriver;
using PRIRORA.FtdiComms;

namespace SyncCard
{
    /// <summary>
    /// Owns the serial link to the sync card. The receiver thread keeps a 256-byte ring buffer
    /// (MaxDeviceRxBufferSize * 4) and rebuilds frames from it. Each frame is STX, type, length,
    /// payload and a one-byte additive checksum of all the bytes before it. Send callers and the
    /// receiver thread share the wait-reply fields, and txFreeEvent controls access to them.
    /// </summary>
    internal sealed class SyncCardConnection : FtdiConnection
    {
        //
        //  Private constants
        //
        private const int ReplyTimeoutMs = 1000;                           // How long to wait for the device to respond (milliseconds)
        private const byte Stx = 0x02;                                     // Start of message marker
        private const uint HeaderLength = 3;                               // STX, message type, length
        private const uint CrcLength = 1;                                  // Message checksum

        //
        //  Private data.
        //
        private readonly object sendLock;                  // Serializes SendMessageWaitReply calls
        /// <summary>
        /// Null when no SendMessageWaitReply is in progress. The receiver thread compares each
        /// incoming code against it, and only while it holds txFreeEvent.
        /// </summary>
        private uint? waitReplyCode;                          // MessageId we are waiting for in the receiver thread
        private SyncCardRxMessage waitReplyMessage; // Message we are waiting for in the receiver thread (used to pass the messages back to the Send caller thread)
        /// <summary>
        /// Auto-reset, so each signal releases exactly one waiter and then clears itself.
        /// </summary>
        private readonly EventWaitHandle waitReplyEvent;               // Event that is signalled in the receiver thread when the required message is received
        /// <summary>
        /// Auto-reset and created signalled. Whichever thread takes it owns waitReplyCode and
        /// waitReplyMessage until it calls Set again.
        /// </summary>
        private readonly EventWaitHandle txFreeEvent;                      // Event that is signalled to indicate that is the Tx thread is free to use the Wait Reply Fields
        private Thread receiverThread;             // Thread that listens for incoming commands from Sync Card
        private bool firmwareUpdateMode;                   // Indicate that we are in Firmware Update mode.  We stop interpreting commands from the card.
        private int missingStxRecoveryAttempts;             // Statistics
        private int missingStxRecoveryFailures;            // Statistics
        private int missingFixedLengthRecoveryAttempts;           // Statistics
        private int missingFixedLengthRecoveryFailures;          // Statistics
        private int missingVariableLengthRecoveryAttempts;       // Statistics
        private int missingVariableLengthRecoveryFailures;      // Statistics
        private int validHeaderFirstChanceErrors; // Statistics
        private int validHeaderSecondChanceErrors;// Statistics
        private int createMessageFirstChanceErrors;      // Statistics
        private int createMessageSecondChanceErrors;     // Statistics
        /// <summary>
        /// Counts bytes sent in the current 10 ms window. The window is capped at 64 bytes so the
        /// card's receive buffer is never overrun.
        /// </summary>
        private int bytesSentThisPeriod;// Statistics
        private long periodStartTimestamp;         // Statistics
        private bool simulateConnectionLoss; // Hook to Simulate connection loss
        private const int TxWaitMs = 10;               // Milliseconds to sleep while waiting for tx to empty
        private const int MaxDeviceRxBufferSize = 64;             // Max device Rx buffer size.
        private readonly Dictionary<byte, RxMessageHandler> rxMessageHandlers;    // Map that holds message handlers
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SyncCardConnection", System.Diagnostics.SourceLevels.Warning);
        /// <summary>
        /// Length of one rate-limiting window, in Stopwatch ticks.
        /// </summary>
        private static readonly long txPeriodTicks = StopwatchHelperFunctions.MillisecondsToTimestampTicks(10);

        //
        //  Public constructors
        //
        public SyncCardConnection(string deviceName)
        : base(deviceName)
        {
            sendLock = new object();
            waitReplyEvent = new AutoResetEvent(false);
            // Starts signalled so that the first sender or the first received message can take it
            // without waiting.
            txFreeEvent = new AutoResetEvent(true);          // Note we start off signalled
            rxMessageHandlers = new Dictionary<byte, RxMessageHandler>();

            receiverThread = new Thread(ReceiverThread)
            {
                IsBackground = true,
                Name = "Sync Card Rx Thread"
            };
            // The thread is created with the connection and started on the first Open. A .NET
            // Thread that has finished cannot be started again, so Open then creates a new one.
            ThreadManager.Add(receiverThread);

            SetDefaultDeviceFlowControl(
                new DeviceFlowControl
                {
                    FlowControl = FT_FLOW_CONTROL.FT_FLOW_RTS_CTS,
                    Xon = (byte)0x11,
                    Xoff = (byte)0x13
                }
            );
            // RTS/CTS flow control at 115200 baud. The Xon and Xoff characters are set but play no
            // part in hardware flow control.
            SetDefaultBaudRate(FT_BAUD_RATE.FT_BAUD_115200);
        }

        //
        //  Public delegate types.
        //
        public delegate void RxMessageHandler(SyncCardRxMessage rxMessage);

        /// <summary>
        /// Flag controls treatment of unregistered messages.
        /// </summary>
        public bool WarnOnUnhandledMessage { get; set; }

        /// <summary>
        /// Trace the object state. Useful for debugging.
        /// </summary>
        public override void Show(string preamble)
        {
            base.Show(preamble);                // Write base class information.
            // Now write this classes information.
            Console.WriteLine
            (
                $"{preamble}Firmware update mode: {firmwareUpdateMode}"
            );
            // X2 prints the code as two hex digits, for example 255 prints as FF.
            Console.WriteLine(preamble + "Wait reply message code: " + (waitReplyCode.HasValue ? $"{waitReplyCode:X2}" : "No reply is being waited for"));
            Console.WriteLine
            (
                $"{preamble}Missing STX recovery attempts: {missingStxRecoveryAttempts}"
            );
            Console.WriteLine
            (
                $"{preamble}Missing STX recovery failures: {missingStxRecoveryFailures}"
            );
            Console.WriteLine
            (
                $"{preamble}Missing fixed length recovery attempts: {missingFixedLengthRecoveryAttempts}"
            );
            Console.WriteLine
            (
                $"{preamble}Missing fixed length recovery failures: {missingFixedLengthRecoveryFailures}"
            );
            Console.WriteLine
            (
                $"{preamble}Missing variable length recovery attempts: {missingVariableLengthRecoveryAttempts}"
            );
            Console.WriteLine
            (
                $"{preamble}Missing variable length recovery failures: {missingVariableLengthRecoveryFailures}"
            );
            Console.WriteLine
            (
                $"{preamble}Valid header first chance errors: {validHeaderFirstChanceErrors}"
            );
            Console.WriteLine
            (
                $"{preamble}Valid header second chance errors: {validHeaderSecondChanceErrors}"
            );
            Console.WriteLine
            (
                $"{preamble}Create message first chance errors: {createMessageFirstChanceErrors}"
            );
            Console.WriteLine
            (
                $"{preamble}create message second chance errors: {createMessageSecondChanceErrors}"
            );
            Console.WriteLine(preamble + "Message handlers:");
            foreach (KeyValuePair<byte, RxMessageHandler> v in rxMessageHandlers)
            {
                Console.WriteLine($"{preamble}  Message Code: {v.Key:X} Handler: {v.Value.Method}");
            }
        }

        /// <summary>
        /// Register a handler to handle specific message codes.
        /// </summary>
        /// <param name="messageCode">Message code handled by this handler.</param>
        /// <param name="handler">The message handler to register.</param>
        public void AddRxMessageHandler(byte messageCode, RxMessageHandler handler)
        {
            traceSource.TraceEvent
            (
                TraceEventType.Verbose,
                0,
                "AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}",
                handler.Method,
                messageCode
            );

            // Dictionary.Add throws if a handler is already registered for this code, so each code
            // can have only one handler.
            rxMessageHandlers.Add(messageCode, handler);
        }

        /// <summary>
        /// Simulate a connection loss on the next read.
        /// </summary>
        public void TestClose()
        {
            // Takes effect on the next successful read in ReadBytesAndWriteToCircularBuffer, which
            // then closes the connection.
            simulateConnectionLoss = true;
        }

        /// <summary>
        /// Enable Firmware Update mode.
        /// </summary>
        public void EnableFirmwareUpdateMode()
        {
            firmwareUpdateMode = true;
        }

        /// <summary>
        /// Disable Firmware Update mode.
        /// </summary>
        public void DisableFirmwareUpdateMode()
        {
            firmwareUpdateMode = false;
        }

        /// <summary>
        /// Returns whether or not firmware update mode is on or off.
        /// </summary>
        public bool IsFirmwareUpdateMode => firmwareUpdateMode;

        /// <summary>
        /// Open the connection.
        /// </summary>
        public override bool Open()
        {
            if (!base.Open())
            {
                traceSource.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    $"Open: Open failed."
                );
                return false;
            }

            try
            {
                // A background thread that has already ended reports IsAlive false, and calling
                // Start on it again throws, so a new thread is created for it below.
                if (receiverThread.IsAlive)
                {
                    traceSource.TraceEvent
                    (
                        TraceEventType.Warning,
                        0,
                        $"Open: Receiver thread is already alive."
                    );
                }
                else
                {
                    traceSource.TraceEvent
                    (
                        TraceEventType.Information,
                        0,
                        $"Open: Starting receiver thread."
                    );
                    if ((receiverThread.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
                    {
                        receiverThread = new Thread(ReceiverThread)
                        {
                            IsBackground = true,
                            Name = "Sync Card Rx Thread"
                        };
                        ThreadManager.Add(receiverThread);
                    }
                    receiverThread.Start();
                }
            }
            catch (Exception e)     // If there is a problem starting the thread then it indicates something serious wrong - so don't handle it
            {
                traceSource.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    $"Open: Exception: {e.Message}"
                );
                // Unless the process is configured to terminate, the connection is closed and
                // failure is reported to the caller.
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
        /// Send message to Sync Card. This does not wait for a reply.
        /// Care must be taken with this method that the reply does not conflict with other Rx messages - 
        /// really it should only be used for control messages where the reply does not matter , e.g. Enable Rx.
        /// Bad things can happen in rare cases if the Rx thread is concurrently modifying any of the reply fields used by SendMessageWaitReply.
        /// </summary>
        /// <param name="txMessage">Message to send.</param>
        /// <returns>true if message write completed successfully.</returns>
        public override bool Send(TxMessage txMessage)
        {
            // A message longer than 64 bytes could never fit in one window, so it is rejected
            // instead of being split.
            if (txMessage.Length > MaxDeviceRxBufferSize)
            {
                traceSource.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    $"Send: Message too large for buffer: {txMessage}"
                );
                return false;
            }

            long now = System.Diagnostics.Stopwatch.GetTimestamp();
            // Starts a new window once 10 ms have passed since the last one began.
            if (now >= periodStartTimestamp + txPeriodTicks)
            {
                periodStartTimestamp = now;             // New period
                bytesSentThisPeriod = 0;
            }
            // If this message would push the window past 64 bytes, sleep one window and start a
            // fresh one that holds only this message. For example, with 50 bytes already sent, a
            // 20-byte message causes a 10 ms sleep and the window restarts at 20.
            if (bytesSentThisPeriod + txMessage.Length > MaxDeviceRxBufferSize)
            {
                Thread.Sleep(TxWaitMs);
                periodStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
                bytesSentThisPeriod = txMessage.Length;
            }
            else
            {
                bytesSentThisPeriod += txMessage.Length;
            }
            // Any failed write closes the connection, so callers must reopen before sending again.
            bool sent = base.Send(txMessage);
            if (!sent)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    $"Send: Send failed so closing connection."
                );
                Close();
            }

            return sent;
        }

        public bool SendMessageWaitAck(SyncCardTxMessage txMessage)
        {
            // Waits for reply code 0xFF and reads the first payload byte as the result. A null
            // reply from a timeout, rejection or closed port leaves ackResult null, so the method
            // returns false. The reply is returned to the pool once it has been read.
            SyncCardRxMessage reply = SendMessageWaitReply
                (
                    txMessage,
                    0xFF
                );
            int? ackResult = reply?.PayloadBuffer[0];
            if (reply != null)
            {
                SyncCardRxMessage.Return(reply);
            }
            return ackResult == 0;
        }

        /// <summary>
        /// Send a message to Sync Card and wait for the given reply message.
        /// 
        /// This is not re-entrant (it is synchronized with a lock but the receiver thread could potentially think that it is
        /// receiving the message that we are waiting for when that is not intended.
        /// 
        /// In reality the scenarios where we use it infrequently (e.g. to enable/disable Rx or verify the protocol
        /// version when it is read) and in the context of Validation the ApplicationManager always calls it from the
        /// context of the main (screen manager) thread so it is not an issue.
        /// 
        /// If the command is rejected by Sync Card the method will return null.
        /// If a timeout occurs waiting for the reply the method will return null.
        /// </summary>
        /// <param name="txMessage">Message to send.</param>
        /// <param name="replyCode">Required reply message code.</param>
        /// <returns>The reply message, or null.</returns>
        public SyncCardRxMessage SendMessageWaitReply(SyncCardTxMessage txMessage, byte replyCode)
        {
            // Returns without taking the lock when the port is already closed.
            if (!ConnectionOpen)
            {
                return null;
            }

            try
            {
                lock (sendLock)
                {
                    bool released = false;
                    try    // Use try - finally to ensure that we will clear the required message ID whether we succeed or not.
                    {
                        // Blocks while the receiver thread is inside HandleRxMessage, so the wait
                        // fields are never changed under it.
                        txFreeEvent.WaitOne();
                        // Set before sending so that a fast reply cannot arrive before the
                        // receiver thread knows it is wanted.
                        waitReplyCode = replyCode;       // Setting this will cause the Rx thread to recognise the required reply message and signal the required message event.
                        traceSource.TraceEvent
                        (
                            TraceEventType.Verbose,
                            0,
                            "SendMessageWaitReply: Sending message {0}",
                            txMessage
                        );
                        // Clears any signal left by a reply that came after an earlier timeout.
                        // Without this, that stale signal would satisfy this wait.
                        waitReplyEvent.Reset();
                        if (!Send(txMessage))
                        {
                            traceSource.TraceEvent
                            (
                                TraceEventType.Error,
                                0,
                                $"SendMessageWaitReply: Unable to send message"
                            );
                            return null;
                        }
                        traceSource.TraceEvent
                        (
                            TraceEventType.Verbose,
                            0,
                            "SendMessageWaitReply: Waiting for return message code 0x{0:x2}",
                            replyCode
                        );

                        // Releases txFreeEvent and begins waiting in one atomic step. This is what
                        // lets the receiver thread enter HandleRxMessage and deliver the reply.
                        // Until now the receiver thread has been blocked on txFreeEvent.
                        bool replied = WaitHandle.SignalAndWait(txFreeEvent, waitReplyEvent, ReplyTimeoutMs, false);
                        released = true;
                        if (replied)
                        {
                            //
                            //  The receiver thread has handled the required message and signalled us.  Return it.
                            //
                            if (waitReplyMessage.Code != replyCode)
                            {
                                traceSource.TraceEvent
                                (
                                    TraceEventType.Error,
                                    0,
                                    "SendMessageWaitReply: Got unexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}",
                                    waitReplyMessage,
                                    replyCode,
                                    waitReplyMessage.Code
                                );
                                Console.WriteLine($"{Environment.StackTrace}");
                                // The mismatched message goes back to the pool here. On success
                                // the caller takes ownership of the returned message.
                                SyncCardRxMessage.Return(waitReplyMessage);
                                return null;
                            }
                            traceSource.TraceEvent
                            (
                                TraceEventType.Verbose,
                                0,
                                "SendMessageWaitReply: Got return message {0}",
                                waitReplyMessage
                            );
                            return waitReplyMessage;
                        }

                        // Take the wait fields back before touching them. A reply that came in
                        // after the timeout goes back to the pool.
                        txFreeEvent.WaitOne();
                        released = false;
                        if (waitReplyMessage != null)
                        {
                            SyncCardRxMessage.Return(waitReplyMessage);
                        }

                        traceSource.TraceEvent
                        (
                            TraceEventType.Error,
                            0,
                            "SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}",
                            replyCode
                        );
                    }
                    finally
                    {
                        // Runs on every path, including success, so the next caller starts with no
                        // wait pending. This only clears the field; a message already returned to
                        // the caller is unaffected.
                        if (released)
                        {
                            txFreeEvent.WaitOne();
                        }
                        waitReplyMessage = null;
                        waitReplyCode = null;
                        // The wait fields are owned again at this point, so this releases them
                        // exactly once.
                        txFreeEvent.Set();    // Allow another Send operation to start
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                // Exceptions raised because the port was closed underneath this call are ignored
                // and the method returns null.
                if (ConnectionOpen)     // Could be exception that the port is closed
                {
                    traceSource.TraceEvent
                    (
                        TraceEventType.Error,
                        0,
                        $"SendMessageWaitReply: Send to Sync Card failed: {e.Message}"
                    );
                    Close();
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }

            return null;
        }

        //
        //  Private methods
        //
        private bool ReadBytesAndWriteToCircularBuffer(byte[] buffer, ref uint writeIndex, uint count)
        {
            // The temporary buffer is as large as the ring, so count must not exceed 256.
            byte[] rxBytes = new byte[MaxDeviceRxBufferSize * 4];

            // Read count bytes into rxBytes
            if (!ReadWhenReady(rxBytes, count, 0))
            {
                traceSource.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    $"ReadBytesAndWriteToCircularBuffer: Failed to read bytes. Closing connection."
                );
                Close();
                return false;
            }
            if (simulateConnectionLoss)
            {
                traceSource.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    $"ReadBytesAndWriteToCircularBuffer: This is a simulated TestClose error."
                );
                simulateConnectionLoss = false;
                Close();
                return false;
            }
            // Copies byte by byte with wrap, so the ring write position moves forward by count
            // modulo 256.
            for (uint idx = 0; idx < count; idx++)
            {
                buffer[writeIndex] = rxBytes[idx];
                IncrementIndex(ref writeIndex, MaxDeviceRxBufferSize * 4);
            }

            return true;
        }

        /// <summary>
        /// Copies without moving the caller's read index, because readIndex is passed by value.
        /// </summary>
        private void PeekFromCircularBuffer(byte[] buffer, uint readIndex, byte[] destination, uint count)
        {
            for (int idx = 0; idx < count; idx++)
            {
                destination[idx] = buffer[readIndex];
                IncrementIndex(ref readIndex, MaxDeviceRxBufferSize * 4);
            }
        }

        /// <summary>
        /// Checks the three header bytes at readIndex. dataCount is set only when the type is
        /// valid, and is zero if STX or the type fails. When recovering is true, no errors are
        /// traced.
        /// </summary>
        private bool ValidHeaderInCircularBuffer(byte[] buffer, uint readIndex, out uint dataCount, bool recovering = false)
        {
            dataCount = 0;

            //
            //  If valid inbound packet - first byte will be STX (0x02).
            //
            if (buffer[readIndex] != Stx)
            {
                //
                //  This could indicate an error in the data structure or protocol.
                //  Don't trace as an error when this method is called in the context of error recovery.
                //
                if (!recovering)       // If we are not trying to resolve an error
                {
                    traceSource.TraceEvent
                    (
                        TraceEventType.Error,
                        0,
                        "ValidHeaderInCircularBuffer: Invalid start code ({0:x2}).",
                        buffer[readIndex]
                    );
                }

                return false;
            }

            //
            //  Next byte is message type
            //
            IncrementIndex(ref readIndex, MaxDeviceRxBufferSize * 4);
            byte messageType = buffer[readIndex];
            if (!SyncCardMessageCodes.ValidRxMessageType(messageType))
            {
                if (!recovering)       // If we are not trying to resolve an error
                {
                    traceSource.TraceEvent
                    (
                        TraceEventType.Error,
                        0,
                        "ValidHeaderInCircularBuffer: Invalid data type {0:x2}",
                        messageType
                    );
                }

                return false;
            }

            //
            //  Next byte is payload data count
            //
            IncrementIndex(ref readIndex, MaxDeviceRxBufferSize * 4);
            // dataCount keeps the length byte even when the length check then fails.
            dataCount = buffer[readIndex];
            if (!SyncCardMessageCodes.ValidRxMessageDataCount(messageType, buffer[readIndex]))
            {
                if (!recovering)       // If we are not trying to resolve an error
                {
                    traceSource.TraceEvent
                    (
                        TraceEventType.Error,
                        0,
                        "ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}",
                        dataCount,
                        messageType
                    );
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// On success the caller owns rxMessage. On a checksum failure the message goes back to the
        /// pool and rxMessage is null.
        /// </summary>
        private bool CreateMessageFromCircularBuffer(byte[] buffer, uint readIndex, out SyncCardRxMessage rxMessage, bool recovering = false)
        {
            rxMessage = SyncCardRxMessage.Allocate();
            PeekFromCircularBuffer(buffer, readIndex, rxMessage.HeaderBuffer, HeaderLength);
            AdvanceIndex(ref readIndex , HeaderLength, MaxDeviceRxBufferSize * 4);
            // PayloadLength + 1 copies the payload and the trailing checksum byte together into
            // PayloadBuffer.
            PeekFromCircularBuffer(buffer, readIndex, rxMessage.PayloadBuffer, (uint)rxMessage.PayloadLength + 1);

            if (!rxMessage.CheckCrc(out byte calculatedCrc, out byte receivedCrc))
            {
                if (!recovering)       // If we are not trying to resolve an error
                {
                    traceSource.TraceEvent
                    (
                        TraceEventType.Error,
                        0,
                        "CreateMessageFromCircularBuffer: Message failed CRC " +
                        "(calculated {0:x2}, got {1:x2}). " +
                        "Message type {2:x2} length {3:x2}",
                        calculatedCrc,
                        receivedCrc,
                        rxMessage.Code,
                        rxMessage.PayloadLength
                    );
                }

                SyncCardRxMessage.Return(rxMessage);
                rxMessage = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Must run on the receiver thread. It hands a waited-for reply to SendMessageWaitReply, or
        /// gives the message to its handler. Otherwise it returns the message to the pool.
        /// </summary>
        private void HandleRxMessage(SyncCardRxMessage rxMessage)
        {
            try
            {
                // Waits until no sender is between setting waitReplyCode and SignalAndWait. This
                // keeps a reply from being matched against a half-set wait.
                txFreeEvent.WaitOne();         // Used to stop multiple concurrent sends (we are re-using wait reply fields)
                //
                //  If this is a message being waited for by SendMessageWaitReply - handle it there
                //  This is why it is important that this method could miss a client message
                //
                if (waitReplyCode != null && rxMessage.Code == waitReplyCode)
                {
                    // Cleared here so that a second message with the same code goes to the normal
                    // handlers instead of overwriting this one.
                    waitReplyCode = null;
                    waitReplyMessage = rxMessage;
                    waitReplyEvent.Set();
                    return;
                }
                //
                //  Any other message should be handled by a registered handler.
                //
                if (!firmwareUpdateMode)
                {
                    // Code 0x90 is not traced, to keep the verbose log quieter.
                    if (rxMessage.Code != 0x90)
                    {
                        traceSource.TraceEvent
                        (
                            TraceEventType.Verbose,
                            0,
                            "HandleRxMessage: Handle message {0}",
                            rxMessage
                        );
                    }
                    /*******************************************************************
                      Message handlers can be registered by the API layers of the
                      Sync Card controller
                     *******************************************************************/
                    if (rxMessageHandlers.ContainsKey(rxMessage.Code))
                    {
                        RxMessageHandler handler = rxMessageHandlers[rxMessage.Code];

                        // If a handler is registered as null, the message is neither handled nor
                        // returned to the pool.
                        if (handler != null)
                        {
                            try
                            {
                                // From here the handler owns the message and the code does not
                                // return it to the pool.
                                handler(rxMessage);
                                return;
                            }
                            catch (Exception e)
                            {
                                traceSource.TraceEvent
                                (
                                    TraceEventType.Error,
                                    0,
                                    "HandleRxMessage: Handler failed with {0}",    // Note that we will not return this message to the pool
                                    e
                                );
                                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                                {
                                    throw;
                                }

                                return;
                            }
                        }
                    }
                    else
                    {
                        if (WarnOnUnhandledMessage)
                        {
                            traceSource.TraceEvent
                            (
                                TraceEventType.Warning,
                                0,
                                "HandleRxMessage: Unexpected message code: 0x{0:x2}",
                                rxMessage.Code
                            );
                        }

                        SyncCardRxMessage.Return(rxMessage);

                        return;
                    }
                }
                else
                {
                    // In firmware update mode, any message that is not a waited-for reply is
                    // logged and dropped.
                    traceSource.TraceEvent
                    (
                        TraceEventType.Error,
                        0,
                        "HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update",
                        rxMessage.Code
                    );
                    SyncCardRxMessage.Return(rxMessage);
                }
            }
            finally
            {
                txFreeEvent.Set();    // Allow subsequent Sends
            }
        }


        /// <summary>
        /// This is the main I/O handler.  The Receiver thread sits in this method
        /// unless a message is received from Sync Card.
        /// 
        /// Try to handle lost sync - either from Sync Card Receiver or periodic logging.
        /// </summary>
        private void ReceiveMessages()
        {
            // The ring holds 256 bytes. readIndex points at the start of the next frame, and
            // bytesInBuffer counts the bytes from readIndex to writeIndex.
            byte[] buffer = new byte[MaxDeviceRxBufferSize * 4];
            uint bytesInBuffer = 0;
            uint writeIndex = 0;
            uint readIndex = 0;

            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                // After a frame is consumed the count normally drops to zero, so the next three
                // header bytes are read here. After a single byte is discarded, only the missing
                // bytes are read.
                if (bytesInBuffer < HeaderLength)    // We need the header - initially or if an error occurs
                {
                    uint toRead = HeaderLength - bytesInBuffer;

                    //
                    //  Will always read the full amount requested because method is a wrapper on the Circular Buffer.
                    //
                    if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, toRead))
                    {
                        break;
                    }

                    bytesInBuffer += toRead;
                }

                //
                //  Valid header always returns valid data count however it is the
                //  caller's responsibility to check it.
                //
                if (!ValidHeaderInCircularBuffer(buffer, readIndex, out uint dataCount, true))
                {
                    validHeaderFirstChanceErrors++;

                    //
                    //  Perhaps the start code, message type or length are corrupt?
                    //
                    if (!TryErrorRecovery(buffer, readIndex, out dataCount, ref bytesInBuffer, ref writeIndex))
                    {
                        //  Remove the corrupt STX from the buffer
                        IncrementIndex(ref readIndex, MaxDeviceRxBufferSize * 4);
                        // Drops one byte and tries again at the next offset. This walks through
                        // garbage one byte at a time until a valid header lines up.
                        bytesInBuffer -= 1;

                        continue;
                    }

                    if (!ValidHeaderInCircularBuffer(buffer, readIndex, out dataCount))
                    {
                        validHeaderSecondChanceErrors++;

                        //  Remove the corrupt STX from the buffer
                        IncrementIndex(ref readIndex, MaxDeviceRxBufferSize * 4);
                        bytesInBuffer -= 1;

                        continue;
                    }
                }

                //
                //  Read the rest of the message, less what is already buffered
                //
                uint needed = HeaderLength + dataCount + 1;      // Header, message data plus CRC
                uint remaining = bytesInBuffer < needed ? needed - bytesInBuffer : 0;

                if (remaining > 0 && !ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, remaining))
                {
                    break;
                }

                bytesInBuffer += remaining;

                if (!CreateMessageFromCircularBuffer(buffer, readIndex, out SyncCardRxMessage rxMessage, true))
                {
                    createMessageFirstChanceErrors++;

                    if (!TryErrorRecovery(buffer, readIndex, out dataCount, ref bytesInBuffer, ref writeIndex))
                    {
                        //  Remove the corrupt STX from the buffer
                        IncrementIndex(ref readIndex, MaxDeviceRxBufferSize * 4);
                        bytesInBuffer -= 1;

                        continue;
                    }

                    if (!CreateMessageFromCircularBuffer(buffer, readIndex, out rxMessage))
                    {
                        createMessageSecondChanceErrors++;
                        //  Remove the corrupt STX from the buffer
                        IncrementIndex(ref readIndex, MaxDeviceRxBufferSize * 4);
                        bytesInBuffer -= 1;

                        continue;
                    }
                }

                // Ownership of rxMessage passes to HandleRxMessage.
                HandleRxMessage(rxMessage);

                // The whole frame is consumed: header, payload and checksum. For example,
                // dataCount 5 consumes 9 bytes.
                uint consumed = dataCount + HeaderLength + CrcLength;

                AdvanceIndex
                (
                    ref readIndex, 
                    consumed, MaxDeviceRxBufferSize * 4
                );

                bytesInBuffer -= consumed;
            }
        }

        private void DumpCircularBuffer(string label, byte[] buffer, uint readIndex, uint writeIndex)
        {
            // For an empty ring, it prints <Empty> and then an empty labelled line.
            if (readIndex == writeIndex)
            {
                Console.WriteLine("<Empty>");
            }

            Console.Write("{0} |", label);
            while (readIndex != writeIndex)
            {
                Console.Write("{0:x2}|", buffer[readIndex]);
                IncrementIndex(ref readIndex, MaxDeviceRxBufferSize * 4);
            }

            Console.WriteLine();
        }

        /// <summary>
        /// Chooses a repair from the first two bytes. STX followed by a valid type means the length
        /// byte is missing. A valid type in the first byte means the STX is missing. It returns
        /// false and leaves the buffer unchanged if neither applies.
        /// </summary>
        private bool TryErrorRecovery(
            byte[] buffer, uint readIndex,
            out uint dataCount, ref uint bytesInBuffer, ref uint writeIndex)
        {
            traceSource.TraceEvent
            (
                TraceEventType.Information,
                0,
                "TryErrorRecovery called..."
            );

            dataCount = 0;
            try
            {
                byte[] header = new byte[HeaderLength];
                PeekFromCircularBuffer
                (
                    buffer, readIndex,
                    header, HeaderLength
                ); // 2, Message type, length

                // header[1] and header[2] may be bytes peeked beyond bytesInBuffer, so they can be
                // stale data in the ring.
                if (header[0] == Stx)
                {
                    if (SyncCardMessageCodes.ValidRxMessageType(header[1]))    // We have a message type - attempt to recover from missing STX
                    {
                        // For a fixed-length type the missing length is known. For a
                        // variable-length type it has to be found by searching for the checksum.
                        if (SyncCardMessageCodes.FixedLengthMessage(header[1]))
                        {
                            return TryRecoverFromMissingFixedLength(header[1], buffer, readIndex, out dataCount, ref bytesInBuffer, ref writeIndex);
                        }

                        return TryRecoverFromMissingVariableLength(header[1], buffer, readIndex, out dataCount, ref bytesInBuffer, ref writeIndex);  // It's a variable length message
                    }
                }

                //
                //  Missing STX - Attempt to recover - message type unknown - attempt to recover fixed and variable length messages.
                //
                if (SyncCardMessageCodes.ValidRxMessageType(header[0]))      // We have a message type - but no STX
                {
                    return TryRecoverFromMissingStx(buffer, readIndex, out dataCount, ref bytesInBuffer, ref writeIndex);
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    "TryErrorRecovery: Encountered exception: {0}",
                    e
                );
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }

            return false;
        }

        /// <summary>
        /// Treats readIndex as the type byte and the next byte as the length. It accepts the frame
        /// only if adding the missing STX makes the checksum match, and then inserts STX at
        /// readIndex.
        /// </summary>
        private bool TryRecoverFromMissingStx(byte[] buffer, uint readIndex, out uint dataCount, ref uint bytesInBuffer, ref uint writeIndex)
        {
            missingStxRecoveryAttempts++;

            traceSource.TraceEvent
            (
                TraceEventType.Information,
                0,
                $"TryRecoverFromMissingStx called...."
            );

            dataCount = 0;

            if (traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
            {
                DumpCircularBuffer("    Before: ", buffer, readIndex, writeIndex);
            }

            //
            //  Peek the next two bytes - we know that this is a message type and length
            //  - but there is no STX
            //
            byte[] peek = new byte[2];

            PeekFromCircularBuffer
            (
                buffer, readIndex,
                peek, 2
            );

            // Length bytes above 252 are rejected here.
            if (peek[1] > 252)      // Invalid length
            {
                traceSource.TraceEvent
                (
                    TraceEventType.Information,
                    0,
                    string.Format($"TryRecoverFromMissingStx: Invalid length {(uint)peek[1]:x2}")
                );
                missingStxRecoveryFailures++;
                return false;
            }

            // Type, length, payload and checksum. For example, a length of 4 gives 2 + 4 + 1 = 7
            // bytes.
            uint messageLength = 2u + peek[1] + CrcLength;   // Message type, length and payload plus CRC

            //
            //  Read all required data
            //
            if (bytesInBuffer < messageLength)
            {
                uint toRead = messageLength - bytesInBuffer;
                if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, toRead))
                {
                    missingStxRecoveryFailures++;
                    return false;
                }
                bytesInBuffer += toRead;
            }

            if (traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
            {
                DumpCircularBuffer("    Message loaded: ", buffer, readIndex, writeIndex);
            }

            //
            //  Calculate message checksum from message type through message CRC
            //
            uint crcIndex = readIndex;
            byte checksum = 0;
            // Sums the type, length and payload bytes. crcIndex is left on the received checksum
            // byte.
            for (int idx = 0; idx < messageLength - 1; idx++)
            {
                // Byte addition wraps modulo 256, which matches the one-byte checksum.
                checksum += buffer[crcIndex];
                IncrementIndex(ref crcIndex, MaxDeviceRxBufferSize * 4);
            }

            // Now add the STX
            checksum += Stx;

            if (checksum == buffer[crcIndex])
            {
                traceSource.TraceEvent
                (
                    TraceEventType.Information,
                    0,
                    string.Format($"TryRecoverFromMissingStx: Checksum matches with added STX ({checksum:x2})")
                );

                //
                //  Insert STX
                //
                InsertIntoCircularBuffer(buffer, readIndex, Stx, writeIndex);
                // The insert shifted every byte up one, so the write position moves forward to
                // stay after the last byte.
                IncrementIndex(ref writeIndex, MaxDeviceRxBufferSize * 4);    // Consume the extra byte we have inserted

                bytesInBuffer++;
                dataCount = peek[1];      // Return the message length

                if (traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
                {
                    DumpCircularBuffer("    After: ", buffer, readIndex, writeIndex);
                }

                return true;
            }

            traceSource.TraceEvent
            (
                TraceEventType.Error,
                0,
                "TryRecoverFromMissingStx: Checksum mismatch: " +
                $"calculated {checksum:x2} got {buffer[crcIndex]:x2}"
            );

            missingStxRecoveryFailures++;
            return false;   // Did not recover missing STX
        }

        /// <summary>
        /// STX and type are present but the length byte is missing. The payload is assumed to be
        /// exactly MaxBytesInMessage bytes, and that length is inserted only if the checksum
        /// computed with it matches.
        /// </summary>
        private bool TryRecoverFromMissingFixedLength(
            byte messageType, byte[] buffer, uint readIndex,
            out uint dataCount, ref uint bytesInBuffer, ref uint writeIndex)
        {
            missingFixedLengthRecoveryAttempts++;

            traceSource.TraceEvent
            (
                TraceEventType.Information,
                0,
                "TryRecoverFromMissingFixedLength called..."
            );

            dataCount = 0;

            if (traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
            {
                DumpCircularBuffer("    Before: ", buffer, readIndex, writeIndex);
            }

            //
            //  Required buffer size is: STX and message type + Max payload + 1
            //
            uint requiredBytes =
                2u +
                SyncCardMessageCodes.MaxBytesInMessage(messageType)
                + 1; 

            if (bytesInBuffer < requiredBytes)
            {
                uint toRead = requiredBytes - bytesInBuffer;
                if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, toRead))
                {
                    missingFixedLengthRecoveryFailures++;
                    return false;
                }

                bytesInBuffer += toRead;
            }

            if (traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
            {
                DumpCircularBuffer("    Message loaded: ", buffer, readIndex, writeIndex);
            }

            //
            //  Calculate message checksum from message type through message CRC
            //
            uint crcIndex = readIndex;
            byte checksum = 0;
            // Sums STX, type and payload, which are the first requiredBytes - 1 bytes. The length
            // byte is missing, so the expected length is added to the sum.
            for (int idx = 0; idx < requiredBytes - 1; idx++)      // -1 Because loop uses count of bytes to calculate from
            {
                checksum += buffer[crcIndex];
                IncrementIndex(ref crcIndex, MaxDeviceRxBufferSize * 4);
            }
            checksum += SyncCardMessageCodes.MaxBytesInMessage(messageType);

            if (checksum == buffer[crcIndex])
            {
                if (traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
                {
                    DumpCircularBuffer($"    Checksum matches({checksum:x2}): ", buffer, readIndex, writeIndex);
                }

                uint lengthIndex = readIndex;
                // The length belongs after STX and type, which is readIndex + 2 modulo 256.
                AdvanceIndex(ref lengthIndex, 2, MaxDeviceRxBufferSize * 4);

                InsertIntoCircularBuffer(buffer, lengthIndex, SyncCardMessageCodes.MaxBytesInMessage(messageType), writeIndex);

                // The insert moved the checksum up one byte, so the index follows it.
                IncrementIndex(ref crcIndex, MaxDeviceRxBufferSize * 4);

                IncrementIndex(ref writeIndex, MaxDeviceRxBufferSize * 4);
                bytesInBuffer++;

                dataCount = SyncCardMessageCodes.MaxBytesInMessage(messageType);

                if (traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
                {
                    DumpCircularBuffer("    After: ", buffer, readIndex, writeIndex);
                }

                return true;
            }

            traceSource.TraceEvent
            (
                TraceEventType.Error,
                0,
                "TryRecoverFromMissingFixedLength: Checksum mismatch: " +
                $"calculated {checksum:x2} got {buffer[crcIndex]:x2}"
            );

            missingFixedLengthRecoveryFailures++;
            return false;
        }

        /// <summary>
        /// STX and type are present but the length is missing. The code grows the assumed payload
        /// from MinBytesInMessage toward MaxBytesInMessage until the running sum plus the payload
        /// count equals the next byte, and the byte after that looks like the start of the next frame.
        /// </summary>
        private bool TryRecoverFromMissingVariableLength(
            byte messageType, byte[] buffer, uint readIndex,
            out uint dataCount, ref uint bytesInBuffer, ref uint writeIndex)
        {
            missingVariableLengthRecoveryAttempts++;

            traceSource.TraceEvent
            (
                TraceEventType.Information,
                0,
                "TryRecoverFromMissingVariableLength called."
            );

            dataCount = 0;

            if (traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
            {
                DumpCircularBuffer("    Before: ", buffer, readIndex, writeIndex);
            }

            //
            //  Required buffer size is: STX and message type + Min. variable payload + 1 CRC
            //          + Peak at message header +1
            //
            uint requiredBytes =
                2u +
                SyncCardMessageCodes.MinBytesInMessage(messageType) +
                CrcLength + 1;

            if (bytesInBuffer < requiredBytes)
            {
                uint toRead = requiredBytes - bytesInBuffer;

                if 
                (
                    !ReadBytesAndWriteToCircularBuffer
                    (
                        buffer, ref writeIndex,
                        toRead
                    )
                )
                {
                    missingVariableLengthRecoveryFailures++;
                    return false;
                }

                bytesInBuffer += toRead;
            }

            if (traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
            {
                DumpCircularBuffer("    Min. message in buffer.", buffer, readIndex, writeIndex);
            }

            //
            //  Find the CRC
            //
            //  First skip over the minimum payload size.
            //
            int moves = 0;
            uint crcIndex = readIndex;
            byte checksum = 0;

            // The initial sum covers STX, type and the minimum payload. moves counts the bytes
            // summed.
            for
            (
                int idx = 0;
                idx < SyncCardMessageCodes.MinBytesInMessage(messageType) + 2;
                idx++
            )
            {
                checksum += buffer[crcIndex];
                IncrementIndex(ref crcIndex, MaxDeviceRxBufferSize * 4);
                moves++;
            }

            // nextIndex stays one byte past the candidate checksum so the start of the next frame
            // can be checked.
            uint nextIndex = crcIndex;
            IncrementIndex(ref nextIndex, MaxDeviceRxBufferSize * 4);

            //
            //  Calculate the CRC until either it matches with a valid CRC or we have reached
            //  the end of the message.
            //
            //  The second condition is because if the data is corrupt then the end result is that we would move
            //  all the way past the end of the buffer - and the chances of a corrupt stream containing
            //  valid STX + Message Type + Length + CRC are high.
            //
            while
            (
                ((byte)(checksum + moves - 2) != buffer[crcIndex]
                    || buffer[nextIndex] != Stx && !SyncCardMessageCodes.ValidRxMessageType(buffer[nextIndex]))
                && requiredBytes < SyncCardMessageCodes.MaxBytesInMessage(messageType) + 4
            )
            {
                // Each step takes one more byte into the payload, so it must be read before it is
                // summed.
                requiredBytes++;

                //
                //  It is possible that the end of the message is never reached if
                //
                if (bytesInBuffer < requiredBytes)
                {
                    uint toRead = requiredBytes - bytesInBuffer;
                    if
                    (
                        !ReadBytesAndWriteToCircularBuffer
                        (
                            buffer, ref writeIndex,
                            toRead
                        )
                    )
                    {
                        missingVariableLengthRecoveryFailures++;
                        return false;
                    }

                    bytesInBuffer += toRead;
                }

                checksum += buffer[crcIndex];
                IncrementIndex(ref crcIndex, MaxDeviceRxBufferSize * 4);
                IncrementIndex(ref nextIndex, MaxDeviceRxBufferSize * 4);
                moves++;
            }

            traceSource.TraceEvent
            (
                TraceEventType.Information,
                0,
                $"TryRecoverFromMissingLength: Completed {moves} moves..."
            );

            if (traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
            {
                DumpCircularBuffer("    After looking for CRC: ", buffer, readIndex, writeIndex);
            }

            //
            //  Handle match and miss-match
            //
            if ((byte)(checksum + moves - 2) == buffer[crcIndex])
            {
                // moves counts STX and type too, so the payload length is moves - 2.
                int newLength = moves - 2;

                traceSource.TraceEvent
                (
                    TraceEventType.Information,
                    0,
                    string.Format
                    (
                        $"TryRecoverFromMissingLength: Checksum matches! ({checksum:x2}) " +
                        $"New length is {newLength:x2}"
                    )
                );

                //
                //  The search above has already read the byte after the CRC
                //
                if (bytesInBuffer < requiredBytes)
                {
                    uint toRead = requiredBytes - bytesInBuffer;

                    if 
                    (
                        !ReadBytesAndWriteToCircularBuffer
                        (
                            buffer, ref writeIndex,
                            toRead
                        )
                    ) 
                    {
                        traceSource.TraceEvent
                        (
                            TraceEventType.Error,
                            0,
                            "TryRecoverFromMissingVariableLength: Failed to read in bytes."
                        );
                        missingVariableLengthRecoveryFailures++;
                        return false;
                    }
                    bytesInBuffer += toRead;
                }

                if (traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
                {
                    DumpCircularBuffer("    Checksum matches: ", buffer, readIndex, writeIndex);
                }

                //
                //  Peek final byte to check for STX or valid message type
                //  (Note if header CRC is that of an STX then it would already have been handled)
                //
                if
                (
                    buffer[nextIndex] == Stx ||
                    SyncCardMessageCodes.ValidRxMessageType(buffer[nextIndex])
                )
                {
                    uint lengthIndex = readIndex;
                    AdvanceIndex(ref lengthIndex, 2, MaxDeviceRxBufferSize * 4);
                    // The length goes at readIndex + 2, and the checksum moves up one byte.
                    InsertIntoCircularBuffer(buffer, lengthIndex, (byte)newLength, writeIndex);
                    IncrementIndex(ref crcIndex, MaxDeviceRxBufferSize * 4);
                    IncrementIndex(ref writeIndex, MaxDeviceRxBufferSize * 4);
                    bytesInBuffer++;

                    dataCount = (byte)newLength;

                    if (traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
                    {
                        DumpCircularBuffer("    After: ", buffer, readIndex, writeIndex);
                    }

                    return true;
                }

                traceSource.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    "TryRecoverFromMissingLength: Variable length: Snoop failed for " +
                    $"Message type {messageType:x2}. " +
                    $"Byte after CRC was {buffer[nextIndex]:x2}"
                );
            }
            else
            {
                traceSource.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    "TryRecoverFromMissingLength: Variable length: Failed to find valid CRC. " +
                    $"Message type {messageType:x2}."
                );
            }

            missingVariableLengthRecoveryFailures++;
            return false;
        }

        /// <summary>
        /// Inserts value at insertIndex and shifts the bytes from insertIndex to writeIndex - 1 up
        /// by one. The byte at writeIndex is overwritten, so the caller must then move writeIndex
        /// forward. insertIndex must lie between the read and write positions, or the loop wraps
        /// around the whole ring.
        /// </summary>
        private void InsertIntoCircularBuffer(byte[] buffer, uint insertIndex, byte value, uint writeIndex)
        {
            uint sourceIndex = writeIndex;
            DecrementIndex(ref sourceIndex, MaxDeviceRxBufferSize * 4);

            //  Shift the data following the insert position up by one byte
            //  until we reach the insert position
            while (sourceIndex != insertIndex)
            {
                buffer[writeIndex] = buffer[sourceIndex];
                DecrementIndex(ref writeIndex, MaxDeviceRxBufferSize * 4);
                DecrementIndex(ref sourceIndex, MaxDeviceRxBufferSize * 4);
            }

            // Copies the byte at insertIndex up one position before it is overwritten.
            buffer[writeIndex] = buffer[sourceIndex];      // Last pointer adjusted correctly

            buffer[insertIndex] = value;           // Finally insert the value at the insert position
        }

        /// <summary>
        /// Receiver thread
        /// </summary>
        void ReceiverThread()
        {
            // Registers the running thread with ThreadManager from inside the thread.
            ThreadManager.Add();

            try
            {
                ReceiveMessages();

                // Reached when ReceiveMessages ends, either because shutdown has begun or because
                // a read failed and closed the connection.
                Show("RxThreadFinished ");
            }
            catch (Exception e)
            {
                traceSource.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    "ReceiverThread: Failed because: {0}",
                    e
                );
                try
                {
                    if (ConnectionOpen)
                    {
                        Show("RxThreadException ");
                        // Closes only if the connection is still open, so an exception that came
                        // from an already closed port is not closed twice.
                        Close();
                    }
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent
                    (
                        TraceEventType.Error,
                        0,
                        "ReceiverThread: Trying to close after error failed because: {0}",
                        ex
                    );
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
        /// Wraps modulo size. With size 256, 255 becomes 0.
        /// </summary>
        private static void IncrementIndex(ref uint index, uint size)
        {
            index++;
            index = index % size;
        }

        private static void DecrementIndex(ref uint index, uint size)
        {
            // 0 - 1 as a uint is 4294967295. Because 2^32 is a multiple of 256, the modulo gives
            // 255, which is correct. This holds only for sizes that are powers of two.
            index--;
            index = index % size;
        }

        private static void AdvanceIndex(ref uint index, uint count, uint size)
        {
            // count is added before the wrap. For example, index 254 plus 4 gives 258 % 256 = 2.
            index += count;
            index = index % size;
        }
    }
}
