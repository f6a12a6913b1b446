/*
 * Three-byte channel message: the id-plus-channel byte, then note and velocity, each cut to its
 * low eight bits by MakeByteArray.
 */
namespace PRIRORA.IpMidi.Midi
{
    public class NoteOn : ChannelMessage
    {
        private readonly int note_;
        private readonly int velocity_;


        public NoteOn(int channel, int note, int velocity)
            : base(MidiMsgId.NoteOn, channel)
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
