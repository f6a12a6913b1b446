/*
 * Source command adding an enabled flag, tag 1 in its own nested message, to the inherited event
 * and source ids; registered as ProtoInclude tag 105 in the source base.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class SetEventSourceEnabledValueEventArgs : EventSourceCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private bool m_isEnabled;

    public SetEventSourceEnabledValueEventArgs(int eventUniqueId, int sourceUniqueId, bool isEnabled) : base(eventUniqueId, sourceUniqueId)
    {
      this.m_isEnabled = isEnabled;
    }

    public SetEventSourceEnabledValueEventArgs() : base() { }

    public bool IsEnabled { get => m_isEnabled; }
  }
}
