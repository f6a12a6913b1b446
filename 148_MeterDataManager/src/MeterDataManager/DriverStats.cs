/*
 * Sends byte arrays as UDP datagrams to one fixed address and port, and declares the sources that
 * forwarded meter data can come from. The constructor connects a UdpClient, SendData starts an
 * asynchronous send that ForwardCallback completes, and Close clears the shared client field so
 * later sends and pending callbacks skip it. Errors are traced, not thrown, and send-path traces
 * pass through a shared throttler first.
 */
using System;

using System.Diagnostics;


using System.Net;

using System.Net.Sockets;




using PRIRORA.Severity;

using PRIRORA.UtilsLib;



namespace MeterDataManager

{
	// Forwards meter data as UDP datagrams to a remote host

	internal class UdpDataForwarder

	{

		private static readonly SeverityTraceSource Trace = new SeverityTraceSource("UdpDataForwarder");

		private static readonly HotThrottler Throttler = new HotThrottler(0.05, 1000, 0.5);



		/// <summary>
		/// Null after Close, or if the UdpClient could not be created.
		/// </summary>
		private UdpClient udpClient;



		public UdpDataForwarder(string host, int port)

		{

			// The host must be an IP literal, since IPAddress.Parse is used; an unparseable string
			// throws here, outside the try.
			var remoteDest = new IPEndPoint(IPAddress.Parse(host), port);

			try

			{

				udpClient = new UdpClient();

				udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

				udpClient.Connect(remoteDest);

			}

			catch (Exception ex)

			{

				UdpDataForwarder.Trace.TraceEvent(TraceEventType.Error, (int) MeterData.EventCode.Other, "UdpDataForwarder exception: {0}", ex);

			}

		}



		public void SendData(Byte[] data)

		{

			// B031 if the remote system disconnects, a SocketException will be thrown

			try

			{

				// A local copy keeps a concurrent Close from nulling the field between the check
				// and BeginSend.
				var client = udpClient;

				if (client != null && client.Client.Connected)

				{

					client.BeginSend(data, data.Length, ForwardCallback, this);

				}

			}

			catch (Exception ex)

			{

				if (!Throttler.ShouldThrottle())

				{

					UdpDataForwarder.Trace.TraceEvent(TraceEventType.Error, (int) MeterData.EventCode.Other, "SendData: exception {0}", ex);

				}

			}

		}



		public void Close()

		{

			try

			{

				if (udpClient == null)

					return;

				var client = udpClient;

				// Cleared before closing so SendData and ForwardCallback stop touching the client.
				udpClient = null;

				client.Close();

			}

			catch (Exception ex)

			{

				Trace.TraceEvent(TraceEventType.Error, (int) MeterData.EventCode.Other, "Close: Exception {0}", ex);

			}

		}



		public void Dump()

		{

			Console.WriteLine("{0}: connected={1}", udpClient.Client.RemoteEndPoint, udpClient.Client.Connected);

		}



		private void ForwardCallback(IAsyncResult ar)

		{

			try

			{

				// The state is the forwarder passed to BeginSend.
				var client = ((UdpDataForwarder) ar.AsyncState).udpClient;

				if (client != null)

					client.EndSend(ar);

			}

			catch (Exception ex)

			{

				if (!Throttler.ShouldThrottle())

				{

					var se = ex as SocketException;

					if (se != null)

						UdpDataForwarder.Trace.TraceEvent(TraceEventType.Error, (int) MeterData.EventCode.Other, "ForwardCallback error: SocketException {0}: {1}", se.ErrorCode, ex.Message);

					else

						UdpDataForwarder.Trace.TraceEvent(TraceEventType.Error, (int) MeterData.EventCode.Other, "ForwardCallback error: {0}", ex.Message);

				}

			}

		}

	}



	public enum ForwardedMeterSource

	{

		DspPrimary = 0,

		/// <summary>
		/// Implicitly 1, and DawControl is 2.
		/// </summary>
		DspSecondary,

		DawControl,

	}

}
