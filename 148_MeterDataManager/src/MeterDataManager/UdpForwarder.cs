/*
 * Sends byte arrays as UDP datagrams to one fixed destination. The constructor connects a
 * UdpClient to the given IP and port. SendData starts an asynchronous send that ForwardCallback
 * completes, and Close detaches the client before closing it. Failures are logged rather than
 * thrown, except a malformed IP string, which is parsed outside the try block and so reaches the
 * caller.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using PRIRORA.Severity;

namespace MeterDataManager
{
	/// <summary>
	/// A class to forward UDP packets on to a destination address and port.
	/// </summary>
	internal class UdpForwarder
	{
		private UdpClient client;

		private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("UdpDataForwarder");

		public UdpForwarder(string ip, int port)
		{
			IPEndPoint destEp = new IPEndPoint(IPAddress.Parse(ip), port);
			try
			{
				client = new UdpClient();

				// ReuseAddress lets this socket share a local address with other sockets.
				client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				client.Connect(destEp);
			}
			catch (Exception exc)
			{
				TraceSource.TraceEvent(TraceEventType.Error, 0, "UdpDataForwarder exception: {0}", exc);
			}
		}

		public void SendData(byte[] data)
		{
			try
			{
				// Reads the field once so a concurrent Close that nulls it cannot affect the
				// check. Sends are skipped when the client is gone or never connected.
				UdpClient cl = client;
				if (cl != null && cl.Client.Connected)
				{
					cl.BeginSend(data, data.Length, ForwardCallback, this);
				}
			}
			catch (Exception exc)
			{
				TraceSource.TraceEvent(TraceEventType.Error, 0, "SendData: exception {0}", exc);
			}
		}

		public void Close()
		{
			try
			{
				if (client != null)
				{
					UdpClient c = client;
					// Clearing the field before closing makes later SendData calls and pending
					// callbacks see null instead of a closed client.
					client = null;
					c.Close();
				}
			}
			catch (Exception exc)
			{
				TraceSource.TraceEvent(TraceEventType.Error, 0, "Close: Exception {0}", exc);
			}
		}

		public void DumpClient()
		{
			Console.WriteLine("{0}: connected={1}", client.Client.RemoteEndPoint, client.Client.Connected);
		}

		private void ForwardCallback(IAsyncResult ar)
		{
			try
			{
				// Uses the forwarder's current client; if Close has already cleared it, EndSend is
				// skipped.
				UdpClient c = ((UdpForwarder)ar.AsyncState).client;
				if (c != null)
				{
					c.EndSend(ar);
				}
			}
			catch (Exception exc)
			{
				var sockExc = exc as SocketException;
				if (sockExc != null)
				{
					TraceSource.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: SocketException {0}: {1}", sockExc.ErrorCode, exc.Message);
				}
				else
				{
					TraceSource.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: {0}", exc.Message);
				}
			}
		}
	}
}
