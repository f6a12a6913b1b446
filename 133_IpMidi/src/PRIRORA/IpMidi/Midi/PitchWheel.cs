/*
 * Three-byte channel message whose two data bytes are the constructor's controller and value
 * arguments in that order, each cut to eight bits by MakeByteArray.
 */
namespace PRIRORA.IpMidi.Midi
{
    public class PitchWheel : ChannelMessage
    {
        private readonly int control_;
        private readonly int value_;


        public PitchWheel(int channel, int controller, int value) 
            : base(MidiMsgId.PitchWheel, channel)
        {
            control_ = controller;
            value_ = value;
        }


        public override byte[] ToBinary()
        {
            return MidiUtils.MakeByteArray(MsgIdPlusMidiChan, control_, value_);
        }
    }
}
