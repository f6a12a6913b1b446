/*
 * Sends byte arrays as UDP datagrams to one fixed remote endpoint, without waiting for each send
 * to finish. The constructor connects a UdpClient, SendData starts a BeginSend that
 * ForwardCallback completes with EndSend, and Close detaches the client. Close sets the shared
 * client field to null and both send paths check for null, so data sent after Close is silently
 * dropped. Failures are logged, not thrown.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace MeterDataManager
{
    class UdpDataForwarder
    {
        private UdpClient client;
        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("UdpDataForwarder", true);

        public UdpDataForwarder(String address, Int32 port)
        {
            // Parsing is outside the try, so a malformed address throws to the caller instead of
            // being logged.
            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(address), port);
            try
            {
                this.client = new UdpClient();
                this.client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Connecting a UDP socket fixes its default destination, so BeginSend needs no
                // endpoint; if this throws, the client stays assigned but unconnected and SendData
                // skips it.
                this.client.Connect(remoteEP);
            }
            catch (Exception ex)
            {
                UdpDataForwarder.traceSource.TraceEvent(TraceEventType.Error, 0, "UdpDataForwarder exception: {0}", ex);
            }
        }


        public void SendData(Byte[] data)
        {
            try
            {
                // Copying the field to a local keeps the null check and the send on one instance
                // even if Close clears the field meanwhile.
                UdpClient udpClient = this.client;
                if (udpClient != null  &&  udpClient.Client.Connected)
                {
                    udpClient.BeginSend(data, data.Length, ForwardCallback, this);
                }
            }
            catch (Exception ex)
            {
                UdpDataForwarder.traceSource.TraceEvent(TraceEventType.Error, 0, "SendData: exception {0}", ex);
            }
        }


        public void Close()
        {
            try
            {
                if (this.client != null)
                {
                    UdpClient udpClient = this.client;
                    // Clearing the field first makes later sends and pending callbacks see null
                    // and skip their work.
                    this.client = null;
                    udpClient.Close();
                }
            }
            catch (Exception ex)
            {
                UdpDataForwarder.traceSource.TraceEvent(TraceEventType.Error, 0, "Close: Exception {0}", ex);
            }
        }
        

        public void PrintStatus()
        {
            Console.WriteLine("{0}: connected={1}", this.client.Client.RemoteEndPoint, this.client.Client.Connected);
        }


        private void ForwardCallback(IAsyncResult result)
        {
            try
            {
                UdpDataForwarder forwarder = (UdpDataForwarder) result.AsyncState;
                UdpClient udpClient = forwarder.client;
                if (udpClient != null)
                {
                    udpClient.EndSend(result);
                }
            }
            catch (Exception ex)
            {
                if (ex is SocketException)
                {
                    SocketException socketException = (SocketException)ex;
                    UdpDataForwarder.traceSource.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: SocketException {0}: {1}", socketException.ErrorCode, ex.Message);
                }
                else
                {
                    UdpDataForwarder.traceSource.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: {0}", ex.Message);
                }
            }
        }
    }
}
