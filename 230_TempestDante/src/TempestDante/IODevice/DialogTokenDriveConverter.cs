using System;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PRIRORA.Severity;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Wrapper for connecting to serial ports over IP.
    /// </summary>
    class DialogTokenDriveConverter
    {
        #region Private Constant Data

        /// <summary>
        /// Retry Period
        /// </summary>
        private const int RetryPeriod = 512;

        #endregion Private Constant Data

        #region Private Data

        /// <summary>
        /// ClientReadCallback
        /// </summary>
        private System.AsyncCallback readCallback;

        /// <summary>
        /// ClientReceiveBuffer
        /// </summary>
        private byte[] receiveBuffer;

        /// <summary>
        /// Text received so far.
        /// </summary>
        private System.Text.StringBuilder receivedText;

        /// <summary>
        /// Callback to pass any received data to the owner.
        /// </summary>
        private System.Action<string> dataReceived;

        /// <summary>
        /// Object with network information
        /// </summary>
        private TcpClient client;

        /// <summary>
        /// Object that gets and sets data stream.
        /// </summary>
        private NetworkStream clientStream;

        /// <summary>
        /// Cache of address.
        /// </summary>
        private string connectedAddress;

        /// <summary>
        /// Cache of port.
        /// </summary>
        private int connectedPort;

        /// <summary>
        /// Cache of address.
        /// </summary>
        private string targetAddress;

        /// <summary>
        /// Cache of port.
        /// </summary>
        private int targetPort;

        /// <summary>
        /// The Thread which keeps the connection alive.
        /// </summary>
        private System.Threading.Thread keepAliveThread;

        /// <summary>
        /// The flag that controls when to stop the thread.
        /// </summary>
        private bool isRetrying;

        /// <summary>
        /// The keep-alive settings as three 32-bit values: on, 1024 ms idle time and a 512 ms
        /// interval between probes. They are passed to IOControl(KeepAliveValues) after each
        /// connect.
        /// </summary>
        private readonly byte[] keepAliveValues =
            new System.Collections.Generic.List<byte>()
                .Concat(BitConverter.GetBytes(1u)) //The on/off switch to enable keepalive
                .Concat(BitConverter.GetBytes((uint) 1024)) //The keepalive time.
                .Concat(BitConverter.GetBytes((uint) RetryPeriod)) //The time between keep alive attempts.
                .ToArray();

        /// <summary>
        /// Mutex
        /// </summary>
        private readonly object mutex = new object();

        /// <summary>
        /// Trace source of the connection.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SerialConnection", SourceLevels.Error);

        #endregion Private Data

        #region Diagnostic Event

        /// <summary>
        /// This event is called whenever the status has changed. This includes during connection events.
        /// </summary>
        public event System.EventHandler wrapperLength;

        /// <summary>
        /// Raised after a connect, after a disconnect that found a client or stream, and when a
        /// reconnect attempt fails just after a connection was up.
        /// </summary>
        private void OnConnectionChanged()
        {
            // The handler is copied first, so a subscriber removed on another thread cannot null
            // it between the check and the call.
            var handler = wrapperLength;

            handler?.Invoke(this, System.EventArgs.Empty);
        }

        #endregion Diagnostic Event

        #region Properties

        /// <summary>
        /// Gets or sets the Client Tcp Element.
        /// </summary>
        private TcpClient Client
        {
            get
            {
                lock (mutex)
                {
                    return client;
                }
            }
            set
            {
                lock (mutex)
                {
                    client = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the client Network Stream.
        /// </summary>
        private NetworkStream ClientStream
        {
            get
            {
                lock (mutex)
                {
                    return clientStream;
                }
            }
            set
            {
                lock (mutex)
                {
                    clientStream = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating if there is connection established.
        /// </summary>
        public bool ConnectPath
        {
            get
            {
                lock (mutex)
                {
                    // Connected means a client exists, reports Connected and has a stream.
                    // Client.Connected only reflects the last socket operation, so a dropped link
                    // can still read true until a read or write fails.
                    return Client != null && Client.Connected && ClientStream != null;
                }
            }
        }

        #endregion Properties

        #region Internal Methods

        /// <summary>
        /// Disconnects the client.
        /// Synchronous.
        /// </summary>
        private void Destroy()
        {
            // The stream is closed before the client, and both references are cleared so
            // ConnectPath becomes false. Callers that need this to be atomic hold the mutex.
            ClientStream?.Close();

            Client?.Close();
            Client = null;
            ClientStream = null;

            trace.TraceEvent(TraceEventType.Verbose, 0, "Destroying SerialConnection");
        }

        /// <summary>
        /// Starts Connect
        /// </summary>
        /// <returns>true, if connection is established.</returns>
        private bool TryConnect(string address, int port)
        {
            bool connected = false;

            lock (mutex)
            {
                // Only one connect attempt runs at a time, and an existing connection is never
                // replaced.
                if (!ConnectPath)
                {
                    try
                    {
                        trace.TraceEvent(TraceEventType.Verbose, 0, "Attempting SerialConnection: {0}:{1}", address, port);

                        // The TcpClient constructor connects synchronously. It blocks while
                        // holding the mutex, so property reads on other threads wait for it.
                        Client = new TcpClient(address, port);
                        ClientStream = Client.GetStream();
                        connectedAddress = address;
                        connectedPort = port;
                    }
                    catch (SocketException exception)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "Connect Connection exception: {0}", exception);

                        // After a failed connect, a half-built client or stream is torn down. Only
                        // SocketException is caught here.
                        Destroy();
                        return false;
                    }

                    connected = true;
                }
            }

            // Keep-alive, stopping retries, reading and notifying all run outside the lock, so
            // subscribers can read ConnectPath without deadlocking.
            if (connected)
            {
                Client?.Client.IOControl(IOControlCode.KeepAliveValues, keepAliveValues.ToArray(), null);
                // Clearing isRetrying ends the keep-alive loop after its next sleep. A later
                // disconnect with retry restarts it.
                StopRetries();
                StartReading();
                OnConnectionChanged();
                trace.TraceEvent(TraceEventType.Verbose, 0, "SerialConnection Connected: {0}:{1}", address, port);
            }

            return connected;
        }

        /// <summary>
        /// Start a connection
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="port">The port.</param>
        internal void DeploySymbol(string address, int port)
        {
            StartKeepAliveThread(address, port);
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        /// <param name="retry">The attempt retries.</param>
        internal void DetachAction(bool retry = false)
        {
            bool connected = false;

            lock (mutex)
            {
                // The change is only reported if something was actually torn down, so repeated
                // disconnects do not raise repeated events.
                connected = Client != null || ClientStream != null;
                Destroy();
            }

            if (connected)
            {
                OnConnectionChanged();
                if (retry)
                {
                    // A reconnect targets the last connected endpoint, not a newer target that
                    // never connected.
                    StartKeepAliveThread(connectedAddress, connectedPort);
                }
                else
                {
                    StopRetries();
                }
            }
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Thread
        /// </summary>
        private void KeepAliveLoop()
        {
            try
            {
                // The loop runs until shutdown or until isRetrying is cleared by a connect or a
                // plain disconnect. It polls every 512 ms while disconnected and every 1024 ms
                // while connected.
                ThreadManager.Add((string) null);
                bool wasConnected = false;

                while (!LifetimeManagement.ApplicationIsShuttingDown && KeepRunning())
                {
                    bool isConnected = ConnectPath;
                    if (!isConnected)
                    {
                        if (targetAddress != null)
                        {
                            //try to connect
                            if (!TryConnect(targetAddress, targetPort) && wasConnected)
                            {
                                OnConnectionChanged();
                            }
                        }

                        if (isRetrying)
                        {
                            Thread.Sleep(RetryPeriod);
                        }
                    }
                    else
                    {
                        //Already Connected
                        if (isRetrying)
                        {
                            Thread.Sleep(1024);
                        }
                    }
                    wasConnected = isConnected;
                }
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", exception);

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // Exceptions are rethrown only when the process is set to terminate on
                    // unhandled exceptions. Otherwise the thread ends after tracing.
                    throw;
                }
            }
        }

        /// <summary>
        /// Checks if the thread is running and if not starts a new one.
        /// </summary>
        /// <param name="address">The host name or address.</param>
        /// <param name="port">The port.</param>
        private void StartKeepAliveThread(string address, int port)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Starting SerialConnection thread to address: {0}:{1}", address, port);

            // The new target is written before the liveness check, so a thread that is still
            // running picks up the new endpoint on its next pass.
            targetAddress = address;
            targetPort = port;

            lock (mutex)
            {
                isRetrying = true;

                //Start the keep alive thread if it isn't already running.
                if (keepAliveThread == null || !keepAliveThread.IsAlive)
                {
                    keepAliveThread = new Thread(KeepAliveLoop)
                    {
                        IsBackground = true,
                        Name = "Serial DanteDevice KeepAlive Thread",
                        Priority = ThreadPriority.Normal
                    };

                    ThreadManager.Add(keepAliveThread);
                    keepAliveThread.Start();
                }
            }
        }

        private bool KeepRunning()
        {
            lock (mutex)
            {
                if (!isRetrying && keepAliveThread == Thread.CurrentThread)
                {
                    keepAliveThread = null;
                }

                return isRetrying;
            }
        }

        private void StopRetries()
        {
            isRetrying = false;
            trace.TraceEvent(TraceEventType.Verbose, 0, "Stopping SerialConnection Retries: {0}:{1}", targetAddress, targetPort);
        }

        /// <summary>
        /// Gets a value indicating whether connection retries are active.
        /// </summary>
        internal bool AddTemplate()
        {
            // Retries count as active only while the flag is set and a keep-alive thread has been
            // created.
            return isRetrying && keepAliveThread != null;
        }

        /// <summary>
        /// Send Data to the server from a client.
        /// </summary>
        /// <param name="data">The data to be sent.</param>
        internal void CloneStub(string data)
        {
            NetworkStream stream = ClientStream;
            // Data is dropped silently when there is no writable stream. It is not queued.
            if (stream != null && stream.CanWrite)
            {
                try
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "SendData: Data to Send = {0}", data);

                    // Text is sent as ASCII, so characters outside ASCII are replaced before
                    // sending.
                    byte[] dataBytes = Encoding.ASCII.GetBytes(data);
                    stream.Write(dataBytes, 0, dataBytes.Length);
                }
                catch (System.IO.IOException exception)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "SendData Connection Exception: {0}", exception);

                    // A write failure tears down the connection and starts reconnecting to the
                    // last endpoint.
                    DetachAction(true);
                }
            }
        }

        /// <summary>
        /// Starts the async reader.
        /// </summary>
        private void StartReading()
        {
            var stream = ClientStream;
            if (stream == null || !stream.CanRead)
            {
                return;
            }

            if (readCallback == null)
            {
                readCallback = ReadCallback;
            }

            if (receiveBuffer == null)
            {
                // The receive buffer size reuses the 512 retry constant, so each read takes at
                // most 512 bytes.
                receiveBuffer = new byte[RetryPeriod];
            }

            if (receivedText == null)
            {
                receivedText = new System.Text.StringBuilder();
            }

            try
            {
                // Every completed read starts the next one from ReadCallback, so only one read is
                // pending at a time.
                stream.BeginRead(receiveBuffer, 0, receiveBuffer.Length, readCallback, null);
            }
            catch (System.IO.IOException exception)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "ClientReading Connection Exception: {0}", exception);

                DetachAction(true);
            }
        }

        /// <summary>
        /// Read a stream and send it to the data received delegate
        /// </summary>
        /// <param name="result">asynchronous read operation</param>
        private void ReadCallback(System.IAsyncResult result)
        {
            NetworkStream stream = ClientStream;
            // The stream is null here once Destroy has run, so the callback after a disconnect
            // just stops the read chain.
            if (stream == null || !stream.CanRead)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ClientReadCallback: Invalid Client Stream");
                return;
            }

            try
            {
                int numberOfBytesRead = stream.EndRead(result);
                if (numberOfBytesRead > 0)
                {
                    string receivedString = System.Text.Encoding.ASCII.GetString(receiveBuffer, 0, numberOfBytesRead);
                    receivedText.Append(receivedString);
                }
                else
                {
                    DetachAction(true);
                    return;
                }

                // Text is passed on only once no more bytes are waiting and more than one
                // character has built up. A single received character is held back until more
                // arrives.
                if ((stream.DataAvailable == false) && (receivedText.Length > 1))
                {
                    string fullMessage = receivedText.ToString();

                    //log the full message
                    trace.TraceEvent(TraceEventType.Verbose, 0, "ClientReadCallback: Received Data = {0}", fullMessage);

                    //Pass the received data on to the owner.
                    dataReceived?.Invoke(fullMessage);

                    // The buffer is cleared after the callback runs, so each delivered message
                    // holds all text since the previous one.
                    receivedText.Clear();
                }

                // The next read is started after each read that returned data. A zero-byte read
                // disconnects and starts reconnecting instead.
                StartReading();
            }
            catch (System.IO.IOException exception)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "ClientReadCallback Connection Exception: {0}", exception);

                DetachAction(true);
            }
        }

        #endregion Private Methods

        /// <summary>
        /// Sets the callback to pass any received data to the owner.
        /// </summary>
        /// <param name="callback">The callback operation</param>
        public void ReplaceResource(Action<string> callback)
        {
            dataReceived = callback;
        }
    }
}
