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
        /// Base equality only compares runtime type, so two messages of one type match even with
        /// different data.
        /// </summary>
        public virtual bool EqTo(MidiMessage other)
        {
            return GetType() == other.GetType();
        }


        public abstract byte[] ToBinary();
    }
}
