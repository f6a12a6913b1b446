/*
 * Sends datagrams to one fixed address and port through a connected UdpClient and watches whether
 * the sends are succeeding. ForwardData starts an asynchronous send, and its callback records the
 * tick time of each send that wrote bytes. A one-shot timer, first due 30 seconds after
 * construction and then rearmed every 5 seconds, compares that time with a 5 second limit and logs
 * only when the state flips between sending and not sending. Close clears the client and timer
 * fields before releasing them, which stops further sends and stops the timer being rearmed.
 */
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PRIRORA.MeterDataManager
{
    /// <summary>
    /// Class for UDP client to be used for forwarding UDP datagrams to a specified endpoint.
    /// </summary>
    class UdpDataForwarder
    {
        #region Constructor

        public UdpDataForwarder(String endpointAddress, Int32 endpointPort)
        {
            // IPAddress.Parse is outside the try, so a malformed address string throws from the
            // constructor. Socket setup failures are only logged and leave the forwarder without a
            // usable client.
            m_endpoint = new IPEndPoint(IPAddress.Parse(endpointAddress), endpointPort);

            try
            {
                m_udpClient = new UdpClient();
                m_udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Connecting a UDP socket only sets the default destination, so later sends need
                // no address and Client.Connected becomes true without any packet exchange.
                m_udpClient.Connect(m_endpoint);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "UdpDataForwarder exception: {0}", e);
            }

            // One-shot timer with an infinite period, so each callback has to rearm it in its
            // finally block.
            m_forwardingActiveCheckTimer = new Timer(CheckFordingOperatingCallback, this, TimeSpan.FromSeconds(TimeBetweenChecks), Timeout.InfiniteTimeSpan);
        }

        #endregion

        #region Destructor / Release

        /// <summary>
        /// The fields are set to null before the objects are closed. A concurrent ForwardData call
        /// or send callback then sees null and skips, and the timer callback's null-conditional
        /// Change no longer rearms the timer.
        /// </summary>
        public void Close()
        {
            try
            {
                if (m_udpClient != null)
                {
                    var udpClient = m_udpClient;
                    m_udpClient = null;
                    udpClient.Close();
                }

                var forwardingActiveCheckTimer = m_forwardingActiveCheckTimer;
                m_forwardingActiveCheckTimer = null;
                forwardingActiveCheckTimer.Dispose();
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Close: Exception {0}", e);
            }
        }

        #endregion

        #region public Methods

        /// <summary>
        /// Returns at once because the datagram is queued with BeginSend, and its outcome is seen
        /// only in ForwardCallback. Nothing is sent while the client is missing or not connected.
        /// Exceptions are logged through a throttler shared by all instances.
        /// </summary>
        public void ForwardData(Byte[] data)
        {
            try
            {
                var udpClient = m_udpClient;
                if (udpClient != null && udpClient.Client.Connected)
                {
                    udpClient.BeginSend(data, data.Length, this.ForwardCallback, this);
                }
            }
            catch (Exception e)
            {
                if (!s_forwardErrorThrottler.ShouldThrottle())
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "SendData: exception {0}", e);
                }
            }
        }

        public void Show()
        {
            Console.WriteLine("{0}: connected={1}", m_udpClient.Client.RemoteEndPoint, m_udpClient.Client.Connected);
        }

        /// <summary>
        /// Shows extra information about the UdpDataForwarder and its connection.
        /// </summary>
        /// <param name="indent">Optional indent applied to returned output</param>
        public void ShowMore(String indent)
        {
            Console.WriteLine(String.Format("{0}Endpoint: {1}", indent, m_endpoint));
            // Zero means no send has completed yet. Otherwise it prints the milliseconds since the
            // last send that wrote bytes.
            Console.WriteLine(indent + "Last successful data send: " + ((m_lastSuccessfulForwardTimeMillisc == 0) ? "Never" : String.Format("{0}ms ago", EnvironmentEx.TickCount64 - m_lastSuccessfulForwardTimeMillisc)));
            Console.WriteLine(indent + "UDP Client:");
            UdpClientHelpers.Show(m_udpClient, indent + "  ");
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Completes the send started by ForwardData, with the instance carried in AsyncState. Only
        /// a positive byte count updates the last successful time that the check timer relies on.
        /// </summary>
        private void ForwardCallback(IAsyncResult ar)
        {
            try
            {
                UdpDataForwarder self = (UdpDataForwarder)ar.AsyncState;
                UdpClient udpClient = self.m_udpClient;
                if (udpClient != null)
                {
                    if (udpClient.EndSend(ar) > 0)
                    {
                        self.m_lastSuccessfulForwardTimeMillisc = EnvironmentEx.TickCount64;
                    }
                }
            }
            catch (Exception e)
            {
                // Error codes are logged only when the exception is itself a SocketException.
                SocketException innerSock = e as SocketException;
                if (!s_forwardErrorThrottler.ShouldThrottle())
                {
                    if (innerSock != null)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: SocketException {0}: {1}", innerSock.ErrorCode, e.Message);
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: {0}", e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// With the limit of 5 seconds the threshold is 5000 ms. If nothing has ever been sent the
        /// stored time is 0, so the elapsed value is the whole tick count and, once that passes
        /// 5000, the not-sending branch is taken. Both flags start false, so the first check always
        /// logs one state, and later checks log only when the state changes.
        /// </summary>
        private void CheckFordingOperatingCallback(Object other)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("MeterDataCheckCallback");

                if (EnvironmentEx.TickCount64 - m_lastSuccessfulForwardTimeMillisc > MaximumTimeSinceLastForward * 1000)
                {
                    if (!m_isNotFowarding)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, String.Format("MeterDataCheckCallback: No meter data being sent to dest {0} {1}",
                           m_endpoint,
                           m_lastSuccessfulForwardTimeMillisc == 0 ? "(Never sent data)" : String.Format("(last sent data {0}ms ago)", EnvironmentEx.TickCount64 - m_lastSuccessfulForwardTimeMillisc)
                           ));
                        m_isNotFowarding = true;
                        m_isFowarding = false;
                    }
                }
                else
                {
                    if (!m_isFowarding)
                    {
                        s_trace.TraceEvent(TraceEventType.Information, 0, String.Format("MeterDataCheckCallback: Meter data now being sent to dest {0} (last sent data {1}ms ago).",
                            m_endpoint,
                            EnvironmentEx.TickCount64 - m_lastSuccessfulForwardTimeMillisc
                            ));
                        m_isFowarding = true;
                        m_isNotFowarding = false;
                    }
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, String.Format("MeterDataCheckCallback: Failed with exception {0}", e));

                // When the process is set to terminate on unhandled exceptions the error is
                // rethrown from the timer thread. Otherwise it is only logged.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                try
                {
                    // Rearms for 5 seconds rather than the 30 second first delay. After Close the
                    // field is null and the timer is not rearmed.
                    m_forwardingActiveCheckTimer?.Change(TimeSpan.FromSeconds(5), Timeout.InfiniteTimeSpan);
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, String.Format("MeterDataCheckCallback: Failed to restart timer with exception {0}", e));

                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                ThreadManager.ClearDebugName();
            }
        }

        #endregion

        #region Private Members

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("UdpDataForwarder", SourceLevels.Information);
        /// <summary>
        /// Static, so send errors from every forwarder count against the same throttle.
        /// </summary>
        private static readonly HotThrottler s_forwardErrorThrottler = new HotThrottler(0.05, 1000, 0.5);

        private UdpClient m_udpClient;
        /// <summary>
        /// Tick count of the last send that wrote bytes, 0 until then. The send completion thread
        /// writes it and the timer callback reads it.
        /// </summary>
        private UInt64 m_lastSuccessfulForwardTimeMillisc = 0;
        private const Int32 MaximumTimeSinceLastForward = 5;
        /// <summary>
        /// Seconds before the first activity check. Only the first delay uses this value.
        /// </summary>
        private const Int32 TimeBetweenChecks = 30;
        private Timer m_forwardingActiveCheckTimer;
        private Boolean m_isNotFowarding = false;
        private Boolean m_isFowarding = false;
        #region Endpoint Information
        private readonly System.Net.IPEndPoint m_endpoint;
        #endregion
        #endregion
    }
}
