/*
 * Sends byte arrays as UDP datagrams to one address and port that are fixed at construction,
 * without blocking the caller: InsertXmlFile starts an asynchronous send and SendCallback
 * completes it. BatchBuildMemory clears and closes the client, after which later sends and pending
 * callbacks skip it. Send errors are logged through a throttler shared by all instances.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
	class TemplateServiceDatabaseEditor
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("UdpDataForwarder");
		private static readonly HotThrottler throttler = new HotThrottler(0.05, 1000u, 0.5);
		private UdpClient udpClient;

		public TemplateServiceDatabaseEditor(string address, int port)
		{
			// Parse runs outside the try, so a malformed address throws from the constructor; a
			// socket failure is only logged and leaves a client that is unconnected or null, which
			// InsertXmlFile then skips.
			var endPoint = new IPEndPoint(IPAddress.Parse(address), port);
			try
			{
				this.udpClient = new UdpClient();
				this.udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress,
						true
				);
				this.udpClient.Connect(endPoint);
			}
			catch (Exception ex)
			{
				TemplateServiceDatabaseEditor.trace.TraceEvent(TraceEventType.Error, 0,
						"UdpDataForwarder exception: {0}", ex
				);
			}
		}

		public void InsertXmlFile(byte[] data)
		{
			try
			{
				// The field is read once into a local, so a concurrent BatchBuildMemory cannot set
				// it to null between the check and the send.
				var client = this.udpClient;
				if (client != null && client.Client.Connected)
				{
					client.BeginSend(data, data.Length, this.SendCallback, this);
				}
			}
			catch (Exception ex)
			{
				if (!TemplateServiceDatabaseEditor.throttler.ShouldThrottle())
				{
					TemplateServiceDatabaseEditor.trace.TraceEvent(TraceEventType.Error, 0,
							"SendData: exception {0}", ex
					);
				}
			}
		}

		public void BatchBuildMemory()
		{
			try
			{
				if (this.udpClient != null)
				{
					var client = this.udpClient;
					this.udpClient = null;
					client.Close();
				}
			}
			catch (Exception ex)
			{
				TemplateServiceDatabaseEditor.trace.TraceEvent(TraceEventType.Error, 0, "Close: Exception {0}", ex);
			}
		}
		public void JoinCondition()
		{
Console.WriteLine("{0}: connected={1}",
	this.udpClient.Client.RemoteEndPoint, this.udpClient.Client.Connected);
		}

		private void SendCallback(IAsyncResult result)
		{
			try
			{
				// The client is read again from the instance, so a send that completes after
				// BatchBuildMemory skips EndSend.
				var client = ((TemplateServiceDatabaseEditor) result.AsyncState).udpClient;
				if (client != null)
				{
					client.EndSend(result);
				}
			}
			catch (Exception ex)
			{
				var socketException = ex as SocketException;
				if (!TemplateServiceDatabaseEditor.throttler.ShouldThrottle())
				{
					if (socketException != null)
					{
						TemplateServiceDatabaseEditor.trace.TraceEvent(TraceEventType.Error, 0,
								"ForwardCallback error: SocketException {0}: {1}", socketException.ErrorCode, ex.Message
						);
					}
					else
					{
						TemplateServiceDatabaseEditor.trace.TraceEvent(TraceEventType.Error, 0,
								"ForwardCallback error: {0}", ex.Message
						);
					}
				}
			}
		}
	}
}
