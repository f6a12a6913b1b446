/*
 * Command that changes the type of the event itself, as opposed to one of its sources or
 * destinations, carrying the new event type with the event's unique id.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class SetEventTypeValueEventArgs : EventCmdValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private EventType m_newType;

        public SetEventTypeValueEventArgs(int uniqueId, EventType newType)
            : base(uniqueId)
        {
            m_newType = newType;
        }

        public SetEventTypeValueEventArgs()
        {
        }

        public EventType NewType
        {
            get
            {
                return m_newType;
            }
        }
    }
}
