/*
 * Destination command carrying the new destination type as protobuf tag 1, registered as subtype
 * tag 100; without a constructor argument the field holds the enum's zero value.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class SetEventDestinationTypeValueEventArgs : EventDestinationCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private EventDestinationType m_newType;

    public SetEventDestinationTypeValueEventArgs(int eventUniqueId, int destinationUniqueId, EventDestinationType newType) : base(eventUniqueId, destinationUniqueId)
    {
      this.m_newType = newType;
    }

    public SetEventDestinationTypeValueEventArgs() : base() { }

    public EventDestinationType NewType { get => m_newType; }
  }
}
