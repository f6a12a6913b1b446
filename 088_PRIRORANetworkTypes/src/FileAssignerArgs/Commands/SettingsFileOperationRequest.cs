using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.FileAssignerArgs.Commands
{
  /// <summary>
  /// Requests an operation on a settings file for a named client.
  /// </summary>
  [DataContract]
  [ProtoContract]
  public class SettingsFileOperationRequest : FileOperationRequest
  {
    public SettingsFileOperationRequest(FileOperation operation, string path, string clientRegistryName)
    {
      this.SettingsFileOperation = operation;
      OperationFilePath = path;
      ClientRegistryName = clientRegistryName;
    }

    /// <summary>
    /// These getter-only properties carry no ProtoMember or DataMember, so their values are not
    /// written by either serializer.
    /// </summary>
    public FileOperation SettingsFileOperation { get; }

    public string OperationFilePath { get; }

    public string ClientRegistryName { get; }
  }
}
