using System;
using System.Diagnostics;
using System.Threading;
using FTD2XX_NET;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    /// <summary>
    ///     Represents a connection to a Sync Card
    /// </summary>
    internal sealed class SymbolTableBuilderType : PRIRORA.SerialFramework.Connection
    {
        #region Constants

        /// <summary>
        /// Upper bound on how long a caller of ViewGroup blocks for a reply before giving up and
        /// returning null.
        /// </summary>
        private const int ReplyTimeout = 1000; // milliseconds

        #endregion

        #region Public Delegates

        /// <summary>
        ///     Signature for a Rx message handler
        /// </summary>
        /// <param name="rxMessage"> Message </param>
        public delegate void ControlBuilderType(PRIRORA.SyncCard.SyncCardRxMessage rxMessage);

        #endregion

        #region Constructors

        /// <summary>
        ///     Builds an SyncCardConnection
        /// </summary>
        /// <param name="parentName"> Name of the parent object </param>
        public SymbolTableBuilderType(string parentName) : base(parentName, new PRIRORA.FtdiComms.FtdiCommsDriver())
        {
            // Starts with expectedReplyCode at 0, so no received message is taken as a reply until
            // ViewGroup sets a code.
            ClearRxEvent();
            var receiverThread = new Thread(ReceiverThreadMain);
            {
                // Background so a receiver blocked on rxEvent cannot keep the process alive at
                // exit.
                receiverThread.IsBackground = true;
                receiverThread.Name = "Sync Card Rx Thread";
                this.receiverThread = receiverThread;
            }
            ThreadManager.Add(this.receiverThread);
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Trace source for the connection
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SyncCardConnection", true);

        /// <summary>
        ///     Gets the communications driver
        /// </summary>
        private PRIRORA.FtdiComms.FtdiCommsDriver FtdiDriver => CommsDriver as PRIRORA.FtdiComms.FtdiCommsDriver;

        #endregion

        #region Public methods

        /// <summary>
        ///     Prints the connection to the Console
        /// </summary>
        /// <param name="preamble"> Preamble to preceed each line </param>
        public override void Show(string preamble)
        {
            base.Show(preamble);
            var device = FtdiDriver.FtdiDevice;
            Console.WriteLine("{0}FTDI Device: {1}", preamble, device == null ? "Null" : device.ToString());
            Console.WriteLine("{0}Firmware Update Mode: {1}", preamble, firmwareUpdateMode);
            Console.WriteLine("{0}Message Handlers:", preamble);
            foreach (var item in rxMessageHandlers)
            {
                Console.WriteLine("{0}  Message Code: {1:X} Handler: {2}", preamble, item.Key, item.Value.Method);
            }
        }

        /// <summary>
        ///     Register a handler for a specific incoming message code
        /// </summary>
        /// <param name="code"> Message code </param>
        /// <param name="handler"> Handler </param>
        public void BuildImage(byte code, ControlBuilderType handler)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}", handler.Method.ToString(), code);
            // Dictionary.Add throws if a handler is already registered for this code, so each code
            // may have only one handler.
            rxMessageHandlers.Add(code, handler);
        }

        /// <summary>
        ///     Start ignoring incoming messages and start handling bytes as firmware update
        /// </summary>
        public void RegisterReference()
        {
            firmwareUpdateMode = true;
        }

        /// <summary>
        ///     Start handling incoming messages
        /// </summary>
        public void PublishQueue()
        {
            firmwareUpdateMode = false;
        }

        /// <summary>
        ///     True in firmware update mode
        /// </summary>
        public bool PrintPage => firmwareUpdateMode;

        /// <summary>
        ///     Opens the FTDI device connection
        /// </summary>
        /// <returns> true on successful opening </returns>
        public override bool Open()
        {
            // The FTDI lock is held for the whole setup so reads on the receiver thread cannot
            // reach the device before baud rate, flow control and the event are in place.
            lock (FtdiDriver.FtdiLock)
            {
                if (!base.Open())
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Open: Open failed.");
                    return false;
                }
                try
                {
                    var ftStatus = FtdiDriver.FtdiDevice.SetBaudRate(115200);
                    if (ftStatus != FTDI.FT_STATUS.FT_OK)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Open: Failed to set Baud rate: " + ftStatus);
                        FtdiDriver.DropFtdiDevice();
                        return false;
                    }
                    // Hardware RTS/CTS flow control; 0x11 and 0x13 are the XON and XOFF characters
                    // the call requires even though they are unused in this mode.
                    ftStatus = FtdiDriver.FtdiDevice.SetFlowControl(FTDI.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS, 0x11, 0x13);
                    if (ftStatus != FTDI.FT_STATUS.FT_OK)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            "Open: Failed to set flow control: " + ftStatus);
                        FtdiDriver.DropFtdiDevice();
                        return false;
                    }
                    // Created once and reused on later opens, since the receiver thread waits on
                    // this same event object.
                    if (rxEvent == null)
                    {
                        rxEvent = new AutoResetEvent(false);
                    }
                    //Set receive event to allow wait for bytes available
                    ftStatus = FtdiDriver.FtdiDevice.SetEventNotification(FTDI.FT_EVENTS.FT_EVENT_RXCHAR, rxEvent);
                    // Failure here is only traced, not fatal, but WaitAndReadBytes then depends on
                    // the event being signalled some other way.
                    if (ftStatus != FTDI.FT_STATUS.FT_OK)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            "Open: SetEventNotification returned status {0}", ftStatus);
                    }

                    // A thread can only be started once, so a reopen after Close reuses the
                    // running thread, or replaces one that has finished.
                    if (!receiverThread.IsAlive)
                    {
                        if ((receiverThread.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
                        {
                            receiverThread = new Thread(ReceiverThreadMain) { IsBackground = true, Name = "Sync Card Rx Thread" };
                            ThreadManager.Add(receiverThread);
                        }
                        receiverThread.Start();
                    }
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Open: Exception: " + ex.Message);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                    FtdiDriver.DropFtdiDevice();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        ///     Sends a message to the Sync Card and waits for the reply
        /// </summary>
        /// <param name="txMessage"> Message </param>
        /// <returns> true on success </returns>
        public bool ChangeNode(PRIRORA.SyncCard.SyncCardTxMessage txMessage)
        {
            var message = ViewGroup(txMessage, 255);
            // Code 255 is the general acknowledgement; a first payload byte of 0 means success.
            bool result = message != null && message.PayloadBuffer[0] == 0;
            if (message != null)
            {
                PRIRORA.SyncCard.SyncCardRxMessage.Return(message);
            }
            return result;
        }

        /// <summary>
        ///     Sends a message to the Sync Card and waits for the reply
        /// </summary>
        /// <param name="txMessage"> Message </param>
        /// <param name="replyCode"> Code of the message to wait for </param>
        /// <returns> Sync Card message </returns>
        public PRIRORA.SyncCard.SyncCardRxMessage ViewGroup(PRIRORA.SyncCard.SyncCardTxMessage txMessage, byte replyCode)
        {
            if (!ConnectionOpen())
            {
                return null;
            }
            try
            {
                // Serialises commands so only one reply is awaited at a time, since
                // expectedReplyCode and replyMessage are single shared slots.
                lock (sendLock)
                {
                    // Set before sending so a reply arriving straight after Send is already
                    // matched by the receiver thread.
                    replyReceived.Reset();
                    expectedReplyCode = replyCode;
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Sending message {0}", txMessage.ToString());
                    if (!Send(txMessage))
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Unable to send message");
                        ClearRxEvent();
                        return null;
                    }
                    traceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "SendMessageWaitReply: Waiting for return message code 0x{0:x2}", replyCode);
                    if (replyReceived.WaitOne(ReplyTimeout))
                    {
                        // HandleRxMessage also accepts code 255 while any reply is pending, so the
                        // code must be checked again here.
                        if (replyMessage.Code != replyCode)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                "SendMessageWaitReply: Got unexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}",
                                replyMessage, replyCode, replyMessage.Code);
                            Console.WriteLine("{0}", Environment.StackTrace);
                            // Returns a mismatched reply to the pool; a matching reply is handed
                            // to the caller without being returned.
                            PRIRORA.SyncCard.SyncCardRxMessage.Return(replyMessage);
                            return null;
                        }
                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Got return message {0}", replyMessage.ToString());
                        return replyMessage;
                    }
                    traceSource.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}", replyCode);
                    ClearRxEvent();
                    return null;
                }
            }
            catch (Exception ex)
            {
                // If the connection is already closed, the exception comes from the shutdown and
                // is swallowed.
                if (ConnectionOpen())
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "SendMessageWaitReply: Send to Sync Card failed: " + ex.Message);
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

        #region Private Methods

        /// <summary>
        ///     Gets the number of bytes available to read
        /// </summary>
        /// <param name="bytesAvailable"> Number of bytes available </param>
        /// <returns> true on success </returns>
        private bool GetBytesAvailable(out uint bytesAvailable)
        {
            bytesAvailable = default(uint);
            FTDI.FT_STATUS ftStatus;
            lock (FtdiDriver.FtdiLock)
            {
                if (!ConnectionOpen())
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "GetBytesAvailable: Failed to get number of bytes available to read as the connection has closed.");
                    return false;
                }
                ftStatus = FtdiDriver.FtdiDevice.GetRxBytesAvailable(ref bytesAvailable);
            }
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "GetBytesAvailable: Failed to get number of bytes available to read (error " + ftStatus + ")");
                // A failed status query is taken as a lost device, so the connection is closed; a
                // failed read is not.
                Close();
                return false;
            }
            return true;
        }

        /// <summary>
        ///     Reads count number of bytes
        /// </summary>
        /// <param name="data"> Output array </param>
        /// <param name="count"> Number of bytes to be read </param>
        /// <param name="numBytesRead"> Number of bytes read </param>
        /// <returns> true on success </returns>
        private bool ReadBytes(byte[] data, uint count, out uint numBytesRead)
        {
            numBytesRead = default(uint);
            FTDI.FT_STATUS ftStatus;
            lock (FtdiDriver.FtdiLock)
            {
                if (!ConnectionOpen())
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ReadBytes: Failed to read data as the connection has closed.");
                    return false;
                }
                ftStatus = FtdiDriver.FtdiDevice.Read(data, count, ref numBytesRead);
            }
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ReadBytes: Failed to read data (error " + ftStatus + ")");
                return false;
            }
            return true;
        }

        /// <summary>
        ///     Reads count bytes. Does not return until all bytes read.
        /// </summary>
        /// <param name="data"> Output data array </param>
        /// <param name="count"> Number of bytes to be read </param>
        /// <returns> true on success </returns>
        private bool WaitAndReadBytes(byte[] data, uint count)
        {
            uint availableBytes = 0;
            // Wait for available bytes
            while (availableBytes < count)
            {
                if (!GetBytesAvailable(out availableBytes))
                {
                    return false;
                }
                if (availableBytes < count)
                {
                    // Blocks until the driver signals new characters; there is no timeout, so the
                    // thread waits as long as the card is silent.
                    rxEvent.WaitOne();
                }
            }
            var ok = ReadBytes(data, count, out uint numBytesRead);
            if (!ok)
            {
                return false;
            }
            if (numBytesRead != count)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ReadBytes: Asked for {0} but got {1}", count, numBytesRead);
                return false;
            }
            return true;
        }

        /// <summary>
        ///     Read count bytes from the FTDI buffer into the circular buffer
        /// </summary>
        /// <param name="circularBuffer"> Buffer for data read from the Sync Card </param>
        /// <param name="insertIndex"> Offset into circularBuffer </param>
        /// <param name="count"> Number of bytes to read </param>
        /// <returns> true on success </returns>
        private bool ReadIntoCircularBuffer(byte[] circularBuffer, ref uint insertIndex, uint count)
        {
            // 256 is enough because a single read is at most the 3-byte header or a payload of up
            // to 255 bytes plus the CRC byte.
            var buffer = new byte[256];
            if (!WaitAndReadBytes(buffer, count))
            {
                return false;
            }
            for (uint index = 0; index < count; index++)
            {
                circularBuffer[insertIndex] = buffer[index];
                // The ring is 256 bytes, the same as the largest message, so a full message never
                // overwrites itself.
                IncrementWithWrap(ref insertIndex, 256);
            }
            return true;
        }

        /// <summary>
        ///     Copies from the circular buffer to a flat buffer
        /// </summary>
        /// <param name="circularBuffer"> Circular buffer source </param>
        /// <param name="offset"> Offset into circular buffer </param>
        /// <param name="destination"> Destination flat buffer </param>
        /// <param name="count"> Number of bytes to copy </param>
        private void CopyFromCircularBuffer(byte[] circularBuffer, uint offset, byte[] destination, uint count)
        {
            for (uint index = 0; index < count; index++)
            {
                destination[index] = circularBuffer[offset];
                IncrementWithWrap(ref offset, 256);
            }
        }

        /// <summary>
        ///     Check that the message at offset in the circular buffer is valid
        /// </summary>
        /// <param name="circularBuffer"> Circular buffer source </param>
        /// <param name="offset"> Offset into circularBuffer </param>
        /// <param name="pduLength"> Length of PDU </param>
        /// <returns> true on valid header, false on invalid header </returns>
        private bool ValidHeaderInCircularBuffer(byte[] circularBuffer, uint offset, out uint pduLength)
        {
            pduLength = default(uint);
            // Every message starts with byte 2, followed by a type byte and a payload length byte.
            if (circularBuffer[offset] != 2)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "ValidHeaderInCircularBuffer: Invalid start code.");
                return false;
            }
            IncrementWithWrap(ref offset, 256);
            var messageType = circularBuffer[offset];
            if (!PRIRORA.SyncCard.SyncCardMessageCodes.ValidRxMessageType(messageType))
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "ValidHeaderInCircularBuffer: Invalid data type {0:x2}", messageType);
                return false;
            }
            IncrementWithWrap(ref offset, 256);
            // The length counts the payload only; one CRC byte follows it.
            pduLength = circularBuffer[offset];
            if (!PRIRORA.SyncCard.SyncCardMessageCodes.ValidRxMessageDataCount(messageType, circularBuffer[offset]))
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}", pduLength, messageType);
                return false;
            }
            return true;
        }

        /// <summary>
        ///     Create a message from the message at offset in the circular buffer
        /// </summary>
        /// <param name="circularBuffer"> Message circular buffer </param>
        /// <param name="offset"> Offset to message </param>
        /// <param name="message"> Output </param>
        /// <returns> false if error extracting a message </returns>
        private bool CreateMessageFromCircularBuffer(byte[] circularBuffer, uint offset, out PRIRORA.SyncCard.SyncCardRxMessage message)
        {
            message = PRIRORA.SyncCard.SyncCardRxMessage.Allocate();
            CopyFromCircularBuffer(circularBuffer, offset, message.HeaderBuffer, 3);
            AddWithWrap(ref offset, 3, 256);
            // Copies the payload plus the trailing CRC byte so CheckCrc can verify it.
            CopyFromCircularBuffer(circularBuffer, offset, message.PayloadBuffer, message.PayloadLength + 1);
            if (!message.CheckCrc())
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CreateMessageFromCircularBuffer: Message failed CRC. Message type {0:x2} length {1}", message.Code, message.PayloadLength);
                PRIRORA.SyncCard.SyncCardRxMessage.Return(message);
                message = null;
                return false;
            }
            return true;
        }

        /// <summary>
        ///     Handle a received message
        /// </summary>
        /// <param name="message"> Message </param>
        private void HandleRxMessage(PRIRORA.SyncCard.SyncCardRxMessage message)
        {
            // Code 255 is accepted as a reply to any pending command, as the card can answer with
            // a general acknowledgement or error in place of the expected code.
            if (message.Code == expectedReplyCode || (expectedReplyCode != 0 && message.Code == 255))
            {
                // Clears the expectation so a second matching message goes to the handlers rather
                // than overwriting replyMessage.
                ClearRxEvent();
                replyMessage = message;
                replyReceived.Set();
                return;
            }
            if (!firmwareUpdateMode)
            {
                // 0x90 messages are not traced, so frequent traffic of that code does not fill the
                // verbose log.
                if (message.Code != 0x90)
                {
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "HandleRxMessage: Handle message {0}", message);
                }
                if (rxMessageHandlers.ContainsKey(message.Code))
                {
                    var handler = rxMessageHandlers[message.Code];
                    if (handler != null)
                    {
                        try
                        {
                            // The handler keeps the message and is not followed by Return here,
                            // unlike the unhandled paths.
                            handler(message);
                        }
                        catch (Exception ex)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                "HandleRxMessage: Handler failed with {0}", ex);
                            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                            {
                                throw;
                            }
                        }
                    }
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        "HandleRxMessage: Unexpected message code: 0x{0:x2}", message.Code);
                    PRIRORA.SyncCard.SyncCardRxMessage.Return(message);
                    return;
                }
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update", message.Code);
                PRIRORA.SyncCard.SyncCardRxMessage.Return(message);
            }
        }

        /// <summary>
        ///     Buffers receive bytes and handles valid messages
        /// </summary>
        private void ReceiveLoop()
        {
            // Used as a 256-byte ring; insertIndex and extractIndex wrap at 256 and bytesInBuffer
            // counts unread bytes between them.
            var flatBuffer = new byte[256];
            uint bytesInBuffer = 0;
            uint insertIndex = 0;
            uint extractIndex = 0;
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                uint bytesRequired;
                // Need at least 3 bytes for a header
                if (bytesInBuffer < 3)
                {
                    bytesRequired = 3 - bytesInBuffer;
                    if (!ReadIntoCircularBuffer(flatBuffer, ref insertIndex, bytesRequired))
                    {
                        break;
                    }
                    bytesInBuffer += bytesRequired;
                }
                // On a bad header, only one byte is dropped and the scan goes on from the next
                // one, so the stream can resync after noise.
                if (!ValidHeaderInCircularBuffer(flatBuffer, extractIndex, out uint pduLength))
                {
                    IncrementWithWrap(ref extractIndex, 256);
                    bytesInBuffer--;
                    continue;
                }
                // The header, payload and CRC byte, less what is already buffered. For example,
                // a length of 4 gives a full message of 3 + 4 + 1 = 8.
                bytesRequired = 3 + pduLength + 1;
                if (bytesInBuffer < bytesRequired)
                {
                    bytesRequired -= bytesInBuffer;
                    if (!ReadIntoCircularBuffer(flatBuffer, ref insertIndex, bytesRequired))
                    {
                        break;
                    }
                    bytesInBuffer += bytesRequired;
                }
                if (!CreateMessageFromCircularBuffer(flatBuffer, extractIndex, out PRIRORA.SyncCard.SyncCardRxMessage message))
                {
                    // A CRC failure also drops just one byte, since the start byte may have been a
                    // false match inside other data.
                    IncrementWithWrap(ref extractIndex, 256);
                    bytesInBuffer--;
                    continue;
                }
                HandleRxMessage(message);
                // Header (3) + payload + CRC (1) gives the total size of the message now consumed.
                pduLength = 3 + 1 + pduLength;
                AddWithWrap(ref extractIndex, pduLength, 256);
                bytesInBuffer -= pduLength;
            }
        }

        /// <summary>
        ///     Reads PDU's from the Sync Card
        /// </summary>
        private void ReceiverThreadMain()
        {
            // Registers the running thread itself; the constructor added the Thread object before
            // it started.
            ThreadManager.Add();
            try
            {
                ReceiveLoop();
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
                catch (Exception ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "ReceiverThread: Trying to close after error failed because: {0}", ex);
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

        //Methods

        /// <summary>
        ///     Increment index by one with wrap
        /// </summary>
        /// <param name="index"> Index to be incremented </param>
        /// <param name="wrap"> Wrap number </param>
        private static void IncrementWithWrap(ref uint index, uint wrap)
        {
            index += 1;
            index = index % wrap;
        }

        /// <summary>
        ///     Increment index with wrap
        /// </summary>
        /// <param name="index"> Index </param>
        /// <param name="amount"> Amount to increment by </param>
        /// <param name="wrap"> Wrap number </param>
        private static void AddWithWrap(ref uint index, uint amount, uint wrap)
        {
            index += amount;
            index = index % wrap;
        }

        /// <summary>
        ///     Mark Rx event variables as unused
        /// </summary>
        private void ClearRxEvent()
        {
            // 0 means no reply is expected; with it, code 255 is not taken as a reply.
            expectedReplyCode = 0;
        }

        private readonly object sendLock = new object();
        private readonly EventWaitHandle replyReceived = new AutoResetEvent(false);
        private readonly System.Collections.Generic.Dictionary<byte, ControlBuilderType> rxMessageHandlers = new System.Collections.Generic.Dictionary<byte, ControlBuilderType>();
        private uint expectedReplyCode;
        private PRIRORA.SyncCard.SyncCardRxMessage replyMessage;
        private Thread receiverThread;
        private AutoResetEvent rxEvent;
        private bool firmwareUpdateMode;

        #endregion
    }
}
