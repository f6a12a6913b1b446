/*
 * Single-id command with no own fields, included as tag 102 in EventCmdValueEventArgs.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class SelectEventValueEventArgs : EventCmdValueEventArgs
  {
    public SelectEventValueEventArgs(int uniqueId) : base(uniqueId)
    {
    }

    public SelectEventValueEventArgs() : base() { }
  }
}
