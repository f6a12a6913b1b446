/*
 * Source command holding the new source type enum as tag 1, registered as subtype tag 100; the
 * parameterless constructor leaves it at the enum's zero value.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class SetEventSourceTypeValueEventArgs : EventSourceCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private EventSourceType m_newType;

    public SetEventSourceTypeValueEventArgs(int eventUniqueId, int sourceUniqueId, EventSourceType newType) : base(eventUniqueId, sourceUniqueId)
    {
      this.m_newType = newType;
    }

    public SetEventSourceTypeValueEventArgs() : base() { }

    public EventSourceType NewType { get => m_newType; }
  }
}
