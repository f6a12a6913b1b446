/*
 * Base for commands that target one destination inside one event: the event id goes to the base
 * and the destination id is kept here. Its subtypes, for setting the type, deleting, selecting,
 * configuring or testing a destination, are tagged here rather than on the root, because
 * protobuf-net nests each level's subtypes under their direct parent.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [ProtoInclude(100, typeof(SetEventDestinationTypeValueEventArgs))]
    [ProtoInclude(101, typeof(DeleteEventDestinationValueEventArgs))]
    [ProtoInclude(102, typeof(SelectEventDestinationValueEventArgs))]
    [ProtoInclude(103, typeof(ConfigureEventDestinationValueEventArgs))]
    [ProtoInclude(104, typeof(TestEventDestinationValueEventArgs))]
    [KnownType(typeof(SetEventDestinationTypeValueEventArgs))]
    [KnownType(typeof(DeleteEventDestinationValueEventArgs))]
    [KnownType(typeof(SelectEventDestinationValueEventArgs))]
    [KnownType(typeof(ConfigureEventDestinationValueEventArgs))]
    [KnownType(typeof(TestEventDestinationValueEventArgs))]
    [DataContract]
    public class EventDestinationCmdValueEventArgs : EventCmdValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_destinationUniqueId;

        public EventDestinationCmdValueEventArgs(int eventUniqueId, int destinationUniqueId)
            : base(eventUniqueId)
        {
            m_destinationUniqueId = destinationUniqueId;
        }

        /// <summary>
        /// Protected, so only subtypes and the serializers create empty instances.
        /// </summary>
        protected EventDestinationCmdValueEventArgs()
        {
        }

        public int DestinationUniqueId
        {
            get
            {
                return m_destinationUniqueId;
            }
        }
    }
}
