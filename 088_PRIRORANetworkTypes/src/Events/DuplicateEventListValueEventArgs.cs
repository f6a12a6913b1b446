/*
 * Id-list command distinguished only by its type, registered as ProtoInclude tag 100 on the list
 * base; the ids are copied on construction.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class DuplicateEventListValueEventArgs : EventListCmdValueEventArgs
  {
    public DuplicateEventListValueEventArgs(int[] eventUniqueIds) : base(eventUniqueIds)
    {
    }

    public DuplicateEventListValueEventArgs() : base() { }
  }
}
