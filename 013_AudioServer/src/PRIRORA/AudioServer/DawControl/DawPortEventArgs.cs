/*
 * Event data carrying a port number, which is set only by its constructor.
 */
using System;

namespace PRIRORA.AudioServer.DawControl
{
  public class DawPortEventArgs : EventArgs
  {
    public DawPortEventArgs(int port)
    {
      Port = port;
    }

    public int Port
    {
      get { return _port; }
      private set { _port = value; }
    }

    private int _port;
  }
}
