/*
 * Receives meter data as UDP datagrams on a fixed local port chosen by the network rank and passes
 * each datagram's bytes to the forwarder. A background thread started by the constructor runs
 * BuildImage until application shutdown, creating a client for the configured sender, receiving,
 * and recreating the client after errors. EnableAspect runs on another thread and shares
 * sourceString, sourceIP, restart and autoEvent with the loop. It sets the new sender, raises
 * restart and signals the event so that the loop closes the current client and reconnects without
 * waiting out its four-second pause.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MeterDataManager {
    class ActivatorResolverBuilderType {
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MeterDataDspListener", SourceLevels.Error, true, false);
        /// <summary>
        /// Maps each rank to its local listening port on all interfaces; a rank missing here never
        /// gets a client.
        /// </summary>
        static readonly Dictionary<NetworkRank, IPEndPoint> localEndPoints = new Dictionary<NetworkRank, IPEndPoint>() {
            { NetworkRank.FirstSocket, new IPEndPoint(IPAddress.Any, 15850) },
            { NetworkRank.SecondSocket, new IPEndPoint(IPAddress.Any, 15851) }
        };

        const int BufferSize = 65536;

        readonly NetworkRank socket;
        readonly MeterDataForwarder forwarder;

        UdpClient udpClient;
        string sourceString;
        IPAddress sourceIP;
        bool restart;

        readonly AutoResetEvent autoEvent = new AutoResetEvent(false);

        public ActivatorResolverBuilderType(NetworkRank socket, MeterDataForwarder forwarder) {
            this.socket = socket;
            this.forwarder = forwarder;

            var thread = new Thread(BuildImage) {
                IsBackground = true,
                Name = string.Format("Meter Data {0} DSP Listener Receive Thread", socket)
            };
            thread.Start();
            ThreadManager.Add(thread);
        }

        public string SearchStream {
            get { return sourceString; }
        }

        /// <summary>
        /// Does nothing when the string is unchanged, so repeated calls with the same source keep
        /// the running client; null or empty, or an unparsable address, leaves sourceIP null, which
        /// stops reception until a valid address arrives.
        /// </summary>
        public void EnableAspect(string sourceString) {
            if (!string.Equals(sourceString, this.sourceString)) {
                SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "{0} Meter data source set to \"{1}\".", socket, sourceString);
                this.sourceString = sourceString;

                if (string.IsNullOrEmpty(this.sourceString))
                    sourceIP = null;
                else {
                    try {
                        sourceIP = IPAddress.Parse(this.sourceString);
                    } catch (FormatException) {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Invalid sender IP address string \"{0}\".", this.sourceString);
                        sourceIP = null;
                    }
                }

                restart = true;
                // Wakes the receive thread if it is in its timed wait, so the change takes effect
                // at once.
                autoEvent.Set();
            }
        }

        /// <summary>
        /// Tries once to build a client bound to the rank's local port and tied to sourceIP; on
        /// success it stores it in udpClient, otherwise udpClient stays null and the caller retries
        /// later.
        /// </summary>
        void DeleteClient(int attemptNumber) {
            if (sourceIP != null) {
                // Throttles logging: attempts 1–9, then every tenth up to 90, every hundredth up
                // to 900, then every thousandth; for example 40 and 300 are logged, 250 is not.
                bool firstEightTries = attemptNumber < 10 || (attemptNumber < 100 && attemptNumber % 10 == 0) || (attemptNumber < 1000 && attemptNumber % 100 == 0) || (attemptNumber % 1000 == 0);
                if (firstEightTries)
                    SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "Attempt {0} to enable {1} receive of meter data from {2}.", attemptNumber, socket, sourceIP);
                try {
                    IPEndPoint local;
                    if (localEndPoints.TryGetValue(socket, out local)) {
                        var candidate = new UdpClient(local);
                        try {
                            candidate.Connect(sourceIP, 0);
                            // One-second timeout makes Receive throw a timed-out SocketException,
                            // which lets the loop recheck restart and shutdown instead of blocking
                            // forever.
                            candidate.Client.ReceiveTimeout = 1000;
                            candidate.Client.ReceiveBufferSize = BufferSize;
                        } catch {
                            // Closes the half-configured client before rethrowing so the local
                            // port is not left held.
                            candidate.Close();
                            throw;
                        }
                        udpClient = candidate;
                        SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "{0} ({1}) configured to receive meter data from {2} (on attempt {3}).", socket, local, sourceIP, attemptNumber);
                    } else {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find IPEndPoint for {0}.", socket);
                    }
                } catch (SocketException exception) {
                    if (firstEightTries)
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to create and connect UDP client: {0}", exception.Message);
                }

            }
        }

        void DeleteFunction() {
            try {
                if (udpClient != null) {
                    SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "Stopping receive of {0} meter data.", socket);
                    udpClient.Close();
                }
            } catch (Exception exception) {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to Close UdpClient {0}.", exception);
            }
            // Cleared even if Close threw, so the loop treats the client as gone and builds a new
            // one.
            udpClient = null;
        }

        void BuildImage() {
            ThreadManager.Add();
            int attemptNumber = 0;
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown) {
                try {
                    if (restart) {
                        restart = false;
                        DeleteFunction();
                        // Resets the count so log throttling starts again from attempt 1 for the
                        // new source.
                        attemptNumber = 0;
                    }

                    if (udpClient != null) {
                        IPEndPoint any = null;
                        var bytes = udpClient.Receive(ref any);
                        forwarder.ProcessIncomingMeterData(socket, bytes);
                    } else {
                        attemptNumber++;
                        DeleteClient(attemptNumber);
                        if (udpClient == null)
                            autoEvent.WaitOne(4000);
                        else
                            SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "Listening for {0} meter data from {1}.", socket, sourceString);
                    }
                } catch (Exception exception) {
                    var socketException = exception as SocketException;
                    // 10060 is the receive timeout, the normal idle case, so it is ignored; any
                    // other error forces the client to be closed and recreated.
                    if (socketException == null || socketException.ErrorCode != 10060) {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Exception when receiving/transmitting: {0}", exception);
                        restart = true;
                    }
                }
            }
        }
    }
}
