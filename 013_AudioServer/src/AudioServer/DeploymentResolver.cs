/*
 * Sends byte buffers as UDP datagrams to a fixed loopback port through one connected UdpClient.
 * Failures while creating the socket or sending are logged and never thrown, and the logging of
 * send failures is rate-limited by a throttler shared by all instances.
 */
using System;
using System.Net;
using System.Net.Sockets;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class DeploymentResolver
    {
        private readonly UdpClient udpClient;
        private static readonly SeverityTraceSource s_trace;
        private static readonly IThrottles s_throttler;

        static DeploymentResolver()
        {
            s_trace = new SeverityTraceSource("DawMeterUdpSender");
            s_throttler = new HotThrottler(0.2, 1000u, 0.5);
        }

        public DeploymentResolver()
        {
            IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Loopback, 15863);

            try
            {
                udpClient = new UdpClient();
                // ReuseAddress is set before Connect, which binds the socket, so the option is in
                // force for that bind.
                udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udpClient.Connect(iPEndPoint);
            }
            catch (Exception e)
            {
                // If the UdpClient constructor itself threw, udpClient stays null, and each later
                // send then fails inside CleanAspect's try and is logged there.
                SocketException socketException = e as SocketException;
                if (socketException != null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DawMeterUdpSender(): SocketException {0}: {1}.", socketException.ErrorCode, e.Message);
                }
                else
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DawMeterUdpSender(): Exception: {0}.", e);
                }
            }
        }

        /// <summary>
        /// Sends the whole buffer as one datagram; a null buffer throws inside the try and is
        /// logged like any other send failure.
        /// </summary>
        public void CleanAspect(byte[] data)
        {
            try
            {
                udpClient.Send(data, data.Length);
            }
            catch (Exception e)
            {
                // The throttler is static, so during a run of failures only some of them are
                // logged, counted across all senders.
                if (!s_throttler.ShouldThrottle())
                {
                    SocketException socketException = e as SocketException;
                    if (socketException != null)
                    {
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SendData(): SocketException {0}: {1}.", socketException.ErrorCode, e.Message);
                    }
                    else
                    {
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SendData(): Exception: {0}.", e);
                    }
                }
            }
        }
    }
}
