/*
 * Source command adding an ignored flag, separate from the enabled flag of its sibling command,
 * sent as tag 1 under subtype tag 106.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class SetEventSourceIgnoredValueEventArgs : EventSourceCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private bool m_isIgnored;

    public SetEventSourceIgnoredValueEventArgs(int eventUniqueId, int sourceUniqueId, bool isIgnored) : base(eventUniqueId, sourceUniqueId)
    {
      this.m_isIgnored = isIgnored;
    }

    public SetEventSourceIgnoredValueEventArgs() : base() { }

    public bool IsIgnored { get => m_isIgnored; }
  }
}
