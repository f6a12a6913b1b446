/*
 * File metadata adding a client type and client name, sent as protobuf tags 1 and 2; both are
 * settable and start at their defaults.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.FileAssignerArgs.Display.Metadata
{
  [DataContract]
  [ProtoContract]
  public class OfflineConfigFileMetadata : FileMetadata
  {
    public OfflineConfigFileMetadata() { }

    [ProtoMember(1)]
    [DataMember]
    public ClientDataType ClientType { get; set; }

    [ProtoMember(2)]
    [DataMember]
    public string ClientName { get; set; }
  }
}
