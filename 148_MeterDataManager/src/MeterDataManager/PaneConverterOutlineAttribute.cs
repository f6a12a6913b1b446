/*
 * Receives meter data over UDP from one selected sender for one forwarded meter source and hands
 * each datagram to a MeterDataForwarder. A background thread started by the constructor loops
 * until application shutdown: while no client exists it waits for receiving to be enabled and
 * tries to bind the source's fixed local port and connect to the sender; otherwise it blocks in
 * Receive with a one-second timeout. UpdateToolbar sets a new sender and requests a reconnect,
 * BuildSelection gates receiving through a manual-reset event, and a one-shot timer re-armed every
 * five seconds traces when data stops or resumes arriving.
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
    internal class PaneConverterOutlineAttribute
    {
        private static readonly SeverityTraceSource Trace
            = new SeverityTraceSource("MeterDataDspListener", SourceLevels.Information);

        /// <summary>
        /// Signalled by UpdateToolbar to cut short the receive thread's 4000 ms wait between failed
        /// start attempts; being auto-reset, each signal releases one wait.
        /// </summary>
        private readonly AutoResetEvent sourceChangedEvent = new AutoResetEvent(false);

        /// <summary>
        /// Fixed local UDP port per source, bound on all interfaces; a source with no entry never
        /// starts receiving and only traces an error on each attempt.
        /// </summary>
        private static readonly Dictionary<ForwardedMeterSource, IPEndPoint> LocalEndPoints = new Dictionary
            <ForwardedMeterSource, IPEndPoint>
        {
            {ForwardedMeterSource.DspPrimary, new IPEndPoint(IPAddress.Any, 15850)},
            {ForwardedMeterSource.DspSecondary, new IPEndPoint(IPAddress.Any, 15851)},
            {ForwardedMeterSource.DawControl, new IPEndPoint(IPAddress.Any, 15863)},
            {
                ForwardedMeterSource.MeterDataManager,
                new IPEndPoint(IPAddress.Any, 15867)
            }
        };

        private readonly ForwardedMeterSource meterSource;

        private readonly MeterDataForwarder forwarder;


        /// <summary>
        /// Manual-reset, so once set it stays open for every loop iteration; the receive thread
        /// blocks on it before each receive and before each start attempt.
        /// </summary>
        private readonly ManualResetEvent receiveEnabled = new ManualResetEvent(false);
        private UdpClient udpClient;
        private const int ReceiveBufferSize = 65536; //64K
        private IPAddress senderAddress;

        /// <summary>
        /// Set by UpdateToolbar and by receive errors, read and cleared by the receive thread,
        /// which then closes the client and restarts attempt numbering at 1.
        /// </summary>
        private bool forceReconnect;
        /// <summary>
        /// Tick count in milliseconds of the last datagram; 0 means nothing has arrived yet, which
        /// the first-data trace, the check callback message and the status output rely on.
        /// </summary>
        private ulong lastReceiveTicks;
        private const int RetryDelaySeconds = 5;
        /// <summary>
        /// Delay before the first check after a sender change, so no-data is not reported while the
        /// new connection is still coming up.
        /// </summary>
        private const int InitialCheckDelaySeconds = 30;
        private Timer checkTimer;
        /// <summary>
        /// The two flags make each transition trace once: each message sets its own flag and clears
        /// the other.
        /// </summary>
        private bool reportedNoData;
        private bool reportedDataArriving;

        public PaneConverterOutlineAttribute(ForwardedMeterSource source, MeterDataForwarder forwarder)
        {
            meterSource = source;
            this.forwarder = forwarder;
            // Created disarmed; UpdateToolbar arms it, and the callback re-arms itself each time.
            checkTimer = new Timer(MeterDataCheckCallback, this, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

            // A background thread does not keep the process alive; it exits its loop once shutdown
            // begins.
            var receiveThread =
                new Thread(ReceiveThread)
                {
                    IsBackground = true,
                    Name = $"Meter Data {source} DSP Listener Receive Thread"
                };

            ThreadManager.Add(receiveThread);
            receiveThread.Start();
        }

        /// <summary>
        /// Current sender address as text, or null when none is set.
        /// </summary>
        public string CopyControl => senderAddress?.ToString();

        private void MeterDataCheckCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("MeterDataCheckCallback");

                // Checks only while receiving is enabled and a sender is set. Example: last
                // datagram at tick 10000 and a check at 16000 gives 6000 > 5000, so the no-data
                // error is traced once; a later datagram flips it to the arriving message.
                if (BuildSelection && senderAddress != null)
                {
                    if (EnvironmentEx.TickCount64 - lastReceiveTicks > 5000)
                    {
                        if (!reportedNoData)
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0,
                                $"MeterDataCheckCallback: No meter data arriving for source {meterSource} {(lastReceiveTicks == 0 ? "(Never got data)" : $"(last data arrived {EnvironmentEx.TickCount64 - lastReceiveTicks}ms ago)")}");
                            reportedNoData = true;
                            reportedDataArriving = false;
                        }
                    }
                    else
                    {
                        if (!reportedDataArriving)
                        {
                            Trace.TraceEvent(TraceEventType.Information, 0,
                                $"MeterDataCheckCallback: Meter data now arriving for source {meterSource} (last data arrived { EnvironmentEx.TickCount64 - lastReceiveTicks }ms ago).");
                            reportedDataArriving = true;
                            reportedNoData = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    $"MeterDataCheckCallback: Failed with exception {ex}");
                // Rethrows only when the process is configured so that unhandled exceptions
                // terminate it; otherwise the error is just traced.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
            }
            finally
            {
                // Re-arming in finally keeps the five-second cycle alive after success or failure;
                // the infinite period makes each tick a single shot, so callbacks never overlap.
                checkTimer?.Change(TimeSpan.FromSeconds(5), Timeout.InfiniteTimeSpan);
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The getter's zero timeout only samples the event; the setter opens or closes the gate
        /// the receive thread waits on, but a Receive already in progress still completes.
        /// </summary>
        internal bool BuildSelection
        {
            private get => receiveEnabled.WaitOne(0);
            set
            {
                if (value)
                {
                    Trace.TraceEvent(TraceEventType.Information, 0,
                        $"ShouldReceiveMeterData: Set to TRUE for meter source {meterSource}");
                    receiveEnabled.Set();
                }
                else
                {
                    Trace.TraceEvent(TraceEventType.Information, 0,
                        $"ShouldReceiveMeterData: Set to FALSE for meter source {meterSource}");
                    receiveEnabled.Reset();
                }
            }
        }

        public void UpdateToolbar(IPAddress address)
        {
            // Returns early when the address equals the current sender, so repeated calls do not
            // force a reconnect; a null address always passes, clearing the sender and forcing a
            // reconnect.
            if (address != null && address.Equals(senderAddress))
                return;

            senderAddress = address;
            // Restarts the data check with the longer initial delay.
            checkTimer.Change(TimeSpan.FromSeconds(InitialCheckDelaySeconds), Timeout.InfiniteTimeSpan);
            Trace.TraceEvent(TraceEventType.Information, 0, "{0} Meter data source set to \"{1}\".",
                meterSource, address);
            // The flag is set before signalling, so the woken receive thread drops the old client
            // on its next iteration.
            forceReconnect = true;
            sourceChangedEvent.Set();
        }

        /// <summary>
        /// Does nothing when no sender is set or it is IPAddress.None; on success udpClient holds
        /// the new client, otherwise it stays null and the loop retries.
        /// </summary>
        private void TryStartReceive(int attempt)
        {
            if (senderAddress != null && !Equals(senderAddress, IPAddress.None))
            {
                // flag is true when the backoff throttler lets this attempt number be logged; both
                // the attempt trace and the failure trace depend on it.
                var flag = !ExpBackoffThrottler.ShouldThrottle(attempt);

                if (flag)
                    Trace.TraceEvent(TraceEventType.Information, 0,
                        "Attempt {0} to enable {1} receive of meter data from {2}.", attempt, meterSource,
                        senderAddress);

                try
                {
                    if (LocalEndPoints.TryGetValue(meterSource, out var localEndPoint))
                    {
                        // Binding the fixed local port throws SocketException when the port is in
                        // use, which is caught below and retried on a later attempt.
                        var client = new UdpClient(localEndPoint);
                        try
                        {
                            client.Connect(senderAddress, 0); // So we only receive UDP from this address
                            // The one-second timeout keeps Receive from blocking forever, so the
                            // loop regularly sees shutdown and reconnect requests.
                            client.Client.ReceiveTimeout = 1000;
                            client.Client.ReceiveBufferSize = ReceiveBufferSize;
                        }
                        catch
                        {
                            // Closes the half-configured client before rethrowing so the local
                            // port is released for the next attempt.
                            client.Close();
                            throw;
                        }

                        udpClient = client;

                        Trace.TraceEvent(TraceEventType.Information, 0,
                            "{0} ({1}) configured to receive meter data from {2} (on attempt {3}).", meterSource,
                            localEndPoint, senderAddress, attempt);
                    }
                    else
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "Failed to find IPEndPoint for {0}.",
                            meterSource);
                    }
                }
                catch (SocketException ex)
                {
                    if (flag)
                        Trace.TraceEvent(TraceEventType.Error, 0,
                            "Failed to create and connect UDP client: {0}", ex.Message);
                }
            }
        }


        /// <summary>
        /// The field is nulled even when Close throws, so the loop always goes back to creating a
        /// fresh client.
        /// </summary>
        private void StopReceive()
        {
            try
            {
                if (udpClient != null)
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, "Stopping receive of {0} meter data.",
                        meterSource);
                    udpClient.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to Close UdpClient {0}.", ex);
            }

            udpClient = null;
        }


        /// <summary>
        /// Each iteration first applies any pending reconnect, then either receives one datagram or
        /// makes one start attempt; any exception other than the receive timeout is traced and
        /// forces a reconnect.
        /// </summary>
        private void ReceiveThread()
        {
            ThreadManager.Add((string)null);
            var attempt = 0;

            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                    if (forceReconnect)
                    {
                        forceReconnect = false;
                        StopReceive();
                        attempt = 0;
                    }

                    if (udpClient != null)
                    {
                        receiveEnabled.WaitOne(); //Wait here until we can receive meter data.

                        IPEndPoint remoteEndPoint = null;

                        // Blocks up to the one-second timeout; only datagrams from the connected
                        // sender arrive here.
                        var data = udpClient.Receive(ref remoteEndPoint);

                        if (lastReceiveTicks == 0)
                            Trace.TraceEvent(TraceEventType.Information, 0,
                                $"ReceiveThread: Received first meter data from source {meterSource} IP address {senderAddress?.ToString()}."
                            );

                        // Stamped before forwarding, so arrival counts even if processing fails;
                        // an exception from ProcessIncomingMeterData is caught below and forces a
                        // reconnect.
                        lastReceiveTicks = EnvironmentEx.TickCount64;
                        forwarder.ProcessIncomingMeterData(meterSource, data);
                    }
                    else
                    {
                        // Start attempts also wait for the gate, so no port is bound while
                        // receiving is disabled.
                        receiveEnabled.WaitOne();
                        ++attempt;
                        TryStartReceive(attempt);

                        // On failure, including when no sender is set, the thread waits up to 4000
                        // ms, ended early by a sender change.
                        if (udpClient == null)
                        {
                            sourceChangedEvent.WaitOne(4000); //Wait before trying again (to start listening to a UDP port)
                        }
                        else
                        {
                            Trace.TraceEvent(TraceEventType.Information, 0,
                                "Listening for {0} meter data from {1}.",
                                meterSource, senderAddress.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    var socketException = ex as SocketException;

                    // This is a blocking receive that will throw SocketException 10060 when it times out.
                    // This is expected, so don't bother logging or requesting reconnection.
                    if (socketException != null && socketException.ErrorCode == (int)SocketError.TimedOut)
                    {
                    }
                    else
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0,
                            "Exception when receiving/transmitting: {0}", ex);
                        forceReconnect = true;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the listener's state to the console with each line prefixed by indent; for
        /// example data stamped 1200 ms before the call prints "1200ms ago".
        /// </summary>
        public void NavigateMemory(string indent)
        {
            Console.WriteLine("{0}Forwarded Meter Source: {1}", indent, meterSource);
            Console.WriteLine("{0}Should Receive Meter Data: {1}", indent, BuildSelection);
            Console.WriteLine(indent + "Last received data: " + (lastReceiveTicks == 0
                                  ? "Never"
                                  : $"{EnvironmentEx.TickCount64 - lastReceiveTicks}ms ago"));
            Console.WriteLine(indent + "Remote Sender IP Address: [" + senderAddress + "]");
            if (udpClient == null)
                Console.WriteLine(indent + "UDP Client Receiver: NULL");
            else
                Console.WriteLine("{0}UDP Client Receiver Connected: {1}", indent, udpClient.Client.Connected);
            Console.WriteLine("{0}Force Receiver Reconnect: {1}", indent, forceReconnect);
        }
    }
}
