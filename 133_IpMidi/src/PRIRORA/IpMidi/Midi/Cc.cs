namespace PRIRORA.IpMidi.Midi
{
    /// <summary>
    /// Control change: status-plus-channel, controller number, value, each cast to a byte unchecked.
    /// </summary>
    public class Cc : ChannelMessage
    {
        private readonly int controller_;
        private readonly int value_;


        public Cc(int channel, int controller, int value)
            : base(MidiMsgId.Controller, channel)
        {
            controller_ = controller;
            value_ = value;
        }


        public override byte[] ToBinary()
        {
            return MidiUtils.MakeByteArray(MsgIdPlusMidiChan, controller_, value_);
        }
    }
}
