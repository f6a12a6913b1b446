/*
 * Per-event command carrying an integer tally source id as tag 1; it is stored unchecked, so zero
 * or negative values pass through, under subtype tag 109.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class SetEventTallySourceIdValueEventArgs : EventCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private int m_eventTallySourceId;

    public int EventTallySourceId { get => m_eventTallySourceId; }

    public SetEventTallySourceIdValueEventArgs(int uniqueId, int eventTallySourceId) : base(uniqueId)
    {
      this.m_eventTallySourceId = eventTallySourceId;
    }

    public SetEventTallySourceIdValueEventArgs() : base() { }
  }
}
