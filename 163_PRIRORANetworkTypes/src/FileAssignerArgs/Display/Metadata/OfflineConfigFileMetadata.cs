/*
 * File metadata subtype adding a client type and a client name, serialized under protobuf fields 1
 * and 2.
 */
#region

using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.FileAssignerArgs.Display.Metadata
{
  [DataContract]
  [ProtoContract]
  public class OfflineConfigFileMetadata : FileMetadata
  {
    public OfflineConfigFileMetadata()
    {
    }

    [DataMember]
    [ProtoMember(1)]
    public ClientDataType ClientType { get; set; }

    [DataMember]
    [ProtoMember(2)]
    public string ClientName { get; set; }
  }
}
