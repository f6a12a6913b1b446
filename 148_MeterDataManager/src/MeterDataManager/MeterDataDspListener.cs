/*
 * Receives meter data over UDP from one remote sender for one forwarded meter source and hands
 * each datagram to the forwarder. A background thread loops until shutdown: with no socket it
 * waits for receiving to be enabled, tries to bind the source's fixed local port and connect to
 * the remote address, and retries every four seconds; once connected it blocks on receive and
 * forwards each datagram. ExtractControl sets the remote address and asks the thread to drop and
 * rebuild the socket, while ShouldReceiveMeterData gates the thread through a manual-reset event.
 * A one-shot timer, re-armed after each run, logs changes between data arriving and not arriving.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.MeterDataManager;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MeterDataManager;

internal class MeterDataDspListener
{
    private static readonly SeverityTraceSource traceSource = new("MeterDataDspListener", SourceLevels.Information);
    private readonly ForwardedMeterSource meterSource;
    private readonly MeterDataForwarder forwarder;

    /// <summary>
    /// Wakes the receive thread early from its four-second retry wait when the remote address
    /// changes; being auto-reset, each Set releases one wait.
    /// </summary>
    private readonly AutoResetEvent reconnectEvent = new(false);
    /// <summary>
    /// Signalled while receiving is enabled; the receive thread blocks on it before each receive or
    /// connect attempt, so resetting it parks the thread.
    /// </summary>
    private readonly ManualResetEvent shouldReceiveEvent = new(false);

    private UdpClient udpReceiver;

    private const int ReceiveBufferBytes = 65536;

    private IPAddress remoteAddress;

    /// <summary>
    /// Set by ExtractControl or after a receive failure and cleared by the receive thread, which
    /// then closes the socket and restarts the attempt count.
    /// </summary>
    private bool forceReconnect;
    /// <summary>
    /// Tick count in milliseconds of the last datagram; zero means none has arrived yet, which the
    /// first-data log, the check callback and DeploySymbol all test for.
    /// </summary>
    private ulong lastDataReceivedTicks;

    private const int CheckIntervalSeconds = 5;

    private const int InitialCheckDelaySeconds = 30;

    private Timer checkTimer;

    public MeterDataDspListener(ForwardedMeterSource source, MeterDataForwarder meterDataForwarder)
    {
        meterSource = source;
        forwarder = meterDataForwarder;

        // Created disarmed; ExtractControl arms it first, and after that the callback re-arms it
        // each time it runs.
        checkTimer = new(MeterDataCheckCallback, this, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

        // As a background thread it does not keep the process alive at exit.
        Thread thread = new Thread(ReceiveThread)
                        {
                            IsBackground = true,
                            Name = "Meter Data " + source.ToString() + " DSP Listener Receive Thread"
                        };

        ThreadManager.Add(thread);

        thread.Start();
    }

    /// <summary>
    /// Each source listens on its own fixed local UDP port on all interfaces; a source missing from
    /// this table never connects, and TryConnect logs an error instead.
    /// </summary>
    private static readonly Dictionary<ForwardedMeterSource, IPEndPoint> localEndPoints = new()
    {
        { ForwardedMeterSource.DspPrimary, new(IPAddress.Any, 15850) },
        { ForwardedMeterSource.DspSecondary, new(IPAddress.Any, 15851) },
        { ForwardedMeterSource.DawControl, new(IPAddress.Any, 15863) },
        { ForwardedMeterSource.MeterDataManager, new(IPAddress.Any, 15867) }
    };

    public string ExitPackage => remoteAddress?.ToString();

    /// <summary>
    /// These two flags make the check log only on a change of state: silence logs one error, later
    /// arrivals log one information message, and repeats are suppressed until the state flips
    /// again.
    /// </summary>
    private bool reportedNoData;
    private bool reportedDataArriving;
    private void MeterDataCheckCallback(object state)
    {
        try
        {
            ThreadManager.AddAndSetDebugName("MeterDataCheckCallback");

            // No check runs while receiving is disabled or no address is set; otherwise data older
            // than five seconds, or never received, counts as missing, and the timer is re-armed
            // in finally either way.
            if (ShouldReceiveMeterData && remoteAddress != null)
            {
                // We should be receiving meter data

                if (EnvironmentEx.TickCount64 - lastDataReceivedTicks > 5 * 1000)
                {
                    // but haven't received anything.
                    if (!reportedNoData)
                    {
                        // When no data has ever arrived the message says so, since the age would
                        // otherwise be the whole tick count.
                        traceSource.TraceEvent(TraceEventType.Error, 0, $"MeterDataCheckCallback: No meter data arriving for source {meterSource} {(lastDataReceivedTicks == 0 ? "(Never got data)" : $"(last data arrived {EnvironmentEx.TickCount64 - lastDataReceivedTicks}ms ago)")}");
                        reportedNoData = true;
                        reportedDataArriving = false;
                    }
                }
                else
                {
                    // and are receiving.
                    if (!reportedDataArriving)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, $"MeterDataCheckCallback: Meter data now arriving for source {meterSource} (last data arrived {EnvironmentEx.TickCount64 - lastDataReceivedTicks}ms ago).");
                        reportedDataArriving = true;
                        reportedNoData = false;
                    }
                }
            }
        }
        catch (Exception exception)
        {
            traceSource.TraceEvent(TraceEventType.Error, 0, $"MeterDataCheckCallback: Failed with exception {exception}");

            // Rethrows only when unhandled exceptions are set to end the process; the finally
            // block still runs and re-arms the timer first.
            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
                throw;
            }
        }
        finally
        {
            // Re-armed as a one-shot every five seconds instead of using a period, so a slow
            // callback does not overlap the next.
            checkTimer?.Change(TimeSpan.FromSeconds(CheckIntervalSeconds), Timeout.InfiniteTimeSpan);

            ThreadManager.ClearDebugName();
        }
    }

    internal bool ShouldReceiveMeterData
    {
        // Reads the event with a zero timeout, so the getter reports the current enabled state and
        // never blocks.
        private get => shouldReceiveEvent.WaitOne(0);
        set
        {
            if (value)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, $"ShouldReceiveMeterData: Set to TRUE for meter source {meterSource}");
                shouldReceiveEvent.Set();
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, $"ShouldReceiveMeterData: Set to FALSE for meter source {meterSource}");
                shouldReceiveEvent.Reset();
            }
        }
    }

    /// <summary>
    /// Passing the current address again does nothing; a new address, or null, replaces it, delays
    /// the first check by 30 seconds and asks the receive thread to reconnect.
    /// </summary>
    public void ExtractControl(IPAddress address)
    {
        if (address != null && address.Equals(remoteAddress))
        {
            return;
        }
        remoteAddress = address;
        checkTimer.Change(TimeSpan.FromSeconds(InitialCheckDelaySeconds), Timeout.InfiniteTimeSpan);

        traceSource.TraceEvent(TraceEventType.Information, 0, "{0} Meter data source set to \"{1}\".", meterSource, address);

        forceReconnect = true;
        // Setting the event cuts short any retry wait, so the thread acts on forceReconnect
        // without waiting out the four seconds.
        reconnectEvent.Set();
    }

    /// <summary>
    /// Does nothing when no address is set or the address is IPAddress.None, which leaves
    /// udpReceiver null so the thread retries later; logging is throttled by attempt number through
    /// ExpBackoffThrottler, and failures are logged only on attempts that are logged.
    /// </summary>
    private void TryConnect(int attempt)
    {
        if (remoteAddress != null && !remoteAddress.Equals(IPAddress.None))
        {
            bool shouldLog = !ExpBackoffThrottler.ShouldThrottle(attempt);
            if (shouldLog)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "Attempt {0} to enable {1} receive of meter data from {2}.", attempt, meterSource, remoteAddress);
            }
            UdpClient udpClient = null;
            try
            {
                IPEndPoint localEndPoint;
                if (localEndPoints.TryGetValue(meterSource, out localEndPoint))
                {
                    udpClient = new UdpClient(localEndPoint);
                    udpClient.Connect(remoteAddress, 0);
                    // A one-second receive timeout makes Receive return regularly with a timeout
                    // SocketException, which the thread ignores, so the loop can notice shutdown
                    // and reconnect requests.
                    udpClient.Client.ReceiveTimeout = 1000;
                    udpClient.Client.ReceiveBufferSize = ReceiveBufferBytes;
                    // The client is handed to the thread only once fully configured.
                    udpReceiver = udpClient;
                    traceSource.TraceEvent(TraceEventType.Information, 0, "{0} ({1}) configured to receive meter data from {2} (on attempt {3}).", meterSource, localEndPoint, remoteAddress, attempt);
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find IPEndPoint for {0}.", meterSource);
                }
            }
            catch (SocketException ex)
            {
                // A partly built client is closed so its bound port is released before the next
                // attempt.
                udpClient?.Close();
                if (shouldLog)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to create and connect UDP client: {0}", ex.Message);
                }
            }
        }
    }

    private void Disconnect()
    {
        try
        {
            if (udpReceiver != null)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "Stopping receive of {0} meter data.", meterSource);
                udpReceiver.Close();
            }
        }
        catch (Exception exception)
        {
            traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to Close UdpClient {0}.", exception);
        }
        // Cleared even when Close throws, so the thread always takes the connect path next.
        udpReceiver = null;
    }

    private void ReceiveThread()
    {
        ThreadManager.Add(default(string));

        int reconnectAttempts = 0;

        while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
        {
            try
            {
                // Do we need to reconnect?
                if (forceReconnect)
                {
                    // Resetting the attempt count restarts the log throttling for the new address.
                    forceReconnect = false;
                    Disconnect();
                    reconnectAttempts = 0;
                }

                // Are we connected?
                if (udpReceiver != null)
                {
                    // There's no need to receive / keep-alive if we're not enabled to do so.
                    shouldReceiveEvent.WaitOne();

                    IPEndPoint remoteEndpoint = null;

                    // Blocks for at most the one-second receive timeout set in TryConnect.
                    byte[] data = udpReceiver.Receive(ref remoteEndpoint);

                    // Have we received first data?
                    if (lastDataReceivedTicks == 0)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, $"ReceiveThread: Received first meter data from source {meterSource} IP address {remoteAddress?.ToString()}.");
                    }

                    // The time is stamped before forwarding so the check callback sees the arrival
                    // even if forwarding is slow or throws.
                    lastDataReceivedTicks = EnvironmentEx.TickCount64;

                    // Send meter data along.
                    forwarder.ProcessIncomingMeterData(meterSource, data);
                }
                else
                {
                    // Connection attempts also wait for receiving to be enabled, so a source that
                    // starts disabled does not bind its port until enabled.
                    shouldReceiveEvent.WaitOne();

                    // We're not connected, attempt reconnect.
                    reconnectAttempts++;
                    TryConnect(reconnectAttempts);

                    // After a failed attempt the thread waits up to four seconds, ending early if
                    // ExtractControl signals a new address.
                    if (udpReceiver == null)
                    {
                        // Throttle for 4s while waiting either for misbehaving service to start
                        // or for disabling of receive.
                        // Do not sleep for any longer if the service to receive from fails frequently.
                        reconnectEvent.WaitOne(4 * 1000);
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "Listening for {0} meter data from {1}.", meterSource, remoteAddress.ToString());
                    }
                }
            }
            catch (Exception exception)
            {
                // Socket error 10060 is the receive timeout and is expected about once a second
                // while no data arrives; any other exception is logged and forces the socket to be
                // rebuilt.
                if (exception is not SocketException socketException || socketException.ErrorCode != 10060)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Exception when receiving/transmitting: {0}", exception);
                    forceReconnect = true;
                }
            }
        }
    }

    /// <summary>
    /// Writes the listener's state to the console for diagnostics, each line prefixed by indent.
    /// </summary>
    public void DeploySymbol(string indent)
    {
        Console.WriteLine($"{indent}Forwarded Meter Source: {meterSource}");
        Console.WriteLine($"{indent}Should Receive Meter Data: {ShouldReceiveMeterData}");
        Console.WriteLine(indent + "Last received data: " + (lastDataReceivedTicks == 0 ? "Never" : $"{EnvironmentEx.TickCount64 - lastDataReceivedTicks}ms ago"));
        Console.WriteLine(indent + "Remote Sender IP Address: [" + remoteAddress?.ToString() + "]");
        Console.WriteLine(indent + "UDP Client Receiver:");
        UdpClientHelpers.Show(udpReceiver, indent + "  ");
        Console.WriteLine($"{indent}Force Receiver Reconnect: {forceReconnect}");
    }
}
