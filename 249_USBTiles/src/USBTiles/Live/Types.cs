/*
 * Defines the type codes for outgoing serial messages and an RGB LED class that turns each change
 * to an LED into one such message. Every Send override follows the same order: allocate a
 * TxMessage with a type code, write the LED number as one byte, write the value, end the message,
 * and hand it to the owning tile's send queue under a key from GetMessageKey.
 */
namespace USBTiles.Live
{
  // Types Message Group Value Settings
  class MessageType
  {
    public const byte Message20 = 20;
    public const byte Message23 = 23;
    public const byte Message37 = 37;
    /// <summary>
    /// Only the four Set codes are used by LiveRgbLed below; each becomes the type of a TxMessage.
    /// </summary>
    public const byte SetMainColour = 24;
    public const byte SetAltColour = 25;
    public const byte SetLedValue = 26;
    public const byte Message39 = 39;
    public const byte Message40 = 40;
    public const byte SetMainColourTransition = 41;
    public const byte Message45 = 45;
  }

  class LiveRgbLed : PRIRORA.USBTiles.RgbLed
  {
    public LiveRgbLed
    (
      PRIRORA.USBTiles.Tile tile,
      int num
    )
      : base
    (
        tile,
        num
    )
    {}

    protected override void SendLedValue()
    {
      PRIRORA.TempestSerialProtocol.TxMessage message =
        PRIRORA.TempestSerialProtocol.TxMessage.Allocate
        (
          MessageType.SetLedValue
        );
      // The cast keeps only the low byte of m_num, so LED 256 would be sent as 0.
      message.AddByte((byte)m_num);
      message.AddByte(LedValue);
      message.End();

      // The key comes from GetMessageKey for this message type.
      m_tile.QueueForSend
      (
        GetMessageKey(MessageType.SetLedValue),
        message,
        false
      );
    }

    protected override void SendAltColour()
    {
      PRIRORA.TempestSerialProtocol.TxMessage message =
        PRIRORA.TempestSerialProtocol.TxMessage.Allocate
        (
          MessageType.SetAltColour
        );
      message.AddByte((byte)m_num);
      // The colour goes out as the 16-bit value from GetBitValue, after the one-byte LED number.
      message.AddUShort(AltColour.GetBitValue());
      message.End();

      m_tile.QueueForSend
      (
        GetMessageKey(MessageType.SetAltColour),
        message,
        false
      );
    }

    protected override void SendMainColour()
    {
      PRIRORA.TempestSerialProtocol.TxMessage message =
        PRIRORA.TempestSerialProtocol.TxMessage.Allocate
        (
          MessageType.SetMainColour
        );
      message.AddByte((byte)m_num);
      message.AddUShort(MainColour.GetBitValue());
      message.End();

      m_tile.QueueForSend
      (
        GetMessageKey(MessageType.SetMainColour),
        message,
        false
      );
    }

    protected override void SendMainColourTransition()
    {
      PRIRORA.TempestSerialProtocol.TxMessage message =
        PRIRORA.TempestSerialProtocol.TxMessage.Allocate
        (
          MessageType.SetMainColourTransition
        );
      message.AddByte((byte)m_num);
      // The payload matches SetMainColour exactly, and only the type code differs.
      message.AddUShort(MainColour.GetBitValue());
      message.End();

      m_tile.QueueForSend
      (
        GetMessageKey(MessageType.SetMainColourTransition),
        message,
        false
      );
    }
  }
}
