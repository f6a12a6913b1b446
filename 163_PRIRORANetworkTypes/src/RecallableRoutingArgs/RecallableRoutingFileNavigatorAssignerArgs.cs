/*
 * Extends the file navigator assigner message with the current patch name and a save-inhibited
 * flag, under protobuf tags 1 and 2.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.RecallableRoutingArgs
{
  [DataContract]
  [ProtoContract]
  public class RecallableRoutingFileNavigatorAssignerArgs : FileNavigatorAssignerArgs
  {
    public RecallableRoutingFileNavigatorAssignerArgs() { }

    [DataMember]
    [ProtoMember(1)]
    public string CurrentPatch { get; set; }

    [DataMember]
    [ProtoMember(2)]
    public bool SaveInhibited { get; set; }
  }
}
