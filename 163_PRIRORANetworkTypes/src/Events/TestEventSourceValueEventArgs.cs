/*
 * Command to test one source of an event, carrying an on/off flag beside the inherited event and
 * source ids; the flag is field 1 of this subtype, separate from the id fields in the base levels.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class TestEventSourceValueEventArgs : EventSourceCmdValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private bool m_on;

        public TestEventSourceValueEventArgs(int eventUniqueId, int sourceUniqueId, bool on)
            : base(eventUniqueId, sourceUniqueId)
        {
            m_on = on;
        }

        public TestEventSourceValueEventArgs()
        {
        }

        public bool On
        {
            get
            {
                return m_on;
            }
        }
    }
}
