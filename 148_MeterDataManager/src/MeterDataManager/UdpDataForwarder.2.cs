/*
 * Sends byte arrays as UDP datagrams to one fixed address and port, set up once in the constructor
 * by connecting a client with address reuse enabled. SendData starts an asynchronous send and
 * ForwardCallback completes it, reading the client back through the instance passed as state.
 * Close sets the shared client field to null before closing it, so later sends and callbacks skip
 * it. Errors inside the constructor's try are only traced, so sends on an unconnected client do
 * nothing.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using PRIRORA.Severity;

namespace MeterDataManager {
  internal class UdpDataForwarder {
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("UdpDataForwarder");
    private UdpClient client;

    public UdpDataForwarder(string meterIp, int port) {
      IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Parse(meterIp), port);
      try {
        this.client = new UdpClient();
        this.client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        this.client.Connect(ipEndPoint);
      } catch(Exception e) {
        trace.TraceEvent(TraceEventType.Error, 0, "UdpDataForwarder exception: {0}", e);
      }
    }

    public void SendData(byte[] data) {
      try {
        // A local copy keeps the null check and the send on the same client even if Close clears
        // the field in between.
        var clientMeter = this.client;
        if(clientMeter != null && clientMeter.Client.Connected) {
          clientMeter.BeginSend(data, data.Length, this.ForwardCallback, this); // Send in background
        }
      } catch(Exception e) {
        trace.TraceEvent(TraceEventType.Error, 0, "SendData: exception {0}", e);
      }
    }

    public void Close() {
      try {
        if(this.client != null) {
          var client = this.client;
          // The field is cleared before closing so SendData and ForwardCallback stop using this
          // client first.
          this.client = null;
          client.Close();
        }
      } catch(Exception e) {
        trace.TraceEvent(TraceEventType.Error, 0, "Close: Exception {0}", e);
      }
    }

    public void DumpState() {
      // Expects Close not to have run yet, since it reads the client field without a null check.
      Console.WriteLine("{0}: connected={1}", this.client.Client.RemoteEndPoint, this.client.Client.Connected);
    }

    private void ForwardCallback(IAsyncResult result) {
      try {
        // The state is this instance, so the field is read again here; after Close it is null and
        // EndSend is skipped.
        UdpClient client = ((UdpDataForwarder)result.AsyncState).client;
        if(client != null) {
          client.EndSend(result);
        }
      } catch(Exception e) {
        SocketException se = e as SocketException;
        if(se != null) {
          trace.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: SocketException {0}: {1}", se.ErrorCode, e.Message);
        } else {
          trace.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: {0}", e.Message);
        }
      }
    }
  }
}
