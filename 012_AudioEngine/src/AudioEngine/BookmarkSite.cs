namespace AudioEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    using PRIRORA.AudioEngineLib;
    using PRIRORA.Severity;
    using PRIRORA.NetworkTypes.Redundancy;
    using PRIRORA.NetworkUtils;
    using PRIRORA.UtilsLib;

    /// <summary>Class to manage network connections for AudioEngine.</summary>
    public class NetworkConnection
    {
        #region Public Events

        /// <summary>
        /// This is the same lock-free compare-exchange subscription pattern as on the other event.
        /// It is raised whenever the connection state changes.
        /// </summary>
        public event EventHandler ConnectedChanged
        {
            add
            {
                EventHandler previous = this.connectionStateChanged;
                EventHandler current;
                do
                {
                    current = previous;
                    EventHandler newValue = (EventHandler)Delegate.Combine(current, value);
                    previous = System.Threading.Interlocked.CompareExchange(ref this.connectionStateChanged, newValue, current);
                }
                while (previous != current);
            }

            remove
            {
                EventHandler previous = this.connectionStateChanged;
                EventHandler current;
                do
                {
                    current = previous;
                    EventHandler newValue = (EventHandler)Delegate.Remove(current, value);
                    previous = System.Threading.Interlocked.CompareExchange(ref this.connectionStateChanged, newValue, current);
                }
                while (previous != current);
            }
        }

        #endregion

        #region Constants

        /// <summary>The connect timeout in milliseconds.</summary>
        public const int nextPropStore = 2000;

        /// <summary>The TCP port the DSP engine listens on.</summary>
        public static int DspPort = 50000;
        #endregion

        #region Static Fields

        /// <summary>Logging device variable.</summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("NetworkConnection", true);
        #endregion

        #region Fields

        /// <summary>Contains the name of the host this connection is used for.</summary>
        private readonly string hostName;

        /// <summary>Holds the primary or failover network rank associated with this NetworkConnection instance.</summary>
        private readonly NetworkRank networkRank;

        /// <summary>The control unit we're ultimately used for.</summary>
        private readonly Connection controlUnit;

        /// <summary>Contains the IP address of the TCP server.</summary>
        private IPAddress ipAddress;

        /// <summary>Counts the connection attempts.</summary>
        private int connectAttempts;

        /// <summary>Holds the current state of this network connection.</summary>
        private NetworkConnectionState state;

        /// <summary>
        /// Stores the <see cref="EventHandler"/> that is invoked anytime the connection state changes.
        /// </summary>
        private EventHandler connectionStateChanged;

        private TcpClient tcpClient;

        private SeverityTraceSource managementTrace;

        /// <summary>Protects multithreaded access to the network IP address and TCP client.</summary>
        private readonly object addressLock = new object();

        /// <summary>Synchronises the connect and reconnect states.</summary>
        private readonly object stateLock = new object();

        /// <summary>Holds a queue of messages to transmit.</summary>
        private readonly Queue<ServerContext> transmitQueue = new Queue<ServerContext>();

        /// <summary>Protects multithreaded access to the Tx queue.</summary>
        private readonly object queueLock = new object();

        /// <summary>Signals the transmitter thread that a message is available.</summary>
        private readonly AutoResetEvent messageAvailable = new AutoResetEvent(false);

        /// <summary>Signals the reconnection thread that a reconnect is required.</summary>
        private readonly AutoResetEvent reconnectRequired = new AutoResetEvent(false);

        #endregion

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="NetworkConnection"/> class.</summary>
        /// <param name="controlUnit">The device.</param>
        /// <param name="hostName">Blacklight, Blackstar or Blacklight.</param>
        /// <param name="networkRank">Is the NetworkConnection is on the primary or failover network.</param>
        public NetworkConnection(Connection controlUnit, string hostName, NetworkRank networkRank)
        {
            // The connection starts disconnected. The reconnection thread does nothing until
            // OpenConnection supplies an address and signals reconnectRequired.
            this.state = NetworkConnectionState.Disconnected;

            this.controlUnit = controlUnit;
            this.hostName = hostName;
            this.networkRank = networkRank;

            // Start a thread for transmitting commands
            Thread transmitter = new Thread(this.TransmitterThread)
            {
                IsBackground = true,
                Name = this.hostName + " Driver Tx Thread"
            };
            // All three threads are background threads, so they do not keep the process alive.
            // Each loop also exits once ProcessUtil.ApplicationIsShuttingDown becomes true.
            ThreadManager.Add(transmitter);
            transmitter.Start();

            // Start a thread for receiving engine status information.
            Thread receiver = new Thread(this.ReceiverThread)
            {
                IsBackground = true,
                Name = this.hostName + " Driver Rx Thread"
            };
            ThreadManager.Add(receiver);
            receiver.Start();

            // Start a thread to reconnect to the host when the IP address or engine changes.
            Thread heartbeatThread = new Thread(this.ReconnectionThread)
            {
                IsBackground = true,
                Name = this.hostName + " Driver Network Reconnection Thread"
            };
            ThreadManager.Add(heartbeatThread);
            heartbeatThread.Start();
        }
        #endregion

        private void OnConnectionStateChanged()
        {
            // The handler is copied to a local so a concurrent unsubscribe cannot null it between
            // the check and the call.
            EventHandler connectionStateHandler = this.connectionStateChanged;
            if (connectionStateHandler != null)
            {
                connectionStateHandler(this, EventArgs.Empty);
            }
        }

        #region Public Properties

        /// <summary>Gets a value indicating whether this network connection is connected.</summary>
        public bool Connected
        {
            get
            {
                // The state is read without stateLock, so the result is only a snapshot that may
                // already be out of date.
                return this.state == NetworkConnectionState.Connected;
            }
        }

        /// <summary>Gets a value indicating whether this network connection is in the process of connecting.</summary>
        public bool PendingSync
        {
            get
            {
                return this.state == NetworkConnectionState.PendingSync;
            }
        }

        public SeverityTraceSource ManagementTrace
        {
            // The getter is private, so only this class writes trace entries through it. Every
            // trace call dereferences it, so it must be set before the connection is used.
            private get
            {
                return this.managementTrace;
            }

            set
            {
                this.managementTrace = value;
            }
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>Connect to the (Blacklight, Blackstar or Blacklight).</summary>
        /// <param name="address">The TCP address for the TCP server.</param>
        /// <param name="reconnectAttemptCount">The number of connect attempts made so far.</param>
        public void OpenConnection(string address, int reconnectAttemptCount)
        {
            lock (this.stateLock)
            {
                // Forcing the state to Disconnected lets Connect run for the new address. Any
                // existing tcpClient is not closed here.
                this.state = NetworkConnectionState.Disconnected;
            }

            // The attempt count carries on from the caller's reconnect attempts.
            this.connectAttempts = reconnectAttemptCount;

            lock (this.addressLock)
            {
                // TryParse writes null to ipAddress when parsing fails, so an invalid address
                // stops further connect attempts until a valid one is given.
                if (!IPAddress.TryParse(address, out this.ipAddress))
                {
                    this.ManagementTrace.TraceEvent(TraceEventType.Error, 0, "NetworkConnection OpenConnection for {0} failed as \"{1}\" isn't a valid IP address.", this.hostName, address);
                }
            }

            // This wakes the reconnection thread so it tries to connect without waiting for some
            // other event.
            this.reconnectRequired.Set();
        }

        /// <summary>
        /// This moves PendingSync to Connected, which is presumably what Tx/Rx sync means here.
        /// Only the caller that makes the switch logs it and raises the event, so repeated calls
        /// are harmless.
        /// </summary>
        public void HandleConnectionSyncAchieved()
        {
            bool connectionEstablished = false;

            lock (this.stateLock)
            {
                if (this.state == NetworkConnectionState.PendingSync)
                {
                    this.state = NetworkConnectionState.Connected;
                    connectionEstablished = true;
                }
            }

            if (connectionEstablished)
            {
                this.ManagementTrace.TraceEvent(TraceEventType.Information, 1, "NetworkConnection {0} Tx/Rx sync achieved so changed from {1} to {2}.", this.hostName, NetworkConnectionState.PendingSync, this.state);

                this.OnConnectionStateChanged();
            }
        }

        /// <summary>Closes any open network connection.</summary>
        public void CloseConnection()
        {
            // If no address is set there is no connection to close and the handler is not raised.
            if (this.ipAddress == null)
            {
                return;
            }

            lock (this.addressLock)
            {
                // The address is cleared first so the reconnection thread, once woken by
                // CloseTcpConnection, does not immediately reconnect.
                this.ipAddress = null;
            }

            this.CloseTcpConnection();
        }

        /// <summary>
        /// Close the TCP connection to the external interface.  Can be called from any thread, since it is also
        /// called from the ReceiverThread if it gets an error.
        /// </summary>
        private void CloseTcpConnection()
        {
            // Lock order is addressLock, then stateLock. This matches Connect, which must keep the
            // same order or the two could deadlock.
            lock (this.addressLock)
            {
                lock (this.stateLock)
                {
                    this.state = NetworkConnectionState.Disconnected;
                }

                if (this.tcpClient == null)
                {
                    // If there is no client, the method returns while still holding the lock. It
                    // skips the counter reset, the reconnect signal and the state-change event.
                    return;
                }

                try
                {
                    // Errors from closing a broken socket are swallowed because the connection is
                    // being abandoned anyway.
                    this.tcpClient.Close();
                }
                catch (Exception)
                {
                }

                this.tcpClient = null;
            }

            this.connectAttempts = 0;

            // Wakes the reconnection thread so it starts trying to reconnect straight away.
            this.reconnectRequired.Set();
            this.OnConnectionStateChanged();
        }

        /// <summary>
        /// Gets the local IP address being used for the host interface if the host is connected, or null if the host isn't connected.
        /// </summary>
        /// <returns>Local IP address if connected, or null if not.</returns>
        public string MyIpAddress()
        {
            if (this.state == NetworkConnectionState.Disconnected)
            {
                return null;
            }

            string localIp;
            try
            {
                localIp = this.tcpClient.Client.LocalEndPoint.ToString();
                localIp = localIp.Substring(0, localIp.IndexOf(':'));
            }
            catch (Exception)
            {
                localIp = null;
            }

            return localIp;
        }

        /// <summary>
        /// Send a message over the network.
        /// </summary>
        /// <param name="message">The message object.</param>
        /// <param name="sequenceNumber">Message reference.</param>
        public void SendMessage(TxMessage message, uint sequenceNumber)
        {
            // Messages sent while disconnected are dropped, not queued. Messages queued during
            // PendingSync wait for the transmitter.
            if (this.state == NetworkConnectionState.Disconnected)
            {
                return;
            }

            lock (this.queueLock)
            {
                this.transmitQueue.Enqueue(new ServerContext(message, sequenceNumber));
            }

            // The AutoResetEvent wakes the transmitter. Several Set calls before it wakes collapse
            // into one, which is fine because the transmitter re-reads the queue count.
            this.messageAvailable.Set();
        }
        #endregion

        #region Methods

        /// <summary>Opens the TCP connection to the host if an address is set and the connection is disconnected.</summary>
        private void Connect()
        {
            lock (this.addressLock)
            {
                // Connecting only happens from Disconnected, so a concurrent call while
                // PendingSync or Connected does nothing.
                if (this.ipAddress == null || this.state != NetworkConnectionState.Disconnected)
                {
                    return;
                }

                try
                {
                    this.ManagementTrace.TraceEvent(TraceEventType.Information, 0, "NetworkConnection Connect attempt {0} to {1} for {2}.", this.connectAttempts, this.ipAddress, this.hostName);

                    this.tcpClient = new TcpClient
                    {
                        NoDelay = true,
                        SendTimeout = 5000
                    };

                    // The port is DspPort, 50000 unless set. The wait is limited to nextPropStore, which is
                    // 2000 ms, instead of the operating system's connect timeout.
                    IAsyncResult connectResult = this.tcpClient.BeginConnect(this.ipAddress, DspPort, null, null);
                    WaitHandle waitHandle = connectResult.AsyncWaitHandle;
                    try
                    {
                        if (!waitHandle.WaitOne(nextPropStore, false))
                        {
                            // On timeout the socket is closed before throwing, so the connect
                            // still in progress does not leave a socket open.
                            this.tcpClient.Close();
                            throw new TimeoutException("Connect timeout");
                        }

                        this.tcpClient.EndConnect(connectResult);
                    }
                    finally
                    {
                        waitHandle.Close();
                    }

                    if (!this.tcpClient.Connected)
                    {
                        throw new Exception("TCP Connect failed");
                    }

                    lock (this.stateLock)
                    {
                        // PendingSync blocks both the transmitter and the receiver until EditDrive
                        // moves the state to Connected.
                        this.state = NetworkConnectionState.PendingSync;
                    }

                    // The reconnect message is queued after PendingSync is set, because
                    // BatchBuildIcon drops messages while Disconnected. It is sent once the state
                    // becomes Connected.
                    this.controlUnit.CheckConnectionSyncState();
                    this.SendReconnectMessage();
                }
                catch (Exception connectException)
                {
                    this.ManagementTrace.TraceEvent(TraceEventType.Error, 0, "NetworkConnection Connect attempt {0} to {1} for {2} failed: {3}", this.connectAttempts, this.ipAddress, this.hostName, connectException.Message);

                    lock (this.stateLock)
                    {
                        this.state = NetworkConnectionState.Disconnected;
                    }

                    // tcpClient is closed and cleared on failure so CloseTcpConnection and
                    // MyIpAddress see no half-open client.
                    this.tcpClient?.Close();
                    this.tcpClient = null;
                }
            }
        }

        /// <summary>Handles sending the reconnect message to Blacklight, Blackstar or Blacklight.</summary>
        private void ReconnectionThread()
        {
            ThreadManager.Add();

            while (!ProcessUtil.ApplicationIsShuttingDown)
            {
                try
                {
                    // With no address, or while connected, the thread blocks. After a failed
                    // attempt the state is Disconnected again, so it loops and retries every 3
                    // seconds.
                    if (this.ipAddress == null || this.state != NetworkConnectionState.Disconnected)
                    {
                        // Block until a connection is needed again.
                        this.reconnectRequired.WaitOne();
                    }

                    // Open connection to external (Blacklight, Blackstar or
                    // Blacklight) host if we're not connected before sending the reconnect
                    // message.  We may not be connected if the interface application is currently active after being
                    // inactive, or e.g. if the user has just unplugged and replugged the ethernet cable.
                    this.Connect();

                    // The 3-second pause limits how often connect attempts run while the host is
                    // unreachable.
                    Thread.Sleep(3000);
                    this.connectAttempts++;
                }
                catch (Exception generalException)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", generalException.Message);

                    // When the process policy says so, the exception is rethrown and ends the
                    // thread. Otherwise the thread waits a second and continues.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }

                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>Thread for the transmission of (Blacklight, Blackstar or Blacklight) messages.</summary>
        private void TransmitterThread()
        {
            ThreadManager.Add();

            // One buffer and writer are reused for every send on this thread. They are never
            // shared, so they need no locking.
            byte[] buffer = new byte[DspMessageProtocol.ByteSize];
            MemoryStream memoryStream = new MemoryStream(buffer);
            BinaryWriter writer = new BinaryWriter(memoryStream);
            while (!ProcessUtil.ApplicationIsShuttingDown)
            {
                try
                {
                    // See if there are any messages waiting
                    int messageBatchSize;
                    lock (this.queueLock)
                    {
                        // Only this many messages are sent per pass. Messages added during the
                        // pass wait for the next loop.
                        messageBatchSize = this.transmitQueue.Count;
                    }

                    if (messageBatchSize == 0)
                    {
                        // Block until a message is placed in the queue.
                        this.messageAvailable.WaitOne();
                    }
                    else
                    {
                        // (Blacklight, Blackstar, Blacklight) host object protocol can't cope if we send messages
                        // when a connection hasn't been established, so wait until it has.
                        if (this.state == NetworkConnectionState.PendingSync)
                        {
                            // While sync is pending the queue is polled every 500 ms instead of
                            // blocking, because no event signals the move to Connected.
                            Thread.Sleep(500);
                        }
                        else
                        {
                            // Send messages until we run out
                            for (int messageCount = 0; messageCount < messageBatchSize; messageCount++)
                            {
                                // Grab the next message in the queue.
                                ServerContext message;
                                lock (this.queueLock)
                                {
                                    message = this.transmitQueue.Dequeue();
                                }

                                TxMessage txMessage = message.TxMessage;
                                uint sequenceNumber = message.SequenceNumber;
                                // Messages dequeued while the state is not Connected are
                                // discarded, not re-queued.
                                if (this.state == NetworkConnectionState.Connected)
                                {
                                    // Send the message.
                                    int protocolVersionToSend = this.controlUnit.ProtocolVersionToSend;
                                    int versionToSend = protocolVersionToSend;
                                    // Protocol version 0 uses the format without a sequence
                                    // number. Version -1 also sends the sequence number. Any other
                                    // value throws, which leads to the catch closing the
                                    // connection.
                                    switch (versionToSend)
                                    {
                                        // The original (Blacklight, Blackstar, Blacklight) 1 protocol
                                        case 0:
                                            DspMessageProtocol.WriteMessage(this.tcpClient, buffer, writer, txMessage);
                                            break;

                                        // The original (Blacklight, Blackstar, Blacklight) 2 protocol
                                        case -1:
                                            DspMessageProtocol.WriteSequencedMessage(this.tcpClient, buffer, writer, txMessage, sequenceNumber);
                                            break;

                                        default:
                                            traceSource.TraceEvent(TraceEventType.Error, 0, "TransmitterThread: Can't send message using protocol version " + protocolVersionToSend);
                                            throw new NotImplementedException("Requested message protocol not implemented.");
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception generalException)
                {
                    // Ignore any exceptions if the interface is already disconnected, otherwise treat it as a serious error.
                    if (this.state != NetworkConnectionState.Disconnected)
                    {
                        // A send failure while not already disconnected drops the link, and
                        // CloseTcpConnection then triggers a reconnect.
                        traceSource.TraceEvent(TraceEventType.Error, 0, this.hostName + " TransmitterThread: Unhandled exception: {0}", generalException);
                        this.ManagementTrace.TraceEvent(TraceEventType.Information, 1, "Network disconnect from " + this.hostName);
                        this.CloseTcpConnection();
                    }
                }
            }
        }

        /// <summary>Receiving message thread for (Blacklight, Blackstar or Blacklight) messages.</summary>
        private void ReceiverThread()
        {
            ThreadManager.Add();

            while (!ProcessUtil.ApplicationIsShuttingDown)
            {
                try
                {
                    // If NetworkConnection is disconnected there is nothing to do.
                    if (this.state == NetworkConnectionState.Disconnected)
                    {
                        Thread.Sleep(500);
                        continue;
                    }

                    // Don't try to process any messages until the connect process has completed or the connection will fail.
                    if (this.state == NetworkConnectionState.PendingSync)
                    {
                        // The short 50 ms poll lets receiving resume soon after sync is reached.
                        Thread.Sleep(50);
                        continue;
                    }

                    // Retrieve a (possibly empty) PathList from the pool.
                    ConnectionConverter pathList = ConnectionConverter.UncheckBitmap(this.controlUnit);
                    int payloadLength;
                    int? sequenceNumber;

                    int protocolVersion;
                    // Reading the incoming message can throw an exception if the network connection has been dropped.  This is returned to the caller
                    // to decide what to do about it in the outer read/write try/catch block.
                    try
                    {
                        // Read until we have a complete protocol header.
                        int currentMessageLength = 0;
                        // The header is always 8 bytes. Read can return fewer bytes than asked
                        // for, so the loop keeps reading until all 8 have arrived.
                        while (currentMessageLength < 8)
                        {
                            int bytesRead = this.tcpClient.GetStream().Read(pathList.ShowBitmap, currentMessageLength, 8 - currentMessageLength);
                            // Zero bytes means the peer closed the socket. Throwing leads to the
                            // outer catch, which closes and reconnects.
                            if (bytesRead == 0)
                            {
                                throw new Exception("NetworkStream.Read() returned 0 bytes reading protocol header.");
                            }

                            currentMessageLength += bytesRead;
                        }

                        pathList.MessageSize = currentMessageLength;

                        // Figure out the protocol version so we can work out how long the rest of the message is.
                        protocolVersion = DspMessageProtocol.ReadHeaderStart(pathList, out payloadLength, out sequenceNumber);

                        const int MaxMessageSize = 16 * 1024;
                        // The header plus payload is capped at 16 KiB, which protects the fixed
                        // receive buffer. For example, a payload of 16377 bytes gives 16385, which
                        // is over the cap.
                        if (8 + payloadLength > MaxMessageSize)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, this.hostName + " ReceiverThread: maximum message length exceeded (" + payloadLength + ")");
                            throw new Exception();
                        }

                        currentMessageLength = 0;
                        while (currentMessageLength < payloadLength)
                        {
                            // The body is read into the buffer right after the 8-byte header.
                            int bytesRead = this.tcpClient.GetStream().Read(pathList.ShowBitmap, 8 + currentMessageLength, payloadLength - currentMessageLength);
                            if (bytesRead == 0)
                            {
                                throw new Exception("NetworkStream.Read() returned 0 bytes reading message body.");
                            }

                            currentMessageLength += bytesRead;
                        }

                        if (currentMessageLength != payloadLength)
                        {
                            traceSource.TraceEvent(TraceEventType.Error, 0, this.hostName + " ReceiverThread: payload length does not match length in message header");
                            throw new Exception();
                        }

                        pathList.MessageSize += currentMessageLength;
                    }
                    catch
                    {
                        // The buffer is returned to the pool before rethrowing, so a dropped
                        // connection does not leak pooled lists.
                        ConnectionConverter.HideTreeNode(pathList);
                        throw;
                    }

                    // Decode the message and send any response.
                    bool validMessage = false;
                    int messageLength = 0;
                    int commandNumber = 0;
                    uint? number = null;
                    if (protocolVersion == 0)
                    {
                        messageLength = payloadLength;
                        // For version 0, the value decoded from the header is used as the command
                        // number, and the whole payload is the message.
                        commandNumber = sequenceNumber.Value;
                        validMessage = true;
                    }
                    else if (protocolVersion == -1)
                    {
                        // Version -1 decodes the command, length and optional sequence number from
                        // the body. A decode that fails sends the buffer back to the pool.
                        validMessage = DspMessageProtocol.ReadExtendedHeader(pathList, payloadLength, out commandNumber, out messageLength, out number);
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Warning, 0, this.hostName + " ReceiverThread unsupported protocol version: " + protocolVersion);
                    }

                    if (validMessage)
                    {
                        // Hand the decoded message to the control unit for processing.
                        pathList.CommandNum = commandNumber;
                        this.controlUnit.HandleReceivedAudioEngPacket(pathList, number, this.networkRank);
                    }
                    else
                    {
                        ConnectionConverter.HideTreeNode(pathList);
                    }
                }
                catch (Exception generalException)
                {
                    // Ignore any exceptions if the interface is already disconnected, otherwise treat it as a serious error.
                    if (this.state != NetworkConnectionState.Disconnected)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, this.hostName + " ReceiverThread: Unhandled exception: {0}", generalException);

                        // Before closing, the network adapter matching this connection's rank is
                        // checked and reapplied, in case the fault is local.
                        this.CheckAdapterAndRestart();
                        this.ManagementTrace.TraceEvent(TraceEventType.Information, 1, "Network disconnect from " + this.hostName);
                        this.CloseTcpConnection();
                    }
                }
            }
        }

        /// <summary>Attempt to reapply network parameters when the engine could not be reached on the network channel.</summary>
        private void CheckAdapterAndRestart()
        {
            // Associate the primary/failover network rank to a network adapter ID.
            NetAdapterId? netAdapterId = null;
            // Only the primary and failover ranks map to an adapter. Any other rank is logged and
            // skips the adapter restart.
            if (this.networkRank == NetworkRank.Primary)
            {
                netAdapterId = NetAdapterId.OcpPrimary;
            }
            else if (this.networkRank == NetworkRank.Secondary)
            {
                netAdapterId = NetAdapterId.OcpSecondary;
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "CheckAdapterAndRestart: Can't map from NetworkRank {0} onto a NetAdapterId.", this.networkRank);
            }

            if (netAdapterId != null)
            {
                // Now we have an adapterId, call the shared service to reapply network settings.
                PRIRORA.NetworkUtils.ConfigDspAdapter.CheckAdapterAndRestart(netAdapterId.Value, 2);
            }
        }

        /// <summary>Sends the reconnect message with the current session id to the Blacklight, Blackstar or Blacklight main engine.</summary>
        private void SendReconnectMessage()
        {
            TxMessage message = TxMessage.Allocate(2, 128);
            int sessionId = this.controlUnit.SessionId;
            // The current session id is sent so the engine can associate this new socket with the
            // existing session. Sequence number 0 is used.
            message.AddInt(sessionId);
            this.SendMessage(message, 0);
        }

        #endregion

        /// <summary>An internal state for this network connection.</summary>
        private enum NetworkConnectionState
        {
            /// <summary>The network connection is disconnected.</summary>
            Disconnected,

            /// <summary>The network connection is connecting to a BK.</summary>
            PendingSync,

            /// <summary>The network connection is connected to a BK.</summary>
            Connected
        }

        /// <summary><see cref="TxMessage" /> and it's transmission queue reference number.</summary>
        private class ServerContext
        {
            /// <summary>
            /// Holds the (Blacklight, Blackstar or Blacklight) <see cref="ImageHelper" />.
            /// </summary>
            private TxMessage txMessage;

            /// <summary>Holds the (Blacklight, Blackstar or Blacklight) message sequence number
            /// that the BK will return along with it's response so that it can
            /// be matched.</summary>
            private uint sequenceNumber;

            #region Constructors and Destructors

            /// <summary>
            /// Initializes a new instance of the <see cref="ServerContext"/> class.
            /// </summary>
            /// <param name="txMessage">
            /// The (Blacklight, Blackstar, Blacklight) message object.
            /// </param>
            /// <param name="sequenceNumber">
            /// The (Blacklight, Blackstar, Blacklight) message sequence number.
            /// </param>
            public ServerContext(TxMessage txMessage, uint sequenceNumber)
            {
                this.TxMessage = txMessage;
                this.SequenceNumber = sequenceNumber;
            }
            #endregion

            #region Public Properties

            /// <summary>Gets the (Blacklight, Blackstar or Blacklight) message.</summary>
            public TxMessage TxMessage
            {
                get
                {
                    return this.txMessage;
                }

                private set
                {
                    this.txMessage = value;
                }
            }

            /// <summary>Gets the (Blacklight, Blackstar or Blacklight) message sequence number.</summary>
            public uint SequenceNumber
            {
                get
                {
                    return this.sequenceNumber;
                }

                private set
                {
                    this.sequenceNumber = value;
                }
            }
            #endregion
        }
    }
}
