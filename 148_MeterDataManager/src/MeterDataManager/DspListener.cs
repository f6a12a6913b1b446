/*
 * Receives UDP meter data for one ForwardedMeterSource on a background thread and hands each
 * datagram to a MeterDataForwarder. The constructor starts Run, which loops until application
 * shutdown. On each pass it either builds a UdpClient bound to the source's fixed local port and
 * connected to the configured sender, or blocks in Receive and passes the bytes to
 * ProcessIncomingMeterData. SetSourceAddress changes the sender, flags the client for rebuild and
 * signals an event that cuts short Run's retry wait. While no valid address is set, Run retries
 * CreateClient about every four seconds without opening a socket.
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
	internal class DspListener
	{
		private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("MeterDataDspListener", SourceLevels.Information);

		/// <summary>
		/// A Dictionary that maps the destination ports for each source of Meter Data.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<ForwardedMeterSource, IPEndPoint> DestinationPortMap = new System.Collections.Generic.Dictionary<ForwardedMeterSource, IPEndPoint>
																															 {
																																	{ForwardedMeterSource.DspPrimary, new IPEndPoint(IPAddress.Any, 15850)},
																																	{ForwardedMeterSource.DspSecondary, new IPEndPoint(IPAddress.Any, 15851)},
																																	{ForwardedMeterSource.DawControl, new IPEndPoint(IPAddress.Any, 15863)}
																															 };


		private readonly ForwardedMeterSource source;
		private readonly MeterDataForwarder disposer;
		/// <summary>
		/// Signalled by SetSourceAddress so that Run's four-second wait after a failed client
		/// attempt ends at once.
		/// </summary>
		private readonly AutoResetEvent sourceDataChangedEvent = new AutoResetEvent(false);
		private UdpClient client;

		const int ReceiveBufferSize = 65536;

		private string sourceAddressString;
		private IPAddress sourceAddress;
		/// <summary>
		/// Raised by SetSourceAddress or by a failed receive; Run checks it at the top of each
		/// pass, closes the current client and resets the attempt count to zero.
		/// </summary>
		private bool clientNeedsRecreated;

		/// <summary>
		/// Create a new DspListener.
		/// </summary>
		/// <param name="disposer">Object that disposes of incoming Meter Data</param>
		public DspListener(ForwardedMeterSource source, MeterDataForwarder disposer)
		{
			this.source = source;
			this.disposer = disposer;
			var thread = new Thread(Run)
			             {
				             IsBackground = true,
				             Name = "Meter Data " + source + " DSP Listener Receive Thread"
			             };
			thread.Start();

			ThreadManager.Add(thread);
		}

		/// <summary>
		/// The Meter Source's Address.
		/// </summary>
		public string SourceAddress
		{
			get { return sourceAddressString; }
		}

		/// <summary>
		/// Set the Meter Source's Address.
		/// </summary>
		public void SetSourceAddress(string address)
		{
			// Only a real change does anything, so setting the same string again keeps the running
			// client. Null or empty disables receiving, and an unparsable string such as "abc" is
			// logged and also disables it.
			if (!string.Equals(address, sourceAddressString))
			{
				TraceSource.TraceEvent(TraceEventType.Information, 0, "{0} Meter data source set to \"{1}\".", source, address);
				sourceAddressString = address;
				if (string.IsNullOrEmpty(sourceAddressString))
				{
					sourceAddress = null; // Disable
				}
				else
				{
					try
					{
						sourceAddress = IPAddress.Parse(sourceAddressString); // Enable
					}
					catch (FormatException)
					{
						TraceSource.TraceEvent(TraceEventType.Error, 0, "Invalid sender IP address string \"{0}\".", sourceAddressString);
						sourceAddress = null;
					}
				}
				clientNeedsRecreated = true;
				sourceDataChangedEvent.Set();
			}
		}

		/// <summary>
		/// Does nothing while sourceAddress is null, leaving client null so Run waits and retries.
		/// count is the attempt number since the last reset and only controls how often attempts
		/// and failures are logged.
		/// </summary>
		private void CreateClient(int count)
		{
			if (sourceAddress != null)
			{
				bool shouldlog = !ExpBackoffThrottler.ShouldThrottle(count);
				if (shouldlog)
				{
					TraceSource.TraceEvent(TraceEventType.Information, 0, "Attempt {0} to enable {1} receive of meter data from {2}.", count, source, sourceAddress);
				}

				try
				{
					IPEndPoint localEp;
					if (DestinationPortMap.TryGetValue(source, out localEp))
					{
						UdpClient udpClient = new UdpClient(localEp);
						// If connecting or socket setup fails, the new client is closed before the
						// exception is rethrown, so the client field is only ever given a fully
						// set-up socket.
						try
						{
							udpClient.Connect(sourceAddress, 0);
							// The one-second timeout makes Receive return regularly, letting Run
							// notice shutdown or a changed address even when no data arrives.
							udpClient.Client.ReceiveTimeout = 1000; // In milliseconds
							udpClient.Client.ReceiveBufferSize = ReceiveBufferSize;
						}
						catch
						{
							udpClient.Close();
							throw;
						}
						client = udpClient;
						TraceSource.TraceEvent(TraceEventType.Information, 0, "{0} ({1}) configured to receive meter data from {2} (on attempt {3}).", source, localEp, sourceAddress, count);
					}
					else
					{
						TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find IPEndPoint for {0}.", source);
					}
				}
				catch (SocketException sockExc)
				{
					if (shouldlog)
					{
						TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to create and connect UDP client: {0}", sockExc.Message);
					}
				}
			}
		}

		/// <summary>
		/// Errors while closing are logged and swallowed; client is cleared in every case so that
		/// Run builds a new one on its next pass.
		/// </summary>
		private void DestroyClient()
		{
			try
			{
				if (client != null)
				{
					TraceSource.TraceEvent(TraceEventType.Information, 0, "Stopping receive of {0} meter data.", source);
					client.Close();
				}
			}
			catch (Exception exc)
			{
				TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to Close UdpClient {0}.", exc);
			}
			client = null;
		}


		private void Run()
		{
			ThreadManager.Add();
			int count = 0;
			while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
			{
				try
				{
					if (clientNeedsRecreated)
					{
						clientNeedsRecreated = false;
						DestroyClient();
						count = 0;
					}

					if (client != null)
					{
						IPEndPoint remoteep = null;
						byte[] data = client.Receive(ref remoteep);
						disposer.ProcessIncomingMeterData(source, data);
					}
					else
					{
						count++;
						CreateClient(count);
						if (client == null)
						{
							// Waits up to four seconds, or less if SetSourceAddress signals,
							// before the next attempt.
							sourceDataChangedEvent.WaitOne(4000); // Check for application shutdown before re-attempting to set-up the client.
						}
						else
						{
							TraceSource.TraceEvent(TraceEventType.Information, 0, "Listening for {0} meter data from {1}.", source, sourceAddressString);
						}
					}
				}
				catch (Exception exc)
				{
					var sockExc = exc as SocketException;
					// A SocketException with ErrorCode 10060 keeps the current client without
					// logging; any other exception is logged and forces a rebuild on the next
					// pass.
					if (sockExc == null || sockExc.ErrorCode != 10060)
					{
						TraceSource.TraceEvent(TraceEventType.Error, 0, "Exception when receiving/transmitting: {0}", exc);
						clientNeedsRecreated = true;
					}
				}
			}
		}
	}
}
