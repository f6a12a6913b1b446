/*
 * Per-event command carrying a new name as tag 1; the string is stored without any check for null
 * or empty.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class SetEventNameValueEventArgs : EventCmdValueEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private string m_newName;

    public SetEventNameValueEventArgs(int uniqueId, string newName) : base(uniqueId)
    {
      this.m_newName = newName;
    }

    public SetEventNameValueEventArgs() : base() { }

    public string NewName { get => m_newName; }
  }
}
