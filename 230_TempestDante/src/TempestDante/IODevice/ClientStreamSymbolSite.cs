/*
 * Keeps one TCP connection to a host and port, with a background thread that keeps trying to
 * connect until it succeeds and again after the link drops. FormatAssistant starts the retry
 * thread. A successful TryConnect sets keep-alive, stops retrying, starts a chain of asynchronous
 * reads and raises lastUrl. Each read callback appends ASCII text and hands the gathered text to
 * the one registered handler once the socket has nothing more queued. Write, read or remote-close
 * failures go through ChangeBuilder(true), which tears down the link and restarts retries to the
 * last connected address; syncRoot guards Client and Stream, retryLock guards the retry thread.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using PRIRORA.UtilsLib;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.Severity;

namespace PRIRORA.TempestDante.IODevice
{
    // ReSharper disable once InconsistentNaming
    internal class ClientStreamSymbolSite
    {
        #region private members

        /// <summary>
        /// Used twice: as the sleep in milliseconds between failed connect attempts and as the read
        /// buffer length in bytes.
        /// </summary>
        private const int RetryIntervalAndBufferSize = 512;

        private AsyncCallback readCallback;
        private byte[] readBuffer;
        private StringBuilder receivedData;
        /// <summary>
        /// Raised with empty arguments after a connection is made, when an existing connection is
        /// torn down, and when a connect attempt fails right after a pass that saw a live link;
        /// subscribers read RebuildPartition to learn which.
        /// </summary>
        public event EventHandler lastUrl;
        /// <summary>
        /// Single receiver for delivered text, set by DetachReference; while it is null, received
        /// text is only traced and then dropped.
        /// </summary>
        private Action<string> dataReceivedHandler;

        private void RaiseConnectionChanged()
        {
            lastUrl?.Invoke(this, EventArgs.Empty);
        }

        private TcpClient tcpClient;
        private NetworkStream networkStream;
        private string connectedHost;
        private int connectedPort;
        private string retryHost;
        private int retryPort;
        private Thread retryThread;
        private bool retrying;
        private readonly object retryLock = new object();
        /// <summary>
        /// Three 4-byte values (1, 1024 and 512) joined in machine byte order, 12 bytes in all,
        /// passed as the input buffer of the KeepAliveValues socket control call.
        /// </summary>
        private readonly byte[] keepAliveValues = new List<byte>().Concat(BitConverter.GetBytes((uint)1)).Concat(BitConverter.GetBytes((uint)1024)).Concat(BitConverter.GetBytes(512)).ToArray();

        private TcpClient Client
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

        private NetworkStream Stream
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

        private readonly object syncRoot = new object();

        /// <summary>
        /// True only while a client exists, reports Connected and a stream is set;
        /// TcpClient.Connected reflects the last socket operation, so a silent peer can still read
        /// as connected until a read or write fails.
        /// </summary>
        public bool RebuildPartition
        {
            get { lock (syncRoot) { return Client != null && Client.Connected && Stream != null; } }
        }
        #endregion
    
        #region private methods

        /// <summary>
        /// Closes the stream before the client, then clears both fields; it can be called when
        /// nothing is connected, since the null-conditional calls skip missing objects.
        /// </summary>
        private void DestroyConnection()
        {
            Stream?.Close();
            Client?.Close();
            Client = null;
            Stream = null;
            trace.TraceEvent(TraceEventType.Verbose, 0, "Destroying SerialConnection");
        }

        // ReSharper disable once InconsistentNaming
        private bool TryConnect(string host, int port)
        {
            
            // Returns true only when this call made the connection: if RebuildPartition is already
            // true it does nothing and returns false, and a SocketException from the blocking
            // TcpClient constructor tears down any partial state and returns false.
            bool connected = false;
            lock (syncRoot)
            {
                if (!RebuildPartition)
                {
                    try
                    {
                        trace.TraceEvent(TraceEventType.Verbose, 0, "Attempting SerialConnection: {0}:{1}", host, port);
                        Client = new TcpClient(host, port);
                        Stream = Client.GetStream();
                        // Remembered so ChangeBuilder(true) reconnects to the address that was
                        // actually connected, even if StartRetrying has since set a different
                        // retryHost.
                        connectedHost = host;
                        connectedPort = port;
                    }
                    catch (SocketException exception)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "Connect Connection exception: {0}", exception);
                        DestroyConnection();
                        return false;
                    }

                    connected = true;
                }
            }

            // The follow-up steps run outside syncRoot, so keep-alive setup, the first read and
            // lastUrl subscribers do not hold the connection lock.
            if (connected)
            {
                Client?.Client.IOControl(IOControlCode.KeepAliveValues, keepAliveValues.ToArray(), null);
                // Clearing retrying here makes the retry loop skip its sleep and end at its next
                // ContinueRetrying check.
                StopRetrying();
                BeginReading();
                RaiseConnectionChanged();
                trace.TraceEvent(TraceEventType.Verbose, 0, "SerialConnection Connected: {0}:{1}", host, port);
            }
            return connected;
        }
    
        #endregion

        #region internal methods

        // ReSharper disable once InconsistentNaming
        internal void FormatAssistant(string host, int port)
        {
            // Connecting happens on the retry thread and this returns at once; callers learn of
            // success through lastUrl or RebuildPartition.
            StartRetrying(host, port);
        }

        /// <summary>
        /// With retry true, and only if a client or stream existed, it restarts retries to
        /// connectedHost and connectedPort; with retry false it stops retries whatever the state.
        /// Because nothing exists after the first teardown, a second failure report for the same
        /// link raises lastUrl and restarts retries only once.
        /// </summary>
        internal void ChangeBuilder(bool retry = false)
        {
            bool hadConnection = false;
            lock (syncRoot)
            {
                hadConnection = Client != null || Stream != null;

                DestroyConnection();
            }
            if (hadConnection)
            {
                RaiseConnectionChanged();
                if (retry)
                {
                    StartRetrying(connectedHost, connectedPort);
                }
            }
            if (!retry)
            {
                StopRetrying();
            }
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SerialConnection", SourceLevels.Error);

        /// <summary>
        /// Example: with no connection each pass calls TryConnect and, on failure, sleeps 512 ms;
        /// once TryConnect succeeds it clears retrying, so the pass skips the sleep and the loop
        /// condition ends the thread. While connected and still retrying it only polls every 1024
        /// ms.
        /// </summary>
        private void RetryConnectionLoop()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Serial DanteDevice KeepAlive Thread");

                bool wasConnected = false;
                while (!LifetimeManagement.ApplicationIsShuttingDown && ContinueRetrying())
                {
                    bool isConnected = RebuildPartition;
                    if (!isConnected)
                    {
                        // No attempt is made until a host is set; the wasConnected check raises
                        // lastUrl for a failed attempt that follows a pass which saw a live link.
                        if (retryHost != null && !TryConnect(retryHost, retryPort) && wasConnected)
                        {
                            RaiseConnectionChanged();
                        }
                        if (retrying)
                        {
                            Thread.Sleep(RetryIntervalAndBufferSize);
                        }
                    }
                    else if (retrying)
                    {
                        Thread.Sleep(1024);
                    }
                    wasConnected = isConnected;
                }
            }
            catch (Exception exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", exception);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    

        internal bool IncreaseProject() => retrying && retryThread != null;

        /// <summary>
        /// Clearing retryThread under retryLock means StartRetrying, which checks it under the same
        /// lock, starts a new thread after this returns false.
        /// </summary>
        private bool ContinueRetrying()
        {
            lock (retryLock)
            {
                if (retrying) return true;
                retryThread = null;
                return false;
            }
        }

        private void StartRetrying(string host, int port)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Starting SerialConnection thread to address: {0}:{1}", host, port);
            // Set before the lock; a loop already running picks up the new address on its next
            // pass, so no second thread is started.
            retryHost = host;
            retryPort = port;

            lock (retryLock)
            {
            retrying = true;
            if (retryThread == null || !retryThread.IsAlive)
            {
                retryThread = new Thread(RetryConnectionLoop)
                    {
                        IsBackground = true,
                        Name = "Serial Retry Connection",
                        Priority = ThreadPriority.Normal
                    };

                retryThread.Start();
            }
            }
        }
    
        /// <summary>
        /// Only clears the flag; the loop notices at its next check, after any sleep in progress.
        /// </summary>
        private void StopRetrying()
        {
            retrying = false;
            trace.TraceEvent(TraceEventType.Verbose, 0, "Stopping SerialConnection Retries: {0}:{1}", retryHost, retryPort);
        }

        /// <summary>
        /// Characters outside ASCII are sent as '?'. Nothing is sent when there is no writable
        /// stream, and an IOException during the blocking write tears the link down and starts
        /// reconnecting.
        /// </summary>
        internal void RemoveProcess(string data)
        {
            NetworkStream stream = Stream;
            if (stream == null || !stream.CanWrite) return;
            try
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "SendData: Data to Send = {0}", data);

                byte[] bytes = Encoding.ASCII.GetBytes(data);
                stream.Write(bytes, 0, bytes.Length);
            }
            catch (IOException exception)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "SendData Connection Exception: {0}", exception);
                ChangeBuilder(true);
            }
        }

        /// <summary>
        /// OnDataRead calls this again after each completion, so one read is outstanding per
        /// connection; the callback, 512-byte buffer and text builder are created on first use and
        /// kept for the object's lifetime.
        /// </summary>
        private void BeginReading()
        {
            NetworkStream stream = Stream;
            if (stream == null || !stream.CanRead) return;
            if (readCallback == null)
            {
                readCallback = OnDataRead;
            }
            if (readBuffer == null)
            {
                readBuffer = new byte[RetryIntervalAndBufferSize];
            }
            if (receivedData == null)
            {
                receivedData = new StringBuilder();
            }
            try
            {
                stream.BeginRead(readBuffer, 0, readBuffer.Length, readCallback, null);
            }
            catch (IOException exception)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "ClientReading Connection Exception: {0}", exception);
                ChangeBuilder(true);
            }
        }

        /// <summary>
        /// If the stream was torn down meanwhile, it returns without starting another read, which
        /// ends the read chain for that connection.
        /// </summary>
        private void OnDataRead(IAsyncResult asyncResult)
        {
            NetworkStream stream = Stream;
            if (stream == null || !stream.CanRead)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ClientReadCallback: Invalid Client Stream");
                return;
            }
            try
            {
                int bytesRead = stream.EndRead(asyncResult);
                if (bytesRead == 0)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "ClientReadCallback: Connection closed by remote side");
                    ChangeBuilder(true);
                    return;
                }
                if (bytesRead > 0)
                {
                    string text = Encoding.ASCII.GetString(readBuffer, 0, bytesRead);
                    receivedData.Append(text);
                }
                // A burst longer than the buffer is joined: for 1200 bytes arriving together,
                // reads of 512 and 512 see DataAvailable true, and the 176-byte read sees false
                // and delivers all 1200 characters. A single character is held until more arrives,
                // and text split by a gap in arrival is delivered as separate pieces.
                if (!stream.DataAvailable && receivedData.Length > 1)
                {
                    string message = receivedData.ToString();
                    trace.TraceEvent(TraceEventType.Verbose, 0, "ClientReadCallback: Received Data = {0}", message);

                    // The handler runs on the read completion thread before the next read starts,
                    // so a slow handler delays further reads.
                    dataReceivedHandler?.Invoke(message);

                    receivedData.Clear();
                }
                BeginReading();
            }
            catch (IOException exception)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "ClientReadCallback Connection Exception: {0}", exception);
                ChangeBuilder(true);
            }
        }

        /// <summary>
        /// Replaces any earlier handler rather than adding to it; passing null stops delivery.
        /// </summary>
        public void DetachReference(Action<string> handler)
        {
            dataReceivedHandler = handler;
        }

        #endregion
    }


}
