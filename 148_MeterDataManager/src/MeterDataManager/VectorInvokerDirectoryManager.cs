using System;
using System.Net;
using System.Net.Sockets;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace MeterDataManager
{
    /// <summary>
    /// Collection of methods related to forwarding IO Data to a repeater
    /// </summary>
    internal class VectorInvokerDirectoryManager
    {
        /// <summary>
        /// Primes the pump to forward data to the device at address
        /// </summary>
        /// <param name="address">The IP address, e.g. as the string "127.0.0.1"</param>
        /// <param name="port">The port the recepient it is listening to receive the forwarded data</param>
        public VectorInvokerDirectoryManager(string address, int port)
        {
            // Create an endpoint; see http://msdn.microsoft.com/en-us/library/a0e4de0d.aspx
            IPEndPoint endpoint = new IPEndPoint(IPAddress.Parse(address), port);
            try
            {
                /* The default constructor leaves the client unbound.
                 * Alternatively, new UdpClient(endpoint) would bind to that IP address and port,
                 * which is local to the machine executing the app.
                 * Caution: For specific port numbers, e.g. UdpPort: 15861 for IO Data, the device uses
                 * a single endpoint that both sends and receives UDP data. Binding the UdpClient to that
                 * endpoint prevents other apps from connecting, with the
                 * SocketException: The requested address is not valid in this context
                 * Reduce this mistake by setting a socket option on the new, but unbound UdpClient */
                client = new UdpClient();
                // ReuseAddress lets this socket share the address with other sockets, so other
                // applications can still use the repeater endpoint.
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Connect fixes the default remote host. BeginSend below passes no endpoint, so it
                // relies on this.
                client.Connect(endpoint);
            }
            catch (Exception ex)
            {
                // On failure the client may be null or unconnected. Sends are then skipped
                // silently, and the object stays usable.
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UdpDataForwarder exception: {0}", ex);
            }
        }

        /// <summary>
        /// Forwards the @p content to the endpoint designated in the constructor
        /// </summary>
        /// <param name="content">Content to forward</param>
        public void SortStore(byte[] content)
        {
            try
            {
                // The field is read once into a local, because DisconnectEditor can set it to null
                // from another thread between the check and the send.
                UdpClient forwarder = client;
                // Sends are fire-and-forget. Content is not checked here, so a null array throws
                // and is caught and logged like any other failure.
                if (forwarder != null && forwarder.Client.Connected)
                    forwarder.BeginSend(content, content.Length, ForwardCallback, this);
            }
            catch (Exception ex)
            {
                // The throttler limits logging of repeated failures, since this runs once per
                // forwarded packet.
                if (!Throttler.ShouldThrottle())
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SendData: exception {0}", ex);
            }
        }

        /// <summary>
        /// Closes the forwarding client.
        /// </summary>
        public void DisconnectEditor()
        {
            try
            {
                if (client != null)
                {
                    UdpClient udpClient = client;
                    // The field is cleared before Close, so concurrent SortStore calls see null
                    // instead of a closing socket.
                    client = null;
                    udpClient.Close();
                }
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Close: Exception {0}", ex);
            }
        }

        /// <summary>
        /// Display some diagnostics.
        /// </summary>
        public void BatchBuildServer()
        {
            // The local copy keeps this from reading a field that another thread may clear during
            // a disconnect.
            UdpClient udpClient = client;
            if (udpClient != null)
                Console.WriteLine("{0}: connected={1}", udpClient.Client.RemoteEndPoint, udpClient.Client.Connected);
        }

        /// <summary>
        /// From the .NET 4.6 documentation MSDN UdpClient 
        /// (http://msdn.microsoft.com/en-us/library/6fx03few%28v=vs.110%29.aspx)
        /// "Use either the Send method or the BeginSend methods only when using the Connect method to
        /// establish a default remote host."
        /// </summary>
        /// <param name="result">Structure with pending .NET UDP send status</param>
        private void ForwardCallback(IAsyncResult result)
        {
            try
            {
                // The client is read back from the state object. If DisconnectEditor has already
                // run, it is null and EndSend is skipped.
                UdpClient forwarder = ((VectorInvokerDirectoryManager)result.AsyncState).client;
                if (forwarder != null)
                    forwarder.EndSend(result);
            }
            catch (Exception ex)
            {
                SocketException socketEx = ex as SocketException;
                // Send errors are only logged, never retried, and the packet is dropped.
                if (!Throttler.ShouldThrottle())
                {
                    if (socketEx != null)
                        Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, 
                            "ForwardCallback error: SocketException {0}: {1}", socketEx.ErrorCode, ex.Message);
                    else
                        Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                            "ForwardCallback error: {0}", ex.Message);
                }
            }
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("UdpDataForwarder");
        private static readonly HotThrottler Throttler = new HotThrottler(.05d, 1000u, .5d);
        private UdpClient client;
    }
}
