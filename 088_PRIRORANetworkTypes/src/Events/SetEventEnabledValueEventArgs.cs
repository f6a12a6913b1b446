/*
 * Per-event command adding an enabled flag as tag 1; the list variant carries the same flag for
 * many ids at once.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class SetEventEnabledValueEventArgs : EventCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private bool m_isEnabled;

    public SetEventEnabledValueEventArgs(int uniqueId, bool isEnabled) : base(uniqueId)
    {
      this.m_isEnabled = isEnabled;
    }

    public SetEventEnabledValueEventArgs() : base() { }

    public bool IsEnabled { get => m_isEnabled; }
  }
}
