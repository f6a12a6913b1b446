/*
 * Receives UDP meter data for one ForwardedMeterSource on a fixed local port and hands each
 * datagram to a MeterDataForwarder. A background thread owns the socket: it waits on
 * shouldReceiveEvent, connects to the sender set by SetSenderIpAddress, then loops on Receive and
 * ProcessIncomingMeterData. SetSenderIpAddress raises forceReconnect and signals
 * sourceChangedEvent so that thread closes and rebuilds the socket. A one-shot timer, first armed
 * by SetSenderIpAddress and then re-armed every 5 seconds, logs each change between data arriving
 * and not arriving. Enabled gates both connecting and receiving.
 */
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics.Contracts;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace PRIRORA.MeterDataManager
{
    /// <summary>Handles receiving and forwarding UDP packets between external sources and addresses known only to the MeterDataManager.</summary>
    internal class MeterSourceListener
    {
        /// <summary>
        /// Used as the key into listenEndpoints and as the label in every log line.
        /// </summary>
        private readonly ForwardedMeterSource meterSource;
        private readonly MeterDataForwarder forwarder;

        private UdpClient? udpClient;
        /// <summary>
        /// 1 &lt;&lt; 16 is 65536 bytes, applied as the socket receive buffer size in
        /// TryConnectReceiver.
        /// </summary>
        private const int ReceiveBufferBytes = 1 << 16;

        /// <summary>
        /// Null means no sender is configured, and TryConnectReceiver skips both null and
        /// IPAddress.None, so the receive thread keeps retrying every 4 seconds without a socket.
        /// </summary>
        private IPAddress? remoteAddress;
        /// <summary>
        /// Set by SetSenderIpAddress and by unexpected receive errors, and cleared only by the
        /// receive thread at the top of a loop pass.
        /// </summary>
        private bool forceReconnect;
        /// <summary>
        /// Zero means nothing has been received yet; CheckMeterDataCallback, the first-packet log
        /// and Show all treat it that way.
        /// </summary>
        private ulong lastReceivedTicks;
        private const int CheckIntervalSeconds = 5; // Maximum time since last packet.

        private const int InitialCheckDelaySeconds = 30;
        /// <summary>
        /// Created disarmed, with infinite due time and period, so no check runs before
        /// SetSenderIpAddress arms it.
        /// </summary>
        private Timer? checkTimer;

        /// <summary>
        /// This flag and dataArrivingLogged form a pair, so each state is logged once per
        /// transition rather than on every 5-second check.
        /// </summary>
        private bool noDataLogged;
        private bool dataArrivingLogged;
        /// <summary>
        /// Auto-reset: it wakes the receive thread early from its 4-second retry wait when the
        /// sender changes.
        /// </summary>
        private readonly AutoResetEvent sourceChangedEvent = new(false);
        /// <summary>
        /// Manual-reset: it backs Enabled, and while it is set the WaitOne calls in the receive
        /// loop return immediately.
        /// </summary>
        private readonly ManualResetEvent shouldReceiveEvent = new(false);

        /// <summary>Constructor for a MeterDataDspListener.</summary>
        /// <param name="source">The source of incoming meter data being listened for.</param>
        /// <param name="forwarder">The <see cref="MeterDataForwarder"/> forwarder to which incoming meter data and subscribers are passed.</param>
        public MeterSourceListener(ForwardedMeterSource source, MeterDataForwarder forwarder)
        {
            this.meterSource = source;
            this.forwarder = forwarder;
            checkTimer = new(CheckMeterDataCallback, this, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            // A background thread does not keep the process alive at exit.
            Thread receiveThread = new(ReceiveThread) { IsBackground = true, Name = "Meter Data " + source + " DSP Listener Receive Thread" };
            ThreadManager.Add(receiveThread);
            receiveThread.Start();
        }
        private static readonly SeverityTraceSource trace = new("MeterDataDspListener", SourceLevels.Information);
        /// <summary>
        /// These are fixed local listen ports per source. A source missing from this map is logged
        /// as an error on every connect attempt.
        /// </summary>
        private static readonly Dictionary<ForwardedMeterSource, IPEndPoint> listenEndpoints = new()
        {
            { ForwardedMeterSource.DspPrimary,   new (IPAddress.Any, 15850) },
            { ForwardedMeterSource.DspSecondary, new (IPAddress.Any, 15851) },
            { ForwardedMeterSource.DawControl,   new (IPAddress.Any, 15863) },
            { ForwardedMeterSource.MeterDataManager, new (IPAddress.Any, 15867) } // Used only for testing right now
        };
        /// <summary>Retrieves the IP Address of the remote MeterDataDspDataEmitter from which this MeterDataDspListener is receiving meter data.</summary>
        public string? SenderIpAddress
        {
            get { return remoteAddress?.ToString(); }
        }

        /// <summary>
        /// Timer callback that logs whether meter data is still arriving.
        /// </summary>
        /// <param name="state"></param>
        private void CheckMeterDataCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("MeterDataCheckCallback");
                // While disabled or without a sender, nothing is logged, but the finally block
                // still re-arms the timer.
                if (Enabled && remoteAddress != null)
                {
                    // Example: data last arrived at tick 10000 and the check runs at 16000; 6000 >
                    // 5000 reports no data. With lastReceivedTicks 0 the difference is the full
                    // uptime, so the message says "(Never got data)".
                    if ((EnvironmentEx.TickCount64 - lastReceivedTicks) > 5000) // Greater than 5 seconds in length since we've received or sent data.
                    {
                        if (!noDataLogged)
                        {
                            trace.TraceEvent(TraceEventType.Error, 0, $"MeterDataCheckCallback: No meter data arriving for source {meterSource} {(lastReceivedTicks == 0 ? "(Never got data)" : $"(last data arrived {EnvironmentEx.TickCount64 - lastReceivedTicks}ms ago)")}");
                            noDataLogged = true;
                            dataArrivingLogged = false;
                        }
                    }
                    else if (!dataArrivingLogged)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, $"MeterDataCheckCallback: Meter data now arriving for source {meterSource} (last data arrived {EnvironmentEx.TickCount64 - lastReceivedTicks}ms ago).");
                        dataArrivingLogged = true;
                        noDataLogged = false;
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"MeterDataCheckCallback: Failed with exception {ex}");

                // When rethrowing, the finally block still runs and re-arms the timer first.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                // The timer is re-armed one shot at a time instead of using a period, so a slow
                // callback cannot overlap the next one.
                checkTimer?.Change(TimeSpan.FromSeconds(5), Timeout.InfiniteTimeSpan);
                ThreadManager.ClearDebugName();
            }
        }

        internal bool Enabled
        {
            // WaitOne(0) tests the event without blocking.
            private get => shouldReceiveEvent.WaitOne(0);
            set
            {
                if (value)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, $"ShouldReceiveMeterData: Set to TRUE for meter source {meterSource}");

                    shouldReceiveEvent.Set();
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Information, 0, $"ShouldReceiveMeterData: Set to FALSE for meter source {meterSource}");

                    shouldReceiveEvent.Reset();
                }
            }
        }

        public void SetSenderIpAddress(IPAddress? address)
        {
            // Only a repeat of the same non-null address is ignored. Setting null while already
            // null still resets the timer and forces a reconnect.
            if (address != null && address.Equals(remoteAddress))
            {
                return;
            }
            remoteAddress = address;
            // The 30-second delay gives a new sender time to start before "no data" is logged.
            checkTimer!.Change(TimeSpan.FromSeconds(InitialCheckDelaySeconds), Timeout.InfiniteTimeSpan);
            trace.TraceEvent(TraceEventType.Information, 0, "{0} Meter data source set to \"{1}\".", meterSource, address);
            // The flag is set before the event is signalled, so the woken thread sees the
            // reconnect request.
            forceReconnect = true;
            sourceChangedEvent.Set();
        }
        private void TryConnectReceiver(int attempt)
        {
            if (remoteAddress != null && !remoteAddress.Equals(IPAddress.None))
            {
                // The same throttle decision gates both the attempt log and the failure log below,
                // so repeated failures log only on attempts the throttler lets through.
                bool forceLog = !ExpBackoffThrottler.ShouldThrottle(attempt);
                if (forceLog)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "Attempt {0} to enable {1} receive of meter data from {2}.", attempt, meterSource, remoteAddress);
                }
                try
                {
                    if (listenEndpoints.TryGetValue(meterSource, out IPEndPoint? endpoint))
                    {
                        // Binds to the source's fixed local port.
                        UdpClient client = new(endpoint);
                        try
                        {
                            client.Connect(remoteAddress, 0);
                            // With the 1000 ms timeout, Receive throws regularly, which lets the
                            // loop notice forceReconnect and shutdown while no data arrives.
                            client.Client.ReceiveTimeout = 1000;
                            client.Client.ReceiveBufferSize = ReceiveBufferBytes;
                        }
                        catch
                        {
                            // A failed setup closes the socket before rethrowing, so the bound
                            // port is free for the next attempt.
                            client.Close();
                            throw;
                        }
                        // The field is published only after the socket is fully configured.
                        udpClient = client;
                        trace.TraceEvent(TraceEventType.Information, 0, "{0} ({1}) configured to receive meter data from {2} (on attempt {3}).", meterSource, endpoint, remoteAddress, attempt);
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed to find IPEndPoint for {0}.", meterSource);
                    }
                }
                catch (SocketException ex)
                {
                    if (forceLog)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed to create and connect UDP client: {0}", ex.Message);
                    }
                }
            }
        }
        private void CloseReceiver()
        {
            try
            {
                if (udpClient != null)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "Stopping receive of {0} meter data.", meterSource);
                    udpClient.Close();
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to Close UdpClient {0}.", ex);
            }
            // The field is cleared even if Close threw, so the thread falls back to the connect
            // branch.
            udpClient = null;
        }
        private void ReceiveThread()
        {
            ThreadManager.Add((string?)null);
            int attempt = 0;
            // Shutdown is checked once per pass. The receive timeout and the 4-second retry wait
            // bound how long a pass can block, but the WaitOne calls on shouldReceiveEvent do not.
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                    // The flag is cleared before the socket is closed. Resetting attempt restarts
                    // the backoff logging for the new sender.
                    if (forceReconnect)
                    {
                        forceReconnect = false;
                        CloseReceiver();
                        attempt = 0;
                    }
                    if (udpClient != null)
                    {
                        // Receiving pauses while Enabled is false; the socket stays open.
                        shouldReceiveEvent.WaitOne();
                        IPEndPoint? remoteIpEndpoint = null;
                        byte[] data = udpClient.Receive(ref remoteIpEndpoint); // May throw (if error or timeout).
                        // lastReceivedTicks is never reset, so this logs only the first packet in
                        // the listener's lifetime, not the first packet after each reconnect.
                        if (lastReceivedTicks == 0)
                        {
                            trace.TraceEvent(TraceEventType.Information, 0, $"ReceiveThread: Received first meter data from source {meterSource} IP address {remoteAddress?.ToString()}.");
                        }
                        lastReceivedTicks = EnvironmentEx.TickCount64;
                        forwarder.ProcessIncomingMeterData(meterSource, data);
                    }
                    else
                    {
                        // While disabled, the thread blocks here before trying to connect.
                        shouldReceiveEvent.WaitOne();
                        attempt++;
                        TryConnectReceiver(attempt);
                        if (udpClient == null)
                        {
                            // Waits up to 4 seconds, or until SetSenderIpAddress signals a new
                            // sender.
                            sourceChangedEvent.WaitOne(4000);
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Information, 0, "Listening for {0} meter data from {1}.", meterSource, remoteAddress!.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Timeouts are expected because of the 1000 ms ReceiveTimeout and are ignored.
                    // Any other error is logged and tears down the socket on the next pass.
                    if (!(ex is SocketException socketException && socketException.ErrorCode == 10060))    // (Error code 10060 === Connection timed out.)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Exception when receiving/transmitting: {0}", ex);
                        forceReconnect = true;
                    }
                }
            }
        }

        /// <summary>Writes to the console the state of the current IDspListener object.</summary>
        /// <param name="prefix">A string prefix to be written before the output record.</param>
        public void Show(string prefix)
        {
            Console.WriteLine($"{prefix}Forwarded Meter Source: {meterSource}");
            Console.WriteLine($"{prefix}Should Receive Meter Data: {Enabled}");
            Console.WriteLine(prefix + "Last received data: " + (lastReceivedTicks == 0 ? "Never" : $"{EnvironmentEx.TickCount64 - lastReceivedTicks}ms ago"));
            Console.WriteLine(prefix + "Remote Sender IP Address: [" + remoteAddress?.ToString() + "]");
            Console.WriteLine(prefix + "UDP Client Receiver:");
            UdpClientHelpers.Show(udpClient, prefix + "  ");
            Console.WriteLine($"{prefix}Force Receiver Reconnect: {forceReconnect}");
        }
    }
}
