/*
 * Forwards byte buffers as UDP datagrams to one fixed destination: the constructor connects a
 * UdpClient, RebuildPath starts an asynchronous send that ConnectNode completes, and
 * DisconnectBitmap closes the client. Send errors from both methods are logged through one
 * HotThrottler shared by all instances.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace MeterDataManager
{
  class ServerTreeSymbolSite
  {
    /// <summary>
    /// Destination ending point.
    /// </summary>
    UdpClient _udpClient;
    
    static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("UdpDataForwarder");

    public ServerTreeSymbolSite( string ipEndpoint, int port )
    {
      // Parse sits outside the try, so an unparsable address throws from the constructor; a socket
      // failure is only logged and leaves RebuildPath sending nothing.
      var destinationEndPoint = new IPEndPoint(IPAddress.Parse(ipEndpoint), port);

      try
      {
        _udpClient = new UdpClient();
        _udpClient.Client.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true );
        _udpClient.Connect(destinationEndPoint);
      }
      catch( Exception exc )
      {
        TraceSource.TraceEvent(TraceEventType.Error, 0, "UdpDataForwarder exception: {0}", exc);
      }
    }

    static readonly HotThrottler _hotThrottler = new HotThrottler(0.05, 1000, 0.5);

    public void RebuildPath( byte[] dataToSend )
    {
      try
      {
        // Copied to a local so a concurrent DisconnectBitmap nulling the field cannot cause a null
        // reference between the check and the send; data is dropped silently while not connected.
        var udpClient = _udpClient;
        if ( udpClient?.Client.Connected == true )
        {
          // Send data and continue from BeginSendCallback.
          udpClient.BeginSend( dataToSend, dataToSend.Length, ConnectNode, this  );
        }
      }
      catch( Exception exc )
      {
        if( _hotThrottler.ShouldThrottle() == false )
        {
          TraceSource.TraceEvent(TraceEventType.Error, 0, "SendData: exception {0}", exc);
        }
      }
    }

    public void DisconnectBitmap()
    {
      try
      {
        if ( _udpClient != null )
        {
          var saveClient = _udpClient;

          // The field is nulled before Close so later RebuildPath calls see null and send nothing.
          _udpClient = null;

          saveClient.Close();
        }
      }
      catch ( Exception exc )
      {
        TraceSource.TraceEvent(TraceEventType.Error, 0, "Close: Exception {0}", exc);
      }
    }

    public void DisposeFunction()
    {
      var udpClient = _udpClient;
      if ( udpClient == null )
      {
        Console.WriteLine("UDP Client is NULL!");
        return;
      }

      Console.WriteLine($"{udpClient.Client.RemoteEndPoint}: connected={udpClient.Client.Connected}");
    }

    void ConnectNode(IAsyncResult ar)
    {
      try
      {
        // Finalize sending procedure
        var    forwardClient = ( (ServerTreeSymbolSite) ar.AsyncState )._udpClient;
     
        // Null after DisconnectBitmap, in which case the pending send is not ended.
        forwardClient?.EndSend(ar);
      }
      catch( Exception exc )
      {
        // Errors are dropped without logging whenever the shared throttler says to throttle.
        if( _hotThrottler.ShouldThrottle() )
          return;

        if ( exc is SocketException sockExc )
          TraceSource.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: SocketException {0}: {1}", sockExc.ErrorCode, exc.Message);
        else
          TraceSource.TraceEvent(TraceEventType.Error, 0, "ForwardCallback error: {0}", exc.Message);
      }
    }

    /// <summary>
    /// Prints the same client state as DisposeFunction, indented under a heading.
    /// </summary>
    public void ChangeCommand( string indent )
    {
      Console.WriteLine($"{indent}UDP Client:");

      if ( _udpClient == null )
      {
        Console.WriteLine($"{indent}  UDP Client is NULL!");
      }
      else
      {
        Console.WriteLine($"{indent}  RemoteEndPoint: {_udpClient.Client.RemoteEndPoint}");
        Console.WriteLine($"{indent}  Connected: {_udpClient.Client.Connected}");
      }
    }
  }
}
