/*
 * Sends meter data datagrams to one fixed remote endpoint. The constructor creates a UDP socket
 * with address reuse and connects it to the given address and port, so SendData needs only the
 * bytes. SendData starts an asynchronous send and ForwardCallback completes it, logging any
 * failure. Close detaches the socket field before closing it, so later SendData calls skip sending
 * and later callbacks skip EndSend.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using PRIRORA.Severity;

namespace MeterDataManager
{
    /// <summary>
    /// Forwards meter data packet to an IPEndPoint.
    /// </summary>
    class UdpDataForwarder
    {
        private UdpClient UdpClient;
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("UdpDataForwarder");
        public UdpDataForwarder(string ipAddress, int port)
        {
            // IPAddress.Parse sits outside the try, so a bad address string throws to the caller,
            // while socket errors below are only logged.
            IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress), port);
            // Fake "connection" to port on which we expect to send data.
            try
            {
                UdpClient = new UdpClient();
                UdpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Connecting a UDP socket sends nothing; it fixes the default destination so
                // BeginSend needs no endpoint.
                UdpClient.Connect(iPEndPoint);
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "UdpDataForwarder exception: {0}", ex);
            }
        }
        public void SendData(byte[] bytes)
        {
            try
            {
                // A local copy keeps the null check and the send on the same object if Close
                // clears the field concurrently.
                UdpClient udpClient = UdpClient;
                // A socket whose Connect failed in the constructor is skipped without logging.
                if (null != udpClient && udpClient.Client.Connected)
                {
                    // Passing this as state lets the callback look up the current socket.
                    udpClient.BeginSend(bytes, bytes.Length, ForwardCallback, this);
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "SendData: exception {0}", ex);
            }
        }
        public void Close()
        {
            try
            {
                if (null != UdpClient)
                {
                    UdpClient toClose = UdpClient;
                    // The field is cleared before closing, so concurrent senders and callbacks see
                    // null rather than a closing socket.
                    UdpClient = null;
                    toClose.Close();
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0,
                    "Close: Exception {0}", ex);
            }
        }
        public void Dump()
        {
            Console.WriteLine("{0}: connected={1}", UdpClient.Client.RemoteEndPoint, UdpClient.Client.Connected);
        }

        private void ForwardCallback(IAsyncResult res)
        {
            try
            {
                // Reads the field at completion time; after Close it is null and EndSend is
                // skipped.
                UdpClient UdpClient = ((UdpDataForwarder)res.AsyncState).UdpClient;
                if (UdpClient != null)
                {
                    UdpClient.EndSend(res);
                }
            }
            catch (Exception ex)
            {
                SocketException sockE = ex as SocketException;
                // Socket errors are logged with their error code; other exceptions only with their
                // message.
                if (null != sockE)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "ForwardCallback error: SocketException {0}: {1}", sockE.ErrorCode, ex.Message);
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "ForwardCallback error: {0}", ex.Message);
                }
            }
        }
    }
}
