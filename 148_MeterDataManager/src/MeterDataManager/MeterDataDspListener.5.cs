using PRIRORA.Severity;
using PRIRORA.NetworkTypes.Redundancy;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MeterDataManager
{
    /// <summary>
    /// Handles receiving meter data from the DSP(s) and passing it to the forwarder
    /// </summary>
    class MeterDataDspListener
    {
        /// <summary>
        /// The size of the socket receive buffer.
        /// </summary>
        private const int ReceiveBufferSize = 65536;

        /// <summary>
        /// The trace source for this listener
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MeterDataDspListener",
            SourceLevels.Error, true, false);

        /// <summary>
        /// Dictionary mapping meter data network ranks to their endpoints.
        /// </summary>
        private static readonly Dictionary<NetworkRank, IPEndPoint> localEndPoints =
            new Dictionary<NetworkRank, IPEndPoint>()
            {
                { NetworkRank.Primary, new IPEndPoint(IPAddress.Any, 15850) },
                { NetworkRank.Backup, new IPEndPoint(IPAddress.Any, 15851) }
            };

        /// <summary>
        /// Parent's network rank.
        /// </summary>
        private readonly NetworkRank rank;

        /// <summary>
        /// The forwarder that received meter data is passed to.
        /// </summary>
        private readonly MeterDataForwarder forwarder;

        /// <summary>
        /// Meter data UDP client.
        /// </summary>
        private UdpClient udpClient = null;

        /// <summary>
        /// The source IP address.
        /// </summary>
        private string sourceIpAddressString;

        /// <summary>
        /// The parsed IP address from sourceIpAddressString
        /// </summary>
        private IPAddress sourceIpAddress;

        /// <summary>
        /// Set when the receive thread needs to
        /// resynchronize with meter data manager's configuration.
        /// </summary>
        private bool resynchronize = false;

        /// <summary>
        /// Receive thread wakes up when new data is made available.
        /// </summary>
        private readonly AutoResetEvent wakeEvent = new AutoResetEvent(false);

        /// <summary>
        /// Creates the listener and starts its receive thread.
        /// </summary>
        /// <param name="rank">The network rank, primary or backup.</param>
        /// <param name="forwarder">The forwarder that received meter data is passed to.</param>
        public MeterDataDspListener(NetworkRank rank, MeterDataForwarder forwarder)
        {
            // The rank selects the fixed local port this listener binds to, 15850 for primary and
            // 15851 for backup.
            this.rank = rank;
            this.forwarder = forwarder;

            // The thread starts with no UDP client and keeps retrying until a valid source address
            // has been set.
            Thread receiveThread = new Thread(ReceiveThreadProc);
            // As a background thread it does not keep the process alive at shutdown; the receive
            // loop has no exit of its own.
            receiveThread.IsBackground = true;
            receiveThread.Name = "Meter Data " + rank
                + " DSP Listener Receive Thread";
            receiveThread.Start();
            Utils.StoreEventArgsStubLoader.QuoteOptions(receiveThread);
        }

        /// <summary>
        /// The source IP address of the meter data
        /// which this class receives and hands to the forwarder.
        /// </summary>
        public string MeterSourceIpAddress
        {
            get { return sourceIpAddressString; }
        }

        /// <summary>
        /// Set new source IP Address for meter data.
        /// </summary>
        /// <param name="ipAddress">New IP Address for meter data source.</param>
        public void SetMeterSourceIpAddress(string ipAddress)
        {
            // Note that we accept an IP address rather than an IPEndPoint as the
            // port number will always be 15850 for the primary and 15851 for the
            // secondary.
            if (!string.Equals(ipAddress, sourceIpAddressString))
            {
                PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "{0} Meter data source set to \"{1}\".", rank, ipAddress);

                sourceIpAddressString = ipAddress;

                // interpret the string as an IP address
                if (string.IsNullOrEmpty(sourceIpAddressString))
                {
                    // no source
                    sourceIpAddress = null;
                }
                else
                {
                    try
                    {
                        sourceIpAddress = IPAddress.Parse(sourceIpAddressString);
                    }
                    catch (FormatException)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "Invalid sender IP address string \"{0}\".", sourceIpAddressString);

                        sourceIpAddress = null;
                    }
                }

                // The flag is set before waking the thread so that on waking it closes the old
                // client and restarts the attempt count at zero.
                resynchronize = true;

                // make certain receive thread is awake
                wakeEvent.Set();
            }
        }

        /// <summary>
        /// If not already done, attempt to create a UDP client
        /// for receiving meter data from DSP.
        /// </summary>
        /// <param name="attempt">The attempt number, used to control the amount of logging.</param>
        private void TryCreateUdpClient(int attempt)
        {
            // With no parsed source address nothing is attempted and udpClient stays null, so the
            // caller goes back to waiting.
            if (sourceIpAddress != null)
            {
                // To avoid filling up the log file, only attempt to do logging
                // on the first 10 attempts, then every 10th attempt until we exceed
                // 100, then every 100th attempt until we exceed 1000,
                // then every 1000th attempt after.
                bool generateLog = (attempt < 10) ||
                    ((attempt < 100) && ((attempt % 10) == 0)) ||
                    ((attempt < 1000) && ((attempt % 100) == 0)) ||
                    ((attempt % 1000) == 0);

                if (generateLog)
                {
                    PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "Attempt {0} to enable {1} receive of meter data from {2}.",
                        attempt, rank, sourceIpAddress);
                }

                UdpClient client = null;
                try
                {
                    IPEndPoint localEndPoint;
                    // The dictionary lookup fails only for a rank other than Primary or Backup.
                    if (localEndPoints.TryGetValue(rank, out localEndPoint))
                    {
                        client = new
                            UdpClient(localEndPoint);

                        // The client is connected to the DSP address given as the meter data
                        // source; port 0 is passed because only the address is configured.
                        client.Connect(sourceIpAddress, 0);

                        // LAB 7258  Timeout at 1 second (ReceiveTimeout and ReceiveBufferSize).
                        client.Client.ReceiveTimeout = 1000;
                        client.Client.ReceiveBufferSize = ReceiveBufferSize;
                             

                        // udpClient is assigned only after all setup has succeeded, so a
                        // SocketException thrown earlier leaves it null and the next attempt
                        // starts over.
                        udpClient = client;

                        PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "{0} ({1})" +
                            " configured to receive meter data from {2} (on attempt {3}).", rank, localEndPoint, sourceIpAddress, attempt);
                    }
                    else
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Failed to find IPEndPoint for {0}.", rank);
                    }
                }
                catch (SocketException ex)
                {
                    if (client != null && client != udpClient)
                    {
                        client.Close();
                    }

                    if (generateLog)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "Failed to create and connect UDP client: {0}", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Remove the meter data listener.
        /// </summary>
        private void CloseUdpClient()
        {
            try
            {
                if (udpClient != null)
                {
                    PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0,
                        "Stopping receive of {0} meter data.", rank);
                    udpClient.Close();
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to Close UdpClient {0}.", ex);
            }
            // The field is cleared even if Close throws, so the receive loop always tries to
            // create a new client afterwards.
            udpClient = null;
        }

        /// <summary>
        /// Processing entry point for meter data receive thread.
        /// </summary>
        private void ReceiveThreadProc()
        {
            Utils.StoreEventArgsStubLoader.QuoteOptions();

            int attempt = 0;
            while (true)
            {
                try
                {
                    // Both a new source address and an unexpected receive error end up here: the
                    // socket is closed and the back-off logging starts again from attempt 1.
                    if (resynchronize)
                    {
                        resynchronize = false;

                        CloseUdpClient();

                        attempt = 0;
                    }

                    if (udpClient != null)
                    {
                        IPEndPoint endPoint = null;
                        // This blocks for at most the one-second receive timeout; each received
                        // datagram is passed on whole, with no size limit of its own.
                        byte[] clientdata = udpClient.Receive(ref endPoint);

                        forwarder.OnMeterDataReceived(rank, clientdata);
                    }
                    else
                    {
                        ++attempt;
                        TryCreateUdpClient(attempt);

                        if (udpClient == null)
                        {
                            // Retries every 4 seconds, or at once when SetMeterSourceIpAddress
                            // signals the wake event.
                            wakeEvent.WaitOne(4000);
                        }
                        else
                        {
                            PRIRORA.Severity.SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "Listening for {0} meter data from {1}.",
                                    rank, sourceIpAddressString);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Error 10060 is the receive timeout (LAB 7258  Timeout at 1 second), which is expected.
                    SocketException socketException = ex as SocketException;

                    // 10060 is the Winsock timeout code. Every other exception, including
                    // non-socket ones, forces the client to be recreated on the next pass.
                    if ((socketException == null) ||
                        (socketException.ErrorCode != 10060))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "Exception when receiving/transmitting: {0}", ex);

                        resynchronize = true;
                    }
                }
            }
        }
    }
}
