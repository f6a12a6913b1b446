/*
 * Base for commands that target one source inside one event, mirroring the destination command
 * base: the event id goes to the base and the source id is kept here as field 1 of this level. The
 * set-type, delete, select, configure and test commands are registered as its subtypes for
 * protobuf-net and DataContract.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [ProtoInclude(100, typeof(SetEventSourceTypeValueEventArgs))]
    [ProtoInclude(101, typeof(DeleteEventSourceValueEventArgs))]
    [ProtoInclude(102, typeof(SelectEventSourceValueEventArgs))]
    [ProtoInclude(103, typeof(ConfigureEventSourceValueEventArgs))]
    [ProtoInclude(104, typeof(TestEventSourceValueEventArgs))]
    [KnownType(typeof(SetEventSourceTypeValueEventArgs))]
    [KnownType(typeof(DeleteEventSourceValueEventArgs))]
    [KnownType(typeof(SelectEventSourceValueEventArgs))]
    [KnownType(typeof(ConfigureEventSourceValueEventArgs))]
    [KnownType(typeof(TestEventSourceValueEventArgs))]
    [DataContract]
    public class EventSourceCmdValueEventArgs : EventCmdValueEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        private int m_sourceUniqueId;

        public EventSourceCmdValueEventArgs(int eventUniqueId, int sourceUniqueId)
            : base(eventUniqueId)
        {
            m_sourceUniqueId = sourceUniqueId;
        }

        /// <summary>
        /// Public here, unlike the protected one on the destination command base.
        /// </summary>
        public EventSourceCmdValueEventArgs()
        {
        }

        public int SourceUniqueId
        {
            get
            {
                return m_sourceUniqueId;
            }
        }
    }
}
