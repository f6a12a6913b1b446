/*
 * Keeps a TCP connection to a device, with a background thread that retries the connection until
 * it succeeds. Connect only records the target and starts that thread. A successful TryConnect
 * sets keep-alive, stops the retries, starts asynchronous reads and raises ConnectionStateChanged.
 * Reads are collected as ASCII text and passed to the handler once no more bytes are waiting.
 * Send, read or remote-close failures call Disconnect(true), which tears the link down and retries
 * the last connected address. The client and the stream are read and written under syncObject, but
 * the retry fields are not.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.IO;

namespace PRIRORA.TempestDante.IODevice {
  internal class SerialConnection {
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("SerialConnection", SourceLevels.Error);

    public event EventHandler ConnectionStateChanged;
    private void RaiseConnectionStateChanged() { ConnectionStateChanged?.Invoke(this, EventArgs.Empty); }

    private TcpClient Client {
      get { lock (syncObject) { return client; } }
      set { lock (syncObject) { client = value; } }
    }

    private NetworkStream ClientStream {
      get { lock (syncObject) { return stream; } }
      set { lock (syncObject) { stream = value; } }
    }
    public bool IsConnected {
      // Needs a client whose socket reports connected and an open stream. Monitor locks are
      // re-entrant, so taking the property locks inside this one does not deadlock.
      get { lock (syncObject) { return Client != null && Client.Connected && ClientStream != null; } }
    }

    /// <summary>
    /// Closes the stream before the client and clears both. Callers hold syncObject, so no other
    /// thread sees a half-cleared pair.
    /// </summary>
    private void DestroyConnection() {
      ClientStream?.Close();
      Client?.Close();
      Client = null;
      ClientStream = null;
      trace.TraceEvent(TraceEventType.Verbose, 0, "Destroying SerialConnection");
    }

    /// <summary>
    /// Returns false both when the connect throws and when a connection already exists.
    /// </summary>
    private bool TryConnect(string address, int port) {
      bool connected = false;

      lock (syncObject) {
        if (IsConnected == false) {
          try {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Attempting SerialConnection: {0}:{1}", address, port);
            Client = new TcpClient(address, port);
            ClientStream = Client.GetStream();
            connectedAddress = address;
            connectedPort = port;
          } catch (SocketException ex) {
            trace.TraceEvent(TraceEventType.Information, 0, "Connect Connection exception: {0}", ex);
            DestroyConnection();
            return false;
          }
          connected = true;
        }
      }
      // These steps run outside the lock so that event handlers and the first read do not run
      // while syncObject is held.
      if (connected) {
        Client?.Client.IOControl(IOControlCode.KeepAliveValues, keepAliveValues.ToArray(), null);
        StopRetries();
        BeginClientRead();
        RaiseConnectionStateChanged();
        trace.TraceEvent(TraceEventType.Verbose, 0, "SerialConnection Connected: {0}:{1}", address, port);
      }
      return connected;
    }
    /// <summary>
    /// Returns at once; the connection is made later on the retry thread.
    /// </summary>
    internal void Connect(string address, int port) { StartRetryThread(address, port); }

    internal void Disconnect(bool reconnect = false) {
      bool clientStatusChanged = false;
      lock (syncObject) {
        // A state change is reported only when there was something to tear down, so calling
        // Disconnect on an idle connection raises no event and starts no reconnect.
        clientStatusChanged = Client != null || ClientStream != null;
        DestroyConnection();
      }

      if (clientStatusChanged) {
        RaiseConnectionStateChanged();
        if (reconnect == true) {
          // Reconnects to the last address that actually connected, which may differ from the
          // latest retry target.
          StartRetryThread(connectedAddress, connectedPort);
        }
      }
      if (reconnect == false)
        StopRetries();
    }

    /// <summary>
    /// Tries to connect every 512 ms while disconnected and checks every 1024 ms while connected. A
    /// successful TryConnect clears isRetrying, so the loop usually ends right after it connects.
    /// </summary>
    private void RetryConnectionLoop() {
      try {
        ThreadManager.AddAndSetDebugName("Serial DanteDevice KeepAlive Thread");
        bool clientWasConnected = false;
        while (LifetimeManagement.ApplicationIsShuttingDown == false && isRetrying) {
          bool clientIsConnected = IsConnected;
          if (clientIsConnected == false) {
            // The extra state event is raised only when the previous pass saw a connection and
            // this attempt failed, which reports a drop that Disconnect did not already report.
            if (retryAddress != null && TryConnect(retryAddress, retryPort) == false && clientWasConnected) RaiseConnectionStateChanged();
            if (isRetrying) Thread.Sleep(512);
          } else if (isRetrying)
            Thread.Sleep(1024);
          clientWasConnected = clientIsConnected;
        }
      } catch (Exception ex) {
        trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
        // Exceptions are traced and rethrown only when the process is set to end on unhandled
        // exceptions.
        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
          throw;
      }
      finally {
        ThreadManager.ClearDebugName();
      }
    }
    private void StartRetryThread(string address, int port) {
      trace.TraceEvent(TraceEventType.Verbose, 0, "Starting SerialConnection thread to address: {0}:{1}", address, port);
      retryAddress = address;
      retryPort = port;
      isRetrying = true;
      // A retry thread that is still alive picks up the new address and port on its next pass, so
      // no second thread is started.
      if (retryThread == null || retryThread.IsAlive == false) {
        retryThread = new Thread(RetryConnectionLoop) { IsBackground = true, Name = "Serial Retry Connection", Priority = ThreadPriority.Normal };
        retryThread.Start();
      }
    }

    private void StopRetries() {
      isRetrying = false;
      trace.TraceEvent(TraceEventType.Verbose, 0, "Stopping SerialConnection Retries: {0}:{1}", retryAddress, retryPort);
    }

    internal bool IsRetrying() { return isRetrying && retryThread != null; }

    internal void SendData(string data) {
      NetworkStream networkStream = ClientStream;
      if (networkStream != null && networkStream.CanWrite == true) {
        try {
          trace.TraceEvent(TraceEventType.Verbose, 0, "SendData: Data to Send = {0}", data);
          // Encoding.ASCII replaces characters outside ASCII with '?'.
          var dataBytes = Encoding.ASCII.GetBytes(data);
          networkStream.Write(dataBytes, 0, dataBytes.Length);
        } catch (IOException ex) {
          trace.TraceEvent(TraceEventType.Information, 0, "SendData Connection Exception: {0}", ex);
          // A write failure drops the link and starts reconnecting; the data is not resent.
          Disconnect(true);
        }
      }
    }



    private AsyncCallback readCallback;
    private byte[] readBuffer;
    private StringBuilder receivedData;
    /// <summary>
    /// The callback, buffer and builder are created once and reused across reads and reconnects.
    /// </summary>
    private void BeginClientRead() {
      NetworkStream networkStream = ClientStream;
      if (networkStream == null || networkStream.CanRead == false) return;
      if (readCallback == null) { readCallback = ClientReadCallback; }
      if (readBuffer == null) { readBuffer = new byte[ReadBufferSize]; }
      if (receivedData == null) { receivedData = new StringBuilder(); }
      try {
        networkStream.BeginRead(readBuffer, 0, readBuffer.Length, readCallback, null);
      } catch (IOException ex) {
        trace.TraceEvent(TraceEventType.Information, 0, "ClientReading Connection Exception: {0}", ex);
        Disconnect(true);
      }
    }
    const int ReadBufferSize = 512;
    /// <summary>
    /// Completes one read and then starts the next, so only one read is outstanding at a time.
    /// </summary>
    private void ClientReadCallback(IAsyncResult result) {
      NetworkStream networkStream = ClientStream;
      if (networkStream == null || networkStream.CanRead == false) {
        trace.TraceEvent(TraceEventType.Error, 0, "ClientReadCallback: Invalid Client Stream");
        return;
      }
      try {
        int numBytesRead = networkStream.EndRead(result);
        if (numBytesRead > 0) {
          string receivedText = Encoding.ASCII.GetString(readBuffer, 0, numBytesRead);
          receivedData.Append(receivedText);
        } else {
          // A zero-byte read means the device closed the connection; tear down and reconnect.
          trace.TraceEvent(TraceEventType.Information, 0, "ClientReadCallback: Connection closed by device");
          Disconnect(true);
          return;
        }

        // Text is delivered only when no more bytes are waiting and more than one character has
        // built up. A 700-byte burst is read as 512 bytes, then 188, and delivered as a single
        // 700-character string; a lone single character is held until more data arrives.
        if (networkStream.DataAvailable == false && receivedData.Length > 1) {
          string clientMessage = receivedData.ToString();
          trace.TraceEvent(TraceEventType.Verbose, 0, "ClientReadCallback: Received Data = {0}", clientMessage);
          dataReceivedHandler?.Invoke(clientMessage);
          receivedData.Clear();
        }
        BeginClientRead();
      } catch (IOException ex) {
        trace.TraceEvent(TraceEventType.Information, 0, "ClientReadCallback Connection Exception: {0}", ex);
        Disconnect(true);
      }
    }

    private Action<string> dataReceivedHandler;
    public void SetDataReceivedHandler(Action<string> handler) { dataReceivedHandler = handler; }

    /// <summary>
    /// Three 4-byte unsigned values in the layout that KeepAliveValues expects: enable flag 1, a
    /// 1024 ms idle time, and ReadBufferSize (512) as the probe interval in milliseconds.
    /// </summary>
    private readonly byte[] keepAliveValues = new List<byte>()
      .Concat(BitConverter.GetBytes(1U))
      .Concat(BitConverter.GetBytes(1024U))
      .Concat(BitConverter.GetBytes((uint)ReadBufferSize)).ToArray();

    private TcpClient client;
    private NetworkStream stream;
    /// <summary>
    /// Set only after a successful connect, and used by Disconnect(true) as the reconnect target.
    /// </summary>
    private string connectedAddress;
    private int connectedPort;
    private readonly object syncObject = new object();
    /// <summary>
    /// The target that the retry loop reads on each pass; StartRetryThread overwrites it.
    /// </summary>
    private string retryAddress;
    private int retryPort;
    private Thread retryThread;
    private bool isRetrying;
  }
}
