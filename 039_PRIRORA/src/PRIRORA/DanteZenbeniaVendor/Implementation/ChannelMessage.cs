/*
 * Describes one input channel's preamp state as a raw 16-bit gain plus pad and phantom flags, with
 * helpers to map raw gain to decibel-style floats and back.
 */
namespace PRIRORA.DanteZenbeniaVendor.Implementation
{
    public struct ChannelMessage
    {
        public ChannelMessage(byte channelNumber, ushort gain, bool phantom, bool pad)
        {
            this.ChannelNumber = channelNumber;
            this.Gain = gain;
            this.Phantom = phantom;
            this.Pad = pad;
        }

        public static float ConvertReceivedGainValue(ushort value)
        {
            // Raw 0x8100 gives (0x8100 - 0x8000) / 256 = 256 / 256 = 1.0, and sending 1.0 gives
            // 256 + 0x8000 = 0x8100.
            return (value - 0x8000) / 256f;
        }

        public static ushort ConvertGainValueToSend(float value)
        {
            return (ushort)((value * 256) + 0x8000);
        }

        public byte ChannelNumber { get; }

        public ushort Gain { get; }

        public bool Phantom { get; }

        public bool Pad { get; }
    }
}
