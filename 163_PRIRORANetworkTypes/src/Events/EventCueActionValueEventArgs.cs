/*
 * Describes which cue action a module of an event triggers: each entry ties an event id and a
 * module id in that event to a cue id and an action index. The list type bundles several entries
 * into one message and keeps them in order, without any duplicate checks.
 */
using ProtoBuf;
using System.Runtime.Serialization;


namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class EventCueActionListValueEventArgs : ValueEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        private System.Collections.Generic.List<EventCueActionValueEventArgs> m_cueActionList;

        /// <summary>
        /// Keeps the caller's list object, so later changes to it show through CueActionList; a
        /// null argument stays null.
        /// </summary>
        public EventCueActionListValueEventArgs(System.Collections.Generic.List<EventCueActionValueEventArgs> cueActionList)
        {
            m_cueActionList = cueActionList;
        }

        /// <summary>
        /// Starts with an empty list, so a message whose list was empty, which protobuf writes as
        /// no field at all, reads back as an empty list rather than null.
        /// </summary>
        public EventCueActionListValueEventArgs()
        {
            m_cueActionList = new System.Collections.Generic.List<EventCueActionValueEventArgs>();
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers can add to it.
        /// </summary>
        public System.Collections.Generic.List<EventCueActionValueEventArgs> CueActionList
        {
            get
            {
                return m_cueActionList;
            }
        }
    }

    [ProtoContract]
    [DataContract]
    public class EventCueActionValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_eventUniqueId;

        [DataMember]
        [ProtoMember(2)]
        private int m_eventModuleUniqueId;

        [ProtoMember(3)]
        [DataMember]
        private int m_cueUniqueId;

        [DataMember]
        [ProtoMember(4)]
        private int m_actionIndex;

        public EventCueActionValueEventArgs(int eventUniqueId, int eventModuleUniqueId,
            int cueUniqueId, int actionIndex)
        {
            m_eventUniqueId = eventUniqueId;
            m_eventModuleUniqueId = eventModuleUniqueId;
            m_cueUniqueId = cueUniqueId;
            m_actionIndex = actionIndex;
        }

        public EventCueActionValueEventArgs()
        {
        }

        public int EventUniqueId
        {
            get
            {
                return m_eventUniqueId;
            }
        }

        public int EventModuleUniqueId
        {
            get
            {
                return m_eventModuleUniqueId;
            }
        }

        public int CueUniqueId
        {
            get
            {
                return m_cueUniqueId;
            }
        }

        public int ActionIndex
        {
            get
            {
                return m_actionIndex;
            }
        }
    }
}
