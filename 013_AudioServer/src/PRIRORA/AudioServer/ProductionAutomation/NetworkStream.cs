#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.AudioServer.NetworkSerialStreaming;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using AudioServer;

#endregion
namespace PRIRORA.AudioServer.ProductionAutomation
{
    class NetworkStream : IChecksNetworkStreamPacket, IHandlesNetworkStreamPacket
    {
        /// <summary>
        /// Command frames are start byte, byte count, type, command Id MSB and LSB, body, then one
        /// checksum byte; Ack and Nack frames are bare 1 and 2 byte messages told apart by their
        /// first byte.
        /// </summary>
        private const byte kMessageStart = 0xF1; // Our own special network messages starts with this - don't confuse with PS Net messages!
        private const byte kCommand = 0xFF;
        private const byte kAck = 0x04;
        private const byte kNack = 0x05;
        private const int kHeaderLength = 5;
        private const int kLengthIndex = 1;
        private const int kTypeIndex = 2;
        private const int kCmdIdMsbIndex = 3;
        private const int kCmdIdLsbIndex = 4;
        private const int kChecksumLength = 1;
        /// <summary>
        /// The byte count is a single byte, so the largest frame is 255 + 3 + 1 = 259 bytes; every
        /// received message buffer is allocated at this size.
        /// </summary>
        private const int kMaxMessageLength = 259;
        /// <summary>
        /// Header plus checksum with an empty body: 5 + 1 = 6.
        /// </summary>
        private const int kMinMessageLength = 6;

        private static readonly SeverityTraceSource txTrace = new SeverityTraceSource("ProdAutoTx", SourceLevels.Warning);
        private static readonly SeverityTraceSource rxTrace = new SeverityTraceSource("ProdAutoRx", SourceLevels.Warning);

        private readonly NetworkSerialStream serialStream;
        private DialogSet settings;
        private readonly ActivitySerializer serializer;

        private int rateCounterBytes;
        private int lastSendTickCount;

        private readonly Queue<VectorManager> rxQueue = new Queue<VectorManager>();
        private readonly object rxLock = new object();
        private readonly Queue<WindowService> txQueue = new Queue<WindowService>();
        private readonly object txLock = new object();

        #region Internal Classes

        /// <summary>
        /// Encapsulates data to be transmitted to the Production Automation system.
        /// </summary>
        public class WindowService : ConditionQueue
        {
            private int writeIndex;
            private int numTxAttempts;

            /// <summary>
            /// Hidden constructor for internal use.
            /// </summary>
            private WindowService(int maxMessageLength) : base(maxMessageLength)
            {
                NumTxAttempts = 0;
                // Writing always starts at the body, after the 5 header bytes.
                writeIndex = kHeaderLength;
            }
            /// <summary>
            /// The buffer is sized to header + body + checksum exactly; writes past bodyLength
            /// throw, so callers must give the full body size up front.
            /// </summary>
            public WindowService(ushort cmdId, int bodyLength) : this(bodyLength + kHeaderLength + kChecksumLength)
            {
                messageData[0] = kMessageStart;
                messageData[kTypeIndex] = kCommand;
                messageData[kCmdIdMsbIndex] = (byte)(cmdId >> 8);
                messageData[kCmdIdLsbIndex] = (byte)(cmdId & 0xFF);

                // With no body written, the length is the 6 byte minimum; each write moves it to
                // writeIndex + 1 so the trailing checksum byte is always counted.
                MessageLength = kMinMessageLength;
            }

            /// <summary>
			/// Create a new message instance, containing a control message - either Ack or Nack.
			/// </summary>
			/// <param name="withAck">True if we want to send an Ack.</param>
			/// <param name="withNack">True if we want to send a Nack.</param>
			/// <param name="nackError">If withNack==true, this is the error code which will be contained in the Nack.</param>
			public WindowService(bool withAck = false, bool withNack = false, NackErrorCodes nackError = 0)
				: this(withAck ? 1 : 2)
            {
                if (withAck)
                {
                    messageData[0] = kAck;
                    MessageLength = 1;
                }
                else if (withNack)
                {
                    messageData[0] = kNack;
                    messageData[kLengthIndex] = (byte)nackError;
                    MessageLength = 2;
                }
            }

            /// <summary>
            /// Get or set the number of Tx attempts so far for this message.  Inc by the caller.
            /// </summary>
            public int NumTxAttempts
            {
                get { return numTxAttempts; }
                set { numTxAttempts = value; }
            }

            /// <summary>
            /// Universal check method for subsequent write methods below
            /// </summary>
            private bool CanWrite(int index, int numBytes = 1)
            {
                // Index is valid & Not stomping the final checksum byte.
                return (index >= kHeaderLength)
                    && ((index + numBytes - 1) < messageData.Length - 1);
            }

            private void UpdateMessageLength()
            {
                MessageLength = writeIndex + 1;
            }

            /// <summary>
            /// Write a byte into the packet.
            /// </summary>
            public void ExitPackage(byte value)
            {
                if (CanWrite(writeIndex))
                {
                    messageData[writeIndex++] = value;
                    UpdateMessageLength();
                }
                else
                {
                    throw new IndexOutOfRangeException("PendingTxMessage.WriteByte() found insufficient buffer space for write.");
                }
            }

            /// <summary>
            /// Write a UInt16 value into the packet, in MSB-LSB format.
            /// </summary>
            public void InsertControl(ushort value)
            {
                if (CanWrite(writeIndex, 2))
                {
                    messageData[writeIndex] = (byte)(value >> 8);
                    messageData[writeIndex + 1] = (byte)(value & 0xFF);
                    writeIndex += 2;
                    UpdateMessageLength();
                }
                else
                {
                    throw new IndexOutOfRangeException("PendingTxMessage.WriteUInt16() found insufficient buffer space for write.");
                }
            }

            /// <summary>
            /// Convert a string into its ASCII bytes.
            /// </summary>
            private static byte[] ToAsciiBytes(string text)
            {
                // Characters outside ASCII are replaced by the ASCII encoder's fallback character,
                // so each char still yields exactly one byte.
                Encoding ascii = Encoding.ASCII;
                Encoding unicode = Encoding.Unicode;

                byte[] unicodeBytes = unicode.GetBytes(text);
                return Encoding.Convert(unicode, ascii, unicodeBytes);
            }

            /// <summary>
            /// Write a string into the packet, without zero termination.
            /// </summary>
            public void ExtractControl(string text)
            {
                byte[] asciiBytes = ToAsciiBytes(text);

                if (CanWrite(writeIndex, asciiBytes.Length))
                {
                    foreach (byte asciiByte in asciiBytes)
                    {
                        messageData[writeIndex++] = asciiByte;
                    }
                    UpdateMessageLength();
                }
                else
                {
                    throw new IndexOutOfRangeException(string.Format("PendingTxMessage.WriteString() found insufficient buffer space to write \"{0}\".", text));
                }
            }

            /// <summary>
            /// Write a fixed length string into the packet, zero padding it to the specified length.
            /// </summary>
            public void ConnectPath(string text, int length)
            {
                // Space is checked for the padded length, not the text length; text longer than
                // length is truncated to length bytes.
                if (CanWrite(writeIndex, length))
                {
                    byte[] asciiBytes = ToAsciiBytes(text);

                    for (int i = 0; i < Math.Min(asciiBytes.Length, length); ++i)
                    {
                        messageData[writeIndex++] = asciiBytes[i];
                    }

                    // Starts at the text length, so no padding is written when the text fills or
                    // exceeds length.
                    for (int i = asciiBytes.Length; i < length; ++i)
                    {
                        messageData[writeIndex++] = 0x00;
                    }

                    UpdateMessageLength();
                }
                else
                {
                    throw new IndexOutOfRangeException(string.Format("PendingTxMessage.WriteFixedLengthString() found insufficient buffer space for length {0} (data \"{1}\").", length, text));
                }
            }
        }

        #region ConditionQueue

        public abstract class ConditionQueue
        {
            private int messageLength;
            protected readonly byte[] messageData;

            protected ConditionQueue(int maxMessageLength)
            {
                messageData = new byte[maxMessageLength];
            }

            #region Properties

            /// <summary>
            /// Get the message length.
            /// </summary>
            public int MessageLength
            {
                get { return messageLength; }
                internal set { messageLength = value; }
            }

            /// <summary>
            /// Get the message data array.
            /// </summary>
            public byte[] DisposeGroup
            {
                get { return messageData; }
            }

            /// <summary>
            /// Returns true if the message is a command message.
            /// </summary>
            public bool QuoteActivity()
            {
                return messageData[0] == kMessageStart;
            }

            /// <summary>
            /// Get the message command Id of a command message.
            /// </summary>
            public ushort DisposeStream
            {
                // Reads the big-endian command Id from header bytes 3 and 4; only meaningful for
                // command frames.
                get { return (ushort)((messageData[kCmdIdMsbIndex] << 8) + messageData[kCmdIdLsbIndex]); }
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Encapsulates data received from the Production Automation system.
        /// </summary>
        public class VectorManager : ConditionQueue
        {
            #region Internal Vars

            private int readIndex;

            #endregion

            /// <summary>
            /// Constructor, parsing starts at the message body.
            /// </summary>
            public VectorManager() : base(kMaxMessageLength)
            {
                readIndex = kHeaderLength;
                // Zero until ProcessPacket sets the received length; CanRead then refuses every
                // read.
                MessageLength = 0;
            }

            #region Properties

            /// <summary>
            /// Body size is the frame length less header and checksum, for example 10 - 5 - 1 = 4.
            /// </summary>
            public int BatchBuildEmulator
            {
                get { return MessageLength - kHeaderLength - kChecksumLength; }
            }

            public bool DeployCommand()
            {
                return messageData[0] == kAck;
            }

            public bool ReplacePage(out NackErrorCodes nackError)
            {
                bool isNack = messageData[0] == kNack;

                if (isNack)
                {
                    nackError = (NackErrorCodes)messageData[kLengthIndex];
                    return isNack;
                }

                nackError = 0;
                return isNack;
            }

            #endregion

            #region Data access

            /// <summary>
            /// Universal boundary checker for the Get methods below, to ensure the requested "num" of bytes starting at "index" are actual message body data, rather thand eg message header, checksum, msg end.
            /// </summary>
            private bool CanRead(int index, int numBytes = 1)
            {
                // validate boundaries
                return (index >= kHeaderLength)
                       && ((index + numBytes - 1) < MessageLength - 1);
            }

            /// <summary>
            /// Read a byte from the packet.
            /// </summary>
            public byte InsertEmulator()
            {
                if (CanRead(readIndex, 1))
                {
                    return messageData[readIndex++];
                }
                else
                {
                    throw new IndexOutOfRangeException("PendingRxMessage.GetByte() found insufficient data available.");
                }
            }

            /// <summary>
            /// Read a UInt16 value from the packet.
            /// </summary>
            public ushort CopyCondition()
            {
                if (CanRead(readIndex, 2))
                {
                    ushort value = (ushort)((messageData[readIndex] << 8) + messageData[readIndex + 1]);
                    readIndex += 2;
                    return value;
                }
                else
                {
                    throw new IndexOutOfRangeException("PendingRxMessage.GetUInt16() found insufficient data available.");
                }
            }

            #endregion
        }

        #endregion Internal Classes

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public NetworkStream(DialogSet settings, ActivitySerializer serializer)
        {
            this.serializer = serializer;
            this.settings = settings;

            // The stream calls back into this object through CheckPacket to find frame boundaries
            // and ProcessPacket to deliver complete frames.
            serialStream = new NetworkSerialStream("ProductionAutomation", NetAdapterId.StudioIntegration, 10001, this, this, kMaxMessageLength);

            Thread commsThread = new Thread(CommsThreadLoop) { IsBackground = true, Name = "Production Automation Comms Thread" };
            ThreadManager.Add(commsThread);
            commsThread.Start();

            new PressHoldSwitch(new LedEventTriggerSwitchAssignerFunction("ProductionAutomationRestartConnection", AssignerRegularity.PerConsole, 0, 0, new string[] { "Rsrt", "Restart Comms" }, RestartConnection, LedStatus.Flash, LedStatus.On, LedColourType.NotSet).Id, "PressHold.ProductionAutomationRestartConnection", false, false, null, null);
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Stop any connection timeouts
        /// </summary>
        public void DisconnectFunction()
        {
            // disable any timeouts
            serialStream.EnableConnection();
        }

        private void RestartConnection()
        {
            rxTrace.TraceEvent(TraceEventType.Warning, "Manual Comms restart requested");
            serialStream.RestartNetworkConnection();
        }
        #region MISC CRAP

        public void ToggleDirectory(DialogSet settings)
        {
            this.settings = settings;
        }
        #endregion MISC CRAP
        private void CommsThreadLoop()
        {
            // Runs until application shutdown; each pass handles at most one received message,
            // then at most one transmit, so incoming frames and resends are interleaved.
            ThreadManager.Add((string)null);

            Stopwatch ackTimer = new Stopwatch();

            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                bool didWork = false;

                VectorManager rxMessage = null;

                lock (rxLock)
                {
                    if (rxQueue.Count > 0)
                    {
                        rxMessage = rxQueue.Dequeue();
                    }
                }

                if (rxMessage != null) // Just RX'd a message
                {
                    didWork = true;

                    bool isAck = rxMessage.DeployCommand(); // Is Ack?
                    NackErrorCodes nackError;
                    bool isNack = rxMessage.ReplacePage(out nackError); // Is Nack?

                    if (isAck)
                    {
                        lock (txLock)
                        {
                            // Just RX'd an Ack, so can discard the first message in the Tx Pending Control Queue if it has been transmitted at least once
                            if (txQueue.Count > 0 && txQueue.Peek().NumTxAttempts >= 1)
                            {
                                txQueue.Dequeue(); // Finished with this one!
                            }
                        }
                    }
                    else if (isNack)
                    {
                        rxTrace.TraceEvent(TraceEventType.Error, 0, "Received Nack with code(s) 0x{0:x}", nackError);
                    }
                    else
                    {
                        // Received command message - handle it and queue an Ack/Nack
                        bool handled = HandleReceivedPacket(rxMessage, out nackError);
                        // The reply goes straight to the socket rather than through txQueue, so it
                        // is neither retried nor awaited.
                        if (settings.TransmitAcks)
                        {
                            WindowService reply = new WindowService(handled, !handled, nackError);
                            TransmitMessage(reply);
                        }
                    }
                }

                // See what's next in the Tx Pending Control Queue
                WindowService txMessage = null;
                bool sendMessage = true;

                lock (txLock)
                {
                    if (txQueue.Count > 0)
                    {
                        txMessage = txQueue.Peek();
                    }
                }

                if (txMessage != null)
                {
                    // if already sent this message (at least) once, expire or re-Tx...
                    int numTxAttempts = txMessage.NumTxAttempts;
                    if (numTxAttempts >= 1)
                    {
                        // ackTimer measures time since the last send of any message; the head is
                        // only resent once TransmitTimeout milliseconds have passed with no Ack.
                        if (ackTimer.ElapsedMilliseconds < settings.TransmitTimeout)
                        {
                            // Timeout not reached - defer sending
                            sendMessage = false;
                        }
                        else if (!settings.ExpectAcks || (numTxAttempts >= settings.TxAttemptLimit))
                        {
                            // Message not expecting any Ack, or too many retries already - discard in favour of newer messages
                            lock (txLock)
                            {
                                // After this discard, sendMessage stays true, so the next queued
                                // message is sent in the same pass.
                                txQueue.Dequeue();
                            }
                            txTrace.TraceEvent(TraceEventType.Error, 0, "Discarded Tx packet Cmd {0} as no Ack received.", txMessage.DisposeStream);
                        }
                    }
                }

                if (sendMessage)
                {
                    lock (txLock)
                    {
                        if (txQueue.Count > 0)
                        {
                            // Without expected Acks, a message is removed as soon as it is sent
                            // and is sent only once; with Acks it stays at the head until
                            // acknowledged or expired.
                            txMessage = settings.ExpectAcks ? txQueue.Peek() : txQueue.Dequeue();
                            didWork = true;
                            TransmitMessage(txMessage); // Push to the socket
                            ++txMessage.NumTxAttempts;
                            ackTimer.Restart(); // start the timer for Ack timeout
                        }
                    }
                }

                // No processing needed (no Queue items...?) so sleep for a while
                if (!didWork)
                {
                    Thread.Sleep(20);
                }
            }
        }

        /// <summary>
        /// Calculate the checksum value for the given message (range: from the command Id to msg[length - 2]).  Result is in 2's complement format, to be added to the checksum bytes.
        /// </summary>
        private byte CalculateChecksum(ConditionQueue message)
        {
            byte checksum = 0;

            if (message.MessageLength >= kMinMessageLength)
            {
                int sum = 0;
                byte[] data = message.DisposeGroup;
                // Sums the bytes covered by the byte count, from the command Id MSB up to the byte
                // before the checksum; for count 5 that is indices 3 to 7.
                byte byteCount = data[kLengthIndex];

                int lastIndex = kCmdIdMsbIndex + byteCount - 1;

                for (int i = kCmdIdMsbIndex; i <= lastIndex; ++i)
                {
                    sum += data[i];
                }

                // 2's complement
                checksum = (byte)(~sum + 1 & 0xFF);
            }

            return checksum;
        }

        /// <summary>
        /// Unpack the message we've just received, updating the state of this ProductionAutomation object accordingly.
        /// </summary>
        private bool HandleReceivedPacket(VectorManager message, out NackErrorCodes nackError)
        {
            nackError = 0;

            if (!message.QuoteActivity())
            {
                nackError |= NackErrorCodes.UndefinedError;
                rxTrace.TraceEvent(TraceEventType.Error, 0, "HandleReceivedPacket: Invalid message type.");
            }
            else if (message.MessageLength < kMinMessageLength)
            {
                nackError |= NackErrorCodes.UndefinedError;
                rxTrace.TraceEvent(TraceEventType.Error, 0, "HandleReceivedPacket: Message too short.");
            }
            else if (message.DisposeGroup[kLengthIndex] != message.MessageLength - kCmdIdMsbIndex - kChecksumLength)
            {
                nackError |= NackErrorCodes.UndefinedError;
                rxTrace.TraceEvent(TraceEventType.Error, 0, "HandleReceivedPacket: ByteCount/MessageLength mismatch.");
            }
            else if (message.DisposeGroup[message.MessageLength - 1] != CalculateChecksum(message))
            {
                nackError |= NackErrorCodes.ChecksumError;
                rxTrace.TraceEvent(TraceEventType.Error, 0, "HandleReceivedPacket: Checksum doesn't match calculated checksum.");
            }
            else
            {
                // The serializer decides the result for valid frames; a zero code means handled
                // and leads to an Ack.
                nackError = serializer.DisposeGroup(message);
            }

            if (rxTrace.Switch.ShouldTrace(TraceEventType.Information))
            {
                rxTrace.TraceEvent(TraceEventType.Information, 0, FormatMessage(message));
            }

            return nackError == 0;
        }
        #endregion Methods

        #region Implementation of IChecksNetworkStreamPacket and IHandlesNetworkStreamPacket (by design left public for this class)

        /// <summary>
        /// Returns false for an empty buffer or an unknown first byte; otherwise sets either
        /// numBytesNeeded, when more data is required, or messageLength, once a whole frame is
        /// present.
        /// </summary>
        bool IChecksNetworkStreamPacket.CheckPacket(int numBytes, GetByte getByte, out int numBytesNeeded, out int messageLength)
        {
            numBytesNeeded = 0;
            messageLength = 0;
            bool isValid = true;

            if (numBytes <= 0)
            {
                isValid = false;
            }
            else
            {
                byte firstByte = getByte(0);
                if (firstByte == kAck)
                {
                    messageLength = 1;
                }
                else if (firstByte == kNack)
                {
                    if (numBytes < 2)
                    {
                        numBytesNeeded = 1;
                    }
                    else
                    {
                        messageLength = 2;
                    }
                }
                else if (firstByte == kMessageStart)
                {
                    if (numBytes < kMinMessageLength)
                    {
                        numBytesNeeded = kMinMessageLength - numBytes;
                    }
                    else
                    {
                        // The byte count covers everything from the command Id to the byte before
                        // the checksum, so the frame is count + 3 + 1 bytes; a count of 5 gives 9.
                        int totalLength = getByte(kLengthIndex) + kCmdIdMsbIndex + kChecksumLength;

                        if (numBytes < totalLength)
                        {
                            numBytesNeeded = totalLength - numBytes;
                        }
                        else
                        {
                            messageLength = totalLength;
                        }
                    }
                }
                else
                {
                    isValid = false;
                }
            }

            return isValid;
        }

        void IHandlesNetworkStreamPacket.ProcessPacket(int messageLength, GetByte getByte)
        {
            // Command frames shorter than 6 bytes are logged and dropped here; Ack and Nack
            // frames are queued like any other message.
            if (messageLength <= 0 || (messageLength < kMinMessageLength && getByte(0) == kMessageStart))
            {
                rxTrace.TraceEvent(TraceEventType.Error, 0, "ProcessPacket called with invalid message length {0}", messageLength);
            }
            else
            {
                VectorManager message = new VectorManager();
                byte[] data = message.DisposeGroup;

                for (int i = 0; i < messageLength; ++i)
                {
                    data[i] = getByte(i);
                }

                message.MessageLength = messageLength;
                lock (rxLock)
                {
                    rxQueue.Enqueue(message);
                }
            }
        }

        #endregion

        /// <summary>
        /// Put the specified message into the Tx queue, delaying the caller if needed to respect the maximum data send rate.
        /// </summary>
        public void ExtractSolution(WindowService message)
        {
            lock (txLock)
            {
                txQueue.Enqueue(message);
            }

            // The settings value is in bytes per second; zero turns throttling off.
            int maxMessageSendRateBps = settings.MaxDataSendRate; // 0 => off

            // Hack to avoid flooding the network with Tx data
            if (maxMessageSendRateBps != 0)
            {
                int systemTickCountMs = Environment.TickCount;
                int elapsedTimeMs = systemTickCountMs - lastSendTickCount;
                // Environment.TickCount wraps about every 24.9 days; a negative difference is
                // treated as a long gap, so the counter empties fully.
                if (elapsedTimeMs < 0)
                {
                    elapsedTimeMs = int.MaxValue;
                }

                double maxMessageSendRateBytesPerMs = maxMessageSendRateBps / 1000.0;
                // Leaky bucket: the bytes held drain at the allowed rate over the elapsed time. At
                // 10000 B/s with 100 bytes held and 5 ms elapsed, 100 - 10 * 5 = 50 bytes remain.
                double numBytesInRateCounter = rateCounterBytes - (maxMessageSendRateBytesPerMs * elapsedTimeMs);
                if (numBytesInRateCounter < 0)
                {
                    numBytesInRateCounter = 0;
                }
                lastSendTickCount = systemTickCountMs;

                rateCounterBytes = (int)numBytesInRateCounter + message.MessageLength;

                // Do we need to delay?
                if (rateCounterBytes > (maxMessageSendRateBytesPerMs * 20))
                {
                    int delayMs = (int)(rateCounterBytes / maxMessageSendRateBytesPerMs);
                    // The message is already queued, so skipping the delay only gives up the
                    // throttle for this call.
                    if (delayMs > 1000)
                    {
                        // 1000ms == crash timer is currently 3 seconds...
                        txTrace.TraceEvent(TraceEventType.Error, 0, "QueueToSend delay request {0} > 1000ms", delayMs);
                        return;
                    }
                    Thread.Sleep(delayMs);
                }
            }
        }

        /// <summary>
        /// Format and transmit a message to the Production Automation system.
        /// </summary>
        private void TransmitMessage(WindowService message)
        {
            if (message.QuoteActivity())
            {
                // Byte count and checksum are filled in at send time, so body writes made after
                // construction are always covered; Ack and Nack frames are sent unchanged.
                message.DisposeGroup[kLengthIndex] = (byte)(message.MessageLength - kCmdIdMsbIndex - kChecksumLength);
                message.DisposeGroup[message.MessageLength - 1] = CalculateChecksum(message);
            }

            // The length passed limits the bytes sent; any unused buffer space after MessageLength
            // is not transmitted.
            serialStream.TransmitPacket(message.DisposeGroup, message.MessageLength);

            if (txTrace.Switch.ShouldTrace(TraceEventType.Information))
            {
                txTrace.TraceEvent(TraceEventType.Information, 0, FormatMessage(message));
            }
        }
        private string FormatMessage(ConditionQueue message)
        {
            // Formats the whole buffer, so for received messages the unused space up to 259 bytes
            // is included too.
            return message.DisposeGroup.Select(b => string.Format("{0:X}", b)).AsString(false);
        }
        /// <summary>
        /// Flag values, so one Nack byte can carry several codes combined with OR.
        /// </summary>
        [Flags]
        public enum NackErrorCodes : byte
        {
            NoError = 0x00,
            ProtocolError = 0x01,
            ChecksumError = 0x02,
            ByteCountError = 0x04,

            // not part of protocol - for my use
            InterfaceError = 0x08,
            UndefinedError = 0x10,
            Timeout = 0x20,
            CommandUnsupported = 0x40
        }
    }
}
