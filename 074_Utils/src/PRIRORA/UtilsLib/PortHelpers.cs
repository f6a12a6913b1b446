using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Checks on IP port numbers.
    /// </summary>
    public static class PortHelpers
    {
        /// <summary>True for a usable port number: 1 to 65535 (0 means "any port").</summary>
        public static bool PortIsWithinRange(int port)
        {
            return port > IPEndPoint.MinPort && port <= IPEndPoint.MaxPort;
        }

        /// <summary>
        /// True when a UDP socket of this machine already holds the port, so binding it would fail.
        /// </summary>
        public static bool UdpPortIsInUse(int port, TraceSource trace)
        {
            try
            {
                using (var probe = new UdpClient(AddressFamily.InterNetwork))
                {
                    probe.Client.Bind(new IPEndPoint(IPAddress.Any, port));
                }
                return false;
            }
            catch (SocketException e)
            {
                trace?.TraceEvent(TraceEventType.Verbose, 0, "UDP port {0} is in use: {1}", port, e.Message);
                return true;
            }
        }
    }
}
