/*
 * Event data carrying a DAW number, which is set only by the constructor.
 */
using System;

namespace PRIRORA.AudioServer.DawControl
{
  public class DawNumEventArgs : EventArgs
  {
    public DawNumEventArgs(int daw)
    {
      Daw = daw;
    }

    public int Daw
    {
      get { return _daw; }
      private set { _daw = value; }
    }

    private int _daw;
  }
}
