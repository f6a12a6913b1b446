/*
 * Three-byte channel message: the id-plus-channel byte, then note and velocity, each cut to its
 * low eight bits by MakeByteArray.
 */
namespace PRIRORA.IpMidi.Midi
{
    public class NoteOff : ChannelMessage
    {
        private readonly int note_;
        private readonly int velocity_;


        public NoteOff(int channel, int note, int velocity)
            : base(MidiMsgId.NoteOff, channel)
        {
            note_ = note;
            velocity_ = velocity;
        }


        public override byte[] ToBinary()
        {
            return MidiUtils.MakeByteArray(MsgIdPlusMidiChan, note_, velocity_);
        }
    }
}
