/*
 * Channel message encoded as three bytes: the id-plus-channel byte, the note and the pressure,
 * each int cut to its low eight bits by MakeByteArray.
 */
namespace PRIRORA.IpMidi.Midi
{
    public class AfterTouch : ChannelMessage
    {
        private readonly int note_;
        private readonly int pressure_;


        public AfterTouch(int channel, int note, int pressure)
            : base(MidiMsgId.AfterTouch, channel)
        {
            note_ = note;
            pressure_ = pressure;
        }


        public override byte[] ToBinary() {
            return MidiUtils.MakeByteArray(MsgIdPlusMidiChan, note_, pressure_);
        }
    }
}
