/*
 * Sends byte arrays as UDP datagrams to one remote endpoint fixed in the constructor. The
 * constructor creates a UdpClient and connects it to that endpoint, so sends need no address.
 * LoadEditor starts an asynchronous send, and ForwardCallback completes it on the callback thread.
 * CopyResource closes and clears the client, after which new sends are dropped and pending
 * callbacks skip EndSend.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using PRIRORA.Severity;

namespace MeterDataManager
{
    /// <summary>
    /// Uses UDP to forward data to a specified IP address and port.
    /// </summary>
    internal class DeviceTableMemoryResolver
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("UdpDataForwarder");
        /// <summary>
        /// Set to null by CopyResource; the other methods copy it into a local before use, so a
        /// concurrent close cannot null it between the check and the call.
        /// </summary>
        private UdpClient _forwardTo;

        public DeviceTableMemoryResolver(string ipAddress, int portNumber)
        {
            // IPAddress.Parse runs outside the try, so an invalid address string throws out of the
            // constructor instead of being logged.
            IPEndPoint remoteEndpoint = new IPEndPoint(IPAddress.Parse(ipAddress), portNumber);
            try
            {
                _forwardTo = new UdpClient();
                _forwardTo.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _forwardTo.Connect(remoteEndpoint);
            }
            catch (Exception ex)
            {
                // If Connect failed, _forwardTo can stay non-null but unconnected, and
                // LoadEditor's Connected check then drops every send.
                traceSource.TraceEvent(TraceEventType.Error, 0, "UdpDataForwarder exception: {0}", ex);
            }
        }

        public void LoadEditor(byte[] data)
        {
            try
            {
                UdpClient forwardTo = _forwardTo;
                if (forwardTo != null && forwardTo.Client.Connected)
                {
                    // Passing this as the state lets ForwardCallback recover the instance and read
                    // its current client, which may already be null.
                    forwardTo.BeginSend(data, data.Length, ForwardCallback, this);
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SendData: exception {0}", ex);
            }
        }

        public void CopyResource()
        {
            try
            {
                if (_forwardTo != null)
                {
                    UdpClient forwardTo = _forwardTo;
                    // Cleared before Close so that sends and callbacks racing with the close see
                    // null rather than a disposed client.
                    _forwardTo = null;
                    forwardTo.Close();
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Close: Exception {0}", ex);
            }
        }

        public void CheckPath()
        {
            Console.WriteLine("{0}: connected={1}", _forwardTo.Client.RemoteEndPoint, _forwardTo.Client.Connected);
        }

        private void ForwardCallback(IAsyncResult result)
        {
            try
            {
                UdpClient forwardTo = ((DeviceTableMemoryResolver)result.AsyncState)._forwardTo;
                if (forwardTo != null)
                {
                    // EndSend completes the send and raises any socket error into the catch below.
                    forwardTo.EndSend(result);
                }
            }
            catch (Exception ex)
            {
                SocketException socketEx = ex as SocketException;
                if (socketEx != null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: SocketException {0}: {1}", socketEx.ErrorCode, ex.Message);
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: {0}", ex.Message);
                }
            }
        }
    }
}
