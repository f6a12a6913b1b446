/*
 * Root of the per-event command payloads: it stores one event unique id as tag 1 and registers
 * each direct subtype for both protobuf-net and the data contract serializer. protobuf-net writes
 * a subtype's members nested under its ProtoInclude number, so the numbers 100 to 111 must stay
 * fixed and unique for existing data to decode. The KnownType list lets the data contract
 * serializer accept the same subtypes where this base type is declared, so a new command type
 * needs both entries.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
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
  [KnownType(typeof(EventSourceCmdValueEventArgs))]
  [KnownType(typeof(EventDestinationCmdValueEventArgs))]
  [KnownType(typeof(SetEventTriggerTypeValueEventArgs))]
  [KnownType(typeof(DeleteEventValueEventArgs))]
  [KnownType(typeof(SetEventTallySourceIdValueEventArgs))]
  [KnownType(typeof(SetEventEnabledValueEventArgs))]
  [KnownType(typeof(DuplicateEventValueEventArgs))]
  public class EventCmdValueEventArgs : ValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private int m_uniqueId;

    /// <summary>
    /// No subtype shown overrides this, so each of them reports false too.
    /// </summary>
    public override bool CanBeConsideredImmutable { get => false; }

    public int UniqueId { get => m_uniqueId; }

    public EventCmdValueEventArgs(int uniqueId)
    {
      m_uniqueId = uniqueId;
    }

    public EventCmdValueEventArgs() : base() { }

  }
}
