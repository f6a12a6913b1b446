/*
 * Command that changes how an event is triggered, carrying the new trigger type next to the
 * inherited event id; tag number 1 belongs to this subtype and does not collide with the base's
 * field 1.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class SetEventTriggerTypeValueEventArgs : EventCmdValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private EventTriggerType m_newTriggerType;

        public SetEventTriggerTypeValueEventArgs(int uniqueId, EventTriggerType newTriggerType)
            : base(uniqueId)
        {
            m_newTriggerType = newTriggerType;
        }

        public SetEventTriggerTypeValueEventArgs()
        {
        }

        public EventTriggerType NewTriggerType
        {
            get
            {
                return m_newTriggerType;
            }
        }
    }
}
