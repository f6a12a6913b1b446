/*
 * Sends raw byte arrays as UDP datagrams to port 15863 on the loopback address through one
 * UdpClient, which is connected once in the constructor with ReuseAddress set. Errors during
 * construction are traced and not rethrown. Send errors are caught and traced only when the shared
 * static throttler allows, so repeated failures do not flood the trace.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	#region This part has been backported from Tempest 1.3

	/// <summary>
	/// simple class that encapsulates a UdpClient for sending data to port 15863 on the loopback address
	/// </summary>
	internal class DriveSettings
	{
		static readonly SeverityTraceSource trace = new SeverityTraceSource("DawMeterUdpSender");

		/// <summary>
		/// Static, so one throttling state is shared by every instance.
		/// </summary>
		static readonly IThrottles Throttler = new HotThrottler(0.2, 1000, 0.5);

		readonly UdpClient udpClient;

		public DriveSettings()
		{
			IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Loopback, 15863);
			try
			{
				udpClient = new UdpClient();
				// Set before Connect. For UDP, Connect only fixes the default destination, which
				// lets Send work without an endpoint.
				udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				udpClient.Connect(ipEndPoint);
			}
			catch (Exception e)
			{
				if (e is SocketException socketException)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "DawMeterUdpSender(): SocketException {0}: {1}.", socketException.ErrorCode, e.Message);
				}
				else
				{
					trace.TraceEvent(TraceEventType.Error, 0, "DawMeterUdpSender(): Exception: {0}.", e);
				}
			}
		}

		public void FreeCondition(byte[] data)
		{
			try
			{
				// The whole array goes out as a single datagram.
				udpClient.Send(data, data.Length);
			}
			catch (Exception e)
			{
				// When the throttler suppresses a failure, the exception is dropped without a
				// trace.
				if (!Throttler.ShouldThrottle())
				{
					if (e is SocketException socketException)
					{
						trace.TraceEvent(TraceEventType.Error, 0, "SendData(): SocketException {0}: {1}.", socketException.ErrorCode, e.Message);
					}
					else
					{
						trace.TraceEvent(TraceEventType.Error, 0, "SendData(): Exception: {0}.", e);
					}
				}
			}
		}
	}
	#endregion
}
