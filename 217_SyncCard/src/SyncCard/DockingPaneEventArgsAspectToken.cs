using System;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using PRIRORA.Severity;
using FTD2XX_NET;

namespace SyncCard
{
    #region Connection
    #region Inner Classes
    /// <summary>
    /// Connection to a Sync Card which exchanges messages with the card
    /// over its FTDI device.
    /// </summary>
    internal sealed class DockingPaneEventArgsAspectToken : USBUtils.AspectResolverAspectToken
    {
        #region XmlFileOptionsAspectToken
        /// <summary>
        /// Delegate used to hold callbacks to handle received messages.
        /// </summary>
        /// <param name="rxMessage"></param>
        public delegate void XmlFileOptionsAspectToken(StreamTreeAspectToken rxMessage);

        #endregion
        #endregion
        #region Constants

        /// <summary>
        /// Timeout for response messages.
        /// </summary>
        private const int ResponseTimeout = 1000;

        /// <summary>
        /// Message code meaning that no response is awaited.
        /// </summary>
        private const uint NoMessageCode = 0;

        #endregion
        #region Member Variables

        /// <summary>
        /// The message code for the single message being waited for.
        /// </summary>
        private uint expectedMessageCode;

        /// <summary>
        /// The only response message for a pending request so that
        /// SendMessageWaitReply() can retrieve it.
        /// </summary>
        private StreamTreeAspectToken responseMessage;

        /// <summary>
        /// Sync object used for synchronising with SendMessageWaitReply().
        /// </summary>
        private readonly object sendLock = new object();

        /// <summary>
        /// The thread started to read data from the Sync Card.
        /// </summary>
        private Thread receiverThread;

        /// <summary>
        /// Whether in firmware update mode.
        /// </summary>
        private bool firmwareUpdateMode;

        /// <summary>
        /// EventWaitHandle used to wait for a response to a request.
        /// </summary>
        private readonly EventWaitHandle responseReceived = new AutoResetEvent(false);

        /// <summary>
        /// Dictionary of message handlers.
        /// </summary>
        private readonly Dictionary<byte, XmlFileOptionsAspectToken> rxMessageHandlers = new
            Dictionary<byte, XmlFileOptionsAspectToken>();

        #endregion
        #region Constructors

        /// <summary>
        /// Constructor. Initializes a new instance of the
        /// <see cref="DockingPaneEventArgsAspectToken"/> class.
        /// </summary>
        /// <param name="serialNumber">
        /// The serial number of the Sync Card to connect to.
        /// </param>
        public DockingPaneEventArgsAspectToken(string serialNumber)
            : base(serialNumber)
        {
            // Clears any expected reply code before the receiver thread exists, so the first
            // received message is never taken as a response to a request.
            ClearPendingResult();
            // The thread is created here and is started by ClearPlugin(), so messages are
            // read only once the link is configured.
            Thread thread = new Thread(ReceiverThread);
            // A background thread does not keep the process alive; ReadMessages() loops until a
            // read fails.
            thread.IsBackground = true;
            thread.Name = "Sync Card Rx Thread";
            receiverThread = thread;
            Utils.CommandTableAspectToken.ExitXmlFile(receiverThread);
        }
        #endregion
        #region Public Commands
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("SyncCardConnection", true);

        /// <summary>
        /// Dump information about this connection to
        /// the current Console.
        /// </summary>
        /// <param name="indent">
        /// A <see cref="String"/> which specifies the leader characters to print
        /// before each line written to the console.
        /// </param>
        public void ExtractTextFile(string indent)
        {
            Console.WriteLine("{0}Serial Number: {1}",
                indent, UncheckEmulator);
            Console.WriteLine("{0}FTDI Device: {1}",
                indent, (queryLength == null ? "Null" : queryLength.ToString()));
            Console.WriteLine("{0}Connection Open: {1}",
                indent, ListPane());
            Console.WriteLine("{0}Firmware Update Mode: {1}", indent, firmwareUpdateMode);
            Console.WriteLine("{0}Message Handlers:", indent);
            foreach (KeyValuePair<byte, XmlFileOptionsAspectToken> entry in rxMessageHandlers)
            {
                Console.WriteLine("{0}  Message Code: {1:X} Handler: {2}",
                    indent, entry.Key, entry.Value.Method);
            }
        }

        /// <summary>
        /// Add a new message handler.
        /// </summary>
        /// <param name="messageCode">
        /// The message code of the message to be handled.
        /// </param>
        /// <param name="handler">
        /// The method to call when a message with message code messageCode
        /// is received.
        /// </param>
        public void SelectIcon(byte messageCode, XmlFileOptionsAspectToken handler)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0,
                "AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}",
                handler.Method.ToString(), messageCode);

            // This will throw an exception if messageCode is already registered.
            rxMessageHandlers.Add(messageCode, handler);
        }

        /// <summary>
        /// Put the connection in firmware update mode.
        /// </summary>
        public void ShowDatabase()
        {
            firmwareUpdateMode = true;
        }

        /// <summary>
        /// Put the connection in normal mode.
        /// </summary>
        public void ToggleDevice()
        {
            firmwareUpdateMode = false;
        }

        /// <summary>
        /// Whether in firmware update mode.
        /// </summary>
        public bool QuoteDeployment
        {
            get { return firmwareUpdateMode; }
        }
        #endregion
        #region Ancestor Class Methods

        /// <summary>
        /// Open a connection to the Sync Card and configure
        /// the communication line between the host computer and the sync card.
        /// </summary>
        /// <returns>
        /// If the connection was opened true, else false.
        /// </returns>
        /// <remarks>
        /// This is a blocking call until the connection is opened or an error 
        /// occurs.
        /// </remarks>
        public override bool ClearPlugin()
        {
            // The open and configure steps hold the same lock as the byte reads, so the receiver
            // thread cannot touch the device while it is half configured.
            lock (this.reasonEnabled)
            {
                // Open the device or serial port.
                if (!base.ClearPlugin())
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "Open: Open failed.");
                    return false;
                }

                try
                {
                    // Set Baud rate.
                    FTDI.FT_STATUS status = queryLength.SetBaudRate(115200);
                    if (status != FTDI.FT_STATUS.FT_OK)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "Open: Failed to set Baud rate: " + status);
                        // On a configuration failure the device is closed and cleared, so
                        // ListPane() reports closed and the receiver stops at its next read.
                        queryLength.Close();
                        queryLength = null;
                        return false;
                    }
                    // Set flow control
                    status = queryLength.SetFlowControl(FTDI.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS, 0x11, 0x13);
                    if (status != FTDI.FT_STATUS.FT_OK)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "Open: Failed to set flow control: " + status);
                        queryLength.Close();
                        queryLength = null;
                        return false;
                    }

                    // Start the receiver thread.
                    if (receiverThread.IsAlive == false)
                    {
                        // A thread that has already run cannot be started again, so a new one is
                        // created for a reopened connection.
                        if ((receiverThread.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
                        {
                            Thread thread = new Thread(ReceiverThread);
                            thread.IsBackground = true;
                            thread.Name = "Sync Card Rx Thread";
                            receiverThread = thread;
                            Utils.CommandTableAspectToken.ExitXmlFile(receiverThread);
                        }
                        receiverThread.Start();
                    }
                }
                catch (Exception e)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "Open: Exception: " + e.Message);
                    if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                    if (queryLength != null)
                        queryLength.Close();
                    queryLength = null;
                    return false;
                }
            }

            return true;
        }

        #endregion
        #region Other Methods

        /// <summary>
        /// Send the Debug message to cause the card to display version information.
        /// </summary>
        /// <returns>
        /// True if the message was sent, otherwise false.
        /// </returns>
        public bool ExtractToolbar(WindowTreeAspectToken request)
        {
            // 0xff is also the code HandleRxMessage treats as a problem report, so either reply
            // ends the wait.
            StreamTreeAspectToken response = SaveDialog(request, 0xff);

            // A reply counts as success only when its first data byte is zero.
            return response != null && response.RemoveAssembly[0] == 0;
       }

        /// <summary>
        /// Send a message and wait for a reply.
        /// </summary>
        /// <param name="request">
        /// Message to send.
        /// </param>
        /// <param name="messageCode">
        /// The expected message code of the reply.
        /// </param>
        /// <returns>
        /// The reply message received or null on failure.
        /// </returns>
        public StreamTreeAspectToken SaveDialog(WindowTreeAspectToken request, byte messageCode)
        {
            // Check that the connection is open.
            if (ListPane() == false)
                return null;

            try
            {
                // Use a lock to ensure that only one message is sent to the Sync Card
                // at a time. This guarantees that the reply is for the message.
                lock(this.sendLock)
                {
                    // Set before the send so a reply that arrives straight away is routed here and
                    // not to a handler.
                    expectedMessageCode = messageCode;

                    // Trace the message being sent.
                    trace.TraceEvent(TraceEventType.Verbose, 0,
                        "SendMessageWaitReply: Sending message {0}",
                        request.ToString());

                    // Send the message.
                    if (Exit(request) == false)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "SendMessageWaitReply: Unable to send message");
                        ClearPendingResult();
                        return null;
                    }

                    // Wait for the response.
                    trace.TraceEvent(TraceEventType.Verbose, 0,
                        "SendMessageWaitReply: Waiting for return message code 0x{0:x2}",
                        messageCode);
                    // Blocks for up to ResponseTimeout milliseconds. The event is auto-reset, so
                    // one Set() from the receiver releases one waiter.
                    if (responseReceived.WaitOne(ResponseTimeout))
                    {
                        // A 0xff problem report also wakes the wait, so the code is checked again;
                        // a mismatched reply is released and null is returned.
                        if (responseMessage.CloneMenu != messageCode)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0,
                                "SendMessageWaitReply: Got enexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}",
                                responseMessage, messageCode, responseMessage.CloneMenu);
                            Console.WriteLine("{0}", Environment.StackTrace);
                            StreamTreeAspectToken.UncheckEmulator(responseMessage);
                            return null;
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Verbose, 0,
                                "SendMessageWaitReply: Got return message {0}",
                                responseMessage.ToString());
                            return responseMessage;
                        }
                    }
                    // On timeout the expected code is cleared and the event reset, so a late reply
                    // is not taken as the response to the next request.
                    ClearPendingResult();
                    responseReceived.Reset();
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}",
                        messageCode);
                }
            }
            catch (Exception e)
            {
                // An exception after the connection has already closed is expected during shutdown
                // and is not reported.
                if (ListPane())
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "SendMessageWaitReply: Send to Sync Card failed: " + e.Message);
                    QuoteStub();
                    if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }
            }

            return null;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Get the number of bytes availble in the receive buffer.
        /// </summary>
        /// <param name="bytesAvailable">
        /// The number of bytes available.
        /// </param>
        private bool GetBytesAvailable(out uint bytesAvailable)
        {
            bytesAvailable = 0;
            FTDI.FT_STATUS status;
            // Only the device call is locked; a failed status is handled outside the lock because
            // QuoteStub() closes the connection.
            lock (this.reasonEnabled)
            {
                // Check that the connection is open.
                if (ListPane() == false)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "GetBytesAvailable: Failed to get number of bytes available to read as the connection has closed.");
                    return false;
                }

                // Get number of bytes available
                status = queryLength.GetRxBytesAvailable(ref bytesAvailable);
            }

            if (status != FTDI.FT_STATUS.FT_OK)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "GetBytesAvailable: Failed to get number of bytes available to read (error " + status + ")");
                QuoteStub();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Read a number of bytes from the receive buffer.
        /// </summary>
        /// <param name="bytes">
        /// The buffer for the receive bytes.
        /// </param>
        /// <param name="bytesToRead">
        /// The number of bytes to read, which must be &lt;= messageLength.
        /// The buffer must be &gt;= bytesToRead long.
        /// </param>
        /// <param name="bytesRead">
        /// The actual number of bytes read.
        /// </param>
        private bool ReadBytes(byte[] bytes, uint bytesToRead, out uint bytesRead)
        {
            bytesRead = 0;
            FTDI.FT_STATUS status;
            lock (this.reasonEnabled)
            {
                // Check that the connection is open.
                if (ListPane() == false)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "ReadBytes: Failed to read data as the connection has closed.");
                    return false;
                }

                // Read from device.
                status = queryLength.Read(bytes, bytesToRead, ref bytesRead);
            }

            if (status != FTDI.FT_STATUS.FT_OK)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "ReadBytes: Failed to read data (error " + status + ")");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Read a fixed amount of bytes from the receive buffer and block the thread
        /// until the requested number of bytes have been received.
        /// </summary>
        /// <param name="bytes">
        /// The byte array into which to copy the bytes read.
        /// </param>
        /// <param name="bytesToRead">
        /// The number of bytes to wait for. Must be &gt;0.
        /// </param>
        /// <returns>
        /// If <c>bytesToRead</c> bytes are available true, else false.
        /// </returns>
        private bool ReadFixedBytes(byte[] bytes, uint bytesToRead)
        {
            uint bytesAvailable = 0;

            // Polls every 5 ms until enough bytes are queued, so FTDI Read returns the full count.
            // A link that never delivers keeps this loop running, and only a closed connection
            // ends it.
            while (bytesAvailable < bytesToRead)
            {
                if (GetBytesAvailable(out bytesAvailable) == false)
                    return false;

                if (bytesAvailable < bytesToRead)
                    // Sleep for a bit to give the receiver thread a chance to place some
                    // bytes in the receive buffer.
                    Thread.Sleep(5);
            }

            uint bytesRead;
            bool result = ReadBytes(bytes, bytesToRead, out bytesRead);
            if (result == false)
                return false;

            if (bytesRead != bytesToRead)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "ReadBytes: Asked for {0} but got {1}", bytesToRead, bytesRead);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Read bytes from the receive buffer into the circular buffer.
        /// </summary>
        /// <param name="buffer">
        /// The circular buffer into which bytes are copied.
        /// </param>
        /// <param name="nextIndex">
        /// One past the end of the bytes copied in.
        /// </param>
        /// <param name="bytesToRead">
        /// The number of bytes to read.
        /// </param>
        /// <returns>
        /// If the bytes were read true, else false.
        /// </returns>
        private bool ReadIntoCircularBuffer(byte[] buffer, ref uint nextIndex, uint bytesToRead)
        {
            // Staging buffer of 256 bytes, so bytesToRead must not exceed 256; the largest read is
            // a one-byte length plus 1.
            byte[] bytes = new byte[0x100];
            if (ReadFixedBytes(bytes, bytesToRead) == false)
                return false;

            for (uint i = 0; i < bytesToRead; i++)
            {
                // Writes wrap at 256. The reader never holds more than one message, a 3-byte
                // header plus up to 256 bytes, so data not yet used is not overwritten.
                buffer[nextIndex] = bytes[i];
                Increment(ref nextIndex, 0x100);
            }

            return true;
        }

        private void CopyFromCircularBuffer(byte[] buffer, uint startIndex, byte[] destination,
            uint count)
        {
            for (int i = 0; i < count; i++)
            {
                destination[i] = buffer[startIndex];
                Increment(ref startIndex, 0x100);
            }
        }
        /// <summary>
        /// Header layout: start code 0x02, data type byte, length byte. startIndex is local, so the
        /// caller's read position does not move.
        /// </summary>
        private bool ValidHeaderInCircularBuffer(byte[] buffer, uint startIndex, out uint dataLength)
        {
            dataLength = 0;

            // Check start code.
            if (buffer[startIndex] != 0x02)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "ValidHeaderInCircularBuffer: Invalid start code.");
                return false;
            }
            Increment(ref startIndex, 0x100);
            byte dataType = buffer[startIndex];

            // Check a valid data type.
            if (AddinStreamAspectToken.GenerateReference(dataType) == false)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "ValidHeaderInCircularBuffer: Invalid data type {0:x2}", dataType);
                return false;
            }
            Increment(ref startIndex, 0x100);

            // Check the length against the data type.
            dataLength = buffer[startIndex];
            // The length is a single byte, so dataLength is 0 to 255, and it must also fit the
            // data type.
            if (AddinStreamAspectToken.ExtractPackage(dataType, buffer[startIndex]) == false)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}", dataLength, dataType);
                return false;
            }

            return true;
        }

        private bool CreateMessageFromCircularBuffer(byte[] buffer, uint startIndex, out StreamTreeAspectToken message)
        {
            // Create a new instance of StreamTreeAspectToken from the data read.
            message = StreamTreeAspectToken.ReplaceDeployment();
            // The first 3 bytes are the header; the data and the trailing CRC byte follow, which
            // is ConnectTreeNode + 1 bytes.
            CopyFromCircularBuffer(buffer, startIndex, message.SelectDirectory, 3);
            Advance(ref startIndex, 3, 0x100);
            CopyFromCircularBuffer(buffer, startIndex, message.RemoveAssembly,
                message.ConnectTreeNode + 1u);

            // Verify that the CRC8 is valid.
            if (message.EditSolution() == false)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "CreateMessageFromCircularBuffer: Message failed CRC. Message type {0:x2} length {1}",
                    message.CloneMenu, message.ConnectTreeNode);
                // A message that fails CRC is released here and the caller drops one byte to
                // search for the next start code.
                StreamTreeAspectToken.UncheckEmulator(message);
                message = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pass a received message to a waiting request or to its handler.
        /// </summary>
        private void HandleRxMessage(StreamTreeAspectToken message)
        {
            // Handle the message.
            if (message.CloneMenu == expectedMessageCode ||
                (expectedMessageCode != 0 && message.CloneMenu == 0xff)) // 0xff reports problems.
            {
                // Interrupt any waiting for a response.
                ClearPendingResult();
                // Reset before the result is stored, so later messages with the same code go to
                // the handlers and not to this request.
                responseMessage = message;
                responseReceived.Set();
            }
            else if (firmwareUpdateMode == false) // Don't expect messages during firmware update.
            {
                // Button presses arrive often, so they are not traced, but their handler still
                // runs.
                if (message.CloneMenu != 0x90)  // Suppress button press messages
                    trace.TraceEvent(TraceEventType.Verbose, 0,
                        "HandleRxMessage: Handle message {0}", message);

                // Get response handler delegate.
                XmlFileOptionsAspectToken handler;
                if (rxMessageHandlers.ContainsKey(message.CloneMenu))
                {
                    handler = rxMessageHandlers[message.CloneMenu];
                    if (handler != null)
                    {
                        // Execute the response handler in its own try-catch block.
                        try
                        {
                            handler(message);
                        }
                        catch (Exception e)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0,
                                "HandleRxMessage: Handler failed with {0}", e);
                            // A handler exception is caught so one faulty handler does not stop
                            // the receiver thread, unless process policy asks to terminate.
                            if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                                throw;
                        }
                    }
                }
                else
                {
                    // Unexpected message, probably an unexpected reset.
                    trace.TraceEvent(TraceEventType.Information, 0,
                        "HandleRxMessage: Unexpected message code: 0x{0:x2}", message.CloneMenu);
                    // Unregistered codes are released here; handled messages are passed on to the
                    // handler.
                    StreamTreeAspectToken.UncheckEmulator(message);
                }
            }
            else
            {
                // During firmware update mode.
                trace.TraceEvent(TraceEventType.Error, 0,
                    "HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update",
                    message.CloneMenu);
                StreamTreeAspectToken.UncheckEmulator(message);
            }
        }

        /// <summary>
        /// Read messages from the Sync Card and dispatch them.
        /// </summary>
        private void ReadMessages()
        {
            // Create timecode serial message buffer.
            byte[] bytes = new byte[0x100];
            // totalRead counts bytes in the ring from readIndex up to writeIndex. For example,
            // after a header and 5 data bytes plus the CRC it is 3 + 6 = 9.
            uint totalRead = 0;
            uint writeIndex = 0;
            uint readIndex = 0;

            // Read loop.
            while (true)
            {
                // Make sure that a whole header is in the buffer.
                if (totalRead < 3)
                {
                    // Only the missing header bytes are read; after a byte is dropped from the
                    // front just one more byte is needed.
                    uint read = 3 - totalRead;
                    if (ReadIntoCircularBuffer(bytes, ref writeIndex, read) == false)
                        return;

                    totalRead += read;
                }

                // Check that there is a valid message header at the beginning of the buffer.
                uint dataLength;
                if (ValidHeaderInCircularBuffer(bytes, readIndex, out dataLength) == false)
                {   // Failed, remove a byte from the front of the buffer.
                    // Dropping one byte at a time resynchronises on the next 0x02 after noise or a
                    // partial message.
                    Increment(ref readIndex, 0x100);
                    totalRead--;
                    continue;
                }
                else
                {   // Header is valid. Read the message with header.

                    // Data plus the one CRC byte; the header is already in the ring.
                    uint read = dataLength + 1;

                    // Read the serial message from the serial port into the circular buffer.
                    if (ReadIntoCircularBuffer(bytes, ref writeIndex, read) == false)
                        return;
                    totalRead += read;

                    // Extract it from the buffer and construct a serial timecode message.
                    StreamTreeAspectToken message;
                    if (CreateMessageFromCircularBuffer(bytes, readIndex, out message) == false)
                    {
                        // The CRC failed, so only the start byte is dropped; the header scan then
                        // starts again one byte later through bytes already read.
                        Increment(ref readIndex, 0x100);
                        totalRead--;
                        continue;
                    }

                    // Dispatch the message.
                    HandleRxMessage(message);

                    // Removed the used bytes from the buffer.
                    read = dataLength + 3 + 1;
                    Advance(ref readIndex, read, 0x100);
                    totalRead -= read;
                }
            }
        }

        /// <summary>
        /// Receiver thread bootstrap procedure.
        /// </summary>
        private void ReceiverThread()
        {
            Utils.CommandTableAspectToken.ExitXmlFile();

            try
            {
                ReadMessages();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "ReceiverThread: Failed because: {0}", e);

                // Don't leave the receiver thread dead in case it is to be restarted.
                try
                {
                    // Closes the link after a reader failure so the next open sees a closed
                    // connection and can configure the device again.
                    if (ListPane())
                        QuoteStub();
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "ReceiverThread: Trying to close after error failed because: {0}", ex);
                    if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                        throw;
                }

                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }

        /// <summary>
        /// Move value on by one modulus modulus.
        /// </summary>
        /// <param name="value">
        /// Number to increment
        /// </param>
        /// <param name="modulus">
        /// Modulus limit
        /// </param>
        private static void Increment(ref uint value, uint modulus)
        {
            value++;
            // Wraps to 0 at the modulus; with 256, the value 255 moves on to 0.
            value %= modulus;
        }

        /// <summary>
        /// Move value on by increment modulus modulus.
        /// </summary>
        /// <param name="value">
        /// Number to increment
        /// </param>
        /// <param name="increment">
        /// Increment
        /// </param>
        /// <param name="modulus">
        /// Modulus limit
        /// </param>
        private static void Advance(ref uint value, uint increment, uint modulus)
        {
            value += increment;
            // For example 254 advanced by 4 modulo 256 gives 2.
            value %= modulus;
        }

        /// <summary>
        /// Clear pending result.
        /// </summary>
        private void ClearPendingResult()
        {
            // Zero means no reply is awaited. A received message with code 0 would still match it
            // in HandleRxMessage.
            expectedMessageCode = NoMessageCode;
        }

        #endregion
    }
    #endregion
}
