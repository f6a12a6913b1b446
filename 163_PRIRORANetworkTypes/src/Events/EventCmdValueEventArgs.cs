/*
 * Root of the command messages that act on one event, identified by a unique id; each subtype adds
 * the data for one command, such as renaming, retyping, selecting, deleting or enabling. Every
 * subtype is registered twice, with a ProtoInclude tag for protobuf-net and with KnownType for
 * DataContractSerializer, so a new command type needs both entries.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
    /// <summary>
    /// ProtoInclude tags start at 100, above this type's own member number 1, and become part of
    /// the wire format, so an existing tag must keep its type.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(100, typeof(SetEventNameValueEventArgs))]
    [ProtoInclude(101, typeof(SetEventTypeValueEventArgs))]
    [ProtoInclude(102, typeof(SelectEventValueEventArgs))]
    [ProtoInclude(103, typeof(AddEventSourceValueEventArgs))]
    [ProtoInclude(104, typeof(AddEventDestinationValueEventArgs))]
    [ProtoInclude(105, typeof(EventSourceCmdValueEventArgs))]
    [ProtoInclude(106, typeof(EventDestinationCmdValueEventArgs))]
    [ProtoInclude(107, typeof(SetEventTriggerTypeValueEventArgs))]
    [ProtoInclude(108, typeof(DeleteEventValueEventArgs))]
    [ProtoInclude(109, typeof(SetEventTallySourceIdValueEventArgs))]
    [ProtoInclude(110, typeof(SetEventEnabledValueEventArgs))]
    [ProtoInclude(111, typeof(DuplicateEventValueEventArgs))]
    [KnownType(typeof(SetEventNameValueEventArgs))]
    [KnownType(typeof(SetEventTypeValueEventArgs))]
    [KnownType(typeof(SelectEventValueEventArgs))]
    [KnownType(typeof(AddEventSourceValueEventArgs))]
    [KnownType(typeof(AddEventDestinationValueEventArgs))]
    [KnownType(typeof(SetEventTriggerTypeValueEventArgs))]
    [KnownType(typeof(EventSourceCmdValueEventArgs))]
    [KnownType(typeof(EventDestinationCmdValueEventArgs))]
    [KnownType(typeof(DeleteEventValueEventArgs))]
    [KnownType(typeof(SetEventTallySourceIdValueEventArgs))]
    [KnownType(typeof(SetEventEnabledValueEventArgs))]
    [KnownType(typeof(DuplicateEventValueEventArgs))]
    [DataContract]
    public class EventCmdValueEventArgs : ValueEventArgs
    {
        // Field 1 of the root; fields added by subtypes are written in their own nested messages.
        [DataMember]
        [ProtoMember(1)]
        private int m_uniqueId;

        public EventCmdValueEventArgs(int uniqueId)
        {
            m_uniqueId = uniqueId;
        }

        public EventCmdValueEventArgs()
        {
        }

        public int UniqueId
        {
            get
            {
                return m_uniqueId;
            }
        }
    }
}
