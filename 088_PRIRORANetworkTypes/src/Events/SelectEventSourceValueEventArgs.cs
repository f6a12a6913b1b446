/*
 * Source command whose only data are the inherited event and source ids; its subtype tag is 102.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class SelectEventSourceValueEventArgs : EventSourceCmdValueEventArgs
  {
    public SelectEventSourceValueEventArgs(int eventUniqueId, int sourceUniqueId) : base(eventUniqueId, sourceUniqueId)
    {
    }

    public SelectEventSourceValueEventArgs() : base() { }
  }
}
