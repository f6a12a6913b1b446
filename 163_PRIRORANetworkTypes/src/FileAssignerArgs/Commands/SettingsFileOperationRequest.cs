using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.FileAssignerArgs.Commands
{
  /// <summary>
  /// The path and client registry name are fixed at construction and cannot be changed later.
  /// </summary>
  [DataContract]
  [ProtoContract]
  public class SettingsFileOperationRequest : FileOperationRequest
  {
    public SettingsFileOperationRequest(FileOperation operation, string path, string clientRegistryName)
    {
      SettingsFileOperation = operation;
      OperationFilePath = path;
      ClientRegistryName = clientRegistryName;
    }

    public FileOperation SettingsFileOperation { get; }

    public string OperationFilePath { get; }

    public string ClientRegistryName { get; }
  }
}
