/*
 * Carries one enabled flag for all ids in the inherited array, which the base copies from the
 * caller; the flag is sent as tag 1.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class SetEventListEnabledValueEventArgs : EventListCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private bool m_isEnabled;

    public SetEventListEnabledValueEventArgs(int[] uniqueIds, bool isEnabled) : base(uniqueIds)
    {
      this.m_isEnabled = isEnabled;
    }

    public SetEventListEnabledValueEventArgs() : base() { }

    public bool IsEnabled { get => m_isEnabled; }
  }
}
