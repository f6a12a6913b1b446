/*
 * Maintains a TCP connection to a host and port, reconnecting on a background thread, sending
 * ASCII text and passing received text to one registered handler. Connect only starts the retry
 * thread, which calls TryConnect until it succeeds. A successful connect stops retrying, turns on
 * TCP keep-alive and starts a chain of asynchronous reads, each of which hands buffered text to
 * the handler or keeps buffering, then issues the next read. A read or write failure, or the
 * remote side closing, calls Disconnect(true), which tears the socket down and retries against the
 * last connected host and port. Client, stream and the retry flags are shared by callers, the
 * retry thread and read callbacks, and are guarded by syncRoot.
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
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("SerialConnection", SourceLevels.Error);
        private const int BufferSize = 512;
        public event EventHandler ConnectionChanged;

        // delegate to receive data
        private AsyncCallback readCallback;

        // Reading data from telnet socket is stored in byte array
        private byte[] readBuffer;

        // keep track of data read
        private StringBuilder receivedData;

        // User's delegate function
        private Action<string> dataHandler;

        // Recall Retries
        private bool wantsRetry;

        // Console data
        private TcpClient client;
        private NetworkStream stream;
        /// <summary>
        /// Three unsigned values packed with BitConverter, in the machine's byte order, into one
        /// 12-byte array, the input form that IOControl takes for KeepAliveValues.
        /// </summary>
        private readonly byte[] keepAliveValues =
            new List<byte>()
                .Concat(BitConverter.GetBytes(1u))
                .Concat(BitConverter.GetBytes(1024u))
                .Concat(BitConverter.GetBytes(512u))
                .ToArray();
        /// <summary>
        /// Taken around client and stream access and the retry-thread checks. Monitor locks are
        /// re-entrant, so the property accessors can lock again inside an already locked block.
        /// </summary>
        private readonly object syncRoot = new object();
        private string connectedHost;
        private int connectedPort;

        // Retry
        private string retryHost;
        private int retryPort;
        private Thread retryThread;

        private void OnConnectionChanged()
        {
            ConnectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private TcpClient Client
        {
            get { lock (syncRoot) { return client; } }
            set { lock (syncRoot) { client = value; } }
        }

        private NetworkStream Stream
        {
            get { lock (syncRoot) { return stream; } }
            set { lock (syncRoot) { stream = value; } }
        }

        public bool IsConnected
        {
            // A connection needs a client, a socket reporting Connected and an obtained stream.
            // Socket.Connected reflects the last socket operation, so a dropped peer can still
            // read as connected until a read or write fails.
            get { lock (syncRoot) { return Client != null && Client.Connected && Stream != null; } }
        }

        /// <summary>
        /// Called with syncRoot held by Disconnect and by the failure path of TryConnect. Closing
        /// the stream, then the client, then clearing both leaves IsConnected false.
        /// </summary>
        private void DestroyConnection()
        {
            // close the socket
            Stream?.Close();
            Client?.Close();

            Client = null;
            Stream = null;

            Log.TraceEvent(TraceEventType.Verbose, 0, "Destroying SerialConnection");
        }

        private bool TryConnect(string host, int port)
        {
            // Try to establish the connection.
            bool connected = false;
            // The check and the assignments share one lock, so two concurrent attempts cannot both
            // open a socket. A call made while already connected returns false and leaves the
            // connection as it is.
            lock (syncRoot)
            {
                if (!IsConnected)
                {
                    // Connect to a remote device.
                    try
                    {
                        SerialConnection.Log.TraceEvent(TraceEventType.Verbose, 0, "Attempting SerialConnection: {0}:{1}", host, port);
                        Client = new TcpClient(host, port);
                        Stream = Client.GetStream();
                        connectedHost = host;
                        connectedPort = port;
                    }
                    catch (SocketException exception)
                    {
                        SerialConnection.Log.TraceEvent(TraceEventType.Information, 0, "Connect Connection exception: {0}", exception);
                        DestroyConnection();
                        return false;
                    }
                    connected = true;
                }
            }

            // These steps run outside the lock. Calling StopRetrying here is what lets RetryLoop
            // end, because its next KeepRetrying call returns false.
            if (connected)
            {
                // sending transport-keepalive: sending keepalive for active connection.
                Client?.Client.IOControl(IOControlCode.KeepAliveValues, keepAliveValues.ToArray(), null);
                StopRetrying();
                BeginReading();
                OnConnectionChanged();
                SerialConnection.Log.TraceEvent(TraceEventType.Verbose, 0, "SerialConnection Connected: {0}:{1}", host, port);
            }

            return connected;
        }

        internal void Connect(string host, int port)
        {
            StartRetrying(host, port);
        }

        internal void Disconnect(bool reconnect = false)
        {
            bool hadConnection = false;
            lock (syncRoot)
            {
                // Only a real teardown raises ConnectionChanged. A repeated Disconnect with
                // nothing open does not raise it.
                hadConnection = Client != null || Stream != null;
                DestroyConnection();
            }

            // With reconnect false, retrying stops even when nothing was open, so a plain
            // Disconnect also cancels a Connect that is still retrying.
            if (!reconnect)
            {
                StopRetrying();
            }

            if (hadConnection)
            {
                OnConnectionChanged();

                if (reconnect) 
                {
                    // Reconnects to connectedHost and connectedPort, the last successful target,
                    // rather than to retryHost.
                    StartRetrying(connectedHost, connectedPort);
                }
                else
                {
                    StopRetrying();
                }
            }
        }

        /// <summary>
        /// Runs on the retry thread, and each pass reads IsConnected once. When not connected, it
        /// tries retryHost and pauses before the next pass while retrying is still wanted. A
        /// success stops retrying, so the loop ends right after it, and a later drop is restarted
        /// through Disconnect(true). If the previous pass saw a connection and this attempt fails,
        /// ConnectionChanged is raised.
        /// </summary>
        private void RetryLoop()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Serial DanteDevice KeepAlive Thread");
                var wasConnected = false;

                while (!LifetimeManagement.ApplicationIsShuttingDown && KeepRetrying())
                {
                    bool isConnected = IsConnected;

                    if (!isConnected) // Not Connected
                    {
                        // Raise Connection Lost Event
                        if (retryHost != null && !TryConnect(retryHost, retryPort) && wasConnected)
                        {
                            OnConnectionChanged();
                        }

                        // Sleep only if WantsRetry is set
                        if (wantsRetry)
                            Thread.Sleep(BufferSize);
                    }
                    else if (wantsRetry) // Connected
                    {
                        Thread.Sleep(1024);
                    }

                    wasConnected = isConnected;
                }
            }
            catch (Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", exception);
                // Exceptions are logged, and they are rethrown only when the process is set to
                // terminate on unhandled exceptions; otherwise the thread just ends.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private bool retryLoopRunning;

        /// <summary>
        /// Copies wantsRetry into retryLoopRunning under the lock. Once a pass sees false,
        /// StartRetrying treats the loop as finished and starts a new thread instead of relying on
        /// the exiting one.
        /// </summary>
        private bool KeepRetrying()
        {
            lock (syncRoot)
            {
                retryLoopRunning = wantsRetry;
                return retryLoopRunning;
            }
        }

        private void StartRetrying(string host, int port)
        {
            SerialConnection.Log.TraceEvent(TraceEventType.Verbose, 0, "Starting SerialConnection thread to address: {0}:{1}", host, port);
            retryHost = host;
            retryPort = port;
            lock (syncRoot)
            {
                wantsRetry = true;

                // A new thread starts when none exists, the old one has ended or it has already
                // decided to stop. Otherwise the running loop picks up the new retryHost and
                // retryPort on its next pass.
                if (retryThread == null || !retryThread.IsAlive || !retryLoopRunning)
                {
                    retryLoopRunning = true;
                    retryThread = new Thread(RetryLoop)
                    {
                        IsBackground = true,
                        Name = "Serial Retry Connection",
                        Priority = ThreadPriority.Normal
                    };
                    retryThread.Start();
                }
            }
        }

        private void StopRetrying()
        {
            // Only clears the flag; the loop notices it at its next KeepRetrying check, after any
            // current connect attempt or pause.
            wantsRetry = false;
            Log.TraceEvent(TraceEventType.Verbose, 0, "Stopping SerialConnection Retries: {0}:{1}", retryHost, retryPort);
        }

        internal bool IsRetrying()
        {
            return wantsRetry && retryThread != null;
        }

        internal void SendData(string data)
        {
            // Works on a snapshot of the stream, so a concurrent Disconnect cannot null it between
            // the check and the write. Data is dropped without error while not connected.
            NetworkStream networkStream = Stream;
            // Sending data
            // construct line
            if (networkStream == null || !networkStream.CanWrite) return;
            try
            {
                SerialConnection.Log.TraceEvent(TraceEventType.Verbose, 0, "SendData: Data to Send = {0}", data);

                // ASCII encoding turns every character outside 0 to 127 into '?'.
                byte[] bytes = Encoding.ASCII.GetBytes(data);
                networkStream.Write(bytes, 0, bytes.Length);
            }
            catch (IOException exception)
            {
                SerialConnection.Log.TraceEvent(TraceEventType.Information, 0, "SendData Connection Exception: {0}", exception);
                Disconnect(true);
            }
        }

        private void BeginReading()
        {
            NetworkStream networkStream = Stream;
            if (networkStream == null || !networkStream.CanRead) return;

            // The callback, buffer and text builder are created once and reused by every read and
            // every reconnect.
            if (readCallback == null)
            {
                readCallback = new AsyncCallback(ClientReadCallback);
            }
            if (readBuffer == null)
            {
                readBuffer = new byte[BufferSize];
            }
            if (receivedData == null)
            {
                receivedData = new StringBuilder();
            }

            try
            {
                networkStream.BeginRead(readBuffer, 0, readBuffer.Length, readCallback, null);
            }
            catch (IOException exception)
            {
                Log.TraceEvent(TraceEventType.Information, 0, "ClientReading Connection Exception: {0}", exception);
                Disconnect(true);
            }
        }

        private void ClientReadCallback(IAsyncResult result)
        {
            NetworkStream networkStream = Stream;
            if (networkStream == null || !networkStream.CanRead)
            {
                SerialConnection.Log.TraceEvent(TraceEventType.Error, 0, "ClientReadCallback: Invalid Client Stream");
                return;
            }
            // end the async call, the returned value is the number of bytes read
            try
            {
                int bytesRead = networkStream.EndRead(result);
                // A zero-byte read means the remote side closed the stream, which is handled like
                // a failure: tear down and reconnect.
                if (bytesRead == 0)
                {
                    Disconnect(true);
                    return;
                }
                if (bytesRead > 0)
                {
                    string text = Encoding.ASCII.GetString(readBuffer, 0, bytesRead);
                    receivedData.Append(text);
                }

                // If no data is waiting, assume single data set is complete.
                if (!networkStream.DataAvailable && receivedData.Length > 1)
                {
                    string data = receivedData.ToString();
                    SerialConnection.Log.TraceEvent(TraceEventType.Verbose, 0, "ClientReadCallback: Received Data = {0}", data);
                    if (dataHandler != null)
                        dataHandler(data);
                    receivedData.Clear();
                }

                // Wait for more data.
                BeginReading();
            }
            catch (IOException exception)
            {
                Log.TraceEvent(TraceEventType.Information, 0, "ClientReadCallback Connection Exception: {0}", exception);
                Disconnect(true);
            }
        }

        public void SetDataHandler(Action<string> handler)
        {
            // Asserts on a second call. The handler is invoked from the asynchronous read
            // callback, not from the thread that connected.
            PriroraAssert.Assert(dataHandler == null, "DataHandler can only be set once.");
            dataHandler = handler;
        }
    }


}
