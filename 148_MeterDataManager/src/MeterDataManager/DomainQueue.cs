/*
 * Sends UDP datagrams to one remote address, on a port made from a base number plus a channel
 * value. The constructor creates and connects the socket. RebuildStore queues an asynchronous
 * send, which SendCallback completes. AttachAssistant closes the socket, and DisconnectServer
 * prints its endpoint and connection state. Errors while creating, sending and closing are traced
 * and swallowed, so callers do not see them.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using PRIRORA.Severity;
using PRIRORA.MeterDataReceiverLib;

namespace MeterDataManager
{
    internal class DomainQueue
    {
        /// <summary>
        /// Base port for the channels. The channel's integer value is added to it, so a channel
        /// whose value is 1 is sent to port 50003.
        /// </summary>
        public const int childHandler = 50002;
        private readonly IPEndPoint endPoint;
        private readonly MeterDataChannel channel;
        private readonly UdpClient udpClient;

        public DomainQueue(string address, MeterDataChannel channel)
        {
            this.channel = channel;
            // IPAddress.Parse runs outside the try, so a malformed address throws out of the
            // constructor instead of being traced.
            endPoint = new IPEndPoint(IPAddress.Parse(address), DomainQueue.childHandler + (int) this.channel);
            try
            {
                udpClient = new UdpClient();
                udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Connecting a UDP socket only fixes its default destination, so BeginSend needs
                // no endpoint.
                udpClient.Connect(endPoint);
            }
            catch (Exception ex)
            {
                // If the client could not be created, udpClient stays null and RebuildStore skips
                // every later send.
                trace.TraceEvent(TraceEventType.Error, 0, "UdpDataForwarder exception: {0}", ex);
            }
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("UdpDataForwarder", true);

        public void RebuildStore(byte[] data)
        {
            try
            {
                if (udpClient != null)
                {
                    // The client is passed as async state so that SendCallback can call EndSend on
                    // the same socket.
                    udpClient.BeginSend(data, data.Length, SendCallback, udpClient);
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "SendData: exception {0}", ex);
            }
        }

        public void AttachAssistant()
        {
            try
            {
                if (udpClient != null)
                {
                    udpClient.Close();
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Close: Exception {0}", ex);
            }
        }

        public void DisconnectServer()
        {
            // ReSharper disable UseStringInterpolation
            Console.WriteLine("{0}: connected={1}", udpClient.Client.RemoteEndPoint, udpClient.Client.Connected);
            // ReSharper restore UseStringInterpolation
        }

        private void SendCallback(IAsyncResult result)
        {
            try
            {
                UdpClient asyncState = (UdpClient) result.AsyncState;
                asyncState.EndSend(result);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: {0}", ex.Message);
            }
        }
    }
}
