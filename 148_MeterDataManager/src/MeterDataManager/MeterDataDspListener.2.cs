/*
 * Receives UDP meter datagrams for one source from one configured sender and hands each datagram's
 * bytes to the forwarder. The constructor starts a background thread running ReceiveThread, while
 * SetSenderIp, called from other threads, stores the new address, flags a restart and signals
 * wakeEvent. On each pass the loop first closes the client if a restart was flagged, then either
 * blocks on Receive or, with no client, tries to build one and waits up to 4 s or until woken. Any
 * exception other than a receive timeout flags a restart, so the client is rebuilt on the next
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.MeterDataManager;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
	class MeterDataDspListener
	{
		readonly ForwardedMeterSource meterSource;
        readonly MeterDataForwarder forwarder;
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("MeterDataDspListener", SourceLevels.Information);
		private UdpClient udpClient = null;
		/// <summary>
		/// Each source binds its own fixed local port on all interfaces; a source absent from this
		/// table never gets a client, and an error is logged on every retry.
		/// </summary>
		private static readonly Dictionary <ForwardedMeterSource, IPEndPoint> localEndPoints = new Dictionary <ForwardedMeterSource, IPEndPoint>
			{
				{ ForwardedMeterSource.DspPrimary, new IPEndPoint(IPAddress.Any, 15850) },
				{ ForwardedMeterSource.DspSecondary, new IPEndPoint(IPAddress.Any, 15851) },
				{ ForwardedMeterSource.DawControl, new IPEndPoint(IPAddress.Any, 15863) },
			};
		private readonly AutoResetEvent wakeEvent = new AutoResetEvent(false);
		/// <summary>
		/// 65536 bytes, enough for a datagram of any size, used as the socket receive buffer size.
		/// </summary>
		private const int ReceiveBufferBytes = UInt16.MaxValue + 1;
		private string senderIpString;
		private IPAddress senderIp = null;
		private bool restartRequested = false;

		public MeterDataDspListener(ForwardedMeterSource source, MeterDataForwarder meterForwarder)
		{
			meterSource = source;
            forwarder = meterForwarder;
			Thread thread = new Thread(ReceiveThread) { IsBackground = true, Name = "Meter Data " + source + " DSP Listener Receive Thread" };
			thread.Start();
			ThreadManager.Add(thread);
		}
		public string SenderIp{ get { return senderIpString; } }
		public void SetSenderIp(string ipString)
		{
			// Setting the same string again does nothing, so no restart happens; null and empty
			// compare unequal here, so switching between them does trigger one.
			if (!string.Equals(ipString, senderIpString))
			{
				trace.TraceEvent(TraceEventType.Information, 0, "{0} Meter data source set to \"{1}\".", meterSource, ipString);
				senderIpString = ipString;
				// With no sender the loop creates no client and just waits on wakeEvent or its 4 s
				// timeout.
				if (string.IsNullOrEmpty(senderIpString))
				{
					senderIp = null;
				}
				else
				{
					try
					{
						senderIp = IPAddress.Parse(senderIpString);
					}
					catch (FormatException)
					{
						// The unparsable text stays in senderIpString, but with senderIp null no
						// client is created until a valid address is set.
						trace.TraceEvent(TraceEventType.Error, 0, "Invalid sender IP address string \"{0}\".", senderIpString);
						senderIp = null;
					}
				}
				// The flag is set before signalling so the woken thread sees the restart when it
				// runs.
				restartRequested = true;
                // Wake up thread to start connecting to new IP
				wakeEvent.Set();
			}
		}
		private void TryCreateClient(int attempt)
		{
			if (senderIp != null)
			{
				// Logging is throttled by attempt number so repeated failures do not flood the
				// log; the success message below is always logged.
				bool shouldLog = !ExpBackoffThrottler.ShouldThrottle(attempt);
				if (shouldLog)
				{
					trace.TraceEvent(TraceEventType.Information, 0, "Attempt {0} to enable {1} receive of meter data from {2}.", attempt, meterSource, senderIp);
				}
				try
				{
					IPEndPoint localIP;
					if (localEndPoints.TryGetValue(meterSource, out localIP))
					{
						UdpClient connection = new UdpClient(localIP);
						try
						{
							connection.Connect(senderIp, 0);
							// The 1000 ms timeout makes the blocking Receive return regularly, so
							// the restart and shutdown flags are rechecked.
							connection.Client.ReceiveTimeout = 1000;//ms
							connection.Client.ReceiveBufferSize = ReceiveBufferBytes;
						}
						catch (SocketException)
						{
							// Closing releases the bound local port before the next attempt tries
							// to bind it again.
							connection.Close();
							throw;
						}
						// udpClient is assigned only after setup succeeds, so the loop never sees
						// a half-configured client.
						udpClient = connection;
						trace.TraceEvent(TraceEventType.Information, 0, "{0} ({1}) configured to receive meter data from {2} (on attempt {3}).", meterSource, localIP, senderIp, attempt);
						return;
					}
					else
					{
						trace.TraceEvent(TraceEventType.Error, 0, "Failed to find IPEndPoint for {0}.", meterSource);
					}
				}
				catch (SocketException x)
				{
					if (shouldLog)
					{
						trace.TraceEvent(TraceEventType.Error, 0, "Failed to create and connect UDP client: {0}", x.Message);
					}
				}
			}
		}
		private void CloseClient()
		{
			try
			{
				if (udpClient != null)
				{
					trace.TraceEvent(TraceEventType.Information, 0, "Stopping receive of {0} meter data.", meterSource);
					udpClient.Close();
				}
			}
			catch (Exception x)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Failed to Close UdpClient {0}.", x);
			}
			// Cleared even if Close throws, so the loop will build a new client.
			udpClient = null;
		}
		private void ReceiveThread()
		{
			ThreadManager.Add((string)null);

			// Counts attempts since the last restart; resetting it to 0 restarts the throttled
			// logging from attempt 1.
			int connectAttempts = 0;
			while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
			{
				try
				{
                    // If IP has changed, recreate UDP client, etc.
					if (restartRequested)
					{
						restartRequested = false;
						CloseClient();
						connectAttempts = 0;
					}
					if (udpClient != null)
					{
						// Do BLOCKING receive on data; no need to throttle here
						IPEndPoint fromEndpoint = null;
						// A timeout here throws a SocketException that is handled in the catch
						// below.
						byte[] bytes = udpClient.Receive(ref fromEndpoint);
						forwarder.ProcessIncomingMeterData(meterSource, bytes);
					}
					else
					{
						// UDP client is null, figure out why and either fix or wait for signal or timeout
						connectAttempts++;
						TryCreateClient(connectAttempts);
						if (udpClient == null)
						{
							// Returns early when SetSenderIp signals; otherwise the next attempt
							// comes after 4 s.
							wakeEvent.WaitOne(4000);
						}
						else
						{
							trace.TraceEvent(TraceEventType.Information, 0, "Listening for {0} meter data from {1}.", meterSource, senderIpString);
						}
					}
				}
				catch (Exception x)
				{
					SocketException sockEx = x as SocketException;
					// A timeout just lets the loop go round again with the current client.
					if (sockEx == null || sockEx.ErrorCode != 10060) // 10060 is a normal timeout
					{
						trace.TraceEvent(TraceEventType.Error, 0, "Exception when receiving/transmitting: {0}", x);
						// Restart the UDP client if it had a real problem
						restartRequested = true;
					}
				}
			}
		}
	}

}
