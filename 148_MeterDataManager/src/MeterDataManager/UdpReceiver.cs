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
	/// <summary>
	/// Consumes UDP meter data.
	/// </summary>
	internal class UdpReceiver
	{
		/// <summary>
		/// Initializes a new instance of the UdpReceiver class.
		/// </summary>
		/// <param name="meterDataSource">Meter data source.</param>
		/// <param name="parent">Parent meter data forwarder.</param>
		public UdpReceiver(ForwardedMeterSource meterDataSource, MeterDataForwarder parent)
		{
			m_meterDataSource = meterDataSource;
			m_parent = parent;
			// The receive loop runs on its own background thread, so it never keeps the process
			// alive and reads fields written from other threads without locking.
			Thread udpReceiveThread = new Thread(UdpReceiveThreadStart);
			udpReceiveThread.IsBackground = true;
			udpReceiveThread.Name = $"Meter Data {meterDataSource} DSP Listener Receive Thread";
			udpReceiveThread.Start();
			ThreadManager.Add(udpReceiveThread);
		}

		/// <summary>
		/// Keep away from the end of the port table used by DSPs!
		/// </summary>
		private static Dictionary<ForwardedMeterSource, IPEndPoint> s_localUdpEndPointsMap =
			new Dictionary<ForwardedMeterSource, IPEndPoint>
			{
				{ ForwardedMeterSource.DspPrimary, new IPEndPoint(IPAddress.Any, 15850) },
				{ ForwardedMeterSource.DspSecondary, new IPEndPoint(IPAddress.Any, 15851) },
				{ ForwardedMeterSource.DawControl, new IPEndPoint(IPAddress.Any, 15863) }
			};

		/// <summary>
		/// 64k max UDP packet workaround for larger meterEvent tables.
		/// </summary>
		private const int MaxReceiveBufferSize = 65536;

		/// <summary>
		/// Meter data source IP state.
		/// </summary>
		private bool m_meterDataSourceIpSet;
		private string m_meterDataSourceIpStrCache;

		/// <summary>
		/// IP address set event.
		/// </summary>
		private AutoResetEvent m_meterDataSourceIpStrSetEvent = new AutoResetEvent(false);

		/// <summary>
		/// Receive client.
		/// </summary>
		private UdpClient m_udpClient;

		/// <summary>
		/// Source IP address.
		/// </summary>
		private IPAddress m_udpSenderIP;

		/// <summary>
		/// Meter data source.
		/// </summary>
		private ForwardedMeterSource m_meterDataSource;

		/// <summary>
		/// Parent meter forwarder
		/// </summary>
		private MeterDataForwarder m_parent;

		/// <summary>
		/// Trace source.
		/// </summary>
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MeterDataDspListener", SourceLevels.Information);

		/// <summary>
		/// Gets the parsed or cached IP address as a string.
		/// </summary>
		public string GetMeterDataSourceIPAddressAsString => m_meterDataSourceIpStrCache;

		/// <summary>
		/// Set the IP string for UDP listener comparison.
		/// </summary>
		/// <param name="ipStr">IP as string.</param>
		public void SetMeterDataSourceIPAddressAsString(string ipStr)
		{
			// Only a changed string triggers a rebind; setting the same address again leaves the
			// current socket open.
			if (string.Equals(ipStr, m_meterDataSourceIpStrCache) == false)
			{
				s_trace.TraceEvent(TraceEventType.Information, 0, "{0} Meter data source set to \"{1}\".", m_meterDataSource, ipStr);
				m_meterDataSourceIpStrCache = ipStr;
				// A null or empty string clears the sender, so the loop closes the socket and then
				// waits instead of binding.
				if (string.IsNullOrEmpty(m_meterDataSourceIpStrCache))
				{
					m_udpSenderIP = null;
				}
				else
				{
					try
					{
						m_udpSenderIP = IPAddress.Parse(m_meterDataSourceIpStrCache);
					}
					catch (FormatException)
					{
						s_trace.TraceEvent(TraceEventType.Error, 0, "Invalid sender IP address string \"{0}\".", m_meterDataSourceIpStrCache);
						// An unparsable address behaves like an empty one: no socket is created
						// until a valid string arrives.
						m_udpSenderIP = null;
					}
				}
				// The flag tells the receive thread to drop its current client; the event wakes it
				// early if it is waiting out the 4 second retry delay.
				m_meterDataSourceIpSet = true;
				m_meterDataSourceIpStrSetEvent.Set();
			}
		}

		/// <summary>
		/// Get up to date IP address.
		/// </summary>
		/// <param name="getIPAttemptsRemaining">Number of attempts made to acquire the IP address.</param>
		private void UpdateReceiveLocation(int getIPAttemptsRemaining)
		{
			if (m_udpSenderIP != null)
			{
				// Make sure our throttling will allow tracing connection attempt information once per minute -- set last
				// tracing before generally "incorrect" throttled conditionals...
				bool throttleLastTraceThisSession = ExpBackoffThrottler.ShouldThrottle(getIPAttemptsRemaining);

				// User event upon connection attempt - informational.
				if (throttleLastTraceThisSession == false)
					s_trace.TraceEvent(TraceEventType.Information, 0, "Attempt {0} to enable {1} receive of meter data from {2}.", getIPAttemptsRemaining, m_meterDataSource, m_udpSenderIP);

				try
				{
					if (s_localUdpEndPointsMap.TryGetValue(m_meterDataSource, out IPEndPoint meterDataIp))
					{
						UdpClient localUdpClient = new UdpClient(meterDataIp);
						try
						{
							// Connecting to port 0 fixes the remote address for this socket, so
							// Receive only returns datagrams sent from that sender, whatever their
							// source port.
							localUdpClient.Connect(m_udpSenderIP, 0);

							// Update socket settings.
							localUdpClient.Client.ReceiveTimeout = 1000;
							// A 64 KiB buffer covers the largest possible UDP datagram.
							localUdpClient.Client.ReceiveBufferSize = MaxReceiveBufferSize;
						}
						catch (SocketException)
						{
							localUdpClient.Close();
							throw;
						}

						// The field is assigned only after the socket is fully configured, so the
						// loop never receives on a half set up client.
						m_udpClient = localUdpClient;
						// This local port binding is exclusive; if another socket already holds
						// it, the UdpClient constructor throws and the attempt is retried later.
						s_trace.TraceEvent(TraceEventType.Information, 0, "{0} ({1}) configured to receive meter data from {2} (on attempt {3}).", m_meterDataSource, meterDataIp, m_udpSenderIP, getIPAttemptsRemaining);
					}
					else
					{
						s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to find IPEndPoint for {0}.", m_meterDataSource);
					}
				}
				catch (SocketException socketExc)
				{
					// Attempt re-connect later if we could not create/connect client
					if (throttleLastTraceThisSession == false)
						s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to create and connect UDP client: {0}", socketExc.Message);
				}
			}
		}

		/// <summary>
		/// Clean up receiver.
		/// </summary>
		private void CloseUdpClient()
		{
			try
			{
				if (m_udpClient != null)
				{
					s_trace.TraceEvent(TraceEventType.Information, 0, "Stopping receive of {0} meter data.", m_meterDataSource);
					m_udpClient.Close();
				}
			}
			catch (Exception anyExc)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "Failed to Close UdpClient {0}.", anyExc);
			}
			m_udpClient = null;
		}

		/// <summary>
		/// Data consumer thread - produce.
		/// </summary>
		private void UdpReceiveThreadStart()
		{
			// Register thread so it does not appear in blame
			ThreadManager.Add((string)null);

			int getIPAttemptsRemaining = 0;
			while (LifetimeManagement.ApplicationHasBegunShuttingDown == false)
			{
				try
				{
					if (m_meterDataSourceIpSet)
					{
						// The flag is cleared before closing, so a new address set during the
						// close still forces another rebind on the next pass.
						m_meterDataSourceIpSet = false;

						// Close any existing udp client.
						CloseUdpClient();

						// Resetting the count restarts the trace throttling for the new address.
						getIPAttemptsRemaining = 0; // quell the up-count
					}

					// If there is no UDP client, attempt to create one
					if (m_udpClient != null)
					{
						IPEndPoint senderEp = null;
						// Receive blocks for up to the 1 second ReceiveTimeout, which lets the
						// loop notice shutdown and address changes at least once a second.
						byte[] data = m_udpClient.Receive(ref senderEp);
						m_parent.ProcessIncomingMeterData(m_meterDataSource, data);
					}
					else
					{
						// The count is also the attempt number shown in traces and passed to the
						// backoff throttler.
						getIPAttemptsRemaining++;
						UpdateReceiveLocation(getIPAttemptsRemaining);

						if (m_udpClient == null)
						{
							// If we still cannot create client, wait for IP address set event or 4 seconds
							// before trying to connect again.
							m_meterDataSourceIpStrSetEvent.WaitOne(4000);
						}
						else
						{
							s_trace.TraceEvent(TraceEventType.Information, 0, "Listening for {0} meter data from {1}.", m_meterDataSource, m_meterDataSourceIpStrCache);
						}
					}
				}
				catch (Exception anyExc)
				{
					SocketException socketExc = anyExc as SocketException;
					// A timeout only means no packet arrived within a second; any other failure
					// forces the client to be closed and rebuilt on the next pass.
					if (socketExc != null && socketExc.ErrorCode == (int)WSATranslatedErrorCode.ConnectionTimedOut)
					{
						// Timed out, no packet received, nothing we can do, sleep in loop / timeout ignored.
					}
					else
					{
						// Something else happened, emit event and signal update of receive location.
						s_trace.TraceEvent(TraceEventType.Error, 0, "Exception when receiving/transmitting: {0}", anyExc);
						m_meterDataSourceIpSet = true;
					}
				}
			}
		}
	}
}
