/*
 * Command identified only by its type; the event and source ids live in the base, under
 * ProtoInclude tag 101.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class DeleteEventSourceValueEventArgs : EventSourceCmdValueEventArgs
  {
    public DeleteEventSourceValueEventArgs(int eventUniqueId, int sourceUniqueId) : base(eventUniqueId, sourceUniqueId)
    {
    }

    public DeleteEventSourceValueEventArgs() : base() { }
  }
}
