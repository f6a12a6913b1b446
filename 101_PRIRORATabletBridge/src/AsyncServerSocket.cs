/*
 * Runs one TCP server connection for a tablet client, with a UDP side channel back to the same
 * client. A background thread from StartAsyncServerThread binds a listener to a free port and
 * blocks until AcceptCallback takes the single client. ReadCallback then splits the receive buffer
 * into framed messages. VerifyMsg checks each frame's header and authentication id, and
 * ProcessPayload passes the payload to the ViewModelBridge or to the abstract hooks. Outgoing data
 * is framed by SendNewMessage and CreatePacketForData from the shared m_packetHeader template.
 * Disconnect tears everything down, resets the authentication id and starts a fresh listening
 * thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using ProtoBuf;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkTypes.TabletBridge;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.Utils;

namespace PRIRORA.TabletBridge
{
	/// <summary>
	/// Derived classes supply versioning, the bridge name, view-model instantiation, credential and
	/// capability handling, and the OnAuthorised and CleanUp hooks. Each instance serves one
	/// accepted client per listening cycle, because AcceptCallback never calls BeginAccept again.
	/// </summary>
	public abstract class AsyncServerSocket
	{
		private const ushort PacketVersionMajor = 3;
		private const ushort PacketVersionMinor = 0;
		/// <summary>
		/// A 24-byte header template that CreatePacketForData copies into every outgoing packet.
		/// UpdatePacketHeader must rebuild it whenever m_authenticationId changes, so that later
		/// packets carry the current id.
		/// </summary>
		private readonly byte[] m_packetHeader;	

		//juce message object ids
		public enum EMessageEventType
		{	
			/// <summary>
			/// The numeric value of each member is what goes on the wire as the first four bytes of
			/// a payload, so reordering or inserting members changes the protocol. For example,
			/// EMET_Discovery is 13.
			/// </summary>
			EMET_ConnectToInvokeCommand, EMET_RegisterForNotifications, EMET_CallInvokeFor, EMET_ValueUpdate, EMET_DataStream, 
			EMET_ClientCapabilities, EMET_ClientConnectionRequest, EMET_LoginAttemptResponse, EMET_Authorised, EMET_RequestCredentials, EMET_ClientCredentials, EMET_ClientHeartbeat, EMET_Disconnect, EMET_Discovery, EMET_RegisterForUDPNotifications, EMET_UnregisterForNotifications, EMET_SupportedFeatures
		}
		//authentication response types
		protected enum EAR_AuthorizationResponse
		{
			/// <summary>
			/// Sent as a uint32 in EMET_LoginAttemptResponse payloads; ProcessConnectionRequest
			/// uses EAR_Banned when remote connections are refused.
			/// </summary>
			EAR_Success, EAR_BadCredentials,  EAR_Banned, EAR_NotAccepting_MaxConnections
		} 

		/// <summary>
		/// Guards s_needsEarlyInstantiation so that InstantiateVMs runs once across all instances,
		/// even when several listener threads start together.
		/// </summary>
		private static readonly object s_earlyInstanceLock = new object();
		private static bool s_needsEarlyInstantiation = true;

		/// <summary>
		/// Static counter shared by all instances; each constructor takes the current value as its
		/// identifier and increments it.
		/// </summary>
		private static int     s_instanceId = 1;

		/// <summary>
		/// Value written into the header's payload-start field. The full header is 24 bytes, and a
		/// packet's size field counts this value plus the payload length.
		/// </summary>
		private const uint     HeaderSize = 16;
		// A necessary precursor to all JUCE messages - even discovery and udp packets
		protected static uint   s_kiMagicJuceHeaderNumber = 0x51BCEF;

		protected TabletConnectionData   m_tabletConnectionData;
		protected SeverityTraceSource m_trace;
		
		private Socket m_listener;
		ProtobufWrapperString m_heartbeatMsg = new ProtobufWrapperString();

		// Thread signal.
		public ManualResetEvent m_allDone = new ManualResetEvent(false);

		
		/// <summary>
		/// Zero means the client is not yet authorised. SetAsAuthorised assigns a random 31-bit
		/// value, and Disconnect resets it to zero. VerifyMsg compares it with the id carried in
		/// each incoming header.
		/// </summary>
		protected uint m_authenticationId;
		
		private bool m_isReadyToSendAndReceive;
		private Socket m_tcpSocket;
		private UdpClient m_udpSender;
		private IPEndPoint m_localEndPoint;
		private string m_remoteIpAddress;
		/// <summary>
		/// Set when the peer closes the connection, sends EMET_Disconnect, or is refused.
		/// ReadCallback then stops re-arming the receive and calls Disconnect, and Disconnect
		/// clears the flag again.
		/// </summary>
		protected bool m_pendingShutDown;

		private Timer m_heartbeatInTimer;
		/// <summary>
		/// Updated on every non-empty receive, not only on heartbeat messages. OnTimer measures the
		/// idle time from this value.
		/// </summary>
		private DateTime m_lastHeartbeatIn;
		/// <summary>
		/// The 120 s limit applies before authorisation and the 30 s limit after it. The timer
		/// checks every 500 ms.
		/// </summary>
		const int InitialTimeoutPeriodMs = 120000;
		const int TimeoutPeriodMs = 30000;
		const int TimerPulsePeriodMs = 500;

		public ClientCapabilites Capabilites { get; protected set; }
        /// <summary>
        /// Command handlers call this without a null check, so it must be set before the client
        /// sends commands. Disconnect and the print methods tolerate null.
        /// </summary>
        public ViewModelBridge ViewModelBridge { protected get; set; }
        public int InstanceIdentifier { get; private set; }

        protected string RemoteIpAddress
		{
			get { return m_remoteIpAddress; }
			private set
			{
				var colonIndex = value.IndexOf(':');
				m_remoteIpAddress = colonIndex >= 0 ? value.Substring(0, colonIndex) : value;
			}
		}


		protected AsyncServerSocket(string instanceName)
		{			
			m_heartbeatMsg.SetValue("server heartbeat");			
			m_pendingShutDown = false;
			m_isReadyToSendAndReceive = false;

            // The trace source name combines the instance name with the counter value that this
            // instance is about to take as its identifier.
            m_trace = new SeverityTraceSource(string.Format("{0} {1}", instanceName, s_instanceId), SourceLevels.Information);
			InstanceIdentifier = s_instanceId++;

			m_tabletConnectionData = new TabletConnectionData()
			{
				ClientStatus = TabletConnectionStatus.Disconnected,
				InstanceId = InstanceIdentifier
			};
			
			m_packetHeader = new byte[24];
			// Builds the initial header with authentication id zero, so that pre-authorisation
			// replies are framed before any login.
			UpdatePacketHeader();
		}


		public void GetPacketVersionNumber(out ushort versionMajor, out ushort versionMinor)
		{
			versionMajor = PacketVersionMajor;
			versionMinor = 3;
		}
		
		public abstract void GetApplicationVersionNumber(out ushort appVersionMajor, out ushort appVersionMinor);
		
		public abstract string GetBridgeName();


		/// <summary>
		/// Runs on the thread created by StartAsyncServerThread. After binding and listening it
		/// blocks on m_allDone until AcceptCallback signals that a client was taken. Any failure
		/// goes through Disconnect, which starts another listening thread unless the application is
		/// shutting down.
		/// </summary>
		public void StartListening()
		{		
			// Establish the local endpoint for the socket.
			var ip = IPAddress.Parse(Singleton<HostNetworkInfo>.Instance.GetMainOrLoopbackIpAddress());
			
			// Binding to port zero lets the operating system pick a free port. The chosen port is
			// read back from LocalEndPoint after Bind, and GetPort and the UDP sender rely on it.
			m_localEndPoint = new IPEndPoint(ip, 0);	//using port zero so that the next available port is used
			
			// Create a TCP/IP socket.
			m_listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			try
			{
				m_listener.Bind(m_localEndPoint);

				//update the endpoint object with the port so that it does not listen on port zero
				m_localEndPoint = m_listener.LocalEndPoint as IPEndPoint;

				// The backlog of 100 only limits queued connection attempts; a single accept is
				// issued below.
				m_listener.Listen(100);
				
				if (m_localEndPoint != null)
					m_trace.TraceEvent(TraceEventType.Information,0,$"Listening to {m_localEndPoint.Address}:{m_localEndPoint.Port}");
				
				lock (s_earlyInstanceLock)
				{
					if (s_needsEarlyInstantiation)
					{
						s_needsEarlyInstantiation = false;
						InstantiateVMs();
					}
				}

				// IsReady reports true from here, before any client has connected.
				m_isReadyToSendAndReceive = true;							
								
				// Set the event to nonsignaled state.
				m_allDone.Reset();
				
				// Start an asynchronous socket to listen for connections.
				m_trace.TraceEvent(TraceEventType.Information,0,"Waiting for a connection.");
				// The listener itself is passed as the async state, so AcceptCallback can tell
				// whether the callback belongs to the current listener or to one that Disconnect
				// has already closed.
				m_listener.BeginAccept(AcceptCallback, m_listener);

				// Wait until a connection is made before continuing.
				m_allDone.WaitOne();
			}
			catch (Exception e)
			{
				Disconnect(TraceEventType.Error, $"StartListening failed with {e}");
			}
		}
		
		public abstract void InstantiateVMs();



        /// <summary>
        /// Records the new client, starts the heartbeat watchdog, and opens the UDP channel. It
        /// then issues the first receive into a fresh 1024-byte StateObject buffer. m_allDone is
        /// set before EndAccept, so the listening thread is released even when EndAccept throws.
        /// </summary>
        public virtual void AcceptCallback(IAsyncResult ar)
		{
			// An accept of a listener that Disconnect has closed is stale; listening has already
			// restarted on a new one.
			if (ar.AsyncState != m_listener)
				return;

			// The watchdog clock starts at accept time, so a client that never sends anything is
			// dropped after the 120 s pre-authorisation timeout.
			m_lastHeartbeatIn = DateTime.Now;
			m_heartbeatInTimer = new Timer(OnTimer, null, TimerPulsePeriodMs, TimerPulsePeriodMs);
			
			// Get the socket that handles the client request.
			var listener = (Socket) ar.AsyncState;
			try
			{				
				// Signal the main thread to continue.
				m_allDone.Set();
				m_tcpSocket = listener.EndAccept(ar);

				RemoteIpAddress = m_tcpSocket.RemoteEndPoint.ToString();
				
				// Create the state object.
				var state = new StateObject();
				state.m_workSocket = m_tcpSocket;

				m_tabletConnectionData.TabletName = "Tablet "+InstanceIdentifier;
				m_tabletConnectionData.TabletIpAddress = RemoteIpAddress;

				// Any sender left from a previous connection is closed first, because the new one
				// binds the same local address and port.
				m_udpSender?.Close();
				// The UDP sender is bound to the TCP listener's address and port, so UDP datagrams
				// reach the client from the same port number as the TCP server.
				m_udpSender = new UdpClient(m_localEndPoint);	//Client must be listening to this ip and port.
					
				IPEndPoint endpoint = new IPEndPoint(IPAddress.Parse(RemoteIpAddress), 8822); //We assume the client is listening for udp on port 8822.  Not ideal but it works for now.
				m_udpSender.Connect(endpoint);
					
				m_trace.TraceEvent(TraceEventType.Information,0,$"Starting to receive on {m_tcpSocket.LocalEndPoint} from {RemoteIpAddress}");

				// This tells the discovery broadcaster that this server now has a client.
				// Disconnect calls StopServer for the same instance.
				UdpDiscoveryBroadcaster.OnServerHasConnection(this);
				
				m_tcpSocket.BeginReceive(state.m_buffer, 0, 1024, SocketFlags.None, ReadCallback, state);

			}
			catch (Exception e)
			{
				Disconnect(TraceEventType.Error, $"AcceptCallback failed with {e}");
			}
		}

		// Read callback - receive data asynchronously
		public void ReadCallback(IAsyncResult ar)
		{
			// Retrieve the state object and the handler socket from the asynchronous state object.
			StateObject state = (StateObject) ar.AsyncState;
			
			// Callbacks for a socket other than the current one are ignored; after Disconnect,
			// m_tcpSocket is null or a newer socket.
			if (state != null && state.m_workSocket == m_tcpSocket)
			{
				m_tcpSocket = state.m_workSocket;

				// Read data from the client socket.
				if (m_tcpSocket.Connected)
				{
					try
					{
						SocketError socketError;

						int iRx = m_tcpSocket.EndReceive(ar, out socketError);

						// A socket error is only traced here; the receive is re-armed below unless
						// a shutdown is pending.
						if (socketError != SocketError.Success)
						{
							m_trace.TraceEvent(TraceEventType.Error,0,$"Error {socketError} whilst reading data from connection.");
						}
						else if (iRx > 0)
						{
							// iRx now counts all valid bytes in the buffer, including the leftover
							// bytes kept from the previous read.
							iRx += state.m_overflowIndex;

							m_lastHeartbeatIn = DateTime.Now;

							//Find out the expected end of this vitally important juce header
							var uMessageSize = BitConverter.ToUInt32(state.m_buffer, 4);

							int iMsgStart = 0;
							// Only the first frame's declared size is checked against the
							// 1024-byte buffer. A frame that could never fit causes a disconnect
							// instead of waiting for more data.
							if (iMsgStart + uMessageSize + 8 <= 1024)
							{
								// The loop stops on a zero size, or when the next frame is not yet
								// fully in the buffer; those bytes are kept as overflow.
								while (iMsgStart < iRx && uMessageSize > 0 && iMsgStart + uMessageSize + 8 <= iRx)
								{
									var uMessageSize2 = uMessageSize + 8;
									var msgBuffer = new byte[uMessageSize2];

									Buffer.BlockCopy(state.m_buffer, iMsgStart, msgBuffer, 0, (int) uMessageSize2);
									iMsgStart += (int) uMessageSize2;	//after this should match the start of the next message

									uint uPayloadSize;
									byte[] payload;
									// Frames that fail verification are skipped, but the loop
									// still advances past them by their declared size.
									if (VerifyMsg(msgBuffer, out payload, out uPayloadSize))
									{
										if (uPayloadSize >= 4)
											ProcessPayload(payload, uPayloadSize);
									}

									//quick test to see if there are more messages coming in else break it now and get all of the bytes.
									if (iMsgStart + 8 < iRx)
									{
										uMessageSize = BitConverter.ToUInt32(state.m_buffer, iMsgStart+4);
									}
									else
									{
										break;
									}
								}

								// When a shutdown is pending, the buffer is not compacted, because
								// Disconnect follows and the state object is abandoned.
								if (!m_pendingShutDown)
								{
									//update the overflow index
									state.m_overflowIndex = 0;
									if (iMsgStart < iRx)
									{
										state.m_overflowIndex = 0;
										while (iMsgStart+state.m_overflowIndex < iRx)
										{
											state.m_buffer[state.m_overflowIndex] = state.m_buffer[iMsgStart + state.m_overflowIndex];
											state.m_overflowIndex++;
										}
									}

									// A buffer that is entirely unconsumed leftover is discarded,
									// so that the next receive has room to read into.
									if (state.m_overflowIndex == 1024)
									{
										state.m_overflowIndex = 0;
									}

									// Zeroing the free tail means the size read at offset 4 of a
									// partial frame never sees stale bytes from an earlier read.
									for (int i = state.m_overflowIndex; i < 1024; i++)
									{
										state.m_buffer[i] = 0;
									}
								}
							}
							else
							{
								var strError = $"ReadCallback expected message size ({uMessageSize}) is larger than the supplied buffer ({1024})";
								Disconnect(TraceEventType.Error, strError);
								return;
							}
						}
						else
						{
							// A zero-byte read means the peer closed its side, so the connection
							// is marked for shutdown.
							m_trace.TraceEvent(TraceEventType.Warning,0, $"Received 0 bytes whilst reading data from connection {m_tcpSocket.LocalEndPoint}");
							m_pendingShutDown = true;
						}

						if (!m_pendingShutDown)
						{
							// The next receive appends after the kept leftover bytes, so a frame
							// split across reads is completed in the buffer.
							m_tcpSocket.BeginReceive(state.m_buffer, state.m_overflowIndex, 1024 - state.m_overflowIndex, SocketFlags.None, ReadCallback, state);
						}
					}
					catch (Exception e)
					{
						// This also catches the InvalidDataException from
						// GetReferenceValuePairFromMessage, so a malformed command drops the
						// client.
						Disconnect(TraceEventType.Error,$"ReadCallback exception whilst reading data from connection: {e}");
					}
				}
				else
				{
					m_pendingShutDown = true;
				}

				if (m_pendingShutDown)
				{
					Disconnect(TraceEventType.Information, "ReadCallback pending shutdown");
				}
			}
		}

		/// <summary>
		/// Checks one frame and extracts its payload, returning true only for message types allowed
		/// in the current authorisation state. A heartbeat is answered here directly and returns
		/// true; ProcessPayload then ignores it. DataStream and Discovery, type mismatches, and
		/// types with no case are traced and return false.
		/// </summary>
		protected bool VerifyMsg(byte[] msgBuffer, out byte[] payload, out uint payloadSize)
		{
			var startOffset = 0;

			payload = null;
			payloadSize = 0;
			
			// The header is 24 bytes and must start with the magic number.
			if (msgBuffer.Length >= 24 && BitConverter.ToUInt32(msgBuffer, startOffset) == s_kiMagicJuceHeaderNumber)
			{
				startOffset += 4;
				
				var uPacketSize = BitConverter.ToUInt32(msgBuffer, startOffset); startOffset += 4;
				var uPayloadStart = BitConverter.ToUInt32(msgBuffer, startOffset); startOffset += 4;

				var versionNumberMajor = BitConverter.ToUInt16(msgBuffer, startOffset); startOffset += 2;
				var versionNumberMinor = BitConverter.ToUInt16(msgBuffer, startOffset); startOffset += 2;
				
				var authenticationId = BitConverter.ToUInt32(msgBuffer, startOffset); startOffset += 4;
				
				// The size field at offset 20, minus four, is taken as the payload length. A field
				// below four wraps round as unsigned, and the buffer-length check below then
				// rejects it.
				payloadSize = BitConverter.ToUInt32(msgBuffer, startOffset) - 4; startOffset += 4;

				//check payload size agrees with expectations
				if (payloadSize == uPacketSize - uPayloadStart && payloadSize >= 4
					&& (ulong) uPayloadStart + 8 + payloadSize <= (ulong) msgBuffer.Length)
				{
					payload = new byte[payloadSize];
					// The payload starts at the payload-start field plus the 8-byte prefix; for a
					// payload start of 16 that is offset 24, directly after the header.
					Buffer.BlockCopy(msgBuffer, (int) uPayloadStart + 8, payload, 0, (int) payloadSize);					
					
					var payloadType = (EMessageEventType) BitConverter.ToUInt32(payload, 0);

					switch (payloadType)
					{
						case EMessageEventType.EMET_DataStream:
						case EMessageEventType.EMET_Discovery:
							m_trace.TraceEvent(TraceEventType.Warning, 0,"Received unexpected datastream payload");
							return false;
						case EMessageEventType.EMET_Disconnect:
							// A disconnect is accepted only with the current id. Before
							// authorisation, both ids are zero, so an unauthorised client can
							// still disconnect.
							if (authenticationId == m_authenticationId)
								return true;
							break;
						case EMessageEventType.EMET_ClientHeartbeat:
							SendNewMessage(EMessageEventType.EMET_ClientHeartbeat, "client", m_heartbeatMsg);
							return true;
						case EMessageEventType.EMET_ClientCapabilities:
						case EMessageEventType.EMET_ClientConnectionRequest:
						case EMessageEventType.EMET_ClientCredentials:
							// The login-phase messages are accepted only while no id has been
							// assigned and the client also sends zero.
							if(authenticationId == 0 && m_authenticationId == 0)
								return true;
							m_trace.TraceEvent(TraceEventType.Warning, 0, $"Received auth token {authenticationId} when {m_authenticationId} was expected");
							break;
						
						case EMessageEventType.EMET_ConnectToInvokeCommand:
						case EMessageEventType.EMET_RegisterForNotifications:
						case EMessageEventType.EMET_CallInvokeFor:
						case EMessageEventType.EMET_ValueUpdate:
						case EMessageEventType.EMET_RegisterForUDPNotifications:
						case EMessageEventType.EMET_UnregisterForNotifications:
							// Commands and notification requests need a matching, non-zero id, so
							// they are rejected until SetAsAuthorised has run.
							if (authenticationId == m_authenticationId && m_authenticationId != 0)
							{
								return true;
							}
							m_trace.TraceEvent(TraceEventType.Warning, 0, $"Received auth token {authenticationId} when {m_authenticationId} was expected");
							break;
						
						default:
							m_trace.TraceEvent(TraceEventType.Error, 0, $"Unhandled payload type {payloadType}");
							break;
					}
				}
				else
				{
					m_trace.TraceEvent(TraceEventType.Warning, 0,"Remaining data buffer size does not match expected payload size");
				}
			}
			else
			{
				m_trace.TraceEvent(TraceEventType.Warning, 0,"Missing or incorrect juce header content");
			}

			return false;
		}

		/// <summary>
		/// Dispatches a verified payload by its leading type. Most handlers first split the rest of
		/// the payload with GetReferenceValuePairFromMessage. Types that the server sends but does
		/// not act on when they are received fall through without effect.
		/// </summary>
		private void ProcessPayload(byte[] payload, uint uPayloadSize)
		{
			if (uPayloadSize >= 4)
			{
				var dataOffset = 0;

				var uPayloadType = (EMessageEventType) BitConverter.ToUInt32(payload, 0);
				dataOffset += 4;

				switch (uPayloadType)
				{
					case EMessageEventType.EMET_DataStream:											
					case EMessageEventType.EMET_LoginAttemptResponse:
					case EMessageEventType.EMET_Authorised:
					case EMessageEventType.EMET_RequestCredentials:
					case EMessageEventType.EMET_ClientHeartbeat:
					case EMessageEventType.EMET_Discovery:
						break;

					case EMessageEventType.EMET_ConnectToInvokeCommand:
					{
						GetReferenceValuePairFromMessage(payload, uPayloadSize, dataOffset, out var clientRef, out var dataType, out var stream);
						AttachToInvokableCommand(clientRef, dataType, stream);
						break;
					}

					case EMessageEventType.EMET_RegisterForUDPNotifications:
					{
						GetReferenceValuePairFromMessage(payload, uPayloadSize, dataOffset, out var clientRef, out var dataType, out var stream);
						RegisterForUdpNotifications(clientRef, dataType, stream);						
						break;
					}
					
					case EMessageEventType.EMET_RegisterForNotifications:
					{
						GetReferenceValuePairFromMessage(payload, uPayloadSize, dataOffset, out var clientRef, out var dataType, out var stream);
						RegisterForNotifications(clientRef, dataType, stream);
						break;
					}

					case EMessageEventType.EMET_UnregisterForNotifications:
					{
						GetReferenceValuePairFromMessage(payload, uPayloadSize, dataOffset, out var clientRef, out var dataType, out var stream);
						// The data type and value are parsed for the bounds checks, but only the
						// client reference is used.
						UnregisterForNotifications(clientRef);
						break;
					}

					case EMessageEventType.EMET_CallInvokeFor:
					{
						GetReferenceValuePairFromMessage(payload, uPayloadSize, dataOffset, out var clientRef, out var dataType, out var stream);
						// Here the reference is ignored; the method to invoke comes from the
						// protobuf string value.
						InvokeCommand(dataType, stream);
						break;
					}

					case EMessageEventType.EMET_ValueUpdate:
					{
						GetReferenceValuePairFromMessage(payload, uPayloadSize, dataOffset, out var clientRef, out var dataType, out var stream);
						ProcessValueChangedMsg(clientRef, dataType, stream);
						break;
					}					

					case EMessageEventType.EMET_ClientCapabilities:
					{
						GetReferenceValuePairFromMessage(payload, uPayloadSize, dataOffset, out var clientRef, out var dataType, out var stream);
						ProcessClientCapabilitiesMsg(dataType, stream);
						break;	
					}

					case EMessageEventType.EMET_ClientConnectionRequest:
					{
						ProcessConnectionRequest();
						break;
					}

					case EMessageEventType.EMET_ClientCredentials:
					{
						GetReferenceValuePairFromMessage(payload, uPayloadSize, dataOffset, out var clientRef, out var dataType, out var stream);
						ProcessClientCredentials(dataType, stream);
						break;
					}					
                    
					case EMessageEventType.EMET_Disconnect:
						// ReadCallback sees the flag after the frame loop and calls Disconnect.
						m_pendingShutDown = true;
						break;
				}
			}
		}

		/// <summary>
		/// Parses the layout shared by reference-value messages: a uint32 length, that many UTF-8
		/// reference bytes, a uint32 data type, and then the protobuf value up to payloadSize. For
		/// example, with payloadSize 20, offset 4 and length 6, the reference is bytes 8–13, the
		/// type is bytes 14–17 and the value is bytes 18–19. Short or inconsistent input throws
		/// InvalidDataException.
		/// </summary>
		private void GetReferenceValuePairFromMessage(byte[] payload, uint payloadSize, int offset, out string newRef,
			out ProtobufDataTypes dataType, out MemoryStream stream)
		{
			// Besides the length-field check, payloadSize may not exceed the actual array, so the
			// copies below stay in range.
			if ((ulong) offset + 4 > payloadSize || payloadSize > (uint) payload.Length)
				throw new InvalidDataException("Message is too short to contain a reference length");
			var length = BitConverter.ToUInt32(payload, offset); offset += 4;
			// The +4 reserves room for the data-type field, so a value may be empty but the type
			// must be present.
			if ((ulong) offset + length + 4 > payloadSize)
				throw new InvalidDataException("Reference length exceeds the message size");
			newRef = Encoding.UTF8.GetString(payload, offset, (int)length); offset += (int) length;
			dataType = (ProtobufDataTypes) BitConverter.ToUInt32(payload, offset); offset += 4;

			var vals = payloadSize - (uint) offset;
			var valueData = new byte[payloadSize - (ulong) offset];
			Array.Copy(payload, offset, valueData, 0, (int) vals);
			
			stream = new MemoryStream(valueData);
		}

		protected abstract void ProcessClientCredentials(ProtobufDataTypes dataType, MemoryStream stream);
		protected abstract void ProcessClientCapabilitiesMsg(ProtobufDataTypes dataType, MemoryStream stream);
        

		/// <summary>
		/// Only string payloads are handled; any other data type is silently ignored, and the same
		/// holds for the handlers below.
		/// </summary>
		private void AttachToInvokableCommand(string clientIdentifier, ProtobufDataTypes dataType, MemoryStream stream)
        {
            if (dataType == ProtobufDataTypes.String)
			{
				var target = (string)Serializer.Deserialize<ProtobufWrapperString>(stream).GetValue();
                ViewModelBridge.RegisterAsInvoker(clientIdentifier, target);
			}
		}
        
		private void InvokeCommand(ProtobufDataTypes dataType, MemoryStream stream)
        {
            if (dataType == ProtobufDataTypes.String)
			{
				var target = Serializer.Deserialize<ProtobufWrapperString>(stream);				
                ViewModelBridge.InvokeMethod((string)target.GetValue());
			}
		}

		private void RegisterForUdpNotifications(string clientIdentifier, ProtobufDataTypes dataType, MemoryStream stream)
        {
            if (dataType == ProtobufDataTypes.String)
			{
				var target = Serializer.Deserialize<ProtobufWrapperUdpRegistrationData>(stream);				
				
				if (target != null)
				{
					var propPath = target.m_target;
					
					// Update Notif always has a binding mode of OneWay
					ViewModelBridge.RegisterForNotifications(clientIdentifier, propPath, BindingMode.OneWay, isUdp: true);
				}
			}
		}
		
		private void RegisterForNotifications(string clientIdentifier, ProtobufDataTypes dataType, MemoryStream stream)
        {
            if (dataType == ProtobufDataTypes.String)
			{
				var target = Serializer.Deserialize<ProtobufWrapperTcpRegistrationData>(stream);
				
				if (target != null)
				{
					var propPath = target.m_target;
					var bindingMode = target.m_binding;

					ViewModelBridge.RegisterForNotifications(
						clientIdentifier,
						propPath,
						bindingMode == 1 ? BindingMode.TwoWay : BindingMode.OneWay);
				}
			}
		}
		
		
		private void UnregisterForNotifications(string clientIdentifier)
        {
            ViewModelBridge.UnregisterForNotifications(clientIdentifier);
		}
        
		private void ProcessValueChangedMsg(string targetPropertyPath, ProtobufDataTypes dataType, MemoryStream stream)
        {
            ViewModelBridge.SetPropertyValue(targetPropertyPath, dataType, stream);
		}
        
		/// <summary>
		/// Answers a connection request. If remote connections are allowed, it asks for
		/// credentials; the "empty" string is only filler for the message body. Otherwise it sends
		/// a banned login response and marks the connection for shutdown after the current frame.
		/// </summary>
		private void ProcessConnectionRequest()
		{
            if (AuthenticationDatabase.Instance.RemoteConnectionsAllowed())
			{
				//request credentials
				var data = new ProtobufWrapperString();
				data.SetValue("empty");
				SendNewMessage(EMessageEventType.EMET_RequestCredentials, "client", data);				
			}
			else
			{
			    var data = new ProtobufWrapperUInt32();
			    uint authResp = (uint) EAR_AuthorizationResponse.EAR_Banned;
                data.SetValue(authResp);

				SendNewMessage(EMessageEventType.EMET_LoginAttemptResponse, "client", data);
				
				m_pendingShutDown = true;
			}
		}


		/// <summary>
		/// Sends asynchronously and only while the socket is connected, so sends after Disconnect
		/// are dropped without error. A synchronous failure disconnects, unless a shutdown is
		/// already pending.
		/// </summary>
		protected void Send(byte[] byteData)
		{
			try
			{
				if (m_tcpSocket != null && m_tcpSocket.Connected)
					m_tcpSocket.BeginSend(byteData, 0, byteData.Length, SocketFlags.None, (SendCallback), m_tcpSocket);
			}
			catch (Exception e)
			{
				if (!m_pendingShutDown)
				{
					Disconnect(TraceEventType.Error, $"Send connection has been lost with {e}");
				}
			}
		}

		/// <summary>
		/// The socket is taken from the async state rather than m_tcpSocket, so a send that
		/// completes after a reconnect ends on its own socket.
		/// </summary>
		private void SendCallback(IAsyncResult ar)
		{
			try
			{
				Socket tcpSocket = (Socket) ar.AsyncState;

				if (tcpSocket != null && tcpSocket.Connected)
					tcpSocket.EndSend(ar);
			}
			catch (Exception e)
			{
				Disconnect(TraceEventType.Error, $"SendCallback connection has been lost with {e}");
			}
		}

		/// <summary>
		/// The thread is a background thread, so it does not keep the process alive. Its name uses
		/// the static counter's current value, which is the next id to be assigned, not
		/// InstanceIdentifier.
		/// </summary>
		public void StartAsyncServerThread()
        {
			string threadString = "AsynServer"+s_instanceId;
			Thread tcpServerThread = new Thread(StartListening)
			{
				IsBackground = true,
				Name = threadString,
				Priority = ThreadPriority.Normal
			};

			tcpServerThread.Start();

			ThreadManager.Add(tcpServerThread);
		}

		/// <summary>
		/// Writes the value least-significant byte first, for example 0x01020304 becomes 04 03 02
		/// 01. Throws ArgumentException for a null array or fewer than four bytes from the offset.
		/// </summary>
		public void CopyToByteArray(uint source, byte[] destination, int offset)
		{
			if (destination == null)
			{
				throw new ArgumentException("Destination array cannot be null");
			}
			if ((destination.Length < offset + 4))
			{
				throw new ArgumentException("Not enough room in the destination array");
			}

			destination[offset + 3] =  (byte) (source >> 24);
			destination[offset + 2] =  (byte) (source >> 16);
			destination[offset + 1] =  (byte) (source >> 8);
			destination[offset] =		(byte) source;
		}
		
		
		//this function will return the used ip address in use by the tcp listener / sender
		public String GetTcpAddress()
		{
			 // m_localEndPoint is set only by StartListening, so this and the other endpoint
			 // getters below throw before listening has started.
			 return m_localEndPoint.Address.ToString();
		}
		
		public String GetRemoteTcpAddress()
		{
			return RemoteIpAddress;
		}
		
		public String GetTcpAddressAndPortAsString()
		{
			return $"{m_localEndPoint.Address}:{m_localEndPoint.Port}";
		}
		
		// This function return the port being listened
		public Int32 GetPort()
		{
			 return m_localEndPoint.Port;
		}

		public bool IsReady()
		{
			return m_isReadyToSendAndReceive;
		}
		
		
		/// <summary>
		/// This function will update the header structure with the current assignments for the packet
		/// </summary>
		private void UpdatePacketHeader()
		{
			int offset = 0;
			uint numBytesPayload = 0;				

			CopyToByteArray(s_kiMagicJuceHeaderNumber, 	m_packetHeader, offset);		offset += 4;
			CopyToByteArray(numBytesPayload, 			m_packetHeader, offset);		offset += 4;
			CopyToByteArray(HeaderSize, 				m_packetHeader, offset);		offset += 4;
			
			m_packetHeader[offset+1] =	0;												m_packetHeader[offset] = (byte) PacketVersionMajor;	offset += 2;
			m_packetHeader[offset+1] =	0;												m_packetHeader[offset] = (byte) PacketVersionMinor;	offset += 2;
			
			CopyToByteArray(m_authenticationId,			m_packetHeader, offset);		offset += 4;
			CopyToByteArray(numBytesPayload,			m_packetHeader, offset);		offset += 4;
			
			PriroraAssert.Assert(offset == 24);
		}

		/// <summary>
		/// A discovery payload has no reference or data-type fields: only the type 13 and the
		/// serialized broadcast details, framed with the current header.
		/// </summary>
		public byte[] CreateDiscoveryPacket(ProtobufWrapperUdpBroadcastDetails payloadData)
		{
			var payloadAsStream = new MemoryStream();
			
			Serializer.Serialize(payloadAsStream, payloadData);
			var myPayload = payloadAsStream.ToArray();
			
			var payloadSize = (uint) myPayload.Length;

			var payloadAsByteArray = new byte[payloadSize + 4];
			
			int offset = 0;
			
			uint type = 13; //  Discovery 					
			
			CopyToByteArray(type, 	payloadAsByteArray, offset); 
			offset += 4;

			Buffer.BlockCopy(myPayload, 0, payloadAsByteArray, offset, myPayload.Length);

			return CreatePacketForData(payloadAsByteArray);
		}
		
		/// <summary>
		/// Builds the payload as the message type, the target length, the target bytes encoded with
		/// Encoding.Default, the protobuf data type, and then the serialized value. With "client"
		/// as target, that is 18 bytes plus the protobuf length. The result is framed and then sent
		/// over TCP or, when asTcp is false, over UDP.
		/// </summary>
		public void SendNewMessage(EMessageEventType messageType, String whereTo, IProtobufWrapper payloadData, bool asTcp = true)
		{
			var payloadAsStream = new MemoryStream();
			
			Serializer.Serialize(payloadAsStream, payloadData);

			var myPayload  = payloadAsStream.ToArray();

			var targetBytes = Encoding.Default.GetBytes(whereTo);

			var targetLength = (uint) targetBytes.Length;
			var payloadSize = (uint) myPayload.Length;

			var payloadAsByteArray = new byte[4 + 4 + targetLength + 4 + payloadSize];
			
			int offset = 0;
			
			var messageTypeUInt = (uint)messageType;
			CopyToByteArray(messageTypeUInt, payloadAsByteArray, offset);	offset += 4;			
			CopyToByteArray(targetLength, payloadAsByteArray, offset);		offset += 4;			
			
			Buffer.BlockCopy(targetBytes, 0, payloadAsByteArray, offset, targetBytes.Length); offset += targetBytes.Length;
			
			var dataType = (uint)  payloadData.ProtobufDataType;
			CopyToByteArray(dataType, payloadAsByteArray, offset);			offset += 4;
			
			Buffer.BlockCopy(myPayload, 0, payloadAsByteArray, offset, myPayload.Length);			
			
			var myBuffer = CreatePacketForData(payloadAsByteArray);

			if (asTcp)
				Send(myBuffer);
			else
			{
				UdpSend(myBuffer);
			}
		}

		
		/// <summary>
		/// Copies the 24-byte template, then writes the total size (16 plus the payload length) at
		/// offset 4 and the payload length at offset 20. The payload goes at offset 24. For
		/// example, a 10-byte payload gives a 34-byte packet whose size field is 26.
		/// </summary>
		public byte[] CreatePacketForData(byte[] payloadAsByteArray)
		{
			var payloadSize = (uint) payloadAsByteArray.Length;
			
			var totalSize = HeaderSize + payloadSize;

			var totalPacket = new byte[8 + totalSize];

			Buffer.BlockCopy(m_packetHeader, 0, totalPacket, 0, 24);
			
			int offset = 0;

			// Set the payload size correctly and keep track of indexs
			offset += 4;			CopyToByteArray(totalSize,				totalPacket, offset);
			offset += 16;			CopyToByteArray(payloadSize,			totalPacket, offset);
			offset += 4;

			Buffer.BlockCopy(payloadAsByteArray, 0, totalPacket, offset, payloadAsByteArray.Length);

			return totalPacket;
		}

		/// <summary>
		/// Does nothing if an id is already assigned. Otherwise it draws four random bytes and
		/// masks the top bit to get a 31-bit id. It rebuilds the header before sending, so that
		/// both the supported-features and the authorised messages already carry the new id.
		/// OnAuthorised runs last.
		/// </summary>
		public void SetAsAuthorised()
		{			
            if (m_authenticationId == 0)
			{
				using (var rng = new RNGCryptoServiceProvider())
				{
					var idBytes = new byte[4];
					rng.GetBytes(idBytes);
					m_authenticationId = BitConverter.ToUInt32(idBytes, 0) & 0x7FFFFFFF;
				}

				UpdatePacketHeader();						

				var supportedFeatures = new ProtobufWrapperString();
				supportedFeatures.SetValue(ViewModelBridge.GetSupportedFeaturesAsString());
				SendNewMessage(EMessageEventType.EMET_SupportedFeatures, "client", supportedFeatures);
				
				var authorised = new ProtobufWrapperInt32();
				authorised.SetValue((int)m_authenticationId);
				SendNewMessage(EMessageEventType.EMET_Authorised, "client", authorised);

				OnAuthorised();
			}
		}
		
		protected abstract void OnAuthorised();

		/// <summary>
		/// The order matters. The disconnect notice is sent while the socket is still up. The
		/// listener and socket fields are cleared before closing, so pending accept and receive
		/// callbacks see they are stale. The id is reset and the header rebuilt before a new
		/// listening thread starts, unless the application is shutting down.
		/// </summary>
		public void Disconnect(TraceEventType reasonType, string reason)
		{
			m_trace.TraceEvent(reasonType, 0, "Disconnecting with reason \"" + reason + "\"");
			
			if (m_tcpSocket != null && m_tcpSocket.Connected)
			{
				var disconnect = new ProtobufWrapperString();
				disconnect.SetValue("Disconnect");
				SendNewMessage(EMessageEventType.EMET_Disconnect, "client", disconnect);
			}

			m_isReadyToSendAndReceive = false;
				
			m_heartbeatInTimer?.Dispose();
			
			var listener = m_listener;
			m_listener = null;
			if (listener != null)
			{
				m_trace.TraceEvent(TraceEventType.Verbose, 0,"About to shut down listener");
				if (listener.Connected)
					listener.Shutdown(SocketShutdown.Both);
				listener.Close();
			}

			// Registrations are cleared before the socket closes and before CleanUp runs.
			ViewModelBridge?.CleanUpRegistrations();
			
			var tcpSocket = m_tcpSocket;
			m_tcpSocket = null;
			if (tcpSocket != null)
			{
				m_trace.TraceEvent(TraceEventType.Verbose, 0,"About to shut down tcpSocket");
				if (tcpSocket.Connected)
					tcpSocket.Shutdown(SocketShutdown.Both);
				tcpSocket.Close();
			}
			
			CleanUp();
			
			UdpDiscoveryBroadcaster.StopServer(this);

			//Reset this identifier, the tablet will now be taken over by another client.
			m_authenticationId = 0;
			UpdatePacketHeader();

			m_pendingShutDown = false;

			if (!LifetimeManagement.ApplicationHasBegunShuttingDown)
			{
				StartAsyncServerThread();
			}
		}

		protected virtual void CleanUp()
		{

		}

		/// <summary>
		/// Runs on a timer thread every 500 ms. When idle time exceeds the current limit, it stops
		/// the timer and closes the listener before calling Disconnect. Exceptions are traced and
		/// rethrown only when ProcessUtil says unhandled exceptions terminate the process.
		/// </summary>
		private void OnTimer(object obj)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("OnTimer");
				
				var timeout = m_authenticationId == 0 ? InitialTimeoutPeriodMs : TimeoutPeriodMs;
				if (DateTime.Now.Subtract(m_lastHeartbeatIn).TotalMilliseconds > timeout)
				{
					m_heartbeatInTimer.Dispose();
					m_listener?.Close();

					Disconnect(TraceEventType.Error,"Client timed out");
				}
			}
			catch (Exception e)
			{
				m_trace.TraceEvent(TraceEventType.Error,0,$"OnTimer failed with {e}");
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					throw;
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}
		
		/// <summary>
		/// Synchronous send to the client's endpoint on port 8822. It is skipped while a shutdown
		/// is pending, and failures are only traced, so they never trigger a disconnect.
		/// </summary>
		protected void UdpSend(byte[] byteData)
		{
			try
			{
				if (m_udpSender != null && !m_pendingShutDown)
					m_udpSender.Send(byteData, byteData.Length);
			}
			catch (Exception e)
			{
				m_trace.TraceEvent(TraceEventType.Error, 0, $"UdpSend failed with {e}");
			}
		}
        
		public void PrintViewModelRegistrations()
        {
            if (ViewModelBridge != null)
            {
                ViewModelBridge.PrintRegistrations();
            }
            else
            {
                Console.WriteLine("This tablet bridge does not have a ViewModelBridge instance");
            }
		}

		public void PrintViewModelUdpUdators()
        {
            if (ViewModelBridge != null)
            {
                ViewModelBridge.PrintUdpUpdatorInfo();
            }
            else
            {
                Console.WriteLine("This tablet bridge does not have a ViewModelBridge instance");
            }
        }
    }
}
