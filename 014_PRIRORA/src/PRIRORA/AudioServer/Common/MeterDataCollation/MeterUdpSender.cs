using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.AudioServer.Common.MeterDataCollation
{
    /// <summary>
    /// Implements a UDP sender.  This is used to send meter data back to the DAW plugin.
    /// This class is named "MeterUdpSender" as its original purpose was to support
    /// a DAW plugin for DGM meters. 
    /// </summary>
    public class MeterUdpSender
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MeterUdpSender");
        /// <summary>
        /// Shared by all instances, so SendData errors from every sender count against one
        /// throttle.
        /// </summary>
        private static readonly IThrottles s_traceThrottler = new HotThrottler(0.2, 1000, 0.5);

        private readonly UdpClient m_udpSenderClient;

        public MeterUdpSender(int rxUdpPort)
        {
            // Loopback only: the receiver must be on the same machine.
            IPEndPoint remoteEndpoint = new IPEndPoint(IPAddress.Loopback, rxUdpPort);
            try
            {
                m_udpSenderClient = new UdpClient();
                // ReuseAddress is set before Connect binds the socket.
                m_udpSenderClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Tell other side on how to reply/track us
                m_udpSenderClient.Connect(remoteEndpoint);

            }
            catch (Exception e)
            {
                // If construction fails the error is only logged. m_udpSenderClient may then be
                // null or unconnected, and every send fails into the catch in SendData.
                if (e is SocketException socketException)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "DawMeterUdpSender(): SocketException {0}: {1}.", socketException.ErrorCode, e.Message);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "DawMeterUdpSender(): Exception: {0}.", e);
                }
            }
        }

        public void SendData(byte[] data)
        {
            // Send data back to DAW plugin
            try
            {
                // Connect fixed the default remote, so Send needs no endpoint. Each call sends one
                // datagram.
                m_udpSenderClient.Send(data, data.Length);
            }
            catch (Exception e)
            {
                // Still can throttle trace events
                if (s_traceThrottler.ShouldThrottle() == false)
                {
                    // Socket errors log their error code. Other exceptions log the whole
                    // exception.
                    if (e is SocketException socketException)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "SendData(): SocketException {0}: {1}.", socketException.ErrorCode, e.Message);
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "SendData(): Exception: {0}.", e);
                    }

                }
            }
        }
    }
}
