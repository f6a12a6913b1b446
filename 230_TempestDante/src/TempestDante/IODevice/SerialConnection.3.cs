/*
 * Maintains one TCP connection to a device, sending ASCII text and passing received text to a
 * single registered callback. IssueRequest does not connect directly: it records the address and
 * starts a background thread that retries AttemptReconnect every 512 ms until a connect succeeds,
 * after which the thread stops itself. Once connected, TCP keep-alives are set and a chain of
 * asynchronous reads begins. Read or write failures and a peer close call IssueRelease(true),
 * which tears the client down and starts the retry thread again. _objLock guards the client,
 * stream and thread state, and ClientChanged is raised on connect and on release.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    internal class SerialConnection
    {
        private const int ReadBufferSize = 512; // Server responses buffer size.
        private readonly static SeverityTraceSource TraceSource = new SeverityTraceSource("SerialConnection", SourceLevels.Error);

		/// <summary>
		/// Builds the 12-byte input for the socket's KeepAliveValues control: a 1 that turns
		/// keep-alive on, then the 1024 ms idle time before the first probe, then the 512 ms gap
		/// between probes, each a UInt32 in machine byte order.
		/// </summary>
		private static byte[] ConstructKeepAlives()
		{
			var ret = new List<byte>()
				.Concat(BitConverter.GetBytes((UInt32)1))
				.Concat(BitConverter.GetBytes((UInt32)HealthcheckTimeoutMs))
				.Concat(BitConverter.GetBytes((UInt32)HealthcheckIntervalMs));
			return ret.ToArray();
		}
		/// <summary>
		/// Const fields are compile-time values, so this initializer sees 512 and 1024 even though
		/// they are declared below it.
		/// </summary>
		private readonly byte[] _keepAliveValues = ConstructKeepAlives();

		/// <summary>
		/// Also used as the retry delay while disconnected; the 1024 ms value is the wait between
		/// checks while connected with retries still on.
		/// </summary>
		private const int HealthcheckIntervalMs = 512;
		private const int HealthcheckTimeoutMs = 1024;

		private readonly object _objLock = new object();
        private TcpClient _serviceClient;
        private NetworkStream _clientStream;

        private string _connectedIpAddress;
        private int _connectedPort;
        private string _serverIpAddress;
        private int _serverPort;
        private Thread _reconnectThread;
        private bool _doReconnect;

        private AsyncCallback _clientReadCallbackDelegate;
        private byte[] _readBuffer;
        private StringBuilder _clientReadBuilder;
        /// <summary>
        /// Holds one callback only; RegisterResponse replaces it, and received data is dropped
        /// while it is null.
        /// </summary>
        private Action<string> ResponseReceived;

        public event EventHandler ClientChanged;

        private void OnClientChanged()
        {
            ClientChanged?.Invoke(this, EventArgs.Empty);
        }

        private TcpClient ServiceClient
        {
            get
            {
                lock (_objLock)
                    return _serviceClient;
            }
            set
            {
                lock (_objLock)
                    _serviceClient = value;
            }
        }


        private NetworkStream ClientStream
        {
            get
            {
                lock (_objLock)
                    return _clientStream;
            }
            set
            {
                lock (_objLock)
                    _clientStream = value;
            }
        }

        public bool ConnectionEstablished
        {
            get
            {
                // Connected reflects the socket's last operation, so a dropped link may still read
                // true until a send or read fails.
                lock (_objLock)
                    return ServiceClient != null && ServiceClient.Connected && ClientStream != null;
            }
        }

		/// <summary>
		/// Callers that need the teardown to be atomic hold _objLock around this call; it raises no
		/// event itself.
		/// </summary>
		private void DestroyClient()
        {
            ClientStream?.Close();
            ServiceClient?.Close();
            ServiceClient = null;
            ClientStream = null;
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Destroying SerialConnection");
        }

		private bool AttemptReconnect(string ipAddress, int port)
		{
			bool requestMade = false;
			lock (_objLock)
			{
				// An existing live connection makes this a no-op that returns false, so the
				// post-connect steps below run once per new connection.
				if (!ConnectionEstablished)
				{
					try
					{
						TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Attempting SerialConnection: {0}:{1}", ipAddress, port);
						// The TcpClient constructor connects synchronously, so the retry thread
						// blocks here until it connects or throws.
						ServiceClient = new TcpClient(ipAddress, port);
						ClientStream = ServiceClient.GetStream();
						_connectedIpAddress = ipAddress;
						_connectedPort = port;
					}
					catch (SocketException ex)
					{
						TraceSource.TraceEvent(TraceEventType.Information, 0, "Connect Connection exception: {0}", ex);
						DestroyClient();
						return false;
					}
					requestMade = true;
				}
			}

			if (requestMade)
			{
				// These steps run outside the lock, so ClientChanged handlers and the first read
				// are not run while _objLock is held. StopReconnects lets the retry thread end on
				// its next loop check.
				ServiceClient?.Client.IOControl(IOControlCode.KeepAliveValues, _keepAliveValues.ToArray(), null);
				StopReconnects();
				BeginFetchResponse();
				OnClientChanged();
				TraceSource.TraceEvent(TraceEventType.Verbose, 0, "SerialConnection Connected: {0}:{1}", ipAddress, port);
			}

			return requestMade;
		}

		internal void IssueRequest(string ipAddress, int port)
		{
			StartReconnecting(ipAddress, port);
		}

		internal void IssueRelease(bool reconnect = false)
		{
			bool closeRequested = false;
			lock (_objLock)
			{
				// Only a release that had something to close raises ClientChanged or restarts
				// retries; a second release in a row restarts nothing.
				closeRequested = (ServiceClient != null || ClientStream != null);
				DestroyClient();
			}

			if (closeRequested)
			{
				OnClientChanged();
				if (reconnect)
				{
					// Retries go to the last address that actually connected, not the last one
					// requested.
					StartReconnecting(_connectedIpAddress, _connectedPort);
				}
			}
			// A plain release also stops any retry loop that is running, even when there was no
			// client to close.
			if (!reconnect)
				StopReconnects();
		}

		private void MonitorConnection()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Serial DanteDevice KeepAlive Thread");

                bool prevConnected = false;
                // The loop ends on shutdown or when _doReconnect is cleared, which StopReconnects
                // does right after a successful connect, so the thread normally lives only while
                // disconnected.
                while ((!LifetimeManagement.ApplicationIsShuttingDown) && ContinueReconnecting())
                {
                    bool connected = ConnectionEstablished;
                    if (!connected)
                    {
                        // With no address yet, nothing is attempted and the loop just sleeps. A
                        // failed attempt raises ClientChanged only when the previous pass saw a
                        // live connection.
                        if ((_serverIpAddress != null) && (!AttemptReconnect(_serverIpAddress, _serverPort)))
                            if (prevConnected)
                                OnClientChanged();

                        // NB: it would be nice to use a ManualResetEvent with timeout here, but there is no such thing
                        if (_doReconnect)
                            Thread.Sleep(HealthcheckIntervalMs);
                    }
                    else if (_doReconnect)
                    {
                        // Reached when the connection is up while retries are still on, for
                        // example when IssueRequest is called on an open connection; the loop then
                        // polls every 1024 ms.
                        Thread.Sleep(HealthcheckTimeoutMs);
                    }
                    prevConnected = connected;
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
                // Depending on process policy, the exception is either rethrown, which ends the
                // process from this background thread, or swallowed so the thread ends quietly.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private void StartReconnecting(string ipAddress, int port)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Starting SerialConnection thread to address: {0}:{1}", ipAddress, port);
            _serverIpAddress = ipAddress;
            _serverPort = port;
            lock (_objLock)
            {
                _doReconnect = true;

                // Only one retry thread runs. A call while one is alive only updates the address
                // and the flag, and the live thread uses the new address on its next pass.
                if ((_reconnectThread == null) || (!_reconnectThread.IsAlive))
                {
                    _reconnectThread = new Thread(MonitorConnection)
                    {
                        IsBackground = true,
                        Name = "Serial Retry Connection",
                        Priority = ThreadPriority.Normal
                    };

                    _reconnectThread.Start();
                }
            }
        }

        private bool ContinueReconnecting()
        {
            lock (_objLock)
            {
                // A thread that sees retries stopped clears its own reference, so
                // ReconnectingInProgress reports false and StartReconnecting creates a fresh
                // thread next time.
                if (!_doReconnect && _reconnectThread == Thread.CurrentThread)
                    _reconnectThread = null;
                return _doReconnect;
            }
        }

		private void StopReconnects()
		{
			// Written without the lock; ContinueReconnecting reads it under the lock on the retry
			// thread.
			_doReconnect = false;
			TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Stopping SerialConnection Retries: {0}:{1}", _serverIpAddress, _serverPort);
		}

		internal bool ReconnectingInProgress()
		{
			return _doReconnect && (_reconnectThread != null);
		}

		internal void SendData(string data)
        {
            NetworkStream stream = ClientStream;
            if (stream != null && stream.CanWrite)
            {
                try
                {
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "SendData: Data to Send = {0}", data);
                    // ASCII encoding turns any character outside 0–127 into '?' before sending.
                    Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                    stream.Write(sendBytes, 0, sendBytes.Length);
                }
                catch (IOException ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "SendData Connection Exception: {0}", ex);
                    // A write failure drops the connection and starts retrying to the last
                    // connected address; the data is not resent.
                    IssueRelease(true);
                }
            }
        }

        /// <summary>
        /// The next read is started from OnClientRead, so each chain has one read outstanding. The
        /// buffer, builder and delegate are created once and reused.
        /// </summary>
        private void BeginFetchResponse()
        {
            NetworkStream stream = ClientStream;
            if (stream == null || !stream.CanRead)
                return;

            if (_clientReadCallbackDelegate == null)
                _clientReadCallbackDelegate = new AsyncCallback(OnClientRead);
            if (_readBuffer == null)
                _readBuffer = new Byte[ReadBufferSize];
            if (_clientReadBuilder == null)
                _clientReadBuilder = new StringBuilder();

            try
            {
                stream.BeginRead(_readBuffer, 0, _readBuffer.Length, _clientReadCallbackDelegate, null);
            }
            catch (IOException ex)
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "ClientReading Connection Exception: {0}", ex);
                IssueRelease(true);
            }
        }

        private void OnClientRead(IAsyncResult ar)
        {
            NetworkStream stream = ClientStream;
            if (stream == null || !stream.CanRead)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ClientReadCallback: Invalid Client Stream");
                return;
            }
            try
            {
                int bytesRead = stream.EndRead(ar);
                // EndRead returning 0 means the peer closed the connection.
                if (bytesRead == 0)
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "ClientReadCallback: Connection closed by peer");
                    IssueRelease(true);
                    return;
                }
                if (bytesRead > 0)
                {
                    String request = Encoding.ASCII.GetString(_readBuffer, 0, bytesRead);
                    _clientReadBuilder.Append(request);
                }
                // Buffered text is delivered once the socket has no more bytes waiting and at
                // least 2 characters are buffered. For example, a 3-byte read of "ERR" with
                // nothing pending delivers "ERR". A lone "K" stays buffered and is prefixed to the
                // next chunk, and chunks that arrive while data is still pending are joined into
                // one delivery.
                if ((!stream.DataAvailable) && (_clientReadBuilder.Length > 1))
                {
                    string total = _clientReadBuilder.ToString();
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ClientReadCallback: Received Data = {0}", total);
                    ResponseReceived?.Invoke(total);
                    _clientReadBuilder.Clear();
                }

                // Re-arms the read. A read of 0 bytes (peer closed) releases the client above and
                // starts reconnecting instead.
                BeginFetchResponse();
            }
            catch (IOException ex)
            {
                TraceSource.TraceEvent(TraceEventType.Information, 0, "ClientReadCallback Connection Exception: {0}", ex);
                IssueRelease(true);
            }
        }

        public void RegisterResponse(Action<string> response)
        {
            // Replaces any earlier callback, which runs on the thread that completes the
            // asynchronous read rather than the caller's.
            ResponseReceived = response;
        }
    }
}
