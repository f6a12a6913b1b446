/*
 * Snapshot of one destination: its unique id, its type and its settings. The settings field is
 * typed as the abstract settings base, so protobuf-net and DataContract restore whichever concrete
 * kind was sent.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class EventDestinationValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_uniqueId;

        [DataMember]
        [ProtoMember(2)]
        private EventDestinationType m_type;

        [DataMember]
        [ProtoMember(3)]
        private EventDestinationSettingsValueEventArgs m_settings;

        /// <summary>
        /// Type and settings are stored as given; nothing here checks that the settings subtype
        /// matches the type, and settings may be null.
        /// </summary>
        public EventDestinationValueEventArgs(int uniqueId, EventDestinationType type, EventDestinationSettingsValueEventArgs settings)
        {
            m_uniqueId = uniqueId;
            m_type = type;
            m_settings = settings;
        }

        public EventDestinationValueEventArgs()
        {
        }

        public int UniqueId
        {
            get
            {
                return m_uniqueId;
            }
        }

        public EventDestinationType Type
        {
            get
            {
                return m_type;
            }
        }

        public EventDestinationSettingsValueEventArgs Settings
        {
            get
            {
                return m_settings;
            }
        }
    }
}
