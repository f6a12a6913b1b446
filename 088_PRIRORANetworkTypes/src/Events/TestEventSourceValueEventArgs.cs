/*
 * Source command with an on flag as tag 1 next to the inherited ids, registered as subtype tag 104
 * in the source base.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class TestEventSourceValueEventArgs : EventSourceCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private bool m_on;

    public TestEventSourceValueEventArgs(int eventUniqueId, int sourceUniqueId, bool on) : base(eventUniqueId, sourceUniqueId)
    {
      this.m_on = on;
    }

    public TestEventSourceValueEventArgs() : base() { }

    public bool On { get => m_on; }
  }
}
