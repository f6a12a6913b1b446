/*
 * Command payload carrying only one unique id in the base UniqueId, serialized as ProtoInclude tag
 * 104 of EventCmdValueEventArgs.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class AddEventDestinationValueEventArgs : EventCmdValueEventArgs
  {
    public AddEventDestinationValueEventArgs(int uniqueId) : base(uniqueId)
    {
    }

    public AddEventDestinationValueEventArgs() { }
  }
}
