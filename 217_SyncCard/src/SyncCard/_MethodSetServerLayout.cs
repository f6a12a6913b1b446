using FTD2XX_NET;
using PRIRORA.SerialFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace SyncCard
{
    /// <summary>
    /// A connection to a sync card through an FTDI USB device.
    /// </summary>
    internal sealed class MethodSetServerLayout : AddinScopeServerLayout
    {
        /// <summary>
        /// A handler for a message from the sync card.
        /// </summary>
        /// <param name="rxMessage">The message.</param>
        /// Handlers are invoked from the receiver thread.
        public delegate void ComponentTokenServerLayout(LineTreeServerLayout rxMessage);

        /// <summary>
        /// Time to wait for a reply, in milliseconds.
        /// </summary>
        private const int TransactionMillisecondTimeout = 1000;
        /// <summary>
        /// Zero in expectedReplyCode means no sender is waiting, so zero can never be used as a
        /// real reply code.
        /// </summary>
        private const uint NoReply = 0u;

        /// <summary>
        /// Logger for main code.
        /// </summary>
        private static readonly SeverityTraceSource Log =
             new SeverityTraceSource("SyncCardConnection", true);

        /// <summary>
        /// We are communicating with a FTD2xx USB device.
        /// </summary>
        private PRIRORA.FtdiComms.MemoryFactory FtdiPort
        {
            // Null if the base port is not an FtdiComms.MemoryFactory; every member below
            // dereferences it without a check.
            get { return CheckMenuItem as PRIRORA.FtdiComms.MemoryFactory; }
        }

        /// <inheritdoc />
        public override void AttachNode(string indent)
        {
            base.AttachNode(indent);

            FTDI device = FtdiPort.FtdiDevice;
            Console.WriteLine("{0}FTDI Device: {1}", indent, device == null ? "Null" : device.ToString());
            Console.WriteLine("{0}Firmware Update Mode: {1}", indent, firmwareUpdateMode);
            Console.WriteLine("{0}Message Handlers:", indent);
            foreach (var handler in rxMessageHandlers)
                Console.WriteLine("{0}  Message Code: {1:X} Handler: {2}", indent, handler.Key, handler.Value.Method);
        }

        #region Fields

        /// <summary>
        /// Serializes sending messages that wait for a reply.
        /// </summary>
        private readonly object sendLock = new object();

        /// <summary>
        /// The message code of the reply we are waiting for or 0 for no reply.
        /// </summary>
        private uint expectedReplyCode;

        /// <summary>
        /// The reply received from the sync card.
        /// </summary>
        private LineTreeServerLayout replyMessage;

        /// <summary>
        /// Keyed by message code; only one handler per code, and handlers run on the receiver
        /// thread.
        /// </summary>
        private readonly Dictionary<byte, ComponentTokenServerLayout> rxMessageHandlers = new Dictionary<byte, ComponentTokenServerLayout>();

        /// <summary>
        /// Set when the driver has sent the reply to a command we sent.
        /// </summary>
        private readonly EventWaitHandle replyReceived = new AutoResetEvent(false);

        /// <summary>
        /// The receiver thread.
        /// </summary>
        private Thread receiverThread;

        /// <summary>
        /// Indicates available data from the driver.
        /// </summary>
        private AutoResetEvent rxEvent;

        /// <summary>
        /// We are updating sync card firmware so the main process is not running.
        /// </summary>
        private bool firmwareUpdateMode;

        #endregion Fields

        /// <summary>
        /// Creates a sync card connection.
        /// </summary>
        /// <param name="name">The name of the connection.</param>
        public MethodSetServerLayout(string name)
            : base(name, new PRIRORA.FtdiComms.MemoryFactory())
        {
            // Starts with no expected reply so that early messages are routed to handlers rather
            // than treated as replies.
            PrepareForReply();

            Thread thread = new Thread(ReceiverThread);
            thread.IsBackground = true;
            thread.Name = "Sync Card Rx Thread";
            receiverThread = thread;

            // The thread is created here and started on the first successful open; an open after
            // it has ended replaces it.
            Utils.ToolbarEventArgsServerLayout.UncheckMethod(receiverThread);
        }

        /// <summary>
        /// Whether the firmware update mode is active.
        /// </summary>
        public bool BatchBuildIcon
        {
            get { return firmwareUpdateMode; }
        }

        public void CloseFunction()
        {
            firmwareUpdateMode = true;
        }

        public void ExitPlugin()
        {
            firmwareUpdateMode = false;
        }


        /// <summary>
        /// Configure the port for our protocol and start the receiver thread.
        /// </summary>
        /// <returns><c>True</c> => success; <c>false</c> => failed to open.</returns>
        public override bool SortReference()
        {
            // Port configuration shares the driver lock with reads so the receiver thread never
            // reads from a half-configured device.
            lock (FtdiPort.CleanAddin)
            {
                if (!base.SortReference())
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Open: Open failed.");
                    return false;

                }   // if (!base.Open())

                try
                {
                    FTDI.FT_STATUS status = FtdiPort.FtdiDevice.SetBaudRate(115200);
                    if (status != FTDI.FT_STATUS.FT_OK)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "Open: Failed to set Baud rate: " + status);
                        // Any configuration failure closes the port again, so a false return never
                        // leaves it open.
                        FtdiPort.AttachNode();
                        return false;
                    }

                    // 0x11 and 0x13 are the standard XON and XOFF characters; the driver requires
                    // them even though RTS/CTS flow control is selected.
                    status = FtdiPort.FtdiDevice.SetFlowControl(FTDI.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS, 0x11, 0x13);
                    if (status != FTDI.FT_STATUS.FT_OK)
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "Open: Failed to set flow control: " + status);
                        FtdiPort.AttachNode();
                        return false;
                    }

                    // The event is kept across reopen because the receiver thread may already be
                    // waiting on it.
                    if (rxEvent == null)  // If first time open
                        rxEvent = new AutoResetEvent(false);
                    status = FtdiPort.FtdiDevice.SetEventNotification(FTDI.FT_EVENTS.FT_EVENT_RXCHAR, rxEvent);
                    if (status != FTDI.FT_STATUS.FT_OK)
                        Log.TraceEvent(TraceEventType.Error, 0, "Open: SetEventNotification returned status {0}", status);
                    // A failed event notification is only logged; the receiver then relies on data
                    // arriving before it waits.
                    if (!receiverThread.IsAlive)
                    {
                        if ((receiverThread.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
                        {
                            receiverThread = new Thread(ReceiverThread) { IsBackground = true, Name = "Sync Card Rx Thread" };
                            Utils.ToolbarEventArgsServerLayout.UncheckMethod(receiverThread);
                        }
                        receiverThread.Start();
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Open: Exception: " + ex.Message);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;

                    FtdiPort.AttachNode();
                    return false;
                }
            }   // lock (FtdiPort.CleanAddin)

            return true;

        }   // Open

        /// <summary>
        /// Adds a handler for received messages with the given code.
        /// </summary>
        /// <param name="messageCode">The message code.</param>
        /// <param name="handler">The rx message handler.</param>
        public void AttachContext(byte messageCode, ComponentTokenServerLayout handler)
        {
            Log.TraceEvent(TraceEventType.Verbose, 0, "AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}",
              handler.Method.ToString(), messageCode);
            // Dictionary.Add throws if a handler is already registered for this code.
            rxMessageHandlers.Add(messageCode, handler);
        }

        /// <summary>
        /// Changes the gpi output.
        /// </summary>
        /// <returns><c>true</c> if the gpi output type was changed successfully, <c>false</c> otherwise.</returns>
        public bool ChangeGroup(EditorSetServerLayout message)
        {
            // 0xff is the status reply code; a first payload byte of zero means the card accepted
            // the change.
            var reply = QuoteAddin(message, 0xff);
            if (reply == null)
                return false;

            // The caller owns the reply, so it goes back to the pool once read.
            bool accepted = reply.UnregisterAspect[0] == 0;
            LineTreeServerLayout.DeployAspect(reply);
            return accepted;
        }

        /// <summary>
        /// Send a message to the sync card and wait for the reply.
        /// </summary>
        /// <param name="message">The message to send.</param>
        /// <param name="replyCode">The message code of the expected reply.</param>
        /// <returns>If failed, <c>null</c>; if successful, the reply received from the card.</returns>
        public LineTreeServerLayout QuoteAddin(EditorSetServerLayout message, byte replyCode)
        {
            if (!base.NavigateDialog())
                return null;

            try
            {
                lock (sendLock)
                {
                    // The expected code is set before sending, so a reply that arrives at once is
                    // still recognised by the receiver thread. A signal left by a late reply is
                    // cleared first.
                    replyReceived.Reset();
                    expectedReplyCode = replyCode;

                    Log.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Sending message {0}",
                        message.ToString());

                    if (!base.CopyEmulator(message))
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Unable to send message");
                        PrepareForReply();
                        return null;

                    }   // if (!base.Send(message))

                    // Wait for the reply.
                    Log.TraceEvent(TraceEventType.Verbose, 0,
                        "SendMessageWaitReply: Waiting for return message code 0x{0:x2}", replyCode);

                    // The receiver clears expectedReplyCode before signalling, so a late reply
                    // after a timeout is passed to handlers instead.
                    if (replyReceived.WaitOne(TransactionMillisecondTimeout))  // This means we are getting a reply
                    {
                        // A 0xff status reply is also accepted by the receiver while waiting, so a
                        // status can arrive here in place of the requested code and is released as
                        // a failure.
                        if (replyMessage.NavigateMethod != replyCode)
                        {
                            Log.TraceEvent(TraceEventType.Error, 0,
                                "SendMessageWaitReply: Got unexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}",
                                replyMessage, replyCode, replyMessage.NavigateMethod);
                            Console.WriteLine("{0}", Environment.StackTrace);
                            LineTreeServerLayout.DeployAspect(replyMessage);
                            return null;

                        }   // if (replyMessage.NavigateMethod != replyCode)

                        // We've got it.
                        Log.TraceEvent(TraceEventType.Verbose, 0, "SendMessageWaitReply: Got return message {0}", replyMessage);
                        return replyMessage;
                    }

                    // On timeout expectedReplyCode is cleared, so a reply that arrives later goes
                    // to the handlers.
                    PrepareForReply();
                    Log.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}", replyCode);
                }   // lock (sendLock)
            }
            catch (Exception ex)
            {
                PrepareForReply();
                // The exception is only reported if the port is still open; an exception after
                // close returns null quietly.
                if (base.NavigateDialog())
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "SendMessageWaitReply: Send to Sync Card failed: " + ex.Message);
                    CleanAddin();
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
            }

            return null;

        }   // SendMessageWaitReply

        /// <summary>
        /// Retrieves the number of characters in the rx queue.
        /// </summary>
        /// <param name="bytesAvailable">If successful, the number of characters available to read.</param>
        /// <returns><c>true</c> if the bytes available were returned successfully, <c>false</c> otherwise.</returns>
        private bool GetBytesAvailable(out uint bytesAvailable)
        {
            bytesAvailable = 0;
            FTDI.FT_STATUS status;

            lock (FtdiPort.CleanAddin)
            {
                if (!base.NavigateDialog())
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "GetBytesAvailable: Failed to get number of bytes available to read as the connection has closed.");
                    return false;

                }

                status = FtdiPort.FtdiDevice.GetRxBytesAvailable(ref bytesAvailable);

            }   // lock (FtdiPort.CleanAddin)

            if (status != FTDI.FT_STATUS.FT_OK)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetBytesAvailable: Failed to get number of bytes available to read (error " + status + ")");
                // A failed status query closes the connection, which makes ReceiveMessages stop
                // the receiver loop.
                CleanAddin();
                return false;

            }   // if (status != FTDI.FT_STATUS.FT_OK)

            return true;

        }   // GetBytesAvailable

        /// <summary>
        /// Reads the specified number of bytes from the port into the buffer.
        /// </summary>
        /// <param name="buffer">The buffer to read the bytes into.</param>
        /// <param name="count">The number of bytes to read.</param>
        /// <param name="bytesRead">If successful, the number of bytes read.</param>
        /// <returns><c>true</c> if the bytes were successfully read, <c>false</c> otherwise.</returns>
        private bool ReadBytes(byte[] buffer, uint count, out uint bytesRead)
        {
            bytesRead = 0;
            FTDI.FT_STATUS status;
            lock (FtdiPort.CleanAddin)
            {
                if (!base.NavigateDialog())
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "ReadBytes: Failed to read data as the connection has closed.");
                    return false;

                }

                status = FtdiPort.FtdiDevice.Read(buffer, count, ref bytesRead);

            }   // lock (FtdiPort.CleanAddin)

            if (status != FTDI.FT_STATUS.FT_OK)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ReadBytes: Failed to read data (error " + status + ")");
                return false;

            }   // if (status != FTDI.FT_STATUS.FT_OK)

            return true;

        }   // ReadBytes

        /// <summary>
        /// Read the requested number of characters from the FTDI driver.
        /// </summary>
        /// <param name="buffer">The buffer to read into</param>
        /// <param name="count">Number of bytes to read</param>
        /// <returns><c>true</c> = success, <c>false</c> = failure.</returns>
        private bool ReadRequestedBytes(byte[] buffer, uint count)
        {
            // Wait for the requested amount of data to become available.
            uint available = 0;
            // Blocks until at least count bytes are queued; with no data and no close, this waits
            // indefinitely on rxEvent.
            while (available < count)
            {
                if (!GetBytesAvailable(out available))
                    return false;

                if (available < count)
                    rxEvent.WaitOne();
            }

            uint bytesRead;
            bool success = ReadBytes(buffer, count, out bytesRead);
            if (!success)
                return false;

            if (bytesRead != count)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ReadBytes: Asked for {0} but got {1}", count, bytesRead);
                return false;
            }

            return true;
        }

        private bool FillCircularBuffer(byte[] circularBuffer, ref uint head, uint count)
        {
            // The staging buffer is 256 bytes, so count must never exceed 256.
            byte[] buffer = new byte[256];
            if (!ReadRequestedBytes(buffer, count))
                return false;
            for (uint i = 0; i < count; i++)
            {
                circularBuffer[head] = buffer[i];
                // Writes wrap at 256; callers never ask for more than the free space, because a
                // message is at most 3 header bytes, a 255-byte payload and a CRC byte, 259 bytes
                // in all.
                IncrementIndex(ref head, 256);
            }
            return true;
        }

        /// <summary>
        /// Reads count bytes starting at tail without moving the caller's tail, so a failed parse
        /// can retry from the next byte.
        /// </summary>
        private void CopyFromCircularBuffer(byte[] circularBuffer, uint tail, byte[] destination, uint count)
        {
            for (int i = 0; i < count; i++)
            {
                destination[i] = circularBuffer[tail];
                IncrementIndex(ref tail, 256);
            }
        }

        private bool ValidHeaderInCircularBuffer(byte[] circularBuffer, uint tail, out uint payloadLength)
        {
            payloadLength = 0;
            // A frame is a start byte of 2, then a data type byte, then a payload length byte;
            // only the start byte and type are checked before the length is trusted.
            if (circularBuffer[tail] != 2)
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "ValidHeaderInCircularBuffer: Invalid start code.");
                return false;
            }

            IncrementIndex(ref tail, 256);
            byte dataType = circularBuffer[tail];
            if (!ConditionEditorServerLayout.FreeNode(dataType))
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "ValidHeaderInCircularBuffer: Invalid data type {0:x2}", dataType);
                return false;
            }

            IncrementIndex(ref tail, 256);
            payloadLength = circularBuffer[tail];
            if (!ConditionEditorServerLayout.BuildDomain(dataType, circularBuffer[tail]))
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}",
                    payloadLength, dataType);
                return false;
            }

            return true;
        }

        private bool CreateMessageFromCircularBuffer(byte[] circularBuffer, uint tail, out LineTreeServerLayout message)
        {
            message = LineTreeServerLayout.ProcessTextFile();
            // The 3 header bytes are copied first, then the payload plus its trailing CRC byte,
            // which is ExitComponent + 1 bytes.
            CopyFromCircularBuffer(circularBuffer, tail, message.NavigateStream, 3u);
            AdvanceIndex(ref tail, 3u, 256);
            CopyFromCircularBuffer(circularBuffer, tail, message.UnregisterAspect, message.ExitComponent + 1u);

            // Check the CRC.
            if (!message.SplitAspect())
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                  "CreateMessageFromCircularBuffer: Message failed CRC. Message type {0:x2} length {1}", message.NavigateMethod, message.ExitComponent);
                LineTreeServerLayout.DeployAspect(message);
                message = null;
                return false;
            }
            return true;
        }

        private void HandleRxMessage(LineTreeServerLayout message)
        {
            // A 0xff status is accepted as the reply only while a sender is waiting; when the wait
            // code is zero, a message with code zero would also match.
            if (message.NavigateMethod == expectedReplyCode ||
              (expectedReplyCode != 0 && message.NavigateMethod == 0xff))
            {
                // The driver has successfully got our command to the sync card and returned the status.

                // Tell the sending thread that the reply has been received.
                PrepareForReply();
                // The expected code is cleared before the reply is stored and signalled, so any
                // further message with the same code goes to the handlers.
                replyMessage = message;

                // Allow the other thread to process this message.
                replyReceived.Set();
            }
            else
            {
                // Not a status return.
                if (!firmwareUpdateMode)  // If the application is running
                {
                    // Code 0x90 arrives on every regular autotest, so it is left out of the
                    // verbose log.
                    if (message.NavigateMethod != 0x90) // Regular autotest returns this and it floods the system
                        Log.TraceEvent(TraceEventType.Verbose, 0, "HandleRxMessage: Handle message {0}", message);
                    // Attempt to locate a handler for this message.
                    if (rxMessageHandlers.ContainsKey(message.NavigateMethod))
                    {
                        var handler = rxMessageHandlers[message.NavigateMethod];
                        // ...and if there is one...(=> client subscribed to this message type).
                        if (handler != null)
                        {
                            try
                            {
                                // The handler takes over the message; it is not released here
                                // after a successful call.
                                handler(message);
                            }
                            catch (Exception ex)
                            {
                                Log.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Handler failed with {0}", ex);
                                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                                    throw;
                            }
                            return;

                        }   // if (handler != null)
                    }
                    else
                    {
                        // There is no handler for this command.
                        Log.TraceEvent(TraceEventType.Information, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2}",
                          message.NavigateMethod);
                        LineTreeServerLayout.DeployAspect(message);

                    }
                }   // if (!firmwareUpdateMode)  // If the application is running
                else
                {
                    // In Firmware Update Mode
                    Log.TraceEvent(TraceEventType.Error, 0, "HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update", message.NavigateMethod);
                    // This is not a status return, so it must be freed.
                    LineTreeServerLayout.DeployAspect(message);
                }

            }
        }

        // WARNING: ReceiveMessages() only exits on a read error.
        private void ReceiveMessages()
        {
            // The buffer is 256 bytes so each index wraps with modulo 256; count is the number of
            // unread bytes between tail and head.
            byte[] buffer = new byte[256];   // Circular data buffer.

            uint count = 0;
            uint head = 0;
            uint tail = 0;

            while (true)
            {
                // Ensure that the message header is in the circular buffer.
                uint needed;
                // Only the missing header bytes are read, so bytes already in the buffer from a
                // previous resync are reused.
                if (count < 3)
                {
                    needed = 3 - count;
                    if (!FillCircularBuffer(buffer, ref head, needed))
                        return;
                    count += needed;
                }

                // Check the validity of the message header in the circular buffer and extract the payload length.
                uint payloadLength;
                if (!ValidHeaderInCircularBuffer(buffer, tail, out payloadLength))
                {
                    // On a bad header, one byte is dropped and the search resumes, which realigns
                    // with the next start byte in the stream.
                    IncrementIndex(ref tail, 256);
                    count--;
                    continue;
                }

                // Ensure that the entire payload and the CRC are in the circular buffer.
                uint messageLength = payloadLength + 3 + 1;
                if (count < messageLength)
                {
                    uint missing = messageLength - count;
                    if (!FillCircularBuffer(buffer, ref head, missing))
                        return;
                    count += missing;
                }

                // Build a message from the data in the buffer.
                LineTreeServerLayout message;
                if (!CreateMessageFromCircularBuffer(buffer, tail, out message))
                {
                    // On a CRC failure, one byte is dropped as well, because a start byte found
                    // inside a payload can look like a valid header.
                    IncrementIndex(ref tail, 256);

                    // Failed CRC, skip one byte and try again.
                    count--;
                    continue;
                }

                // Handle the message.
                HandleRxMessage(message);

                // Update the tail of the circular buffer.
                needed = payloadLength + 3 + 1;
                // Only after a message is handled is the whole frame consumed; head was already
                // advanced when the bytes were read.
                AdvanceIndex(ref tail, needed, 256);

                count -= needed;
            }   // while (true)
        }

        /// <summary>
        /// Entry point of the receiver thread.
        /// </summary>
        private void ReceiverThread()
        {
            Utils.ToolbarEventArgsServerLayout.UncheckMethod();
            try
            {
                ReceiveMessages();
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Failed because: {0}", ex);
                try
                {
                    // The connection is closed only if it is still open, so a read error caused by
                    // a normal close does not close it twice.
                    if (base.NavigateDialog())
                        CleanAddin();
                }
                catch (Exception closeException)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "ReceiverThread: Trying to close after error failed because: {0}", closeException);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;

            }   // catch (Exception ex)

        }   // ReceiverThread

        /// <summary>
        /// Advance index to point to the next circular buffer entry, wrap advances to 0.
        /// </summary>
        /// <param name="index">The current value of index.</param>
        /// <param name="size">The number of entries in the circular buffer.</param>
        private static void IncrementIndex(ref uint index, uint size)
        {
            index++;
            // With size 256, index 255 wraps to 0.
            index %= size;
        }

        /// <summary>
        /// Advance index by the given number of circular buffer entries, wrapping around.
        /// </summary>
        /// <param name="index">The current value of index.</param>
        /// <param name="count">The number of entries to advance.</param>
        /// <param name="size">The number of entries in the circular buffer.</param>
        private static void AdvanceIndex(ref uint index, uint count, uint size)
        {
            index += count;
            // Example: index 254 advanced by 5 with size 256 gives 3.
            index %= size;
        }

        /// <summary>
        /// Clears the expected reply.
        /// </summary>
        private void PrepareForReply()
        {
            expectedReplyCode = 0; // There is no reply
        }
    }   // CardConnection
}   // SyncCard
