/*
 * Destination command without own fields, identified on the wire by ProtoInclude tag 102 in the
 * destination base.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class SelectEventDestinationValueEventArgs : EventDestinationCmdValueEventArgs
  {
    public SelectEventDestinationValueEventArgs(int eventUniqueId, int destinationUniqueId) : base(eventUniqueId, destinationUniqueId)
    {
    }

    public SelectEventDestinationValueEventArgs() : base() { }
  }
}
