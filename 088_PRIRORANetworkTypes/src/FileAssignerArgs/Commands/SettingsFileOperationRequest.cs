/*
 * Request describing a settings file operation by an operation value, a file path and a client
 * registry name, sent as tags 1 to 3 within subtype tag 101 of FileOperationRequest.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.FileAssignerArgs.Commands
{
  [DataContract]
  [ProtoContract]
  public class SettingsFileOperationRequest : FileOperationRequest
  {
    /// <summary>
    /// Reachable only through reflection, as serializers use it; leaves every property unset until
    /// deserialization fills them.
    /// </summary>
    private SettingsFileOperationRequest()
    {
    }

    public SettingsFileOperationRequest(FileOperation operation, string path, string clientRegistryName)
    {
      this.SettingsFileOperation = operation;
      OperationFilePath = path;
      ClientRegistryName = clientRegistryName;
    }

    /// <summary>
    /// These properties carry ProtoMember and DataMember, so their values are
    /// written by both serializers.
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    public FileOperation SettingsFileOperation { get; private set; }

    [DataMember]
    [ProtoMember(2)]
    public string OperationFilePath { get; private set; }

    [DataMember]
    [ProtoMember(3)]
    public string ClientRegistryName { get; private set; }
  }
}
