using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
	/// <summary>
	/// Produces UDP packets from the MeterDataDispatcher queue to the forward IP and port.
	/// </summary>
	internal class UdpTransmitter
	{
		/// <summary>
		/// Create a new UdpDataForwarder.
		/// </summary>
		/// <param name="forwardIp">Transmission target IP address.</param>
		/// <param name="forwardPort">Transmission target UDP port number.</param>
		public UdpTransmitter(string forwardIp, int forwardPort)
		{
			// An invalid forwardIp string throws here, outside the try, so construction fails
			// instead of producing a transmitter with no client.
			IPEndPoint dest = new IPEndPoint(IPAddress.Parse(forwardIp), forwardPort);
			try
			{
				m_udpClient = new UdpClient();
				m_udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				m_udpClient.Connect(dest);
			}
			catch (Exception anyExc)
			{
				// When setup fails, the client may be left unconnected or null; SendData then
				// drops data silently because of its Connected check.
				s_trace.TraceEvent(TraceEventType.Error, 0, "UdpDataForwarder exception: {0}", anyExc);
			}
		}

		/// <summary>
		/// Transmit client.
		/// </summary>
		private UdpClient m_udpClient;

		/// <summary>
		/// Trace.
		/// </summary>
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("UdpDataForwarder");

		/// <summary>
		/// Throttle miscellaneous error conditions.
		/// </summary>
		private static readonly HotThrottler s_throttler = new HotThrottler(0.05, 1000, 0.5);

		/// <summary>
		/// Write the output array of MeterEvent data.
		/// </summary>
		/// <param name="data">Byte array of MeterEvent data.</param>
		public void SendData(byte[] data)
		{
			try
			{
				// A local copy is used because Close can null the field from another thread
				// between the check and the send.
				UdpClient iClient = m_udpClient;
				if (iClient != null && iClient.Client.Connected)
				{
					// Sends are asynchronous and are never waited on; a failure is reported only
					// in ForwardCallback.
					iClient.BeginSend(data, data.Length, new AsyncCallback(ForwardCallback), this);
				}
			}
			catch (Exception e)
			{
				if (!s_throttler.ShouldThrottle())
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "SendData: exception {0}", e);
				}
			}
		}

		/// <summary>
		/// Needed to support Reset on a (totally) broken UDP client.
		/// </summary>
		public void Close()
		{
			try
			{
				if (m_udpClient != null)
				{
					UdpClient iClient = m_udpClient;
					// The field is cleared before closing so that concurrent sends and callbacks
					// see null rather than a disposed client.
					m_udpClient = null;
					iClient.Close();
				}
			}
			catch (Exception anyExc)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "Close: Exception {0}", anyExc);
			}
		}

		/// <summary>
		/// Debug printing of endpoint.
		/// </summary>
		public void Resolve()
		{
			Console.WriteLine("{0}: connected={1}", this.m_udpClient.Client.RemoteEndPoint, this.m_udpClient.Client.Connected);
		}

		/// <summary>
		/// Asynchronous callback - target destination state should not cause exceptions in this callback.
		/// </summary>
		/// <param name="ar">Async call backstate - provides "this" reference.</param>
		private void ForwardCallback(IAsyncResult ar)
		{
			try
			{
				UdpClient iUdpClient = m_udpClient;
				if (iUdpClient != null)
				{
					// If Close has already run, EndSend is skipped and the pending result is not
					// collected.
					iUdpClient.EndSend(ar);
				}
			}
			catch (Exception e)
			{
				SocketException se = e as SocketException;
				// All send errors share one static throttler, so an unreachable target cannot
				// flood the trace.
				if (!s_throttler.ShouldThrottle())
				{
					if (se != null)
					{
						s_trace.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: SocketException {0}: {1}", se.ErrorCode, e.Message);
					}
					else
					{
						s_trace.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: {0}", e.Message);
					}
				}
			}
		}
	}
}
