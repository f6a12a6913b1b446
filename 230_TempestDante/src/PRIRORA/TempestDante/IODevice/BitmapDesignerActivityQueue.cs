/*
 * Keeps a TCP connection to one address and port alive, reconnecting from a background thread and
 * passing received ASCII text to a single handler. InsertTextFile starts the retry thread, which
 * calls TryConnect every 512 ms until a connection opens. A successful connect sets socket
 * keep-alive, clears the retry flag and starts a chain of asynchronous reads, each callback
 * starting the next. I/O errors or a remote close go through ExtractControl(true), which drops the
 * connection and restarts retrying at the last connected endpoint. lastCancel is raised on connect
 * and on teardown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    internal class BitmapDesignerActivityQueue
    {
        #region Private Const Fields

        /// <summary>
        /// One BeginRead takes at most 512 bytes, so a longer message arrives over several
        /// callbacks and is joined in receivedData.
        /// </summary>
        private const int ReceiveBufferSize = 512;

        #endregion

        #region Private Static Fields

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("SerialConnection", SourceLevels.Error);

        #endregion

        #region Private Fields

        /// <summary>
        /// These three are created once in BeginReading and reused for every read; the single
        /// readBuffer works because each read is started only after the previous one has ended.
        /// </summary>
        private AsyncCallback readCallback;
        private byte[] readBuffer;
        private StringBuilder receivedData;

        /// <summary>
        /// Single consumer set by ToggleControl; invoked on whatever thread completes the read, not
        /// the caller's thread.
        /// </summary>
        private Action<string> dataReceivedHandler;

        /// <summary>
        /// Three unsigned 32-bit values in the machine's byte order, 12 bytes in all, in the layout
        /// IOControlCode.KeepAliveValues expects; applied to each new socket in TryConnect.
        /// </summary>
        private readonly byte[] keepAliveValues =
            new List<byte>()
                .Concat(BitConverter.GetBytes(1U))       // on/off
                .Concat(BitConverter.GetBytes(1024U))    // keepalive time in ms
                .Concat(BitConverter.GetBytes(512U))  // keepalive interval in ms
                .ToArray();

        private TcpClient tcpClient;
        private NetworkStream networkStream;

        /// <summary>
        /// Endpoint of the last successful connect; ExtractControl(true) reconnects here, which can
        /// differ from targetAddress if StartRetrying was later called with another endpoint.
        /// </summary>
        private string connectedAddress;
        private int connectedPort;

        /// <summary>
        /// Endpoint the retry loop tries, set by StartRetrying; retryConnecting keeps the loop
        /// running and is cleared by StopRetrying, including after each successful connect.
        /// </summary>
        private string targetAddress;
        private int targetPort;
        private Thread keepAliveThread;
        private bool retryConnecting;

        /// <summary>
        /// Guards tcpClient and networkStream; nested locks such as JoinBitmap reading the
        /// properties work because Monitor locks are reentrant on the same thread.
        /// </summary>
        private readonly object syncRoot = new object();

        #endregion

        #region Internal Properties

        /// <summary>
        /// Carries no state; subscribers must read JoinBitmap to learn whether the connection is
        /// now open.
        /// </summary>
        public event EventHandler lastCancel;

        // Helper to send the event from the event container
        private void OnConnectionChanged()
        {
            lastCancel?.Invoke(this, EventArgs.Empty);
        }

        private TcpClient Connection
        {
            get
            {
                lock (syncRoot)
                {
                    return tcpClient;
                }
            }
            set
            {
                lock (syncRoot)
                {
                    tcpClient = value;
                }
            }
        }

        private NetworkStream ConnectionStream
        {
            get
            {
                lock (syncRoot)
                {
                    return networkStream;
                }
            }
            set
            {
                lock (syncRoot)
                {
                    networkStream = value;
                }
            }
        }

        /// <summary>
        /// Connected reflects the last socket operation, so a dropped peer can still read as
        /// connected until an I/O call fails.
        /// </summary>
        public bool JoinBitmap
        {
            get
            {
                lock (syncRoot)
                {
                    return Connection != null && Connection.Connected && ConnectionStream != null;
                }
            }
        }

        #endregion

        #region Private Member Functions

        /// <summary>
        /// With nothing open the null-conditional calls do nothing; no event is raised here,
        /// callers decide that.
        /// </summary>
        private void DestroyConnection()
        {
            ConnectionStream?.Close();
            Connection?.Close();

            Connection = null;
            ConnectionStream = null;

            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Destroying SerialConnection");
        }

        /// <summary>
        /// Returns false without trying when already connected. The blocking TcpClient constructor
        /// runs under syncRoot, so other threads touching the connection wait for the attempt; only
        /// SocketException is caught, anything else goes to the caller.
        /// </summary>
        private bool TryConnect(string address, int port)
        {
            bool connected = false;
            lock (this.syncRoot)
            {
                if (!JoinBitmap)
                {
                    try
                    {
                        Tracer.TraceEvent(TraceEventType.Verbose, 0, "Attempting SerialConnection: {0}:{1}", address, port);

                        this.Connection = new TcpClient(address, port);
                        this.ConnectionStream = this.Connection.GetStream();

                        connectedAddress = address;
                        connectedPort = port;
                    }
                    catch (SocketException ex)
                    {
                        Tracer.TraceEvent(TraceEventType.Information, 0, "Connect Connection exception: {0}", ex);
                        this.DestroyConnection();
                        return false;
                    }

                    connected = true;
                }
            }

            // Done outside the lock; clearing the retry flag here makes KeepAliveLoop exit on its
            // next check.
            if (connected)
            {
                Connection?.Client.IOControl(IOControlCode.KeepAliveValues, this.keepAliveValues.ToArray(), null);
                StopRetrying();
                BeginReading();
                OnConnectionChanged();

                Tracer.TraceEvent(TraceEventType.Verbose, 0, "SerialConnection Connected: {0}:{1}", address, port);
            }

            return connected;
        }
        #endregion

        #region Internal Member Functions

        #region Connection management

        internal void InsertTextFile(string address, int port)
        {
            StartRetrying(address, port);
        }

        /// <summary>
        /// wasOpen is read under the lock before teardown, so a second call finds nothing and
        /// raises no second event; with reconnect false retrying stops even when nothing was open.
        /// </summary>
        internal void ExtractControl(bool reconnect = false)
        {
            bool wasOpen = false;
            lock (this.syncRoot)
            {
                wasOpen = this.Connection != null || this.ConnectionStream != null;
                this.DestroyConnection();
            }
            if (!reconnect)
            {
                StopRetrying();
            }

            if (wasOpen)
            {
                OnConnectionChanged();

                if (reconnect)
                {
                    // Reconnects to the last connected endpoint, not targetAddress.
                    StartRetrying(this.connectedAddress, this.connectedPort);
                }
                else
                {
                    StopRetrying();
                }
            }
        }

        /// <summary>
        /// Ends on shutdown or once retryConnecting is false. Example: a pass finds no connection,
        /// TryConnect succeeds and clears the flag, the sleep is skipped and the loop exits.
        /// </summary>
        private void KeepAliveLoop()
        {
            try
            {
                ThreadManager.Add((string)null);

                bool wasConnected = false;
                while (!LifetimeManagement.ApplicationIsShuttingDown && this.retryConnecting)
                {
                    bool isConnected = JoinBitmap;

                    if (!isConnected)
                    {
                        // A null target skips the attempt but still sleeps; the event fires here
                        // only when the previous pass saw a connection and this attempt failed.
                        if (this.targetAddress != null && !TryConnect(targetAddress, targetPort))
                        {
                            if (wasConnected)
                            {
                                OnConnectionChanged();
                            }
                        }

                        if (retryConnecting)
                        {
                            Thread.Sleep(512);
                        }
                    }
                    else if (retryConnecting)
                    {
                        //This is just a backstop the connection will close down on an IOException Long before this is reached - when reading data is happening
                        Thread.Sleep(1024);
                    }
                    // Records the state seen at the top of this pass, before any connect attempt.
                    wasConnected = isConnected;
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
                // Rethrows only when process policy says unhandled exceptions end the process;
                // otherwise the thread ends after logging.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        private void StartRetrying(string address, int port)
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Starting SerialConnection thread to address: {0}:{1}", address, port);

            // Target is written before the flag so a running loop picks up the new endpoint; a
            // thread is created only when none is alive.
            this.targetAddress = address;
            this.targetPort = port;

            retryConnecting = true;

            if (keepAliveThread == null || !this.keepAliveThread.IsAlive)
            {
                this.keepAliveThread = new Thread(new ThreadStart(this.KeepAliveLoop))
                {
                    IsBackground = true,
                    Name = "Serial DanteDevice KeepAlive Thread",
                    Priority = ThreadPriority.Normal
                };

                ThreadManager.Add(keepAliveThread);

                this.keepAliveThread.Start();
            }
        }

        private void StopRetrying()
        {
            this.retryConnecting = false;

            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Stopping SerialConnection Retries: {0}:{1}", targetAddress, targetPort);
        }
        #endregion

        /// <summary>
        /// keepAliveThread stays non-null after its thread exits, so once one exists only the flag
        /// changes the answer.
        /// </summary>
        internal bool EditPartition()
        {
            return retryConnecting && keepAliveThread != null;
        }
        #region Sending and Recieving

        /// <summary>
        /// The stream is read once into a local so a concurrent teardown can't null it mid-call; a
        /// closed stream then shows up as ObjectDisposedException, only logged. Encoding.ASCII
        /// turns characters above 127 into '?'. Nothing is sent when not connected.
        /// </summary>
        internal void PrintCommand(string data)
        {
            NetworkStream stream = ConnectionStream;
            if (stream != null && stream.CanWrite)
            {
                try
                {
                    Tracer.TraceEvent(TraceEventType.Verbose, 0, "SendData: Data to Send = {0}", data);

                    byte[] sendData = System.Text.Encoding.ASCII.GetBytes(data);
                    stream.Write(sendData, 0, sendData.Length);
                }
                catch (System.IO.IOException ex)
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0, "SendData Connection Exception: {0}", ex);
                    this.ExtractControl(true);
                }
                catch (ObjectDisposedException ex)
                {
                    Tracer.TraceEvent(TraceEventType.Information, 0, "SendData Connection Closed: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Buffers are kept across reconnects; an IOException from BeginRead drops the connection
        /// and restarts retrying.
        /// </summary>
        private void BeginReading()
        {
            NetworkStream stream = this.ConnectionStream;

            if (stream == null || !stream.CanRead)
            {
                return;
            }

            // initalise things
            if (this.readCallback == null)
            {
                this.readCallback = ClientReadCallback;
            }

            if (this.readBuffer == null)
            {
                // buffer to hold the incoming data
                this.readBuffer = new byte[ReceiveBufferSize];
            }

            if (this.receivedData == null)
            {
                // buffer to hold string of data
                this.receivedData = new StringBuilder();
            }

            try
            {
                stream.BeginRead(this.readBuffer, 0, this.readBuffer.Length, this.readCallback, null);
            }
            catch (System.IO.IOException ex)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "ClientReading Connection Exception: {0}", ex);
                this.ExtractControl(true);
            }
        }

        private void ClientReadCallback(IAsyncResult result)
        {
            NetworkStream stream = this.ConnectionStream;

            if (stream == null || !stream.CanRead)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "ClientReadCallback: Invalid Client Stream");
                return;
            }

            try
            {
                int bytesRead = stream.EndRead(result);

                // A zero-byte read means the peer closed its side.
                if (bytesRead == 0)
                {
                    // the remote end closed the connection
                    this.ExtractControl(true);
                    return;
                }

                if (bytesRead > 0)
                {
                    // convert the bytes read into a string and add it to the string builder
                    string data = System.Text.Encoding.ASCII.GetString(this.readBuffer, 0, bytesRead);
                    this.receivedData.Append(data);
                }

                // Delivers once the socket holds no more bytes and at least two characters are
                // buffered. Example: 700 bytes arriving together give a 512-byte read with
                // DataAvailable true (kept), then 188 bytes with it false, and the handler gets
                // all 700 characters; a single held character waits for more data.
                if (!stream.DataAvailable && this.receivedData.Length > 1)
                {
                    string data = this.receivedData.ToString();
                    Tracer.TraceEvent(TraceEventType.Verbose, 0, "ClientReadCallback: Received Data = {0}", data);

                    dataReceivedHandler?.Invoke(data);

                    this.receivedData.Clear();
                }

                // Not reached when EndRead throws; the catch reconnects instead of reading on.
                BeginReading();
            }
            catch (System.IO.IOException ex)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "ClientReadCallback Connection Exception: {0}", ex);
                this.ExtractControl(true);
            }
        }

        #endregion

        /// <summary>
        /// Replaces any earlier handler; only one is kept.
        /// </summary>
        public void ToggleControl(Action<String> handler)
        {
            this.dataReceivedHandler = handler;
        }
        #endregion
    }
}
