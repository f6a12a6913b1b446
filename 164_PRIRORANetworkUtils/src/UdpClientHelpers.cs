using System;
using System.Net.Sockets;

namespace PRIRORA.NetworkUtils
{
  /// <summary>
  /// Console diagnostics for a UDP client; preamble is prefixed to every line, for example as
  /// indentation. A client that is missing or closed is shown as such.
  /// </summary>
  public static class UdpClientHelpers
  {
    public static void Show(this UdpClient udpClient, string preamble)
    {
      Socket socket = udpClient?.Client;
      if (socket == null)
      {
        Console.WriteLine("{0}UDP client is NULL (not created or closed)", preamble);
        return;
      }
      try
      {
        Console.WriteLine("{0}Local endpoint {1}", preamble, socket.LocalEndPoint);
        Console.WriteLine("{0}Remote endpoint {1}", preamble, socket.Connected ? socket.RemoteEndPoint : null);
        Console.WriteLine("{0}Connected {1}", preamble, socket.Connected);
        Console.WriteLine("{0}Receive buffer size {1}", preamble, socket.ReceiveBufferSize);
        Console.WriteLine("{0}Send buffer size {1}", preamble, socket.SendBufferSize);
        Console.WriteLine("{0}Bytes available {1}", preamble, socket.Available);
      }
      catch (ObjectDisposedException)
      {
        Console.WriteLine("{0}UDP client is closed", preamble);
      }
    }
  }
}
