/*
 * Command that sets which tally source id an event uses, carrying that integer next to the event's
 * own unique id; the value is stored as given, without any range check.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class SetEventTallySourceIdValueEventArgs : EventCmdValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_eventTallySourceId;

        public SetEventTallySourceIdValueEventArgs(int uniqueId, int eventTallySourceId)
            : base(uniqueId)
        {
            m_eventTallySourceId = eventTallySourceId;
        }

        public SetEventTallySourceIdValueEventArgs()
        {
        }

        public int EventTallySourceId
        {
            get
            {
                return m_eventTallySourceId;
            }
        }
    }
}
