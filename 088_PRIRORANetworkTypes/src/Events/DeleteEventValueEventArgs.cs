/*
 * Command with no fields of its own; only the base UniqueId travels, under ProtoInclude tag 108.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class DeleteEventValueEventArgs : EventCmdValueEventArgs
  {
    public DeleteEventValueEventArgs(int eventUniqueId) : base(eventUniqueId)
    {
    }

    public DeleteEventValueEventArgs() : base() { }
  }
}
