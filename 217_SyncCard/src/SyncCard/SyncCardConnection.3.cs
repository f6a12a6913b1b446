using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.SerialFramework;
using PRIRORA.SyncCard;
using PRIRORA.UtilsLib;
using PRIRORA.FtdiComms;

namespace SyncCard
{
    /// <summary>
    /// Manages a connection to a Sync Card board
    /// </summary>
    internal sealed class SyncCardConnection : FtdiConnection
    {
        // how long to wait for a message in the usual case (msec)
        private const int usualWaitForMessageMsec = 1000;

        // Used to limit the number of TX messages per (circa) 10 msec
        private const int max64MessageSpanMsec = 10;
        /// <summary>
        /// Converts the 10 ms window into Stopwatch ticks, so Send can compare it directly with
        /// Stopwatch.GetTimestamp.
        /// </summary>
        private readonly long max64MessageSpanTicks = StopwatchHelperFunctions.MillisecondsToTimestampTicks(max64MessageSpanMsec);
        /// <summary>
        /// At most this many bytes may go out in one window. Any single message longer than this is
        /// rejected outright by Send.
        /// </summary>
        private const int maxBytesPerMessageSpan = 64;

        // start of message code
        private const byte startOfMessageCode = 0x02;

        // reply code of messages answered with an acknowledgement
        private const byte returnAckMessageCode = 0xFF;

        // heart beat message code
        private const byte heartBeatMessageCode = 0x90;

        // trace source
        private static readonly SeverityTraceSource traceSrc = new SeverityTraceSource("SyncCardConnection", SourceLevels.Warning);

        // Prevents callers from interfering with each other when they are
        // waiting for a message with a particular message code
        private readonly object sendReceiveSyncObject = new object();

        // receive thread
        private Thread rxThread;

        // delegate to handle messsage received
        public delegate void RxMessageHandler(SyncCardRxMessage rxMessage);

        // dictionary holding message code and delegate to handle related messages
        private readonly Dictionary<byte, RxMessageHandler> rxMessageCodeMap = new Dictionary<byte,RxMessageHandler>();

        // message code of message being waited for while the send/receive sync object is locked
        private uint? waitForMessageCode;

        // the message being waited for while the send/receive sync object is locked
        private SyncCardRxMessage waitForMessage;

        // used to wait until a message arrives or times out
        private readonly EventWaitHandle waitForMessageResetEvent = new AutoResetEvent(false);

        // guards access to the wait-for-message state
        private readonly EventWaitHandle waitUntilNotWaitingForMessage = new AutoResetEvent(true);

        // flag indicating we're in firmware update mode
        private bool firmwareUpdateMode;

        // when we have simulated a TestClose failure.
        private bool simulationFailure;      // has fake close occurred

        // timestamp of the start of the current send window
        private long lastSentTimestampTicks;

        // number of bytes sent in the current send window
        private int bytesSentInWindow;

        /// <summary>
        /// The counters below are only incremented and are shown by Show. They are not reset
        /// anywhere in this class.
        /// </summary>
        private int missingStxRecoveryAttempts;     // number of times there's been an attempt to recover from message without STX
        private int missingStxRecoveryFailures;     // number of times recovery attempt to recover from message without STX has failed
        private int missingFixedLengthRecoveryAttempts; // number of times an attempt has been made to recover from missing length errors with fixed length messages
        private int missingFixedLengthRecoveryFailures; // number of times a recovery attempt from missing length errors with fixed length messages has failed
        private int missingVariableLengthRecoveryAttempts;  // number of times an attempt has been made to recover from missing length errors with variable length messages
        private int missingVariableLengthRecoveryFailures;  // number of times a recovery attempt from missing length errors with variable length messages has failed
        private int validHeaderFirstChanceErrors;   // number of times there has been a valid header first chance errors
        private int validHeaderSecondChanceErrors;  // number of times there has been a second chance errors in valid header situation
        private int twmFirstChanceErrors;           // number of times there has been a create message first chance errors
        private int twmSecondChanceErrors;          // number of times there has been a create message second chance errors

        #region properties and methods for configuration

        /// <summary>
        /// Gets or sets the flag controlling whether an unhandled message is a warning or an informational message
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

        private bool warnOnUnhandledMessage;

        /// <summary>
        /// Writes object property information to the console
        /// </summary>
        public override void Show(string preamble)
        {
            base.Show(preamble);

            Console.WriteLine(string.Format("{0}Firmware update mode: {1}", preamble, firmwareUpdateMode));
            // The nullable value is formatted directly. X2 applies to the underlying uint when
            // HasValue is true.
            Console.WriteLine(string.Format("{0}Wait reply message code: {1}", preamble, waitForMessageCode.HasValue ? string.Format("{0:X2}", waitForMessageCode) : "No reply is being waited for"));
            Console.WriteLine(string.Format("{0}Missing STX recovery attempts: {1}", preamble, missingStxRecoveryAttempts));
            Console.WriteLine(string.Format("{0}Missing STX recovery failures: {1}", preamble, missingStxRecoveryFailures));
            Console.WriteLine(string.Format("{0}Missing fixed length recovery attempts: {1}", preamble, missingFixedLengthRecoveryAttempts));
            Console.WriteLine(string.Format("{0}Missing fixed length recovery failures: {1}", preamble, missingFixedLengthRecoveryFailures));
            Console.WriteLine(string.Format("{0}Missing variable length recovery attempts: {1}", preamble, missingVariableLengthRecoveryAttempts));
            Console.WriteLine(string.Format("{0}Missing variable length recovery failures: {1}", preamble, missingVariableLengthRecoveryFailures));
            Console.WriteLine(string.Format("{0}Valid header first chance errors: {1}", preamble, validHeaderFirstChanceErrors));
            Console.WriteLine(string.Format("{0}Valid header second chance errors: {1}", preamble, validHeaderSecondChanceErrors));
            Console.WriteLine(string.Format("{0}Create message first chance errors: {1}", preamble, twmFirstChanceErrors));
            Console.WriteLine(string.Format("{0}create message second chance errors: {1}", preamble, twmSecondChanceErrors));
            Console.WriteLine(string.Format("{0}Message handlers:", preamble));
            foreach(KeyValuePair<byte, RxMessageHandler> messageHandler in rxMessageCodeMap)
            {
                Console.WriteLine(string.Format("{0}  Message Code: {1:X} Handler: {2}", preamble, messageHandler.Key, messageHandler.Value.Method));
            }    
        }

        // called by subclass when a message is received
        public void AddRxMessageHandler(byte messageCode, RxMessageHandler messageHandler)
        {
            traceSrc.TraceEvent(TraceEventType.Verbose, 0, "AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}", 
                messageHandler.Method, messageCode);

            // Dictionary.Add throws if a handler is already registered for this code, so each code
            // can have only one handler. The map is read on the receive thread without a lock, so
            // handlers should be registered before Open starts that thread.
            rxMessageCodeMap.Add(messageCode, messageHandler);
        }

        public SyncCardConnection(string serialNumber)
            : base(serialNumber)
        {

            // This is a background thread, so it does not keep the process alive at shutdown. It
            // is created with the connection, and a Thread cannot be restarted after it ends. Open
            // therefore starts it when it is not alive, and replaces it first if it has ended.
            rxThread = new Thread(this.RxThread) { IsBackground = true, Name = "Sync Card Rx Thread" };
            ThreadManager.Add(rxThread);

            // RTS/CTS flow control with the usual XON/XOFF characters
            SetDefaultDeviceFlowControl(new FtdiDriver.DeviceFlowControl()
            {
                FlowControl = FtdiDriver.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS,
                Xon = 17, //XON
                Xoff = 19  //XOFF
            });

            SetDefaultBaudRate(FtdiDriver.FT_BAUD_RATE.FT_BAUD_115200);
        }



        #endregion

        #region public methods for messaging management

        public void TestClose()
        {
            // This takes effect on the next completed read in ReadBytesAndWriteToCircularBuffer.
            // That read closes the connection once, then the flag clears.
            simulationFailure = true;
        }

        /// <summary>
        /// Start firmware update mode, in which unsolicited messages from the Sync Card are rejected
        /// </summary>
        public void StartFirmwareUpdateMode()
        {
            firmwareUpdateMode = true;
        }

        public bool InFirmwareUpdateMode
        {
            get { return firmwareUpdateMode; }
        }

        /// <summary>
        /// End firmware update mode so that unsolicited messages from the Sync Card are handled again
        /// </summary>
        public void EndFirmwareUpdateMode()
        {
            firmwareUpdateMode = false;
        }

        /// <summary>
        /// Open the connection, start the Rx thread, and go
        /// </summary>
        /// <returns>true if successful, false if not</returns>
        public override bool Open()
        {
            // If the device did not open, the receive thread is never started.
            if (!base.Open())
            {
                traceSrc.TraceEvent(TraceEventType.Error, 0, "Open: Open failed.");
                return false;
            }

            try
            {
                // start the rx thread
                if (rxThread.IsAlive)
                {
                    // unlikely unless someone calls Open twice and the first succeeds but fails to start the thread
                    traceSrc.TraceEvent(TraceEventType.Warning, 0, "Open: Receiver thread is already alive.");
                }
                else
                {
                    traceSrc.TraceEvent(TraceEventType.Information, 0, "Open: Starting receiver thread.");
                    if ((rxThread.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
                    {
                        rxThread = new Thread(this.RxThread) { IsBackground = true, Name = "Sync Card Rx Thread" };
                        ThreadManager.Add(rxThread);
                    }
                    rxThread.Start();
                }
            }
            catch (Exception ex)
            {
                traceSrc.TraceEvent(TraceEventType.Error, 0, "Open: Exception: " + ex.Message);
                // Exceptions are rethrown only when the process is configured to terminate on
                // them. Otherwise the connection is closed and the failure is reported as false.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
                this.Close();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attempt to send a message
        /// </summary>
        /// <param name="txMessage">message to be sent</param>
        /// <returns>true if successsful, false if the connection could not send the message</returns>
        public override bool Send(TxMessage txMessage)
        {
            // Limit the transmit rate to maxBytesPerMessageSpan bytes per max64MessageSpanMsec.
            // When the limit would be exceeded, wait for the span to pass before sending.

            // check the message is not too too long
            if (txMessage.Length > maxBytesPerMessageSpan)
            {
                traceSrc.TraceEvent(TraceEventType.Error, 0, string.Format("Send: Message too large for buffer: {0}", txMessage));
                return false;
            }

            // if there has been no TX for more than max64MessageSpanTicks, reset
            // the number of bytes accumulated this time and start timing from now
            long messageTimestampTicks = Stopwatch.GetTimestamp();

            // If a whole window has passed since the window began, a new window starts now with
            // nothing counted. For example, with a window of 10 ms, a send 12 ms after the window
            // start resets the count.
            if (messageTimestampTicks >= lastSentTimestampTicks + max64MessageSpanTicks)
            {
                lastSentTimestampTicks = messageTimestampTicks;
                bytesSentInWindow = 0;
            }

            // check that adding txMessage.Length won't exceed the count for this time
            if (bytesSentInWindow + txMessage.Length > maxBytesPerMessageSpan)
            {
                // have to wait until the end of this timer, so wait for the 
                // remainder of timer to expire, and reset our timer info
                Thread.Sleep(max64MessageSpanMsec);
                
                lastSentTimestampTicks = Stopwatch.GetTimestamp(); // reset time when txd message, no matter what
                bytesSentInWindow = txMessage.Length;
            }
            else
            {
                bytesSentInWindow += txMessage.Length;
            }
            
            // There is no lock around the window state. Concurrent callers of Send outside
            // SendMessageWaitReply can both update the count.
            bool result = base.Send(txMessage);

            if (!result)
            {
                traceSrc.TraceEvent(TraceEventType.Error, 0, "Send: Send failed so closing connection.");
                // Any send failure closes the connection. Later calls to SendMessageWaitReply then
                // return null through the ConnectionOpen check.
                this.Close();
            }

            return result;
        }

        /// <summary>
        /// Send the message and waits for an acknowledgement reply
        /// </summary>
        /// <param name="txMessage">The message to be sent</param>
        /// <returns>true if a reply message with a zero first payload byte is received, false otherwise.</returns>
        public bool SendMessageExpectZeroReply(SyncCardTxMessage txMessage)
        {
            // The reply to an acknowledged message always carries code 0xFF. Its first payload
            // byte is zero for success.
            SyncCardRxMessage rxMsg = SendMessageWaitReply(txMessage, returnAckMessageCode);
            if(rxMsg == null)
            {
                return false;
            }

            // SendMessageWaitReply hands ownership to the caller, so the message goes back to the
            // pool once it has been read.
            bool success = rxMsg.PayloadBuffer[0] == 0;
            SyncCardRxMessage.Return(rxMsg);

            return success;
        }

    
        /// <summary>
        /// Send the message and waits for a reply with the given message code
        /// </summary>
        /// <param name="txMessage">The message to be sent</param>
        /// <param name="replyCode">The reply message code expected</param>
        /// <returns>SyncCardRxMessage (must be returned) if a reply message is received, 
        /// null if no reply is received or an unhandled error occurs.</returns>
        public SyncCardRxMessage SendMessageWaitReply(SyncCardTxMessage txMessage, byte replyCode)
        {
            // Here we lock out other callers
            // since we only reply for one message 
            // So we only allow one message at a time to been 
            // waited for, and the caller is blocked until
            // we discover our message was received and the 
            // reply has arrived or we give up.
            // We're basically turning this asynchronous interface back 
            // into a synchronous one again, which is
            // inefficient, but simpler to work with on the 
            // client (calling) side.

            // The lock order is always sendReceiveSyncObject and then waitUntilNotWaitingForMessage

            if(!ConnectionOpen)
            {
                return null;
            }
                
            try
            {
                // sendReceiveSyncObject lets only one caller wait for a reply at a time. The
                // AutoResetEvent waitUntilNotWaitingForMessage then acts as a mutex with the
                // receive thread over waitForMessageCode and waitForMessage.
                lock (sendReceiveSyncObject)
                {
                    bool released = false;
                    try
                    {
                        // This takes the event. The receive thread cannot deliver a message while
                        // the wait code is being set up and the message is being sent.
                        waitUntilNotWaitingForMessage.WaitOne();

                        // The wait code is set before sending, so a reply that arrives quickly is
                        // still recognised as the awaited one.
                        waitForMessageCode = (uint)replyCode;

                        traceSrc.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Sending message {0}", txMessage);
                        // Clears any signal left from an earlier wait, so an old Set cannot
                        // satisfy this wait.
                        waitForMessageResetEvent.Reset();
                        if (!Send(txMessage))
                        {
                            traceSrc.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Unable to send message");
                            // This early return still runs the finally block. That block clears
                            // the wait state and sets the event again.
                            return null;
                        }

                        traceSrc.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Waiting for return message code 0x{0:x2}", replyCode);

                        // Wait until the message arrives for the elapsed timeout or send/receive timeout
                        bool signaled = WaitHandle.SignalAndWait(waitUntilNotWaitingForMessage, waitForMessageResetEvent,
                                                        usualWaitForMessageMsec, false);
                        released = true;
                        if (signaled)
                        { // if-statement true if we were signaled
                            if (waitForMessage.Code != replyCode)
                            { // We can't get here without a bug, but leave the check in as a safeguard
                                traceSrc.TraceEvent(TraceEventType.Error, 0,
                                    "SendMessageWaitReply: Got unexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}",
                                    waitForMessage, replyCode, waitForMessage.Code);
                                Console.WriteLine("{0}", Environment.StackTrace);
                                SyncCardRxMessage.Return(waitForMessage);
                                return null;
                            }

                            traceSrc.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Got return message {0}", waitForMessage);
                            // The caller becomes owner of the message and must return it with
                            // SyncCardRxMessage.Return. The finally block only clears the field.
                            return waitForMessage;

                        }
                        else
                        {
                            traceSrc.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}", replyCode);

                            // Take the event back before touching the wait fields. A reply that
                            // came in after the timeout goes back to the pool.
                            waitUntilNotWaitingForMessage.WaitOne();
                            released = false;
                            if (waitForMessage != null)
                            {
                                SyncCardRxMessage.Return(waitForMessage);
                            }
                        }
                        
                    }
                    finally
                    {
                        // Reached after a timeout, a reply, or a send failure. Clearing the code
                        // stops a late reply from being taken as the answer to a later request.
                        // The event is taken back first, so the fields are only cleared by
                        // their owner.
                        if (released)
                        {
                            waitUntilNotWaitingForMessage.WaitOne();
                        }
                        waitForMessage = null;
                        waitForMessageCode = null;
                        
                        // Now release other callers
                        waitUntilNotWaitingForMessage.Set();
                    }
                }


                return null;

            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the connection is closed, only when the connection is
                // still open. A failure caused by the connection already being closed returns null
                // quietly.
                if(ConnectionOpen)
                {
                    traceSrc.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Send to Sync Card failed: " + ex.Message);
                    Close();
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }   
            }
            
            return null;
        }
        #endregion

        #region private methods
       
        /// <summary>
        /// Read bytes from the device and write them to the circular buffer
        /// </summary>
        /// <param name="bytesRead">byte array to read bytes in from the device</param>
        /// <param name="indexOfArrayDestinationStart">circular index in the bytesRead array of where the bytes should be written</param>
        /// <param name="numberOfBytesToRead">linear number of bytes to attempt to read</param>
        /// <returns>false if connection failed while attempting to read new bytes, otherwise true</returns>
        private bool ReadBytesAndWriteToCircularBuffer(byte[] bytesRead, ref uint indexOfArrayDestinationStart, uint numberOfBytesToRead)
        {
            // The buffer is 256 bytes, so numberOfBytesToRead must be at most 256. Callers ask for
            // at most a header plus payload plus checksum.
            byte[] buffer = new byte[256];

            // Blocks until the requested number of bytes has arrived or the read fails. A failure
            // closes the connection, and the receive loop then exits.
            if (!ReadWhenReady(buffer, numberOfBytesToRead, 0))
            {
                traceSrc.TraceEvent(TraceEventType.Error, 0, "ReadBytesAndWriteToCircularBuffer: Failed to read bytes. Closing connection.");
                Close();
                return false;
            }

            if (simulationFailure)
            {
                traceSrc.TraceEvent(TraceEventType.Error, 0, "ReadBytesAndWriteToCircularBuffer: This is a simulated TestClose error.");
                simulationFailure = false;
                Close();
                return false;
            }

            // Copies the bytes into the ring buffer, wrapping at 256. The ring holds 256 bytes,
            // and nothing checks whether it has filled up.
            for (uint i = 0; i < numberOfBytesToRead; ++i)
            {
                bytesRead[indexOfArrayDestinationStart] = buffer[i];
                AddAndMod(ref indexOfArrayDestinationStart, 256);
            }

            return true;
        }

        /// <summary>
        /// Copies from a circular source index into a linear buffer. For example, a start of 254
        /// with 4 bytes reads indices 254, 255, 0 and 1.
        /// </summary>
        private void CopyMessageBytesToBuffer(byte[] bufferToHoldBytes, uint indexOfMultichannelSourceStart, byte[] output, uint numberOfBytesToCopy)
        {
            for (int i = 0; i < numberOfBytesToCopy; ++i)
            {
                output[i] = bufferToHoldBytes[indexOfMultichannelSourceStart];
                AddAndMod(ref indexOfMultichannelSourceStart, 256);
            }
        }
        
        /// <summary>
        /// Check if there is a valid header in the stream. 
        /// 
        /// On entry the stream looks this way:
        /// (parsed) (STX) (TYPE) (LEN) ...
        ///          |
        ///          +--- indexOfMultichannelVariableLength
        /// </summary>
        /// <param name="length">length field of the header</param>
        /// <param name="emitMissingStxMsg">true to suppress the error trace</param>
        private bool ValidHeaderInCircularBuffer(byte[] bytesRead, uint indexOfMultichannelVariableLength, out uint length, bool emitMissingStxMsg = false)
        {
            // The length is assigned as soon as it is read, even when the length check fails.
            // Callers must not use it when the method returns false.
            length = 0;

            if (bytesRead[indexOfMultichannelVariableLength] != startOfMessageCode)
            {
                if (!emitMissingStxMsg)
                {
                    traceSrc.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid start code ({0:x2}).", bytesRead[indexOfMultichannelVariableLength]);
                }
                return false;
            }

            AddAndMod(ref indexOfMultichannelVariableLength, 256);
            byte messageType = bytesRead[indexOfMultichannelVariableLength];
            if (!SyncCardMessageCodes.ValidRxMessageType(messageType))
            {
                if (!emitMissingStxMsg)
                {
                    traceSrc.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid data type {0:x2}", messageType);
                }
                return false;
            }

            AddAndMod(ref indexOfMultichannelVariableLength, 256);
            length = bytesRead[indexOfMultichannelVariableLength];
            // The checks run in order: start code, then message type, then length. Each check
            // needs the one before it to have passed.
            if (!SyncCardMessageCodes.ValidRxMessageDataCount(messageType, bytesRead[indexOfMultichannelVariableLength]))
            {
                if (!emitMissingStxMsg)
                {
                    traceSrc.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}", length, messageType);
                }
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Create a message from the circular buffer
        /// </summary>
        /// <returns>false if no message can be created, otherwise true with the message that was created.</returns>
        private bool CreateMessageFromCircularBuffer(byte[] bytesRead, uint indexOfMultichannelVariableLength, out SyncCardRxMessage rxMessage, bool emitMissingStxMsg = false)
        {
            // Every message is taken from the pool. The checksum-failure path returns it to the
            // pool itself. On success the caller owns it.
            rxMessage = SyncCardRxMessage.Allocate();

            // copy begin, type, length slot
            CopyMessageBytesToBuffer(bytesRead, indexOfMultichannelVariableLength, rxMessage.HeaderBuffer, 3);
            // Skips the three header bytes, because the payload starts right after STX, type and
            // length.
            TruncateAddAndMod(ref indexOfMultichannelVariableLength, 256, 3);

            // copy but include the crc
            CopyMessageBytesToBuffer(bytesRead, indexOfMultichannelVariableLength, rxMessage.PayloadBuffer, rxMessage.PayloadLength + 1);

            byte calculatedCRC;
            byte receivedCRC;
            if (!rxMessage.CheckCrc(out calculatedCRC, out receivedCRC))
            {
                if (!emitMissingStxMsg)
                {
                    traceSrc.TraceEvent(TraceEventType.Error, 0, "CreateMessageFromCircularBuffer: Message failed CRC (calculated {0:x2}, got {1:x2}). Message type {2:x2} length {3:x2}", calculatedCRC, receivedCRC, rxMessage.Code, rxMessage.PayloadLength);
                }
                SyncCardRxMessage.Return(rxMessage);
                rxMessage = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called by the RxThread when we discover that a new message has arrived
        /// </summary>
        private void HandleReceivedMessage(SyncCardRxMessage rxMessage)
        {
            try
            {
                // This serialises delivery with SendMessageWaitReply. While a caller is setting up
                // its wait, incoming messages are held here.
                waitUntilNotWaitingForMessage.WaitOne();

                // The nullable comparison is true only when a code is set and equals the message
                // code.
                if (waitForMessageCode != null && rxMessage.Code == waitForMessageCode)
                {
                    // someone is waiting for this message,
                    // clear the wait code to prevent other messages that have the 
                    // wait code byte from being delivered
                    waitForMessageCode = null;

                    // Note we assume that the our creator will return the message after they receive it!
                    waitForMessage = rxMessage;
                    // This wakes SendMessageWaitReply, which now owns the message. The message is
                    // not returned to the pool here.
                    waitForMessageResetEvent.Set();
                }
                else
                {
                    // During a firmware update, unsolicited messages are dropped rather than given
                    // to handlers. Replies are still delivered by the branch above.
                    if (!firmwareUpdateMode)
                    {
                        if (rxMessage.Code != heartBeatMessageCode)
                            traceSrc.TraceEvent(TraceEventType.Verbose, 0, "HandleRxMessage: Handle message {0}", rxMessage);

                        RxMessageHandler handler;

                        // A registered handler takes ownership of the message. No return happens
                        // on this path, so each handler must return it to the pool or pass it on.
                        if (rxMessageCodeMap.TryGetValue(rxMessage.Code, out handler))
                        {
                            //handle, run some other thread, or just release - depending on handler
                          
                            if (handler != null)
                            {
                                try
                                {
                                    // The handler runs on the receive thread while
                                    // waitUntilNotWaitingForMessage is held. A slow handler delays
                                    // replies, and a handler that calls SendMessageWaitReply would
                                    // deadlock.
                                    handler(rxMessage);     //synch
                                }
                                catch (Exception ex)
                                {
                                    traceSrc.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Handler failed with {0}", ex);
                                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                                    {
                                        throw;
                                    }
                                }
                            }
                        }
                        else
                        {
                            //return to pool for next time
                            if (WarnOnUnhandledMessage)
                            {
                                traceSrc.TraceEvent(TraceEventType.Warning, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2}", rxMessage.Code);
                            }

                            SyncCardRxMessage.Return(rxMessage);
                        }
                    }
                    else
                    {
                        traceSrc.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update", rxMessage.Code);
                        SyncCardRxMessage.Return(rxMessage);
                    }
                }
            }
            finally
            {
                // Note we do not return to the pool here, because the creator (SendMessageWaitReply) returns it to the pool.
                waitUntilNotWaitingForMessage.Set();
            }
        }
        
        /// <summary>
        /// The thread function to perform the receiving
        /// HandleReceivedMessage handles non-reply messages 
        /// while SendMessageWaitReply works with reply messages.
        /// </summary>
        private void RxThread()
        {
            ThreadManager.Add();
            
            try
            {
                // Runs the receive and parse loop until shutdown begins or a read fails.
                SimulateBadRead();

                Show("RxThreadFinished ");
            }
            catch (Exception ex)
            {
                traceSrc.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Failed because: {0}", ex);

                try
                {
                    if (ConnectionOpen)
                    {
                        Show("RxThreadException ");
                        // Close is called only when the connection is still open, so a read
                        // failure that already closed it is not closed twice.
                        Close();
                    }
                }
                catch (Exception ex2)
                {
                    traceSrc.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Trying to close after error failed because: {0}", ex2);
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


#region SimulateBadRead helpers

        private void SimulateBadRead()
        {
            // This is a 256-byte ring. indexOfArrayDestinationStart is the write position,
            // indexOfMultiChannelSourceBeginning is the start of the unparsed frame, and
            // numberOfParsedBytes is the number of bytes held between the two.
            byte[] bytesRead = new byte[256];
            uint indexOfArrayDestinationStart = 0;          // reads from driver go here
            uint indexOfMultiChannelSourceBeginning = 0;    // data sources from channel
            uint numberOfParsedBytes = 0;                   // but parsed bytes are kept local at the moment

            while (!(LifetimeManagement.ApplicationHasBegunShuttingDown))
            {
                // do this for any action that needs at least 3 bytes (begin, type, length)
                if (numberOfParsedBytes < 3)
                {
                    // Tops up the buffer to the three header bytes. After a resync by one byte,
                    // only one new byte is read.
                    uint numberOfBytesToRead = 3 - numberOfParsedBytes;

                    if (!ReadBytesAndWriteToCircularBuffer(bytesRead, ref indexOfArrayDestinationStart, numberOfBytesToRead))
                    {
                        break; // from while
                    }

                    numberOfParsedBytes += numberOfBytesToRead;
                }
                
                // could be fixed length or variable length
                // variable length is found out after we look in the bytes we just put in the buffer at byte 3
                uint lengthOfBytesToRead;
                SyncCardRxMessage  potentialMessage;

                if (!ValidHeaderInCircularBuffer(bytesRead, indexOfMultiChannelSourceBeginning, out lengthOfBytesToRead, true))
                {
                    validHeaderFirstChanceErrors++;
                    // Recovery may read more bytes and insert a missing STX or length byte. It
                    // updates the write index and the byte count through ref.
                    if (! TryErrorRecovery(bytesRead, indexOfMultiChannelSourceBeginning, out lengthOfBytesToRead,
                        ref indexOfArrayDestinationStart, ref numberOfParsedBytes))
                    {
                        // oh well, had no luck there, get the next byte off of the wire for next cycle
                        AddAndMod(ref indexOfMultiChannelSourceBeginning, 256);
                        --numberOfParsedBytes;      // subtract 1 bytes from the number parsed
                        continue;
                    }
                        
                    // see if the recovery fixed the header
                    if (!ValidHeaderInCircularBuffer(bytesRead, indexOfMultiChannelSourceBeginning, out lengthOfBytesToRead, false))
                    {
                        validHeaderSecondChanceErrors++;                        
                        AddAndMod(ref indexOfMultiChannelSourceBeginning, 256);
                        --numberOfParsedBytes;      // subtract 1 bytes from the number parsed 
                        continue;
                    }
                }

                // read this many bytes from the stream, CRC is attached
                uint totalNumberOfBytesToRead = lengthOfBytesToRead + 1;

                // After a recovery, part of this frame may already be in the buffer. Only the rest
                // is read.
                totalNumberOfBytesToRead = numberOfParsedBytes < totalNumberOfBytesToRead + 3 ? totalNumberOfBytesToRead + 3 - numberOfParsedBytes : 0;
                if (totalNumberOfBytesToRead > 0 && !ReadBytesAndWriteToCircularBuffer(bytesRead, ref indexOfArrayDestinationStart, totalNumberOfBytesToRead))
                {
                    break; // from while
                }

                numberOfParsedBytes += totalNumberOfBytesToRead;

                if (!CreateMessageFromCircularBuffer(bytesRead, indexOfMultiChannelSourceBeginning, out potentialMessage, true))
                {
                    twmFirstChanceErrors++;
                    if (! TryErrorRecovery(bytesRead, indexOfMultiChannelSourceBeginning, out lengthOfBytesToRead,
                                                           ref indexOfArrayDestinationStart, ref numberOfParsedBytes))
                    {
                        AddAndMod(ref indexOfMultiChannelSourceBeginning, 256);
                        numberOfParsedBytes--;      // subtract 1 bytes from the number parsed
                        continue;
                    }
                        
                    if (!CreateMessageFromCircularBuffer(bytesRead, indexOfMultiChannelSourceBeginning, out potentialMessage, false))
                    {
                        twmSecondChanceErrors++;                     
                        AddAndMod(ref indexOfMultiChannelSourceBeginning, 256);
                        numberOfParsedBytes--;      // subtract 1 bytes from the number parsed   
                        continue;
                    }
                }

                // This is called before the frame is cleared. The message was copied out of the
                // ring, so ownership passing to a handler or a waiter does not depend on the
                // buffer.
                HandleReceivedMessage(potentialMessage);

                // clear the message out of the circular buffer: header (3) + payload + CRC
                uint totalNumberOfCleanedOutBytes = lengthOfBytesToRead + 3 + 1;

                TruncateAddAndMod(ref indexOfMultiChannelSourceBeginning, 256, totalNumberOfCleanedOutBytes);
                numberOfParsedBytes -= totalNumberOfCleanedOutBytes;
            }
        }

        // Attempt to repair a damaged message header
        private bool TryErrorRecovery(byte[] bytesRead, uint indexOfMultiChannelSourceBeginning, out uint length,
                                      ref uint indexOfArrayDestinationStart, ref uint numberOfParsedBytes)
        {
            traceSrc.TraceEvent(TraceEventType.Information, 0, "TryErrorRecovery called...");

            length = 0;
            
            try
            {
                byte[] header = new byte[3];          
                  
                CopyMessageBytesToBuffer(bytesRead, indexOfMultiChannelSourceBeginning, header, 3);
                
                // STX and type are intact, so the length field is the damaged part
                if (header[0] == startOfMessageCode && SyncCardMessageCodes.ValidRxMessageType(header[1]))
                {
                    if (SyncCardMessageCodes.FixedLengthMessage(header[1]))
                    {
                        return TryRecoverFromMissingFixedLength(header[1], bytesRead, indexOfMultiChannelSourceBeginning, out length, ref indexOfArrayDestinationStart, ref numberOfParsedBytes);
                    }
                    return TryRecoverFromMissingVariableLength(header[1], bytesRead, indexOfMultiChannelSourceBeginning, out length, ref indexOfArrayDestinationStart, ref numberOfParsedBytes);
                }

                // the first byte is a message type, so the STX may be missing
                if (SyncCardMessageCodes.ValidRxMessageType(header[0]))
                {
                    return TryRecoverFromMissingStx(bytesRead, indexOfMultiChannelSourceBeginning, out length,
                                                    ref indexOfArrayDestinationStart, ref numberOfParsedBytes);
                }
            }
            catch (Exception ex)
            {
                traceSrc.TraceEvent(TraceEventType.Error, 0, "TryErrorRecovery: Encountered exception: {0}", ex);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            
            return false;
        }

        // Attempt to put the STX byte back in place
        // We assume the message's type, length, data and CRC are intact
        private bool TryRecoverFromMissingStx(byte[] bufferToHoldBytes, uint srcOfCopy, out uint recoveredLength,
                                              ref uint indexOfArrayDestinationStart, ref uint numberOfParsedBytes)
        {
            ++missingStxRecoveryAttempts;

            traceSrc.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingStx called....");

            recoveredLength = 0;
            
            if (traceSrc.Switch.ShouldTrace(TraceEventType.Information))        
            {
                PrintCircularBuffer("    Before: ", bufferToHoldBytes, srcOfCopy, indexOfArrayDestinationStart);
            }

            byte[] messageBuffer = new byte[2];

            CopyMessageBytesToBuffer(bufferToHoldBytes, srcOfCopy, messageBuffer, 2);

            // messageBuffer[0] is the message type, messageBuffer[1] the length.

            // If the length is out of range, the message is not salvageable.
            if (messageBuffer[1] > 252)
            {
                traceSrc.TraceEvent(TraceEventType.Information, 0,
                    string.Format("TryRecoverFromMissingStx: Invalid length {0:x2}", (uint)messageBuffer[1]));
                ++missingStxRecoveryFailures;
                return false;
            }
            
            // number of total bytes to be read is length + 2 starting bytes + crc
            uint numberOfBytesToRead = 2u + messageBuffer[1] + 1u;

            // read the rest of future the message, but if we already have bytes there is no need 
            // to read them back in: we can work with what we have.
            if (numberOfParsedBytes < numberOfBytesToRead)
            {
                uint moreBytesToRead = numberOfBytesToRead - numberOfParsedBytes;

                if (!ReadBytesAndWriteToCircularBuffer(bufferToHoldBytes, ref indexOfArrayDestinationStart, moreBytesToRead))
                {
                    ++missingStxRecoveryFailures;
                    return false;
                }

                numberOfParsedBytes += moreBytesToRead;
            }

            if (traceSrc.Switch.ShouldTrace(TraceEventType.Information))
            {
                PrintCircularBuffer("    Message loaded: ", bufferToHoldBytes, srcOfCopy, indexOfArrayDestinationStart);
            }

            // the sum of the bytes plus the missing STX must match the CRC

            uint indexOfMultichannelVariableLength = srcOfCopy;
            byte calculatedCRC = 0;

            // The checksum is the 8-bit sum of STX, type, length and payload, and it wraps.
            // Example: bytes summing to 0x1F3 give a checksum of 0xF3. The STX is not in the
            // buffer, so it is added separately after the loop.
            for (int i = 0; i < numberOfBytesToRead - 1; ++i)
            {
                calculatedCRC += bufferToHoldBytes[indexOfMultichannelVariableLength];
                AddAndMod(ref indexOfMultichannelVariableLength, 256);
            }

            calculatedCRC += startOfMessageCode; // add the start code for the missing part

            if (calculatedCRC == bufferToHoldBytes[indexOfMultichannelVariableLength])
            {
                traceSrc.TraceEvent(TraceEventType.Information, 0, 
                    string.Format("TryRecoverFromMissingStx: Checksum matches with added STX ({0:x2})", calculatedCRC));

                // insert the STX, moving the rest of the stream one byte to the right
                QuotePackage(bufferToHoldBytes, srcOfCopy, startOfMessageCode, indexOfArrayDestinationStart);

                AddAndMod(ref indexOfArrayDestinationStart, 256);
                ++ numberOfParsedBytes;

                recoveredLength = messageBuffer[1];

                if (traceSrc.Switch.ShouldTrace(TraceEventType.Information))
                {
                    PrintCircularBuffer("    After: ", bufferToHoldBytes, srcOfCopy, indexOfArrayDestinationStart);
                }

                return true;
            }
            else
            {
                traceSrc.TraceEvent(TraceEventType.Error, 0,
                    "TryRecoverFromMissingStx: Checksum mismatch: " + string.Format("calculated {0:x2} got {1:x2}", calculatedCRC, bufferToHoldBytes[(int)indexOfMultichannelVariableLength]));
            }
            

            ++missingStxRecoveryFailures;
            return false;
        }

        private bool TryRecoverFromMissingFixedLength(byte rxMessageType, byte[] bufferToHoldBytes, uint indexOfMultiChannelSourceBeginning, out uint indexOfMultiChannelDestinationStart, ref uint indexOfArrayDestinationStart, ref uint numberOfParsedBytes)
        {
            ++missingFixedLengthRecoveryAttempts;
            
            traceSrc.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingFixedLength called...");
            
            indexOfMultiChannelDestinationStart = 0;

            if (traceSrc.Switch.ShouldTrace(TraceEventType.Information))
            {
                PrintCircularBuffer("    Before: ", bufferToHoldBytes, indexOfMultiChannelSourceBeginning, indexOfArrayDestinationStart);
            }

            // how many bytes can we be short by
            uint numberOfBytesToRead = 2u + SyncCardMessageCodes.MaxBytesInMessage(rxMessageType) + 1u;

            // read the rest of future the message, but if we already have bytes there is no need 
            // to read them back in: we can work with what we have.
            if (numberOfParsedBytes < numberOfBytesToRead)
            {
                uint moreBytesToRead = numberOfBytesToRead - numberOfParsedBytes;

                if (!ReadBytesAndWriteToCircularBuffer(bufferToHoldBytes, ref indexOfArrayDestinationStart, moreBytesToRead))
                {
                    ++missingFixedLengthRecoveryFailures;
                    return false;
                }

                numberOfParsedBytes += moreBytesToRead;
            }

            if (traceSrc.Switch.ShouldTrace(TraceEventType.Information))
            {
                PrintCircularBuffer("    Message loaded: ", bufferToHoldBytes, indexOfMultiChannelSourceBeginning, indexOfArrayDestinationStart);
            }

            uint indexOfMultichannelVariableLength = indexOfMultiChannelSourceBeginning;

            byte calculatedCRC = 0;

            // Sums STX, type and the payload without a length byte. The frame's real checksum
            // includes the length, so the expected length is added to the sum.
            for (int i = 0; i < numberOfBytesToRead-1; ++i)
            {
                calculatedCRC += bufferToHoldBytes[indexOfMultichannelVariableLength];

                AddAndMod(ref indexOfMultichannelVariableLength, 256);

            }
            calculatedCRC += SyncCardMessageCodes.MaxBytesInMessage(rxMessageType);

            if (calculatedCRC == bufferToHoldBytes[indexOfMultichannelVariableLength])
            {
                if (traceSrc.Switch.ShouldTrace(TraceEventType.Information))
                {
                    PrintCircularBuffer(string.Format("    Checksum matches({0:x2}): ", calculatedCRC), bufferToHoldBytes, indexOfMultiChannelSourceBeginning, indexOfArrayDestinationStart);
                }

                uint indexOfMultichannelSourceStart = indexOfMultiChannelSourceBeginning;

                // advance to the length spot
                TruncateAddAndMod(ref indexOfMultichannelSourceStart, 256, 2);

                // Move everything to the right and insert SyncCardMessageCodes.MaxBytesInMessage(rxMessageType) as the length
                QuotePackage(bufferToHoldBytes, indexOfMultichannelSourceStart, SyncCardMessageCodes.MaxBytesInMessage(rxMessageType), indexOfArrayDestinationStart);

                // The checksum has moved one slot right because of the insert
                AddAndMod(ref indexOfMultichannelVariableLength, 256);

                // leave where the byte with the start code is
                AddAndMod(ref indexOfArrayDestinationStart, 256);

                // there's an extra byte, so tell the caller to add 1 to their count
                ++numberOfParsedBytes;

                // the recovered length of the message
                indexOfMultiChannelDestinationStart = SyncCardMessageCodes.MaxBytesInMessage(rxMessageType);

                if (traceSrc.Switch.ShouldTrace(TraceEventType.Information))
                {
                    PrintCircularBuffer("    After: ", bufferToHoldBytes, indexOfMultiChannelSourceBeginning, indexOfArrayDestinationStart);
                }

                return true;
            }
            else
            {
                traceSrc.TraceEvent(TraceEventType.Error, 0,
                    "TryRecoverFromMissingFixedLength: Checksum mismatch: " + string.Format("calculated {0:x2} got {1:x2}", calculatedCRC, bufferToHoldBytes[(int)indexOfMultichannelVariableLength]));
            }

            ++missingFixedLengthRecoveryFailures;
            return false;
        }

        // Recover a variable length message whose length field is missing, by searching for the
        // position where the running checksum matches and the following byte starts a new message.
        private bool TryRecoverFromMissingVariableLength(byte rxMessageType, byte[] bufferToHoldBytes, uint indexOfMultiChannelSourceBeginning, out uint indexOfMultiChannelDestinationStart, ref uint indexOfArrayDestinationStart, ref uint numberOfParsedBytes)
        {
            ++missingVariableLengthRecoveryAttempts;

            traceSrc.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingVariableLength called.");
            
            indexOfMultiChannelDestinationStart = 0;

            if (traceSrc.Switch.ShouldTrace(TraceEventType.Information))
            {
                PrintCircularBuffer("    Before: ", bufferToHoldBytes, indexOfMultiChannelSourceBeginning, indexOfArrayDestinationStart);
            }

            // 1st byte to look at (bufferToHoldBytes[indexOfMultiChannelSourceBeginning])is the STX
            // we need enough bytes so we have a valid message with the length +1 byte for checksum
            // +1 byte for nonesense snoop

            uint numberOfBytesToRead = 2u + SyncCardMessageCodes.MinBytesInMessage(rxMessageType) + 1u + 1u;

            // read the rest of future the message, but if we already have bytes there is no need 
            // to read them back in: we can work with what we have.
            if (numberOfParsedBytes < numberOfBytesToRead)
            {
                uint moreBytesToRead = numberOfBytesToRead - numberOfParsedBytes;

                if (!ReadBytesAndWriteToCircularBuffer(bufferToHoldBytes, ref indexOfArrayDestinationStart, moreBytesToRead))
                {
                   ++missingVariableLengthRecoveryFailures;
                   return false;
                }

                numberOfParsedBytes += moreBytesToRead;
            }

            if (traceSrc.Switch.ShouldTrace(TraceEventType.Information))
            {
                PrintCircularBuffer("    Min. message in buffer.", bufferToHoldBytes, indexOfMultiChannelSourceBeginning, indexOfArrayDestinationStart);
            }

            int numberOfMoves = 0;
            uint indexOfMultichannelVariableLength = indexOfMultiChannelSourceBeginning;

            byte calculatedCRC = 0;

            // sum the minimum message length plus the STX and type bytes
            for (int i = 0; i < SyncCardMessageCodes.MinBytesInMessage(rxMessageType)+2; ++i)
            {
                calculatedCRC += bufferToHoldBytes[indexOfMultichannelVariableLength];

                AddAndMod(ref indexOfMultichannelVariableLength, 256);
                ++numberOfMoves;
            }

            uint indexOfMultichannelSnoopNonesenseBytes = indexOfMultichannelVariableLength;
            AddAndMod(ref indexOfMultichannelSnoopNonesenseBytes, 256);       // move to look at the next or extraneous byte

            // while we haven't found the CRC (the sum plus the payload count so far, for the lost length byte) followed by the start of another message... and we haven't gone past the maximum message length
            while (((byte)(calculatedCRC + numberOfMoves - 2) != bufferToHoldBytes[indexOfMultichannelVariableLength] || 
                    (bufferToHoldBytes[indexOfMultichannelSnoopNonesenseBytes] != startOfMessageCode &&
                     !SyncCardMessageCodes.ValidRxMessageType(bufferToHoldBytes[indexOfMultichannelSnoopNonesenseBytes])))
                   && numberOfBytesToRead < (SyncCardMessageCodes.MaxBytesInMessage(rxMessageType) + 4))
            {
                ++numberOfBytesToRead;

                // read in more bytes until we reach the CRC
                // read the rest of future the message, but if we already have bytes there is no need 
                // to read them back in: we can work with what we have.
                if (numberOfParsedBytes < numberOfBytesToRead)
                {
                    uint moreBytesToRead = numberOfBytesToRead - numberOfParsedBytes;

                    if (!ReadBytesAndWriteToCircularBuffer(bufferToHoldBytes, ref indexOfArrayDestinationStart, moreBytesToRead))
                    {
                        ++missingVariableLengthRecoveryFailures;
                        return false;
                    }

                    numberOfParsedBytes += moreBytesToRead;
                }
                
                calculatedCRC += bufferToHoldBytes[indexOfMultichannelVariableLength];

                AddAndMod(ref indexOfMultichannelVariableLength, 256);
                AddAndMod(ref indexOfMultichannelSnoopNonesenseBytes, 256);       // move to look at the next or 2nd known byte

                ++numberOfMoves;
            }
            
            traceSrc.TraceEvent(TraceEventType.Information, 0,
                string.Format("TryRecoverFromMissingLength: Completed {0} moves...", numberOfMoves));

            if (traceSrc.Switch.ShouldTrace(TraceEventType.Information))
            {
                PrintCircularBuffer("    After looking for CRC: ", bufferToHoldBytes, indexOfMultiChannelSourceBeginning, indexOfArrayDestinationStart);
            }

            if ((byte)(calculatedCRC + numberOfMoves - 2) == bufferToHoldBytes[indexOfMultichannelVariableLength])
            {
                // numberOfMoves counts STX, type and every payload byte summed, so subtracting 2
                // gives the payload length. Example: 7 moves means a length of 5.
                int recoveredLength = numberOfMoves-2;

                traceSrc.TraceEvent(TraceEventType.Information, 0, 
                    string.Format("TryRecoverFromMissingLength: Checksum matches! ({0:x2}) New length is {1:x2}", calculatedCRC, recoveredLength));

                // the search above has already read the char after the CRC

                // read the rest of future the message, but if we already have bytes there is no need 
                // to read them back in: we can work with what we have.
                if (numberOfParsedBytes < numberOfBytesToRead)
                {
                    uint moreBytesToRead = numberOfBytesToRead - numberOfParsedBytes;

                    if (!ReadBytesAndWriteToCircularBuffer(bufferToHoldBytes, ref indexOfArrayDestinationStart, moreBytesToRead))
                    {
                        traceSrc.TraceEvent(TraceEventType.Error, 0,
                            "TryRecoverFromMissingVariableLength: Failed to read in bytes.");
                        ++missingVariableLengthRecoveryFailures;

                        return false;
                    }

                    numberOfParsedBytes += moreBytesToRead;
                }

                if (traceSrc.Switch.ShouldTrace(TraceEventType.Information))
                {
                    PrintCircularBuffer("    Checksum matches: ", bufferToHoldBytes, indexOfMultiChannelSourceBeginning, indexOfArrayDestinationStart);
                }

                if (bufferToHoldBytes[indexOfMultichannelSnoopNonesenseBytes] == startOfMessageCode ||
                    SyncCardMessageCodes.ValidRxMessageType(bufferToHoldBytes[indexOfMultichannelSnoopNonesenseBytes]))
                {
                    uint indexOfMultichannelSourceStart = indexOfMultiChannelSourceBeginning;

                    // advance to the length spot
                    TruncateAddAndMod(ref indexOfMultichannelSourceStart, 256, 2);

                    // Move everything to the right and insert the recovered length (numberOfMoves-2)
                    QuotePackage(bufferToHoldBytes, indexOfMultichannelSourceStart, (byte)recoveredLength, indexOfArrayDestinationStart);

                    // The checksum has moved one slot, as in the fixed-length case
                    AddAndMod(ref indexOfMultichannelVariableLength, 256);

                    // leave where the byte with the start code is
                    AddAndMod(ref indexOfArrayDestinationStart, 256);

                    // there's an extra byte, so tell the caller to add 1 to their count
                    ++numberOfParsedBytes;

                    // the actual length of the message we have recovered
                    indexOfMultiChannelDestinationStart = (byte)recoveredLength;
               
                    if (traceSrc.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        PrintCircularBuffer("    After: ", bufferToHoldBytes, indexOfMultiChannelSourceBeginning, indexOfArrayDestinationStart);
                    }

                    return true;
                }
                else
                {
                    traceSrc.TraceEvent(TraceEventType.Error, 0,
                        "TryRecoverFromMissingLength: Variable length: Snoop failed for " + string.Format("Message type {0:x2}. Byte after CRC was {1:x2}", rxMessageType, bufferToHoldBytes[(int)indexOfMultichannelSnoopNonesenseBytes]));                   
                }
            }
            else
            {
                traceSrc.TraceEvent(TraceEventType.Error, 0,
                    "TryRecoverFromMissingLength: Variable length: Failed to find valid CRC. " + string.Format("Message type {0:x2}.", rxMessageType));
            }

            ++missingVariableLengthRecoveryFailures;
            return false;           
        }

        /// <summary>
        /// Shift the bytes from srcOfCopy up to dstOfCopy one position to the right in the circular buffer
        /// and write numberOfBytesToCopy into the freed position at srcOfCopy
        /// </summary>
        private void QuotePackage(byte[] bufferToHoldBytes, uint srcOfCopy, byte numberOfBytesToCopy, uint dstOfCopy)
        {
            // Walks backwards from the write index, copying each byte one slot right, until it
            // reaches srcOfCopy. That slot is then overwritten with the inserted byte. The stream
            // grows by one byte, so callers must advance their write index and parsed count by one
            // afterwards.
            uint dstStop = dstOfCopy;
            // SyncDelta wraps through uint underflow: 0 - 1 gives 4294967295, and 4294967295 % 256
            // is 255. This is correct only because 256 divides 2^32.
            SyncDelta(ref dstStop, 256);

            while (dstStop != srcOfCopy)
            {
                bufferToHoldBytes[(int)dstOfCopy] = bufferToHoldBytes[(int)dstStop];
                SyncDelta(ref dstOfCopy, 256);
                SyncDelta(ref dstStop, 256);
            }

            // do the last byte
            bufferToHoldBytes[(int)dstOfCopy] = bufferToHoldBytes[(int)dstStop];

            // write the inserted byte
            bufferToHoldBytes[(int)srcOfCopy] = numberOfBytesToCopy;
        }

        private void PrintCircularBuffer(string preamble, byte[] bufferToHoldBytes, uint startIndex, uint streamLength)
        {
            // An empty range prints "<Empty>" and then the preamble with no bytes. The range runs
            // from startIndex up to, but not including, streamLength.
            if (startIndex == streamLength)
            {
                Console.WriteLine("<Empty>");
            }

            Console.Write("{0} |", preamble);

            while (startIndex != streamLength)
            {
                Console.Write("{0:x2}|", bufferToHoldBytes[(int) startIndex]);
                AddAndMod(ref startIndex, 256);
            }

            Console.WriteLine();
        }

#endregion

        /// <summary>
        /// Adds ints, and conveniently loops them back to the start if they increment over a given limit
        /// </summary>
        /// <param name="lhs">what to increment</param>
        /// <param name="rhs">what to divide by</param>
        private static void AddAndMod(ref uint lhs, uint rhs)
        {
            // Moves a circular index forward by one. With rhs 256, 255 becomes 0.
            ++lhs;
            lhs = lhs % rhs;
        }

        /// <summary>
        /// Subtracts ints, and conveniently loops them back around to stay between 0 and modulus
        /// </summary>
        /// <param name="lhs">what to decrement</param>
        /// <param name="rhs">what to wrap around at</param>
        private static void SyncDelta(ref uint lhs, uint rhs)
        {
            // Relies on unsigned wraparound. For a modulus of 256, 0 goes to 255 and 5 goes to 4.
            // A modulus that does not divide 2^32 would give a wrong index when decrementing from
            // 0.
            --lhs;
            lhs = lhs % rhs;
        }

        /// <summary>
        /// Special modulus function for when the number is allowed to overflow the limit or underflow it
        /// </summary>
        /// <param name="lhs">whatever needs to change</param>
        /// <param name="rhs">number to wrap around</param>
        /// <param name="addend">can be added or subtracted for corrections</param>
        private static void TruncateAddAndMod(ref uint lhs, uint rhs, uint addend)
        {
            // The addend is unsigned, so the result can only move forward. With a modulus of 256,
            // 254 + 3 gives 1.
            lhs = lhs + addend;
            lhs = lhs % rhs;
        }
    }
#endregion
}
