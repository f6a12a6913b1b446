/*
 * Receives UDP meter data from one configured sender on one DSP network, and passes each datagram
 * to the owning DomainSetServerLayout's SortReference. The constructor starts a background
 * ReceiveLoop thread, which owns the UdpClient. GenerateDockingPane, called from another thread,
 * only stores the new sender, sets _mRestartRequired and signals _mSettingsChanged. The loop sees
 * that flag, closes the socket and keeps calling TryStartReceive until a socket opens. Receives
 * time out after one second, so a changed sender takes effect soon even while data keeps arriving
 * or none arrives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Options;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
    /// <summary>
    /// Class to manage receiving meter data on a single DSP network. If there are redundant networks there
    /// will be an instance of this class for each network.
    /// </summary>
    internal class MethodDictionaryServerLayout
    {
        #region Constant and Static Variables

        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("MeterDataDspListener", SourceLevels.Error);

        /// <summary>
        /// Each rank binds its own local port on any interface; a rank missing from this map is
        /// logged as a warning on each attempt and never receives.
        /// </summary>
        private static readonly Dictionary<NetworkRank, IPEndPoint> IpEndPoints = new Dictionary<NetworkRank, IPEndPoint>
        {
            { NetworkRank.Primary, new IPEndPoint(IPAddress.Any, 15850) },
            { NetworkRank.Secondary, new IPEndPoint(IPAddress.Any, 15851) }
        };

        #endregion

        #region Private Fields

        private readonly NetworkRank _mNetworkRank;
        private readonly AutoResetEvent _mSettingsChanged = new AutoResetEvent(false);
        private readonly DomainSetServerLayout _mMeterDataManager;
        private UdpClient _mUdpClient;
        private string _mMeterDataSender;
        private IPAddress _mSenderAddress;
        private bool _mRestartRequired;

        #endregion

        #region Constructors

        /// <summary>
        /// The receive thread starts before the constructor returns, so receiving may begin at
        /// once; until a sender is set, the thread only waits.
        /// </summary>
        public MethodDictionaryServerLayout(NetworkRank networkRank, DomainSetServerLayout meterDataManager)
        {
            _mNetworkRank = networkRank;
            _mMeterDataManager = meterDataManager;
            Thread receiveThread = new Thread(ReceiveLoop)
            {
                IsBackground = true,
                Name = $"Meter Data {networkRank} DSP Listener Receive Thread"
            };
            receiveThread.Start();
            ToolbarEventArgsServerLayout.UncheckMethod(receiveThread);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the sender string exactly as last set, even if it failed to parse as an IP
        /// address.
        /// </summary>
        public string UncheckMethod => _mMeterDataSender;

        #endregion

        #region Public Methods

        /// <summary>
        /// Does nothing when the value equals the current one (string.Equals also compares nulls).
        /// A null, empty or unparsable address leaves _mSenderAddress null, so after the restart
        /// the loop stops receiving and does not reopen a socket.
        /// </summary>
        public void GenerateDockingPane(string meterDataSender)
        {
            if (!string.Equals(meterDataSender, _mMeterDataSender))
            {
                SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0,
                                       "{0} Meter data source set to \"{1}\".", _mNetworkRank,
                                       meterDataSender);
                _mMeterDataSender = meterDataSender;
                if (string.IsNullOrEmpty(_mMeterDataSender))
                {
                    _mSenderAddress = null;
                }
                else
                {
                    try
                    {
                        _mSenderAddress = IPAddress.Parse(_mMeterDataSender);
                    }
                    catch (FormatException)
                    {
                        TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                               "Invalid sender IP address string \"{0}\".",
                                               _mMeterDataSender);
                        _mSenderAddress = null;
                    }
                }
                // The flag is set before the event, so a loop woken from WaitOne finds the restart
                // request already set.
                _mRestartRequired = true;
                _mSettingsChanged.Set();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Tries once to bind the rank's port and connect to the sender. On success it stores the
        /// client in _mUdpClient; on a SocketException it leaves _mUdpClient null, so the loop
        /// retries later.
        /// </summary>
        private void TryStartReceive(int attempt)
        {
            if (_mSenderAddress != null)
            {
                // Traces attempts 1 to 9, then every 10th up to 90, every 100th up to 900, and
                // every 1000th after that. For example, attempt 250 is silent and attempt 300 is
                // traced.
                bool tracing = attempt < 10 || (attempt < 100 && attempt % 10 == 0) ||
                               (attempt < 1000 && attempt % 100 == 0) || attempt % 1000 == 0;
                if (tracing)
                {
                    SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0,
                                           "Attempt {0} to enable {1} receive of meter data from {2}.",
                                           attempt, _mNetworkRank, _mSenderAddress);
                }
                try
                {
                    IPEndPoint endPoint;
                    if (IpEndPoints.TryGetValue(_mNetworkRank, out endPoint))
                    {
                        UdpClient udpClient = new UdpClient(endPoint);
                        try
                        {
                            udpClient.Connect(_mSenderAddress, 0);
                        }
                        catch
                        {
                            // Closes the new client before rethrowing, so its bound port is
                            // released for the next attempt.
                            udpClient.Close();
                            throw;
                        }
                        // Receive calls now throw a timeout after 1000 ms without data, which
                        // returns control to ReceiveLoop so it can check _mRestartRequired.
                        udpClient.Client.ReceiveTimeout = 1000;
                        _mUdpClient = udpClient;
                        SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0,
                                               "{0} ({1}) configured to receive meter data from {2} (on attempt {3}).",
                                               _mNetworkRank, endPoint, _mSenderAddress, attempt);
                    }
                    else
                    {
                        TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                               "Failed to find IPEndPoint for {0}.",
                                               _mNetworkRank);
                    }
                }
                catch (SocketException socketException)
                {
                    if (tracing)
                    {
                        TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                               "Failed to create and connect UDP client: {0}",
                                               socketException.Message);
                    }
                    /* Do nothing - we'll wait long enough */
                    /* for the next attempt so we don't spam the CPU */
                }
            }
        }

        /// <summary>
        /// Sets _mUdpClient to null even when Close throws, so the loop always goes on to
        /// reconnect.
        /// </summary>
        private void StopReceive()
        {
            try
            {
                if (_mUdpClient != null)
                {
                    SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0,
                                           "Stopping receive of {0} meter data.",
                                           _mNetworkRank);
                    _mUdpClient.Close();
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                       "Failed to Close UdpClient {0}.", ex);
            }
            _mUdpClient = null;
        }

        private void ReceiveLoop()
        {
            ToolbarEventArgsServerLayout.UncheckMethod();
            int attempt = 0;
            while (true)
            {
                try
                {
                    if (_mRestartRequired)
                    {
                        _mRestartRequired = false;
                        StopReceive();
                        // Resetting attempt makes the trace throttle start again from the first
                        // attempt after each restart.
                        attempt = 0;
                    }
                    if (_mUdpClient != null)
                    {
                        IPEndPoint remoteEndPoint = null;
                        byte[] data = _mUdpClient.Receive(ref remoteEndPoint);
                        _mMeterDataManager.SortReference(_mNetworkRank, data);
                    }
                    else
                    {
                        attempt++;
                        TryStartReceive(attempt);
                        if (_mUdpClient == null)
                        {
                            // When no socket could be opened, waits up to 4 seconds; a
                            // GenerateDockingPane call ends the wait early through
                            // _mSettingsChanged.
                            _mSettingsChanged.WaitOne(4000);
                        }
                        else
                        {
                            SeverityTraces.SystemEventAlwaysTrace.TraceEvent(TraceEventType.Information, 0,
                                                   "Listening for {0} meter data from {1}.",
                                                   _mNetworkRank, _mMeterDataSender);
                        }
                    }
                }
                catch (Exception ex)
                {
                    /* Swallow the timed out exception */
                    SocketException sockEx = ex as SocketException;
                    // 10060 is the Winsock timeout error raised by the 1000 ms ReceiveTimeout. Any
                    // other exception is logged and forces a restart, which closes the socket and
                    // reconnects.
                    if (sockEx == null || sockEx.ErrorCode != 10060)
                    {
                        TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                               "Exception when receiving/transmitting: {0}", ex);
                        _mRestartRequired = true;
                    }
                }
            }
        }

        #endregion
    }
}
