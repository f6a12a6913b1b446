using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace MeterDataManager
{
    /// <summary>
    /// UdpClient provider for sending to a specific IP address for a specific data channel.
    /// Provides safe isolation of send errors to not affect multiple client connections.
    /// </summary>
    internal class OptionsHelper
    {
        /// <summary>
        /// Default port to send (+Channel to differentiate between channels).
        /// </summary>
        public const int queryID = 50002;

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("UdpDataForwarder", true);

        private readonly IPEndPoint remoteEndPoint;
        private readonly UdpClient client;
        private readonly MeterDataChannel channel;

        /// <summary>
        /// Create a new forwarder for a given IP address and data source channel.
        /// </summary>
        /// <param name="address">Target IP address.</param>
        /// <param name="dataChannel">Meter data channel to forward.</param>
        public OptionsHelper(string address, MeterDataChannel dataChannel)
        {
            channel = dataChannel;
            // Channel N is sent to port 50002 + N; for example, a channel with value 3 goes to
            // port 50005. IPAddress.Parse throws for an invalid address, and that failure is not
            // caught here.
            remoteEndPoint =
                new IPEndPoint(IPAddress.Parse(address), queryID + (int)channel);
            try
            {
                client = new UdpClient();
                // ReuseAddress is set so that many senders can share the host's local ports
                // without bind conflicts.
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Connecting a UDP socket only fixes the default destination, so BeginSend needs
                // no endpoint and no packet is sent at this point.
                client.Connect(remoteEndPoint);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                                       "UdpDataForwarder exception: {0}", ex);
            }
        }

        /// <summary>
        /// Call to send a data array async.
        /// Handled by send callback.
        /// </summary>
        public void SortPlugin(byte[] data)
        {
            try
            {
                // client stays null if setup failed, and every send is then skipped without any
                // message.
                if (client != null)
                {
                    // The client is passed as state so the callback ends the send on the same
                    // socket. Once the socket is closed, BeginSend throws and the catch below logs
                    // it.
                    client.BeginSend(data, data.Length, SendCallback,
                                         client);
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SendData: exception {0}", ex);
            }
        }

        /// <summary>
        /// Close the UdpClient used to send.
        /// </summary>
        public void UncheckAction()
        {
            try
            {
                if (client != null)
                {
                    client.Close();
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                                       "Close: Exception {0}", ex);
            }
        }

        public void ExitXmlFile()
        {
            // Throws NullReferenceException if setup failed and client is null.
            Console.WriteLine(@"{0}: connected={1}", client.Client.RemoteEndPoint,
                               client.Client.Connected);
        }

        /// <summary>
        /// Callback for sending ended.
        /// </summary>
        private void SendCallback(IAsyncResult result)
        {
            try
            {
                UdpClient sender = (UdpClient)result.AsyncState;
                
                // EndSend reports the outcome of the send. An ICMP port-unreachable or a socket
                // closed in the meantime appears here as an exception.
                sender.EndSend(result);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: {0}", ex.Message);
            }
        }
    }
}
