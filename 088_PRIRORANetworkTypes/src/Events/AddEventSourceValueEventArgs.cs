/*
 * Command payload holding only one unique id in the base UniqueId, carried as ProtoInclude tag
 * 103.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Events
{
  [DataContract]
  [ProtoContract]
  public class AddEventSourceValueEventArgs : EventCmdValueEventArgs
  {
    public AddEventSourceValueEventArgs(int uniqueId) : base(uniqueId)
    {
    }

    public AddEventSourceValueEventArgs() { }
  }
}
