/*
 * Command that changes the type of one destination in an event, carrying the new type as field 1
 * of this subtype next to the inherited event and destination ids.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class SetEventDestinationTypeValueEventArgs : EventDestinationCmdValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private EventDestinationType m_newType;

        /// <summary>
        /// The new type is stored as given, with no comparison against any current type.
        /// </summary>
        public SetEventDestinationTypeValueEventArgs(int eventUniqueId, int destinationUniqueId, EventDestinationType newType)
            : base(eventUniqueId, destinationUniqueId)
        {
            m_newType = newType;
        }

        public SetEventDestinationTypeValueEventArgs()
        {
        }

        public EventDestinationType NewType
        {
            get
            {
                return m_newType;
            }
        }
    }
}
