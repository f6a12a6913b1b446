/*
 * Destination command with one on flag as tag 1, included as subtype tag 104; the source
 * counterpart has the same shape.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class TestEventDestinationValueEventArgs : EventDestinationCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private bool m_on;

    public TestEventDestinationValueEventArgs(int eventUniqueId, int destinationUniqueId, bool on) : base(eventUniqueId, destinationUniqueId)
    {
      this.m_on = on;
    }

    public TestEventDestinationValueEventArgs() : base() { }

    public bool On { get => m_on; }
  }
}
