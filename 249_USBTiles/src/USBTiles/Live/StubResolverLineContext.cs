/*
 * Drives one RGB LED on a tile by turning each base-class send request into a serial message: the
 * command code, the LED index byte, then either the LED value byte or a colour as an unsigned
 * short, queued on the tile under a key derived from that command.
 */
using PRIRORA.SerialFramework;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.USBTiles;

namespace USBTiles.Live
{
	internal class StubResolverLineContext : PRIRORA.DeviceManagement.IO.Leds.RgbLed
	{
    /// <summary>
    /// Command codes written first into each message, one per kind of update, so each update is
    /// queued under its own key.
    /// </summary>
    private const byte SetLine1ResolverColourA = 24;
    private const byte SetLine1ResolverColourB = 25;
    private const byte SetLine1ResolverLed = 26;
    private const byte SetLine1ResolverTransition = 41;

    public StubResolverLineContext(Tile captionID, int firstAddress)
      : base(captionID, firstAddress)
    {
    }

    protected override void SendLedValue()
    {
      PRIRORA.TempestSerialProtocol.TxMessage message = PRIRORA.TempestSerialProtocol.TxMessage.Allocate(SetLine1ResolverLed);
      // The index is cast to a byte, so only its low eight bits are sent.
      message.AddByte((byte)m_num);
      message.AddByte(LedValue);
      message.End();
      m_tile.QueueForSend(GetMessageKey(SetLine1ResolverLed), message, false);
    }

    protected override void SendAltColour()
    {
      PRIRORA.TempestSerialProtocol.TxMessage message = PRIRORA.TempestSerialProtocol.TxMessage.Allocate(SetLine1ResolverColourB);
      message.AddByte((byte)m_num);
      message.AddUShort(AltColour.GetBitValue());
      message.End();
      m_tile.QueueForSend(GetMessageKey(SetLine1ResolverColourB), message, false);
    }

    protected override void SendMainColour()
    {
      PRIRORA.TempestSerialProtocol.TxMessage message = PRIRORA.TempestSerialProtocol.TxMessage.Allocate(SetLine1ResolverColourA);
      message.AddByte((byte)m_num);
      message.AddUShort(MainColour.GetBitValue());
      message.End();
      m_tile.QueueForSend(GetMessageKey(SetLine1ResolverColourA), message, false);
    }

    protected override void SendMainColourTransition()
    {
      PRIRORA.TempestSerialProtocol.TxMessage message = PRIRORA.TempestSerialProtocol.TxMessage.Allocate(SetLine1ResolverTransition);
      message.AddByte((byte)m_num);
      // Same payload as SendMainColour; only the command code differs.
      message.AddUShort(MainColour.GetBitValue());
      message.End();
      m_tile.QueueForSend(GetMessageKey(SetLine1ResolverTransition), message, false);
    }
	}
}
