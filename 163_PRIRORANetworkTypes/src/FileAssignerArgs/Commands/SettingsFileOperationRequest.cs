/*
 * Request variant naming a settings file operation, the file path it applies to and a client
 * registry name; all three are set at construction and exposed read-only.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.FileAssignerArgs.Commands
{
  [DataContract]
  [ProtoContract]
  public class SettingsFileOperationRequest : FileOperationRequest
  {
    /// <summary>
    /// Private parameterless constructor, reachable by serializers, while callers must use the
    /// three-argument one.
    /// </summary>
    private SettingsFileOperationRequest()
    {
    }

    public SettingsFileOperationRequest(FileOperation operation, string path, string clientRegistryName)
    {
      SettingsFileOperation = operation;
      OperationFilePath = path;
      ClientRegistryName = clientRegistryName;
    }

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
