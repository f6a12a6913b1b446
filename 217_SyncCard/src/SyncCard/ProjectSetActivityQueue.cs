using PRIRORA.Severity;
using PRIRORA.SerialFramework;
using PRIRORA.ValdaRio;
using PRIRORA.SyncCard;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    /// <summary>
    /// Communication protocol for connecting to the Sync Card product
    /// </summary>
    internal sealed class ProjectSetActivityQueue : PriroraConnection {

        SyncCardRxMessage replyMessage;
        readonly EventWaitHandle replyReceived = new AutoResetEvent(false);
        readonly EventWaitHandle waitObject = new AutoResetEvent(true);
        int missingStxAttempts;
        int missingStxFailures;
        int missingFixedLengthAttempts;
        int missingFixedLengthFailures;
        int missingVariableLengthAttempts;
        int missingVariableLengthFailures;
        int validHeaderFirstChanceErrors;
        int validHeaderSecondChanceErrors;
        int createMessageFirstChanceErrors;
        int createMessageSecondChanceErrors;
        int bytesSentInWindow;
        const int replyTimeout = 1000;
        bool firmwareUpdateMode;
        uint? waitReplyCode;
        long sendWindowStart;
        bool simulateTestClose;
        const int sendWindowMilliseconds = 10;
        const int maxSendBytes = 64;
        static readonly long sendWindowTicks = StopwatchHelperFunctions.MillisecondsToTimestampTicks(sendWindowMilliseconds);
        readonly object sendLock = new object();
        static readonly SeverityTraceSource trace = new SeverityTraceSource("SyncCardConnection", SourceLevels.Warning);

        readonly Dictionary<byte, AssemblyEditorActivityQueue> rxMessageHandlers = new Dictionary<byte, AssemblyEditorActivityQueue>();

        readonly PriroraDeviceCommunication.FlowControl flowControl = new PriroraDeviceCommunication.FlowControl(PriroraDeviceCommunication.FlowControlType.Hardware, (byte)ControlCharacters.XonCharacter, (byte)ControlCharacters.XoffCharacter);

        bool warnOnUnhandledMessage;

        /// <summary>
        /// This is a delegate for receiver message handlers
        /// </summary>
        /// <param name="rxMessage"></param>
        public delegate void AssemblyEditorActivityQueue(SyncCardRxMessage rxMessage);
        readonly Thread receiverThread;
        /// <summary>
        /// Flag to set to warn when messages are discarded
        /// </summary>
        public bool WarnOnUnhandledMessage
        {
            get { return warnOnUnhandledMessage; }
            set { warnOnUnhandledMessage = value; }
        }
        /// <summary>
        /// Show statistics about the link
        /// </summary>
        /// <param name="preamble"></param>
        public override void Show(string preamble) {
            base.Show(preamble);
            System.Console.WriteLine($"{preamble}Firmware update mode: {firmwareUpdateMode}");
            System.Console.WriteLine(preamble + "Wait reply message code: " + (waitReplyCode.HasValue ? $"{waitReplyCode:X2}" : "No reply is being waited for"));
            System.Console.WriteLine($"{preamble}Missing STX recovery attempts: {missingStxAttempts}");
            System.Console.WriteLine($"{preamble}Missing STX recovery failures: {missingStxFailures}");
            System.Console.WriteLine($"{preamble}Missing fixed length recovery attempts: {missingFixedLengthAttempts}");
            System.Console.WriteLine($"{preamble}Missing fixed length recovery failures: {missingFixedLengthFailures}");
            System.Console.WriteLine($"{preamble}Missing variable length recovery attempts: {missingVariableLengthAttempts}");
            System.Console.WriteLine($"{preamble}Missing variable length recovery failures: {missingVariableLengthFailures}");
            System.Console.WriteLine($"{preamble}Valid header first chance errors: {validHeaderFirstChanceErrors}");
            System.Console.WriteLine($"{preamble}Valid header second chance errors: {validHeaderSecondChanceErrors}");
            System.Console.WriteLine($"{preamble}Create message first chance errors: {createMessageFirstChanceErrors}");
            System.Console.WriteLine($"{preamble}create message second chance errors: {createMessageSecondChanceErrors}");
            System.Console.WriteLine($"{preamble}Message handlers:");
            foreach (var pair in rxMessageHandlers) {
                System.Console.WriteLine($"{preamble}  Message Code: {pair.Key:X} Handler: {pair.Value.Method}");
            }
        }

        /// <summary>
        /// Create a new SyncCardConnection
        /// </summary>
        /// <param name="device">An unopened device</param>
        public ProjectSetActivityQueue(PriroraDeviceCommunication device) : base(device) {
            // The reader runs as a background thread so that it never keeps the process alive.
            receiverThread = new Thread(ReceiverThread) { IsBackground = true, Name = "Sync Card Rx Thread" };
            ThreadManager.Add(receiverThread);
        }
        /// <summary>
        /// Associate a message handler for a given message type
        /// </summary>
        /// <param name="code"></param>
        /// <param name="handler"></param>
        public void ViewActivity(byte code, AssemblyEditorActivityQueue handler) {
            trace.TraceEvent(TraceEventType.Verbose, 0, "AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}", handler.Method, code);
            // Dictionary.Add throws if a handler for this code is already registered. Handlers are
            // called on the receiver thread.
            rxMessageHandlers.Add(code, handler);
        }
        /// <summary>
        /// Simulate a TestClose failure during the next read from the Sync Card
        /// </summary>
        public void AllocateComponent() {
            simulateTestClose = true;
        }

        public void ListCommand() {
            firmwareUpdateMode = true;
        }
        public void ResolveBookmark() {
            firmwareUpdateMode = false;
        }
        public bool FindBookmark {
            get { return firmwareUpdateMode; }
        }

        #region Network Operations
        /// <summary>
        /// Configure the connection
        /// </summary>
        /// <param name="device">Uninitialized device</param>
        public void DisposeVector(PriroraDeviceCommunication device) {
            //Set hardware flow control
            if (!device.SetFlowControl(flowControl)) {
                trace.TraceEvent(TraceEventType.Warning, 0, "Sync Card unable to set flow control settings.");
            }
            
            if (!device.SetBaudRate(115200)) {
                trace.TraceEvent(TraceEventType.Warning, 0, "Sync Card unable to set baud rate.");
            }
        }
        /// <summary>
        /// Open the connection
        /// </summary>
        /// <returns>true on success</returns>
        public override bool Open() {
            if (!base.Open()) {
                trace.TraceEvent(TraceEventType.Error, 0, "Open: Open failed.");
                return false;
            }


            try {
                // A Thread can only be started once. If it has finished, Start throws, and the
                // catch block closes the link again.
                if (receiverThread.IsAlive) {
                    trace.TraceEvent(TraceEventType.Warning, 0, "Open: Receiver thread is already alive.");
                } else {
                    trace.TraceEvent(TraceEventType.Information, 0, "Open: Starting receiver thread.");
                    receiverThread.Start();
                }
            } catch (Exception e) {
                trace.TraceEvent(TraceEventType.Error, 0, "Open: Exception: " + e.Message);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) { 
                    throw;
                }
                base.Close();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Send a message to the Sync Card. Note that this is generally used by internal mechanisms
        /// and not external users
        /// </summary>
        /// <param name="txMessage">Message to send</param>
        /// <returns></returns>
        public override bool Send(TxMessage txMessage) {
            bool ret;

            // A message larger than the window could never fit, so it is rejected instead of
            // sleeping.
            if (txMessage.Length > maxSendBytes) {
                trace.TraceEvent(TraceEventType.Error, 0, $"Send: Message too large for buffer: {txMessage}");
                return false;
            }
            // Sends are limited to 64 bytes per 10 ms window. For example, after 40 bytes have
            // been sent in a window, another 40-byte message waits 10 ms and then opens a new
            // window that counts 40.
            long now = System.Diagnostics.Stopwatch.GetTimestamp();
            if (now >= sendWindowStart + sendWindowTicks) {
                sendWindowStart = now;
                bytesSentInWindow = 0;
            }

            if (bytesSentInWindow + txMessage.Length > maxSendBytes) {
                //Data rate is too high. Sleep then continue
                Thread.Sleep(sendWindowMilliseconds);
                sendWindowStart = System.Diagnostics.Stopwatch.GetTimestamp();
                bytesSentInWindow = txMessage.Length;
            } else {
                bytesSentInWindow += txMessage.Length;
            }

            ret = base.Send(txMessage);
            if (!ret) {
                trace.TraceEvent(TraceEventType.Error, 0, "Send: Send failed so closing connection.");
                // A failed send closes the link, so later calls to AttachVector return null at the
                // ConnectionOpen check.
                base.Close();
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Query the firmware mode status of the card
        /// </summary>
        /// <param name="firmwareVersion"></param>
        /// <returns>true if the card reports a status of zero</returns>
        public bool CloneContext(SyncCardTxMessage firmwareVersion) {
            SyncCardRxMessage reply;
            int? raw;
            int number;
            reply = AttachVector(firmwareVersion, 0xFF);
            // A null reply from a timeout, a failed send or a closed link gives null, which is not
            // equal to zero, so the result is false.
            raw = reply?.PayloadBuffer[0];
            number = 0;
            return raw == number;
        }
        #region Threads
        /// <summary>
        /// Send a message and wait perhaps some number of milliseconds for a reply. Handle the exceptions that may arise
        /// from using wait handles that close unexpectedly.
        /// </summary>
        /// <param name="outMessage">Message to send</param>
        /// <param name="receiveCode"></param>
        /// <returns>Reply or null on failure</returns>
        public SyncCardRxMessage AttachVector(SyncCardTxMessage outMessage, byte receiveCode) {
            if (!ConnectionOpen) {
                //Nothing can be done because the connection is not open either by a simple check or because a send attempt failed
                return null;
            }
            // Any exception from the send or wait below closes the connection, but only if it is
            // still open; a failure after the link has already closed just returns null.
            try {
                // sendLock serialises callers, so only one request waits for a reply at a time.
                // waitObject is shared with HandleRxMessage on the receiver thread, so both sides
                // read and write waitReplyCode and replyMessage only while holding it.
                lock (sendLock) {
                    //Try to get ownership of the wait object
                    try {
                        // waitObject is an AutoResetEvent that starts signalled, so WaitOne acts
                        // as taking a lock, and Set in the finally block releases it.
                        waitObject.WaitOne();

                        /* Set up the wait mechanism early so if someone else
                         * really shreds the queue my poor little message won't be lost. */
                        waitReplyCode = receiveCode;
                        trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Sending message {0}", outMessage);
                        // Clearing the event drops any signal left over from an earlier reply that
                        // arrived after its caller had already timed out.
                        replyReceived.Reset();
                        if (!Send(outMessage)) {
                            trace.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Unable to send message");
                            return null;
                        }
                        trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Waiting for return message code 0x{0:x2}", receiveCode);

                        //Wait for the message rx handler to get the response and signal the wait event
                        bool replied = WaitHandle.SignalAndWait(waitObject, replyReceived, replyTimeout, false);
                        // Take the wait object back so the reply state is read and cleared under it.
                        waitObject.WaitOne();
                        if (replied || replyMessage != null) {
                            // HandleRxMessage stores a message only when its code equals
                            // waitReplyCode. This check still guards against any other message
                            // being stored in replyMessage.
                            if (replyMessage.Code != receiveCode) {
                                trace.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Got unexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}", replyMessage, receiveCode, replyMessage.Code);
                                System.Console.WriteLine(Environment.StackTrace);
                                SyncCardRxMessage.Return(replyMessage);
                                return null;
                            }
                            trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Got return message {0}", replyMessage);
                            // The caller now owns the returned message. It is not returned to the
                            // pool on this path.
                            return replyMessage;
                        }
                        trace.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}", receiveCode);
                    } finally {
                        // Clearing these in the finally block means a reply that arrives late is
                        // passed to the normal handlers instead of being stored for a caller that
                        // has already left.
                        this.replyMessage = null;
                        waitReplyCode = null;
                        waitObject.Set();
                    }
                }
                return null;
            } catch (Exception e) {
                if (ConnectionOpen) {
                    trace.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Send to Sync Card failed: " + e.Message);
                    Close();
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                        throw;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Read count bytes from the link and write them into the circular buffer
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="writeIndex"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        bool ReadBytesAndWriteToCircularBuffer(byte[] buffer, ref uint writeIndex, uint count) {
            // The local buffer holds 256 bytes, so count must not exceed 256.
            byte[] readBuffer = new byte[256];
            if (!ReadWhenReady(readBuffer, count, 0)) {
                trace.TraceEvent(TraceEventType.Error, 0, "ReadBytesAndWriteToCircularBuffer: Failed to read bytes. Closing connection.");
                Close();
                return false;
            } else if (simulateTestClose) {
                trace.TraceEvent(TraceEventType.Error, 0, "ReadBytesAndWriteToCircularBuffer: This is a simulated TestClose error.");
                simulateTestClose = false;
                Close();
                return false;
            } else {
                for (uint i = 0; i < count; i++) {
                    buffer[writeIndex] = readBuffer[i];
                    Increment(ref writeIndex, 256);
                }
                return true;
            }
        }
        /// <summary>
        /// Copy count bytes from the circular buffer starting at index start into destination
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="destination"></param>
        /// <param name="count"></param>
        static void CopyFromCircularBuffer(byte[] buffer, uint start, byte[] destination, uint count) {
            for (int i = 0; i < count; i++) {
                destination[i] = buffer[start];
                Increment(ref start, 256);
            }
        }
        /// <summary>
        /// Check that the current block in the circular buffer is valid
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <param name="quiet"></param>
        /// <returns></returns>
        bool ValidHeaderInCircularBuffer(byte[] buffer, uint start, out uint length, bool quiet = false) {
            // length is also set when only the count check fails.
            length = 0;
            //Start code
            if (buffer[start] != (byte)ControlCharacters.StartOfTextCharacter) {
                if (!quiet) {
                    trace.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid start code ({0:x2}).", buffer[start]);
                }
                return false;
            }
            Increment(ref start, 256);

            //Check message type 
            byte check = buffer[start];
            if (!SyncCardMessageCodes.ValidRxMessageType(check)) {
                if (!quiet) {
                    trace.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid data type {0:x2}", (object)check);
                }
                return false;
            }
            Increment(ref start, 256);

            //Check length
            length = buffer[start];
            if (!SyncCardMessageCodes.ValidRxMessageDataCount(check, buffer[start])) {
                if (!quiet) {
                    trace.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}", length, check);
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Create a message object for this start code type and data length.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="message"></param>
        /// <param name="quiet"></param>
        /// <returns>True if successful</returns>
        bool CreateMessageFromCircularBuffer(byte[] buffer, uint start, out SyncCardRxMessage message, bool quiet = false) {
            message = SyncCardRxMessage.Allocate();
            CopyFromCircularBuffer(buffer, start, message.HeaderBuffer, SyncCardMessageCodes.MessageHeaderLength);

            //Copy length remaining
            Advance(ref start, SyncCardMessageCodes.MessageHeaderLength, 256);

            CopyFromCircularBuffer(buffer, start, message.PayloadBuffer, message.PayloadLength + SyncCardMessageCodes.MessageCrcLength);


            //Check CRC
            if (!message.CheckCrc(out byte calculatedCrc, out byte actualCrc)) {
                if (!quiet) {
                    trace.TraceEvent(TraceEventType.Error, 0, "CreateMessageFromCircularBuffer: Message failed CRC (calculated {0:x2}, got {1:x2}). Message type {2:x2} length {3:x2}", calculatedCrc, actualCrc, message.Code, message.PayloadLength);
                }
                SyncCardRxMessage.Return(message);
                message = null;
                return false;
            }
            return true;
        }

        void HandleRxMessage(SyncCardRxMessage rxMessage) {
            try {
                //Try to get ownership of the wait object
                waitObject.WaitOne();

                // A message that matches the awaited code goes only to the waiting caller;
                // registered handlers never see it. Clearing waitReplyCode means a second message
                // with the same code is handled normally.
                if(waitReplyCode.HasValue && rxMessage.Code == waitReplyCode.Value) {
                    waitReplyCode = null;
                    this.replyMessage = rxMessage;
                    replyReceived.Set();
                } else {
                        // In firmware update mode every message that is not an awaited reply is
                        // logged as an error and returned to the pool.
                        if (!firmwareUpdateMode) {
                        // Messages with this code are not traced.
                        if (rxMessage.Code != 0x90)
                        {
                            trace.TraceEvent(TraceEventType.Verbose, 0, "HandleRxMessage: Handle message {0}", rxMessage);
                        }

                        if (rxMessageHandlers.ContainsKey(rxMessage.Code)) {
                            AssemblyEditorActivityQueue handler = rxMessageHandlers[rxMessage.Code];
                            if (handler != null) {
                                try {
                                    // Handlers run on the receiver thread while waitObject is
                                    // held, so a handler that calls AttachVector would block on
                                    // waitObject. The handler keeps the message, and this method
                                    // does not return it to the pool.
                                    handler(rxMessage);
                                } catch (Exception e) {
                                    trace.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Handler failed with {0}", e);
                                    if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                                        throw;
                                    }
                                }
                            }
                        } else {

                            if (WarnOnUnhandledMessage) { 
                                trace.TraceEvent(TraceEventType.Warning, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2}", rxMessage.Code);
                            }
                            // Messages with no handler go back to the pool here. This happens
                            // whether or not a warning is written.
                            SyncCardRxMessage.Return(rxMessage);
                        }
                    } else {
                        //Update mode.
                        trace.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update", rxMessage.Code);
                        SyncCardRxMessage.Return(rxMessage);
                    }
                }
            } finally {
                waitObject.Set();
            }
        }
        /// <summary>
        /// Receive messages in the background
        /// </summary>
        void CircularBufferReceive() {
            // This is a 256-byte circular buffer, and every index wraps modulo 256. bytesInBuffer
            // counts the bytes from readIndex up to writeIndex that are not yet consumed.
            byte[] buffer = new byte[256];
            uint bytesInBuffer = 0;
            uint writeIndex = 0;
            uint readIndex = 0;
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown) {
                {
                    //Read header into the buffer.
                    if (bytesInBuffer < SyncCardMessageCodes.MessageHeaderLength) {
                        // Only the missing part of the header is read. For example, with a 3-byte
                        // header and 1 byte left over from an earlier resync, just 2 more bytes
                        // are read.
                        uint headerBytes = SyncCardMessageCodes.MessageHeaderLength - bytesInBuffer;
                        if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, headerBytes)) {
                            break;
                        }
                        bytesInBuffer += headerBytes;
                    }
                }


                //Look for valid header at first read position
                if (!ValidHeaderInCircularBuffer(buffer, readIndex, out uint length, true)) {
                    validHeaderFirstChanceErrors++;
                    //Attempt recovery of not at a valid header
                    if (!TryErrorRecovery(buffer, readIndex, out length, ref bytesInBuffer, ref writeIndex)) {
                        {
                            //Read in 1 byte and try again.
                            Increment(ref readIndex, 256);
                            bytesInBuffer--;
                            continue;
                        }
                    } else {
                        if (!ValidHeaderInCircularBuffer(buffer, readIndex, out length)) {
                            validHeaderSecondChanceErrors++;
                            //Read in 1 byte and try again.
                            Increment(ref readIndex, 256);
                            bytesInBuffer--;
                            continue;
                        }
                    }
                }

                //Read payload and checksum
                uint frameLength = SyncCardMessageCodes.MessageHeaderLength + length + SyncCardMessageCodes.MessageCrcLength;
                if (bytesInBuffer < frameLength) {
                    uint maxHeaderLength = frameLength - bytesInBuffer;
                    if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, maxHeaderLength)) {
                        break;
                    }
                    bytesInBuffer += maxHeaderLength;
                }

                //Create message object
                if (!CreateMessageFromCircularBuffer(buffer, readIndex, out SyncCardRxMessage rxMessage, true)) {
                    createMessageFirstChanceErrors++;

                    if (!TryErrorRecovery(buffer, readIndex, out length, ref bytesInBuffer, ref writeIndex)) {
                        {
                            //Read in 1 byte and try again.
                            Increment(ref readIndex, 256);
                            bytesInBuffer--;
                            continue;
                        }
                    } else {
                        if (!CreateMessageFromCircularBuffer(buffer, readIndex, out rxMessage)) {
                            createMessageSecondChanceErrors++;
                            //Read in 1 byte and try again.
                            Increment(ref readIndex, 256);
                            bytesInBuffer--;
                            continue;
                        }
                    }
                }

                // Ownership of rxMessage passes to HandleRxMessage, which hands it to the waiting
                // caller or a handler, or returns it to the pool.
                HandleRxMessage(rxMessage);

                //Consume the amount of bytes used to create the message.
                length = length + SyncCardMessageCodes.MessageHeaderLength + SyncCardMessageCodes.MessageCrcLength;
                Advance(ref readIndex, length, 256);
                bytesInBuffer -= length;
            }
        }
        /// <summary>
        /// This prints the bytes from start up to, but not including, end, wrapping at 256.
        /// </summary>
        void DumpCircularBuffer(string label, byte[] buffer, uint start, uint end) {
            if (start == end) {
                System.Console.WriteLine("<Empty>");
            }
            System.Console.Write("{0} |", label);
            while (start != end) {
                System.Console.Write("{0:x2}|", buffer[start]);
                Increment(ref start, 256);
            }
            System.Console.WriteLine();
        }
        /// <summary>
        /// Perhaps the controller isn't sending the start code?
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <param name="bytesInBuffer"></param>
        /// <param name="writeIndex"></param>
        bool TryErrorRecovery(byte[] buffer, uint start, out uint length, ref uint bytesInBuffer, ref uint writeIndex) {
            // Recovery applies to exactly one lost byte. It is either a missing start byte, when
            // the first byte already looks like a message type, or a missing length byte after a
            // valid start byte and type.
            trace.TraceEvent(TraceEventType.Information, 0, "TryErrorRecovery called...");
            length = 0;
            try {
                byte[] testHeader = new byte[3];
                CopyFromCircularBuffer(buffer, start, testHeader, 3);

                // A frame can only be repaired if one byte is missing. If the length byte is lost,
                // the size of the data cannot be known, so the data is assumed to be complete.
                if (testHeader[0] == (byte)ControlCharacters.StartOfTextCharacter && SyncCardMessageCodes.ValidRxMessageType(testHeader[1])) {
                    //We're to the point in the message where we need to start counting bytes whether we're missing the length or the data.
                    //It can't be both because if we're missing the length we don't know the length of the message, so assume data missing...
                    if (SyncCardMessageCodes.FixedLengthMessage(testHeader[1])) {
                        return TryRecoverFromMissingFixedLength(testHeader[1], buffer, start, out length, ref bytesInBuffer, ref writeIndex);
                    } else {
                        return TryRecoverFromMissingVariableLength(testHeader[1], buffer, start, out length, ref bytesInBuffer, ref writeIndex);
                    }
                } else if (SyncCardMessageCodes.ValidRxMessageType(testHeader[0])) {
                    return TryRecoverFromMissingStx(buffer, start, out length, ref bytesInBuffer, ref writeIndex);
                }
            } catch (Exception e) {
                trace.TraceEvent(TraceEventType.Error, 0, "TryErrorRecovery: Encountered exception: {0}", e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                     throw; 
                }
            }
            return false;
        }
        /// <summary>
        /// Try to recover from missing start code
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <param name="bytesInBuffer"></param>
        /// <param name="writeIndex"></param>
        /// <returns></returns>
        bool TryRecoverFromMissingStx(byte[] buffer, uint start, out uint length, ref uint bytesInBuffer, ref uint writeIndex) {
            missingStxAttempts++;
            trace.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingStx called....");
            length = 0;

            if (trace.Switch.ShouldTrace(TraceEventType.Information)) {
                DumpCircularBuffer("    Before: ", buffer, start, writeIndex);
            }
            //Gather two bytes (Message Type, Data Length)
            byte[] lengthByteHeader = new byte[2];
            CopyFromCircularBuffer(buffer, start, lengthByteHeader, 2);

            //Check for too long a length. 
            if (lengthByteHeader[1] > 252) {
                trace.TraceEvent(TraceEventType.Information, 0, $"TryRecoverFromMissingStx: Invalid length {lengthByteHeader[1]:x2}");
                missingStxFailures++;
                return false;
            }
            //Message type, length, payload and CRC
            uint messageLength = 2 + (uint)lengthByteHeader[1] + SyncCardMessageCodes.MessageCrcLength;
            //Read in rest of the message
            if (bytesInBuffer < messageLength) {
                uint count = messageLength - bytesInBuffer;
                if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, count)) {
                    missingStxFailures++;
                    return false;
                }
                bytesInBuffer += count;
            }

            if (trace.Switch.ShouldTrace(TraceEventType.Information)) {
                DumpCircularBuffer("    Message loaded: ", buffer, start, writeIndex);
            }
            //In theory we have a message at start now...
            uint crcIndex = start;
            byte crc = default(byte);
            // The checksum is the byte sum of every frame byte before it, wrapping at 256. The
            // start byte was not received, so its value is added separately.
            for (int i = 0; i < messageLength - 1; i++) {
                //Checksum is of all but the CRC itself
                crc += buffer[crcIndex];
                Increment(ref crcIndex, 256);
            }
            crc += (byte)ControlCharacters.StartOfTextCharacter;
            if (crc == buffer[crcIndex]) {
                trace.TraceEvent(TraceEventType.Information, 0, $"TryRecoverFromMissingStx: Checksum matches with added STX ({crc:x2})");
                // InsertByte shifts the received bytes up by one, so the restored start byte lands
                // at readIndex. writeIndex and bytesInBuffer then grow by one to cover the shifted
                // byte.
                InsertByte(buffer, start, (byte)ControlCharacters.StartOfTextCharacter, writeIndex);

                Increment(ref writeIndex, 256);
                bytesInBuffer = bytesInBuffer + 1;
                length = lengthByteHeader[1];
                if (trace.Switch.ShouldTrace(TraceEventType.Information)) {
                    DumpCircularBuffer("    After: ", buffer, start, writeIndex);
                }
                return true;
            } else {
                trace.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingStx: Checksum mismatch: " + $"calculated {crc:x2} got {buffer[crcIndex]:x2}");
                missingStxFailures++;
                return false;
            }
        }
        /// <summary>
        /// Assume fixed length missing
        /// </summary>
        /// <param name="code"></param>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <param name="bytesInBuffer"></param>
        /// <param name="writeIndex"></param>
        /// <returns></returns>
        bool TryRecoverFromMissingFixedLength(byte code, byte[] buffer, uint start, out uint length, ref uint bytesInBuffer, ref uint writeIndex) {
            missingFixedLengthAttempts++;
            trace.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingFixedLength called...");

            length = 0;
            if (trace.Switch.ShouldTrace(TraceEventType.Information)) {
                DumpCircularBuffer("    Before: ", buffer, start, writeIndex);
            }
            //Read in rest of the message (start code, message type, payload and CRC)
            uint messageLength = 2 + (uint)SyncCardMessageCodes.MaxBytesInMessage(code) + SyncCardMessageCodes.MessageCrcLength;
            if (bytesInBuffer < messageLength) {
                uint count = messageLength - bytesInBuffer;
                if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, count)) {
                    missingFixedLengthFailures++;
                    return false;
                }
                bytesInBuffer += count;
            }

            //In theory we have a message at start now...
            if (trace.Switch.ShouldTrace(TraceEventType.Information)) {
                DumpCircularBuffer("    Message loaded: ", buffer, start, writeIndex);
            }
            uint crcIndex = start;
            byte crc = default(byte);
            // Without the length byte, the sum of the received bytes differs from the card's
            // checksum by exactly the missing length value, because the sum wraps mod 256. The
            // expected length is therefore added before the comparison.
            for (int i = 0; i < messageLength - 1; i++) {
                //Checksum is of all but the CRC itself
                crc += buffer[crcIndex];
                Increment(ref crcIndex, 256);
            }
            crc += SyncCardMessageCodes.MaxBytesInMessage(code);

            if (crc == buffer[crcIndex]) {
                if (trace.Switch.ShouldTrace(TraceEventType.Information)) {
                    DumpCircularBuffer($"    Checksum matches({crc:x2}): ", buffer, start, writeIndex);
                }
                uint lengthIndex = start;
                Advance(ref lengthIndex, 2, 256);
                // The length byte is restored at offset 2, after the start byte and the type.
                InsertByte(buffer, lengthIndex, SyncCardMessageCodes.MaxBytesInMessage(code), writeIndex);

                // After the insert, the checksum has moved up one position.
                Increment(ref crcIndex, 256);
                Increment(ref writeIndex, 256);
                bytesInBuffer = bytesInBuffer + 1;
                length = SyncCardMessageCodes.MaxBytesInMessage(code);
                if (trace.Switch.ShouldTrace(TraceEventType.Information)) {
                    DumpCircularBuffer("    After: ", buffer, start, writeIndex);
                }
                return true;
            } else {
                trace.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingFixedLength: Checksum mismatch: " + $"calculated {crc:x2} got {buffer[crcIndex]:x2}");
                missingFixedLengthFailures++;
                return false;
            }
        }
        /// <summary>
        /// We dont have a specific length, find one. Find end of transmission 
        /// followed by the proper message type and CRC.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <param name="bytesInBuffer"></param>
        /// <param name="writeIndex"></param>
        /// <returns></returns>
        bool TryRecoverFromMissingVariableLength(byte code, byte[] buffer, uint start, out uint length, ref uint bytesInBuffer, ref uint writeIndex) {
            missingVariableLengthAttempts++;
            trace.TraceEvent(TraceEventType.Information, 0, "TryRecoverFromMissingVariableLength called.");

            length = 0;
            if (trace.Switch.ShouldTrace(TraceEventType.Information)) {
                DumpCircularBuffer("    Before: ", buffer, start, writeIndex);
            }
            //Read in rest of the minimum size message
            uint messageLength = 2 + (uint)SyncCardMessageCodes.MinBytesInMessage(code) + SyncCardMessageCodes.MessageCrcLength + 1;
            if (bytesInBuffer < messageLength) {
                uint count = messageLength - bytesInBuffer;
                if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, count)) {
                    missingVariableLengthFailures++;
                    return false;
                }
                bytesInBuffer += count;
            }

            if (trace.Switch.ShouldTrace(TraceEventType.Information)) {
                DumpCircularBuffer("    Min. message in buffer.", buffer, start, writeIndex);
            }
            int numberMoves = 0;
            uint idx = start;
            byte crc = default(byte);
            for (int i = 0; i < (SyncCardMessageCodes.MinBytesInMessage(code) + 2); i++) {
                crc += buffer[idx];
                Increment(ref idx, 256);
                numberMoves++;
            }

            //These will find the CRC and just after CRC
            uint nextIdx = idx;
            Increment(ref nextIdx, 256);
            // The frame grows one byte at a time until the running sum plus the payload count so
            // far equals the next byte and the byte after it looks like the start of a message.
            // The search is bounded by the type's maximum payload.
            while (((byte)(crc + numberMoves - 2) != buffer[idx] || (buffer[nextIdx] != (byte)ControlCharacters.StartOfTextCharacter && !SyncCardMessageCodes.ValidRxMessageType(buffer[nextIdx]))) && messageLength < SyncCardMessageCodes.MaxBytesInMessage(code) + 4) {
                messageLength++;
                //Read in another byte
                if (bytesInBuffer < messageLength) {
                    uint count = messageLength - bytesInBuffer;
                    if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, count)) {
                        missingVariableLengthFailures++;
                        return false;
                    }
                    bytesInBuffer += count;
                }
                crc += buffer[idx];
                Increment(ref idx, 256);
                Increment(ref nextIdx, 256);
                numberMoves++;
            }
            trace.TraceEvent(TraceEventType.Information, 0, $"TryRecoverFromMissingLength: Completed {numberMoves} moves...");
            if (trace.Switch.ShouldTrace(TraceEventType.Information)) {
                DumpCircularBuffer("    After looking for CRC: ", buffer, start, writeIndex);
            }
            if ((byte)(crc + numberMoves - 2) == buffer[idx]) {
                // The two bytes subtracted are the start byte and the type; what remains is the
                // payload count. For example, 7 moves means 5 payload bytes.
                int numberRemaining = numberMoves - 2;
                trace.TraceEvent(TraceEventType.Information, 0, $"TryRecoverFromMissingLength: Checksum matches! ({crc:x2}) New length is {numberRemaining:x2}");
                // The search above has already read the byte after the checksum, so it is in the
                // buffer before the final check.
                if (bytesInBuffer < messageLength) {
                    uint count = messageLength - bytesInBuffer;
                    if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, count)) {
                        trace.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingVariableLength: Failed to read in bytes.");
                        missingVariableLengthFailures++;
                        return false;
                    }
                    bytesInBuffer += count;
                }

                if (trace.Switch.ShouldTrace(TraceEventType.Information)) {
                    DumpCircularBuffer("    Checksum matches: ", buffer, start, writeIndex);
                }

                if (buffer[nextIdx] == (byte)ControlCharacters.StartOfTextCharacter || SyncCardMessageCodes.ValidRxMessageType(buffer[nextIdx])) {
                    uint lengthIndex = start;
                    Advance(ref lengthIndex, 2, 256);
                    // The found count is inserted as the length byte, and the checksum moves up
                    // one position, as in the fixed-length case.
                    InsertByte(buffer, lengthIndex, (byte)numberRemaining, writeIndex);

                    Increment(ref idx, 256);
                    Increment(ref writeIndex, 256);
                    bytesInBuffer = bytesInBuffer + 1;
                    length = (byte)numberRemaining;
                    if (trace.Switch.ShouldTrace(TraceEventType.Information)) {
                        DumpCircularBuffer("    After: ", buffer, start, writeIndex);
                    }
                    return true;
                } else {
                    trace.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingLength: Variable length: Snoop failed for " + $"Message type {code:x2}. Byte after CRC was {buffer[nextIdx]:x2}");
                }
            } else {
                trace.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingLength: Variable length: Failed to find valid CRC. " + $"Message type {code:x2}.");
            }
            missingVariableLengthFailures++;
            return false;
        }
        /// <summary>
        /// Shift the bytes from index start up to the write index forward by one and insert value at index start.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="value"></param>
        /// <param name="writeIndex"></param>
        void InsertByte(byte[] buffer, uint start, byte value, uint writeIndex) {
            // This shifts every byte in [start, writeIndex) up by one, so buffer[writeIndex] is
            // overwritten. The caller must then advance writeIndex by one, and the buffer must
            // have room for one more byte.
            uint idx = writeIndex;
            Decrement(ref idx, 256); //Back up one from the write index
            while (idx != start) {
                buffer[writeIndex] = buffer[idx];
                Decrement(ref writeIndex, 256);
                Decrement(ref idx, 256);
            }
            //One more time
            buffer[writeIndex] = buffer[idx];
            buffer[start] = value;
        }
        void ReceiverThread() {
            ThreadManager.Add((string)null);
            try {
                CircularBufferReceive();
            } catch (Exception e) {
                trace.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Failed because: {0}", e);
                try {
                    // Any failure in the receive loop closes the link, so callers waiting in
                    // AttachVector time out and later calls return null.
                    if (ConnectionOpen) {
                        Close();
                    }
                } catch (Exception e2) {
                    trace.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Trying to close after error failed because: {0}", e2);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                        throw;
                    }
                }
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                     throw; 
                }                
            }
        }
        /// <summary>
        /// The modulus is 256 throughout. Because 2^32 is a multiple of 256, Decrement from 0 wraps
        /// to 0xFFFFFFFF, and the modulo then gives 255 as needed.
        /// </summary>
        static void Increment(ref uint index, uint modulus) {
            index += 1;
            index %= modulus;
        }
        static void Decrement(ref uint index, uint modulus) {
            index -= 1;
            index %= modulus;
        }
        static void Advance(ref uint index, uint amount, uint modulus) {
            index += amount;
            index %= modulus;
        }
        #endregion

        #region IDispose
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }
        #endregion
    }
}
