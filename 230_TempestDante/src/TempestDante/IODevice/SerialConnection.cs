/*
 * Keeps a TCP connection to one address and port alive and exchanges ASCII text over it. Connect
 * only starts a background retry thread; RetryLoop calls TryConnect while disconnected. A
 * successful connect sets socket keep-alive values, stops retrying, starts the asynchronous read
 * chain and raises ConnectionStateChanged. Reads chain through BeginClientRead and
 * ClientReadCallback, which collect text and pass it to the dataReceived handler once no more data
 * is waiting. End of stream or an IO error calls Disconnect(true), which tears down the socket and
 * retries the last successful address. syncObject serialises the client and stream properties and
 * the retry-thread bookkeeping.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice {
	internal class SerialConnection {
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("SerialConnection", SourceLevels.Error);

		public event EventHandler ConnectionStateChanged;

		private void OnConnectionStateChanged() => ConnectionStateChanged?.Invoke(this, EventArgs.Empty);

		#region Connection

		private TcpClient connection;
		private TcpClient Client {
			get { lock (syncObject) { return connection; } }
			set { lock (syncObject) { connection = value; } }
		}

		private NetworkStream stream;
		private NetworkStream ClientStream {
			get { lock (syncObject) { return stream; } }
			set { lock (syncObject) { stream = value; } }
		}

		/// <summary>
		/// All three must hold: a client, a socket reporting Connected, and a stream. Monitor locks
		/// are re-entrant, so the nested locks in Client and ClientStream do not block.
		/// </summary>
		public bool IsConnected { get { lock (syncObject) { return Client != null && Client.Connected && ClientStream != null; } } }

		/// <summary>
		/// The stream is closed before the client, and both are then nulled so IsConnected turns
		/// false.
		/// </summary>
		private void DestroyConnection() {
			ClientStream?.Close();
			Client?.Close();

			Client = null;
			ClientStream = null;

			trace.TraceEvent(TraceEventType.Verbose, 0, "Destroying SerialConnection");
		}

		/// <summary>
		/// Returns false both on a socket error and when already connected; only a fresh connection
		/// made here returns true. Keep-alive setup, StopRetrying, the first read and the event run
		/// after the lock is released, so ConnectionStateChanged handlers are invoked without
		/// syncObject held.
		/// </summary>
		private bool TryConnect(string address, int port) {
			var connected = false;
			lock (syncObject) {
				if (!IsConnected) {
					try {
						trace.TraceEvent(TraceEventType.Verbose, 0, "Attempting SerialConnection: {0}:{1}", address, port);
						Client = new TcpClient(address, port);
						ClientStream = Client.GetStream();
						lastAddress = address;
						lastPort = port;
					} catch (SocketException ex) {
						trace.TraceEvent(TraceEventType.Information, 0, "Connect Connection exception: {0}", ex);
						DestroyConnection();
						return false;
					}
					connected = true;
				}
			}

			if (connected) {
				// Client? skips this step if the client was cleared between releasing the lock and
				// this call.
				Client?.Client.IOControl(IOControlCode.KeepAliveValues, keepAliveValues.ToArray(), null);
				StopRetrying();
				BeginClientRead();
				OnConnectionStateChanged();
				trace.TraceEvent(TraceEventType.Verbose, 0, "SerialConnection Connected: {0}:{1}", address, port);
			}
			return connected;
		}

		/// <summary>
		/// Returns at once; the connection is made later on the retry thread, and
		/// ConnectionStateChanged reports success.
		/// </summary>
		internal void Connect(string address, int port) {
			StartRetrying(address, port);
		}

		/// <summary>
		/// retry is true after read or write errors: tear down, then reconnect to
		/// lastAddress/lastPort. The event and the restart happen only if something was torn down,
		/// so calls on an already closed connection raise nothing.
		/// </summary>
		internal void Disconnect(bool retry = false) {
			var hadConnection = false;
			lock (syncObject) {
				hadConnection = Client != null || ClientStream != null;
				DestroyConnection();
			}
			if (!retry) {
				StopRetrying();
			}
			if (hadConnection) {
				OnConnectionStateChanged();
				if (retry) {
					StartRetrying(lastAddress, lastPort);
				} else {
					StopRetrying();
				}
			}
		}

		#endregion

		#region Retry Handling

		private string lastAddress;
		private int lastPort;

		/// <summary>
		/// Also used as the read buffer length and, in RetryLoop, as the sleep in milliseconds
		/// between failed connect attempts.
		/// </summary>
		private const int BlockSize = 512;
		/// <summary>
		/// Twelve bytes: the ints 1, 1024 and BlockSize, each 4 bytes in machine byte order. They
		/// form the on/off flag and two millisecond times that the KeepAliveValues socket control
		/// expects.
		/// </summary>
		private readonly byte[] keepAliveValues = new List<byte>().
		Concat(BitConverter.GetBytes(1)).
		Concat(BitConverter.GetBytes(1024)).
		Concat(BitConverter.GetBytes(BlockSize)).ToArray();
		private readonly object syncObject = new object();

		/// <summary>
		/// RetryLoop dials retryAddress/retryPort, while lastAddress/lastPort record the last
		/// successful connect and are what Disconnect(true) retries.
		/// </summary>
		private string retryAddress;
		private int retryPort;

		private Thread retryThread;
		private bool retrying;

		#endregion

		#region Threading

		/// <summary>
		/// Polls every 512 ms while disconnected and every 1024 ms while connected, until retrying
		/// is cleared or the application shuts down. wasConnected makes a failed reconnect right
		/// after a drop raise ConnectionStateChanged once more. The sleeps are skipped once
		/// retrying is false, so the loop exits on its next check.
		/// </summary>
		private void RetryLoop() {
			try {
				ThreadManager.AddAndSetDebugName("Serial DanteDevice KeepAlive Thread");

				var wasConnected = false;
				while (!LifetimeManagement.ApplicationIsShuttingDown && KeepRetrying()) {
					var isConnected = IsConnected;
					if (!isConnected) {
						if (retryAddress != null && !TryConnect(retryAddress, retryPort) && wasConnected) {
							OnConnectionStateChanged();
						}
						if (retrying) {
							Thread.Sleep(BlockSize);
						}
					} else if (retrying) {
						Thread.Sleep(1024);
					}
					wasConnected = isConnected;
				}

			} catch (Exception ex) {
				trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					throw;
			} finally {
				ThreadManager.ClearDebugName();
			}
		}

		/// <summary>
		/// Clears retryThread when this thread is the one leaving, so a later StartRetrying creates
		/// a new thread instead of counting on one that is about to exit.
		/// </summary>
		private bool KeepRetrying() {
			lock (syncObject) {
				if (!retrying && retryThread == Thread.CurrentThread)
					retryThread = null;
				return retrying;
			}
		}

		/// <summary>
		/// If the thread is still alive, it picks up the new address on its next pass rather than a
		/// second thread being started.
		/// </summary>
		private void StartRetrying(string address, int port) {

			trace.TraceEvent(TraceEventType.Verbose, 0, "Starting SerialConnection thread to address: {0}:{1}", address, port);
			retryAddress = address;
			retryPort = port;
			lock (syncObject) {
				retrying = true;

				if (retryThread == null || !retryThread.IsAlive) {
					retryThread = new Thread(RetryLoop) {
						IsBackground = true, Name = "Serial Retry Connection", Priority = ThreadPriority.Normal
					};
					retryThread.Start();
				}
			}
		}

		private void StopRetrying() {
			retrying = false;
			trace.TraceEvent(TraceEventType.Verbose, 0, "Stopping SerialConnection Retries: {0}:{1}", retryAddress, retryPort);

		}

		internal bool IsRetrying() => retrying && retryThread != null;

		#endregion

		#region Data Sending

		/// <summary>
		/// Does nothing when there is no writable stream. Characters outside ASCII are replaced by
		/// Encoding.ASCII, and an IOException triggers Disconnect(true).
		/// </summary>
		internal void SendData(string data) {
			var clientStream = ClientStream;
			if (clientStream != null && clientStream.CanWrite) {
				try {
					trace.TraceEvent(TraceEventType.Verbose, 0, "SendData: Data to Send = {0}", data);
					var message = Encoding.ASCII.GetBytes(data);

					clientStream.Write(message, 0, message.Length);
				} catch (System.IO.IOException ex) {
					trace.TraceEvent(TraceEventType.Information, 0, "SendData Connection Exception: {0}", ex);
					Disconnect(true);
				}
			}
		}

		#endregion

		#region Data Receiving

		byte[] clientReadBuffer;
		StringBuilder clientReadStringBuilder;

		AsyncCallback readCallback;

		void BeginClientRead() {
			var clientStream = ClientStream;
			if (clientStream == null || !clientStream.CanRead)
				return;

			if (readCallback == null)
				readCallback = ClientReadCallback;
			if (clientReadBuffer == null)
				clientReadBuffer = new byte[BlockSize];
			if (clientReadStringBuilder == null)
				clientReadStringBuilder = new StringBuilder();

			try {
				clientStream.BeginRead(clientReadBuffer, 0, clientReadBuffer.Length, readCallback, null);
			} catch (System.IO.IOException ex) {
				trace.TraceEvent(TraceEventType.Information, 0, "ClientReading Connection Exception: {0}", ex);
				Disconnect(true);
			}
		}

		/// <summary>
		/// Zero bytes read means the peer closed the connection, so the connection is dropped and
		/// retried. Text accumulates until DataAvailable is false, so a message split over several
		/// reads arrives as one string. A lone buffered character is held until more arrives.
		/// dataReceived runs on the thread completing the read, and BeginClientRead then continues
		/// the chain.
		/// </summary>
		void ClientReadCallback(IAsyncResult result) {
			var clientStream = ClientStream;
			// A torn-down stream ends the read chain here without starting another read.
			if (clientStream == null || !clientStream.CanRead) {
				trace.TraceEvent(TraceEventType.Error, 0, "ClientReadCallback: Invalid Client Stream");
				return;
			}

			try {
				var bytesRead = clientStream.EndRead(result);
				if (bytesRead == 0) {
					Disconnect(true);
					return;
				}
				if (bytesRead > 0) {
					var s = Encoding.ASCII.GetString(clientReadBuffer, 0, bytesRead);
					clientReadStringBuilder.Append(s);
				}
				if (!clientStream.DataAvailable && clientReadStringBuilder.Length > 1) {

					var message = clientReadStringBuilder.ToString();

					trace.TraceEvent(TraceEventType.Verbose, 0, "ClientReadCallback: Received Data = {0}", message);
					dataReceived?.Invoke(message);

					clientReadStringBuilder.Clear();
				}
				BeginClientRead();
			} catch (System.IO.IOException ex) {
				trace.TraceEvent(TraceEventType.Information, 0, "ClientReadCallback Connection Exception: {0}", ex);
				Disconnect(true);
			}
		}

		Action<string> dataReceived;

		/// <summary>
		/// Only one handler is kept; a later call replaces the earlier one.
		/// </summary>
		public void SetDataReceivedHandler(Action<string> handler) {
			dataReceived = handler;
		}


		#endregion
	}
}
