/*
 * Adds a destination unique id to the base's event id and registers the six destination commands
 * as ProtoInclude numbers 100 to 105. These numbers live in this class's own tag space, nested
 * below tag 106 of EventCmdValueEventArgs, so they do not clash with the base's 100 to 111.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  [ProtoInclude(100, typeof(SetEventDestinationTypeValueEventArgs))]
  [ProtoInclude(101, typeof(DeleteEventDestinationValueEventArgs))]
  [ProtoInclude(102, typeof(SelectEventDestinationValueEventArgs))]
  [ProtoInclude(103, typeof(ConfigureEventDestinationValueEventArgs))]
  [ProtoInclude(104, typeof(TestEventDestinationValueEventArgs))]
  [ProtoInclude(105, typeof(SetEventDestinationEnabledValueEventArgs))]
  [KnownType(typeof(SetEventDestinationTypeValueEventArgs))]
  [KnownType(typeof(DeleteEventDestinationValueEventArgs))]
  [KnownType(typeof(SelectEventDestinationValueEventArgs))]
  [KnownType(typeof(ConfigureEventDestinationValueEventArgs))]
  [KnownType(typeof(TestEventDestinationValueEventArgs))]
  [KnownType(typeof(SetEventDestinationEnabledValueEventArgs))]
  public class EventDestinationCmdValueEventArgs : EventCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private int m_destinationUniqueId;

    public EventDestinationCmdValueEventArgs(int eventUniqueId, int destinationUniqueId) : base(eventUniqueId)
    {
      this.m_destinationUniqueId = destinationUniqueId;
    }

    /// <summary>
    /// Protected, so only subtypes, or serializers that call non-public constructors, can create an
    /// instance without ids.
    /// </summary>
    protected EventDestinationCmdValueEventArgs() : base()
    {

    }

    public int DestinationUniqueId { get => m_destinationUniqueId; }
  }
}
