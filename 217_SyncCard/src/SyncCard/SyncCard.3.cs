/*
 * Talks to a sync card over an FTDI USB serial link, and maps option flags to frame rates.
 * DeviceAttributePaneSite.LoadMenuItem picks a CFrameRate from the first option flag that matches.
 * DialogInfoPaneSite opens the device at 115200 baud with RTS/CTS flow control and runs a
 * background receiver thread. That thread reads bytes into a 256-byte ring, looks for frames that
 * start with byte 2, checks their type, length and the message's own validity test, and passes
 * each message on. OrderTreeNode sends a request and blocks for up to one second until the
 * receiver thread delivers the reply code it registered. Other messages go to per-code handlers,
 * or are dropped while firmware update mode is set.
 */
namespace SyncCard {
    using System;
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes.TimecodeLib;
    using System.Threading;
    using FTD2XX_NET;
    using Utils;
    using PRIRORA.UtilsLib;
    using PRIRORA.Severity;
    using PRIRORA.PriroraUtilityLib;
    using USBUtils;
    using System.Diagnostics;
    
    public static class DeviceAttributePaneSite {

        /// <summary>
        /// Checks the six option flags in a fixed order, and the first one set wins. The first
        /// three give 24, 25 or 30 fps with the flag false, and the next three give the same rates
        /// with the flag true. If none is set, CFrameRate.DefaultFrameRate is returned instead of a
        /// constructed rate.
        /// </summary>
        public static CFrameRate LoadMenuItem(StubOptionsPaneSite options) {
            int framesPerSecond;
            bool rateFlag;

            if (options.DetachMenu(StubOptionsPaneSite.ControlLayoutPaneSite.idInstance)) {
                framesPerSecond = 25;
                rateFlag = false;
            } 
            else if (options.DetachMenu(StubOptionsPaneSite.ControlLayoutPaneSite.userDataAvailable)) {
                framesPerSecond = 30;
                rateFlag = false;
            } 
            else if (options.DetachMenu(StubOptionsPaneSite.ControlLayoutPaneSite.containerInstance)) {
                framesPerSecond = 24;
                rateFlag = false;
            } 
            else if (options.DetachMenu(StubOptionsPaneSite.ControlLayoutPaneSite.nameHandle)) {
                framesPerSecond = 25;
                rateFlag = true;
            } 
            else if (options.DetachMenu(StubOptionsPaneSite.ControlLayoutPaneSite.firstVersion)) {
                framesPerSecond = 30;
                rateFlag = true;
            } 
            else if (options.DetachMenu(StubOptionsPaneSite.ControlLayoutPaneSite.nameLength)) {
                framesPerSecond = 24;
                rateFlag = true;
            } 
            else {
                return CFrameRate.DefaultFrameRate;
            }

            return new CFrameRate(framesPerSecond, rateFlag);
        }
    }

    /// <summary>
    /// Adds request/reply messaging and receive-side framing to the base connection. The object
    /// owns one receiver thread at a time, and callers must open it with CleanTextFile before
    /// anything can be sent or received.
    /// </summary>
    internal sealed class DialogInfoPaneSite : BuilderContextPaneSite 
    {

# region Constructors and Destructors

        /// <summary>
        /// Creates the receiver thread but does not start it; CleanTextFile starts it. IsBackground
        /// keeps the thread from holding the process open on exit.
        /// </summary>
        public DialogInfoPaneSite(string serialNumber)
            : base(serialNumber) {

            // Sets the expected reply code to 0, so the first frames received are not taken as
            // replies.
            this.ClearExpectedReply();

            Thread thread = new Thread(new ThreadStart(this.ReceiverThread))
                {
                IsBackground = true, 
                Name = "Sync Card Rx Thread"
                };

            this.receiverThread = thread;

            ControlProviderPaneSite.DisconnectServer(this.receiverThread);

        }

# endregion

# region Public Methods

        /// <summary>
        /// Writes a diagnostic dump of the connection state to the console, putting the indent
        /// string in front of every line. Each registered handler is listed with its message code
        /// in hex.
        /// </summary>
        public void Exit(string indent) {
            Console.WriteLine(@"{0}Serial Number: {1}", indent, base.ShowStub);
            Console.WriteLine(@"{0}FTDI Device: {1}", indent, this.idMap == null ? @"Null" : this.idMap.ToString());
            Console.WriteLine(@"{0}Connection Open: {1}", indent, base.DeployMenuItem());
            Console.WriteLine(@"{0}Firmware Update Mode: {1}", indent, this.firmwareUpdateMode);
            Console.WriteLine(@"{0}Message Handlers:", indent);
            foreach (var handler in this.rxMessageHandlers) {
                Console.WriteLine(@"{0}  Message Code: {1:X} Handler: {2}", indent, handler.Key, handler.Value.Method);
            }
        }

        /// <summary>
        /// Register a delegate to handle messages in the FPGA receiver thread.  Delegate is called in the thread and must not
        /// block for long periods.
        /// </summary>
        public void ToggleConnection(byte messageCode, RegistryResolverPaneSite handler) {
            // Dictionary.Add throws ArgumentException if a handler is already registered for the
            // same code, so each code can have only one handler.
            tracer.TraceEvent(TraceEventType.Verbose, 0, @"AddRxMessageHandler: Adding handler {0} for code 0x{1:x2}", handler.Method.ToString(), messageCode);
            this.rxMessageHandlers.Add(messageCode, handler);
        }

        /// <summary>
        /// While this mode is set, HandleRxMessage still delivers awaited replies but drops every
        /// unsolicited message instead of dispatching it.
        /// </summary>
        public void UncheckAddin() {
            this.firmwareUpdateMode = true;
        }

        public void IncreasePane() {
            this.firmwareUpdateMode = false;
        }
        
        public bool DisconnectBookmark {
            get { 
                return this.firmwareUpdateMode; 
            }
        }
        
# endregion

# region Internal Methods

        /// <summary>
        /// Handler signature for unsolicited messages. It is invoked on the receiver thread, so a
        /// slow handler delays reading of all later frames.
        /// </summary>
        public delegate void RegistryResolverPaneSite(ProjectTypePaneSite rxMessage);

        /// <summary>
        /// Opens the base connection, then sets the device to 115200 baud with RTS/CTS flow control
        /// and starts the receiver thread if it is not running. Any failure after the base open
        /// closes the device and clears it, so later calls see it as closed.
        /// </summary>
        public override bool CleanTextFile() {
// ReSharper disable InconsistentlySynchronizedField
            lock (this.lastCategory) {
                if (!base.CleanTextFile())
                {
                    DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"Open: Open failed.");
                
                    return false;
                }
// ReSharper restore InconsistentlySynchronizedField

                try {
                    // The device is only usable once both line settings succeed. Each failure
                    // closes it and nulls idMap, so DeployMenuItem and the read methods then treat
                    // the connection as closed.
                    FTDI.FT_STATUS status = this.idMap.SetBaudRate(115200);
                    if (status != FTDI.FT_STATUS.FT_OK) {
                        DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"Open: Failed to set Baud rate: " + status);
                        this.idMap.Close();
                        this.idMap = null;
                        return false;
                    }

                    // The two character arguments are the XON and XOFF characters. The FTDI
                    // library uses them only for XON/XOFF flow control, not for the RTS/CTS mode
                    // chosen here.
                    status = this.idMap.SetFlowControl(FTDI.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS, 17, 19);
                    if (status != FTDI.FT_STATUS.FT_OK) {
                        DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"Open: Failed to set flow control: " + status);
                        this.idMap.Close();
                        this.idMap = null;
                        return false;
                    }

                    // The receiver thread object can only be started once; a later reopen reuses
                    // a thread that is still running, or replaces one that has finished.
                    if (!this.receiverThread.IsAlive) {
                        if ((this.receiverThread.ThreadState & System.Threading.ThreadState.Unstarted) == 0) {
                            this.receiverThread = new Thread(new ThreadStart(this.ReceiverThread))
                                {
                                IsBackground = true, 
                                Name = "Sync Card Rx Thread"
                                };
                            ControlProviderPaneSite.DisconnectServer(this.receiverThread);
                        }

                        this.receiverThread.Start();
                    }
                }
                catch (Exception ex) {
                    DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"Open: Exception: " + ex.Message);
                    // When this process setting is on, the exception propagates with the device
                    // left open. Otherwise the device is closed and the open is reported as
                    // failed.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                        throw;
                    }

                    this.idMap.Close();
                    this.idMap = null;
                    return false;
                }

                return true;
// ReSharper disable InconsistentlySynchronizedField
            }
// ReSharper restore InconsistentlySynchronizedField
        }

        /// <summary>
        /// Sends a message, waits for a reply with code 0xFF, and counts it as success only when
        /// the first payload byte is 0. A missing reply, a timeout or a wrong code gives false. The
        /// reply is passed to ClearTextFile after it has been read, because this method does not
        /// return it.
        /// </summary>
        public bool ExtractToolbar(ComponentLayoutPaneSite message) {
            ProjectTypePaneSite reply = this.OrderTreeNode(message, 0xFF);
            bool result = reply != null && reply.CloneTextFile[0] == 0;
            if (reply != null) {
                ProjectTypePaneSite.ClearTextFile(reply);
            }

            return result;
        }

        /// <summary>
        /// Returns the reply to the caller, who then owns it. It returns null if the connection is
        /// closed, the send fails, the wait times out, or a different code arrives. Because
        /// HandleRxMessage also accepts code 0xFF while any reply is awaited, a 0xFF arriving
        /// during a request for, say, 0x21 ends the wait early, fails the code check below and
        /// yields null.
        /// </summary>
        public ProjectTypePaneSite OrderTreeNode(ComponentLayoutPaneSite message, byte replyCode) {
            if (!base.DeployMenuItem()) {
                return null;
            }

            try {
                // sendLock allows only one outstanding request at a time, because
                // expectedReplyCode and replyMessage hold a single slot.
                lock (this.sendLock) {
                    // The event is reset before the expected code is published, so a signal left
                    // from an earlier reply cannot satisfy this wait.
                    this.replyReceived.Reset();
                    this.expectedReplyCode = replyCode;
                    DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Verbose, 0, @"SendMessageWaitReply: Sending message {0}", message.ToString());
                    if (!this.ExtractFunction(message)) {
                        DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"SendMessageWaitReply: Unable to send message");
                        this.ClearExpectedReply();
                        return null;
                    }

                    DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Verbose, 0, @"SendMessageWaitReply: Waiting for return message code 0x{0:x2}", replyCode);
                    // The auto-reset event is set by the receiver thread only after it stores
                    // replyMessage, so the read below sees the delivered reply.
                    if (this.replyReceived.WaitOne(ReplyTimeoutMs)) {
                        if (this.replyMessage.ExtractFunction != replyCode) {
                            DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"SendMessageWaitReply: Got enexpected message {0} expected code 0x{1:x2}, got 0x{2:x2}", this.replyMessage, replyCode, this.replyMessage.ExtractFunction);
                            Console.WriteLine(@"{0}", Environment.StackTrace);
                            ProjectTypePaneSite.ClearTextFile(this.replyMessage);
                            return null;
                        }
                        
                        DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Verbose, 0, @"SendMessageWaitReply: Got return message {0}", this.replyMessage.ToString());
                        return this.replyMessage;
                    }
                    
                    // After a timeout the expected code is cleared, so a reply that arrives late
                    // goes to the normal handler path and does not signal a later request.
                    this.ClearExpectedReply();
                    tracer.TraceEvent(TraceEventType.Error, 0, @"SendMessageWaitReply: Timed out waiting for message code: 0x{0:x2}", replyCode);
                }
            }
            catch (Exception ex) {
                // Exceptions are logged and the connection is shut down only while it is still
                // open. An exception raised after the connection has already closed is swallowed,
                // and the method returns null.
                if (base.DeployMenuItem()) {
                    DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"SendMessageWaitReply: Send to Sync Card failed: " + ex.Message);
                    this.UnregisterProcess();
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                        throw;
                    }
                }
            }

            return null;
        }

# endregion

# region Private Methods

        /// <summary>
        /// The lock covers only the open check and the device call, so a concurrent close cannot
        /// null idMap between them. A failed status also calls UnregisterProcess, while ReadBytes
        /// only returns false on failure.
        /// </summary>
        bool GetBytesAvailable(out uint bytesAvailable) {
            bytesAvailable = 0;
            FTDI.FT_STATUS status;
// ReSharper disable InconsistentlySynchronizedField
            lock (this.lastCategory) {
                if (!base.DeployMenuItem()) {
                    DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"GetBytesAvailable: Failed to get number of bytes available to read as the connection has closed.");
                    return false;
                }

                status = this.idMap.GetRxBytesAvailable(ref bytesAvailable);
            }
// ReSharper restore InconsistentlySynchronizedField
            if (status != FTDI.FT_STATUS.FT_OK) {
                DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"GetBytesAvailable: Failed to get number of bytes available to read (error " + status + @")");
                this.UnregisterProcess();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads at most bytesToRead bytes without waiting. ReadExactBytes checks the count first,
        /// so the bytes are already queued when this is called.
        /// </summary>
        bool ReadBytes(byte[] buffer, uint bytesToRead, out uint bytesRead) {
            bytesRead = 0;
            FTDI.FT_STATUS status;
// ReSharper disable InconsistentlySynchronizedField
            lock (this.lastCategory) {
                if (!base.DeployMenuItem()) {
                    DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"ReadBytes: Failed to read data as the connection has closed.");
                    return false;
                }

                status = this.idMap.Read(buffer, bytesToRead, ref bytesRead);
            }
// ReSharper restore InconsistentlySynchronizedField
            if (status != FTDI.FT_STATUS.FT_OK) {
                DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"ReadBytes: Failed to read data (error " + status + @")");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Polls the receive queue every 5 ms until at least count bytes are queued, then reads
        /// exactly count bytes. While the connection stays open with too few bytes, this blocks
        /// with no limit. It returns false if the connection closes, if a read fails or if the read
        /// comes back short, and ReceiveLoop then ends.
        /// </summary>
        bool ReadExactBytes(byte[] buffer, uint count) {
            uint uintByte = 0;
            while (uintByte < count) {
                if (!this.GetBytesAvailable(out uintByte)) {
                    return false;
                }

                if (uintByte < count) {
                    Thread.Sleep(5);
                }
            }

            uint bytesRead;
            bool success = this.ReadBytes(buffer, count, out bytesRead);
            if (!success) {
                return false;
            }

            if (bytesRead != count) {
                DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"ReadBytes: Asked for {0} but got {1}", count, bytesRead);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads count bytes and writes them into the ring one at a time, wrapping writePointer at
        /// 256. The 256-byte temporary buffer is large enough: ReceiveLoop asks for at most 3 bytes
        /// for a header, or for length + 4 minus the 3 or more bytes already held, which is at most
        /// 255 + 4 - 3 = 256.
        /// </summary>
        bool ReadIntoCircularBuffer(byte[] circularBuffer, ref uint writePointer, uint count) {
            byte[] readBuffer = new byte[0x100];
            if (!this.ReadExactBytes(readBuffer, count)) {
                return false;
            }

            for (uint uintByte = 0; uintByte < count; ++uintByte) {
                circularBuffer[writePointer] = readBuffer[uintByte];
                IncrementCircular(ref writePointer, 0x100);
            }

            return true;
        }

        /// <summary>
        /// readPointer is passed by value, so the caller's pointer does not move. Copying byte by
        /// byte handles a frame that wraps past index 255.
        /// </summary>
        void CopyFromCircularBuffer(byte[] circularBuffer, uint readPointer, byte[] destination, uint count) {
            for (int byteIndex = 0; byteIndex < count; ++byteIndex) {
                destination[byteIndex] = circularBuffer[readPointer];
                IncrementCircular(ref readPointer, 0x100);
            }
        }

        /// <summary>
        /// Checks the three header bytes without consuming them: a start byte of 2, a data type
        /// accepted by ToolbarEditorPaneSite.HideXmlFile, and a length that
        /// ToolbarEditorPaneSite.RegisterContext accepts for that type. length is set even when the
        /// last check fails.
        /// </summary>
        bool ValidHeaderInCircularBuffer(byte[] circularBuffer, uint readPointer, out uint length) {
            length = 0;

            if (circularBuffer[readPointer] != 2) {
                DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Warning, 0, @"ValidHeaderInCircularBuffer: Invalid start code.");
                return false;
            }

            IncrementCircular(ref readPointer, 0x100);
            byte dataType = circularBuffer[readPointer];

            if (!ToolbarEditorPaneSite.HideXmlFile(dataType)) {
                DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Warning, 0, @"ValidHeaderInCircularBuffer: Invalid data type {0:x2}", dataType);
                return false;
            }

            IncrementCircular(ref readPointer, 0x100);

            length = circularBuffer[readPointer];

            if (!ToolbarEditorPaneSite.RegisterContext(dataType, circularBuffer[readPointer])) {
                DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Warning, 0, @"ValidHeaderInCircularBuffer: Invalid length {0} for data type {1:x2}", length, dataType);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills a message obtained from ProjectTypePaneSite.ShowDockingPane with the 3 header
        /// bytes and then SplitImage + 1 further bytes. If RemoveFile rejects the result, the
        /// message is passed to ClearTextFile and the out value is null.
        /// </summary>
        bool CreateMessageFromCircularBuffer(byte[] circularBuffer, uint readPointer, out ProjectTypePaneSite message) {
            message = ProjectTypePaneSite.ShowDockingPane();

            this.CopyFromCircularBuffer(circularBuffer, readPointer, message.FreeDrive, 3);
            // Moves only the local copy of the pointer past the header, so the caller still points
            // at the start byte.
            AdvanceCircular(ref readPointer, 3, 0x100);

            this.CopyFromCircularBuffer(circularBuffer, readPointer, message.CloneTextFile, message.SplitImage + 1);

            if (!message.RemoveFile()) {
                DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"CreateMessageFromCircularBuffer: Message failed CRC. Message type {0:x2} length {1}", message.ExtractFunction, message.SplitImage);
                ProjectTypePaneSite.ClearTextFile(message);
                message = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Routes a message along one of three paths. Either it is the awaited reply (its code
        /// matches, or any code 0xFF arrives while a reply is awaited), or it goes to a registered
        /// handler, or it is dropped. Code 0x90 is dispatched but not traced at verbose level.
        /// </summary>
        void HandleRxMessage(ProjectTypePaneSite message) {
            if (message.ExtractFunction == this.expectedReplyCode
                || this.expectedReplyCode != 0 && message.ExtractFunction == 0xFF) {
                // The expected code is cleared before the event is set, so one reply can satisfy
                // only one wait.
                this.ClearExpectedReply();

                this.replyMessage = message;
                this.replyReceived.Set();
            }
            else if (!this.firmwareUpdateMode) {
                if (message.ExtractFunction != 0x90) {
                    DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Verbose, 0, @"HandleRxMessage: Handle message {0}", message);
                }

                // A handler takes the message and it is not passed to ClearTextFile here. Messages
                // with no handler are passed to it right away.
                if (this.rxMessageHandlers.ContainsKey(message.ExtractFunction)) {
                    RegistryResolverPaneSite handler = this.rxMessageHandlers[message.ExtractFunction];
                    if (handler != null) {
                        try {
                            handler(message);
                        }
                        catch (Exception ex) {
                            DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"HandleRxMessage: Handler failed with {0}", ex);
                            if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                                throw;
                            }
                        }
                    }
                }
                else {
                    DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Information, 0, @"HandleRxMessage: Unexpected message code: 0x{0:x2}", message.ExtractFunction);
                    ProjectTypePaneSite.ClearTextFile(message);
                }
            }
            else {
                DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"HandleRxMessage: Unexpected message code: 0x{0:x2} during firmware update", message.ExtractFunction);
                ProjectTypePaneSite.ClearTextFile(message);
            }
        }
        
        /// <summary>
        /// Runs until a read fails, keeping a count of the unconsumed bytes in the 256-byte ring.
        /// It tops up to 3 header bytes, then to the full frame of length + 4. For example, length
        /// 5 needs 9 bytes, so with 3 buffered it reads 6 more. On a bad header or a failed message
        /// check it drops one byte and rescans, which lets it resync on the next start byte.
        /// </summary>
        void ReceiveLoop() {
            byte[] circularBuffer = new byte[0x100];
            uint available = 0;
            uint writePointer = 0;
            uint readPointer = 0;

        do {
            // available can fall below 3 after a byte is dropped, so the header is topped up again
            // on every pass.
            if (available < 3) {
                uint bytesToRead = 3 - available;
                if (!this.ReadIntoCircularBuffer(circularBuffer, ref writePointer, bytesToRead)) {
                    return;
                }

                available += bytesToRead;
            }

            uint length;
            if (!this.ValidHeaderInCircularBuffer(circularBuffer, readPointer, out length)) {
                IncrementCircular(ref readPointer, 0x100);
                available--;
                continue;
            }

            // The header, payload and checksum byte, less what is already buffered. The length is
            // a single byte, so the whole frame can exceed the 256-byte ring, and the ring then
            // wraps over the header bytes before they are copied out.
            uint remaining = length + 3 + 1;
            if (available < remaining) {
                remaining -= available;
                if (!this.ReadIntoCircularBuffer(circularBuffer, ref writePointer, remaining)) {
                    return;
                }

                available += remaining;
            }
            ProjectTypePaneSite rxMessage;
            if (!this.CreateMessageFromCircularBuffer(circularBuffer, readPointer, out rxMessage)) {
                IncrementCircular(ref readPointer, 0x100);
                available--;
                continue;
            }

            this.HandleRxMessage(rxMessage);

            // After a good frame, readPointer jumps past the whole frame. For example, a pointer
            // of 250 with length 5 becomes (250 + 9) % 256 = 3, and available falls by the same 9.
            uint totalLen = length + 3 + 1;
            AdvanceCircular(ref readPointer, totalLen, 0x100);
            available -= totalLen;

        } while (true);
        }

        /// <summary>
        /// Thread entry point. A normal return from ReceiveLoop ends the thread quietly, and
        /// CleanTextFile replaces the finished thread on the next open.
        /// </summary>
        void ReceiverThread() {
            ControlProviderPaneSite.DisconnectServer();

            try {
                this.ReceiveLoop();
            }
            catch (Exception ex) {
                DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"ReceiverThread: Failed because: {0}", ex);
                try {
                    // An exception shuts down the connection if it is still open, so senders do
                    // not keep waiting on a link that has no reader. The error may still be
                    // rethrown afterwards, depending on the process setting.
                    if (base.DeployMenuItem()) {
                        this.UnregisterProcess();
                    }
                }
                catch (Exception closeEx) {
                    DialogInfoPaneSite.tracer.TraceEvent(TraceEventType.Error, 0, @"ReceiverThread: Trying to close after error failed because: {0}", closeEx);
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
        /// Advances the pointer by one and wraps it to the range 0 to size - 1; for example 255
        /// becomes 0 when size is 256.
        /// </summary>
        static void IncrementCircular(ref uint pointer, uint size) {
            ++pointer;
            pointer %= size;
        }

        /// <summary>
        /// Advances the pointer by count and wraps it with modulo, so 254 advanced by 5 becomes 3
        /// when size is 256.
        /// </summary>
        static void AdvanceCircular(ref uint pointer, uint count, uint size) {
            pointer += count;
            pointer %= size;
        }

        /// <summary>
        /// Code 0 means no reply is awaited. HandleRxMessage only treats 0xFF as a reply while this
        /// code is nonzero.
        /// </summary>
        void ClearExpectedReply() {
            this.expectedReplyCode = 0;
        }

# endregion

# region Fields

        /// <summary>
        /// Longest time in milliseconds that OrderTreeNode waits for the reply after a send.
        /// </summary>
        private const int ReplyTimeoutMs = 1000;

        private const uint NoReplyCode = 0;

        private static readonly SeverityTraceSource tracer = new SeverityTraceSource(@"SyncCardConnection", true);

        /// <summary>
        /// Written by the sending thread under sendLock and cleared by the receiver thread when a
        /// reply arrives.
        /// </summary>
        private uint expectedReplyCode;

        /// <summary>
        /// Single slot for the reply, filled by the receiver thread just before it sets
        /// replyReceived.
        /// </summary>
        private ProjectTypePaneSite replyMessage;

        /// <summary>
        /// Replaced by CleanTextFile once the previous thread has run and stopped, because a Thread
        /// object cannot be started twice.
        /// </summary>
        private Thread receiverThread;

        /// <summary>
        /// Set by UncheckAddin and cleared by IncreasePane, and read on the receiver thread for
        /// each message that is not the awaited reply.
        /// </summary>
        private bool firmwareUpdateMode;

        readonly object sendLock = new object();

        /// <summary>
        /// An AutoResetEvent, so each Set releases exactly one WaitOne and then resets itself.
        /// </summary>
        readonly EventWaitHandle replyReceived = new AutoResetEvent(false);

        /// <summary>
        /// Keyed by message code. It is read on the receiver thread for each unsolicited message
        /// and filled through ToggleConnection.
        /// </summary>
        private readonly Dictionary<byte, RegistryResolverPaneSite>
            rxMessageHandlers = new Dictionary<byte, RegistryResolverPaneSite>();

# endregion
    }
}
