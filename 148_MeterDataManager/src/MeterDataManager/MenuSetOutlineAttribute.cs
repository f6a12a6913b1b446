/*
 * Sends byte arrays as UDP datagrams to one fixed remote endpoint. The constructor parses the
 * address, creates a UdpClient with address reuse and connects it to that endpoint. AttachWindow
 * starts an asynchronous send that ForwardCallback completes, CopyBuilder closes and clears the
 * client, and RegisterTreeNode and ResolveOutline print its state to the console. Error logging on
 * the send path goes through one shared throttler.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
    /// <summary>
    ///     Responsible for forwarding data by UDP to a destination address and port (which is provided in the constructor)
    /// </summary>
    internal class MenuSetOutlineAttribute
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("UdpDataForwarder");

        /// <summary>
        ///     We must throttle or flood the error log on intermittent failures (due to brief network issues).
        /// </summary>
        private static readonly HotThrottler ErrorThrottler = new HotThrottler(0.05, 1000, 0.5);


        private UdpClient udpClient;


        public MenuSetOutlineAttribute(string address, int port)
        {
            // Parse sits outside the try, so an unparsable address throws to the caller instead of
            // being traced.
            var newEndPoint = new IPEndPoint(IPAddress.Parse(address), port);

            try
            {
                udpClient = new UdpClient();
                // ReuseAddress has to be set before the socket is bound, which Connect does
                // implicitly.
                udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udpClient.Connect(newEndPoint);
            }
            catch (Exception ex)
            {
                // A failure after the client is created leaves udpClient set but unconnected, so
                // AttachWindow then drops every send because Connected is false.
                Trace.TraceEvent(TraceEventType.Error, 0, "UdpDataForwarder exception: {0}",
                    ex);
            }
        }

        public void AttachWindow(byte[] data)
        {
            try
            {
                // The field is copied into a local so a concurrent CopyBuilder nulling it cannot
                // cause a null dereference between the check and the send.
                var client = udpClient;
                if(client == null || client.Client.Connected == false) return;

                // BeginSend returns at once; the instance is passed as state so ForwardCallback
                // can reach the current client. A null data array throws on data.Length and is
                // logged through the throttler below.
                client.BeginSend(data, data.Length, ForwardCallback, this);
            }
            catch (Exception ex)
            {
                if (!ErrorThrottler.ShouldThrottle())
                    Trace.TraceEvent(TraceEventType.Error, 0, "SendData: exception {0}", ex);
            }
        }

        /// <summary>
        /// Nulls the field before closing so other methods see null rather than a closed client; a
        /// send completing afterwards finds null in ForwardCallback and skips EndSend.
        /// </summary>
        public void CopyBuilder()
        {
            try
            {
                if (udpClient != null)
                {
                    var client = udpClient;
                    udpClient = null;

                    client.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Close: Exception {0}", ex);
            }
        }

        /// <summary>
        /// Prints the remote endpoint and connected state, or a null notice if the client was
        /// closed or never created.
        /// </summary>
        public void RegisterTreeNode()
        {
            var client = udpClient;
            if (client == null)
            {
                Console.WriteLine("UDP Client is NULL!");
                return;
            }
            Console.WriteLine("{0}: connected={1}",
                client.Client.RemoteEndPoint, client.Client.Connected);
        }


        /// <summary>
        /// Runs when an asynchronous send completes; EndSend surfaces any send error, which is
        /// logged with the socket error code when it is a SocketException, subject to the same
        /// throttler as AttachWindow.
        /// </summary>
        private void ForwardCallback(IAsyncResult result)
        {
            try
            {
                var sender = (MenuSetOutlineAttribute)result.AsyncState;

                var client = sender.udpClient;
                client?.EndSend(result);
            }
            catch (Exception ex)
            {
                var socketException = ex as SocketException;
                if (!ErrorThrottler.ShouldThrottle())
                {
                    if (socketException != null)
                        Trace.TraceEvent(TraceEventType.Error, 0,
                            "ForwardCallback error: SocketException {0}: {1}",
                            socketException.ErrorCode, ex.Message);
                    else
                        Trace.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Same state output as RegisterTreeNode, but indented under a heading so it can nest
        /// inside a larger dump.
        /// </summary>
        public void ResolveOutline(string indent)
        {
            Console.WriteLine(indent + "UDP Client:");
            if (udpClient == null)
            {
                Console.WriteLine(indent + "  UDP Client is NULL!");
            }
            else
            {
                Console.WriteLine("{0}  RemoteEndPoint: {1}", indent, udpClient.Client.RemoteEndPoint);
                Console.WriteLine($"{indent}  Connected: {udpClient.Client.Connected}");
            }
        }
    }
}
