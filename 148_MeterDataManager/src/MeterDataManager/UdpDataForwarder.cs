/*
 * Sends byte arrays as UDP datagrams to one fixed remote endpoint. The constructor creates the
 * client with address reuse and connects it; socket failures are only logged. SendData starts an
 * asynchronous send only when the client exists and is connected, and ForwardCallback completes
 * it. Close clears the field before closing so later sends and callbacks see null, and errors from
 * both send paths share one static throttler across all instances.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
	class UdpDataForwarder
	{
		UdpClient client = null;
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("UdpDataForwarder");
		private static readonly HotThrottler errorThrottler = new HotThrottler(0.05, 1000, 0.5);

		public UdpDataForwarder(string ipAddress, int port)
		{
			// Parsing is outside the try, so a bad address string throws from the constructor.
			IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(ipAddress), port);
			
			try
			{
				// If a step here fails, client may stay set but unconnected, and SendData then
				// skips sending.
				client = new UdpClient();
				client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				client.Connect(remoteEP);
			}
			catch (Exception x)
			{
                UdpDataForwarder.trace.TraceEvent(TraceEventType.Error, 0, "UdpDataForwarder exception: {0}", x);
			}
		}

		public void SendData(byte[] data)
		{
			try
			{
				// A local copy keeps the null check and the send on the same object even if Close
				// clears the field in between.
				UdpClient connection = client;
				if (connection != null && connection.Client.Connected)
				{
					// Completion and its errors are handled in ForwardCallback, which gets this
					// instance as state.
					connection.BeginSend(data, data.Length, ForwardCallback, this);
				}
			}
			catch (Exception x)
			{
				if (!errorThrottler.ShouldThrottle())
				{
					UdpDataForwarder.trace.TraceEvent(TraceEventType.Error, 0, "SendData: exception {0}", x);
				}
			}
		}
		public void Close()
		{
			try
			{
				if (client != null)
				{
					UdpClient deadConnection = client;
					client = null;
					deadConnection.Close();
				}
			}
			catch (Exception x)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Close: Exception {0}", x);
			}
		}
		public void Dump()
		{
			Console.WriteLine("{0}: connected={1}", client.Client.RemoteEndPoint, client.Client.Connected);
		}
		void ForwardCallback(IAsyncResult result)
		{
			try
			{
				// If Close has already run the field is null and EndSend is skipped.
				UdpClient connection = ((UdpDataForwarder)result.AsyncState).client;
				if (connection != null)
				{
					connection.EndSend(result);
				}
			}
			catch (Exception x)
			{
				SocketException sockEx = x as SocketException;
				if (!errorThrottler.ShouldThrottle())
				{
					if (sockEx != null)
					{
						UdpDataForwarder.trace.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: SocketException {0}: {1}", sockEx.ErrorCode, x.Message);
					}
					else
					{
						UdpDataForwarder.trace.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: {0}", x.Message);
					}
				}
			}
		}
	}
}
