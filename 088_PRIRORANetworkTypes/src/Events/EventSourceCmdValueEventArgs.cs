/*
 * Adds a source unique id to the base's event id and registers the seven source commands as
 * ProtoInclude numbers 100 to 106 with matching KnownType entries. The numbering is local to this
 * type, itself included as tag 105 in EventCmdValueEventArgs, so it may repeat the base's numbers,
 * but each must stay fixed for stored or in-flight data to decode.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  [ProtoInclude(100, typeof(SetEventSourceTypeValueEventArgs))]
  [ProtoInclude(101, typeof(DeleteEventSourceValueEventArgs))]
  [ProtoInclude(102, typeof(SelectEventSourceValueEventArgs))]
  [ProtoInclude(103, typeof(ConfigureEventSourceValueEventArgs))]
  [ProtoInclude(104, typeof(TestEventSourceValueEventArgs))]
  [ProtoInclude(105, typeof(SetEventSourceEnabledValueEventArgs))]
  [ProtoInclude(106, typeof(SetEventSourceIgnoredValueEventArgs))]
  [KnownType(typeof(SetEventSourceTypeValueEventArgs))]
  [KnownType(typeof(DeleteEventSourceValueEventArgs))]
  [KnownType(typeof(SelectEventSourceValueEventArgs))]
  [KnownType(typeof(ConfigureEventSourceValueEventArgs))]
  [KnownType(typeof(TestEventSourceValueEventArgs))]
  [KnownType(typeof(SetEventSourceEnabledValueEventArgs))]
  [KnownType(typeof(SetEventSourceIgnoredValueEventArgs))]
  public class EventSourceCmdValueEventArgs : EventCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private int m_sourceUniqueId;

    public EventSourceCmdValueEventArgs(int eventUniqueId, int sourceUniqueId) : base(eventUniqueId)
    {
      this.m_sourceUniqueId = sourceUniqueId;
    }

    /// <summary>
    /// Public, unlike the destination counterpart, so callers can build a source command whose ids
    /// are both zero.
    /// </summary>
    public EventSourceCmdValueEventArgs() : base() { }

    public int SourceUniqueId { get => m_sourceUniqueId; }
  }
}
