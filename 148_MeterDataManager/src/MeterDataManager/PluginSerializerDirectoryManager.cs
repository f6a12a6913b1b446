using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.MeterDataManager;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
    /// <summary>
    /// Listens for this device's Meter data sent from a DSP
    /// </summary>
    internal class PluginSerializerDirectoryManager
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("MeterDataDspListener", System.Diagnostics.SourceLevels.Information);
        /// <summary>
        /// Each source has its own local port, and all three accept on any local interface.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<ForwardedMeterSource, IPEndPoint> ListenEndPoints =
            new System.Collections.Generic.Dictionary<ForwardedMeterSource, IPEndPoint>
            {
                { ForwardedMeterSource.DspPrimary,  new IPEndPoint(IPAddress.Any, 15850) },
                { ForwardedMeterSource.DspSecondary, new IPEndPoint(IPAddress.Any, 15851) },
                { ForwardedMeterSource.DawControl, new IPEndPoint(IPAddress.Any, 15863) }
            };

        /// <summary>
        /// Constructor
        /// </summary>
        public PluginSerializerDirectoryManager(ForwardedMeterSource source, MeterDataForwarder forwarder)
        {
            this.meterSource = source;
            this.forwarder = forwarder;
            // A background thread does not keep the process alive at exit.
            Thread thread = new Thread(ReceiveLoop)
            { IsBackground = true, Name = "Meter Data " + source + " DSP Listener Receive Thread" };
            thread.Start();
            ThreadManager.Add(thread);
        }

        /// <summary>
        /// The expected IP address of the DSP that is sending meter data
        /// </summary>
        public string PublishPartition
        { get { return senderAddress; } }

        /// <summary>
        /// Updates the IP address to receive data from
        /// </summary>
        public void RemoveTeltanex(string address)
        {
            // Setting the same address again is ignored, so an unchanged address never drops and
            // reopens a working client.
            if (!string.Equals(address, senderAddress))
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "{0} Meter data source set to \"{1}\".", meterSource, address);
                senderAddress = address;
                // A null, empty or unparsable address leaves senderIp null. The client is still
                // closed, and no new one opens until a valid address arrives.
                if (string.IsNullOrEmpty(senderAddress))
                    senderIp = null;
                else
                {
                    try
                    {
                        senderIp = IPAddress.Parse(senderAddress);
                    }
                    catch (FormatException)
                    {
                        Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                            "Invalid sender IP address string \"{0}\".", senderAddress);
                        senderIp = null;
                    }
                }
                // The flag is set before the event so that a thread woken from its wait already
                // sees the restart request.
                restartRequested = true;
                addressChanged.Set();
            }
        }

        /// <summary>
        /// Tries to create the client stream, logging a failed attempt
        /// </summary>
        private void TryOpenClient(int attempt)
        {
            // The IP address to receive from may be null, e.g. when no sender is configured
            if (senderIp != null)
            {
                // Attempt numbers rise on every failed open, so the throttler can thin out
                // repeated log lines; the success message below is always logged.
                bool shouldLog = !ExpBackoffThrottler.ShouldThrottle(attempt);
                if (shouldLog)
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                        "Attempt {0} to enable {1} receive of meter data from {2}.", attempt, meterSource, senderIp);
                try
                {
                    IPEndPoint endPoint;
                    if (ListenEndPoints.TryGetValue(meterSource, out endPoint))
                    {
                        // Binding the fixed per-source port fails with a SocketException while
                        // another socket holds it, and that counts as one failed attempt; the loop
                        // retries.
                        UdpClient udpClient = new UdpClient(endPoint);
                        try
                        {
                            // The send from the DSP may really come from an ethernet port, hence IPAddress.Any,
                            // while the port number is different for each DSP.
                            // Use Connect to indicate that we are only interested in data from senderIp instead
                            // of receiving any and all data sent to the port specified in the IPEndPoint.
                            udpClient.Connect(senderIp, 0);
                            // Receive blocks, so this timeout is the only point where the loop can see
                            // shutdown or a restart request.
                            udpClient.Client.ReceiveTimeout = 1000;	// One second for shutdown
                            // 0x10000 bytes equals 65536, enough to hold a full-size UDP datagram.
                            udpClient.Client.ReceiveBufferSize = ReceiveBufferLength;
                            client = udpClient;
                        }
                        catch (SocketException)
                        {
                            udpClient.Close();
                            throw;
                        }
                        Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                            "{0} ({1}) configured to receive meter data from {2} (on attempt {3}).",
                            meterSource, endPoint, senderIp, attempt);
                    }
                    else
                        Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                            "Failed to find IPEndPoint for {0}.", meterSource);
                }
                catch (SocketException ex)
                {
                    if (shouldLog)
                        Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                            "Failed to create and connect UDP client: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Closes the receive stream
        /// </summary>
        private void CloseClient()
        {
            try
            {
                if (client != null)
                {
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                        "Stopping receive of {0} meter data.", meterSource);
                    client.Close();
                }
            }
            catch (Exception ex)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Failed to Close UdpClient {0}.", ex);
            }
            // The client is cleared even if Close throws, so the loop always reopens rather than
            // reusing a failed socket.
            client = null;
        }

        /// <summary>
        /// Looks for new meter data and pass it on as each packet arrives
        /// </summary>
        private void ReceiveLoop()
        {
            // The receive thread registers itself here, while the constructor separately registers
            // the Thread object after starting it.
            ThreadManager.Add((string)null);
            int retries = 0;
            // This thread exits directly once LifetimeManagement.ApplicationHasBegunShuttingDown is set.
            // The receive timeout of 1 second permits shutdown.
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                    // The restart is picked up here on the receive thread, so the client is only
                    // closed and reopened by the thread that reads from it. A pending Receive
                    // returns within the one-second timeout, so an address change takes effect in
                    // at most about a second.
                    if (restartRequested)
                    {
                        restartRequested = false;
                        CloseClient();
                        // The attempt count starts again for each new address, so its first
                        // attempts are logged in full.
                        retries = 0;
                    }
                    if (client != null)
                    {
                        // Blocks waiting for data, so a timeout is set to permit shutdown.
                        IPEndPoint remoteEP = null;
                        byte[] content = client.Receive(ref remoteEP);
                        forwarder.ProcessIncomingMeterData(meterSource, content);
                    }
                    else
                    {
                        ++retries;
                        TryOpenClient(retries);
                        // A failed open waits up to four seconds before retrying, but
                        // RemoveTeltanex signals addressChanged, so a new address is tried at once
                        // instead of after the full wait.
                        if (client == null)
                            addressChanged.WaitOne(4000);
                        else
                            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                "Listening for {0} meter data from {1}.", meterSource, senderAddress);
                    }
                }
                catch (Exception ex)
                {
                    SocketException socketException = ex as SocketException;
                    // Error code 10060 is the receive timeout set on the socket, which recurs
                    // every idle second, so it is neither logged nor treated as a failure; any
                    // other exception closes the client and restarts from attempt 1.
                    if (socketException == null || socketException.ErrorCode != 10060)	// expected timeout when receiving
                    {
                        Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                            "Exception when receiving/transmitting: {0}", ex);
                        restartRequested = true;	// restart everything
                    }
                }
            }
        }

        private readonly ForwardedMeterSource meterSource;
        private readonly MeterDataForwarder forwarder;
        private readonly AutoResetEvent addressChanged = new AutoResetEvent(false);
        private UdpClient client;
        private const int ReceiveBufferLength = 0x10000;	// 65kByte
        private string senderAddress;
        private IPAddress senderIp;
        private bool restartRequested;
    }
}
