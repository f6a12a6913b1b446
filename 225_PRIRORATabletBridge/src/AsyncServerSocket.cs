/*
 * Runs a TCP server endpoint for one tablet client at a time. A background thread binds a listener
 * to a port the operating system picks and accepts one connection. A chain of ReadCallback calls
 * then splits the byte stream into framed packets. VerifyMsg checks each packet's header, lengths
 * and authentication token against its message type, and ProcessPayload unpacks the binding name,
 * data type and protobuf body and passes them to the ViewModelBridge or to abstract hooks in
 * derived classes. Outgoing messages are framed around a cached 24-byte header that carries the
 * current token and go out by TCP, or by UDP from the same local address and port. Disconnect
 * tears everything down, resets authorisation and, unless the application is shutting down, starts
 * listening again on a new thread.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Diagnostics;
using PRIRORA.NetworkUtils;

using ProtoBuf;

using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkTypes.TabletBridge;

namespace PRIRORA.TabletBridge
{
    /// <summary>
    /// Derived classes supply credential and capability handling, the bridge name and versions,
    /// view-model creation and the step after authorisation; the accepted client is held in a
    /// single m_clientSocket field.
    /// </summary>
    public abstract class AsyncServerSocket
    {
        /// <summary>
        /// Class-wide trace source used only by OnTimer's error path; everything else traces
        /// through the per-instance m_trace.
        /// </summary>
        private static readonly SeverityTraceSource log = new SeverityTraceSource("AsyncServerSocket");

        /// <summary>
        /// Together with s_instantiateVMsPending, this makes StartListening call InstantiateVMs at
        /// most once per process, from whichever instance first binds and listens; both are static,
        /// so later instances and restarts skip it.
        /// </summary>
        private static readonly object s_instantiateLock = new object();
        private static bool s_instantiateVMsPending = true;

        // Thread signal. 
        public ManualResetEvent m_allDone = new ManualResetEvent(false);

        private ClientCapabilites m_capablities;
        /// <summary>
        /// Public read, protected write; nothing in this class assigns it.
        /// </summary>
        public  ClientCapabilites Capabilites
        {
            get { return m_capablities; }
            protected set { m_capablities = value; }
        }

        /// <summary>
        /// Every bridged operation goes through this field: registrations, invokes, property writes
        /// and the supported-features text. It must be assigned before an authorised client sends
        /// bound messages or SetAsAuthorised runs, because those paths call it directly.
        /// </summary>
        private ViewModelBridge m_vmb;
        //  The view model can only be accessed by the LiveTabletBridge class and derived classes
        public  ViewModelBridge ViewModelBridge 
        {
            protected get { return m_vmb; }
            set { m_vmb = value; }
        }

        /// <summary>
        /// Status record for the current connection; AcceptCallback fills in the tablet name and
        /// address for each client.
        /// </summary>
        protected TabletConnectionData m_tabletConnectionData;

        protected SeverityTraceSource m_trace;

        // The packet version written into the packet header
        private const ushort PacketVersionMajor = 3;
        /// <summary>
        /// Written by BuildPacketHeader at header offsets 12 and 14; VerifyMsg reads the incoming
        /// equivalents but does not check them.
        /// </summary>
        private const ushort PacketVersionMinor = 0;
        /// <summary>
        /// The first uint of each message body carries this type. The wire value is the ordinal,
        /// from 0 (EMET_ConnectToInvokeCommand) to 16 (EMET_SupportedFeatures), so reordering or
        /// inserting members changes the protocol.
        /// </summary>
        public enum EMessageEventType
        {
            EMET_ConnectToInvokeCommand = 0,
            EMET_RegisterForNotifications,
            EMET_CallInvokeFor,
            EMET_ValueUpdate,
            EMET_DataStream,
            EMET_ClientCapabilities,
            EMET_ClientConnectionRequest,
            EMET_LoginAttemptResponse,
            EMET_Authorised,
            EMET_RequestCredentials,
            EMET_ClientCredentials,
            EMET_ClientHeartbeat,
            EMET_Disconnect,
            EMET_Discovery,
            EMET_RegisterForUDPNotifications,
            EMET_UnregisterForNotifications,
            EMET_SupportedFeatures
        }
        /// <summary>
        /// Codes carried by EMET_LoginAttemptResponse; this class sends only EAR_Banned (value 2),
        /// from RequestCredentials.
        /// </summary>
        protected enum EAR_AuthorizationResponse
        {
            EAR_Success,
            EAR_BadCredentials,
            EAR_Banned,
            EAR_NotAccepting_MaxConnections
        }

        /// <summary>
        /// Template copied to the front of every outgoing packet. It holds the magic at 0, a slot
        /// at 4 that CreatePacketForData overwrites with the length, 16 at 8, the major and minor
        /// versions at 12 and 14, the token at 16, and a slot at 20 overwritten with the payload
        /// length.
        /// </summary>
        private readonly byte[] m_packetHeader;
        /// <summary>
        /// The header bytes that follow the magic and length fields (24 − 8). Added to the payload
        /// length, it forms the length field. It is also written at offset 8, which VerifyMsg reads
        /// as the payload offset minus 8.
        /// </summary>
        private const uint HeaderBytesAfterLengthField = 16u;

        /************************************
         * * * * Global Data * * * * * * * *
         ***********************************/

        // Timeout for a client that has not yet been authorised (ms)
        private const int LoginTimeoutMs = 120000;

        // Watchdog timeout for an authorised client (ms)
        private const int WatchdogTimeoutMs = 30000;

        /// <summary>
        /// First uint of every packet, written by BuildPacketHeader and compared by VerifyMsg.
        /// </summary>
        protected static uint s_kiMagicJuceHeaderNumber = 0x51BCEF;

        /// <summary>
        /// Zero means not authorised. SetAsAuthorised gives it a random nonzero 31-bit value and
        /// Disconnect resets it. VerifyMsg compares incoming tokens with it, OnTimer chooses its
        /// timeout from it, and BuildPacketHeader writes it into outgoing packets.
        /// </summary>
        protected uint m_authenticationId;

        // Job number if we have multiple clients;
        private static int s_nextInstanceId = 1;

        // Watchdog timestamps
        private DateTime m_lastActivity;
        /// <summary>
        /// True from a successful listener setup until Disconnect; exposed through IsReady.
        /// </summary>
        private bool m_isReady = false;

        /*******************************
         * * * * Client data * * * * * *
         ******************************/

        // Client socket.
        private Socket m_clientSocket = null;

        // Server/client status
        private UdpClient m_udpClient = null;

        /// <summary>
        /// Starts with port 0 and is replaced by the endpoint the listener actually bound. The UDP
        /// client binds to the same address and port, and the address and port getters read it, so
        /// those need StartListening to have run.
        /// </summary>
        private IPEndPoint m_localEndPoint = null;

        private string m_remoteIpAddress;

        /// <summary>
        /// Reused as the body of every heartbeat reply sent from VerifyMsg.
        /// </summary>
        private ProtobufWrapperString m_heartbeatMessage = new ProtobufWrapperString();
        /// <summary>
        /// Handlers set this on a closed socket, a zero-byte read, a client disconnect or a refused
        /// connection request. It makes ReadCallback call Disconnect once the current buffer is
        /// done, and it stops further receives and UDP sends. Disconnect clears it.
        /// </summary>
        protected bool m_pendingShutDown;

        // Local variables
        private int m_instanceIdentifier;

        /// <summary>
        /// Disconnect nulls this before closing the socket, and AcceptCallback compares against it
        /// to recognise a stale accept.
        /// </summary>
        private Socket m_listenerSocket = null;

        /// <summary>
        /// Created for each accepted client and fires OnTimer every TimerIntervalMs; disposed by
        /// Disconnect or on timeout.
        /// </summary>
        Timer m_watchdogTimer;

        // Change the frequency of the timer update here in milliseconds
        private const int TimerIntervalMs = 500;

        /// <summary>
        /// Neither this nor GetBridgeName is called within this class.
        /// </summary>
        public abstract void GetApplicationVersionNumber(out ushort appVersionMajor, out ushort appVersionMinor);
        public abstract string GetBridgeName();
        /// <summary>
        /// Called from ProcessPayload for an EMET_ClientCredentials message, which VerifyMsg
        /// accepts only while unauthorised. It receives the declared data type and a stream over
        /// the protobuf body that follows it.
        /// </summary>
        protected abstract void ProcessClientCredentials(ProtobufDataTypes dataType, MemoryStream stream);
        /// <summary>
        /// Called the same way for EMET_ClientCapabilities, which is also accepted only while
        /// unauthorised.
        /// </summary>
        protected abstract void ProcessClientCapabilitiesMsg(ProtobufDataTypes dataType, MemoryStream stream);
        /// <summary>
        /// Invoked last by SetAsAuthorised, after the SupportedFeatures and Authorised messages
        /// have been sent with the new token.
        /// </summary>
        protected abstract void OnAuthorised();

        /// <summary>
        /// StartListening calls this under s_instantiateLock at most once per process, after the
        /// first successful bind and listen.
        /// </summary>
        public abstract void InstantiateVMs();

        public int InstanceIdentifier
        {
            get { return m_instanceIdentifier; }
            private set { m_instanceIdentifier = value; }
        }
        protected string RemoteIpAddress
        {
            get { return m_remoteIpAddress; }
            private set
            {
                int portNumStart = value.IndexOf(':');
                m_remoteIpAddress = portNumStart >= 0
                                    ? value.Substring(0, portNumStart)
                                    : value;
            }
        }

        /// <summary>
        /// Each instance takes the next process-wide id, which appears in its trace name, its
        /// connection data and its default tablet name. The header is first built here with the
        /// token still zero.
        /// </summary>
        protected AsyncServerSocket(string instanceName)
        {
            m_heartbeatMessage.SetValue("server heartbeat");
            m_pendingShutDown = false;
            m_isReady = false;
            m_trace = new SeverityTraceSource(instanceName + s_nextInstanceId);
            InstanceIdentifier = s_nextInstanceId;
            // The increment wraps on overflow instead of throwing, even in a checked build.
            unchecked
            {
                s_nextInstanceId++;
            }
            m_tabletConnectionData = new TabletConnectionData
            {
                ClientStatus = TabletConnectionStatus.Connected,
                InstanceId = InstanceIdentifier
            };

            // Must be allocated before BuildPacketHeader writes its 24 bytes.
            m_packetHeader = new byte[24];
            BuildPacketHeader();
        }

        /// <summary>
        /// Returns fixed literals; it does not read PacketVersionMajor or PacketVersionMinor.
        /// </summary>
        public void GetPacketVersionNumber(out ushort versionMajor, out ushort versionMinor)
        {
            versionMajor = 3;
            versionMinor = 3;
        }

        /// <summary>
        /// Runs on the thread from StartAsyncServerThread, posts a single accept and then blocks
        /// that thread on m_allDone. Any exception during bind, listen or setup goes to Disconnect,
        /// which also restarts listening.
        /// </summary>
        public void StartListening()
        {
            // Establish the local endpoint 
            IPAddress address = IPAddress.Parse(Singleton<HostNetworkInfo>.Instance.GetMainOrLoopbackIpAddress());
            // Port 0 lets the operating system choose a free port; the real one is read back after
            // Bind.
            m_localEndPoint = new IPEndPoint(address, 0);

            // Create a TCP/IP socket.
            m_listenerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Bind the socket to the local endpoint and listen for incoming connections.
            try
            {
                m_listenerSocket.Bind(m_localEndPoint);

                // Replace the port-0 endpoint with the bound one, which GetPort and the UDP client
                // rely on.
                m_localEndPoint = m_listenerSocket.LocalEndPoint as IPEndPoint;
                // Allows a backlog of 100 pending connections, although only one accept is posted.
                m_listenerSocket.Listen(100);
                if (m_localEndPoint != null)
                {
                    m_trace.TraceEvent(TraceEventType.Information, 0, "AsyncServerSocket listening to "
                        + m_localEndPoint.Address + ":" + m_localEndPoint.Port);
                }

                lock (s_instantiateLock)
                {
                    if (s_instantiateVMsPending)
                    {
                        s_instantiateVMsPending = false;
                        InstantiateVMs();
                    }
                }
                
                // Safe to communicate now
                m_isReady = true;

                // Set the event to nonsignaled state.
                m_allDone.Reset();

                // Start an asynchronous socket to listen for connections.
                m_trace.TraceEvent(TraceEventType.Information, 0, "Waiting for a connection...");
                // The listener is the async state, so AcceptCallback can check whether it is still
                // the current one.
                m_listenerSocket.BeginAccept(AcceptCallback, m_listenerSocket);

                // Wait until a connection is made before continuing.
                m_allDone.WaitOne();
            }
            catch (Exception e)
            {
                Disconnect(e);
            }
        }

        /// <summary>
        /// Sets up one client connection: the watchdog, the socket, the connection data, a UDP
        /// channel and the first receive.
        /// </summary>
        public virtual void AcceptCallback(IAsyncResult ar)
        {
            // An accept of a listener that Disconnect has closed is stale; listening has already
            // restarted on a new one.
            if (ar.AsyncState != m_listenerSocket)
            {
                return;
            }

            // Activity is stamped at accept time, so a client that never sends anything has
            // LoginTimeoutMs before it is dropped.
            m_lastActivity = DateTime.Now;
            m_watchdogTimer = new Timer(OnTimer, null, TimerIntervalMs, TimerIntervalMs);

            // Get the socket that handles the client request.
            Socket listener = (Socket)ar.AsyncState;
            try
            {
                // EndAccept throws if the listener was closed; the catch passes that to
                // Disconnect.
                m_clientSocket = listener.EndAccept(ar);
                RemoteIpAddress = m_clientSocket.RemoteEndPoint.ToString();

                // Create the state object.
                StateObject state = new StateObject { m_workSocket = m_clientSocket };

                m_tabletConnectionData.TabletName = "Tablet " + InstanceIdentifier;
                m_tabletConnectionData.TabletIpAddress = RemoteIpAddress;

                // We bind UDP connections to the same ip/port that we are listening on.
                m_udpClient?.Close();
                // The UDP client reuses the listener's address and port number, which is possible
                // because UDP and TCP ports are separate; any client from a previous connection
                // was closed just above.
                m_udpClient = new UdpClient(m_localEndPoint);

                // Binding this way means we only need to send to an address not an endpoint
                // However we do have a fixed UDP send port (8822)
                IPEndPoint remoteUdpEndPoint = new IPEndPoint(IPAddress.Parse(RemoteIpAddress), 8822);
                // Connecting fixes the remote endpoint, so UdpSend can call Send without an
                // address.
                m_udpClient.Connect(remoteUdpEndPoint);

                m_trace.TraceEvent(TraceEventType.Information, 0, "LTB instance {0} starting to receive across connection {1}",
                                   InstanceIdentifier, m_clientSocket.LocalEndPoint);

                // Registers with the discovery broadcaster, and Disconnect undoes this with
                // StopServer. The receive that follows fills the buffer from offset 0. This method
                // posts no further accept, so the instance serves only this client until
                // Disconnect restarts listening.
                UdpDiscoveryBroadcaster.OnServerHasConnection(this);

                // Start listening for messages from this specific client connection
                m_clientSocket.BeginReceive(state.m_buffer, 0, 1024, 0, ReadCallback, state);
            }
            catch (Exception e)
            {
                Disconnect(e);
            }
        }

        /// <summary>
        /// Handles one completed receive and then posts the next. Bytes left over from the previous
        /// call sit at the front of the buffer. Each message is a 4-byte magic, a 4-byte length and
        /// that many further bytes. Complete messages are copied out, checked and processed in
        /// order, and a trailing partial message moves to the front for the next receive.
        /// </summary>
        public void ReadCallback(IAsyncResult ar)
        {
            // Retrieve the state object and the handler socket from the asynchronous state object.
            // Read data from the client socket. 
            StateObject state = (StateObject)ar.AsyncState;

            // A read of a socket that Disconnect has closed is stale; it must not disconnect the
            // next client or restart listening again.
            if (state == null || state.m_workSocket != m_clientSocket)
            {
                return;
            }

            m_clientSocket = state.m_workSocket;
            // A socket that reports itself disconnected is not read, and the method goes straight
            // to Disconnect at the end.
            if (m_clientSocket.Connected == false)
            {
                m_pendingShutDown = true;
            }
            else
            {
                try
                {
                    SocketError ae;
                    int numberOfByteRead = m_clientSocket.EndReceive(ar, out ae);
                    // A socket error is only traced; the receive below is posted again with the
                    // buffer unchanged.
                    if (ae != SocketError.Success)
                    {
                        m_trace.TraceEvent(TraceEventType.Error, 0, "LTB instance {0} error {1} whilst reading data from connection",
                                           InstanceIdentifier, ae);
                    }
                    else if (numberOfByteRead > 0)
                    {
                        // Counts valid bytes from the start of the buffer, including the
                        // carried-over ones. For example, 12 carried bytes plus 50 received gives
                        // 62.
                        numberOfByteRead += state.m_overflowIndex;
                        m_lastActivity = DateTime.Now;

                        // The length field of the first message sits at offset 4, just after the
                        // magic.
                        uint dataLength = BitConverter.ToUInt32(state.m_buffer, 1 * 4);

                        // A message and its 8-byte prefix must fit in the 1024-byte buffer, so any
                        // length above 1016 ends the connection.
                        if (dataLength > 1024 - 2 * 4)
                        {
                            string inv = String.Format("The expected message size ({0}) is larger than the supplied buffer ({1})", dataLength, 1024);
                            Exception e = new Exception(inv);

                            Disconnect(e);

                            return;
                        }
                        
                        int dataSeeked = 0;
                        // Loops while a whole message (its length plus 8) is available from
                        // dataSeeked. For example, with 62 valid bytes and a length of 40, 48 ≤
                        // 62, so one message is copied out and dataSeeked becomes 48.
                        while (dataLength > 0 && (dataSeeked + dataLength + (2 * 4)) <= numberOfByteRead)
                        {
                            byte[] messageBuffer; uint messageSize;

                            uint msgLen = dataLength + 2 * 4;
                            byte[] msgBuffer = new byte[msgLen];
                            Buffer.BlockCopy(state.m_buffer, dataSeeked, msgBuffer, 0, (int)msgLen);
                            dataSeeked += (int)msgLen;

                            // Only packets that pass the header, length and token checks reach
                            // ProcessPayload; a rejected packet is skipped and parsing moves on to
                            // the next one.
                            if (VerifyMsg(msgBuffer, out messageBuffer, out messageSize))
                            {
                                if (messageSize >= sizeof(uint))
                                {
                                    ProcessPayload(messageBuffer, messageSize);
                                }
                            }

                            // reached end of used data in the buffer
                            if (dataSeeked + (2*4) >= numberOfByteRead)
                            {
                                // Stops when 8 or fewer bytes remain, because the next length
                                // field could not be read in full. With 62 valid bytes and 48
                                // consumed, 14 remain, so the loop reads the next length at offset
                                // 52.
                                break;
                            }

                            // check for next message
                            dataLength = BitConverter.ToUInt32(state.m_buffer, 1*4 + dataSeeked);
                        }

                        // Skipped once a handler has asked for shutdown, since this buffer will
                        // not be read again.
                        if (!m_pendingShutDown)
                        {
                            // grab the overflow - very inefficient but ok for now
                            state.m_overflowIndex = 0;
                            // Moves the unconsumed tail to the front. With 62 valid bytes and 48
                            // consumed, bytes 48 to 61 move to 0 to 13 and m_overflowIndex becomes
                            // 14.
                            if (dataSeeked < numberOfByteRead)
                            {
                                state.m_overflowIndex = 0;
                                while ((dataSeeked + state.m_overflowIndex) < numberOfByteRead)
                                {
                                    state.m_buffer[state.m_overflowIndex] = state.m_buffer[dataSeeked + state.m_overflowIndex];
                                    state.m_overflowIndex++;
                                }
                            }

                            // Just to be safe, we're putting the limitation on an overflow that end waaay near the buffer limit.
                            if (state.m_overflowIndex == 1024)
                            {
                                // A buffer full of leftovers would leave no room for the next
                                // receive, so those bytes are discarded.
                                state.m_overflowIndex = 0;
                            }
                            // now all the byte left over from this run are at the front of the buffer, clear the rest of the array and get ready for the next chunk of data

                            for (int i = state.m_overflowIndex; i < 1024; ++i)
                            {
                                state.m_buffer[i] = 0;
                            }
                        }
                    }
                    else
                    {
                        m_trace.TraceEvent(TraceEventType.Warning, 0, "LTB instance {0} received 0 bytes whilst reading data from connection {1}",
                                           InstanceIdentifier, m_clientSocket.LocalEndPoint);
                        // A zero-byte read means the peer has closed its side.
                        m_pendingShutDown = true;
                    }

                    if (!m_pendingShutDown)
                    {
                        // Receives into the space after the carried-over bytes, so new data
                        // continues the partial message.
                        m_clientSocket.BeginReceive(state.m_buffer, state.m_overflowIndex, (1024 - state.m_overflowIndex), 0, ReadCallback, state);
                    }
                }
                catch (Exception ex)
                {
                    m_trace.TraceEvent(TraceEventType.Warning, 0, "Tablet instance {0} has been disconnected", InstanceIdentifier);
                    // This covers InvalidDataException from ReadPayloadData and any failure in a
                    // handler. Disconnect clears m_pendingShutDown, so the check below does not
                    // disconnect a second time.
                    Disconnect(ex);
                }
            }

            // A handler may set the flag partway through a buffer; the messages after it in the
            // same buffer have still been processed by this point.
            if (m_pendingShutDown)
            {
                // A connection is ending, so tell the TabletBridge to disconnect us
                Disconnect();
            }
        }

        /// <summary>
        /// Parses the header of one complete message. It returns true only when the lengths agree,
        /// the payload holds at least a type, and the token suits that type. It reads the magic at
        /// 0, dataLength at 4, destinationLength at 8, the versions at 12 and 14, the token at 16,
        /// and at 20 a value from which 4 is subtracted to give payloadSize. The payload is copied
        /// from destinationLength + 8.
        /// </summary>
        protected bool VerifyMsg(byte[] msgBuffer, out byte[] payload, out uint payloadSize)
        {
            // We Build the tablet this time, so have full control over the JUCE header, rather than copying the tablet -
            // we potentially lose information by not copying some of the internal header data, but don't care for now
            int dataSeeked = 0;
            payload = null;
            payloadSize = 0;

            // The length test covers every field read below, up to offset 24.
            if (msgBuffer.Length >= m_packetHeader.Length && BitConverter.ToUInt32(msgBuffer, dataSeeked) == s_kiMagicJuceHeaderNumber)
            {
                dataSeeked += sizeof(uint);

                uint dataLength = BitConverter.ToUInt32(msgBuffer, dataSeeked);
                dataSeeked += sizeof(uint);
                uint destinationLength = BitConverter.ToUInt32(msgBuffer, dataSeeked);
                dataSeeked += sizeof(uint);

                // Packet version major and minor, not checked
                BitConverter.ToUInt16(msgBuffer, dataSeeked);
                dataSeeked += sizeof(ushort);
                BitConverter.ToUInt16(msgBuffer, dataSeeked);
                dataSeeked += sizeof(ushort);

                uint authenticationToken = BitConverter.ToUInt32(msgBuffer, dataSeeked);
                dataSeeked += sizeof(uint);

                /* Read the actual data length */
                payloadSize = BitConverter.ToUInt32(msgBuffer, dataSeeked) - sizeof(uint); // -4

                // For example, dataLength 40, destinationLength 16 and 28 at offset 20 give
                // payloadSize 24, which equals 40 − 16. That needs 16 + 8 + 24 = 48 bytes, exactly
                // dataLength + 8. The ulong sum rejects wrapped values, such as a value below 4 at
                // offset 20.
                if (payloadSize == dataLength - destinationLength && payloadSize >= sizeof(uint)
                    && (ulong)destinationLength + 2 * sizeof(uint) + payloadSize <= (ulong)msgBuffer.Length)
                {
                    payload = new byte[payloadSize];
                    Buffer.BlockCopy(msgBuffer, (int)destinationLength + 2 * sizeof(uint),
                                     payload, 0, (int)payloadSize);

                    // ProcessPayload reads this same leading type again to dispatch.
                    EMessageEventType interactionEventType = (EMessageEventType)BitConverter.ToUInt32(payload, 0);
                    switch (interactionEventType)
                    {
                        // This server refuses both of these types.
                        case EMessageEventType.EMET_DataStream:
                        case EMessageEventType.EMET_Discovery:
                            {
                                // DataStream not used by TabletBridge
                                PriroraAssert.Assert(false, "Received unexpected datastream payload");
                                return false;
                            }

                        // Accepted only with the current token, which is zero before
                        // authorisation, so an unauthorised client can disconnect too.
                        case EMessageEventType.EMET_Disconnect:
                            {
                                if (authenticationToken == m_authenticationId)
                                {
                                    // We should send an 'End' here, but it doesn't really matter at the moment
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }

                        // Answered at once with a server heartbeat. ProcessPayload has no case for
                        // this type, and the received bytes have already refreshed m_lastActivity.
                        case EMessageEventType.EMET_ClientHeartbeat:
                            {
                                SendNewMessage(EMessageEventType.EMET_ClientHeartbeat, "client", m_heartbeatMessage);
                                return true;
                            }

                        // Login-phase messages need token 0 while unauthorised, so they are
                        // refused after SetAsAuthorised.
                        case EMessageEventType.EMET_ClientCapabilities:
                        case EMessageEventType.EMET_ClientConnectionRequest:
                        case EMessageEventType.EMET_ClientCredentials:
                            {
                                // No authentication token, and we are not authenticated
                                if (authenticationToken == 0 && m_authenticationId == 0)
                                {
                                    return true;
                                }

                                PriroraAssert.Assert(false, String.Format("Received auth token {0} when {1} was expected", authenticationToken, m_authenticationId));
                                return false;
                            }

                        // Bound operations need the current nonzero token, so they are refused
                        // before authorisation.
                        case EMessageEventType.EMET_ConnectToInvokeCommand:
                        case EMessageEventType.EMET_RegisterForNotifications:
                        case EMessageEventType.EMET_CallInvokeFor:
                        case EMessageEventType.EMET_ValueUpdate:
                        case EMessageEventType.EMET_RegisterForUDPNotifications:
                        case EMessageEventType.EMET_UnregisterForNotifications:
                            {
                                // Authentication token matches, and we are authenticated
                                if (authenticationToken == m_authenticationId && m_authenticationId != 0)
                                {
                                    return true;
                                }

                                PriroraAssert.Assert(false, String.Format("Received auth token {0} when {1} was expected", authenticationToken, m_authenticationId));
                                return false;
                            }

                        // Server-to-client types such as EMET_Authorised, and unknown values, end
                        // at the final assert and return false.
                        default:
                            {
                                PriroraAssert.Assert(false, "Unhandled payload type!");
                                break;
                            }
                    }
                }
                else
                {
                    m_trace.TraceEvent(TraceEventType.Warning, 0, "Remaining data buffer size does not match expected payload size");
                }
            }
            else
            {
                // BOGUS packet of data sent to us
                PriroraAssert.Assert(false, "Missing or incorrect juce header content!");
            }

            // In this context, we should never reach this line of code, but I 
            // anticipate that if we do, it will be because a new MESSAGE type has been introduced.
            PriroraAssert.Assert(false, "Not expecting anyone to get here, but if it happens lets catch it and find out why");
            return false;
        }

        /// <summary>
        /// Dispatches an accepted payload by its leading type. The bound cases decode the name,
        /// data type and body with ReadPayloadData and pass them to a view-model helper or an
        /// abstract hook. Types with no case, including EMET_ClientHeartbeat, do nothing here.
        /// </summary>
        private void ProcessPayload(byte[] payload, uint payloadSize)
        {
            if (payloadSize < 4)
            {
                return; 
            }

            int offset = 0;

            EMessageEventType interactionEventType = (EMessageEventType)BitConverter.ToUInt32(payload, 0);
            offset += sizeof(uint);

            switch (interactionEventType)
            {
                case EMessageEventType.EMET_ConnectToInvokeCommand:
                {
                    string bindingToken; ProtobufDataTypes dataType; MemoryStream stream;

                    ReadPayloadData(payload, payloadSize, offset, out bindingToken, out dataType, out stream);
                    RegisterInvoker(bindingToken, dataType, stream);
                    break;
                }

                case EMessageEventType.EMET_RegisterForUDPNotifications:
                {
                    string bindingToken; ProtobufDataTypes dataType; MemoryStream stream;

                    ReadPayloadData(payload, payloadSize, offset, out bindingToken, out dataType, out stream);
                    RegisterForUdpNotifications(bindingToken, dataType, stream);                    
                    break;
                }
                    
                case EMessageEventType.EMET_RegisterForNotifications:
                {
                    string bindingToken; ProtobufDataTypes dataType; MemoryStream stream;

                    ReadPayloadData(payload, payloadSize, offset, out bindingToken, out dataType, out stream);
                    RegisterForTcpNotifications(bindingToken, dataType, stream);                  
                    break;
                }

                case EMessageEventType.EMET_UnregisterForNotifications:
                {
                    string bindingToken; ProtobufDataTypes dataType; MemoryStream stream;

                    ReadPayloadData(payload, payloadSize, offset, out bindingToken, out dataType, out stream);
                    // Only the binding name is used; the decoded type and stream are dropped.
                    UnregisterForNotifications(bindingToken);                
                    break;
                }

                case EMessageEventType.EMET_CallInvokeFor:
                {
                    string bindingToken; ProtobufDataTypes dataType; MemoryStream stream;

                    ReadPayloadData(payload, payloadSize, offset, out bindingToken, out dataType, out stream);
                    // The binding name is not passed on; only the data type and body reach
                    // CallInvoke.
                    CallInvoke(dataType, stream);
                    break;
                }

                case EMessageEventType.EMET_ValueUpdate:
                {
                    string bindingToken; ProtobufDataTypes dataType; MemoryStream stream;

                    ReadPayloadData(payload, payloadSize, offset, out bindingToken, out dataType, out stream);
                    UpdatePropertyValue(bindingToken, dataType, stream);                    
                    break;
                }

                case EMessageEventType.EMET_ClientCapabilities:
                {
                    string endName;
                    ProtobufDataTypes noteType;
                    MemoryStream stream;
                    ReadPayloadData(payload, payloadSize, offset, out endName, out noteType, out stream);
                    ProcessClientCapabilitiesMsg(noteType, stream);
                    break;
                }

                case EMessageEventType.EMET_ClientConnectionRequest:
                {
                    // No body is decoded; the reply depends only on whether remote connections are
                    // allowed.
                    RequestCredentials();

                    break;
                }

                case EMessageEventType.EMET_ClientCredentials:
                {
                    string endName;
                    ProtobufDataTypes noteType;
                    MemoryStream stream;
                    ReadPayloadData(payload, payloadSize, offset, out endName, out noteType, out stream);
                    ProcessClientCredentials(noteType, stream);
                    break;
                }

                case EMessageEventType.EMET_Disconnect:
                {
                    // The disconnect itself waits until ReadCallback finishes the current buffer.
                    m_pendingShutDown = true;
                    break;
                }

            }
        }

        /// <summary>
        /// Decodes a name length, a UTF-8 name, a data-type uint and the rest as the body. With
        /// payloadSize 20 and the name "ab", the length at 4 is 2, the name fills 8 to 9, the type
        /// fills 10 to 13, and the last 6 bytes become the stream. Throws InvalidDataException when
        /// a field would run past payloadSize.
        /// </summary>
        private void ReadPayloadData(byte[] payload, uint payloadSize, int offset, 
            out string bindingName, out ProtobufDataTypes dataType, out MemoryStream dataStream)
        {
            // The long casts stop these sums from wrapping for large lengths.
            if (payloadSize > payload.Length || (long)offset + sizeof(uint) > payloadSize)
            {
                throw new InvalidDataException("Payload is too short to contain a binding name length");
            }

            /* Read the name length from the payload data */
            uint bindingNameLength = BitConverter.ToUInt32(payload, offset);
            offset += sizeof(uint);

            if ((long)offset + bindingNameLength + sizeof(uint) > payloadSize)
            {
                throw new InvalidDataException("Binding name length exceeds the payload size");
            }

            /* Read the name from the payload data */
            bindingName = Encoding.UTF8.GetString(payload, offset, (int)bindingNameLength);
            offset += (int)bindingNameLength;

            /* Read the datatype of the push/request */
            dataType = (ProtobufDataTypes)BitConverter.ToUInt32(payload, offset);
            offset += sizeof(uint);

            /* Read the actual data length */
            uint actualDataLength = payloadSize - (uint)offset;

            // Everything after the data type, up to payloadSize, is the protobuf body.
            byte[] actualData = new byte[payloadSize - offset];
            Array.Copy(payload, offset, actualData, 0, actualDataLength);
            dataStream = new MemoryStream(actualData);
        }

        /// <summary>
        /// Only string-typed bodies are handled; any other data type is ignored, here and in the
        /// other registration and invoke handlers.
        /// </summary>
        private void RegisterInvoker(string bindingName, ProtobufDataTypes dataType, MemoryStream dataStream)
        {
            if (dataType == ProtobufDataTypes.String)
            {
                ProtobufWrapperString eventType = Serializer.Deserialize<ProtobufWrapperString>(dataStream);
                string name = (string)eventType.GetValue();
                // the name is the ID for the invoke function, the value is the method name to be invoked
                m_vmb.RegisterAsInvoker(bindingName, name);
            }
        }

        private void CallInvoke(ProtobufDataTypes dataType, MemoryStream dataStream)
        {
            if (dataType == ProtobufDataTypes.String)
            {
                ProtobufWrapperString pdata = Serializer.Deserialize<ProtobufWrapperString>(dataStream);
                m_vmb.InvokeMethod((string)pdata.GetValue());
            }
        }

        private void RegisterForUdpNotifications(string bindingName, ProtobufDataTypes dataType, MemoryStream dataStream)
        {
            if (dataType == ProtobufDataTypes.String)
            {
                ProtobufWrapperUdpRegistrationData pdata = Serializer.Deserialize<ProtobufWrapperUdpRegistrationData>(dataStream);
                if (pdata != null)
                {
                    string target = pdata.m_target;
                    // Registers a one-way binding with the last argument true, where the TCP
                    // variant passes false.
                    m_vmb.RegisterForNotifications(bindingName, target, System.Windows.Data.BindingMode.OneWay, true);
                }
            }
        }

        private void RegisterForTcpNotifications(string bindingName, ProtobufDataTypes dataType, MemoryStream dataStream)
        {
            if (dataType == ProtobufDataTypes.String)
            {
                ProtobufWrapperTcpRegistrationData pdata = Serializer.Deserialize<ProtobufWrapperTcpRegistrationData>(dataStream);
                if (pdata != null)
                {
                    string target = pdata.m_target;
                    int tabBindingMode = pdata.m_binding;
                    // A binding value of 1 selects TwoWay; any other value gives OneWay.
                    m_vmb.RegisterForNotifications(bindingName, target, tabBindingMode == 1 ? System.Windows.Data.BindingMode.TwoWay : System.Windows.Data.BindingMode.OneWay, false);
                }
            }
        }

        private void UnregisterForNotifications(string bindingName)
        {
            m_vmb.UnregisterForNotifications(bindingName);
        }

        private void UpdatePropertyValue(string bindingName, ProtobufDataTypes dataType, MemoryStream dataStream)
        {
            // The data type and raw stream go to the bridge without being decoded, unlike in the
            // other handlers.
            m_vmb.SetPropertyValue(bindingName,dataType,dataStream);

        }

        /*
         * Send authentication/capabilities request to control
         */
        private void RequestCredentials()
        {
            // When remote connections are allowed, the client is asked for credentials with a
            // placeholder body. Otherwise it gets EAR_Banned as a LoginAttemptResponse, and the
            // connection ends after the current buffer.
            if (AuthenticationDatabase.Instance.RemoteConnectionsAllowed())
            {
                ProtobufWrapperString pdata = new ProtobufWrapperString();
                pdata.SetValue("empty");
                SendNewMessage(EMessageEventType.EMET_RequestCredentials, "client", pdata);
            }
            else
            {
                ProtobufWrapperUInt32 response = new ProtobufWrapperUInt32();

                UInt32 errorCode = (uint)EAR_AuthorizationResponse.EAR_Banned;
                response.SetValue(errorCode);
                SendNewMessage(EMessageEventType.EMET_LoginAttemptResponse, "client", response);

                // We should silently disconnect this client
                m_pendingShutDown = true;
            }
        }

        /// <summary>
        /// Starts an asynchronous send and returns before it completes; nothing is sent without a
        /// connected client socket. The socket is the async state, so SendCallback completes the
        /// send on that same socket.
        /// </summary>
        protected void Send(byte[] byteData)
        {
            // Begin sending the data to the remote device.
            try
            {
                if (m_clientSocket != null && m_clientSocket.Connected)
                {
                    m_clientSocket.BeginSend(byteData, 0, byteData.Length, 0, SendCallback, m_clientSocket);
                }
            }
            catch (Exception e)
            {
                // Once shutdown is pending, a send failure does not start a second disconnect.
                if (!m_pendingShutDown)
                {
                    Disconnect(e);
                }
            }
        }

        /// <summary>
        /// Skips EndSend for a socket that is no longer connected; a failure here disconnects
        /// without the pending-shutdown check that Send uses.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                Socket handler = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.
                if (handler != null && handler.Connected)
                {
                    handler.EndSend(ar);
                }
            }
            catch (Exception e)
            {
                Disconnect(e);
            }
        }

        /// <summary>
        /// Disconnect calls this to resume listening, so one instance may start several
        /// StartListening threads over its life.
        /// </summary>
        public  void StartAsyncServerThread()
        {
	        // In case we're not creating the first AsyncServerThread, ensure we use a unique thread name
	        String asyncServerThreadName = "AsynServer" + s_nextInstanceId;
	        
        	// This is a background thread as we don't want to block/keep alive the process if control should exit
        	Thread asyncListenerObserver =
            	new Thread(StartListening)
                	{
                    	IsBackground = true,
                    	Name = asyncServerThreadName,
                    	Priority = ThreadPriority.Normal
                	};
        	asyncListenerObserver.Start();
	        // Keep track of me - but note I will die immediately if DirectControl exits
      		ThreadManager.Add(asyncListenerObserver);
        }

        /// <summary>
        /// Writes source in little-endian order on every platform: 0x11223344 at offset 0 gives the
        /// bytes 44, 33, 22, 11. Throws ArgumentException for a null array or fewer than 4 bytes
        /// from offset.
        /// </summary>
        public  void CopyToByteArray(uint source, byte[] destination, int offset)
        {
            if (destination == null)
            {
                throw new ArgumentException("Destination array cannot be null");
            }
            else if (destination.Length < offset + 4)
            {
                throw new ArgumentException("Not enough room in the destination array");
            }

            destination[offset + 3] = (byte)(source >> 24);
            destination[offset + 2] = (byte)(source >> 16);
            destination[offset + 1] = (byte)(source >> 8);
            destination[offset + 0] = (byte)(source >> 0);
        }

        /// <summary>
        /// This and the next three accessors except GetRemoteTcpAddress need StartListening to have
        /// set m_localEndPoint; the endpoint stays set after Disconnect.
        /// </summary>
        public string GetTcpAddress()
        {
            return m_localEndPoint.Address.ToString();
        }

        public string GetRemoteTcpAddress()
        {
            return RemoteIpAddress;
        }

        public string GetTcpAddressAndPortAsString()
        {
            return String.Format("{0}:{1}", m_localEndPoint.Address, m_localEndPoint.Port);
        }
 
        public int GetPort()
        {
            return m_localEndPoint.Port;
        }

        public bool IsReady()
        {
            return m_isReady;
        }

       /// <summary>
       /// Called from the constructor, SetAsAuthorised and Disconnect, so packets framed afterwards
       /// carry the current token at offset 16. The slots at 4 and 20 are placeholders that
       /// CreatePacketForData overwrites for each packet.
       /// </summary>
       private void BuildPacketHeader()
        {
            int dataSeeked = 0;
            uint interactionId = 0U;

            CopyToByteArray(s_kiMagicJuceHeaderNumber, m_packetHeader, dataSeeked);         // 4 bytes
            dataSeeked += sizeof(uint);

            CopyToByteArray(interactionId, m_packetHeader, dataSeeked); // This is ignored by cross-platform, but the size here must match the Serializer so the data is correctly indexed // 4 bytes
            dataSeeked += sizeof(uint);

            CopyToByteArray(HeaderBytesAfterLengthField, m_packetHeader, dataSeeked); // As above // 4 bytes
            dataSeeked += sizeof(uint);

            // Each version is stored as a little-endian ushort: the low byte comes from the
            // constant and the high byte is zero.
            m_packetHeader[dataSeeked + 1] = 0;
            m_packetHeader[dataSeeked + 0] = (byte)PacketVersionMajor;
            dataSeeked += 2;

            m_packetHeader[dataSeeked + 1] = 0;
            m_packetHeader[dataSeeked + 0] = (byte)PacketVersionMinor;
            dataSeeked += 2;

            CopyToByteArray(m_authenticationId, m_packetHeader, dataSeeked);            // 4 bytes
            dataSeeked += sizeof(uint);

            CopyToByteArray(interactionId, m_packetHeader, dataSeeked); // Doesn't correspond to anything, not used by avid or VNC

            dataSeeked += sizeof(uint);

            // Catches edits that change the total size of the fields.
            PriroraAssert.Assert(dataSeeked == 24);
        }


        /// <summary>
        /// Unlike SendNewMessage, the body is just the type followed by the serialized details,
        /// with no name or data-type fields. It is framed with the current header, token included,
        /// and returned rather than sent.
        /// </summary>
        public byte[] CreateDiscoveryPacket(ProtobufWrapperUdpBroadcastDetails payloadData)
        {
            MemoryStream stream = new MemoryStream();
            Serializer.Serialize(stream, payloadData);
            byte[] payloadBytes = stream.ToArray();
            uint payloadLength = (uint)payloadBytes.Length;

            // Need to prepend the message type (first 4 bytes) - we also use this to check we have a valid interaction to process
            byte[] messageData = new byte[sizeof(uint) + payloadLength];

            int offset = 0;

            uint messageType = (uint)EMessageEventType.EMET_Discovery;
            CopyToByteArray(messageType, messageData, offset);
            offset += sizeof(uint);

            Buffer.BlockCopy(payloadBytes, 0, messageData, offset, payloadBytes.Length);

            return CreatePacketForData(messageData);
        }

        /// <summary>
        /// Builds the type, the name length, the name, the protobuf data type and the serialized
        /// body, frames them, and sends by TCP or, when asTcp is false, by UDP. A 6-byte name
        /// "client" and a 10-byte body give 4 + 4 + 6 + 4 + 10 = 28 bytes ahead of the 24-byte
        /// header.
        /// </summary>
        public void SendNewMessage(EMessageEventType messageType, string whereTo, IProtobufWrapper payloadData, bool asTcp = true)
        {
            MemoryStream stream = new MemoryStream();
            Serializer.Serialize(stream, payloadData);
            byte[] payloadBytes = stream.ToArray();
            byte[] nameBytes = Encoding.Default.GetBytes(whereTo);
            uint dataLength = (uint)nameBytes.Length;
            uint payloadLength = (uint)payloadBytes.Length;

            // Need to prepend the message type (first 4 bytes) and that the payload data size (4 bytes) - plus the UInt32 representing the payloadDataType (meaning also (2 x sizeof(uint)))
            byte[] messageData = new byte[(2 * sizeof(uint)) + dataLength + payloadLength + sizeof(uint)];

            int offset = 0;

            uint messageTypeValue = (uint)messageType;
            CopyToByteArray(messageTypeValue, messageData, offset);
            offset += sizeof(uint);

            /* Write the length of the binding name */
            CopyToByteArray(dataLength, messageData, offset);
            offset += sizeof(uint);

            /* Write the name */
            Buffer.BlockCopy(nameBytes, 0, messageData, offset, nameBytes.Length);
            offset += nameBytes.Length;

            /* Write the Protobuffer DataType enum (for deserialization purposes at the other end)  */
            uint typeToWrite = (uint)payloadData.ProtobufDataType;
            CopyToByteArray(typeToWrite, messageData, offset);
            offset += sizeof(uint);

            /* Copy the actual data to be inserted */
            Buffer.BlockCopy(payloadBytes, 0, messageData, offset, payloadBytes.Length);

            byte[] packet = CreatePacketForData(messageData);
            if (asTcp)
            {
                Send(packet);
            }
            else
            {
                UdpSend(packet);
            }
        }

        /// <summary>
        /// Copies the cached header, writes 16 plus the payload length at offset 4 and the payload
        /// length at 20, and appends the payload at 24. A 28-byte body gives a 52-byte packet with
        /// 44 at offset 4 and 28 at offset 20.
        /// </summary>
        public byte[] CreatePacketForData(byte[] payloadAsByteArray)
        {
            uint payloadLength = (uint)payloadAsByteArray.Length;
            uint dataLength = HeaderBytesAfterLengthField + payloadLength;

            byte[] packet = new byte[8 + dataLength];

            Buffer.BlockCopy(m_packetHeader, 0, packet, 0, 24);

            int offset = 0;
            offset += sizeof(uint);
            CopyToByteArray(dataLength, packet, offset);

            // Skips the length field and the 12 bytes of destination length, versions and token to
            // reach offset 20.
            offset += 4 + 12;
            CopyToByteArray(payloadLength, packet, offset);

            offset += sizeof(uint);

            Buffer.BlockCopy(payloadAsByteArray, 0, packet, offset, payloadAsByteArray.Length);

            return packet;
        }

        /// <summary>
        /// Does nothing if the client is already authorised. The header is rebuilt before the two
        /// messages, so both of them, and every packet after, carry the new token.
        /// </summary>
        public void SetAsAuthorised()
        {
            if (m_authenticationId == 0U)
            {
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    byte[] randomBytes = new byte[sizeof(uint)];
                    do
                    {
                        rng.GetBytes(randomBytes);
                        // Masking the top bit keeps the token positive when it is sent as an
                        // Int32. The loop retries on zero, because zero means unauthorised.
                        m_authenticationId = BitConverter.ToUInt32(randomBytes, 0) & 0x7FFFFFFFu;
                    } while (m_authenticationId == 0U);
                }
                BuildPacketHeader();

                ProtobufWrapperString dataContainer = new ProtobufWrapperString();
                dataContainer.SetValue(m_vmb.GetSupportedFeaturesAsString());
                SendNewMessage(EMessageEventType.EMET_SupportedFeatures, "client", dataContainer);

                ProtobufWrapperInt32 pdata = new ProtobufWrapperInt32();
                pdata.SetValue((int)m_authenticationId);
                SendNewMessage(EMessageEventType.EMET_Authorised, "client", pdata);
                // This is called once the client has been authorised
                OnAuthorised();
            }
        }

        /// <summary>
        /// Tears down in a fixed order. It tells the client while the socket still works, stops the
        /// watchdog, closes and nulls the listener and client sockets so their pending callbacks
        /// see themselves as stale, and drops view-model registrations. It then runs CleanUp,
        /// leaves the discovery broadcaster, and resets the token and header. Finally it restarts
        /// listening unless the application is shutting down; this also happens when it is reached
        /// from StartListening's own failure path.
        /// </summary>
        public  void Disconnect(Exception e = null)
        {
            if (e != null)
            {
                // Action as if it really was an exception
                m_trace.TraceEvent(TraceEventType.Error, 0, e.ToString());
            }

            // Only send a message if we still have a connection
            if (m_clientSocket != null && m_clientSocket.Connected)
            {
                ProtobufWrapperString pdata = new ProtobufWrapperString();
                pdata.SetValue("Disconnect");

                SendNewMessage(EMessageEventType.EMET_Disconnect, "client", pdata);
            }

            m_isReady = false;

            if (m_watchdogTimer != null)
            {
                m_watchdogTimer.Dispose();
            }
            // Nulling the field before closing makes AcceptCallback ignore the accept that
            // completes when the listener closes.
            var listenerSocket = m_listenerSocket;
            m_listenerSocket = null;
            if (listenerSocket != null)
            {
                m_trace.TraceEvent(TraceEventType.Warning, 0, "Shutting down tcpSocket");
                if (listenerSocket.Connected)
                {
                    listenerSocket.Shutdown(SocketShutdown.Both);
                }
                listenerSocket.Close();
            }

            if (m_vmb != null)
            {
                m_vmb.CleanUpRegistrations();
            }

            // Likewise, a null m_clientSocket makes ReadCallback ignore the read that fails when
            // this socket closes.
            var clientSocket = m_clientSocket;
            m_clientSocket = null;
            if (clientSocket != null)
            {
                m_trace.TraceEvent(TraceEventType.Warning, 0, "About to shut down tcpSocket");
                if (clientSocket.Connected)
                {
                    clientSocket.Shutdown(SocketShutdown.Both);
                }
                clientSocket.Close();
            }

            CleanUp();

            // Must be called after CleanUp() so that all callbacks are removed
            UdpDiscoveryBroadcaster.StopServer(this);

            // Ensure our m_authenticationId gets reset so we know we're an unauthorised connection
            m_authenticationId = 0U;
            // Rebuilt so that later packets carry token zero again.
            BuildPacketHeader();
            m_pendingShutDown = false;

            // We don't usually die in LTB so kick us back to life if we don't know we have started up permanently
            if (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                StartAsyncServerThread();
            }
        }

        protected virtual void CleanUp()
        {}
        
        /// <summary>
        /// Runs every TimerIntervalMs on a timer thread. An authorised client silent for 31 s
        /// exceeds 30000 ms and is disconnected, while an unauthorised one gets 120 s. Errors are
        /// logged and rethrown only when ProcessUtil.UnhandledExceptionsTerminateProcess is set.
        /// </summary>
        private void OnTimer(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("OnTimer");

                int timeout = m_authenticationId == 0 ? LoginTimeoutMs : WatchdogTimeoutMs;

                if (DateTime.Now.Subtract(m_lastActivity).TotalMilliseconds > timeout)
                {
                    m_watchdogTimer.Dispose();
                    m_listenerSocket?.Close();
                    Disconnect(new Exception("Client Timed Out"));
                }
            }
            catch (Exception e)
            {
                log.TraceEvent(TraceEventType.Error, 0, "OnTimer failed with {0}", e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Sends synchronously to the remote address on port 8822, which Connect in AcceptCallback
        /// fixed. It is skipped while shutdown is pending, and errors are only traced and never
        /// lead to a disconnect.
        /// </summary>
        protected void UdpSend(byte[] byteData)
        {
            try
            {
                if (m_udpClient != null && !m_pendingShutDown)
                {
                    m_udpClient.Send(byteData, byteData.Length);
                }
            }
            catch (Exception e)
            {
                m_trace.TraceEvent(TraceEventType.Error, 0, "{0}", e);
            }
        }

        /// <summary>
        /// Diagnostic output; prints a console message instead when no ViewModelBridge is set.
        /// </summary>
        public void PrintViewModelRegistrations()
        {
            if (m_vmb != null)
            {
                m_vmb.PrintRegistrations();
            }
            else
            {
                Console.WriteLine("This tablet bridge does not have a ViewModelBridge instance");
            }
        }

        public void PrintViewModelUdpUdators()
        {
            if (m_vmb != null)
            {
                m_vmb.PrintUdpUpdatorInfo();
            }
            else
            {
                Console.WriteLine("This tablet bridge does not have a ViewModelBridge instance");
            }
        }
    }
}
