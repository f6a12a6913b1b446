/*
 * Command that changes the type of one source in an event; the new source type is this subtype's
 * own field 1, while the event and source ids come from the source command base.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class SetEventSourceTypeValueEventArgs : EventSourceCmdValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private EventSourceType m_newType;

        public SetEventSourceTypeValueEventArgs(int eventUniqueId, int sourceUniqueId, EventSourceType newType)
            : base(eventUniqueId, sourceUniqueId)
        {
            m_newType = newType;
        }

        public SetEventSourceTypeValueEventArgs()
        {
        }

        public EventSourceType NewType
        {
            get
            {
                return m_newType;
            }
        }
    }
}
