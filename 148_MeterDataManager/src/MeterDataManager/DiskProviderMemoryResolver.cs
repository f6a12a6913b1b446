/*
 * Receives UDP datagrams for one meter data source on a dedicated background thread and passes
 * each to MeterDataForwarder.ProcessIncomingMeterData. The local port comes from a static table
 * keyed by source, and the expected sender's address is set through ViewPartition, which flags the
 * loop to rebuild its socket and wakes it. ReceiveLoop runs until shutdown, and each pass either
 * rebuilds the socket, tries to create one, or blocks in Receive for up to one second. Receive
 * timeouts are ignored. Any other exception is logged and triggers a rebuild.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
    /// <summary>
    /// Receives meter data from the protocol handler (typically the DSP) over UDP.
    /// </summary>
    internal class DiskProviderMemoryResolver
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MeterDataDspListener", System.Diagnostics.SourceLevels.Information);

        // Maps which port to listen on for each meter data source.
        private static readonly System.Collections.Generic.Dictionary<ForwardedMeterSource, IPEndPoint> s_meterDataSourceLocalEndpoint = new System.Collections.Generic.Dictionary<ForwardedMeterSource, IPEndPoint>
        {
            { ForwardedMeterSource.DspPrimary, new IPEndPoint(IPAddress.Any, 15850) },
            { ForwardedMeterSource.DspSecondary, new IPEndPoint(IPAddress.Any, 15851) },
            { ForwardedMeterSource.DawControl, new IPEndPoint(IPAddress.Any, 15863) },
        };

        /// <summary>
        /// Auto-reset, so one Set from ViewPartition wakes exactly one 4-second wait in ReceiveLoop
        /// early, then rearms.
        /// </summary>
        private readonly AutoResetEvent _senderIpInitialized = new AutoResetEvent(false);
        private readonly ForwardedMeterSource _meterDataSource;
        private readonly MeterDataForwarder _meterDataForwarder;
        private UdpClient _receiveClient;
        private const int RECEIVE_BUFFER_SIZE = 65536;
        private string _sendersIpString;
        private IPAddress _sendersIpAddress;
        /// <summary>
        /// Written by the caller of ViewPartition or by the loop's catch block, and read and
        /// cleared only by the receive thread.
        /// </summary>
        private bool _restartReceive;

        public DiskProviderMemoryResolver(ForwardedMeterSource meterDataSource, MeterDataForwarder meterDataForwarder)
        {
            _meterDataSource = meterDataSource;
            _meterDataForwarder = meterDataForwarder;

            System.Threading.Thread receiveThread = new System.Threading.Thread(ReceiveLoop) { IsBackground = true, Name = "Meter Data " + meterDataSource + " DSP Listener Receive Thread" };
            receiveThread.Start();
            ThreadManager.Add(receiveThread);
        }

        public string DisableRegistry
        {
            // Returns the string as last given, even when it failed to parse.
            get { return _sendersIpString; }
        }

        public void ViewPartition(string ipAddress)
        {
            // Passing the current string again is a no-op, so the live socket is not dropped. Two
            // nulls also compare equal here.
            if (string.Equals(ipAddress, _sendersIpString)) return;

            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} Meter data source set to \"{1}\".", _meterDataSource, ipAddress);

            _sendersIpString = ipAddress;
            // A null or empty string clears the address. StartReceive then does nothing, and the
            // loop idles in 4-second waits.
            if (string.IsNullOrEmpty(_sendersIpString))
            {
                _sendersIpAddress = null;
            }
            else
            {
                try
                {
                    _sendersIpAddress = IPAddress.Parse(_sendersIpString);
                }
                catch (FormatException)
                {
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Invalid sender IP address string \"{0}\".", _sendersIpString);
                    // An unparsable string is kept in _sendersIpString but leaves no address,
                    // which has the same effect as clearing it.
                    _sendersIpAddress = null;
                }
            }

            _restartReceive = true;
            _senderIpInitialized.Set();
        }

        private void StartReceive(int attempt)
        {
            if (_sendersIpAddress != null)
            {
                // On throttled attempts the attempt and failure messages are suppressed, but the
                // success message is still logged.
                bool traceErrors = !ExpBackoffThrottler.ShouldThrottle(attempt);
                if (traceErrors)
                {
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Attempt {0} to enable {1} receive of meter data from {2}.", attempt, _meterDataSource, _sendersIpAddress);
                }
                try
                {
                    IPEndPoint localEndpoint;
                    if (s_meterDataSourceLocalEndpoint.TryGetValue(_meterDataSource, out localEndpoint))
                    {
                        // Binding throws a SocketException if the port is in use. The catch below
                        // only logs it, and the loop retries on a later pass.
                        UdpClient receiveClient = new UdpClient(localEndpoint);
                        try
                        {
                            receiveClient.Connect(_sendersIpAddress, 0);
                            // The one-second timeout makes Receive return control regularly, so
                            // the loop can notice shutdown or a restart request.
                            receiveClient.Client.ReceiveTimeout = 1000;
                            receiveClient.Client.ReceiveBufferSize = RECEIVE_BUFFER_SIZE;
                        }
                        catch
                        {
                            // Releases the bound port before rethrowing, so the retry does not
                            // find the port still held by a half-configured client.
                            receiveClient.Close();
                            throw;
                        }
                        // Assigned only after full configuration, because a non-null
                        // _receiveClient is what makes the loop start calling Receive.
                        _receiveClient = receiveClient;
                        traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} ({1}) configured to receive meter data from {2} (on attempt {3}).", _meterDataSource, localEndpoint, _sendersIpAddress, attempt);
                    }
                    else
                    {
                        traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find IPEndPoint for {0}.", _meterDataSource);
                    }
                }
                catch (SocketException ex)
                {
                    if (traceErrors)
                    {
                        traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to create and connect UDP client: {0}", ex.Message);
                    }
                }
            }
        }

        private void StopReceive()
        {
            try
            {
                if (_receiveClient != null)
                {
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Stopping receive of {0} meter data.", _meterDataSource);
                    _receiveClient.Close();
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to Close UdpClient {0}.", ex);
            }
            // Cleared even if Close threw, so the next pass always builds a fresh client.
            _receiveClient = null;
        }

        private void ReceiveLoop()
        {
            ThreadManager.Add();

            int attempt = 0;

            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                    if (_restartReceive)
                    {
                        _restartReceive = false;
                        StopReceive();
                        // Restarting the count makes the first attempts against a new sender count
                        // up from 1 again.
                        attempt = 0;
                    }

                    if (_receiveClient != null)
                    {
                        IPEndPoint senderEndPoint = null;
                        byte[] data = _receiveClient.Receive(ref senderEndPoint);
                        _meterDataForwarder.ProcessIncomingMeterData(_meterDataSource, data);
                    }
                    else
                    {
                        // The count rises by one for each failed start since the last restart, for
                        // example 1, 2, 3 with up to 4 s between them.
                        attempt++;
                        StartReceive(attempt);
                        if (_receiveClient == null)
                        {
                            _senderIpInitialized.WaitOne(4000);
                        }
                        else
                        {
                            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Listening for {0} meter data from {1}.", _meterDataSource, _sendersIpString);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SocketException socketEx = ex as System.Net.Sockets.SocketException;
                    // Each second without data raises the timeout and is swallowed to keep the
                    // socket. Any other error, including one thrown by ProcessIncomingMeterData,
                    // rebuilds the socket on the next pass.
                    if (socketEx == null || socketEx.ErrorCode != 10060 /*WSAETIMEDOUT*/)
                    {
                        traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Exception when receiving/transmitting: {0}", ex);
                        _restartReceive = true;
                    }
                }
            }
        }
    }
}
