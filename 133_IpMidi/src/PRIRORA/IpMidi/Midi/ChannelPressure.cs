/*
 * Two-byte channel message: the id-plus-channel byte, then the pressure value, which matches Len
 * returning 2 for this id.
 */
namespace PRIRORA.IpMidi.Midi
{
    public class ChannelPressure : ChannelMessage
    {
        private readonly int pressure_;


        public ChannelPressure(int channel, int value) : base(MidiMsgId.ChannelPressure, channel)
        {
            pressure_ = value;
        }

        public override byte[] ToBinary()
        {
            return MidiUtils.MakeByteArray(MsgIdPlusMidiChan, pressure_);
        }
    }
}
