/*
 * Event data that pairs the message type a DAW value arrived on with that value. The setters are
 * private, so both parts are fixed at construction.
 */
using System;
using PRIRORA.IpMidi.Daw;

namespace PRIRORA.AudioServer.DawControl
{
  public class DawInputEventArgs : EventArgs
  {
    private DawControlMessage _dawControlMessageType;
    private DawControlValue _value;

    public DawInputEventArgs(DawControlMessage dawControlMessageType, DawControlValue value)
    {
      DawControlMessageType = dawControlMessageType;
      Value = value;
    }

    public DawControlMessage DawControlMessageType
    {
      get { return _dawControlMessageType; }
      private set { _dawControlMessageType = value; }
    }

    public DawControlValue Value
    {
      get { return _value; }
      private set { _value = value; }
    }
  }
}
