/*
 * Holds a fader's commanded position and queues it to the tile as a set-position message whenever
 * it is set or resent.
 */
using System.Globalization;
using PRIRORA.TempestSerialProtocol;


namespace PRIRORA.DeviceManagement.IO.Faders
{
  public class FaderPositionOutput : TileOutput
  {
    int position;

    public FaderPositionOutput(PriroraDevice tile, int num) : base(tile, num)
    {
      position = 0;
    }

    public int Position
    {
      get { return position; }
      set
      {
        lock (m_lockObject)
        {
          position = value;

          TxMessage txMessage = TxMessage.Allocate(MessageCodes.USB_SET_FADER_POSITION);
          txMessage.AddByte((byte)m_num);
          // Sent as an unsigned 16-bit value after the output number byte.
          txMessage.AddUShort((ushort)position);
          txMessage.End();
          // The key is formatted with this output's id under the invariant culture.
          var msgKey = string.Format(CultureInfo.InvariantCulture, GetMessageKey(MessageCodes.USB_SET_FADER_POSITION), m_outputId);

          m_tile.QueueForSend(msgKey, txMessage, false);
        }
      }
    }

    public override void Resend()
    {
      lock (m_lockObject)
      {
        // Assigning the stored value again sends it again.
        Position = position;
      }
    }
  }
}
