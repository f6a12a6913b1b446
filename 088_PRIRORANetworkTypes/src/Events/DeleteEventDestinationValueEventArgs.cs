/*
 * Command with no fields of its own; the event and destination ids come from the base, where its
 * ProtoInclude tag is 101.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class DeleteEventDestinationValueEventArgs : EventDestinationCmdValueEventArgs
  {
    public DeleteEventDestinationValueEventArgs(int eventUniqueId, int destinationUniqueId) : base(eventUniqueId, destinationUniqueId)
    {
    }

    public DeleteEventDestinationValueEventArgs() : base() { }
  }
}
