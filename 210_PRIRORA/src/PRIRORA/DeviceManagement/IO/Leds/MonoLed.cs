/*
 * Drives a single-colour tile LED by turning the inherited LED state into three tile messages: a
 * main brightness level, an alternate brightness level and an LED value. Every inherited send hook
 * calls SendLedState. SendLedState computes all three bytes and compares each with the last byte
 * sent, then queues only those that changed, unless a forced send is asked for. The cached bytes
 * start null, so the first call sends everything. Resend takes the shared lock and forces all
 * three out again.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.TempestSerialProtocol;
using System;

namespace PRIRORA.DeviceManagement.IO.Leds
{
    public class MonoLed : TileLed
    {
        /// <summary>
        /// Scale factor for percentages: a percentage p becomes 255 * p / 100, truncated.
        /// </summary>
        private const byte ConvertMaxBrightnessToByte = 255;
        /// <summary>
        /// Brightness byte used for both levels when backlit: 255 * 100 / 100 gives 255.
        /// </summary>
        private static readonly byte MaxLedBrightness = ConvertDoubleToByte(100);
        /// <summary>
        /// Multiplier applied to both brightness bytes when the LED is Dim.
        /// </summary>
        private const double AltBrightness = .2;
        /// <summary>
        /// Last bytes sent to the tile for each message kind. Null means nothing has been sent yet,
        /// so the next comparison fails and forces a send.
        /// </summary>
        private byte? mainBrightness;
        private byte? highlightBrightness;
        private byte? sentLedStatus;

        public MonoLed(PriroraDevice tile, int num) : base(tile, num)
        {
        }

        private static byte ConvertDoubleToByte(double doubleToConvert)
        {
            // The multiplication comes before the division and the cast truncates, so 50 gives 127
            // (127.5 rounded down), not 128.
            return (byte)(ConvertMaxBrightnessToByte * doubleToConvert / 100);
        }

        /// <summary>
        /// Message layout is the action byte, the LED number as an unsigned short, then the value
        /// byte. The queue key includes the LED number.
        /// </summary>
        protected void SendLedValueToTile(byte ledValue)
        {
            var txMessage =
                TxMessage.Allocate(MessageTypes.AccResponseMessage);
            txMessage.AddByte((byte)TileMessageAction.SetMonoLedValue);
            txMessage.AddUShort((ushort)m_num);
            txMessage.AddByte(ledValue);
            txMessage.End();
            m_tile.QueueForSend($"SetMonoLedValue{m_num}", txMessage, false);
        }

        /// <summary>
        /// Same layout as SendLedValueToTile, with the main-level action.
        /// </summary>
        protected void SendMainBrightnessToTile(byte brightness)
        {
            var txMessage =
                TxMessage.Allocate(MessageTypes.AccResponseMessage);
            txMessage.AddByte((byte)TileMessageAction.SetMonoLedMainLevel);
            txMessage.AddUShort((ushort)m_num);
            txMessage.AddByte(brightness);
            txMessage.End();
            m_tile.QueueForSend($"SetMonoLedMainLevel{m_num}", txMessage, false);
        }

        /// <summary>
        /// Same layout as SendLedValueToTile, with the alternate-level action.
        /// </summary>
        protected void SendAltBrightnessToTile(byte brightness)
        {
            var txMessage =
                TxMessage.Allocate(MessageTypes.AccResponseMessage);
            txMessage.AddByte((byte)TileMessageAction.SetMonoLedAltLevel);
            txMessage.AddUShort((ushort)m_num);
            txMessage.AddByte(brightness);
            txMessage.End();
            m_tile.QueueForSend($"SetMonoLedAltLevel{m_num}", txMessage, false);
        }

        public override void Resend()
        {
            // Forces all three messages out whatever the cached values hold, under the LED's
            // shared lock.
            lock (m_lockObject)
            {
                SendLedState(true);
            }
        }

        /// <summary>
        /// Status, brightness and backlight changes each recompute the whole state, so any one
        /// change still sends only the bytes that differ.
        /// </summary>
        protected override void SendLedStatus(bool forceSend = false)
        {
            SendLedState(forceSend);
        }

        public override bool SupportsVariableBrightness => true;

        protected override void SendMainBrightness(bool forceSend = false)
        {
            SendLedState(forceSend);
        }

        protected override void SendAltBrightness(bool forceSend = false)
        {
            SendLedState(forceSend);
        }

        protected override void SendBacklightState(bool forceSend = false)
        {
            SendLedState(forceSend);
        }

        private void SendLedState(bool forceSend)
        {
            byte byteMainBrightness, byteAltBrightness, ledStatusByte;

            // Backlit overrides the LED status and the percentages: both levels go to full and the
            // value byte is fixed at 1.
            if (DisplayAsBacklit)
            {
                byteMainBrightness = MaxLedBrightness;
                byteAltBrightness = MaxLedBrightness;
                ledStatusByte = 1;
            }
            else
            {
                var ledStatus = LedStatus;
                byteMainBrightness = ConvertDoubleToByte(MainBrightnessPercentage);
                byteAltBrightness = ConvertDoubleToByte(AltBrightnessPercentage);
                // Dim is shown as On at reduced levels. With main at 50%, the byte 127 becomes
                // (byte)(127 * 0.2) = 25.
                if (ledStatus == LedStatus.Dim)
                {
                    byteMainBrightness = (byte)(byteMainBrightness * AltBrightness);
                    byteAltBrightness = (byte)(byteAltBrightness * AltBrightness);
                    ledStatus = LedStatus.On;
                }
                ledStatusByte = TileLed.GetTileLedValueFromLedStatus(ledStatus);
            }

            // Each comparison boxes the byte against the nullable cache, so a null cache never
            // matches and triggers a send. The cache is updated before queueing, and the order is
            // main level, alternate level, then value.
            if (!byteMainBrightness.Equals(mainBrightness) || forceSend)
            {
                mainBrightness = byteMainBrightness;
                SendMainBrightnessToTile(byteMainBrightness);
            }
            if (!byteAltBrightness.Equals(highlightBrightness) || forceSend)
            {
                highlightBrightness = byteAltBrightness;
                SendAltBrightnessToTile(byteAltBrightness);
            }
            if (!ledStatusByte.Equals(sentLedStatus) || forceSend)
            {
                sentLedStatus = ledStatusByte;
                SendLedValueToTile(ledStatusByte);
            }
        }

        public override string ToString()
        {
            return $"Monoled {m_num} State {LedStatus}, Main percentage {MainBrightnessPercentage}, Alt percentage {AltBrightnessPercentage} Backlit {DisplayAsBacklit}";
        }
    }
}
