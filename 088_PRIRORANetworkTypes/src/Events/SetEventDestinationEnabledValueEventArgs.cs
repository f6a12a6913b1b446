/*
 * Destination command adding one enabled flag as protobuf tag 1, which does not collide with the
 * base's tag 1 because protobuf-net nests each level's members; a parameterless build leaves it
 * false.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class SetEventDestinationEnabledValueEventArgs : EventDestinationCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private bool m_isEnabled;

    public SetEventDestinationEnabledValueEventArgs(int eventUniqueId, int destinationUniqueId, bool isEnabled) : base(eventUniqueId, destinationUniqueId)
    {
      this.m_isEnabled = isEnabled;
    }

    public SetEventDestinationEnabledValueEventArgs() : base() { }

    public bool IsEnabled { get => m_isEnabled; }
  }
}
