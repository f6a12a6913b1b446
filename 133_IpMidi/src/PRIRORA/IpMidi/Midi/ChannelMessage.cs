/*
 * Base for messages tied to a channel; MsgIdPlusMidiChan bitwise-ORs the id's integer code with
 * the channel to give the first byte that subclasses encode.
 */
namespace PRIRORA.IpMidi.Midi
{
    public abstract class ChannelMessage : MidiMessage
    {
        private int channel_;


        protected ChannelMessage(MidiMsgId messageId, int channel)
            : base(messageId)
        {
            Channel = channel;
        }


        protected int Channel
        {
            get => channel_;
            set => channel_ = value;
        }


        protected int MsgIdPlusMidiChan
        {
            get
            {
                return MessageId.MidiMsgCode() | Channel;
            }
        }
    }
}
