using System.Linq;

namespace PRIRORA.IpMidi.Midi
{
    /// <summary>
    /// Base for every MIDI message; each subtype supplies its own byte encoding.
    /// </summary>
    public abstract class MidiMessage
    {
        private readonly MidiMsgId messageId_;


        protected MidiMessage(MidiMsgId messageId)
        {
            messageId_ = messageId;
        }


        public MidiMsgId MessageId
        {
            get
            {
                return messageId_;
            }
        }


        /// <summary>
        /// Base equality compares runtime type and the encoded bytes, so two messages of one type
        /// match only when their data is the same.
        /// </summary>
        public virtual bool EqTo(MidiMessage other)
        {
            return GetType() == other.GetType() && ToBinary().SequenceEqual(other.ToBinary());
        }


        public abstract byte[] ToBinary();
    }
}
