/*
 * Receives UDP meter data for one source on a fixed local port, accepts datagrams only from a
 * configured sender address, and hands each datagram to a MeterDataForwarder. The constructor
 * starts a background thread running ForwardMessages, which loops until shutdown: it creates and
 * connects a socket when none exists, blocks in Receive with a one-second timeout, and passes each
 * datagram on. SetSender is called from other threads; it parses the new address, sets
 * FilterChanged and signals StartTimer, so the loop drops the current socket and builds one with
 * the new filter. Until a valid sender is set, no socket is created and the loop waits up to four
 * seconds between tries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NetworkDatabase.Config;
using PRIRORA.UtilsLib;
using PRIRORA.EnvConfigLib;
using PRIRORA.Severity;

namespace MeterDataManager
{
    /// <summary>
    /// Listens for meter DSP data on the station LAN, forwards to other subscribers on station LAN.
    /// </summary>
    class MeterDataDspListener
    {
        #region Private members
        private static readonly SeverityTraceSource TraceSourceSeverity =
            new SeverityTraceSource("MeterDataDspListener", SourceLevels.Information);
        /// <summary>
        /// Source selects the local endpoint in IpArray and is passed to the forwarder with every
        /// datagram.
        /// </summary>
        private readonly ForwardedMeterSource Source;
        private readonly MeterDataForwarder Forwarder;
        /// <summary>
        /// Null means not listening; only the listener thread assigns or clears it, through
        /// CreateMyUdpClientWithFilter and DestorySocket.
        /// </summary>
        private UdpClient MyUdpClient = null;
        private const int ReceiverBuffSize = 64 * 1024;
        /// <summary>
        /// Local bind endpoints per source, all on IPAddress.Any, so only the port differs; a
        /// source missing from this table is logged as an error on each attempt and never gets a
        /// socket.
        /// </summary>
        private static readonly Dictionary<ForwardedMeterSource, IPEndPoint> IpArray =
            new Dictionary<ForwardedMeterSource, IPEndPoint>() {
                { ForwardedMeterSource.DspPrimary, new IPEndPoint(IPAddress.Any, 15850) } , 
                { ForwardedMeterSource.DspSecondary, new IPEndPoint(IPAddress.Any, 15851) },
                { ForwardedMeterSource.DawControl, new IPEndPoint(IPAddress.Any, 15863) }
            };
        private string m_sender;
        /// <summary>
        /// Null both when no sender is set and when the sender string failed to parse; in either
        /// case no socket is created.
        /// </summary>
        private IPAddress AddressForSender = null;
        /// <summary>
        /// Set by SetSender and by the loop's error handler, and cleared only by the listener
        /// thread when it tears the socket down.
        /// </summary>
        private bool FilterChanged = false;
        /// <summary>
        /// Wakes the listener early from its four-second retry wait when the sender changes.
        /// </summary>
        readonly AutoResetEvent StartTimer = new AutoResetEvent(false);
        #endregion

        #region Public properties
        public string Sender
        {
            get { return m_sender; }
        }
        #endregion

        #region Constructors
        public MeterDataDspListener(ForwardedMeterSource source, MeterDataForwarder forwarder)
        {
            Source = source;
            Forwarder = forwarder;
            // Source and Forwarder are assigned before the thread starts, so ForwardMessages sees
            // them; being a background thread, it does not keep the process alive.
            Thread oThread = new Thread(ForwardMessages) { IsBackground = true, Name = "Meter Data " + source + " DSP Listener Receive Thread" };
            oThread.Start();
            ThreadManager.Add(oThread);
        }
        #endregion

        #region Public methods
        public void SetSender(string sender)
        {
            // Repeating the current value is ignored and does not restart the socket; two nulls
            // compare equal here.
            if (!String.Equals(sender, m_sender))
            {
                TraceSourceSeverity.TraceEvent(TraceEventType.Information, 0,
                    "{0} Meter data source set to \"{1}\".", Source, sender);
                m_sender = sender;
                if (String.IsNullOrEmpty(m_sender))
                {
                    AddressForSender = null;
                }
                else
                {
                    try
                    {
                        AddressForSender = IPAddress.Parse(m_sender);
                    }
                    catch (FormatException)
                    {
                        TraceSourceSeverity.TraceEvent(TraceEventType.Error, 0,
                        "Invalid sender IP address string \"{0}\".", m_sender);
                        // An unparsable string is treated like no sender, so the listener stays
                        // idle until a valid address arrives.
                        AddressForSender = null;
                    }
                }
                // The flag is set before the signal, so a loop woken from its wait already sees
                // FilterChanged and discards the old socket before retrying.
                FilterChanged = true;
                StartTimer.Set();
            }
        }
        #endregion

        #region Private methods
        private void CreateMyUdpClientWithFilter(int attempt)
        {
            if (null != AddressForSender)
            {
                // Attempts that ExpBackoffThrottler.ShouldThrottle selects produce no attempt or
                // failure logs, which keeps repeated failures quiet; the success message is always
                // logged.
                bool log = !ExpBackoffThrottler.ShouldThrottle(attempt);
                if (log)
                {
                    TraceSourceSeverity.TraceEvent(TraceEventType.Information, 0,
                        "Attempt {0} to enable {1} receive of meter data from {2}.", attempt, Source, AddressForSender);
                }
                try
                {
                    IPEndPoint ipEndPoint;
                    if (IpArray.TryGetValue(Source, out ipEndPoint))
                    {
                        // Binding the fixed port throws SocketException if the port is taken; that
                        // is caught below and leaves MyUdpClient null, so the loop retries.
                        UdpClient oUdpClient = new UdpClient(ipEndPoint);
                        try
                        {
                            // Connecting the UDP socket to the sender restricts which datagrams
                            // Receive returns to that remote address.
                            oUdpClient.Connect(AddressForSender, 0);
                            // The one-second timeout returns control to the loop so it can check
                            // FilterChanged and shutdown; an expiry surfaces as SocketException
                            // 10060, which the loop ignores.
                            oUdpClient.Client.ReceiveTimeout = 1000;
                            oUdpClient.Client.ReceiveBufferSize = ReceiverBuffSize;
                        }
                        catch
                        {
                            // Closing before rethrowing releases the bound port for the next
                            // attempt.
                            oUdpClient.Close();
                            throw;
                        }
                        // Assigned only after full configuration, so the loop never receives on a
                        // half-configured socket.
                        MyUdpClient = oUdpClient;
                        TraceSourceSeverity.TraceEvent(TraceEventType.Information, 0,
                            "{0} ({1}) configured to receive meter data from {2} (on attempt {3}).",
                            Source, ipEndPoint, AddressForSender, attempt);
                    }
                    else
                    {
                        TraceSourceSeverity.TraceEvent(TraceEventType.Error, 0,
                        "Failed to find IPEndPoint for {0}.", Source);
                    }
                }
                catch (SocketException ex)
                {
                    if (log)
                    {
                        TraceSourceSeverity.TraceEvent(TraceEventType.Error, 0,
                            "Failed to create and connect UDP client: {0}", ex.Message);
                    }
                }
            }
        }
        private void DestorySocket()
        {
            try
            {
                if (null != MyUdpClient)
                {
                    TraceSourceSeverity.TraceEvent(TraceEventType.Information, 0,
                        "Stopping receive of {0} meter data.", Source);
                    MyUdpClient.Close();
                }
            }
            catch (Exception ex)
            {
                TraceSourceSeverity.TraceEvent(TraceEventType.Error, 0,
                    "Failed to Close UdpClient {0}.", ex);
            }
            // Cleared even when Close threw, so the loop always builds a fresh socket next.
            MyUdpClient = null;
        }
        /// <summary>
        /// This is the Listener thread routine.
        /// </summary>
        private void ForwardMessages()
        {
            // Notify ThreadManager that this thread has started.
            ThreadManager.Add();

            // Counts consecutive creation attempts; reset on each filter change, so the first try
            // with a new sender is attempt 1.
            int iAttempt = 0;
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                    // If new sender received, or if any other change, create new UDP client with filter on sender.
                    if (FilterChanged)
                    {
                        // Cleared before teardown, so a SetSender call arriving meanwhile sets it
                        // again and causes another rebuild.
                        FilterChanged = false;
                        DestorySocket();
                        iAttempt = 0;
                    }

                    // If current instance of UDP client is filtering by sender, and address of the sender is known, process incoming data.
                    if (null != MyUdpClient)
                    {
                        IPEndPoint endpoint = null;
                        byte[] bytes = MyUdpClient.Receive(ref endpoint);
                        // Runs synchronously on this thread, so slow processing delays the next
                        // Receive.
                        Forwarder.ProcessIncomingMeterData(Source, bytes);
                    }
                    else
                    {
                        // Create and configure UDP client to filter by sender, and attempt to connect.
                        iAttempt++;
                        CreateMyUdpClientWithFilter(iAttempt);

                        // If client is still null, wait for signaling event before trying again.
                        if (null == MyUdpClient)
                        {
                            // Returns early when SetSender signals; otherwise, for example with no
                            // sender set, the next attempt comes four seconds later.
                            StartTimer.WaitOne(4 * 1000);
                        }
                        else
                        {
                            TraceSourceSeverity.TraceEvent(TraceEventType.Information, 0,
                            "Listening for {0} meter data from {1}.", Source, m_sender);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    SocketException sockE = ex as SocketException;
                    // Timeouts are normal when no data arrives; any other exception, including one
                    // from the forwarder, is logged and forces the socket to be rebuilt on the
                    // next pass.
                    if (null == sockE || sockE.ErrorCode != 10060/*WSAETIMEDOUT*/)
                    {
                        TraceSourceSeverity.TraceEvent(TraceEventType.Error, 0,
                                    "Exception when receiving/transmitting: {0}", ex);
                        // Force client reconnect.
                        FilterChanged = true;
                    }
                }
            }
        }
        #endregion
    }
}
