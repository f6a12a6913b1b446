/*
 * Receives meter data as UDP datagrams on a background thread and passes each datagram, tagged
 * with its source, to MeterDataForwarder.ProcessIncomingMeterData. The constructor starts the
 * thread at once, but no socket is bound until CloneQueue supplies a parseable sender IP; until
 * then the loop retries TryConnect every 4 seconds. CloneQueue and the loop share the reconnect
 * flag, the sender fields and wakeEvent: a changed address sets reconnect and signals the event,
 * and the loop then closes the socket through Disconnect and rebuilds it through TryConnect.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
	class NetworkSerializerDatabaseEditor
	{
		private readonly ForwardedMeterSource source;
		private readonly MeterDataForwarder forwarder = null;
		private static readonly SeverityTraceSource trace = new SeverityTraceSource(
			"MeterDataDspListener", SourceLevels.Information
		);
		private readonly AutoResetEvent wakeEvent = new AutoResetEvent(false);
		private UdpClient udpClient = null;
		private const int receiveBufferSize = 65536;
		private string senderAddress = null;
		private IPAddress senderIp = null;
		private bool reconnect = false;
		/// <summary>
		/// Each source listens on its own fixed port on every local interface; a source missing
		/// here makes every TryConnect log an error and leave the client null.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<ForwardedMeterSource, IPEndPoint> listenEndPoints =
				new System.Collections.Generic.Dictionary<ForwardedMeterSource, IPEndPoint>
		{
			{ForwardedMeterSource.DspPrimary, new System.Net.IPEndPoint(System.Net.IPAddress.Any, 15850)},
			{ForwardedMeterSource.DspSecondary, new System.Net.IPEndPoint(System.Net.IPAddress.Any, 15851)},
			{ForwardedMeterSource.DawControl, new System.Net.IPEndPoint(System.Net.IPAddress.Any, 15863)}
		};

		public NetworkSerializerDatabaseEditor(ForwardedMeterSource source, MeterDataForwarder forwarder)
		{
			this.source = source;
			this.forwarder = forwarder;
			var thread = new Thread(this.ReceiveThread)
			{
				IsBackground = true,
				Name = "Meter Data " + source + " DSP Listener Receive Thread"
			};
			thread.Start();
			ThreadManager.Add(thread);
		}

		public string ExtractBuilder
		{
			get
			{
				return this.senderAddress;
			}
		}

		public void CloneQueue(string address)
		{
			// The comparison is ordinal and accepts null, so setting the same address again
			// changes nothing and forces no reconnect. An empty, null or unparseable address
			// leaves senderIp null, so after the reconnect no socket is opened and receiving
			// stops.
			if (!String.Equals(address, this.senderAddress))
			{
				NetworkSerializerDatabaseEditor.trace.TraceEvent(TraceEventType.Information, 0,
						"{0} Meter data source set to \"{1}\".", this.source, address
				);
				this.senderAddress = address;
				if (String.IsNullOrEmpty(this.senderAddress))
				{
					this.senderIp = null;
				}
				else
				{
					try
					{
						this.senderIp = IPAddress.Parse(this.senderAddress);
					}
					catch (FormatException)
					{
						NetworkSerializerDatabaseEditor.trace.TraceEvent(TraceEventType.Error, 0,
								"Invalid sender IP address string \"{0}\".", this.senderAddress
						);
						this.senderIp = null;
					}
				}
				this.reconnect = true;
				// This wakes the loop from its 4 second wait; if the loop is blocked in Receive
				// instead, the change applies once a datagram arrives or the 1000 ms receive
				// timeout fires.
				this.wakeEvent.Set();
			}
		}

		private void TryConnect(int attempt)
		{
			if (this.senderIp != null)
			{
				// Logging is skipped on attempts the throttler rejects, so a sender that stays
				// unreachable does not flood the log; failure messages follow the same decision.
				var log = !ExpBackoffThrottler.ShouldThrottle(attempt);
				if (log)
				{
					NetworkSerializerDatabaseEditor.trace.TraceEvent(TraceEventType.Information, 0,
							"Attempt {0} to enable {1} receive of meter data from {2}.", attempt, this.source,
							this.senderIp
					);
				}
				try
				{
					IPEndPoint endPoint;
					if (NetworkSerializerDatabaseEditor.listenEndPoints.TryGetValue(this.source, out endPoint))
					{
						var client = new UdpClient(endPoint);
						// If configuring the new socket fails, it is closed before rethrowing so
						// the port is free for the next attempt, and udpClient is only ever set to
						// a fully configured client.
						try
						{
							client.Connect(this.senderIp, 0);
							client.Client.ReceiveTimeout = 1000;
							client.Client.ReceiveBufferSize = receiveBufferSize;
						}
						catch
						{
							client.Close();
							throw;
						}
						this.udpClient = client;
						NetworkSerializerDatabaseEditor.trace.TraceEvent(TraceEventType.Information, 0,
								"{0} ({1}) configured to receive meter data from {2} (on attempt {3}).",
								this.source, endPoint, this.senderIp, attempt
						);
					}
					else
					{
						NetworkSerializerDatabaseEditor.trace.TraceEvent(TraceEventType.Error, 0,
								"Failed to find IPEndPoint for {0}.", this.source
						);
					}
				}
				catch (SocketException ex)
				{
					if (log)
					{
						NetworkSerializerDatabaseEditor.trace.TraceEvent(TraceEventType.Error, 0,
								"Failed to create and connect UDP client: {0}", ex.Message
						);
					}
				}
			}
		}

		private void Disconnect()
		{
			try
			{
				if (this.udpClient != null)
				{
					NetworkSerializerDatabaseEditor.trace.TraceEvent(TraceEventType.Information, 0,
							"Stopping receive of {0} meter data.", this.source
					);
					this.udpClient.Close();
				}
			}
			catch (Exception ex)
			{
				NetworkSerializerDatabaseEditor.trace.TraceEvent(TraceEventType.Error, 0,
						"Failed to Close UdpClient {0}.", ex
				);
			}
			this.udpClient = null;
		}

		private void ReceiveThread()
		{
			ThreadManager.Add();
			var attempt = 0;
			while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
			{
				try
				{
					if (this.reconnect)
					{
						// The flag is cleared before Disconnect, so a CloneQueue call that arrives
						// during the disconnect leaves it set and triggers another rebuild on the
						// next pass.
						this.reconnect = false;
						this.Disconnect();
						attempt = 0;
					}
					if (this.udpClient != null)
					{
						IPEndPoint remoteEndPoint = null;
						var data = this.udpClient.Receive(ref remoteEndPoint);
						this.forwarder.ProcessIncomingMeterData(this.source, data);
					}
					else
					{
						attempt++;
						this.TryConnect(attempt);
						if (this.udpClient == null)
						{
							this.wakeEvent.WaitOne(4000);
						}
						else
						{
							NetworkSerializerDatabaseEditor.trace.TraceEvent(TraceEventType.Information, 0,
									"Listening for {0} meter data from {1}.", this.source,
									this.senderAddress
							);
						}
					}
				}
				catch (Exception ex)
				{
					// Error code 10060, the Winsock timeout raised when the 1000 ms ReceiveTimeout
					// expires with no datagram, is the normal idle case and is ignored; any other
					// exception is logged and forces a rebuild of the socket on the next
					// iteration.
					var socketException = ex as SocketException;
					if (socketException == null || socketException.ErrorCode != 10060)
					{
						NetworkSerializerDatabaseEditor.trace.TraceEvent(TraceEventType.Error, 0,
								"Exception when receiving/transmitting: {0}", ex
						);
						this.reconnect = true;
					}
				}
			}
		}
	}
}
