/*
 * Reads one framed message from a serial device. It discards bytes until the 255 start byte
 * arrives or the timeout expires, then takes a pooled RxMessage and reads the header, then the
 * payload plus a checksum byte, and checks the checksum. On any failure the message goes back to
 * the pool and the method returns null. On success the caller owns the message and gives it back
 * with RxMessage.Return.
 */
using System;
using PRIRORA.SerialFramework;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.TempestSerialProtocol
{
  /// <summary>
  /// This extends the standard SerialFramework.Connection class and adds a Receive method. A class instance (of this class) is associated with a single, 
  /// unique serial connection.
  /// </summary>
  public class Connection : PRIRORA.SerialFramework.Connection
  {
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("Connection");

    public Connection(string deviceId, CommsDriver commsDriver) : base(deviceId, commsDriver)
    { }

    public override void Close()
    {
      trace.TraceEvent(TraceEventType.Information, 0, "Close() called for device '{0}'", Serial);
      base.Close();
    }

    public RxMessage Receive(int timeOutSeconds)
    {
      RxMessage msg = null;

      try
      {
        byte[] firstByte = new byte[1];

        // Search for header byte (255) until time out...
        do
        {
          // Bytes other than 255 are dropped here, so reading resynchronises on the next frame
          // start.
          if (!ReadWhenReady(firstByte, 1, timeOutSeconds)) 
          {
            return null;
          }
        }
        while (firstByte[0] != 255);

        msg = RxMessage.Allocate();

        if (!ReadWhenReady(msg.HeaderBuffer, msg.HeaderLength, 0))
        {
          RxMessage.Return(msg);
          msg = null;
          return null;
        }

        // The extra byte is the trailing checksum, so a payload length of 3 reads 4 bytes.
        if (!ReadWhenReady(msg.PayloadBuffer, msg.PayloadLength + 1u, 0))
        {
          RxMessage.Return(msg);
          msg = null;
          return null;
        }

        if (!msg.CheckCrc())
        {
          RxMessage.Return(msg);
          msg = null;
          return null;
        }

        return msg;
      }
      catch (Exception ex)
      {
        // Any exception is logged, and a message already taken from the pool is given back.
        trace.TraceEvent(TraceEventType.Error, 0, "Receive: Exception: " + ex.Message);

        if (msg != null)
        {
          RxMessage.Return(msg);
          msg = null;
        }
      }

      return null;
    }
  }
}
