/*
 * Sends byte arrays as UDP datagrams to one remote endpoint fixed at construction, using
 * asynchronous sends whose completions are finished in ForwardCallback. The client field is shared
 * between callers, Close and the callback, and every member reads it into a local first so that a
 * concurrent close cannot turn it null mid-use.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

using PRIRORA.Severity;

namespace MeterDataManager {
    class TextFileTreeBuilderType {
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("UdpDataForwarder", true);

        UdpClient client;

        public TextFileTreeBuilderType(string ipAddress, int port) {
            // Parsing happens outside the try, so an invalid address string throws from the
            // constructor, while socket errors are only logged.
            var endPoint = new IPEndPoint(IPAddress.Parse(ipAddress), port);
            try {
                client = new UdpClient();
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                client.Connect(endPoint);
            } catch (Exception exception) {
                traceSource.TraceEvent(TraceEventType.Error, 0, "UdpDataForwarder exception: {0}", exception);
            }
        }

        public void SearchDevice(byte[] dataToSend) {
            try {
                var c = client;
                // Skips the send when the client is closed or its connect failed, so data is
                // silently dropped rather than raising an error.
                if (c != null && c.Client.Connected)
                    c.BeginSend(dataToSend, dataToSend.Length, ForwardCallback, this);
            } catch (Exception exception) {
                traceSource.TraceEvent(TraceEventType.Error, 0, "SendData: exception {0}", exception);
            }
        }

        public void AllocateTemplate()
        {
            try {
                if (client != null) {
                    var c = client;
                    // Cleared before Close so that later sends and callbacks see null and do
                    // nothing.
                    client = null;
                    c.Close();
                }
            } catch (Exception exception) {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Close: Exception {0}", exception);
            }
        }

        public void CheckAction() {
            var c = client;
            if (c == null)
                return;
            Console.WriteLine("{0}: connected={1}", c.Client.RemoteEndPoint, c.Client.Connected);
        }

        void ForwardCallback(IAsyncResult asyncResult) {
            try {
                var self = (TextFileTreeBuilderType)asyncResult.AsyncState;
                var c = self.client;
                // A send that completes after the client was closed is not ended here.
                if (c != null)
                    c.EndSend(asyncResult);
            } catch (Exception error) {
                var se = error as SocketException;
                if (se != null)
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: SocketException {0}: {1}", se.ErrorCode, error.Message);
                else
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: {0}", error.Message);
            }
        }
    }
}
