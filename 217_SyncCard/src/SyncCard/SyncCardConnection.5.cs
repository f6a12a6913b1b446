using System.Threading;
using PRIRORA.FtdiComms;
using PRIRORA.SerialFramework;
using PRIRORA.Severity;
using PRIRORA.SyncCard;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using FTD2XX_NET;

    internal sealed class SyncCardConnection : Connection
    {
        private const int ReplyTimeoutMs = 1000; /* milliseconds to wait for reply */
        private readonly object sendLock = new object();
        private uint? waitReplyCode; /* Message code to wait for, if waiting for one */
        private SyncCardRxMessage replyMessage; /* Message received, if waiting */
        private readonly EventWaitHandle replyEvent = new AutoResetEvent(false);
        private readonly EventWaitHandle channelEvent = new AutoResetEvent(true); /* Protect single channel from multiple waiters */
        private readonly Dictionary<byte, RxMessageHandler> rxMessageHandlers = new Dictionary<byte, RxMessageHandler>(); /* Handlers for card to send us messages */

        private Thread rxThread;
        private bool firmwareUpdateMode; /* Flag indicating firmware update mode */
        private bool warnOnUnhandledMessage;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SyncCardConnection", SourceLevels.Warning);

        /* Signalled by the driver when bytes arrive */
        private AutoResetEvent rxCharEvent;
        private const int SendWindowMs = 10;
        private const int MaxSendBytes = 64;
        private const uint CircularBufferSize = 256;
        private const byte StartOfMessage = 0x02;
        private const byte AckReplyCode = 0xFF;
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
        private int bytesSentInWindow;
        private int sendWindowStart;

        private FtdiCommsDriver FtdiDriver
        {
            get
            {
                return CommsDriver as FtdiCommsDriver;
            }
        }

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

        public SyncCardConnection(string preamble)
            : base(preamble, new FtdiCommsDriver())
        {
            rxThread = new Thread(ReceiverThread) { IsBackground = true, Name = "Sync Card Rx Thread" };
            ThreadManager.Add(rxThread);
        }

        public override void Show(string preamble)
        {
            base.Show(preamble);
            Console.WriteLine(@"{0}FTDI device: {1}", preamble, FtdiDriver.FtdiDevice?.ToString() ?? @"Null");
            Console.WriteLine(@"{0}Firmware update mode: {1}", preamble, firmwareUpdateMode);
            Console.WriteLine(@"{0}Wait reply message code: {1}",
                preamble, waitReplyCode == null ? @"No reply is being waited for" : string.Format(@"{0:X2}", waitReplyCode));
            Console.WriteLine(@"{0}Missing STX recovery attempts: {1}", preamble, missingStxAttempts);
            Console.WriteLine(@"{0}Missing STX recovery failures: {1}", preamble, missingStxFailures);
            Console.WriteLine(@"{0}Missing fixed length recovery attempts: {1}", preamble, missingFixedLengthAttempts);
            Console.WriteLine(@"{0}Missing fixed length recovery failures: {1}", preamble, missingFixedLengthFailures);
            Console.WriteLine(@"{0}Missing variable length recovery attempts: {1}", preamble, missingVariableLengthAttempts);
            Console.WriteLine(@"{0}Missing variable length recovery failures: {1}", preamble, missingVariableLengthFailures);
            Console.WriteLine(@"{0}Valid header first chance errors: {1}", preamble, validHeaderFirstChanceErrors);
            Console.WriteLine(@"{0}Valid header second chance errors: {1}", preamble, validHeaderSecondChanceErrors);
            Console.WriteLine(@"{0}Create message first chance errors: {1}", preamble, createMessageFirstChanceErrors);
            Console.WriteLine(@"{0}create message second chance errors: {1}", preamble, createMessageSecondChanceErrors);
            Console.WriteLine(@"{0}Message handlers:", preamble);
            foreach (var handler in rxMessageHandlers)
            {
                Console.WriteLine(@"{0}  Message Code: {1:X} Handler: {2}", preamble, handler.Key, handler.Value.Method);
            }
        }

        public void AddRxMessageHandler(byte code, RxMessageHandler method)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}", method.Method, code);
            // Dictionary.Add throws on a duplicate code, so each code can have only one handler.
            rxMessageHandlers.Add(code, method);
        }

        public void EnterFirmwareUpdateMode()
        {
            firmwareUpdateMode = true;
        }

        public void LeaveFirmwareUpdateMode()
        {
            firmwareUpdateMode = false;
        }

        public bool InFirmwareUpdateMode
        {
            get
            {
                return firmwareUpdateMode;
            }
        }

        public override bool Open()
        {
            // Holding the driver lock keeps the read paths from using the device while it is being
            // set up.
            lock (FtdiDriver.FtdiLock)
            {
                if (!base.Open())
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Open: Open failed.");
                    return false;
                }

                try
                {
                    FTDI.FT_STATUS status;
                    if ((status = FtdiDriver.FtdiDevice.SetBaudRate(115200)) != FTDI.FT_STATUS.FT_OK)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Open: Failed to set Baud rate: " + status);
                        FtdiDriver.DropFtdiDevice();
                        return false;
                    }

                    // RTS/CTS hardware flow control is used. 0x11 and 0x13 are the standard XON
                    // and XOFF characters that the call takes.
                    if ((status = FtdiDriver.FtdiDevice.SetFlowControl((ushort)FTDI.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS, 0x11, 0x13)) !=
                        FTDI.FT_STATUS.FT_OK)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Open: Failed to set flow control: " + status);
                        FtdiDriver.DropFtdiDevice();
                        return false;
                    }

                    // The event is reused across reopens, so the receive thread keeps waiting on
                    // the same handle.
                    if (rxCharEvent == null)
                    {
                        rxCharEvent = new AutoResetEvent(false);
                    }

                    if ((status = FtdiDriver.FtdiDevice.SetEventNotification(FTDI.FT_EVENTS.FT_EVENT_RXCHAR,
                        rxCharEvent)) !=
                        FTDI.FT_STATUS.FT_OK)
                    {
                        // A failure here is only logged, and Open still succeeds.
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Open: SetEventNotification returned status {0}", status);
                    }

                    // A Thread can be started only once, so a finished receive thread is replaced
                    // before starting.
                    if (!rxThread.IsAlive)
                    {
                        if ((rxThread.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
                        {
                            rxThread = new Thread(ReceiverThread) { IsBackground = true, Name = "Sync Card Rx Thread" };
                            ThreadManager.Add(rxThread);
                        }

                        rxThread.Start();
                    }
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Open: Exception: " + e.Message);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                    // The device is dropped so that a later Open starts again from scratch.
                    FtdiDriver.DropFtdiDevice();
                    return false;
                }
            }

            return true;
        }

        public override bool Send(TxMessage txMessage)
        {
            // A message larger than 64 bytes could never fit in one window, so it is rejected here
            // instead of waiting forever.
            if (txMessage.Length > MaxSendBytes)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format(@"Send: Message too large for buffer: {0}", txMessage));
                return false;
            }

            /*
             * There ought to be a Send API in FTDI, but there isn't.
             * The write buffer is 64 bytes
             * The Sync Card can work with larger message sets coming in, but sending more than 1 64 byte message at a time *can* fail and corrupt the output buffer
             * So limit writing to 64 bytes in the last 10ms
             * If this limit would be breached, regardless, wait for the ten milliseconds and try again.
             **/

            int elapsed = unchecked(Environment.TickCount - sendWindowStart);
            if (elapsed < 0 || elapsed >= SendWindowMs)
            {
                sendWindowStart = Environment.TickCount;
                bytesSentInWindow = 0;
            }

            if (bytesSentInWindow + txMessage.Length > MaxSendBytes)
            {
                int delta = SendWindowMs - unchecked(Environment.TickCount - sendWindowStart);
                if (delta > 0)
                {
                    // The sleep is never longer than one window.
                    Thread.Sleep(Math.Min(delta, SendWindowMs));
                }

                /* By calling Send(), we ensure we don't bust the limit */
                return Send(txMessage);
            }

            bytesSentInWindow += txMessage.Length;
            return base.Send(txMessage);
        }

        /* Send message to card and wait for the acknowledge reply; true if its result byte is zero */
        public bool SendMessageWaitAck(SyncCardTxMessage message)
        {
            SyncCardRxMessage reply = SendMessageWaitReply(message, AckReplyCode);
            // The first payload byte of the acknowledge is the result; zero means success.
            if (reply == null)
            {
                return false;
            }

            bool result = reply.PayloadBuffer[0] == 0;
            SyncCardRxMessage.Return(reply);
            return result;
        }

        /* Send message to card and wait (with a timeout) for a given reply code */
        /* Normally this reply is an 'ACK' reply */
        public SyncCardRxMessage SendMessageWaitReply(SyncCardTxMessage message, byte replyCode)
        {
            if (!ConnectionOpen())
            {
                return null;
            }

            try
            {
                lock (sendLock)
                {
                    bool holdsChannel = false;
                    try
                    {
                        // channelEvent starts signalled and resets automatically, so only one
                        // holder at a time touches waitReplyCode and replyMessage. The receive
                        // thread takes the same handle in HandleRxMessage.
                        channelEvent.WaitOne();
                        holdsChannel = true;
                        waitReplyCode = replyCode;
                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Sending message {0}", message);
                        // Clears any leftover signal so that only a reply to this message can end
                        // the wait.
                        replyEvent.Reset();
                        if (!Send(message))
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Unable to send message");
                            return null;
                        }

                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Waiting for return message code 0x{0:x2}", replyCode);
                        // Releasing the channel and waiting for the reply happens in one call, so
                        // the receive thread can only deliver the reply after waitReplyCode is
                        // set.
                        holdsChannel = false;
                        if (EventWaitHandle.SignalAndWait(channelEvent, replyEvent, ReplyTimeoutMs, false))
                        {
                            // The receive thread only hands over a message whose code matches, so
                            // this guards the handover.
                            if (replyMessage.Code != replyCode)
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Got unexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}"
                                    , replyMessage, replyCode, replyMessage.Code);
                                Console.WriteLine(@"{0}", Environment.StackTrace);
                                SyncCardRxMessage.Return(replyMessage);
                                replyMessage = null;
                                return null;
                            }

                            traceSource.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Got return message {0}", replyMessage);
                            // On success the caller owns the returned message.
                            SyncCardRxMessage reply = replyMessage;
                            replyMessage = null;
                            return reply;
                        }

                        traceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}", replyCode);
                    }
                    finally
                    {
                        // Clearing these under the channel means a reply that arrives after a
                        // timeout goes to the normal handlers instead.
                        if (!holdsChannel)
                        {
                            channelEvent.WaitOne();
                        }

                        if (replyMessage != null)
                        {
                            SyncCardRxMessage.Return(replyMessage);
                        }

                        replyMessage = null;
                        waitReplyCode = null;
                        channelEvent.Set();
                    }
                }
            }
            catch (Exception e)
            {
                // A failure while the link is still open closes it. If the link is already closed,
                // the error is ignored and null is returned.
                if (ConnectionOpen())
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, @"SendMessageWaitReply: Send to Sync Card failed: " + e.Message);
                    Close();
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }

            return null;
        }

        private bool GetBytesAvailable(out uint bytesAvailable)
        {
            FTDI.FT_STATUS status;
            bytesAvailable = 0;
            lock (FtdiDriver.FtdiLock)
            {
                if (!ConnectionOpen())
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "GetBytesAvailable: Failed to get number of bytes available to read as the connection has closed.");
                    return false;
                }

                status = FtdiDriver.FtdiDevice.GetRxBytesAvailable(ref bytesAvailable);
            }

            if (status != FTDI.FT_STATUS.FT_OK)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, @"GetBytesAvailable: Failed to get number of bytes available to read (error " + status + @")");
                // A failed query closes the connection, so ConnectionOpen then stops further
                // reads.
                Close();
                return false;
            }

            return true;
        }

        private bool ReadDeviceBytes(byte[] buffer, uint count, out uint bytesRead)
        {
            bytesRead = 0;
            FTDI.FT_STATUS status;
            lock (FtdiDriver.FtdiLock)
            {
                if (!ConnectionOpen())
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ReadBytes: Failed to read data as the connection has closed.");
                    return false;
                }
                status = FtdiDriver.FtdiDevice.Read(buffer, count, ref bytesRead);
            }

            if (status != FTDI.FT_STATUS.FT_OK)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, @"ReadBytes: Failed to read data (error " + status + @")");
                return false;
            }

            return true;
        }

        private bool ReadBytes(byte[] buffer, uint count)
        {
            uint availableBytes = 0;

            /* Wait for requested bytes to become available */
            while (availableBytes < count)
            {
                if (!GetBytesAvailable(out availableBytes))
                {
                    return false;
                }

                if (availableBytes < count)
                {
                    // Blocks until the driver signals that bytes have arrived, then re-queries the
                    // count. This is the receive thread's only wait.
                    rxCharEvent.WaitOne();
                }
            }

            /* Read */
            uint bytesRead;
            if (!ReadDeviceBytes(buffer, count, out bytesRead))
            {
                return false;
            }

            // A short read is treated as a failure, because callers assume exactly count bytes
            // were appended.
            if (bytesRead != count)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, @"ReadBytes: Asked for {0} but got {1}", count, bytesRead);
                return false;
            }

            return true;
        }

        private bool ReadBytesAndWriteToCircularBuffer(byte[] circularBuffer, ref uint writeIndex, uint count)
        {
            // The temporary buffer is CircularBufferSize bytes, so count must never exceed 256.
            byte[] buffer = new byte[CircularBufferSize];
            if (!ReadBytes(buffer, count))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, @"ReadBytesAndWriteToCircularBuffer: Failed to read bytes.");
                return false;
            }

            for (uint idx = 0; idx < count; idx++)
            {
                // Copies byte by byte so the data wraps around the end of the circular buffer.
                circularBuffer[writeIndex] = buffer[idx];
                Increment(ref writeIndex, CircularBufferSize);
            }

            return true;
        }

        private void CopyFromCircularBuffer(byte[] circularBuffer, uint readIndex, byte[] destination, uint count)
        {
            for (int idx = 0; idx < count; idx++)
            {
                destination[idx] = circularBuffer[readIndex];
                Increment(ref readIndex, CircularBufferSize);
            }
        }

        private bool ValidHeaderInCircularBuffer(byte[] circularBuffer, uint readIndex, out uint length, bool quiet = false)
        {
            length = 0;

            /* Start code? */
            if (circularBuffer[readIndex] != StartOfMessage)
            {
                if (!quiet)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid start code ({0:x2}).", circularBuffer[readIndex]);
                }

                return false;
            }

            /* Increment to code, check it's valid */
            Increment(ref readIndex, CircularBufferSize);
            byte code = circularBuffer[readIndex];
            if (!SyncCardMessageCodes.ValidRxMessageType(code))
            {
                if (!quiet)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid data type {0:x2}", code);
                }

                return false;
            }

            /* Increment to length byte */
            Increment(ref readIndex, CircularBufferSize);
            length = circularBuffer[readIndex];
            // Both the code and the length must be valid, because the length decides how many more
            // bytes are read.
            if (!SyncCardMessageCodes.ValidRxMessageDataCount(code, circularBuffer[readIndex]))
            {
                if (!quiet)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}",
                        length, code);
                }

                return false;
            }

            return true;
        }

        private bool CreateMessageFromCircularBuffer(byte[] circularBuffer, uint readIndex, out SyncCardRxMessage message, bool quiet = false)
        {
            // The message comes from a pool. On failure it is returned and message is null; on
            // success the caller must pass it on or return it.
            message = SyncCardRxMessage.Allocate();

            /* Pull header from circular array */
            CopyFromCircularBuffer(circularBuffer, readIndex, message.HeaderBuffer, 3);

            /* Move to payload */
            AddWrap(ref readIndex, 3, CircularBufferSize);

            /* Read in payload and CRC */
            CopyFromCircularBuffer(circularBuffer, readIndex, message.PayloadBuffer,
                message.PayloadLength + 1); /* CRC */

            byte calculatedCrc, suppliedCrc;
            if (!message.CheckCrc(out calculatedCrc, out suppliedCrc))
            {
                if (!quiet)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "CreateMessageFromCircularBuffer: Message failed CRC (calculated {0:x2}, got {1:x2}). Message type {2:x2} length {3:x2}",
                        calculatedCrc, suppliedCrc, message.Code, message.PayloadLength);
                }

                SyncCardRxMessage.Return(message);
                message = null;

                return false;
            }

            return true;
        }

        private void HandleRxMessage(SyncCardRxMessage message)
        {
            try
            {
                channelEvent.WaitOne();
                // A matching reply goes to the waiting sender, which then owns it and is woken
                // through replyEvent.
                if (waitReplyCode.HasValue && message.Code == waitReplyCode.Value)
                {
                    waitReplyCode = null;
                    replyMessage = message;
                    replyEvent.Set();
                }
                else if (!firmwareUpdateMode)
                {
                    if (message.Code != 0x90)
                    {
                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "HandleRxMessage: Handle message {0}", message);
                    }

                    if (rxMessageHandlers.ContainsKey(message.Code))
                    {
                        RxMessageHandler handler = rxMessageHandlers[message.Code];
                        if (handler != null)
                        {
                            try
                            {
                                // A registered handler takes ownership of the message. Only
                                // unhandled messages are returned to the pool here.
                                handler(message);
                            }
                            catch (Exception e)
                            {
                                traceSource.TraceEvent(TraceEventType.Error, 0, @"HandleRxMessage: Handler failed with {0}", e);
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
                            traceSource.TraceEvent(TraceEventType.Warning, 0, string.Format(@"HandleRxMessage: Unexpected message code: 0x{0:x2}", message.Code));
                        }

                        SyncCardRxMessage.Return(message);
                    }
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, string.Format(@"HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update", message.Code));
                    SyncCardRxMessage.Return(message);
                }
            }
            finally
            {
                // The channel is always released, even if a handler throws, so the sender can
                // never be blocked for good.
                channelEvent.Set();
            }
        }

        private void ReceiveMessages()
        {
            /* Combine incoming bytes with messages still in the buffer (could be message fragments at this stage) */
            byte[] buffer = new byte[CircularBufferSize];
            uint count = 0; /* Count of bytes in local buffer */
            uint writeIndex = 0;
            uint readIndex = 0;

            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                /* Complete whatever we know about, that isn't in the local buffer */
                if (count < 3)
                {
                    uint required = 3 - count;
                    if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, required))
                    {
                        break;
                    }

                    count += required;
                }

                uint payloadLength; /* Length in message that got us here */

                // count tracks the bytes buffered from readIndex onwards, and recovery may read
                // more bytes and insert one. Both count and writeIndex are therefore passed by
                // reference.
                if (!ValidHeaderInCircularBuffer(buffer, readIndex, out payloadLength, true))
                {
                    /* See if we have STX... Sync Card crosstalk (usually during glitch debugging) seems to lose STX quite a bit */
                    validHeaderFirstChanceErrors++;
                    if (!TryErrorRecovery(buffer, readIndex, out payloadLength, ref count, ref writeIndex))
                    {
                        /* Skip the byte we tried to read */
                        Increment(ref readIndex, CircularBufferSize);
                        count--;
                        continue;
                    }

                    /* To get here, we found a valid message after adding STX. log the failure but carry on */
                    if (!ValidHeaderInCircularBuffer(buffer, readIndex, out payloadLength))
                    {
                        validHeaderSecondChanceErrors++;
                        Increment(ref readIndex, CircularBufferSize);
                        count--;
                        continue;
                    }
                }

                /* Now have a valid start code, message code and payload length byte at the start of the buffer */
                /* Read in the rest of the message and CRC */
                uint remaining = payloadLength + 1; /* Payload bytes + CRC */
                // Any bytes already pulled in by recovery are reused; only the rest is read.
                remaining = count < remaining + 3 ? remaining + 3 - count : 0;
                if (remaining > 0 && !ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, remaining))
                {
                    break;
                }

                count += remaining;

                SyncCardRxMessage message;
                if (!CreateMessageFromCircularBuffer(buffer, readIndex, out message, true))
                {
                    createMessageFirstChanceErrors++;
                    if (!TryErrorRecovery(buffer, readIndex, out payloadLength, ref count, ref writeIndex))
                    {
                        /* Skip the byte we tried to read */
                        Increment(ref readIndex, CircularBufferSize);
                        count--;
                        continue;
                    }

                    /* To get here, we found a valid message after adding STX. log the failure but carry on */
                    if (!CreateMessageFromCircularBuffer(buffer, readIndex, out message))
                    {
                        createMessageSecondChanceErrors++;
                        Increment(ref readIndex, CircularBufferSize);
                        count--;
                        continue;
                    }
                }

                HandleRxMessage(message);

                /* bytes consumed = SOM, msg code, len + len(payload) + CRC */
                uint consumed = payloadLength + 3 + 1;

                /* find start of next message */
                AddWrap(ref readIndex, consumed, CircularBufferSize);

                // Any bytes left over belong to the next frame and stay in the buffer for the next
                // pass.
                count = count - consumed;
            }
        }

        private void DumpCircularBuffer(string title, byte[] buffer, uint readIndex, uint writeIndex)
        {
            // An empty buffer prints <Empty> and then the title with no bytes.
            if (readIndex == writeIndex)
            {
                Console.WriteLine(@"<Empty>");
            }

            Console.Write(@"{0} |", title);
            while (readIndex != writeIndex)
            {
                Console.Write(@"{0:x2}|", buffer[readIndex]);
                Increment(ref readIndex, CircularBufferSize);
            }

            Console.WriteLine();
        }

        private bool TryErrorRecovery(byte[] buffer, uint readIndex, out uint length, ref uint count, ref uint writeIndex)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, @"TryErrorRecovery called...");
            length = 0;

            try
            {
                /* Generally this has happened because a start of message code was corrupted or missed in transmission */
                /* Having received the message type and length they just need to go in front of the current buffer contents */
                /* And hope the sum of all bytes in the message including this new header works with respect to the included CRC */

                /* SOM/SOH, Message code, payload bytes (optional) CRC */
                byte[] message = new byte[3];
                // Three bytes are always present here, because the receive loop never validates a
                // header with fewer than three buffered bytes.
                CopyFromCircularBuffer(buffer, readIndex, message, (3));

                // There are three cases. A valid STX and code with a bad header means the length
                // byte is taken to be missing. A valid code in the first slot means the STX is
                // taken to be missing. Anything else cannot be repaired, and the caller then drops
                // one byte.
                if (message[0] == StartOfMessage && SyncCardMessageCodes.ValidRxMessageType(message[1]))
                {
                    /* Found a valid message type also preceded by valid STX */
                    /* Is it a fixed length? */
                    if (SyncCardMessageCodes.FixedLengthMessage(message[1]))
                    {
                        return TryRecoverFromMissingFixedLength(message[1], buffer, readIndex, out length, ref count, ref writeIndex);
                    }

                    /* Else, is positive STX, valid message code, not fixed length implies variable length */
                    return TryRecoverFromMissingVariableLength(message[1], buffer, readIndex, out length, ref count, ref writeIndex);
                }

                if (SyncCardMessageCodes.ValidRxMessageType(message[0]))
                {
                    return TryRecoverFromMissingStx(buffer, readIndex, out length, ref count, ref writeIndex);
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, @"TryErrorRecovery: Encountered exception: {0}", e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }

            return false;
        }

        /* Missing STX but we seem to have a valid message type and length */
        private bool TryRecoverFromMissingStx(byte[] buffer, uint readIndex, out uint length, ref uint count, ref uint writeIndex)
        {
            missingStxAttempts++;
            traceSource.TraceEvent(TraceEventType.Information, 0, @"TryRecoverFromMissingStx called....");
            length = 0;
            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer(@"    Before: ", buffer, readIndex, writeIndex);
            }

            byte[] message = new byte[2]; /* Add back in Message type and length byte */
            CopyFromCircularBuffer(buffer, readIndex, message, 2);

            // Rejecting lengths above 252 keeps the repaired frame within the buffer. For 252, the
            // frame is 2 + 252 + 1 = 255 bytes, and the inserted STX brings it to 256, which is
            // exactly CircularBufferSize.
            if (message[1] > 252)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, string.Format(@"TryRecoverFromMissingStx: Invalid length {0:x2}", (uint)message[1]));
                missingStxFailures++;
                return false;
            }

            // The STX is absent, so the buffer starts at the message code. Example: for length 4,
            // the frame is code, length, four payload bytes and the checksum, so 7 bytes.
            uint requested = 2u + message[1] + 1; /* Message type + length byte + payload + CRC */
            if (count < requested)
            {
                uint willFetch = requested - count;
                if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, willFetch))
                {
                    missingStxFailures++;
                    return false;
                }

                count += willFetch;
            }

            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer(@"    Message loaded: ", buffer, readIndex, writeIndex);
            }

            /* Now we get to check our addition */
            uint readLink = readIndex;
            byte calculatedSum = 0;
            // Sums the code, length and payload (requested - 1 bytes), which leaves readLink on
            // the checksum byte. The byte-wide sum wraps modulo 256.
            for (int idx = 0; idx < requested - 1; idx++) /* We find STX by assumption */
            {
                calculatedSum += buffer[readLink];
                Increment(ref readLink, CircularBufferSize);
            }

            /* Put the STX back in the calculation */
            calculatedSum += StartOfMessage; /* add in the STX now */

            /* The circular buffer has already pulled our CRC into "Byte Read" */
            if (calculatedSum == buffer[readLink])
            {
                /* CRC begins with 8 bits zero.  Sum of bytes we just checked would have to be 0xFF and a CRC of initial 0 to stand any chance of an unmodified STX getting through and cancelling out */
                /* And the PC doesn't see this error any more? Either it is out of sync or we are dealing with multiple dropouts */
                traceSource.TraceEvent(TraceEventType.Information, 0, string.Format(@"TryRecoverFromMissingStx: Checksum matches with added STX ({0:x2})", calculatedSum));

                /* Insert the STX into the buffer at the read point */
                InsertIntoCircularBuffer(buffer, readIndex, StartOfMessage, writeIndex);

                /* Move the write point past the inserted byte */
                Increment(ref writeIndex, CircularBufferSize);
                count++;
                length = message[1];
                if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DumpCircularBuffer(@"    After: ", buffer, readIndex, writeIndex);
                }

                return true;
            }

            traceSource.TraceEvent(TraceEventType.Error, 0, @"TryRecoverFromMissingStx: Checksum mismatch: " +
                string.Format(@"calculated {0:x2} got {1:x2}", calculatedSum, buffer[readLink]));
            missingStxFailures++;
            return false;
        }

        /* Missing length byte but we seem to have STX and a valid fixed length message type */
        private bool TryRecoverFromMissingFixedLength(byte code, byte[] buffer, uint readIndex, out uint length, ref uint count, ref uint writeIndex)
        {
            missingFixedLengthAttempts++;
            traceSource.TraceEvent(TraceEventType.Information, 0, @"TryRecoverFromMissingFixedLength called...");
            length = 0;
            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer(@"    Before: ", buffer, readIndex, writeIndex);
            }

            // The length byte is absent here, so the frame is STX, code, the fixed payload and the
            // checksum. The fixed payload size is taken from MaxBytesInMessage.
            uint requested = 2u + SyncCardMessageCodes.MaxBytesInMessage(code) + 1; /* STX + Message type + payload + CRC */
            if (count < requested)
            {
                uint willFetch = requested - count;
                if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, willFetch))
                {
                    missingFixedLengthFailures++;
                    return false;
                }

                count += willFetch;
            }

            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer(@"    Message loaded: ", buffer, readIndex, writeIndex);
            }

            /* Now we get to check our addition */
            uint readLink = readIndex;
            byte calculatedSum = 0;
            // Sums STX, code and payload, then adds the expected length for the missing length
            // byte; readLink then points at the checksum.
            for (int idx = 0; idx < requested - 1; idx++)
            {
                calculatedSum += buffer[readLink];
                Increment(ref readLink, CircularBufferSize);
            }
            calculatedSum += SyncCardMessageCodes.MaxBytesInMessage(code);

            if (calculatedSum == buffer[readLink])
            {
                /* CRC begins with 8 bits zero.  Sum of bytes we just checked would have to be 0xFF and a CRC of initial 0 to stand any chance of an unmodified STX getting through and cancelling out */
                /* And the PC doesn't see this error any more? Either it is out of sync or we are dealing with multiple dropouts */
                if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DumpCircularBuffer(string.Format("    Checksum matches({0:x2}): ", calculatedSum), buffer, readIndex, writeIndex);
                }

                /* Insert length byte after the STX and message code */
                uint insertIndex = readIndex;
                AddWrap(ref insertIndex, 2, CircularBufferSize);
                InsertIntoCircularBuffer(buffer, insertIndex, SyncCardMessageCodes.MaxBytesInMessage(code), writeIndex);

                /* The CRC has moved up by one */
                Increment(ref readLink, CircularBufferSize);

                /* Move the write point past the inserted byte */
                Increment(ref writeIndex, CircularBufferSize);

                count += 1;
                length = SyncCardMessageCodes.MaxBytesInMessage(code);

                if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DumpCircularBuffer(@"    After: ", buffer, readIndex, writeIndex);
                }

                return true;
            }

            traceSource.TraceEvent(TraceEventType.Error, 0, @"TryRecoverFromMissingFixedLength: Checksum mismatch: " +
                string.Format(@"calculated {0:x2} got {1:x2}", calculatedSum, buffer[readLink]));
            missingFixedLengthFailures++;
            return false;
        }

        /* Missing length byte but we seem to have STX and a valid variable length message type */
        private bool TryRecoverFromMissingVariableLength(byte code, byte[] buffer, uint readIndex, out uint length, ref uint count, ref uint writeIndex)
        {
            missingVariableLengthAttempts++;
            traceSource.TraceEvent(TraceEventType.Information, 0, @"TryRecoverFromMissingVariableLength called.");
            length = 0;
            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer(@"    Before: ", buffer, readIndex, writeIndex);
            }

            // Reads the smallest possible frame plus one lookahead byte. The lookahead byte is
            // used to check that a new frame appears to start right after the candidate checksum.
            uint requested = 2u + SyncCardMessageCodes.MinBytesInMessage(code) + 1 /* STX, Message type, minimum payload and CRC */
                + 1; /* Byte after the CRC */
            if (count < requested)
            {
                uint willFetch = requested - count;
                if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, willFetch))
                {
                    missingVariableLengthFailures++;
                    return false;
                }

                count += willFetch;
            }

            /* Work forwards on the circular buffer looking for a valid CRC */
            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer("    Min. message in buffer.", buffer, readIndex, writeIndex);
            }

            int moves = 0;

            uint crcIndex = readIndex;
            byte calculatedSum = 0;
            // Sums STX, code and the minimum payload. Afterwards crcIndex sits on the first
            // candidate checksum and moves counts the bytes summed.
            for (int idx = 0; idx < SyncCardMessageCodes.MinBytesInMessage(code) + 2; idx++)
            {
                calculatedSum += buffer[crcIndex];
                Increment(ref crcIndex, CircularBufferSize);
                moves++;
            }

            /* Remember the byte after the CRC */
            uint next = crcIndex;
            Increment(ref next, CircularBufferSize);

            // Grows the payload one byte at a time until the sum plus the payload count so far
            // (the lost length byte) matches the candidate checksum
            // and the byte after it looks like an STX or a valid code. The requirement on the
            // following byte keeps a chance checksum match inside the payload from fixing the
            // wrong length. The cap stops the search once requested covers STX, code, the maximum
            // payload, the checksum and the lookahead byte.
            while (((byte)(calculatedSum + moves - 2) != buffer[crcIndex] || (buffer[next] != StartOfMessage && !SyncCardMessageCodes.ValidRxMessageType(buffer[next])))
                && requested < SyncCardMessageCodes.MaxBytesInMessage(code) + 4)
            {
                /* Need to read another byte but avoid a CRC that matches the message but not the length */
                requested++;

                if (count < requested)
                {
                    uint willFetch = requested - count;
                    if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, willFetch))
                    {
                        missingVariableLengthFailures++;
                        return false;
                    }

                    count += willFetch;
                }

                /* Move */
                calculatedSum += buffer[crcIndex];
                Increment(ref crcIndex, CircularBufferSize);
                Increment(ref next, CircularBufferSize);
                moves++;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, string.Format(@"TryRecoverFromMissingLength: Completed {0} moves...", moves));
            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                DumpCircularBuffer(@"    After looking for CRC: ", buffer, readIndex, writeIndex);
            }

            if ((byte)(calculatedSum + moves - 2) == buffer[crcIndex])
            {
                /* No dropped bytes seen with next <message STX> <message type> still in the buffer */
                /* (Dropped bytes introducing a CRC 'starting early' could validate this criteria and CRC by chance. Not dealing with this yet... */
                int validLength = (moves - 2); /* stepped through STX, message code */
                traceSource.TraceEvent(TraceEventType.Information, 0, string.Format(@"TryRecoverFromMissingLength: Checksum matches! ({0:x2}) New length is {1:x2}", calculatedSum, validLength));

                /* The search above has already read the byte after the CRC */
                if (count < requested)
                {
                    uint willFetch = requested - count;
                    if (!ReadBytesAndWriteToCircularBuffer(buffer, ref writeIndex, willFetch))
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "TryRecoverFromMissingVariableLength: Failed to read in bytes.");
                        missingVariableLengthFailures++;
                        return false;
                    }

                    count += willFetch;
                }

                if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                {
                    DumpCircularBuffer("    Checksum matches: ", buffer, readIndex, writeIndex);
                }

                // The checksum matched but the next byte does not look like the start of a frame,
                // so the guessed length is not trusted.
                if (buffer[next] == StartOfMessage || SyncCardMessageCodes.ValidRxMessageType(buffer[next]))
                {
                    /* Looks like the block has framing around it */
                    /* Insert length byte after the STX and message code */
                    uint insertIndex = readIndex;
                    AddWrap(ref insertIndex, 2, CircularBufferSize);
                    InsertIntoCircularBuffer(buffer, insertIndex, (byte)validLength, writeIndex);

                    /* The CRC has moved up by one */
                    Increment(ref crcIndex, CircularBufferSize);

                    /* Move the write point past the inserted byte */
                    Increment(ref writeIndex, CircularBufferSize);

                    count += 1;
                    length = (byte)validLength;

                    if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        DumpCircularBuffer(@"    After: ", buffer, readIndex, writeIndex);
                    }

                    return true;
                }

                traceSource.TraceEvent(TraceEventType.Error, 0, @"TryRecoverFromMissingLength: Variable length: Snoop failed for " +
                    string.Format(@"Message type {0:x2}. Byte after CRC was {1:x2}", code, buffer[next]));
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, @"TryRecoverFromMissingLength: Variable length: Failed to find valid CRC. " +
                    string.Format(@"Message type {0:x2}.", code));
            }

            missingVariableLengthFailures++;
            return false;
        }

        /* Insert a byte into the circular buffer, shifting the bytes up to the write point along by one */
        private void InsertIntoCircularBuffer(byte[] buffer, uint insertIndex, byte value, uint writeIndex)
        {
            // Moves every byte from insertIndex up to writeIndex - 1 one slot forward, starting
            // from the top so nothing is overwritten before it is copied. writeIndex here is a
            // local copy, so the caller must advance its own write index afterwards. Example: with
            // insertIndex 10 and writeIndex 13, bytes 12, 11 and 10 move to 13, 12 and 11, and the
            // value goes into slot 10.
            uint source = writeIndex;
            Decrement(ref source, CircularBufferSize);
            while (source != insertIndex)
            {
                buffer[writeIndex] = buffer[source];
                Decrement(ref writeIndex, CircularBufferSize);
                Decrement(ref source, CircularBufferSize);
            }

            // The loop stops before copying the byte at insertIndex, so it is moved here before
            // being overwritten.
            buffer[writeIndex] = buffer[source];

            /* Insert new value */
            buffer[insertIndex] = value;
        }

        /// <summary>
        /// Any failure in the receive loop closes the link. The exception is rethrown only when
        /// unhandled exceptions are set to end the process.
        /// </summary>
        private void ReceiverThread()
        {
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

        /* Increment will wrap */
        private static void Increment(ref uint index, uint size)
        {
            index++;
            // Wraps to 0 after the last slot. Example: 255 + 1 gives 256 % 256 = 0.
            index %= size;
        }

        /* Decrement will wrap */
        private static void Decrement(ref uint index, uint size)
        {
            // Relies on unsigned wraparound: 0 - 1 gives 4294967295, and 4294967295 % 256 = 255.
            // This only lands on the last slot because 256 divides 2^32, so the size must stay a
            // power of two.
            index--;
            index %= size;
        }

        /* Add will wrap */
        private static void AddWrap(ref uint index, uint amount, uint size)
        {
            // Example: 254 + 4 gives 258 % 256 = 2.
            index += amount;
            index %= size;
        }

        /// <summary>
        /// The handler receives a pooled message and becomes responsible for it.
        /// </summary>
        public delegate void RxMessageHandler(SyncCardRxMessage rxMessage);
    }
}
