/*
 * List command with no own fields; the base constructor copies the ids array, so a null array
 * throws there.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class DeleteEventListValueEventArgs : EventListCmdValueEventArgs
  {
    public DeleteEventListValueEventArgs(int[] eventUniqueIds) : base(eventUniqueIds)
    {
    }

    public DeleteEventListValueEventArgs() : base() { }
  }
}
