/*
 * Per-event command holding the new trigger type enum as tag 1, included as tag 107 in the event
 * command base; no value check is made.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class SetEventTriggerTypeValueEventArgs : EventCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private EventTriggerType m_newTriggerType;

    public SetEventTriggerTypeValueEventArgs(int uniqueId, EventTriggerType newTriggerType) : base(uniqueId)
    {
      this.m_newTriggerType = newTriggerType;
    }

    public SetEventTriggerTypeValueEventArgs() : base() { }

    public EventTriggerType NewTriggerType { get => m_newTriggerType; }
  }
}
