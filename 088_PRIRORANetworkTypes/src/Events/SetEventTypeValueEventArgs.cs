/*
 * Per-event command carrying the new event type enum as tag 1, registered as subtype tag 101;
 * without arguments it holds the enum's zero value.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class SetEventTypeValueEventArgs : EventCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private EventType m_newType;

    public SetEventTypeValueEventArgs(int uniqueId, EventType newType) : base(uniqueId)
    {
      this.m_newType = newType;
    }

    public SetEventTypeValueEventArgs() : base() { }

    public EventType NewType { get => m_newType; }
  }
}
